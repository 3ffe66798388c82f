using System;
using System.Runtime.InteropServices;

namespace Agilent.SA.WindowsAPI
{
    /// <summary>
    /// The user32 window messages and calls that TermXSA uses.
    /// </summary>
    public static class WinUser32
    {
        /// <summary>
        /// Asks a window to close.
        /// </summary>
        public const UInt32 WM_CLOSE = 0x0010;

        /// <summary>
        /// Shows (lParam 1) or removes (lParam 0) the UAC shield on a button.
        /// </summary>
        public const UInt32 BCM_SETSHIELD = 0x160C;

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern IntPtr SendMessageA(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

    } // end public class WinUser32
} // namespace

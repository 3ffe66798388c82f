using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Agilent.SA.WindowsAPI;
using Agilent.SA.SystemInternal;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.ConnectionManager.ApplicationCommunication;


namespace Agilent.SA.Utility
{
    /// <summary>
    /// Finds processes by executable name through a Toolhelp snapshot or
    /// Process.GetProcessesByName. It can close or end them, change priority and working set, and
    /// ask the tray program to quit over remoting.
    /// </summary>
    public class ProcessControl
    {
        #region private declarations

        /// <summary>
        /// Layout must match the native entry used by Process32First and Process32Next. dwSize has
        /// to be set to this struct's marshalled size before the first call.
        /// </summary>
        private struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public Int32 pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        };

        //get dll process32first
        [DllImport("kernel32.dll", EntryPoint = "Process32First")]
        private static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        //get dll process32next
        [DllImport("kernel32.dll", EntryPoint = "Process32Next")]
        private static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        //get dll createtoolhelp32snapshot
        [DllImport("kernel32.dll", EntryPoint = "CreateToolhelp32Snapshot", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags,
           uint th32ProcessID);

        //get dll closehandle
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hSnapshot);

        //get dll GetCurrentProcess
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", SetLastError = true)]
        private static extern Int32 GetCurrentProcess();

        //get dll GetCurrentProcessId
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", SetLastError = true)]
        private static extern Int32 GetCurrentProcessId();

        //get dll OpenProcess
        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        private static extern IntPtr OpenProcess(Int32 dwDesiredAccess,
                       Int32 bInheritHandle,
                       Int32 dwProcessId);

        //get dll SetPriorityClass
        [DllImport("kernel32.dll", EntryPoint = "SetPriorityClass", SetLastError = true)]
        private static extern Int32 SetPriorityClass(IntPtr hProcess,
                                Int32 dwPriorityClass);

        //get dll GetPriorityClass
        [DllImport("kernel32.dll", EntryPoint = "GetPriorityClass", SetLastError = true)]
        private static extern Int32 GetPriorityClass(IntPtr hProcess);

        //get dll TerminateProcess
        [DllImport("kernel32.dll", EntryPoint = "TerminateProcess", SetLastError = true)]
        public static extern Int32 TerminateProcess(IntPtr hProcess, Int32 uExitCode);

        //get dll GetProcessWorkingSetSize
        [DllImport("kernel32.dll", EntryPoint = "GetProcessWorkingSetSize", SetLastError = true)]
        private static extern Int32 GetProcessWorkingSetSize(IntPtr hProcess,
                                        ref IntPtr lpMinimumWorkingSetSize,
                                        ref IntPtr lpMaximumWorkingSetSize);

        //get dll SetProcessWorkingSetSize
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern Int32 SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);

        //get dll GetLastError
        [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true)]
        private static extern Int32 GetLastError();

        /// <summary>
        /// Posts rather than sends, so the caller never blocks on the target's message loop and
        /// gets no reply about whether it closed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
        public static extern bool PostMessage(IntPtr handleWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);



        // Process Level Constants
        private const Int32 PROCESS_QUERY_INFORMATION = 0x00000400;
        private const Int32 PROCESS_SET_INFORMATION = 0x00000200;
        private const Int32 PROCESS_SET_QUOTA = 0x00000100;
        private const Int32 PROCESS_TERMINATE = 0x00000001;
        private const Int32 PROCESS_ALL_ACCESS = 0x001F0FFF;
        private const Int32 PROCESS_CREATE_PROCESS = 0x00000080;
        private const Int32 PROCESS_CREATE_THREAD = 0x00000002;
        private const Int32 PROCESS_DUP_HANDLE = 0x00000040;
        private const Int32 PROCESS_SUSPEND_RESUME = 0x00008000;
        private const Int32 PROCESS_VM_OPERATION = 0x00000008;
        private const Int32 PROCESS_VM_READ = 0x00000010;
        private const Int32 PROCESS_VM_WRITE = 0x00000020;

        // Priority Constants
        private const Int32 IDLE_PRIORITY_CLASS = 0x00000040;
        private const Int32 BELOW_NORMAL_PRIORITY_CLASS = 0x00004000;
        private const Int32 NORMAL_PRIORITY_CLASS = 0x00000020;
        private const Int32 ABOVE_NORMAL_PRIORITY_CLASS = 0x00008000;
        private const Int32 HIGH_PRIORITY_CLASS = 0x00000080;
        private const Int32 REALTIME_PRIORITY_CLASS = 0x00000100;

        // Snapshot constants
        private const UInt32 TH32CS_SNAPPROCESS = 0x00000002;

        // Application closing message for the XSA app
        private const UInt32 WM_XSA_APPLICATION_CLOSING = 0x00008010;



        public enum ProcessPriority : int
        {
            Idle = IDLE_PRIORITY_CLASS,
            BelowNormal = BELOW_NORMAL_PRIORITY_CLASS,
            Normal = NORMAL_PRIORITY_CLASS,
            AboveNormal = ABOVE_NORMAL_PRIORITY_CLASS,
            High = HIGH_PRIORITY_CLASS,
            RealTime = REALTIME_PRIORITY_CLASS
        }

        /// <summary>
        /// Base priority kept for callers that want to restore it later. It starts at Normal and is
        /// never applied to the process by this class.
        /// </summary>
        private static ProcessPriority _processPriorityBase = ProcessPriority.Normal;

        /// <summary>
        /// Once set, ElevateToAdmin returns early for the rest of this process's life, so the user
        /// is not asked again after declining.
        /// </summary>
        private static bool _refusedUacAtLeastOnce;

        #endregion private declarations

        #region public method


        /// <summary>
        /// Terminating using the partial name of process
        /// such that even if process says PNASA.exe wont be terminated
        /// </summary>
        /// <param name="partialProcName">Process Name to be terminated</param>
        /// <returns>true if successful else false</returns>
        public static bool TerminateProcessByPartialName(string partialProcName)
        {
            // The name is lowered once here because TerminateProc only lowers the snapshot names.
            // A mixed-case argument would otherwise never match.
            return TerminateProc(partialProcName.ToLower(), true, false);
        }

        /// <summary>
        /// Terminating using the exact name of process
        /// such that even if process says PNASA.exe wont be terminated
        /// </summary>
        /// <param name="applicationName">Process Name to be terminated</param>
        /// <returns>true if successful else false</returns>
        public static bool TerminateProcess(string applicationName)
        {
           return TerminateProc(applicationName.ToLower(), false, false);
        }

        /// <summary>
        /// Sends a close (Windows) message to the app or process
        /// determined by the exe name.
        /// </summary>
        /// <param name="appName">exec name such as "TermXSA"</param>
        /// <param name="allInstances">true to close all instances of app or process.</param>
        /// <returns>true when successful</returns>
        public static bool PolitelyCloseApp(string appName, bool allInstances = true, bool verifyClosed = true)
        {
            // Kept outside the try so the finally can reset it. The handle comes from Process and
            // is not owned here, so nothing is closed.
            IntPtr hWnd = IntPtr.Zero;

            try
            {
                // GetProcessesByName expects a name without ".exe", so "TermXSA.exe" becomes
                // "TermXSA".
                appName = RemoveExtensionFromFilepath(appName);

                bool result = true;

                var processesByName = Process.GetProcessesByName(appName);

                // With no matching process the method falls through and returns false, so "nothing
                // to close" reads as failure.
                if (processesByName.Any())
                {
                    // The ToList copy means the loop runs over the list taken before any close
                    // message is sent.
                    foreach (var proc in processesByName.ToList())
                    {

                        hWnd = proc.MainWindowHandle;

                        // A process with no main window gives IntPtr.Zero here. The post then
                        // fails and the overall result turns false.
                        result &= PostMessage(hWnd, WinUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                        // Gives each instance a short pause after its close message before the
                        // next one is handled.
                        System.Threading.Thread.Sleep(100);

                        if (!allInstances)
                        {
                            break;
                        }
                    }

                    // Optionally verify that the process has disappeared.
                    if (verifyClosed)
                    {
                        // Only one re-query is done, with no further wait. An app slower than the
                        // 100 ms pause is reported as not closed, although the message was still
                        // delivered.
                        processesByName = Process.GetProcessesByName(appName);
                        if (processesByName.Any())
                        {
                            return false;
                        }
                    }
                               
                    return result;
                }
            }
            finally
            {
                hWnd = IntPtr.Zero;
            }

            return false;

        }

        /// <summary>
        /// Sends a close (Windows) message and multiple other messages to the XSA app or process determined by the exe name.
        /// This method is specific only to XSA app, as it has the `PostMessage(hWnd, WM_XSA_APPLICATION_CLOSING, IntPtr.Zero, IntPtr.Zero);` call.
        /// </summary>
        /// <param name="appName">exec name such as "TermXSA"</param>
        /// <param name="allInstances">true to close all instances of app or process.</param>
        /// <returns>true when successful</returns>
        public static bool SilentlyCloseXSA(string appName, bool allInstances = true, bool verifyClosed = true, int waitMsForVerify = 100)
        {
            IntPtr hWnd = IntPtr.Zero;

            try
            {
                appName = RemoveExtensionFromFilepath(appName);

                bool result = true;

                var processesByName = Process.GetProcessesByName(appName);

                if (processesByName.Any())
                {
                    foreach (var proc in processesByName.ToList())
                    {
                        // This may show the UAC dialog and call Environment.Exit, so the method
                        // may never return when the target belongs to another user.
                        bool needElevation = NeedElevationToTerminateProcess(proc);
                        if (needElevation)
                        {
                            ElevateToAdmin();
                        }

                        hWnd = proc.MainWindowHandle;

                        // The custom closing message goes out before CloseMainWindow, so the XSA
                        // app can prepare for a silent shutdown before it gets the standard close.
                        result &= PostMessage(hWnd, WM_XSA_APPLICATION_CLOSING, IntPtr.Zero, IntPtr.Zero);
                        result &= proc.CloseMainWindow();

                        System.Threading.Thread.Sleep(100);

                        if (!allInstances)
                        {
                            break;
                        }
                    }

                    // Optionally verify that the process has disappeared.
                    if (verifyClosed)
                    {
                        // Wait for the specified time for the process to complete its shutdown.
                        DateTime timeout = DateTime.UtcNow.AddMilliseconds(waitMsForVerify);
                        bool isTerminated = true;
                        // Polls every 50 ms until the process is gone or waitMsForVerify runs out.
                        // The do-while makes at least one check even when the wait is 0 or
                        // negative.
                        do
                        {
                            System.Threading.Thread.Sleep(50);

                            isTerminated = true;

                            processesByName = Process.GetProcessesByName(appName);
                            if (!processesByName.Any())
                            {
                                break;
                            }

                            isTerminated = false;
                        } while (DateTime.UtcNow < timeout);

                        if(!isTerminated)
                        {
                            return false;
                        }
                    }
                    
                    return result;
                }
            }
            finally
            {
                hWnd = IntPtr.Zero;
            }

            return false;
        }

        private static string RemoveExtensionFromFilepath(string filepath)
        {
            // Remove any file extension.
            // Trim first to remove any trailing spaces
            filepath = filepath.Trim();
            // First detect the last '.' in the filepath.
            var idxOfLastDot = filepath.LastIndexOf('.');
            // The check is > 0 and not >= 0, so a name starting with its only dot, such as
            // ".hidden", is kept as it is. Example: " TermXSA .exe " becomes "TermXSA".
            if (idxOfLastDot > 0)
            {
                // Take the leading part from index 0 to the end of last '.' as the filepath
                filepath = filepath.Substring(0, idxOfLastDot);
            }
            // Trim second to remove trailing spaces between the file name and the '.' extension in the filepath
            return filepath.Trim();
        }

        /// <summary>
        /// Terminating using the partial name of process
        /// such that even if process says PNASA.exe wont be terminated
        /// Terminate all process with this name.
        /// </summary>
        /// <param name="partialProcName">Process Name to be terminated</param>
        /// <returns>true if successful else false</returns>
        public static bool TerminateProcessByPartialNameAllInstances(string partialProcName)
        {
            return TerminateProc(partialProcName.ToLower(), true, true);
        }

        /// <summary>
        /// Terminating using the exact name of process
        /// such that even if process says PNASA.exe wont be terminated.
        /// Terminate all process with this name.
        /// </summary>
        /// <param name="applicationName">Process Name to be terminated</param>
        /// <returns>true if successful else false</returns>
        public static bool TerminateProcessAllInstances(string applicationName)
        {
            return TerminateProc(applicationName.ToLower(), false, true);
        }

        /// <summary>
        /// procname must already be lower case. With partialName true, any executable whose name
        /// contains it is matched, so "xsa" also hits "TermXSA.exe". It returns true when it ended
        /// at least one process.
        /// </summary>
        private static bool TerminateProc(string procname, bool partialName, bool allInstances)
        {
            IntPtr ptrHandle = IntPtr.Zero;
            bool terminated = false;
            try
            {
                // Every run takes a fresh snapshot of all processes. The finally closes it even on
                // early returns.
                ptrHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                procEntry.dwSize = (uint)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
                // Zero means the snapshot is empty or failed, and the method reports false.
                int retval = Process32First(ptrHandle, ref procEntry);
                if (retval == 0)
                    return false;

                do
                {
                    bool matched = false;
                    if (partialName)
                    {
                        if (procEntry.szExeFile.ToLower().IndexOf(procname) != -1)
                        {
                            matched = true;
                        }
                    }
                    else
                    {
                        if (procEntry.szExeFile.ToLower() == procname)
                        {
                            matched = true;
                        }
                    }

                    if (matched)
                    {
                        // Throws ArgumentException if the process ended between the snapshot and
                        // this call. The catch rethrows it to the caller.
                        Process proc = Process.GetProcessById((int)procEntry.th32ProcessID);
                        bool needElevation = NeedElevationToTerminateProcess(proc);
                        if (needElevation)
                        {
                            // If elevation succeeds, the current process exits here and the kill
                            // never runs. It is left to the relaunched instance.
                            ElevateToAdmin();
                        }

                        IntPtr pHandle = OpenProcess(PROCESS_TERMINATE, 0, (int)procEntry.th32ProcessID);
                        // Process may have terminated.
                        if (pHandle != IntPtr.Zero)
                        {
                            // 10 becomes the exit code of the ended process. The result is
                            // ignored, so access denied still counts as done.
                            TerminateProcess(pHandle, 10);
                            CloseHandle(pHandle);
                            terminated = true;
                            if (!allInstances)
                                return true;
                        }
                    }
                } while (Process32Next(ptrHandle, ref procEntry) != 0);
            }
            finally
            {
                CloseHandle(ptrHandle);
                ptrHandle = IntPtr.Zero;
            }
            return terminated;
        }

        public static bool NeedElevationToTerminateProcess(Process proc)
        {
            bool needElevation = false;

            if (IsRunAsAdmin())
            {
                needElevation = false;
            }
            else
            {
                string procOwner;
                bool fetchProcOwnerSuccess = TryGetProcessOwner(proc, out procOwner);
                if (fetchProcOwnerSuccess)
                {
                    string currProcOwner = GetCurrentProcessOwner();
                    if (string.Compare(procOwner, currProcOwner, ignoreCase: true) == 0)
                    {
                        needElevation = false;
                    }
                    else
                    {
                        needElevation = true;
                    }
                }
                else
                {
                    needElevation = true;
                }
            }

            return needElevation;
        }

        /// <summary>
        /// Stop the process if it is the XSA process and it is unelevated.
        /// Start a new process running as admin with the same exe and commandline.
        /// </summary>
        public static void ElevateToAdmin()
        {
            // Returns at once when already elevated, when the running executable is not
            // TermXSA.exe, or once the user has declined in this process. Only in those cases does
            // the caller go on unelevated.
            if (IsRunAsAdmin()) // Already elevated
            {
                return;
            }

            // Uses the executing assembly's location, so this names the host executable only when
            // this code runs inside that executable's own assembly.
            string exePath = Assembly.GetExecutingAssembly().Location;
            string exeName = Path.GetFileName(exePath);
            string exeDir = Path.GetDirectoryName(exePath);

            if (string.Compare(exeName, "TermXSA.exe", ignoreCase: true) != 0)
            {
                return;
            }

            if (_refusedUacAtLeastOnce)
            {
                return;
            }

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            startInfo.WorkingDirectory = exeDir;
            startInfo.UseShellExecute = true; // must be true for "runas"
            var args = Environment.GetCommandLineArgs();
            // Exclude args[0] which is fullname of executable. Each argument is quoted, with its
            // quotes and the backslashes before them escaped, so the new instance gets it whole.
            var argsToPass = string.Join(" ", args.Where((element, index) => index >= 1).Select(element => "\"" + Regex.Replace(element, @"(\\*)(?=""|$)", "$1$1").Replace("\"", "\\\"") + "\""));
            startInfo.Arguments = argsToPass;
            startInfo.Verb = "runas"; // Indicating that the process should be started with administrative privileges.

            DialogResult dlgResult;
            using (var uacGuidanceForm = new UacGuidanceForm())
            {
                // The guidance dialog comes before the real UAC prompt. Cancel here records a
                // refusal without any OS prompt.
                dlgResult = uacGuidanceForm.ShowDialog();
            }

            if (dlgResult != DialogResult.OK)
            {
                _refusedUacAtLeastOnce = true;

                var msgStr = string.Format("{0}: ElevateToAdmin: {1}", exeName, "The operation was canceled by the user on UAC guidance message box before the actual UAC pop-up.");
                MessageLogger.Instance.PublishData(msgStr, EventLogEntryType.Warning);
                return;
            }

            // Launch a new process running as admin with the same exe and commandline arguments.
            try
            {
                // With UseShellExecute and the "runas" verb, the OS shows the UAC prompt.
                // Declining it throws, which lands in the catch.
                Process.Start(startInfo);
            }
            catch (Exception ex)  // If the user refuses and press "No" in the UAC pop-up, the exception will be thrown by the OS.
            {
                _refusedUacAtLeastOnce = true;

                var msgStr = string.Format("{0}: ElevateToAdmin: {1}", exeName, ex.ToString());
                MessageLogger.Instance.PublishData(msgStr, EventLogEntryType.Warning);
                return;
            }

            // The new elevated instance is already started, so this one ends at once with code 0
            // and skips any pending finally blocks and callers' remaining work.
            Environment.Exit(0);
        }

        private static bool IsRunAsAdmin()
        {
            bool isRunasAdmin;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(identity);
                isRunasAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            return isRunasAdmin;
        }

        private static string GetCurrentProcessOwner()
        {
            string procOwner;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                procOwner = identity.User.Translate(typeof(NTAccount)).ToString();
            }
            return procOwner;
        }

        private static bool TryGetProcessOwner(Process proc, out string owner)
        {
            bool result = false;
            owner = string.Empty;

            // Queries WMI for the single Win32_Process row with this id. Zero or more than one row
            // counts as failure.
            string query = "Select * From Win32_Process Where ProcessID = " + proc.Id;
            ManagementObjectCollection processList = null;
            using (var searcher = new ManagementObjectSearcher(query))
            {
                processList = searcher.Get();
            }
            if ((processList != null) && (processList.Count == 1))
            {
                foreach (ManagementObject obj in processList)
                {
                    string[] argList = new string[] { string.Empty, string.Empty };
                    // GetOwner fills the array in place: index 0 is the user and index 1 the
                    // domain. A return value of 0 means success.
                    int ret = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                    obj.Dispose();
                    if (ret == 0)    //Successful
                    {
                        string user = argList[0];
                        string domain = argList[1];

                        owner = domain + "\\" + user;

                        result = true;
                        break;
                    }
                    else            // Failed
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            processList.Dispose();

            return result;
        }


        /// <summary>
        ///  Set the working set size of a process active in the system
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="min">Minum working set size in KB</param>
        /// <param name="max">Maximim working set size in KB</param>
        /// <returns>True if successful else false. If a call is made to
        /// get the last error. 
        /// </returns>
        public static bool SetWorkingSetSize(string applicationName, int min, int max)
        {
            IntPtr ptrHandle = IntPtr.Zero;
            try
            {
                ptrHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                procEntry.dwSize = (uint)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
                int retval = Process32First(ptrHandle, ref procEntry);
                if (retval == 0)
                    return false;

                do
                {
                    if (procEntry.szExeFile.ToLower() == applicationName.ToLower())
                    {
                        // Only the first process with a matching name is changed. When
                        // SetProcessWorkingSetSize fails, the error is written to the console and
                        // the method returns false.
                        IntPtr pHandle = OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_SET_QUOTA, 0, (int)procEntry.th32ProcessID);
                        // min and max are passed in bytes as the native call expects, widened to
                        // SIZE_T, so -1 stays (SIZE_T)-1. Int32 limits each to about 2 GB.
                        retval = SetProcessWorkingSetSize(pHandle, (IntPtr)min, (IntPtr)max);
                        if (0 == retval)
                        {
                            int lastError = GetLastError();
                            Console.WriteLine("Error: " + lastError.ToString());
                        }
                        CloseHandle(pHandle);
                        return retval != 0;
                    }
                } while (Process32Next(ptrHandle, ref procEntry) != 0);
            }
            finally
            {
                CloseHandle(ptrHandle);
                ptrHandle = IntPtr.Zero;
            }
            return false;
        }

        /// <summary>
        /// Gets the working set size (in KBs) of a process
        /// </summary>
        /// <param name="applicationName">Name of the process</param>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maimum value</param>
        /// <returns>True when successful else false</returns>
        public static bool GetWorkingSetSize(string applicationName, out int min, out int max)
        {
            min = max = 0;
            IntPtr ptrHandle = IntPtr.Zero;
            try
            {
                ptrHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                procEntry.dwSize = (uint)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
                int retval = Process32First(ptrHandle, ref procEntry);
                if (retval == 0)
                    return false;

                do
                {
                    if (procEntry.szExeFile.ToLower() == applicationName.ToLower())
                    {
                        // Reads the first matching process only. The out values come back in bytes
                        // and stay 0 if the call fails, and the method then returns false.
                        IntPtr pHandle = OpenProcess(PROCESS_QUERY_INFORMATION, 0, (int)procEntry.th32ProcessID);
                        IntPtr minSize = IntPtr.Zero, maxSize = IntPtr.Zero;
                        retval = GetProcessWorkingSetSize(pHandle, ref minSize, ref maxSize);
                        min = (int)minSize;
                        max = (int)maxSize;
                        if (0 == retval)
                        {
                            int lastError = GetLastError();
                            Console.WriteLine("Error: " + lastError.ToString());
                        }
                        CloseHandle(pHandle);
                        return retval != 0;
                    }
                } while (Process32Next(ptrHandle, ref procEntry) != 0);
            }
            finally
            {
                CloseHandle(ptrHandle);
                ptrHandle = IntPtr.Zero;
            }
            return false;
        }

        /// <summary>
        /// Gets all the process handles for the given process, opened for query and terminate;
        /// the caller closes them
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <returns>ArrayList</returns>
        public static ArrayList GetProcessByName(string applicationName)
        {
            ArrayList procList = new ArrayList();
            IntPtr ptrHandle = IntPtr.Zero;

            try
            {
                ptrHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                procEntry.dwSize = (uint)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
                int retval = Process32First(ptrHandle, ref procEntry);
                if (retval == 0)
                    return procList;

                do
                {
                    if (procEntry.szExeFile.ToLower() == applicationName.ToLower())
                    {
                        // One handle per match, IntPtr.Zero when the process can no longer be opened.
                        procList.Add(OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_TERMINATE, 0, (int)procEntry.th32ProcessID));
                    }
                } while (Process32Next(ptrHandle, ref procEntry) != 0);
            }
            finally
            {
                CloseHandle(ptrHandle);
                ptrHandle = IntPtr.Zero;
            }
            return procList;
        }

        /// <summary>
        /// Determine if a particular process is currently running
        /// using a partial process name. (such as "myapp" for "myapp.exe" or "myappXYZ.exe"
        /// 
        /// string procname - Application Name to check
        /// </summary>
        /// <returns>true/false if process started or not</returns>
        public static bool IsProcessByPartialNameRunning(string partialProcName)
        {
            return IsProcRunning(partialProcName.ToLower(), true);
        }

        /// <summary>
        /// Determine if a particular process (exact name) is currently running
        /// given the process name
        /// 
        /// string procname  - Application Name to check
        /// </summary>
        /// <returns>true/false if process started or not</returns>
        public static bool IsProcessRunning(string applicationName)
        {
            return IsProcRunning(applicationName.ToLower(), false);
        }

        #region pvt
        /// <summary>
        /// Common determiner for whether a particular process is currently running
        /// given the process name
        /// </summary>
        /// <param name="procname"></param>
        /// <param name="partialName">true/false if doing a partial name search.</param>
        /// <returns>true/false if process started or not</returns>
        private static bool IsProcRunning(string procname, bool partialName)
        {
            IntPtr ptrHandle = IntPtr.Zero;

            try
            {
                ptrHandle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                PROCESSENTRY32 procEntry = new PROCESSENTRY32();
                procEntry.dwSize = (uint)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
                int retval = Process32First(ptrHandle, ref procEntry);
                if (retval == 0)
                    return false;

                do
                {
                    if (partialName)
                    {
                        // Partial search matches on a substring of the lowered executable name.
                        // procname must already be lower case.
                        if (procEntry.szExeFile.ToLower().IndexOf(procname) != -1)
                            return true;
                    }
                    else if (procEntry.szExeFile.ToLower() == procname.ToLower())
                    {
                        return true;
                    }
                } while (Process32Next(ptrHandle, ref procEntry) != 0);
            }
            finally
            {
                CloseHandle(ptrHandle);
                ptrHandle = IntPtr.Zero;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Setting process priority - services can call this to remember what 
        /// the base process priority is (controlled by same ini entry that
        /// controls the process priority)
        /// </summary>
        /// <param name="pp">Process Priority to set</param>
        /// <returns>void</returns>
        public static void SetProcessPriorityBase(ProcessPriority pp)
        {
            _processPriorityBase = pp;
        }

        /// <summary>
        /// Gets the process priority base - to be used by other services to reset
        /// to a base state
        /// </summary>
        /// <returns></returns>
        public static ProcessPriority GetProcessPriorityBase()
        {
            return _processPriorityBase;
        }

        /// <summary>
        /// Setting process priority
        /// </summary>
        /// <param name="pp">Process Priority to set</param>
        /// <returns>void</returns>
        public static void SetProcessPriority(ProcessPriority pp)
        {
            Int32 pid = GetCurrentProcessId();
            // Opens the current process by id for a new handle. The pseudo-handle from
            // GetCurrentProcess is not used.
            IntPtr ptrPId = OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_SET_INFORMATION, 0, pid);
            if (ptrPId != IntPtr.Zero)
            {
                // RealTime without administrator rights is lowered by Windows to High without
                // failing.
                SetPriorityClass(ptrPId, (Int32)pp);
                CloseHandle(ptrPId);
            }
        }

        /// <summary>
        /// Sets the process priority given an index into the enum list as an int
        /// </summary>
        /// <param name="pp"></param>
        public static void SetProcessPriority(int pp)
        {
            // Index 1 is the highest priority and 6 the lowest. Any other value is ignored and the
            // priority is left unchanged.
            switch (pp)
            {
                case 1: SetProcessPriority(ProcessPriority.RealTime); break;
                case 2: SetProcessPriority(ProcessPriority.High); break;
                case 3: SetProcessPriority(ProcessPriority.AboveNormal); break;
                case 4: SetProcessPriority(ProcessPriority.Normal); break;
                case 5: SetProcessPriority(ProcessPriority.BelowNormal); break;
                case 6: SetProcessPriority(ProcessPriority.Idle); break;
            }
        }
        /// <summary>
        /// Gets the process Priority of the current process
        /// </summary>
        /// <returns>ProcessPriority</returns>
        public static ProcessPriority GetProcessPriority()
        {
            // If no handle is opened, -1 is cast to the enum, which matches no named member.
            // Callers should check for that.
            Int32 pri = -1;
            Int32 pid = GetCurrentProcessId();
            if (pid != 0)
            {
                IntPtr pHandle = OpenProcess(PROCESS_QUERY_INFORMATION, 0, pid);
                pri = GetPriorityClass(pHandle);
                CloseHandle(pHandle);
            }
            // A failed GetPriorityClass returns 0, which also matches no enum member.
            return (ProcessPriority)pri;
        }

        /// <summary>
        /// Quits a system tray app by way of remoting
        /// </summary>
        public static bool PolitelyCloseSysTrayApp(int port)
        {
            IxSystemTrayExit trayExit = Connect(port);
            if(trayExit == null)
            {
                return false;
            }

            // This is a remote call. If the proxy connected but the tray app has gone, the
            // remoting exception reaches the caller.
            trayExit.ExitRequested();
            return true;
        }

        protected static IxSystemTrayExit Connect(int port)
        {
            IxSystemTrayExit trayExit = null;

            // Connect to localhost
            trayExit = ConnectToRemoteService("localhost", port);
            // Tries "localhost" first and falls back to the DNS host name when the proxy cannot be
            // built or used.
            if (trayExit == null)
            {
                // Connect using machine name
                String hostName = null;
                try
                {
                    hostName = System.Net.Dns.GetHostName();
                }
                catch (Exception)
                {
                    hostName = null;
                }

                if (!String.IsNullOrEmpty(hostName))
                {
                    trayExit = ConnectToRemoteService(hostName, port);
                }
            }

            return trayExit;
        }

        /// <summary>
        /// Connect to the specified machine
        /// </summary>
        /// <param name="machineName">either "localhost" or machine name</param>
        /// <returns></returns>
        private static IxSystemTrayExit ConnectToRemoteService(String machineName, int port)
        {
            IxSystemTrayExit trayExit = null;

            // The URI is the port plus the interface's full type name, so the server must register
            // the object under that exact name.
            String sURL = String.Format("tcp://{0}:{1}/{2}", machineName, port, typeof(IxSystemTrayExit).ToString());

            // Connect to the service on the given machine.
            try
            {
                // Connect only builds a proxy. The ToString call below is what reaches the server,
                // so an unreachable server fails here and yields null.
                trayExit = (IxSystemTrayExit)RemotingServices.Connect(typeof(IxSystemTrayExit), sURL);

                trayExit.ToString();
            }
            catch (Exception)
            {
                trayExit = null;
            }

            return trayExit;
        }
        #endregion public method

    }

}

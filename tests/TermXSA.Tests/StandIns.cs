using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Agilent.SA.Utility.Tests
{
    /// <summary>
    /// Copies of /bin/sleep under the names of TermXSA's targets, started from a temporary folder
    /// and ended, with the folder, when disposed.
    /// </summary>
    internal sealed class StandIns : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<Process> _started = new List<Process>();

        public StandIns()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Starts a copy named <paramref name="name"/> and returns once it runs under that name.
        /// </summary>
        public Process Start(string name)
        {
            string path = Path.Combine(_folder, name);
            if (!File.Exists(path))
            {
                File.Copy("/bin/sleep", path);
            }
            Process process = Process.Start(new ProcessStartInfo(path, "60") { UseShellExecute = false });
            _started.Add(process);
            while (!File.ReadAllText("/proc/" + process.Id + "/cmdline").StartsWith(path))
            {
                Thread.Sleep(10);
            }
            return process;
        }

        /// <summary>
        /// Starts the tray service stand-in under Mono and returns once it listens on the port.
        /// </summary>
        public Process StartTrayService(int port)
        {
            Process process = StartUnderMono("Agilent.SA.InstCommonServices.exe", port.ToString());
            _started.Add(process);
            process.StandardOutput.ReadLine();
            return process;
        }

        /// <summary>
        /// Starts an assembly of the test folder under Mono, as the README does, with its output
        /// redirected.
        /// </summary>
        public static Process StartUnderMono(string assembly, string arguments)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly);
            return Process.Start(new ProcessStartInfo("mono", "\"" + path + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
        }

        public void Dispose()
        {
            foreach (Process process in _started)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.WaitForExit();
            }
            Directory.Delete(_folder, true);
        }
    }
}

/*
 * Checks ProcessControl against live processes: most tests start copies of /bin/sleep under target
 * names through StandIns, call the lookup, termination, working-set or priority methods, and
 * assert both the return values and the processes left running. Disposing StandIns kills whatever
 * a test left running.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Agilent.SA.Utility.Tests
{
    public class ProcessControlTests
    {
        [Fact]
        public void IsProcessRunningFindsARunningProgramByExactOrPartialName()
        {
            using (var standIns = new StandIns())
            {
                standIns.Start("LaunchXSA.exe");

                // Exact lookup ignores case: the copy started as LaunchXSA.exe is found as
                // launchxsa.EXE.
                Assert.True(ProcessControl.IsProcessRunning("launchxsa.EXE"));
                // XSA.e occurs inside LaunchXSA.exe, so the partial match succeeds.
                Assert.True(ProcessControl.IsProcessByPartialNameRunning("XSA.e"));
                Assert.False(ProcessControl.IsProcessRunning("LaunchNothing.exe"));
                Assert.False(ProcessControl.IsProcessByPartialNameRunning("unnothing"));
            }
        }

        [Fact]
        public void TerminateProcessEndsOneInstanceOrAll()
        {
            using (var standIns = new StandIns())
            {
                standIns.Start("portmap.exe");
                standIns.Start("portmap.exe");
                var handles = ProcessControl.GetProcessByName("portmap.exe");
                Assert.Equal(2, handles.Count);
                Assert.NotEqual(handles[0], handles[1]);

                // TerminateProcess ends one instance only, so one of the two copies remains.
                Assert.True(ProcessControl.TerminateProcess("portmap.exe"));
                Assert.Single(ProcessControl.GetProcessByName("portmap.exe"));

                standIns.Start("portmap.exe");
                Assert.True(ProcessControl.TerminateProcessAllInstances("portmap.exe"));
                Assert.Empty(ProcessControl.GetProcessByName("portmap.exe"));

                standIns.Start("vsavec32.exe");
                // Partial matching also ignores case: VSAVEC matches the running vsavec32.exe.
                Assert.True(ProcessControl.TerminateProcessByPartialName("VSAVEC"));
                Assert.False(ProcessControl.IsProcessByPartialNameRunning("vsavec"));

                Assert.False(ProcessControl.TerminateProcess("portmap.exe"));
            }
        }

        [Fact]
        public void SilentlyCloseXsaClosesTheNamedProgram()
        {
            using (var standIns = new StandIns())
            {
                standIns.Start("Agilent.SA.xSA.exe");

                // The name has a blank before .exe and a trailing blank, yet the program must be
                // gone afterwards, so the blanks do not stop the match.
                ProcessControl.SilentlyCloseXSA("Agilent.SA.xSA .exe ");
                Assert.False(ProcessControl.IsProcessRunning("Agilent.SA.xSA.exe"));

                Assert.False(ProcessControl.SilentlyCloseXSA("Agilent.SA.xSA.exe"));
            }
        }

        [Fact]
        public void PolitelyCloseSysTrayAppAsksTheTrayServiceToQuit()
        {
            // Binding port 0 lets the system pick a free port, and the listener is stopped at once
            // so the tray service can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var standIns = new StandIns())
            {
                var trayService = standIns.StartTrayService(port);

                // The service exits through a 200 ms timer, so the remote call returns true first,
                // and the process then has 5000 ms to end.
                Assert.True(ProcessControl.PolitelyCloseSysTrayApp(port));
                Assert.True(trayService.WaitForExit(5000));

                // With the service gone nothing listens on the port, so the call returns false.
                Assert.False(ProcessControl.PolitelyCloseSysTrayApp(port));
            }
        }

        [Fact]
        public void WorkingSetSizeIsSetAndReadBack()
        {
            using (var standIns = new StandIns())
            {
                standIns.Start("Agilent.SA.VFP.exe");

                Assert.True(ProcessControl.SetWorkingSetSize("Agilent.SA.VFP.exe", 204800, 409600));
                // The int after the two read back must stay as it was.
                int[] sizes = { 0, 0, 7 };
                // Passing array elements as the out targets lets the check below see any write
                // past the second int.
                Assert.True(ProcessControl.GetWorkingSetSize("Agilent.SA.VFP.exe", out sizes[0], out sizes[1]));
                Assert.Equal(new[] { 204800, 409600, 7 }, sizes);

                Assert.False(ProcessControl.SetWorkingSetSize("Agilent.SA.Nothing.exe", 204800, 409600));
                Assert.False(ProcessControl.GetWorkingSetSize("Agilent.SA.Nothing.exe", out sizes[0], out sizes[1]));
            }
        }

        [Fact]
        public void ProcessPriorityIsSetByEnumOrIndexAndReadBack()
        {
            try
            {
                ProcessControl.SetProcessPriority(ProcessControl.ProcessPriority.AboveNormal);
                Assert.Equal(ProcessControl.ProcessPriority.AboveNormal, ProcessControl.GetProcessPriority());

                ProcessControl.SetProcessPriority(5);
                Assert.Equal(ProcessControl.ProcessPriority.BelowNormal, ProcessControl.GetProcessPriority());

                // Index 7 must also read back BelowNormal; because the priority was already
                // BelowNormal, this holds whether the index is clamped or ignored.
                ProcessControl.SetProcessPriority(7);
                Assert.Equal(ProcessControl.ProcessPriority.BelowNormal, ProcessControl.GetProcessPriority());
            }
            finally
            {
                // Normal is restored even after a failed assertion, so the priority set here does
                // not outlast the test.
                ProcessControl.SetProcessPriority(ProcessControl.ProcessPriority.Normal);
            }
        }
    }
}

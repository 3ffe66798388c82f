using System.Diagnostics;
using Agilent.SA.Utility;
using Xunit;

// The tests start and end processes by name, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.SA.Utility.Tests
{
    public class TermXsaTests
    {
        /// <summary>
        /// Starts TermXSA.exe under Mono, as the README does, and returns what it printed once it
        /// has ended by itself.
        /// </summary>
        internal static string RunTermXsa(params string[] args)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + typeof(ProcessControl).Assembly.Location + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var termXsa = Process.Start(startInfo))
            {
                string output = termXsa.StandardOutput.ReadToEnd();
                Assert.True(termXsa.WaitForExit(60000), "TermXSA did not end");
                Assert.Equal(0, termXsa.ExitCode);
                return output;
            }
        }

        [Fact]
        public void WithNoTargetRunningEachIsReportedNotRunning()
        {
            string output = RunTermXsa();

            Assert.Contains("Termination Summary", output);
            foreach (string target in new[] { "LaunchXSA.exe", "LaunchModularSA.exe", "ConfigureApplications.exe", "ErrorReporter.exe",
                "Agilent.SA.xSA.exe", "Agilent.SA.InstCommonServices.exe", "portmap.exe", "Agilent.SA.VFP.exe", "vsavec", "siclland.exe" })
            {
                Assert.Contains("    " + target + " not running, no termination needed", output);
            }
        }
    }
}

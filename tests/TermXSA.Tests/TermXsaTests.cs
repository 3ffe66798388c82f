/*
 * Runs the TermXSA program end to end under Mono and checks its printed Termination Summary. With
 * no target running, each target is reported not running; with every target running, each is
 * reported ended and is gone, except one portmap.exe copy.
 */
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
        private static string RunTermXsa()
        {
            using (var termXsa = StandIns.StartUnderMono("TermXSA.exe", ""))
            {
                // The output is read to its end before waiting, so a full redirected pipe cannot
                // keep TermXSA from exiting.
                string output = termXsa.StandardOutput.ReadToEnd();
                Assert.True(termXsa.WaitForExit(60000), "TermXSA did not end");
                Assert.Equal(0, termXsa.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// These are the names as they appear in the summary; vsavec is a partial name, matched by
        /// the vsavec32.exe started below.
        /// </summary>
        private static readonly string[] Targets = { "LaunchXSA.exe", "LaunchModularSA.exe", "ConfigureApplications.exe", "ErrorReporter.exe",
            "Agilent.SA.xSA.exe", "Agilent.SA.InstCommonServices.exe", "portmap.exe", "Agilent.SA.VFP.exe", "vsavec", "siclland.exe" };

        [Fact]
        public void WithNoTargetRunningEachIsReportedNotRunning()
        {
            string output = RunTermXsa();

            Assert.Contains("Termination Summary", output);
            foreach (string target in Targets)
            {
                Assert.Contains("    " + target + " not running, no termination needed", output);
            }
        }

        [Fact]
        public void WithEveryTargetRunningEachIsEndedButOnePortmap()
        {
            using (var standIns = new StandIns())
            {
                // portmap.exe and Agilent.SA.VFP.exe run twice each: both VFP copies must end,
                // while exactly one portmap copy must survive.
                foreach (string name in new[] { "LaunchXSA.exe", "LaunchModularSA.exe", "ConfigureApplications.exe", "ErrorReporter.exe",
                    "Agilent.SA.xSA.exe", "portmap.exe", "portmap.exe", "Agilent.SA.VFP.exe", "Agilent.SA.VFP.exe", "vsavec32.exe", "siclland.exe" })
                {
                    standIns.Start(name);
                }
                // 3573 is the port the tray service listens on when given no argument.
                standIns.StartTrayService(3573);

                string output = RunTermXsa();

                Assert.Single(ProcessControl.GetProcessByName("portmap.exe"));
                foreach (string target in Targets)
                {
                    Assert.Contains("    " + target + ": termination succeeded", output);
                    // A lower-case partial lookup checks that each target is gone; portmap.exe is
                    // exempt, since its single survivor is checked above.
                    Assert.True(target == "portmap.exe" || !ProcessControl.IsProcessByPartialNameRunning(target.ToLower()), target + " still runs");
                }
            }
        }
    }
}

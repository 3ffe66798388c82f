/*
 * Shuts down a fixed list of processes one after another and publishes a summary of the outcome
 * through MessageLogger. The constructor does all the work. For each step it checks whether the
 * process is running, tries to stop it through a ProcessControl wrapper, logs the result, and
 * appends one line to a shared StringBuilder that is published at the end. Each wrapper catches
 * exceptions, logs them with the seconds elapsed since _startTime, and returns false, so a failing
 * step does not stop the later steps. Main reads the /nc and /debug switches and then constructs
 * the object.
 */
using System;
using System.Text;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Agilent.SA.ConnectionManager.ApplicationCommunication;
using Agilent.SA.SystemInternal;


namespace Agilent.SA.Utility
{
    /// <summary>
    /// Purpose:  This window application insures that XSA and all identified components and services
    ///           are closed by the time this application completes. 
    /// </summary>
    public class TermXsa
    {
        /// <summary>
        /// Reference point for the timestamps in the log lines, which show seconds elapsed since
        /// construction; for example, 2.5 seconds prints as "02.500".
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Constructor starts the termination
        /// </summary>
        /// <param name="confirmXsaKill">flag to do explicit kill, if Xsa still alive after close attempt</param>
        public TermXsa(bool confirmXsaKill = true)
        {
            StringBuilder summary = new StringBuilder();
            // Must be set before the first ReportResult or ReportException call, because both
            // subtract it from the current time.
            _startTime = DateTime.Now;
            string proc = "";
            // Shared by all the steps below; each block assigns it before reading it, so no result
            // carries over from one process to the next.
            bool success = false;

            // Do this first, because they otherwise go into error reporting mode. Has to get by UAC, though, so might not be effective.
            TerminateProcess("LaunchXSA.exe", summary, allInstances: true);
            TerminateProcess("LaunchModularSA.exe", summary, allInstances: true);
            TerminateProcess("ConfigureApplications.exe", summary, allInstances: true);
            TerminateProcess("ErrorReporter.exe", summary, allInstances: true);


            // XSA exe must be tried next, then we're OK to kill the backend that will have been closed by Xsa
            proc = "Agilent.SA.xSA.exe";
            if (IsProcessRunning(proc))
            {
                // This local start time is separate from _startTime and times only this process,
                // for the elapsed seconds in its summary line.
                DateTime startTime = DateTime.Now;

                // When confirmXsaKill is true, the close call is told not to verify, and
                // ConfirmTermination's polling does that job instead. When it is false,
                // verification is requested from the close call with a 5000 ms wait.
                success = SilentlyCloseXSA(proc, verifyClosed: !confirmXsaKill, waitMsForVerify: 5000);
                ReportResult(proc, success);

                if (confirmXsaKill)
                {
                    // The value stored here reflects the state after the polling and any forced
                    // kill, not just the result of the close request.
                    success = ConfirmTermination(proc, success, 60);
                }

                AppendSummaryText(summary, proc, success, DateTime.Now - startTime);
            }
            else
            {
                AppendSummaryNotRunning(summary, proc);
            }

            proc = "Agilent.SA.InstCommonServices.exe";
            if (IsProcessRunning(proc))
            {
                DateTime startTime = DateTime.Now;
                // The close request is addressed by the number 3573, passed as the port argument;
                // the process name is used only for the running checks and the log text.
                success = PolitelyCloseSysTrayApp(3573);
                ReportResult(proc, success);

                if (confirmXsaKill)
                {
                    success = ConfirmTermination(proc, success, 60);
                }

                AppendSummaryText(summary, proc, success, DateTime.Now - startTime);

                // if it is still up, then force it shut
                if (IsProcessRunning(proc))
                {
                    TerminateProcess(proc, summary, true);
                }
            }
            else
            {
                AppendSummaryNotRunning(summary, proc);
            }



            // Without allInstances, this goes through the single-instance TerminateProcess(string)
            // wrapper.
            TerminateProcess("portmap.exe", summary);
            TerminateProcess("Agilent.SA.VFP.exe", summary, allInstances: true);

            proc = "vsavec";
            // Matched by partial name, so any process whose name contains this text counts. Unlike
            // the two timed blocks above, its summary line has no elapsed time.
            if (IsProcessByPartialNameRunning(proc))
            {
                success = TerminateProcessByPartialName(proc);
                ReportResult(proc, success);

                AppendSummaryText(summary, proc, success);
            }
            else
            {
                AppendSummaryNotRunning(summary, proc);
            }


            TerminateProcess("siclland.exe", summary);
            // This second pass catches any ErrorReporter.exe instance that started after the first
            // pass at the top of the constructor.
            TerminateProcess("ErrorReporter.exe", summary, allInstances: true);

            ReportSummary(summary.ToString());
            // Pauses half a second after the summary is published, before the constructor returns
            // and Main ends.
            System.Threading.Thread.Sleep(500);
        } // TermXsa constructor

        /// <summary>
        /// If the process is not running, only the "not running" summary line is written and no
        /// termination is attempted. Otherwise allInstances chooses between the single-instance and
        /// all-instances wrappers.
        /// </summary>
        private void TerminateProcess(string process, StringBuilder summaryText, bool allInstances = false)
        {
            if (IsProcessRunning(process))
            {
                bool success =
                    allInstances ?
                    TerminateProcessAllInstances(process) :
                    TerminateProcess(process);

                ReportResult(process, success);

                AppendSummaryText(summaryText, process, success);
            }
            else
            {
                AppendSummaryNotRunning(summaryText, process);
            }
        } // TerminateProcess()

        /// <summary>
        /// Polls about once a second, up to waitForNormalExitSeconds times; with 60 that is roughly
        /// a one-minute wait. If the process is still present afterwards, all instances are force
        /// killed and that result is returned. If it disappears between the loop and the final
        /// check, the caller's success value is returned unchanged.
        /// </summary>
        private bool ConfirmTermination(string process, bool success, int waitForNormalExitSeconds)
        {
            // poll for actual success of termination
            for (int i = 0; i < waitForNormalExitSeconds; i++)
            {
                // IsProcessRunning returns false when it throws, so an exception here also ends
                // the wait as if the process had exited.
                if (!IsProcessRunning(process))
                {
                    success = true;
                    break;
                }
                Thread.Sleep(1000);
            }

            // if still running after waiting for normal exit, then force kill it
            if (IsProcessRunning(process))
            {
                success = TerminateProcessAllInstances(process);
                ReportResult(process, success);
            }

            return success;
        } // ConfirmTermination()

        /// <summary>
        /// Returns false either when ProcessControl reports failure or when the call throws; the
        /// exception is logged, not rethrown.
        /// </summary>
        private bool TerminateProcessByPartialName(string process)
        {
            bool success = false;

            try
            {
                success = ProcessControl.TerminateProcessByPartialName(process);
            }
            catch (Exception ex)
            {
                ReportException("TerminateProcessByPartialName()", process, ex);
            }

            return success;
        } // TerminateProcessByPartialName()

        /// <summary>
        /// The port number also serves as the process text in the exception log, because no name is
        /// available here.
        /// </summary>
        private bool PolitelyCloseSysTrayApp(int port)
        {
            bool success = false;

            try
            {
                success = ProcessControl.PolitelyCloseSysTrayApp(port);
            }
            catch (Exception ex)
            {
                ReportException("PolitelyCloseSysTrayApp()", port.ToString(), ex);
            }

            return success;
        } // PolitelyCloseSysTrayApp

        /// <summary>
        /// allInstances is always passed as true, whatever the caller wants.
        /// </summary>
        private bool SilentlyCloseXSA(string process, bool verifyClosed = true, int waitMsForVerify = 100)
        {
            bool success = false;

            try
            {
                success = ProcessControl.SilentlyCloseXSA(process, allInstances: true, verifyClosed: verifyClosed, waitMsForVerify: waitMsForVerify);
            }
            catch (Exception ex)
            {
                ReportException("SilentlyCloseXSA()", process, ex);
            }

            return success;
        } // SilentlyCloseXSA()

        private bool TerminateProcess(string process)
        {
            bool success = false;

            try
            {
                success = ProcessControl.TerminateProcess(process);
            }
            catch (Exception ex)
            {
                ReportException("TerminateProcess()", process, ex);
            }

            return success;
        } // TerminateProcess()


        private bool TerminateProcessAllInstances(string process)
        {
            bool success = false;

            try
            {
                success = ProcessControl.TerminateProcessAllInstances(process);
            }
            catch (Exception ex)
            {
                ReportException("TerminateProcessAllInstances()", process, ex);
            }

            return success;
        } // TerminateProcessAllInstances()


        /// <summary>
        /// A thrown exception yields false, so callers treat the process as not running and skip
        /// terminating it.
        /// </summary>
        private bool IsProcessRunning(string process)
        {
            bool success = false;

            try
            {
                success = ProcessControl.IsProcessRunning(process);
            }
            catch (Exception ex)
            {
                ReportException("IsProcessRunning()", process, ex);
            }

            return success;
        } // IsProcessRunning()

        private bool IsProcessByPartialNameRunning(string process)
        {
            bool success = false;

            try
            {
                success = ProcessControl.IsProcessByPartialNameRunning(process);
            }
            catch (Exception ex)
            {
                ReportException("IsProcessByPartialNameRunning()", process, ex);
            }

            return success;
        } // IsProcessByPartialNameRunning()

        private void ReportException(string context, string process, Exception ex)
        {
            // Produces a line like "[03.250] TermXsa: in IsProcessRunning() for portmap.exe,
            // <exception type name>: <message>." and logs it as an error.
            string txt = string.Format
                        (
                          "[{0}] TermXsa: in {1} for {2}, {3}: {4}.",
                          (DateTime.Now - _startTime).TotalSeconds.ToString("00.000"), context, process, ex.GetType().Name, ex.Message
                        );
            MessageLogger.Instance.PublishData(txt, EventLogEntryType.Error);
        } // ReportException()

        private void ReportResult(string process, bool success)
        {
            // The failure wording also covers a close that is still in progress, because the check
            // can run before the process has fully exited.
            string txt = string.Format("[{0}] TermXsa: {1} to terminate {2}.",
                        (DateTime.Now - _startTime).TotalSeconds.ToString("00.000"),
                        success ? "succeeded" : "FAILED (or is in the middle of shutting down)",
                        process);
            MessageLogger.Instance.PublishData(txt, EventLogEntryType.Information);
        } // ReportResult()

        private void AppendSummaryText(StringBuilder summaryText, string process, bool success)
        {
            summaryText.AppendFormat("    {0}: termination {1}", process, success ? "succeeded" : "failed");
            summaryText.AppendLine();
        } // AppendSummaryText()

        private void AppendSummaryText(StringBuilder summaryText, string process, bool success, TimeSpan elapsedTime)
        {
            // The "0.0##" format keeps one to three decimals; for example, 12.34567 seconds prints
            // as "12.346" and 5 seconds as "5.0".
            summaryText.AppendFormat("    {0}: termination {1} in {2} seconds", process, success ? "succeeded" : "failed", elapsedTime.TotalSeconds.ToString("0.0##"));
            summaryText.AppendLine();
        } // AppendSummaryText()

        /// <summary>
        /// Returns the builder for chaining, but every caller ignores the return value.
        /// </summary>
        private StringBuilder AppendSummaryNotRunning(StringBuilder summaryText, string process)
        {
            return (summaryText.AppendLine("    " + process + " not running, no termination needed"));
        } // AppendSummaryNotRunning()

        private void ReportSummary(string summaryText)
        {
            // The summary lines already end with line breaks, and the header ends with one, so
            // each process appears on its own line under the header.
            var res = "Termination Summary: " + Environment.NewLine + summaryText;
            MessageLogger.Instance.PublishData(res, EventLogEntryType.Information);
        }
        [STAThread]
        static void Main(string[] args)
        {
            // No form is ever shown; these calls only prepare Windows Forms before the shutdown
            // work runs on this thread.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.DoEvents();

            // Arguments are compared case-insensitively and accept either a "/" or a "-" prefix;
            // unknown arguments are ignored.
            bool confirmKill = true;
            // /nc skips the forced kill, /debug waits 20 seconds before starting
            foreach (string str in args)
            {
                if (str.Equals("/nc", StringComparison.InvariantCultureIgnoreCase) || str.Equals("-nc", StringComparison.InvariantCultureIgnoreCase))
                {
                    confirmKill = false;
                }

                if (str.Equals("/debug", StringComparison.InvariantCultureIgnoreCase) || str.Equals("-debug", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The pause happens when the switch is reached in argument order, so a
                    // repeated /debug waits once for each occurrence.
                    System.Threading.Thread.Sleep(20000);
                }
            }

            // All the shutdown work happens inside the constructor, and the instance is discarded
            // afterwards.
            new TermXsa(confirmXsaKill: confirmKill);
        } // Main()

    } // end public class TermXsa


} // namespace

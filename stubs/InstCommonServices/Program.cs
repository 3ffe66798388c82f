// Stand-in for the suite's tray service, Agilent.SA.InstCommonServices.exe: it publishes
// IxSystemTrayExit over .NET remoting on a TCP port and quits when asked.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Agilent.SA.ConnectionManager.ApplicationCommunication;

namespace Agilent.SA.InstCommonServices
{
    /// <summary>
    /// The remote object that TermXSA calls to ask the tray service to quit.
    /// </summary>
    public class SystemTrayExit : MarshalByRefObject, IxSystemTrayExit
    {
        private static Timer _exitTimer;

        /// <summary>
        /// Returns to the caller, then ends the process a moment later.
        /// </summary>
        public void ExitRequested()
        {
            Console.WriteLine("Exit requested");
            _exitTimer = new Timer(state =>
            {
                // Mono's exit waits a few seconds on a channel that still listens.
                ChannelServices.UnregisterChannel(ChannelServices.GetChannel("tcp"));
                Environment.Exit(0);
            }, null, 200, Timeout.Infinite);
        } // ExitRequested()

        /// <summary>
        /// The object stays published for the life of the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        } // InitializeLifetimeService()

    } // end public class SystemTrayExit

    public static class Program
    {
        /// <summary>
        /// Listens on the port given as the argument, 3573 when none is given.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3573;
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            RemotingServices.Marshal(new SystemTrayExit(), typeof(IxSystemTrayExit).ToString());
            Console.WriteLine("Listening on port {0}", port);
            Thread.Sleep(Timeout.Infinite);
        } // Main()

    } // end public class Program
} // namespace

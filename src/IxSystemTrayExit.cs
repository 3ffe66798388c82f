namespace Agilent.SA.ConnectionManager.ApplicationCommunication
{
    /// <summary>
    /// Remoting interface of the tray program: the object is published under this interface's
    /// full type name, on the port that the tray program listens on.
    /// </summary>
    public interface IxSystemTrayExit
    {
        /// <summary>
        /// Asks the tray program to quit.
        /// </summary>
        void ExitRequested();

    } // end public interface IxSystemTrayExit
} // namespace

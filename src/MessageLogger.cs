using System;
using System.Diagnostics;

namespace Agilent.SA.SystemInternal
{
    /// <summary>
    /// Publishes TermXSA's messages, one line each with its entry type, to the console.
    /// </summary>
    public class MessageLogger
    {
        /// <summary>
        /// The one logger of the process.
        /// </summary>
        public static readonly MessageLogger Instance = new MessageLogger();

        private MessageLogger()
        {
        }

        /// <summary>
        /// Writes the message, prefixed by its entry type, as one line.
        /// </summary>
        public void PublishData(string message, EventLogEntryType entryType)
        {
            Console.WriteLine("{0}: {1}", entryType, message);
        } // PublishData()

    } // end public class MessageLogger
} // namespace

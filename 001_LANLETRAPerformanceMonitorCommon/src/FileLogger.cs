namespace LANLETRA.PerformanceMonitor.Common {


    using System;
    using System.Diagnostics;
    using System.IO;
    using LANLETRA.PerformanceMonitor.Common.Configuration;

    /// <summary>
    /// The FileLogger provides the mechanism for recording information to the log
    /// file.
    /// </summary>
    public class FileLogger: ILogger {


        #region Private Constant Fields

        private const string Product = "PerformanceMonitor";

        private const string LogFileDirectory = @"Logs";

        private const string LogFileName = "Log.txt";

        private const string eventSource = "LANLETRA Performance Monitor";

        private const string eventMessage = "Failed to access to log file.";

        private const string eventLog = "AND Performance Monitor";


        #endregion


        #region Streams

        /// <summary>
        /// The declaration order sets the numeric value of each level, DEBUG being 0. The name is
        /// written into each log line through ToString.
        /// </summary>
        private enum Stream { DEBUG = 0, INFO, WARN, ERROR, FATAL }

        #endregion // Streams


        #region Constructors


        /// <summary>Initializes a new instance of the FileLogger class</summary>
        public FileLogger() {}


        #endregion // Constructors


        #region Public Methods

        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        public void Debug(string message) {

            Log(Stream.DEBUG, message);
        }

        public void Debug(string message, object sender)
        {
            // If sender is null this throws NullReferenceException, because ToString is called on
            // it directly.
            string formatMessage = string.Format("{0}\n{1}", message, sender.ToString());
            Log(Stream.DEBUG, formatMessage);
        }

        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        public void Info(string message) {

            Log(Stream.INFO, message);
        }



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        public void Warn(string message) {

            Log(Stream.WARN, message);
        }



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        public void Error(string message) {

            Log(Stream.ERROR, message);
        }



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        public void Fatal(string message) {

            Log(Stream.FATAL, message);
        }


        #endregion // Public Methods


        #region Private Methods


        /// <summary>Writes message to log.</summary>
        /// <param name="message">Message to log.</param>
        private void Log(Stream stream, string message) {
            // Debug entries are dropped only when the section loads and ShowDebug is false. If the
            // section is absent, Instance is null and debug entries are written.
            if (stream == Stream.DEBUG)
            {
                if (DevicesSection.Instance != null &&
                    !DevicesSection.Instance.ShowDebug)
                    return;
            }

            // The line is tab separated: time, level, product, then two tabs before the message.
            // Anything that parses the log depends on this layout.
            string logMessage = string.Format ( "{0}\t{1}\t{2}\t\t{3}",
                                                DateTime.Now.ToString (),
                                                stream.ToString (),
                                                Product,
                                                message );

            try {
                // The path is relative, so the Logs folder resolves against the process's current
                // working directory.
                String filePath = Path.Combine ( LogFileDirectory, LogFileName );
                if(!Directory.Exists(LogFileDirectory))
                {
                    Directory.CreateDirectory(LogFileDirectory);
                }

                using ( StreamWriter outputFile = File.AppendText (filePath) ) {
                    outputFile.WriteLine (logMessage);
                }
            }
            catch(Exception e) {
                // Creating an event source usually needs administrative rights. If it fails here,
                // the exception escapes from the logging call.
                if(!EventLog.SourceExists(eventSource)) {
                    EventLog.CreateEventSource(eventSource, eventLog);
                }

                string eventMessage = string.Format("{0}\n{1}", FileLogger.eventMessage, e.ToString());
                // The failure and the original entry are written as two separate events, so the
                // message still survives when the file cannot be written.
                EventLog.WriteEntry(eventSource, eventMessage, EventLogEntryType.Error);
                EventLog.WriteEntry(eventSource, logMessage, EventLogEntryType.Information);
            }
        }


        #endregion // Private Methods
    }
}

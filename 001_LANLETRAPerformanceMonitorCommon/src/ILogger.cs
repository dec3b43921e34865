namespace LANLETRA.PerformanceMonitor.Common {


    /// <summary>
    /// This interface limits the available logging methods to the application.
    /// </summary>
    public interface ILogger {


        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        void Debug(string message);

        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        void Debug(string message, object sender);

        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        void Info(string message);



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        void Warn(string message);



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        void Error(string message);



        /// <summary>
        /// Formats and writes the specified message to the log file.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        void Fatal(string message);

    }

}

/*
 * Writes Metric records as comma-delimited rows to a timestamped file under a "Recordings"
 * directory, one file per session. BeginSession opens an appending writer, Persist writes a header
 * of property names before the first value row of each session, and CloseSession releases the
 * writer. The methods share the writer and two session flags, so calls must run BeginSession, then
 * any number of Persist calls, then CloseSession. Dispose closes a session still open.
 */
using System;
using System.IO;
using LANLETRA.PerformanceMonitor.Common;
using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.PersistenceProvider
{
    public class CsvPersistenceProvider : IPersistenceProvider, IDisposable
    {
        public CsvPersistenceProvider()
        {
            _isSessionActive = false;
            _isSessionNew = true;
        }

        public void Dispose()
        {
            // The flag is checked first because CloseSession throws when no session is open, so
            // disposing after an explicit close would otherwise fail.
            if (_isSessionActive)
            {
                CloseSession();
            }
        }

        public bool IsSessionActive()
        {
            return _isSessionActive;
        }

        public void BeginSession()
        {
            // A second BeginSession without a close is refused rather than replacing the open
            // writer.
            if (_isSessionActive)
            {
                string error = "LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.BeginSession method cannot be called with an active session. Check that the LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.CloseSession method has first been called.";
                throw new InvalidOperationException(error);
            }

            try
            {
                var path = GenerateFilePath();
                // AutoFlush sends each row to the file as it is written, without waiting for
                // Close. A session begun in the same second as the last one gets the same file
                // name, so it appends to that file rather than overwrite it.
                _writer = new StreamWriter(path, true) { AutoFlush = true };
                // Reset so that the first Persist of this session writes its header row.
                _isSessionNew = true;
                _isSessionActive = true;
            }
            catch (Exception ex)
            {
                string error = "LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.BeginSession method failed to begin a new session.";
                // The failure is logged and then rethrown, so the caller still sees it.
                Logger.Error(string.Format("{0}\n{1}", error, ex.ToString()));
                throw ex;
            }
        }

        public void Persist(Metric metric)
        {
            // Only the writer is checked: CloseSession sets it to null, so a null writer means no
            // session was begun or it has been closed.
            if (_writer == null)
            {
                string error = "LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.Persist method cannot be called on a closed session. Check that the LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.BeginSession method has first been called.";
                throw new InvalidOperationException(error);
            }

            // The column names come from the first metric of the session; every later row is
            // written under those columns whatever its own property names are.
            if (_isSessionNew)
            {
                var properties = metric.GetPropertyNames(RecordFileDelimiter);
                _writer.WriteLine(properties);
                _isSessionNew = false;
            }

            var values = metric.GetPropertyValues(RecordFileDelimiter);
            _writer.WriteLine(values);
        }

        public void CloseSession()
        {
            if (_isSessionActive == false || _writer == null)
            {
                string error = "LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.CloseSession method cannot be called on a closed session. Check that the LANLETRA.PerformanceMonitor.PersistenceProvider.CsvPersistenceProvider.BeginSession has first been called.";
                throw new InvalidOperationException(error);
            }

            // After this the session can be begun again, opening a new writer on a freshly
            // generated path.
            _isSessionActive = false;
            _writer.Close();
            _writer.Dispose();
            _writer = null;
        }

        private string GenerateFilePath()
        {
            // RecordDirectory is relative, so it resolves against the process's current working
            // directory.
            if (Directory.Exists(RecordDirectory) == false)
            {
                Directory.CreateDirectory(RecordDirectory);
            }

            // The format gives day and month without leading zeros, a four-digit year, then the
            // 24-hour time to the second with no separators.
            var dateString = string.Format(RecordFileDateFormat, DateTime.Now);
            var filename = string.Format("{0} {1}{2}", RecordFilePrefix, dateString, RecordFileExtension);
            var filepath = Path.Combine(RecordDirectory, filename);
            return filepath;
        }

        private const string RecordDirectory = "Recordings";
        private const string RecordFileDateFormat = "{0:d-M-yyyy HHmmss}";
        private const string RecordFilePrefix = "AMDPM";
        private const string RecordFileExtension = ".csv";
        private const string RecordFileDelimiter = ",";

        private bool _isSessionNew;
        private bool _isSessionActive;
        private StreamWriter _writer;
    }
}

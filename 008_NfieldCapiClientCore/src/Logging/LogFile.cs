/*
 * Manages an append-only binary log file in a folder. A file starts with a start record, then
 * holds key and entry records, and ends with a close record before it is renamed to a closed name.
 * Every record begins with a 32-bit marker from Announcement, followed by UTC ticks for start and
 * close records, or by a length and bytes for keys and entries. The current file is named "<start
 * time>.current.log" and opened lazily through LogFileStream. Closing writes the end record,
 * closes the stream, reads the start time back from the file and renames it
 * "<start>.<close>.closed". HasKey tracks whether the current file already holds a key record and
 * is reset when the file is closed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Logging
{
    public class LogFile : DisposableObject
    {
        private const string LogFileName = "current.log";
        private const string DateTimeFormat = "yyyy-MM-dd_HH-mm-ss";
        private const string ClosedLogFileFormat = "{0}.{1}.closed";
        private const string ClosedOldLogFileFormat = "{0}.closed";

        private string _logFolder;
        private string _currentLogFile;
        private FileStream _logFileStream;
        private FileStream _tempLogFileStream;

        /// <summary>
        /// The markers sit just below int.MaxValue, e.g. LogStarted is 2147483646 and LogClosed is
        /// 2147483643.
        /// </summary>
        private enum Announcement
        {
            LogStarted = int.MaxValue - 1,
            NewKey = int.MaxValue - 2,
            Entry = int.MaxValue - 3,
            LogClosed = int.MaxValue - 4
        }

        public bool HasKey { get; private set; }

        /// <summary>
        /// Any write through this property opens or creates the file first if no stream is held, so
        /// a write after a close and rename starts a fresh file with its own start record.
        /// </summary>
        private FileStream LogFileStream
        {
            get
            {
                if (_logFileStream == null)
                {
                    CreateOrOpenLogFile();
                }
                return _logFileStream;
            }
        }

        public LogFile(string logFolder, bool createFileAtStart)
        {
            _logFolder = logFolder;
            // This name is provisional; CreateNewLogFile recomputes it from the moment the file is
            // actually created.
            _currentLogFile = Path.Combine(_logFolder, "{0}.{1}".FormatInvariant(DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture), LogFileName));
            HasKey = false;
            if (createFileAtStart)
            {
                CreateOrOpenLogFile();
            }
        }

        public void Recycle(bool createNew, bool safely)
        {
            // With no current file on disk nothing happens, even when createNew is true.
            if (!File.Exists(_currentLogFile))
            {
                return;
            }
            try
            {
                CloseAndRename();
            }
            catch (Exception)
            {
                // With safely set, a failed close or rename is swallowed and creating the new file
                // still goes ahead.
                if (!safely)
                {
                    throw;
                }
            }
            if (createNew)
            {
                CreateNewLogFile();
            }
        }

        public void WriteKey(byte[] key)
        {
            Ensure.ArgumentNotNull(key, "key");
            LogFileStream.WriteInt32((int)Announcement.NewKey);
            // The length is stored as a 16-bit value; a key encrypted with 2048-bit RSA is 256
            // bytes, while entries below use a 32-bit length.
            LogFileStream.WriteInt16((short)key.Length);
            LogFileStream.WriteByteArray(key);
            FlushToFile();
            // This is set only after the flush succeeds, so a failed write leaves HasKey false and
            // the next log line writes the key again.
            HasKey = true;
        }

        public void WriteEntry(byte[] data)
        {
            Ensure.ArgumentNotNull(data, "data");

            LogFileStream.WriteInt32((int)Announcement.Entry);
            LogFileStream.WriteInt32(data.Length);
            LogFileStream.WriteByteArray(data);
            FlushToFile();
        }

        public void ChangeLogDirectory(string targetFolder, bool moveFiles, bool createNew, bool safely)
        {
            // Moving to the same folder does nothing, including not creating a new file.
            if (_logFolder == targetFolder)
            {
                return;
            }
            if (moveFiles)
            {
                if (File.Exists(_currentLogFile))
                {
                    try
                    {
                        CloseAndRename();
                    }
                    catch (Exception)
                    {
                        if (!safely)
                        {
                            throw;
                        }
                    }
                }
                // Moves every file in the old folder, closed logs included, under the same names;
                // with safely set, each failed move is skipped on its own.
                foreach (var existingFile in Directory.GetFiles(_logFolder))
                {
                    var fileName = Path.GetFileName(existingFile).NullAsEmpty();
                    try
                    {
                        File.Move(existingFile, Path.Combine(targetFolder, fileName));
                    }
                    catch (Exception)
                    {
                        if (!safely)
                        {
                            throw;
                        }
                    }
                }
            }
            // The file is still present here only when it was not closed and renamed above. It is
            // closed without a close record and stays in the old folder under its current name.
            if (File.Exists(_currentLogFile))
            {
                HasKey = false;
                try
                {
                    CloseCurrentLog();
                }
                catch (Exception)
                {
                    if (!safely)
                    {
                        throw;
                    }
                }
            }
            _logFolder = targetFolder;
            // The new name points into the target folder, and no file exists there until createNew
            // or a later write opens it.
            _currentLogFile = Path.Combine(_logFolder, "{0}.{1}".FormatInvariant(DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture), LogFileName));
            if (createNew)
            {
                CreateOrOpenLogFile();
            }
        }

        public void CreateOrOpenLogFile()
        {
            // A missing file gets a new timestamped name and a start record, while an existing one
            // is reopened for appending without a new start record.
            if (!File.Exists(_currentLogFile))
            {
                if (!Directory.Exists(_logFolder))
                {
                    Directory.CreateDirectory(_logFolder);
                }
                CreateNewLogFile();
                return;
            }

            if (_logFileStream == null)
            {
                OpenExistingLogFile();
            }
        }

        public void CloseOldLog(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var time = DateTime.UtcNow;
            // The stream is kept in a field so that Dispose can release it if one of the writes
            // below throws.
            _tempLogFileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            _tempLogFileStream.WriteInt32((int)Announcement.LogClosed);
            _tempLogFileStream.WriteLong(time.Ticks);

            _tempLogFileStream.Flush(true);
            _tempLogFileStream.Close();
            _tempLogFileStream = null;

            // This turns "<start>.current.log" into "<start>.<close time>.closed", the same shape
            // MoveClosedLogToFinalLocation produces. Replace acts on every occurrence of
            // current.log in the full path.
            var closedFileName = fileName.Replace(LogFileName, StringExtensions.FormatInvariant(ClosedOldLogFileFormat,
                time.ToString(DateTimeFormat, CultureInfo.InvariantCulture)));
            File.Move(fileName, closedFileName);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_logFileStream", Justification = "CodeAnalisis doesn't recognize null propagation")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_tempLogFileStream", Justification = "CodeAnalisis doesn't recognize null propagation")]
        protected override void Dispose(bool disposing)
        {
            // Each stream is disposed once, and base.Dispose runs in every case.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _logFileStream?.Dispose();
                    _tempLogFileStream?.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void CreateNewLogFile()
        {
            var timeNow = DateTime.UtcNow;
            _currentLogFile = Path.Combine(_logFolder, "{0}.{1}".FormatInvariant(timeNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture), LogFileName));
            // FileMode.CreateNew throws if a file with that name already exists, e.g. when a new
            // file is created twice within the same second.
            _logFileStream = new FileStream(_currentLogFile, FileMode.CreateNew, FileAccess.Write);
            WriteStartOfLog(timeNow);
            FlushToFile();
        }

        private void WriteStartOfLog(DateTime date)
        {
            WriteCurrentDate(date, Announcement.LogStarted);
            FlushToFile();
        }

        private void WriteCurrentDate(DateTime date, Announcement type)
        {
            LogFileStream.WriteInt32((int)type);
            LogFileStream.WriteLong(date.Ticks);
        }

        private void OpenExistingLogFile()
        {
            _logFileStream = new FileStream(_currentLogFile, FileMode.Append, FileAccess.Write);
            FlushToFile();
        }

        /// <summary>
        /// The order matters: the end record must be written before the stream closes, and the
        /// stream must be closed before the start time is read back and the file is moved.
        /// </summary>
        private void CloseAndRename()
        {
            HasKey = false;
            var time = DateTime.UtcNow;
            WriteEndOfLog(time);
            CloseCurrentLog();
            MoveClosedLogToFinalLocation(time);
        }

        private void MoveClosedLogToFinalLocation(DateTime timeClosed)
        {
            // The start ticks are read from the file itself; a file that does not begin with
            // LogStarted throws FormatException and is not renamed.
            var initialOpenTime = ReadWhenLogStarted();

            var fileName = StringExtensions.FormatInvariant(ClosedLogFileFormat, initialOpenTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture),timeClosed.ToString(DateTimeFormat, CultureInfo.InvariantCulture) );
            var finalFile = Path.Combine(_logFolder, fileName);
            File.Move(_currentLogFile, finalFile);
        }

        private void CloseCurrentLog()
        {
            FlushToFile();
            LogFileStream.Close();
            _logFileStream = null;
        }

        private DateTime ReadWhenLogStarted()
        {
            using (var logReader = File.Open(_currentLogFile, FileMode.Open, FileAccess.Read))
            {
                EnsureLogStartsWithLogStartedAnnouncement(logReader);
                return new DateTime(ReadLong(logReader), DateTimeKind.Utc);
            }
        }

        private static long ReadLong(Stream logReader)
        {
            // The 8 bytes are interpreted with BitConverter, that is, in the machine's byte order.
            var length = Marshal.SizeOf(typeof(long));
            var buffer = new byte[length];
            logReader.Read(buffer, 0, length);
            return BitConverter.ToInt64(buffer, 0);
        }

        private static void EnsureLogStartsWithLogStartedAnnouncement(Stream logReader)
        {
            var announceLogStart = new byte[4];
            logReader.Read(announceLogStart, 0, announceLogStart.Length);
            if (BitConverter.ToInt32(announceLogStart, 0) != (int)Announcement.LogStarted)
            {
                throw new FormatException("Log file does not start with start announcement");
            }
        }

        private void WriteEndOfLog(DateTime date)
        {
            WriteCurrentDate(date, Announcement.LogClosed);
            FlushToFile();
        }

        private void FlushToFile()
        {
            try
            {
                // Flush(true) also pushes OS buffers to disk. Any failure, including opening the
                // file through LogFileStream, is rethrown as an IOException that wraps the
                // original exception.
                LogFileStream.Flush(true);
            }
            catch (Exception ex)
            {
                throw new IOException(string.Format(CultureInfo.CurrentCulture, ex.Message), ex);
            }
        }
    }
}

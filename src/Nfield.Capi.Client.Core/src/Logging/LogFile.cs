/*
 * Manages one binary log file at a time in a folder. The file is opened lazily and flushed to disk
 * after each record. Records are a 32-bit announcement marker followed by data. A file starts with
 * a LogStarted marker and start ticks. Key records use a 16-bit length and entry records a 32-bit
 * length. Closing appends a LogClosed marker and ticks, then renames the file from
 * "<start>.current.log" to "<start>.<closed>.closed", with the start time read back from the
 * file's header. The HasKey flag tells EncryptedFileLogger when a fresh key record is needed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;
using FileAccess = System.IO.FileAccess;

namespace Nfield.Capi.Client.Core.Logging
{
    public class LogFile : DisposableObject
    {
        /// <summary>
        /// Each marker is written as an Int32 before its record and checked on reading only for
        /// LogStarted.
        /// </summary>
        private enum Announcement
        {
            LogStarted = 0x7FFFFFFE,
            NewKey = 0x7FFFFFFD,
            Entry = 0x7FFFFFFC,
            LogClosed = 0x7FFFFFFB
        }

        private const string LogFileName = "current.log";
        private const string DateTimeFormat = "yyyy-MM-dd_HH-mm-ss";
        private const string ClosedLogFileFormat = "{0}.{1}.closed";
        /// <summary>
        /// CloseOldLog puts this format in place of "current.log" in a name, so the start-time part
        /// of the name stays in place ahead of the close time.
        /// </summary>
        private const string ClosedOldLogFileFormat = "{0}.closed";

        private string _logFolder;
        private string _currentLogFile;
        private FileStream _logFileStream;
        private FileStream _tempLogFileStream;

        public string CurrentLogFile
        {
            get
            {
                return _currentLogFile;
            }
        }

        /// <summary>
        /// Reading this property opens or creates the file when no stream is open, so every write
        /// and flush reopens the log after a close.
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
            // The name only follows the current UTC time to the second, and when the file is
            // created later CreateNewLogFile replaces it with the creation time.
            _currentLogFile = Path.Combine(_logFolder, FormattableString.Invariant($"{DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture)}.{LogFileName}"));
            HasKey = false;
            if (createFileAtStart)
            {
                CreateOrOpenLogFile();
            }
        }

        public bool HasKey
        {
            get;
            private set;
        }

        /// <summary>
        /// When the current file doesn't exist this returns at once, without creating a new one
        /// even when createNew is set. With safely true, a failed close or rename is swallowed and
        /// the rest still runs.
        /// </summary>
        public void Recycle(bool createNew, bool safely)
        {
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

            // Layout: Int32 NewKey marker, Int16 key length, key bytes. The length field limits a
            // key to 32767 bytes.
            LogFileStream.WriteInt32((int)Announcement.NewKey);
            LogFileStream.WriteInt16((short)key.Length);
            LogFileStream.WriteByteArray(key);
            FlushToFile();

            HasKey = true;
        }

        public void WriteEntry(byte[] data)
        {
            Ensure.ArgumentNotNull(data, "data");

            // Layout: Int32 Entry marker, Int32 data length, data bytes.
            LogFileStream.WriteInt32((int)Announcement.Entry);
            LogFileStream.WriteInt32(data.Length);
            LogFileStream.WriteByteArray(data);
            FlushToFile();
        }

        /// <summary>
        /// Nothing happens when the folder is unchanged. With moveFiles, the current log is closed
        /// first, then every file in the old folder (including the one just closed) is moved to the
        /// target. Without moveFiles, the current log is closed and renamed where it is. After that
        /// the folder and the file name are switched, and a file is created only if createNew is
        /// set.
        /// </summary>
        public void ChangeLogDirectory(string targetFolder, bool moveFiles, bool createNew, bool safely)
        {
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

                // Directory.GetFiles returns full paths, so only the file name is kept and joined
                // with the target folder.
                var files = Directory.GetFiles(_logFolder);
                foreach (var fileName in files)
                {
                    var fileNameWithoutFolder = Path.GetFileName(fileName).NullAsEmpty();

                    try
                    {
                        File.Move(fileName, Path.Combine(targetFolder, fileNameWithoutFolder));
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

            // After a successful move the current file is gone, so this close runs only when
            // moveFiles was false or closing failed under safely.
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

            _logFolder = targetFolder;
            _currentLogFile = Path.Combine(_logFolder, FormattableString.Invariant($"{DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture)}.{LogFileName}"));
            if (createNew)
            {
                CreateOrOpenLogFile();
            }
        }

        /// <summary>
        /// A missing file is created with a new start header, creating the folder if needed. An
        /// existing file is opened for appending, and only if no stream is already open.
        /// </summary>
        public void CreateOrOpenLogFile()
        {
            if (!File.Exists(_currentLogFile))
            {
                if (!Directory.Exists(_logFolder))
                {
                    Directory.CreateDirectory(_logFolder);
                }

                CreateNewLogFile();
            }
            else
            {
                if (_logFileStream == null)
                {
                    OpenExistingLogFile();
                }
            }
        }

        /// <summary>
        /// This closes a log left by an earlier run through a separate stream. It appends a
        /// LogClosed marker with ticks and renames the file in place. A null or empty name does
        /// nothing.
        /// </summary>
        public void CloseOldLog(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            var timeClosed = DateTime.UtcNow;
            _tempLogFileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            _tempLogFileStream.WriteInt32((int)Announcement.LogClosed);
            _tempLogFileStream.WriteLong(timeClosed.Ticks);
            _tempLogFileStream.Flush(true);
            _tempLogFileStream.Close();
            _tempLogFileStream = null;

            var newFileName = fileName.ReplaceOrdinal(LogFileName, ClosedOldLogFileFormat.FormatInvariant(timeClosed.ToString(DateTimeFormat, CultureInfo.InvariantCulture)));
            File.Move(fileName, newFileName);
        }

        private void CreateNewLogFile()
        {
            var date = DateTime.UtcNow;
            _currentLogFile = Path.Combine(_logFolder, FormattableString.Invariant($"{date.ToString(DateTimeFormat, CultureInfo.InvariantCulture)}.{LogFileName}"));
            // FileMode.Create overwrites a file of the same name.
            _logFileStream = new FileStream(_currentLogFile, FileMode.Create, FileAccess.Write);
            WriteStartOfLog(date);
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

        /// <summary>
        /// Appending adds no new start record, so the earlier header stays the one
        /// ReadWhenLogStarted reads.
        /// </summary>
        private void OpenExistingLogFile()
        {
            _logFileStream = new FileStream(_currentLogFile, FileMode.Append, FileAccess.Write);
            FlushToFile();
        }

        /// <summary>
        /// HasKey is cleared first so the next logged line writes a new key into the next file. The
        /// stream is closed before the header is read back through a separate read and the file is
        /// moved.
        /// </summary>
        private void CloseAndRename()
        {
            HasKey = false;
            DateTime timeClosed = DateTime.UtcNow;
            WriteEndOfLog(timeClosed);
            CloseCurrentLog();
            MoveClosedLogToFinalLocation(timeClosed);
        }

        private void MoveClosedLogToFinalLocation(DateTime timeClosed)
        {
            // The start time comes from the file's header, not from its name. For example, a
            // header time of 08:00:00 and a close at 09:30:00 give
            // "<date>_08-00-00.<date>_09-30-00.closed".
            DateTime creationTime = ReadWhenLogStarted();
            var filename = ClosedLogFileFormat.FormatInvariant(creationTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture), timeClosed.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
            var closedLogFile = Path.Combine(_logFolder, filename);
            File.Move(_currentLogFile, closedLogFile);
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

        /// <summary>
        /// The eight bytes are decoded with BitConverter in the machine's byte order. A short read
        /// leaves the remaining bytes zero.
        /// </summary>
        private static long ReadLong(Stream logReader)
        {
            var intSize = Marshal.SizeOf(typeof(long));
            var bytes = new byte[intSize];
            logReader.Read(bytes, 0, intSize);
            return BitConverter.ToInt64(bytes, 0);
        }

        private static void EnsureLogStartsWithLogStartedAnnouncement(Stream logReader)
        {
            byte[] buffer = new byte[sizeof(int)];
            logReader.Read(buffer, 0, buffer.Length);
            // A file whose first four bytes are not the LogStarted marker is rejected, so a
            // foreign or damaged file is never renamed as a closed log.
            if (BitConverter.ToInt32(buffer, 0) != (int)Announcement.LogStarted)
            {
                throw new FormatException("Log file does not start with start announcement");
            }
        }

        private void WriteEndOfLog(DateTime date)
        {
            WriteCurrentDate(date, Announcement.LogClosed);
            FlushToFile();
        }

        /// <summary>
        /// Flush(true) also flushes operating-system buffers to disk. Any failure is rethrown as an
        /// IOException with the same message and the original as its inner exception.
        /// </summary>
        private void FlushToFile()
        {
            try
            {
                LogFileStream.Flush(true);
            }
            catch (Exception exception)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, exception.Message), exception);
            }
        }

        /// <summary>
        /// The streams are released only on explicit disposal, not when the finalizer path passes
        /// false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            if (_logFileStream != null)
            {
                _logFileStream.Dispose();
            }
            if (_tempLogFileStream != null)
            {
                _tempLogFileStream.Dispose();
            }
        }
    }
}

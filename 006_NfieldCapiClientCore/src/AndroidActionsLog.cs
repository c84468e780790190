/*
 * Adapts the IActionsLog interface to Android's Log class, writing each entry under a tag equal to
 * the logger's name. GetLogger hands out tagged instances. The plain-text and format-string Write
 * overloads both go through WriteToAndroidLog, which maps the numeric level to an Android log
 * priority. The byte-array, exception and formatter overloads throw NotSupportedException, so
 * callers can only use text logging with this logger.
 */
namespace Nfield.Capi.Client.Core
{
    using System;
    using TordeRia.Logging;
    using global::Android.Util;

    public class AndroidActionsLog : IActionsLog
    {
        private readonly string _tag;

        /// <summary>
        /// An instance made this way has a null tag; GetLogger is how a named logger is obtained.
        /// </summary>
        public AndroidActionsLog()
        {}

        private AndroidActionsLog(string tag)
        {
            _tag = tag;
        }

        public IActionsLog GetLogger(string name)
        {
            // Returns this instance for a null or empty name, or when the name matches the current
            // tag ignoring case, so GetLogger("Sync") on a logger tagged "SYNC" returns itself;
            // any other name gets a new instance on every call, with no caching.
            if (string.IsNullOrEmpty(name) || (_tag != null && _tag.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                return this;
            }

            return new AndroidActionsLog(name);
        }

        public int Level
        {
            // Reports 99, the most verbose level WriteToAndroidLog maps, and WillLog accepts every
            // level, so callers never filter anything out before writing here.
            get { return 99; }
        }

        public string LogDirectory
        {
            get { return string.Empty; }
        }

        public string Name
        {
            get { return _tag; }
        }

        public bool WillLog(int level)
        {
            return true;
        }

        public void Write(int level, string line)
        {
            // Passing the line as the argument to "{0}" keeps braces inside it from being read as
            // format placeholders.
            this.WriteToAndroidLog(level, "{0}", line);
        }

        public void Write(int level, string formatValue, params object[] args)
        {
            this.WriteToAndroidLog(level, formatValue, args);
        }

        public void Write(int level, byte[] array)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, byte[] array, string line)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, byte[] array, string formatValue, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, int maxLength, byte[] array, string line)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, int maxLength, byte[] array, string formatValue, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, Exception exception, string line)
        {
            throw new NotSupportedException();
        }

        public void Write(int level, ILogMessageFormatter messageFormatter)
        {
            throw new NotSupportedException();
        }

        private void WriteToAndroidLog(int level, string format, params object[] args)
        {
            // Levels map as 99 to Verbose, 98 to Debug, 4 and 5 to Info, 3 to Warn, 2 to Error and
            // 1 to Wtf; any other value, such as 0 or 50, matches no case and the entry is
            // silently dropped.
            switch (level)
            {
                case 99:
                    Log.Verbose(_tag, format, args);
                    break;
                case 98:
                    Log.Debug(_tag, format, args);
                    break;
                case 4:
                case 5:
                    Log.Info(_tag, format, args);
                    break;
                case 3:
                    Log.Warn(_tag, format, args);
                    break;
                case 2:
                    Log.Error(_tag, format, args);
                    break;
                case 1:
                    Log.Wtf(_tag, format, args);
                    break;
            }
        }
    }
}

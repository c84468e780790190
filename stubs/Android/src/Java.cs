// Stand-in for the Java runtime types the app uses through the Android bindings (Java.Lang,
// Java.IO, Java.Net, Java.Security.Cert, Javax.Net.Ssl, Java.Util, Java.Util.Concurrent, Java.Interop) and the
// binding attributes of Android.Runtime. Java objects here are plain .NET objects.
using System;
using System.Collections;
using System.Linq;
using System.Threading;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>Marks a parameter the binding generator turned from an int into an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under the given name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// The handle and ownership are ignored and no Java peer is bound, unlike the Android
        /// bindings.
        /// </summary>
        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public bool IsDisposed { get; private set; }

        /// <summary>Elements, when this object is a Java array.</summary>
        internal virtual IEnumerable ArrayItems => null;

        public T[] ToArray<T>() => ArrayItems?.Cast<T>().ToArray() ?? throw new InvalidCastException(GetType().FullName + " is not an array.");

        public static explicit operator int(Object value) => value switch
        {
            Integer integer => integer.IntValue(),
            null => throw new NullPointerException(),
            _ => throw new InvalidCastException(value.GetType().FullName + " is not an Integer."),
        };

        public static explicit operator long(Object value) => value switch
        {
            Integer integer => integer.IntValue(),
            Long number => number.LongValue(),
            null => throw new NullPointerException(),
            _ => throw new InvalidCastException(value.GetType().FullName + " is not a Long."),
        };

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) => IsDisposed = true;
    }

    /// <summary>A Java array wrapped as an object, as the bindings hand arrays back.</summary>
    internal sealed class JavaArray : Object
    {
        private readonly object[] _items;

        public JavaArray(IEnumerable items) => _items = items.Cast<object>().ToArray();

        internal override IEnumerable ArrayItems => _items;
    }

    public sealed class Class : Object
    {
        private Class(Type type) => Type = type;

        public Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public sealed class Integer : Object
    {
        private readonly int _value;

        public Integer(int value) => _value = value;

        public int IntValue() => _value;

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Long : Object
    {
        private readonly long _value;

        public Long(long value) => _value = value;

        public long LongValue() => _value;

        public static int Signum(long value) => Math.Sign(value);
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message)
            : base(message)
        {
        }

        public Throwable(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }

        public Exception(string message, System.Exception inner)
            : base(message, inner)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message)
            : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message)
            : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message)
            : base(message)
        {
        }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException()
        {
        }

        public NullPointerException(string message)
            : base(message)
        {
        }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException(string message)
            : base(message)
        {
        }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message)
            : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public File(File parent, string child) => Path = System.IO.Path.Combine(parent.Path, child);

        public string Path { get; }

        /// <summary>
        /// This also resolves . and .. segments, unlike Java's getAbsolutePath, which leaves them
        /// in.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(Path))
            {
                return false;
            }
            // A failure to create throws here, where Java's mkdirs returns false.
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message)
            : base(message)
        {
        }
    }

    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException(string message)
            : base(message)
        {
        }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Security.Cert
{
    public class CertificateException : Java.Lang.Exception
    {
        public CertificateException(string message)
            : base(message)
        {
        }
    }
}

namespace Javax.Net.Ssl
{
    public class SSLException : Java.IO.IOException
    {
        public SSLException(string message)
            : base(message)
        {
        }
    }

    public class SSLHandshakeException : SSLException
    {
        public SSLHandshakeException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Util
{
    using System.Globalization;

    public interface IComparator
    {
        int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
    }

    public static class Collections
    {
        /// <summary>The smallest element by the comparator; the first of equal ones.</summary>
        public static Java.Lang.Object Min(ICollection collection, IComparator comparator)
        {
            Java.Lang.Object min = null;
            var any = false;
            foreach (Java.Lang.Object item in collection)
            {
                if (!any || comparator.Compare(item, min) < 0)
                {
                    min = item;
                    any = true;
                }
            }
            // An empty collection throws InvalidOperationException here, where Java throws
            // NoSuchElementException.
            if (!any)
            {
                throw new InvalidOperationException("NoSuchElementException: the collection is empty.");
            }
            return min;
        }
    }

    /// <summary>The device locale: the current culture of this process.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture) => _culture = culture;

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        /// <summary>Java's form: language and country joined by an underscore, e.g. "en_US".</summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;

        public string Language => _culture.TwoLetterISOLanguageName == "iv" ? string.Empty : _culture.TwoLetterISOLanguageName;

        public string Country
        {
            get
            {
                try
                {
                    return _culture.IsNeutralCulture || _culture.Name.Length == 0 ? string.Empty : new RegionInfo(_culture.Name).TwoLetterISORegionName;
                }
                catch (ArgumentException)
                {
                    return string.Empty;
                }
            }
        }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        private readonly long _ticksPerUnit;

        private TimeUnit(long ticksPerUnit) => _ticksPerUnit = ticksPerUnit;

        public static TimeUnit Milliseconds { get; } = new TimeUnit(TimeSpan.TicksPerMillisecond);
        public static TimeUnit Seconds { get; } = new TimeUnit(TimeSpan.TicksPerSecond);

        internal TimeSpan ToTimeSpan(long amount) => TimeSpan.FromTicks(amount * _ticksPerUnit);
    }

    public sealed class Semaphore : Java.Lang.Object
    {
        private readonly SemaphoreSlim _semaphore;

        public Semaphore(int permits) => _semaphore = new SemaphoreSlim(permits);

        public void Acquire() => _semaphore.Wait();

        /// <summary>
        /// A negative timeout throws here, or waits forever at exactly -1 ms; Java's tryAcquire
        /// does not wait at all for a timeout of zero or less.
        /// </summary>
        public bool TryAcquire(long timeout, TimeUnit unit) => _semaphore.Wait(unit.ToTimeSpan(timeout));

        /// <summary>Like Java's, a release may raise the permits above their start count.</summary>
        public void Release() => _semaphore.Release();
    }
}

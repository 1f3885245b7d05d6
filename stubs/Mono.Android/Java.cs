// Stand-in for the Java exception types of Mono.Android, in their Java hierarchy: what a device's
// network stack throws (connection refused, socket timeout, unknown host, other IO errors).
using System;

namespace Java.Lang
{
    /// <summary>
    /// Derives straight from System.Exception in this stub, unlike Mono.Android, where
    /// Java.Lang.Exception derives from Java.Lang.Throwable.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ConnectException : SocketException
    {
        public ConnectException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives from IOException directly in this stub, unlike Java, where SocketTimeoutException
    /// extends InterruptedIOException.
    /// </summary>
    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Java.Util.Concurrent
{
    public class TimeoutException : Java.Lang.Exception
    {
        public TimeoutException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

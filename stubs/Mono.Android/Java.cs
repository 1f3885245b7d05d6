// Stand-in for the Java exception types of Mono.Android, in their Java hierarchy: what a device's
// network stack throws (connection refused, socket timeout, unknown host, other IO errors).
using System;

namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class InterruptedIOException : IOException
    {
        public InterruptedIOException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class ConnectException : SocketException
    {
        public ConnectException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class SocketTimeoutException : Java.IO.InterruptedIOException
    {
        public SocketTimeoutException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace Java.Util.Concurrent
{
    public class TimeoutException : Java.Lang.Exception
    {
        public TimeoutException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

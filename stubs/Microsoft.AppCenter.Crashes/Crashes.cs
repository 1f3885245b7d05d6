// Stand-in for Microsoft.AppCenter.Crashes (the crash-report service): TrackError writes the report
// to the device's screen log as one line `crash: <ExceptionType>: <message>`.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Reports handled errors.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// Reports an error; the properties travel with the report but are not part of the log line.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (exception == null)
            {
                return;
            }
            var message = (exception.Message ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            Console.WriteLine($"crash: {exception.GetType().Name}: {message}");
        }
    }
}

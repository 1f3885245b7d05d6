/*
 * Describes how one exception type is handled: whether to retry, with what delay and count, and
 * whether to show an alert and its button. GetPolicy picks the policy that applies to a caught
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreTra.Mobile.Helpers
{
    public class ExceptionPolicy
    {
        public Type ExceptionType { get; set; }

        public RetryAction RetryAction { get; set; }

        public TimeSpan RetryDelay { get; set; }

        public int RetryCount { get; set; }

        public bool ShowAlert { get; set; }

        public bool ShowAlertButton { get; set; }

        /// <summary>
        /// Leaves RetryDelay at zero and RetryCount at 0, so a Delayed_Retry policy built with this
        /// constructor never retries in HttpTaskHandler.
        /// </summary>
        public ExceptionPolicy(Type type, RetryAction retryAction, bool showAlert = true, bool showAlertButton = true)
        {
            ExceptionType = type;
            RetryAction = retryAction;
            ShowAlert = showAlert;
            ShowAlertButton = showAlertButton;
        }

        public ExceptionPolicy(Type type, RetryAction retryAction, TimeSpan retryDelay, int retryCount, bool showAlert = true, bool showAlertButton = true)
        {
            ExceptionType = type;
            RetryAction = retryAction;
            RetryDelay = retryDelay;
            RetryCount = retryCount;
            ShowAlert = showAlert;
            ShowAlertButton = showAlertButton;
        }

        public static ExceptionPolicy GetPolicy(Exception exception, IEnumerable<ExceptionPolicy> policies)
        {
            if (policies != null && policies.Count() > 0)
            {
                // Matches only the exact runtime type, so a policy for a base type does not cover
                // derived exceptions. When several policies share a type, the first one added
                // wins, and no match gives null.
                return policies.FirstOrDefault(x => x.ExceptionType == exception.GetType());
            }
            return null;
        }
    }
}

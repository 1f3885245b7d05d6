using System;
using System.Text.RegularExpressions;

namespace GarreTra.Mobile.Helpers
{
    public static class RegexUtilities
    {
        /// <summary>
        /// True for one local part, an @ and a dotted domain, e.g. "ann@example.com"; null, empty
        /// or spaced text is false.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.None, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}

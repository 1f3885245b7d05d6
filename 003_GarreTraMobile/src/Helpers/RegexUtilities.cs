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
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }
    }
}

/*
 * Parameterless exception that HttpTaskHandler answers with the no-internet message and a retry
 * action.
 */
using System;

namespace GarreTra.Mobile.Helpers
{
    public class InternetException : Exception
    {
        public InternetException()
        {
        }
    }
}

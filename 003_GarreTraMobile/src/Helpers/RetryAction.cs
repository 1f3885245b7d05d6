namespace GarreTra.Mobile.Helpers
{
    /// <summary>
    /// What HttpTaskHandler does after a failure an ExceptionPolicy matches.
    /// </summary>
    public enum RetryAction
    {
        No_Retry,
        Delayed_Retry
    }
}

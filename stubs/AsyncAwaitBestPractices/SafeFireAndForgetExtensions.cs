// Stand-in for AsyncAwaitBestPractices (commands library): SafeFireAndForget runs a task without
// awaiting it and hands any exception to the given handler.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    /// <summary>
    /// Extensions for tasks that are started and not awaited.
    /// </summary>
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Lets the task run on; an exception goes to onException (and is swallowed when none is given).
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
            catch (Exception)
            {
            }
        }
    }
}

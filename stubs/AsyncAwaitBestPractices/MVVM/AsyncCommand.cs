// Stand-in for AsyncAwaitBestPractices.MVVM (commands library): commands that run a Task; ICommand.Execute
// starts ExecuteAsync without awaiting it and routes an exception to onException.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM
{
    /// <summary>
    /// A command whose work is a Task.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    /// <summary>
    /// A command whose work is a Task that takes a parameter (the type of the command property).
    /// </summary>
    public interface IAsyncCommand<T> : ICommand
    {
    }

    /// <summary>
    /// Shared part: the fire-and-forget start of the work; the command can always execute.
    /// </summary>
    public abstract class BaseAsyncCommand : ICommand
    {
        readonly Action<Exception> _onException;

        protected BaseAsyncCommand(Action<Exception> onException)
        {
            _onException = onException;
        }

        /// <summary>
        /// Never raised: without a canExecute delegate the answer never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Start(parameter).SafeFireAndForget(_onException);

        /// <summary>
        /// Starts the work for an ICommand.Execute call (a parameter of the wrong type throws here).
        /// </summary>
        protected abstract Task Start(object parameter);

        /// <summary>
        /// Runs the work so that even an exception thrown before its first await ends up in the task.
        /// </summary>
        protected static async Task Run(Func<Task> work) => await work().ConfigureAwait(false);
    }

    /// <summary>
    /// An ICommand that runs Func&lt;Task&gt;.
    /// </summary>
    public class AsyncCommand : BaseAsyncCommand, IAsyncCommand
    {
        readonly Func<Task> _execute;

        public AsyncCommand(Func<Task> execute, Action<Exception> onException = null)
            : base(onException)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync() => _execute();

        protected override Task Start(object parameter) => Run(ExecuteAsync);
    }

    /// <summary>
    /// An ICommand that runs Func&lt;T, Task&gt; with the command parameter.
    /// </summary>
    public class AsyncCommand<T> : BaseAsyncCommand, IAsyncCommand<T>
    {
        readonly Func<T, Task> _execute;

        public AsyncCommand(Func<T, Task> execute, Action<Exception> onException = null)
            : base(onException)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync(T parameter) => _execute(parameter);

        protected override Task Start(object parameter)
        {
            if (parameter is T value)
            {
                return Run(() => ExecuteAsync(value));
            }
            if (parameter == null && default(T) == null)
            {
                return Run(() => ExecuteAsync(default));
            }
            throw new ArgumentException($"Invalid type for parameter. Expected type {typeof(T)}, but received type {parameter?.GetType()}", nameof(parameter));
        }
    }
}

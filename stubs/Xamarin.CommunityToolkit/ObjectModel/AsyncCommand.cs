// Stand-in for Xamarin.CommunityToolkit's AsyncCommand (Xamarin.CommunityToolkit.ObjectModel): an ICommand that runs an async method; CanExecute, single or multiple executions, and exceptions handed to onException.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        /// <summary>Runs the command's method and returns its task (exceptions stay in the task).</summary>
        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        /// <summary>Runs the command's method with <paramref name="parameter"/> and returns its task (exceptions stay in the task).</summary>
        Task ExecuteAsync(T parameter);

        void RaiseCanExecuteChanged();
    }

    /// <summary>Shared part: counts running executions, answers CanExecute and runs Execute as fire-and-forget.</summary>
    public abstract class AsyncCommandBase
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;
        private readonly bool _continueOnCapturedContext;
        private int _executionCount;

        protected AsyncCommandBase(Func<object, bool> canExecute, Action<Exception> onException,
            bool continueOnCapturedContext, bool allowsMultipleExecutions)
        {
            _canExecute = canExecute;
            _onException = onException;
            _continueOnCapturedContext = continueOnCapturedContext;
            AllowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>When false, the command cannot execute while an execution is still running.</summary>
        public bool AllowsMultipleExecutions { get; }

        public bool IsExecuting => Volatile.Read(ref _executionCount) > 0;

        public bool CanExecute(object parameter) =>
            (AllowsMultipleExecutions || !IsExecuting) && (_canExecute?.Invoke(parameter) ?? true);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected async Task RunAsync(Func<Task> execute)
        {
            if (Interlocked.Increment(ref _executionCount) == 1 && !AllowsMultipleExecutions)
                RaiseCanExecuteChanged();
            try
            {
                await execute().ConfigureAwait(_continueOnCapturedContext);
            }
            finally
            {
                if (Interlocked.Decrement(ref _executionCount) == 0 && !AllowsMultipleExecutions)
                    RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Starts the task without waiting. An exception goes to onException when one was given; otherwise it is
        /// rethrown from this async void method, to the synchronization context, as an unhandled exception.
        /// </summary>
        protected async void FireAndForget(Task task)
        {
            try
            {
                await task.ConfigureAwait(_continueOnCapturedContext);
            }
            catch (Exception ex) when (_onException != null)
            {
                _onException(ex);
            }
        }
    }

    public class AsyncCommand : AsyncCommandBase, IAsyncCommand
    {
        private readonly Func<Task> _execute;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync() => RunAsync(_execute);

        public void Execute(object parameter) => FireAndForget(ExecuteAsync());
    }

    public class AsyncCommand<T> : AsyncCommandBase, IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync(T parameter) => RunAsync(() => _execute(parameter));

        /// <summary>Runs with the parameter, which must be a <typeparamref name="T"/> (or null when T allows it).</summary>
        public void Execute(object parameter)
        {
            if (parameter is T value)
                FireAndForget(ExecuteAsync(value));
            else if (parameter == null && default(T) == null)
                FireAndForget(ExecuteAsync(default));
            else
                throw new ArgumentException(
                    $"AsyncCommand<{typeof(T).Name}> got a parameter of type {parameter?.GetType().Name ?? "null"}.", nameof(parameter));
        }
    }
}

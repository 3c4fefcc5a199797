// Stand-in for Prism's DelegateCommand and DelegateCommand<T> (Prism.Commands): an ICommand over an action and an optional can-execute check.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute() => execute();

        public bool CanExecute() => canExecute?.Invoke() ?? true;

        /// <summary>
        /// Handlers run at once on the caller's thread, whereas Prism posts them to the
        /// synchronization context it captured.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        void ICommand.Execute(object parameter) => Execute();

        bool ICommand.CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        /// <summary>
        /// Any T is accepted here; Prism's constructor throws for a non-nullable value type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(T parameter) => execute(parameter);

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        void ICommand.Execute(object parameter) => Execute(parameter == null ? default : (T)parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default : (T)parameter);
    }
}

/*
 * Holds up to three labelled actions, primary, secondary and close, each pairing a text with a
 * command, and every property raises change notification so bound buttons update when an action is
 * swapped.
 */
using Prism.Mvvm;
using System.Windows.Input;

namespace RalteLix.ViewModels.Partials
{
    public class SubscribedActionsViewModel : BindableBase
    {
        private SubscribedActionViewModel _primaryAction;
        private SubscribedActionViewModel _secondaryAction;
        private SubscribedActionViewModel _closeAction;


        public SubscribedActionViewModel PrimaryAction { get => _primaryAction; set => SetProperty(ref _primaryAction, value); }
        public SubscribedActionViewModel SecondaryAction { get => _secondaryAction; set => SetProperty(ref _secondaryAction, value); }
        public SubscribedActionViewModel CloseAction { get => _closeAction; set => SetProperty(ref _closeAction, value); }
    }

    /// <summary>
    /// Any property may be left null; nothing here checks that an action or its command is set.
    /// </summary>
    public class SubscribedActionViewModel : BindableBase
    {
        private string _text;
        private ICommand _command;

        public string Text { get => _text; set => SetProperty(ref _text, value); }
        public ICommand Command { get => _command; set => SetProperty(ref _command, value); }
    }
}

// Stand-in for Xamarin.CommunityToolkit's UserStoppedTypingBehavior (Xamarin.CommunityToolkit.Behaviors): runs Command once the text of its InputView has stopped changing for StoppedTypingTimeThreshold ms.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// After each text change of the attached InputView, waits StoppedTypingTimeThreshold milliseconds; if no
    /// other change came, and the text has at least MinimumLengthThreshold characters, it runs Command (on the
    /// main thread) with CommandParameter, or with the text when no parameter is set. The behaviour takes the
    /// view's BindingContext, so <c>{Binding ...}</c> on it binds to the view model.
    /// </summary>
    public class UserStoppedTypingBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(UserStoppedTypingBehavior));

        public static readonly BindableProperty StoppedTypingTimeThresholdProperty =
            BindableProperty.Create(nameof(StoppedTypingTimeThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 1000);

        public static readonly BindableProperty MinimumLengthThresholdProperty =
            BindableProperty.Create(nameof(MinimumLengthThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 0);

        public static readonly BindableProperty ShouldDismissKeyboardAutomaticallyProperty =
            BindableProperty.Create(nameof(ShouldDismissKeyboardAutomatically), typeof(bool), typeof(UserStoppedTypingBehavior), false);

        private CancellationTokenSource _pending;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public int StoppedTypingTimeThreshold
        {
            get => (int)GetValue(StoppedTypingTimeThresholdProperty);
            set => SetValue(StoppedTypingTimeThresholdProperty, value);
        }

        public int MinimumLengthThreshold
        {
            get => (int)GetValue(MinimumLengthThresholdProperty);
            set => SetValue(MinimumLengthThresholdProperty, value);
        }

        public bool ShouldDismissKeyboardAutomatically
        {
            get => (bool)GetValue(ShouldDismissKeyboardAutomaticallyProperty);
            set => SetValue(ShouldDismissKeyboardAutomaticallyProperty, value);
        }

        protected override void OnAttachedTo(InputView view)
        {
            base.OnAttachedTo(view);
            SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: view));
            view.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView view)
        {
            view.TextChanged -= OnTextChanged;
            _pending?.Cancel();
            RemoveBinding(BindingContextProperty);
            base.OnDetachingFrom(view);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var view = (InputView)sender;
            _pending?.Cancel();
            var pending = new CancellationTokenSource();
            _pending = pending;

            Task.Delay(StoppedTypingTimeThreshold, pending.Token).ContinueWith(t =>
            {
                if (t.IsCanceled || pending.IsCancellationRequested)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!pending.IsCancellationRequested)
                        OnStoppedTyping(view);
                });
            }, TaskScheduler.Default);
        }

        private void OnStoppedTyping(InputView view)
        {
            var text = view.Text ?? string.Empty;
            if (text.Length < MinimumLengthThreshold)
                return;

            if (ShouldDismissKeyboardAutomatically)
                view.Unfocus();

            var parameter = CommandParameter ?? text;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}

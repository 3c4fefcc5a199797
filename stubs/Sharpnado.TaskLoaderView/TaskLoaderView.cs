// Stand-in for Sharpnado's TaskLoaderView (Sharpnado.TaskLoaderView): shows the loading view while its notifier's task runs, the error view (or error text) when it failed, the empty view when it returned nothing, else its content.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Sharpnado.TaskLoaderView
{
    /// <summary>
    /// A ContentView whose displayed <c>Content</c> follows the notifier's state. What the app assigns to
    /// <c>Content</c> (in XAML or C#) is taken as the result view, unless <see cref="ResultView"/> is set.
    /// </summary>
    public class TaskLoaderView : ContentView
    {
        public static readonly BindableProperty TaskLoaderNotifierProperty =
            BindableProperty.Create(nameof(TaskLoaderNotifier), typeof(ITaskLoaderNotifier), typeof(TaskLoaderView),
                propertyChanged: (b, o, n) => ((TaskLoaderView)b).OnNotifierChanged((ITaskLoaderNotifier)o, (ITaskLoaderNotifier)n));

        public static readonly BindableProperty LoadingViewProperty =
            BindableProperty.Create(nameof(LoadingView), typeof(View), typeof(TaskLoaderView), propertyChanged: OnViewChanged);

        public static readonly BindableProperty EmptyViewProperty =
            BindableProperty.Create(nameof(EmptyView), typeof(View), typeof(TaskLoaderView), propertyChanged: OnViewChanged);

        public static readonly BindableProperty ErrorViewProperty =
            BindableProperty.Create(nameof(ErrorView), typeof(View), typeof(TaskLoaderView), propertyChanged: OnViewChanged);

        public static readonly BindableProperty ResultViewProperty =
            BindableProperty.Create(nameof(ResultView), typeof(View), typeof(TaskLoaderView), propertyChanged: OnViewChanged);

        private View _content;
        private bool _switching;
        private ActivityIndicator _defaultLoadingView;
        private Label _defaultErrorView;

        public ITaskLoaderNotifier TaskLoaderNotifier
        {
            get => (ITaskLoaderNotifier)GetValue(TaskLoaderNotifierProperty);
            set => SetValue(TaskLoaderNotifierProperty, value);
        }

        /// <summary>Shown while a first load runs (default: a running ActivityIndicator).</summary>
        public View LoadingView
        {
            get => (View)GetValue(LoadingViewProperty);
            set => SetValue(LoadingViewProperty, value);
        }

        /// <summary>Shown when the load succeeded with null or an empty collection (default: the result view).</summary>
        public View EmptyView
        {
            get => (View)GetValue(EmptyViewProperty);
            set => SetValue(EmptyViewProperty, value);
        }

        /// <summary>Shown when the load failed (default: a Label with the error message).</summary>
        public View ErrorView
        {
            get => (View)GetValue(ErrorViewProperty);
            set => SetValue(ErrorViewProperty, value);
        }

        /// <summary>Shown when the load succeeded; when unset, what was assigned to Content.</summary>
        public View ResultView
        {
            get => (View)GetValue(ResultViewProperty);
            set => SetValue(ResultViewProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ContentProperty.PropertyName && !_switching)
            {
                _content = Content;
                UpdateShownView();
            }
        }

        private static void OnViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TaskLoaderView)bindable).UpdateShownView();
        }

        private void OnNotifierChanged(ITaskLoaderNotifier oldNotifier, ITaskLoaderNotifier newNotifier)
        {
            if (oldNotifier != null)
                oldNotifier.PropertyChanged -= OnNotifierPropertyChanged;
            if (newNotifier != null)
                newNotifier.PropertyChanged += OnNotifierPropertyChanged;
            UpdateShownView();
        }

        private void OnNotifierPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateShownView();
        }

        private View PickView()
        {
            var result = ResultView ?? _content;
            var notifier = TaskLoaderNotifier;
            if (notifier == null)
                return result;

            if (notifier.ShowLoader)
                return LoadingView ?? (_defaultLoadingView ??= new ActivityIndicator { IsRunning = true });

            if (notifier.ShowError)
            {
                if (ErrorView != null)
                    return ErrorView;
                _defaultErrorView ??= new Label { HorizontalTextAlignment = TextAlignment.Center };
                _defaultErrorView.Text = notifier.ErrorMessage;
                return _defaultErrorView;
            }

            if (notifier.ShowEmpty && EmptyView != null)
                return EmptyView;

            return result;
        }

        private void UpdateShownView()
        {
            var view = PickView();
            if (ReferenceEquals(view, Content))
                return;

            _switching = true;
            try
            {
                Content = view;
            }
            finally
            {
                _switching = false;
            }
        }
    }
}

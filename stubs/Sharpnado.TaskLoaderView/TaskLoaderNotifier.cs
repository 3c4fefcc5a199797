// Stand-in for Sharpnado's TaskLoaderNotifier (Sharpnado.TaskLoaderView): runs a loading task and tells the view whether it is loading, refreshing, failed, empty or done.
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sharpnado.TaskLoaderView
{
    /// <summary>What a <see cref="TaskLoaderView"/> reads from a notifier, whatever its result type.</summary>
    public interface ITaskLoaderNotifier : INotifyPropertyChanged
    {
        bool ShowLoader { get; }
        bool ShowRefresher { get; }
        bool ShowError { get; }
        bool ShowEmpty { get; }
        string ErrorMessage { get; }
    }

    public class TaskLoaderNotifier<TData> : ITaskLoaderNotifier
    {
        private enum LoadState { NotStarted, Running, Succeeded, Failed }

        private Func<bool, Task<TData>> _loadingTaskSource;
        private LoadState _state;
        private int _version;
        private bool _showLoader;
        private bool _showRefresher;
        private TData _result;
        private Exception _error;

        public TaskLoaderNotifier()
        {
            RefreshCommand = new Command(() =>
            {
                if (_loadingTaskSource != null)
                    Start(true);
            });
        }

        /// <summary>Keeps the loading function; it runs on Load and on RefreshCommand (argument: is refreshing).</summary>
        public TaskLoaderNotifier(Func<bool, Task<TData>> loadingTaskSource)
            : this()
        {
            _loadingTaskSource = loadingTaskSource;
        }

        /// <summary>
        /// This app calls it once, as <c>new TaskLoaderNotifier&lt;bool&gt;(false)</c>; nothing in the app's code
        /// says what the flag means, so the stand-in accepts it and changes nothing with it.
        /// </summary>
        public TaskLoaderNotifier(bool option)
            : this()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The last successful result (kept while a later load runs).</summary>
        public TData Result
        {
            get => _result;
            private set => Set(ref _result, value);
        }

        /// <summary>Why the last load failed, or null.</summary>
        public Exception Error
        {
            get => _error;
            private set
            {
                if (Set(ref _error, value))
                    OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string ErrorMessage => _error?.Message;

        /// <summary>True while a first load (not a refresh) runs; the app may also set it, e.g. before the first Load.</summary>
        public bool ShowLoader
        {
            get => _showLoader;
            set => Set(ref _showLoader, value);
        }

        /// <summary>True while a refresh runs; bound two-way to a RefreshView's IsRefreshing.</summary>
        public bool ShowRefresher
        {
            get => _showRefresher;
            set => Set(ref _showRefresher, value);
        }

        public bool ShowError => _state == LoadState.Failed;

        /// <summary>True when the last load succeeded with null or an empty collection.</summary>
        public bool ShowEmpty => _state == LoadState.Succeeded && IsEmpty(_result);

        public bool IsRunning => _state == LoadState.Running;

        public bool IsSuccessfullyCompleted => _state == LoadState.Succeeded;

        public bool IsFaulted => _state == LoadState.Failed;

        public bool IsRunningOrSuccessfullyCompleted => IsRunning || IsSuccessfullyCompleted;

        /// <summary>Runs the loading function again as a refresh (ShowRefresher instead of ShowLoader).</summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Starts a load with the given function (its argument tells whether it is a refresh); the function is
        /// kept for RefreshCommand. A newer Load or refresh supersedes one still running.
        /// </summary>
        public void Load(Func<bool, Task<TData>> loadingTaskSource)
        {
            _loadingTaskSource = loadingTaskSource;
            Start(false);
        }

        private async void Start(bool isRefreshing)
        {
            var version = ++_version;
            Error = null;
            SetState(LoadState.Running);
            ShowLoader = !isRefreshing;
            ShowRefresher = isRefreshing;

            TData result = default;
            Exception error = null;
            try
            {
                result = await _loadingTaskSource(isRefreshing);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (version != _version)
                return;

            if (error == null)
            {
                Result = result;
                SetState(LoadState.Succeeded);
            }
            else
            {
                Error = error;
                SetState(LoadState.Failed);
            }

            ShowLoader = false;
            ShowRefresher = false;
        }

        private void SetState(LoadState state)
        {
            _state = state;
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(IsSuccessfullyCompleted));
            OnPropertyChanged(nameof(IsFaulted));
            OnPropertyChanged(nameof(IsRunningOrSuccessfullyCompleted));
            OnPropertyChanged(nameof(ShowError));
            OnPropertyChanged(nameof(ShowEmpty));
        }

        private static bool IsEmpty(TData result)
        {
            if (result == null)
                return true;
            if (result is ICollection collection)
                return collection.Count == 0;
            return false;
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

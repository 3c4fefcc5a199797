// Stand-in for Xamarin.Forms' Android platform (what Forms.Init sets up): device services with no renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalteLix.StandIn.Host
{
    /// <summary>Installs the host as Xamarin.Forms' platform (Device.PlatformServices, Device.Info, system resources).</summary>
    public sealed class HostPlatform : IPlatformServices
    {
        /// <summary>Phone screen in device-independent units (a common Android phone).</summary>
        public static readonly Size ScreenSize = new Size(411, 731);

        private readonly HostLoop loop;
        private readonly Action<string> notice;

        private HostPlatform(HostLoop loop, Action<string> notice)
        {
            this.loop = loop;
            this.notice = notice;
        }

        /// <summary>What Forms.Init does on the phone, with the host's loop as the main thread.</summary>
        public static HostPlatform Install(HostLoop loop, Action<string> notice)
        {
            var platform = new HostPlatform(loop, notice);
            Device.PlatformServices = platform;
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.Register<IDeserializer, HostDeserializer>();
            Ticker.SetDefault(new HostTicker(loop));
            return platform;
        }

        /// <summary>Set when the app asked to quit.</summary>
        public bool QuitRequested { get; private set; }

        public bool IsInvokeRequired => !loop.IsLoopThread;

        /// <summary>
        /// Always Light in this stub, whereas the Android platform reports the theme the system is
        /// using.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new HostTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns fixed sizes and ignores targetElementType and useOldSizes. The Android platform
        /// chooses its sizes by element type and honours the old-sizes setting.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas the Android platform looks the name up
        /// among its system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        // No renderer shows pictures, so nothing is downloaded for them.
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        /// <summary>
        /// Only writes a notice, whereas the Android platform starts an activity that opens the
        /// address.
        /// </summary>
        public void OpenUriAction(Uri uri) => notice("[browser] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication()
        {
            QuitRequested = true;
            notice("[app] quit");
        }

        // A rough text measure: no renderer, so sizes come from the text length and the font size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double fontSize = 14;
            string text = null;
            switch (view)
            {
                case Label l: fontSize = l.FontSize; text = l.FormattedText?.ToString() ?? l.Text; break;
                case Button b: fontSize = b.FontSize; text = b.Text; break;
                case Entry e: fontSize = e.FontSize; text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; break;
                case Editor ed: fontSize = ed.FontSize; text = ed.Text; break;
            }
            if (fontSize <= 0) fontSize = 14;
            var width = Math.Max(1, (text ?? "").Length) * fontSize * 0.55 + (view is Button || view is Entry ? 32 : 0);
            var lineHeight = fontSize * 1.35 + (view is Button || view is Entry ? 24 : 0);
            var lines = 1.0;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            if (view is Image || view is ImageButton) { width = 40; lineHeight = 40; }
            return new SizeRequest(new Size(width, lineHeight * lines));
        }

        private sealed class HostDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(ScreenSize.Width * ScalingFactor, ScreenSize.Height * ScalingFactor);
            public override Size ScaledScreenSize => ScreenSize;
            /// <summary>
            /// A fixed density in this stub. On Android it comes from the device's display metrics,
            /// so PixelScreenSize is always 411 × 2.625 by 731 × 2.625 here.
            /// </summary>
            public override double ScalingFactor => 2.625;
        }

        // Animations are not drawn: the ticker reports the system's animations off, so they jump to their end.
        private sealed class HostTicker : Ticker
        {
            private readonly HostLoop loop;
            private bool enabled;
            public HostTicker(HostLoop loop) { this.loop = loop; }
            public override bool SystemEnabled => false;
            protected override void EnableTimer()
            {
                enabled = true;
                loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
            }
            protected override void DisableTimer() => enabled = false;
        }
    }

    /// <summary>The platform's system resources (styles Device.Styles refers to): none here.</summary>
    public sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties kept in memory for the run.</summary>
    public sealed class HostDeserializer : IDeserializer
    {
        private static IDictionary<string, object> saved = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private storage: a folder under the temp directory.</summary>
    public sealed class HostStorage : IIsolatedStorageFile
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "raltelix-host-store");
        private static string Full(string path) => Path.Combine(Root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

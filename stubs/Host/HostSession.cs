// Stand-in for the phone running the app: starts it on the host platform, shows each screen as text and carries out taps, typing and back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalteLix.StandIn.Host
{
    /// <summary>
    /// One run of an app on the host: <c>var s = new HostSession(() => new App(null)); s.Start(); s.Run("tap 3");</c>.
    /// Every method is called from a thread other than the host's loop; the app itself runs on the loop.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly Func<Application> createApp;
        private readonly List<string> notices = new List<string>();
        private List<Page> appeared = new List<Page>();

        public HostSession(Func<Application> createApp)
        {
            this.createApp = createApp;
        }

        /// <summary>How long the app must stay idle before its screen is read.</summary>
        public TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(300);
        /// <summary>The idle time wanted while async void work (a command, OnInitialized) is still running.</summary>
        public TimeSpan BusyQuietPeriod { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>The longest wait for the app to finish reacting.</summary>
        public TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(15);

        public HostLoop Loop { get; private set; }
        public HostPlatform Platform { get; private set; }
        public HostDialogs Dialogs { get; private set; }
        public Application App { get; private set; }

        /// <summary>Exceptions that escaped the app's work on the loop (a crash on a phone).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>The screen last shown (the one whose numbers tap and type refer to).</summary>
        public ScreenSnapshot Current { get; private set; }

        /// <summary>True after "quit", or when the app asked to quit.</summary>
        public bool Closed { get; private set; }

        /// <summary>Sets up the platform, creates the app, starts it (OnStart) and returns the first screen.</summary>
        public string Start()
        {
            Loop = new HostLoop();
            Loop.UnhandledException += e =>
            {
                lock (notices)
                {
                    Errors.Add(e);
                    notices.Add("[crash] " + e.GetType().Name + ": " + e.Message);
                }
            };
            Loop.Invoke(() =>
            {
                Platform = HostPlatform.Install(Loop, Notice);
                Dialogs = new HostDialogs();
                ClearPopups();
                App = createApp();
                Application.Current = App;
                App.SendStart();
            });
            Loop.Touch();
            return Screen();
        }

        /// <summary>Adds a line shown above the next screen (e.g. "[browser] open ...").</summary>
        public void Notice(string text)
        {
            lock (notices) notices.Add(text);
        }

        /// <summary>Runs a function on the loop thread (where the app's objects live) and returns its result.</summary>
        public T OnLoop<T>(Func<T> func) => Loop.Invoke(func);

        public void OnLoop(Action action) => Loop.Invoke(action);

        // ---------------------------------------------------------------- commands

        /// <summary>Carries out one command line (tap N, type N text, back, scroll, quit) and returns what the screen then shows.</summary>
        public string Run(string command)
        {
            var text = (command ?? "").Trim();
            var verb = text.Split(' ')[0].ToLowerInvariant();
            var rest = text.Length > verb.Length ? text.Substring(verb.Length).TrimStart() : "";
            switch (verb)
            {
                case "tap" when int.TryParse(rest, out var n): return Tap(n);
                case "type":
                    var space = rest.IndexOf(' ');
                    var number = space < 0 ? rest : rest.Substring(0, space);
                    if (int.TryParse(number, out var m)) return TypeText(m, space < 0 ? "" : rest.Substring(space + 1));
                    break;
                case "back": return Back();
                case "scroll": return Scroll();
                case "quit":
                    Closed = true;
                    return "";
                case "": return Screen();
            }
            Notice("(commands: tap N | type N text | back | scroll | quit)");
            return Screen();
        }

        /// <summary>A finger on line N: the element's own action, else that of the nearest element around it.</summary>
        public string Tap(int number)
        {
            var line = Current?.Line(number);
            if (line == null) Notice($"(there is no line {number})");
            else if (line.Tap == null) Notice($"(line {number}: nothing happens)");
            else Act(line.Tap);
            return Screen();
        }

        /// <summary>Types text into line N (an entry, editor or prompt): its Text is set, so TextChanged and bindings run.</summary>
        public string TypeText(int number, string text)
        {
            var line = Current?.Line(number);
            if (line == null) Notice($"(there is no line {number})");
            else if (line.Type == null) Notice($"(line {number} takes no text)");
            else Act(() => line.Type(text));
            return Screen();
        }

        /// <summary>The hardware back button.</summary>
        public string Back()
        {
            Act(BackOnLoop);
            return Screen();
        }

        /// <summary>A finger scrolling to the end of the lists on the screen: each that has a remaining-items threshold is told it was reached.</summary>
        public string Scroll()
        {
            var lists = Current?.Lists.Where(l => l.RemainingItemsThreshold >= 0).ToList() ?? new List<ItemsView>();
            Act(() => lists.ForEach(l => l.SendRemainingItemsThresholdReached()));
            return Screen();
        }

        /// <summary>Taps the first line whose text contains the given text (tappable lines first). Throws if none.</summary>
        public string FindAndTap(string text)
        {
            Screen();
            var line = Find(text, l => l.Tap != null) ?? Find(text, l => true)
                ?? throw new InvalidOperationException($"Nothing on the screen shows \"{text}\":\n{Current}");
            return Tap(line.Number);
        }

        /// <summary>Types into the first field whose line (placeholder, hint or text) contains the label. Throws if none.</summary>
        public string Type(string placeholderOrLabel, string text)
        {
            Screen();
            var line = Find(placeholderOrLabel, l => l.Type != null)
                ?? throw new InvalidOperationException($"No field on the screen is labelled \"{placeholderOrLabel}\":\n{Current}");
            return TypeText(line.Number, text);
        }

        private ScreenLine Find(string text, Func<ScreenLine, bool> filter) =>
            Current.Lines.FirstOrDefault(l => l.Number > 0 && filter(l) && l.Text.Contains(text, StringComparison.Ordinal))
            ?? Current.Lines.FirstOrDefault(l => l.Number > 0 && filter(l) && l.Text.Contains(text, StringComparison.OrdinalIgnoreCase));

        private void Act(Action action)
        {
            try { Loop.Invoke(action); }
            catch (Exception e)
            {
                lock (notices)
                {
                    Errors.Add(e);
                    notices.Add("[crash] " + e.GetType().Name + ": " + e.Message);
                }
            }
            Loop.Touch();
        }

        // ---------------------------------------------------------------- the screen

        /// <summary>Waits until the app has finished reacting, then returns the notices and the screen as text.</summary>
        public string Screen()
        {
            Settle();
            Current = Loop.Invoke(() => ScreenWalker.Capture(App, Dialogs));
            var sb = new StringBuilder();
            lock (notices)
            {
                foreach (var n in notices) sb.AppendLine(n);
                notices.Clear();
            }
            sb.Append(Current);
            if (Platform.QuitRequested) Closed = true;
            return sb.ToString();
        }

        /// <summary>
        /// Pumps until the loop has been idle for QuietPeriod (BusyQuietPeriod while async void work is pending
        /// and no dialog or popup waits for the user), with pages' Appearing/Disappearing sent as a phone would; at most MaxSettle.
        /// </summary>
        public void Settle()
        {
            if (Loop.IsLoopThread) throw new InvalidOperationException("Settle waits for the loop; call it from another thread.");
            var start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < MaxSettle)
            {
                Thread.Sleep(15);
                if (!Loop.IsQuiet(QuietPeriod)) continue;
                var overlay = false;
                var changed = Loop.Invoke(() =>
                {
                    overlay = Dialogs.Top != null || ScreenWalker.PopupStack().Count > 0;
                    return UpdateLifecycle();
                });
                if (changed) { Loop.Touch(); continue; }
                if (Loop.PendingAsyncVoid > 0 && !overlay && !Loop.IsQuiet(BusyQuietPeriod)) continue;
                return;
            }
            Notice($"[host] the app was still busy after {MaxSettle.TotalSeconds:0} s");
        }

        /// <summary>Sends Disappearing to pages no longer shown and Appearing to pages now shown (as their renderers would).</summary>
        private bool UpdateLifecycle()
        {
            var now = new List<Page>();
            var basePage = ScreenWalker.BasePage(App);
            if (basePage != null) now.AddRange(ScreenWalker.Chain(basePage));
            foreach (var popup in ScreenWalker.PopupStack()) now.AddRange(ScreenWalker.Chain(popup));
            var changed = false;
            for (var i = appeared.Count - 1; i >= 0; i--)
            {
                if (now.Contains(appeared[i])) continue;
                appeared[i].SendDisappearing();
                changed = true;
            }
            foreach (var page in now)
            {
                if (appeared.Contains(page)) continue;
                if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
                page.SendAppearing();
                changed = true;
            }
            appeared = now;
            return changed;
        }

        // ---------------------------------------------------------------- back

        private void BackOnLoop()
        {
            var dialog = Dialogs.Top;
            if (dialog != null) { dialog.Cancel(); return; }
            var popups = ScreenWalker.PopupStack();
            var basePage = ScreenWalker.BasePage(App);
            var leaf = popups.Count > 0 ? popups[popups.Count - 1] : basePage == null ? null : ScreenWalker.Chain(basePage).Last();
            if (leaf == null) return;

            // A page that handles back itself (overrides OnBackButtonPressed) gets it first.
            var handler = leaf.GetType().GetMethod("OnBackButtonPressed", BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
            if (handler != null && handler.DeclaringType.Assembly != typeof(Page).Assembly && leaf.SendBackButtonPressed()) return;

            // Prism: the app's (else the page's view model's) navigation service goes back, as Prism does on a phone.
            var navigation = FindNavigationService(App) ?? FindNavigationService(leaf.BindingContext);
            var goBack = navigation?.GetType().GetMethods().Where(m => m.Name == "GoBackAsync").OrderBy(m => m.GetParameters().Length).FirstOrDefault()
                ?? navigation?.GetType().GetInterfaces().SelectMany(i => i.GetMethods()).Where(m => m.Name == "GoBackAsync").OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (goBack != null)
            {
                GoBackThenFallBack(navigation, goBack);
                return;
            }
            FormsBack();
        }

        private async void GoBackThenFallBack(object navigation, MethodInfo goBack)
        {
            var task = (Task)goBack.Invoke(navigation, goBack.GetParameters().Select(DefaultOf).ToArray());
            await task;
            var result = task.GetType().GetProperty("Result")?.GetValue(task);
            if (result?.GetType().GetProperty("Success")?.GetValue(result) is bool ok && !ok) FormsBack();
        }

        // A new start has no popups open (the popup stack is static: one left by an earlier session is removed).
        private static void ClearPopups()
        {
            var nav = ScreenWalker.PopupNavigationInstance();
            var remove = nav?.GetType().GetMethods().FirstOrDefault(m => m.Name == "RemovePageAsync");
            if (remove == null) return;
            foreach (var page in ScreenWalker.PopupStack().Reverse())
                remove.Invoke(nav, remove.GetParameters().Select((p, i) => i == 0 ? page : DefaultOf(p)).ToArray());
        }

        /// <summary>Back without Prism: pop the top popup, else the top modal page, else the innermost NavigationPage.</summary>
        private void FormsBack()
        {
            if (ScreenWalker.PopupStack().Count > 0)
            {
                var nav = ScreenWalker.PopupNavigationInstance();
                var pop = nav.GetType().GetMethods().Where(m => m.Name == "PopAsync").OrderBy(m => m.GetParameters().Length).First();
                pop.Invoke(nav, pop.GetParameters().Select(DefaultOf).ToArray());
                return;
            }
            var main = App.MainPage;
            if (main?.Navigation.ModalStack.Count > 0) { main.Navigation.PopModalAsync(); return; }
            var np = ScreenWalker.Chain(ScreenWalker.BasePage(App) ?? main).OfType<NavigationPage>().LastOrDefault(p => p.Navigation.NavigationStack.Count > 1);
            if (np != null) { np.PopAsync(); return; }
            Notice("[back] nothing to go back to (a phone would leave the app)");
        }

        private static object DefaultOf(ParameterInfo p) =>
            p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;

        /// <summary>A property or field (any visibility) that holds an INavigationService (Prism's), or null.</summary>
        private static object FindNavigationService(object owner)
        {
            if (owner == null) return null;
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            for (var t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(all))
                    if (p.GetIndexParameters().Length == 0 && IsNavigationService(p.PropertyType) && p.GetValue(owner) is object v) return v;
                foreach (var f in t.GetFields(all))
                    if (IsNavigationService(f.FieldType) && f.GetValue(owner) is object v) return v;
            }
            return null;
        }

        private static bool IsNavigationService(Type t) =>
            t.Name == "INavigationService" || t.GetInterfaces().Any(i => i.Name == "INavigationService");

        public void Dispose()
        {
            if (Loop == null) return;
            try { Loop.Invoke(() => Dialogs?.Dispose()); } catch (Exception) { }
            Loop.Dispose();
        }
    }
}

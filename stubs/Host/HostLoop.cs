// Stand-in for the phone's UI thread (Android main looper): one thread that runs posted work and timers.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace RalteLix.StandIn.Host
{
    /// <summary>
    /// The host's main thread. Everything the app does on "the UI thread" (posts, await continuations,
    /// Device.BeginInvokeOnMainThread, Device.StartTimer) runs here, one item at a time.
    /// </summary>
    public sealed class HostLoop : IDisposable
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<LoopTimer> timers = new List<LoopTimer>();
        private readonly Thread thread;
        private bool running = true;
        private bool executing;
        private int pendingAsyncVoid;
        private DateTime lastActivity = DateTime.UtcNow;

        private sealed class LoopTimer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; }

        public HostLoop()
        {
            Context = new LoopSynchronizationContext(this);
            var started = new ManualResetEventSlim();
            thread = new Thread(() => { SynchronizationContext.SetSynchronizationContext(Context); started.Set(); Run(); })
            {
                IsBackground = true,
                Name = "host main thread"
            };
            thread.Start();
            started.Wait();
        }

        /// <summary>The synchronization context of the loop thread: await continuations come back here.</summary>
        public SynchronizationContext Context { get; }

        /// <summary>Called with each exception that escapes a work item (an unhandled crash on a phone).</summary>
        public event Action<Exception> UnhandledException;

        public bool IsLoopThread => Thread.CurrentThread == thread;

        /// <summary>Async void methods started on the loop that have not finished yet.</summary>
        public int PendingAsyncVoid { get { lock (gate) return pendingAsyncVoid; } }

        /// <summary>Queues work onto the loop thread.</summary>
        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs on the loop thread after the interval, again while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>How long Invoke waits for a loop thread that is stuck in the app's work before it gives up.</summary>
        public TimeSpan InvokeTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Runs the function on the loop thread and waits for its result (exceptions are passed on).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsLoopThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                PostQuiet(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                if (!done.Wait(InvokeTimeout)) throw new TimeoutException("The app's main thread has not answered for " + InvokeTimeout.TotalSeconds + " s (it is blocked).");
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Marks "the app just did something" (so the quiet period starts again).</summary>
        public void Touch() { lock (gate) lastActivity = DateTime.UtcNow; }

        /// <summary>
        /// True when nothing is queued or running and no work has run for the given time.
        /// Timers that fall due within that time count as work to come.
        /// </summary>
        public bool IsQuiet(TimeSpan quiet)
        {
            lock (gate)
            {
                var now = DateTime.UtcNow;
                if (queue.Count > 0 || executing) return false;
                foreach (var t in timers) if (t.Due <= now + quiet) return false;
                return now - lastActivity >= quiet;
            }
        }

        // Work of the host itself (screen, lifecycle checks): does not count as the app's activity.
        private readonly HashSet<Action> quietItems = new HashSet<Action>();
        private void PostQuiet(Action action)
        {
            lock (gate) { quietItems.Add(action); }
            Post(action);
        }

        private void Run()
        {
            while (true)
            {
                Action next = null;
                bool isTimer = false;
                LoopTimer timer = null;
                lock (gate)
                {
                    while (running && next == null && timer == null)
                    {
                        var now = DateTime.UtcNow;
                        if (queue.Count > 0) { next = queue.Dequeue(); break; }
                        DateTime? soonest = null;
                        foreach (var t in timers)
                        {
                            if (t.Due <= now) { timer = t; break; }
                            if (soonest == null || t.Due < soonest) soonest = t.Due;
                        }
                        if (timer != null) { timers.Remove(timer); isTimer = true; break; }
                        var wait = soonest == null ? Timeout.InfiniteTimeSpan : soonest.Value - now;
                        if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
                        Monitor.Wait(gate, wait);
                    }
                    if (!running) return;
                    executing = true;
                    var quietItem = next != null && quietItems.Remove(next);
                    if (!quietItem) lastActivity = DateTime.UtcNow;
                }
                try
                {
                    if (isTimer)
                    {
                        if (timer.Callback())
                        {
                            lock (gate) { timer.Due = DateTime.UtcNow + timer.Interval; timers.Add(timer); }
                        }
                    }
                    else next();
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    lock (gate) { executing = false; }
                }
            }
        }

        public void Dispose()
        {
            lock (gate) { running = false; Monitor.PulseAll(gate); }
        }

        private sealed class LoopSynchronizationContext : SynchronizationContext
        {
            private readonly HostLoop loop;
            public LoopSynchronizationContext(HostLoop loop) { this.loop = loop; }
            public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (loop.IsLoopThread) d(state);
                else loop.Invoke(() => d(state));
            }
            public override void OperationStarted() { lock (loop.gate) loop.pendingAsyncVoid++; }
            public override void OperationCompleted() { lock (loop.gate) { loop.pendingAsyncVoid--; loop.lastActivity = DateTime.UtcNow; } }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

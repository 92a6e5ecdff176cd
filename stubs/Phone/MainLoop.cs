// The phone stand-in: its main loop. One UI thread runs posted work and timers as its
// SynchronizationContext, so awaits come back to it; RunUntilIdle pumps it after each command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace TorvaNia.PhoneHost
{
    /// <summary>
    /// The UI thread's work queue and timers. Work runs only inside RunUntilIdle, on the thread
    /// that created the loop.
    /// </summary>
    internal sealed class MainLoop : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private readonly object gate = new object();
        private readonly Queue<(SendOrPostCallback Callback, object State)> work = new Queue<(SendOrPostCallback, object)>();
        private readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private readonly int ownerThread = Environment.CurrentManagedThreadId;
        private int httpInFlight;

        /// <summary>
        /// Called after each piece of work, e.g. to send Appearing to a page that was pushed.
        /// </summary>
        public Action AfterWork;

        /// <summary>
        /// Called with what a piece of work threw; a phone would crash, this one shows it.
        /// </summary>
        public Action<Exception> OnCrash;

        public MainLoop()
        {
            SetSynchronizationContext(this);
            // HttpClient reports each request and its end to this listener, so the idle wait can
            // tell a call in flight from a quiet app.
            DiagnosticListener.AllListeners.Subscribe(this);
        }

        public bool IsMainThread => Environment.CurrentManagedThreadId == ownerThread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                work.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } finally { done.Set(); } }, null);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Device.StartTimer: the callback runs on the loop every interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((DateTime.UtcNow + interval, interval, callback));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs work and due timers until nothing has been queued and no HTTP call has been in
        /// flight for the quiet period, or until the cap has passed.
        /// </summary>
        public void RunUntilIdle(TimeSpan quiet, TimeSpan cap)
        {
            var end = DateTime.UtcNow + cap;
            var lastBusy = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (RunOne())
                {
                    lastBusy = DateTime.UtcNow;
                    continue;
                }
                if (Volatile.Read(ref httpInFlight) > 0)
                {
                    lastBusy = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - lastBusy >= quiet)
                {
                    return;
                }
                lock (gate)
                {
                    if (work.Count == 0)
                    {
                        Monitor.Wait(gate, 10);
                    }
                }
            }
        }

        private bool RunOne()
        {
            Action run = null;
            lock (gate)
            {
                if (work.Count > 0)
                {
                    var (callback, state) = work.Dequeue();
                    run = () => callback(state);
                }
                else
                {
                    int i = timers.FindIndex(t => t.Due <= DateTime.UtcNow);
                    if (i >= 0)
                    {
                        var timer = timers[i];
                        timers.RemoveAt(i);
                        run = () =>
                        {
                            if (timer.Callback())
                            {
                                StartTimer(timer.Interval, timer.Callback);
                            }
                        };
                    }
                }
            }
            if (run == null)
            {
                return false;
            }
            try
            {
                run();
                AfterWork?.Invoke();
            }
            catch (Exception e)
            {
                OnCrash?.Invoke(e);
            }
            return true;
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            Interlocked.Add(ref httpInFlight, e.Key == "System.Net.Http.Request" ? 1 : -1);
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}

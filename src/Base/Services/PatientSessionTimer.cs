/*
 * Runs a one-shot countdown. StartTimer records a finish time, and a background task then blocks
 * on an AutoResetEvent. A System.Threading.Timer polls every 500 ms, first after 1 s, and signals
 * that event once the finish time has passed or StopTimer has set the cancel flag. The task then
 * disposes the timer, clears the running flag and raises Timeout only on expiry. Initialize must
 * run first, because it creates the event and sets the duration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TorvaNia.Base.Services
{
    public class PatientSessionTimer
    {
        private bool _initialized;

        private TimeSpan _durationTimeSpan;
        private bool _isCancelled;
        private DateTime _finishTime;
        private volatile bool _isTimerRunning;
        private Timer _timer;
        private AutoResetEvent _autoResetEvent;
        private bool _timedout;

        public event EventHandler Timeout;

        public bool IsInitialized => _initialized;

        public void Initialize(TimeSpan timeSpan)
        {
            _durationTimeSpan = new TimeSpan(timeSpan.Ticks);

            _isTimerRunning = false;
            _autoResetEvent = new AutoResetEvent(false);
            _timedout = false;
            _initialized = true;
        }

        void TimerCallback(Object state)
        {
            AutoResetEvent autoEvent = (AutoResetEvent)state;

            // A negative result means the finish time is earlier than now. Expiry is checked
            // before cancellation, so when both hold, Timeout is still raised.
            int compareValue = DateTime.Compare(_finishTime, DateTime.Now);

            if (compareValue < 0)
            {
                _timedout = true;
                autoEvent.Set();
            }
            else if(_isCancelled)
            {
                autoEvent.Set();
            }
        }

        public void StartTimer()
        {
            // A second start while running leaves the finish time unchanged; ResetTimer is the way
            // to begin a fresh cycle.
            if(_isTimerRunning)
            {
                return;
            }

            // Initialize for a full cycle, again
            _isCancelled = false;
            _finishTime = DateTime.Now.Add(_durationTimeSpan);
            _isTimerRunning = true;
            _timedout = false;

            Task.Run(() =>
            {
                _timer = new Timer(TimerCallback, _autoResetEvent, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(500));
                _autoResetEvent.WaitOne();  // wait for timer to tell us to exit

                _timer.Dispose();
                _isTimerRunning = false;

                if (_timedout)
                {
                    // Raised on the background task's thread, not the UI thread.
                    Timeout?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public void StopTimer()
        {
            if (!_isTimerRunning)
            {
                return;
            }

            // Only sets the flag; the task exits on the next timer tick, up to about 500 ms later.
            _isCancelled = true;
        }

        public void ResetTimer()
        {
            StopTimer();

            // Spins until the previous task clears _isTimerRunning, so StartTimer does not return
            // early on the running check.
            while (_isTimerRunning)
            {
                // wait for older timer to exit
            }

            StartTimer();
        }
    }
}

using System;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// A one-shot countdown on the Xamarin.Forms timer that calls the callback once after the given
    /// number of seconds, unless it is stopped first.
    /// </summary>
    public class CancelableTimer<T>
    {
        int Seconds;
        System.Func<T> Callback;
        Boolean IsCancelled;
        DateTime finishTime;
        TimeSpan durationTimeSpan;
        int runs;


        public CancelableTimer(int seconds, Func<T> callback)
        {
            Seconds = seconds;
            Callback = callback;
            durationTimeSpan = new TimeSpan(0, 0, Seconds);
        }

        public void StartTimer()
        {
            IsCancelled = false;
            // The deadline uses the wall clock and is checked only once per second, so the
            // callback can fire up to about one second late.
            finishTime = DateTime.Now.Add(durationTimeSpan);
            // Each start counts as a new run, so the device timer of an earlier run stops on its
            // next tick instead of ticking on with this run's flag and deadline.
            int run = ++runs;

            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                // Returning false stops the Device timer, so a stopped timer stops ticking on its
                // next tick.
                if (IsCancelled || run != runs)
                    return false;
                if (DateTime.Compare(finishTime, DateTime.Now) < 0)
                {
                    if (Callback != null)
                        Callback();
                    // Returning false after the callback means it runs only once per StartTimer.
                    return false;
                }
                return true;
            });
        }

        public void StopTimer()
        {
            IsCancelled = true;
        }
    }
}

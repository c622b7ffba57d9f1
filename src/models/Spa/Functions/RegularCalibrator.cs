/*
 * Raises a periodic alarm for the calibration items and runs them when asked. A timer calls
 * OnTimer once each period. Unless the calibrator is disabled, suspended or already calibrating,
 * OnTimer sets Alarmed and passes the calibrator to the callback. Calibrate runs each enabled item
 * in turn, stops early once Abort is called, and then restarts the timer. One lock keeps Suspend,
 * the start of Calibrate, the checks in OnTimer and Dispose from interleaving.
 */
using System;
using System.Threading;
using Svc = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Calls back when the period has passed, enabled and not suspended, so that the items get calibrated.
    /// </summary>
    public class RegularCalibrator : IDisposable
    {
        private readonly Action<RegularCalibrator> callback;
        private readonly Svc.ICalibrationItem[] items;
        private readonly Timer timer;
        private readonly object sync = new object();
        private TimeSpan period = TimeSpan.FromMinutes(30);
        private bool enabled;
        private volatile bool calibrating;
        private volatile bool aborting;

        public RegularCalibrator(Action<RegularCalibrator> callback, Svc.ICalibrationItem[] items)
        {
            this.callback = callback;
            this.items = items;
            Alarmed = new AutoResetEvent(false);
            // The timer is created stopped; it only starts ticking when Period, Enabled or
            // Calibrate calls Restart.
            timer = new Timer(OnTimer);
        }

        public TimeSpan Period
        {
            get { return period; }
            set
            {
                // Restart runs before the field is set, so if the timer refuses a period and
                // throws, the old period stays in place.
                Restart(value);
                period = value;
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                // The timer is restarted even when disabling; OnTimer then ignores the ticks.
                Restart(period);
            }
        }

        public bool Suspending { get; private set; }

        /// <summary>
        /// Set each time the period has passed and the calibration is called for.
        /// </summary>
        public AutoResetEvent Alarmed { get; private set; }

        /// <summary>
        /// Suspends the calibration; refused while calibrating.
        /// </summary>
        public bool Suspend()
        {
            lock (sync)
            {
                // Checked under the same lock Calibrate uses to set calibrating, so a suspend
                // can't slip in after Calibrate has passed its own check.
                if (calibrating)
                    return false;
                Suspending = true;
                return true;
            }
        }

        public bool Resume()
        {
            Suspending = false;
            return true;
        }

        /// <summary>
        /// Calibrates the enabled items in turn until aborted, then starts the period again; not while suspended.
        /// </summary>
        public void Calibrate()
        {
            lock (sync)
            {
                if (Suspending)
                    return;
                calibrating = true;
                // Cleared here so an Abort from an earlier run does not cancel this one.
                aborting = false;
            }
            try
            {
                foreach (Svc.ICalibrationItem item in items)
                {
                    if (aborting)
                        break;
                    if (item.Enabled)
                        item.Calibrate();
                }
            }
            finally
            {
                calibrating = false;
                // The next alarm comes one full period after the run ends: with a 30-minute period
                // and a 5-minute run, alarms are 35 minutes apart.
                Restart(period);
            }
        }

        public void Abort()
        {
            aborting = true;
            // Every item is told to abort, enabled or not.
            foreach (Svc.ICalibrationItem item in items)
                item.Abort();
        }

        public void Dispose()
        {
            lock (sync)
            {
                // Cleared first, so a tick already waiting on the lock finds the calibrator
                // disabled and returns without touching the disposed event.
                enabled = false;
                timer.Dispose();
                Alarmed.Dispose();
            }
        }

        /// <exception cref="ArgumentOutOfRangeException">The timer refuses <paramref name="period"/>.</exception>
        private void Restart(TimeSpan period)
        {
            // After Dispose, calls to Restart from the setters or from the end of Calibrate do
            // nothing instead of throwing.
            try
            {
                timer.Change(period, period);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void OnTimer(object state)
        {
            lock (sync)
            {
                if (!enabled || Suspending || calibrating)
                    return;
                Alarmed.Set();
            }
            // The callback is called outside the lock, so a long callback does not hold up
            // Suspend, Dispose or other ticks.
            callback(this);
        }
    }
}

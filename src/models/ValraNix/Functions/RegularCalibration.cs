/*
 * Exposes a RegularCalibrator as a setup. Period, Enabled, suspend, resume, calibrate and abort
 * all pass straight through to it. The calibrator's notifications are routed through OnCallback,
 * so the user callback receives this wrapper. Running the setup performs one calibration. Dispose
 * releases the calibrator.
 */
using System;
using System.Threading;

using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;


namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions {
    public class RegularCalibration : Setup, Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IRegularCalibration, Agilent.B1500.Instrumentation.Models.Spa.Functions.IRegularCalibration, IDisposable {

        public delegate void Callback(RegularCalibration cal);

        private Callback callback;
        private RegularCalibrator calibrator;

        /// <summary>
        /// Uses the no-op Fallback callback and the full set of calibration items.
        /// </summary>
        public RegularCalibration(ISetupContext context)
            : this(context, Fallback, CalibrationItem.CreateFullSet(context)) {
        }

        public RegularCalibration(ISetupContext context, Callback callback)
            : this(context, callback, CalibrationItem.CreateFullSet(context)) {
        }

        public RegularCalibration(ISetupContext context, Callback callback, Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.ICalibrationItem[] items)
            : base(context) {
            // Both checks run before the calibrator is created, so a null argument leaves no
            // calibrator behind.
            Throw.ForNull(callback);
            Throw.ForNull(items);

            this.callback = callback;
            // Passing OnCallback rather than the user callback lets subscribers receive this
            // object instead of the inner calibrator.
            this.calibrator = new RegularCalibrator(OnCallback, items);
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which does not touch the calibrator.
        /// </summary>
        ~RegularCalibration() {
            this.Dispose(false);
        }

        // IRegularCalibration MEMBERS

        public TimeSpan Period {
            get {
                return this.calibrator.Period;
            }
            set {
                this.calibrator.Period = value;
            }
        }

        public Boolean Enabled {
            get {
                return this.calibrator.Enabled;
            }
            set {
                this.calibrator.Enabled = value;
            }
        }

        public Boolean Suspending {
            get {
                return calibrator.Suspending;
            }
        }

        public AutoResetEvent Alarmed {
            get {
                return calibrator.Alarmed;
            }
        }

        /// <summary>
        /// Disposes the calibrator, then suppresses the finalizer, since no work is left for it.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting up this step performs one calibration right away.
        /// </summary>
        public override void SetUp() {
            this.Calibrate();
        }

        public Boolean Suspend() {
            return calibrator.Suspend();
        }

        public Boolean Resume() {
            return calibrator.Resume();
        }

        public void Calibrate() {
            this.calibrator.Calibrate();
        }

        public void Abort() {
            this.calibrator.Abort();
        }

        /// <summary>
        /// Only explicit disposal releases the calibrator; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (disposing) {
                this.calibrator.Dispose();
            }
        }

        private void OnCallback(RegularCalibrator cal) {
            this.callback(this);
        }

        /// <summary>
        /// Default callback that ignores notifications.
        /// </summary>
        public static void Fallback(RegularCalibration cal) {
        }
    }
}

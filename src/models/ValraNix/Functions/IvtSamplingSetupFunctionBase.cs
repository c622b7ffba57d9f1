/*
 * Runs a sampled current-voltage-time measurement by driving a fixed set of setups: port,
 * sampling, bias, monitor, ADC, wait, SPGU and selector relay. Both constructors preset every
 * setup and then link them: the monitor to sampling, sampling and SPGU to bias, and an SPGU
 * trigger to the SPGU setup. Data selection builds three channel readers, plus a NaN generator for
 * selected descriptors that no reader claims. GetData and Feed use the same order for this data:
 * sampling, bias, monitor, then NaN. InvokeMeasurement applies the setups in a fixed order and
 * queues the bias and monitor setups. Feed then triggers and reads rows until data ends, the run
 * aborts or the sink refuses a row.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;


namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions {
    public abstract class IvtSamplingSetupFunctionBase : MeasurementFunction, IIvtSamplingSetupFunction {

        /// <summary>
        /// Timeout in milliseconds for each reader's Read in Feed; a timeout throws, and Feed
        /// retries unless data has ended or an error is asserted.
        /// </summary>
        private const int feedTimeout = 1500;   // ms
        /// <summary>
        /// Upper bound in milliseconds on the backoff wait in WindUpMeasurement.
        /// </summary>
        private const int waitingErrorTimeout = 100;   // ms

        protected MultiChannelPortSetup             port;
        protected SmuSamplingSetup                  sampling;
        protected MultiChannelBiasSetup             bias;
        protected IvtSamplingMonitorSetup           monitor;
        protected AdcSetup                          adc;
        protected WaitTimeSetupStub                 wait;
        protected MultiChannelSpguSetup             spgu;
        protected SelectorSemiconductorRelaySetup   selectorRelay;

        /// <summary>
        /// Both triggers are rebuilt in each constructor; trigger is also the lock object shared by
        /// Feed's reads and AbortMeasurement.
        /// </summary>
        private SpguSamplingInternalTrigger         spguTrigger;
        private InternalTrigger                     trigger;

        /// <summary>
        /// Readers stay null until SelectData or SecureDataReaders creates them; copies start with
        /// none and build their own on demand.
        /// </summary>
        private IChannelDataReader      samplingDataReader;
        private IChannelDataReader      biasDataReader;
        private IChannelDataReader      monitorDataReader;
        private NanDataGeneratorSet     nanDataReader;

        protected IvtSamplingSetupFunctionBase(ISetupContext context, MultiChannelPortSetup port, SmuSamplingSetup sampling, MultiChannelBiasSetup bias, IvtSamplingMonitorSetup monitor, AdcSetup adc,
            WaitTimeSetupStub wait, MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay)
            : base(context) {
            // Every argument is checked before any field is assigned, so a null leaves no
            // partially wired object.
            Throw.ForNullArgs(port, sampling, bias, monitor, adc, wait, spgu, selectorRelay);

            (this.port = port).Preset(context);
            (this.sampling = sampling).Preset(context);
            (this.bias = bias).Preset(context);
            (this.monitor = monitor).Preset(context);
            (this.adc = adc).Preset(context);
            (this.wait = wait).Preset(context);
            (this.spgu = spgu).Preset(context);
            (this.selectorRelay = selectorRelay).Preset(context);
            // Links are made only after all setups are preset.
            spguTrigger = new SpguSamplingInternalTrigger(context);
            spguTrigger.Associate(this.spgu);
            this.monitor.Associate(this.sampling);
            this.sampling.Associate(this.bias);
            this.spgu.Associate(this.bias);

            trigger = new InternalTrigger(context);
            samplingDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }

        /// <summary>
        /// Copy constructor: clones each setup, then rebuilds the triggers and links so they point
        /// at the clones rather than at the setups of x.
        /// </summary>
        protected IvtSamplingSetupFunctionBase(IvtSamplingSetupFunctionBase x)
            : base(x) {
            port = (MultiChannelPortSetup)x.port.Clone();
            sampling = (SmuSamplingSetup)x.sampling.Clone();
            bias = (MultiChannelBiasSetup)x.bias.Clone();
            monitor = (IvtSamplingMonitorSetup)x.monitor.Clone();
            adc = (AdcSetup)x.adc.Clone();
            wait = (WaitTimeSetupStub)x.wait.Clone();
            spgu = (MultiChannelSpguSetup)x.spgu.Clone();
            selectorRelay = (SelectorSemiconductorRelaySetup)x.selectorRelay.Clone();
            spguTrigger = new SpguSamplingInternalTrigger(this.Context);
            spguTrigger.Associate(spgu);
            monitor.Associate(sampling);
            sampling.Associate(bias);
            spgu.Associate(bias);

            trigger = new InternalTrigger(this.Context);
            samplingDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }

        // IIvtSamplingSetupFunction MEMBERS

        IMultiChannelPortSetup IIvtSamplingSetupFunction.Port {
            get {
                return port;
            }
        }

        public MultiChannelPortSetup Port {
            get {
                return port;
            }
        }

        ISmuSamplingSetup IIvtSamplingSetupFunction.Sampling {
            get {
                return sampling;
            }
        }

        public SmuSamplingSetup Sampling {
            get {
                return sampling;
            }
        }

        IMultiChannelBiasSetup IIvtSamplingSetupFunction.Bias {
            get {
                return bias;
            }
        }

        public MultiChannelBiasSetup Bias {
            get {
                return bias;
            }
        }

        IIvtSamplingMonitorSetup IIvtSamplingSetupFunction.Monitor {
            get {
                return monitor;
            }
        }

        public IvtSamplingMonitorSetup Monitor {
            get {
                return monitor;
            }
        }

        IAdcSetup IIvtSamplingSetupFunction.Adc {
            get {
                return adc;
            }
        }

        public AdcSetup Adc {
            get {
                return adc;
            }
        }

        IWaitTimeSetup IIvtSamplingSetupFunction.Wait {
            get {
                return wait;
            }
        }

        public WaitTimeSetupStub Wait {
            get {
                return wait;
            }
        }

        IMultiChannelSpguSetup IIvtSamplingSetupFunction.Spgu {
            get {
                return spgu;
            }
        }

        public MultiChannelSpguSetup Spgu {
            get {
                return spgu;
            }
        }

        ISelectorSemiconductorRelaySetup IIvtSamplingSetupFunction.SelectorRelay {
            get {
                return selectorRelay;
            }
        }

        public SelectorSemiconductorRelaySetup SelectorRelay {
            get {
                return selectorRelay;
            }
        }

        /// <summary>
        /// Resets the base, then every setup and both triggers through the private Preset.
        /// </summary>
        public override void Preset(ISetupContext context) {
            base.Preset(context);
            Preset();
        }

        /// <summary>
        /// Only the bias setup is inspected.
        /// </summary>
        public void InspectSetups() {
            this.bias.Inspect();
        }

        /// <summary>
        /// Offers sampling data first, then bias data, then the monitor's time stamps.
        /// </summary>
        public override DatumDescriptorSet CollectData() {
            DatumDescriptorSet datumDscrs = new DatumDescriptorSet();
            sampling.CollectData(datumDscrs);
            bias.CollectData(datumDscrs);
            monitor.CollectTimeStampData(datumDscrs);
            return datumDscrs;
        }

        /// <summary>
        /// Replaces any existing readers with ones built for this selection.
        /// </summary>
        public override void SelectData(DatumDescriptorSet selection) {
            Verify.NotNull(selection);
            CreateDataReaders(selection);
        }

        /// <summary>
        /// Creates default readers if none exist, then lists their descriptors in the same order
        /// that Feed lays out each row; a repeated name throws DuplicateDataNameException.
        /// </summary>
        public override DatumDescriptorSet GetData() {
            this.SecureDataReaders();
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            if (samplingDataReader != null) {
                Collect(buffer, samplingDataReader);
            }
            if (biasDataReader != null) {
                Collect(buffer, biasDataReader);
            }
            if (monitorDataReader != null) {
                Collect(buffer, monitorDataReader);
            }
            if (nanDataReader != null) {
                Collect(buffer, nanDataReader);
            }
            return buffer;
        }

        // INTERNAL MEMBERS

        protected override Boolean InvokeMeasurement() {
            // The outer finally passes null to SinkData on every exit, whether by return, abort or
            // exception.
            try {
                this.SecureDataReaders();
                Context.Cuio.ClearError();
                Context.Cuio.ClearBuffer();

                port.SetUp();
                // With retentive bias the port is retained, and the inner finally then skips
                // stopping the SPGU and stabilizing the port.
                if (this.sampling.BiasRetentive) {
                    this.port.Retain();
                }
                try {
                    // Each setup's ThrowOnError runs right after it, so a failure stops the run
                    // before any later setup is applied.
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();
                    sampling.SetUp();
                    sampling.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    adc.SetUp();
                    adc.ThrowOnError();
                    spgu.SetUp();
                    spgu.ThrowOnError();
                    if (this.Aborting) return false;

                    // Bias and monitor commands go into the queue; CloseQueue runs in the finally
                    // even when Feed throws.
                    Context.Cuio.OpenQueue();
                    try {
                        bias.SetUp();
                        bias.ThrowOnError();
                        monitor.SetUp();
                        monitor.ThrowOnError();
                        if (this.Aborting) return false;

                        return Feed();
                    } finally {
                        Context.Cuio.CloseQueue();
                    }
                } finally {
                    // On abort the SPGU trigger is stopped; without retentive bias it is stopped,
                    // again if already aborted, and the port is stabilized.
                    if (this.Aborting) {
                        this.spguTrigger.Stop();
                    }
                    if (!this.sampling.BiasRetentive) {
                        this.spguTrigger.Stop();
                        this.port.Stabilize();
                    }
                }
            } finally {
                this.SinkData(null);
            }
        }

        // ABORTING MEMBERS

        protected override void AbortMeasurement() {
            // Holding the trigger lock keeps the abort from landing in the middle of a row being
            // read in Feed.
            lock (trigger) {
                trigger.Abort();
            }
        }

        /// <summary>
        /// When aborting, sleeps with doubling periods until an error is asserted or the total
        /// passes the limit. With no error: sleeps of 1, 2, 4, 8, 16, 32 and 64 ms give stamps 1,
        /// 3, 7, 15, 31, 63 and 127, and the loop stops at 127 &gt; 100.
        /// </summary>
        protected override void WindUpMeasurement() {
            if (this.Aborting) {
                TimeSpan timeout = TimeSpan.FromMilliseconds(waitingErrorTimeout);
                TimeSpan period = TimeSpan.FromMilliseconds(1);
                TimeSpan stamp = TimeSpan.Zero;
                while (stamp <= timeout) {
                    Thread.Sleep(period);
                    stamp += period;
                    period += period < timeout ? period : TimeSpan.Zero;
                    if (this.ErrorAsserted) break;
                }
            }
        }

        protected override ErrorCode[] GetErrorMask() {
            return new ErrorCode[] {
                new ErrorCode(620),
                new ErrorCode(622),
            };
        }

        /// <summary>
        /// Resets the setups in constructor order, then both triggers.
        /// </summary>
        private void Preset() {
            this.port.Preset(Context);
            this.sampling.Preset(Context);
            this.bias.Preset(Context);
            this.monitor.Preset(Context);
            this.adc.Preset(Context);
            this.wait.Preset(Context);
            this.spgu.Preset(Context);
            this.selectorRelay.Preset(Context);

            this.spguTrigger.Preset(Context);
            this.trigger.Preset(Context);
        }

        /// <summary>
        /// Lays out one reusable row buffer. For example, with 2 sampling, 1 bias, 1 monitor and 1
        /// NaN descriptor: samplingIndex 0, biasIndex 2, monitorIndex 3, nanIndex 4, count 5. Fails
        /// if the readers were not created first, as InvokeMeasurement ensures.
        /// </summary>
        private Boolean Feed() {
            Int32 samplingIndex = 0;
            Int32 biasIndex = samplingIndex + samplingDataReader.DatumDscrs.Count;
            Int32 monitorIndex = biasIndex + biasDataReader.DatumDscrs.Count;
            Int32 nanIndex = monitorIndex + monitorDataReader.DatumDscrs.Count;

            Int32 count = samplingDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count;
            IQualifiedDouble[] qualifiedData = new IQualifiedDouble[count];

            // The SPGU is triggered before the measurement trigger.
            spguTrigger.Trigger();
            trigger.Trigger();

            // Sends the queued commands, then checks for errors before any reading starts.
            Context.Cuio.FlushQueue();
            trigger.ThrowOnErrorNoClearBuffer();
            while (true) {
                try {
                    // All three reads share one lock pass. The monitor is read first, then
                    // sampling, then bias. A negative count from any of them ends the loop
                    // normally.
                    lock (this.trigger) {
                        if (this.Aborting) break;
                        if (monitorDataReader.Read(feedTimeout, qualifiedData, monitorIndex) < 0) break;
                        if (samplingDataReader.Read(feedTimeout, qualifiedData, samplingIndex) < 0) break;
                        if (biasDataReader.Read(feedTimeout, qualifiedData, biasIndex) < 0) break;
                    }
                    // NaN columns are filled outside the lock, because they do not touch the
                    // instrument.
                    nanDataReader.Read(qualifiedData, nanIndex);
                    // A negative result from the sink stops the trigger; this still counts as
                    // success.
                    if (this.SinkData(qualifiedData) < 0) {
                        trigger.Abort();
                        return true;
                    }
                } catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException) {
                    if (monitorDataReader.DataEnded || samplingDataReader.DataEnded || biasDataReader.DataEnded) break;
                    if (this.ErrorAsserted) return true;
                }
                // An abort seen between rows stops the trigger and reports failure.
                if (this.Aborting) {
                    trigger.Abort();
                    return false;
                }
            }
            return true;
        }

        private void SecureDataReaders() {
            // An empty bias sequence cannot supply a default selection, so it throws.
            if (bias.Sequence.Count == 0) {
                throw new IvtSamplingMonitoringException();
            }
            // If any reader is missing, all of them are rebuilt from the data of the first bias
            // sequence entry.
            if (samplingDataReader == null || biasDataReader == null || monitorDataReader == null || nanDataReader == null) {
                DatumDescriptorSet selection = new DatumDescriptorSet();
                bias.Sequence[0].CollectData(selection);
                this.CreateDataReaders(selection);
            }
        }

        private void CreateDataReaders(DatumDescriptorSet selection) {
            // Bias source ranges are confined before any reader is created.
            this.bias.ConfineSourceRange();
            this.samplingDataReader = sampling.SelectData(selection);
            this.biasDataReader = bias.SelectData(selection);
            this.monitorDataReader = monitor.SelectData(selection);

            DatumDescriptorSet datumDscrs = new DatumDescriptorSet();
            // Descriptors claimed by none of the three readers go to the NaN generator. For
            // example, selecting A, B and C when the readers claim only A and B puts C in the NaN
            // set.
            for (Int32 i = 0; i < selection.Count; i++) {
                DatumDescriptor dscr = selection[i];
                if (this.monitorDataReader.DatumDscrs.IndexOf(dscr) < 0 && this.samplingDataReader.DatumDscrs.IndexOf(dscr) < 0 && this.biasDataReader.DatumDscrs.IndexOf(dscr) < 0) {
                    datumDscrs.Add(dscr);
                }
            }
            this.nanDataReader = new NanDataGeneratorSet(datumDscrs);
        }

        /// <summary>
        /// Copies each descriptor into the buffer; an ArgumentException from Add becomes a
        /// DuplicateDataNameException carrying the name.
        /// </summary>
        private static void Collect(DatumDescriptorSet buffer, IChannelDataReader reader) {
            DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
            for (Int32 i = 0; i < descriptors.Count; i++) {
                try {
                    buffer.Add(descriptors[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(descriptors[i].Name);
                }
            }
        }

        /// <summary>
        /// Same as the reader overload, but for the NaN set.
        /// </summary>
        private static void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader) {
            DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
            for (Int32 i = 0; i < descriptors.Count; i++) {
                try {
                    buffer.Add(descriptors[i]);
                } catch (ArgumentException) {
                    throw new DuplicateDataNameException(descriptors[i].Name);
                }
            }
        }
    }
}

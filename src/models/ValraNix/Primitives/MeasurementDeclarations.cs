using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    public abstract class MeasurementSetup : Setup, ICloneable
    {
        protected MeasurementSetup(ISetupContext context) : base(context) { }
        public virtual object Clone() { return MemberwiseClone(); }
        public override void SetUp() { }
    }
    public interface IChannelDataReader
    {
        DatumDescriptorSet DatumDscrs { get; }
        int Read(int timeout, IQualifiedDouble[] buffer, int offset);
        bool DataEnded { get; }
        void ClearDataEnded();
        DatumDescriptorSet CloneDatumDscrs();
    }
    public class NanDataGeneratorSet
    {
        public NanDataGeneratorSet(DatumDescriptorSet data) { DatumDscrs = data; }
        public DatumDescriptorSet DatumDscrs { get; private set; }
        public int Read(IQualifiedDouble[] buffer, int offset) { return 0; }
        public DatumDescriptorSet CloneDatumDscrs() { return DatumDscrs; }
    }
    public class CurrentComplianceTable { }
    public class AdcSetup : MeasurementSetup, IAdcSetup { public AdcSetup(ISetupContext c) : base(c) { } }
    public class WaitTimeSetupStub : MeasurementSetup, IWaitTimeSetup { public WaitTimeSetupStub(ISetupContext c) : base(c) { } }
    public class MultiChannelPortSetup : MeasurementSetup, IMultiChannelPortSetup
    {
        public MultiChannelPortSetup(ISetupContext c) : base(c) { }
        public void Retain() { }
        public void Stabilize() { }
    }
    public class MultiChannelSpguSetup : MeasurementSetup, IMultiChannelSpguSetup
    {
        public MultiChannelSpguSetup(ISetupContext c) : base(c) { }
        public void Associate(MultiChannelBiasSetup bias) { }
    }
    public class SelectorSemiconductorRelaySetup : MeasurementSetup, ISelectorSemiconductorRelaySetup { public SelectorSemiconductorRelaySetup(ISetupContext c) : base(c) { } }
    public class SmuIvPulseSetup : MeasurementSetup, ISmuIvPulseSetup { public SmuIvPulseSetup(ISetupContext c) : base(c) { } }
    public class IvSweepTimingSetup : MeasurementSetup, IIvSweepTimingSetup
    {
        public IvSweepTimingSetup(ISetupContext c) : base(c) { }
        public void ApplyTo(SmuIvPulseSetup pulse) { }
    }
    public class BiasSetup { public void CollectData(DatumDescriptorSet data) { } }
    public class SmuIvBias { public bool Pulsed { get; set; } }
    public class SmuIvBiasSetup : BiasSetup { public SmuIvBias Bias { get; } = new SmuIvBias(); }
    public class BiasSetupSequence
    {
        public int Count { get { return 0; } }
        public BiasSetup this[int index] { get { return null; } }
    }
    public class MultiChannelBiasSetup : MeasurementSetup, IMultiChannelBiasSetup
    {
        public MultiChannelBiasSetup(ISetupContext c) : base(c) { }
        public BiasSetupSequence Sequence { get; } = new BiasSetupSequence();
        public void Inspect() { }
        public void CollectData(DatumDescriptorSet data) { }
        public void CollectCurrentCompliance(CurrentComplianceTable table) { }
        public void ConfineSourceRange() { }
        public IChannelDataReader SelectData(DatumDescriptorSet selection) { return null; }
    }
    public class SynchronousSweep { public bool Enabled { get; set; } }
    public class PrimarySweep
    {
        public void CollectData(DatumDescriptorSet data) { }
        public bool PrimaryPulsed { get; set; }
        public SynchronousSweep Synchronous { get; } = new SynchronousSweep();
        public bool SynchronousPulsed { get; set; }
    }
    public class SweepSourcePrimary
    {
        public bool BiasRetentive { get; set; }
        public PrimarySweep Sweep { get; } = new PrimarySweep();
    }
    public class SmuSecondarySweepSetup
    {
        public bool Enabled { get; set; }
        public int Count { get; set; }
        public bool Pulsed { get; set; }
        public void Step(int step) { }
    }
    public class SweepSourceSecondary { public SmuSecondarySweepSetup Sweep { get; } = new SmuSecondarySweepSetup(); }
    public class IvSweepSourceSetup : MeasurementSetup, IIvSweepSourceSetup
    {
        public IvSweepSourceSetup(ISetupContext c) : base(c) { }
        public SweepSourcePrimary Primary { get; } = new SweepSourcePrimary();
        public SweepSourceSecondary Secondary { get; } = new SweepSourceSecondary();
        public void Inspect() { }
        public void CollectData(DatumDescriptorSet data) { }
        public void CollectCurrentCompliance(CurrentComplianceTable table) { }
        public void ConfineSourceRange() { }
        public IChannelDataReader SelectData(DatumDescriptorSet selection) { return null; }
    }
    public class IvSweepMonitorSetup : MeasurementSetup, IIvSweepMonitorSetup
    {
        public IvSweepMonitorSetup(ISetupContext c) : base(c) { }
        public enum Modes { SampleMeasurement, PulsedMeasurement, BurstMeasurement }
        public Modes Mode { get; set; }
        public void CollectTimeStampData(DatumDescriptorSet data) { }
        public void FixUpImRanging(CurrentComplianceTable table) { }
        public IChannelDataReader SelectData(DatumDescriptorSet selection) { return null; }
    }
    public class SmuSamplingSetup : MeasurementSetup, ISmuSamplingSetup
    {
        public SmuSamplingSetup(ISetupContext c) : base(c) { }
        public void Associate(MultiChannelBiasSetup bias) { }
        public bool BiasRetentive { get; set; }
        public void CollectData(DatumDescriptorSet data) { }
        public IChannelDataReader SelectData(DatumDescriptorSet selection) { return null; }
    }
    public class IvtSamplingMonitorSetup : MeasurementSetup, IIvtSamplingMonitorSetup
    {
        public IvtSamplingMonitorSetup(ISetupContext c) : base(c) { }
        public void Associate(SmuSamplingSetup sampling) { }
        public void CollectTimeStampData(DatumDescriptorSet data) { }
        public IChannelDataReader SelectData(DatumDescriptorSet selection) { return null; }
    }
    public class InternalTrigger
    {
        public InternalTrigger(ISetupContext c) { }
        public void Preset(ISetupContext c) { }
        public void Trigger() { }
        public void Abort() { }
        public void ThrowOnErrorNoClearBuffer() { }
    }
    public class SpguInternalTrigger
    {
        public SpguInternalTrigger(ISetupContext c) { }
        public void Associate(MultiChannelSpguSetup spgu) { }
        public void Preset(ISetupContext c) { }
        public void Trigger() { }
        public void Stop() { }
    }
    public class SpguSamplingInternalTrigger : SpguInternalTrigger { public SpguSamplingInternalTrigger(ISetupContext c) : base(c) { } }
}

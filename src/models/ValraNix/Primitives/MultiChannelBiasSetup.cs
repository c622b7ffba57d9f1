using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The constant (or pulsed) biases of a measurement: DV/DI, or PV/PI when pulsed.
    /// </summary>
    public class MultiChannelBiasSetup : MeasurementSetup, IMultiChannelBiasSetup
    {
        public MultiChannelBiasSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public BiasSetupSequence Sequence { get; private set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Sequence = new BiasSetupSequence();
        }

        public override object Clone()
        {
            MultiChannelBiasSetup clone = (MultiChannelBiasSetup) base.Clone();
            clone.Sequence = new BiasSetupSequence();
            clone.Sequence.AddRange(Sequence.Select(bias => bias.Copy()));
            return clone;
        }

        public override void SetUp()
        {
            foreach (SmuIvBiasSetup setup in Sequence)
            {
                SmuIvBias bias = setup.Bias;
                if (bias.Pulsed)
                    Context.Cuio.Write(new Command(bias.Mode == PhysicalUnit.Voltage ? "PV" : "PI", setup.Channel, bias.Range, bias.Base, bias.Source, bias.Compliance));
                else
                    Context.Cuio.Write(bias.ToIntrinsic(SmuOf(setup.Unit)).Output);
            }
        }

        /// <exception cref="ServiceInterface.SetupConsistencyException">A unit is no installed SMU, or a value is beyond its range.</exception>
        public void Inspect()
        {
            foreach (SmuIvBiasSetup setup in Sequence)
                setup.Bias.ToIntrinsic(SmuOf(setup.Unit)).Inspect();
        }

        public void CollectData(DatumDescriptorSet data)
        {
            foreach (SmuIvBiasSetup setup in Sequence)
                setup.CollectData(data);
        }

        public void CollectCurrentCompliance(CurrentComplianceTable table)
        {
            foreach (SmuIvBiasSetup setup in Sequence.Where(s => s.Bias.Mode == PhysicalUnit.Voltage))
                table[setup.Channel] = setup.Bias.Compliance;
        }

        public void ConfineSourceRange()
        {
            foreach (SmuIvBias bias in Sequence.Select(s => s.Bias))
                bias.Range = RangeOf(bias.Mode, Math.Max(Math.Abs(bias.Source), bias.Pulsed ? Math.Abs(bias.Base) : 0));
        }

        /// <summary>
        /// Claims the forced data of the selection; its reader gives the bias values, without end.
        /// </summary>
        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DatumDescriptorSet offered = new DatumDescriptorSet();
            CollectData(offered);
            return new ForcedDataReader(Claim(selection, offered), -1, (datum, row) => Sequence.First(s => s.Channel == datum.Channel).Bias.Source);
        }
    }

    /// <summary>
    /// The biases of a measurement, in order.
    /// </summary>
    public class BiasSetupSequence : List<SmuIvBiasSetup>
    {
    }

    /// <summary>
    /// The bias of one SMU.
    /// </summary>
    public class SmuIvBiasSetup
    {
        public SmuIvBiasSetup(ServiceInterface.SmuDescriptor unit)
        {
            Unit = unit;
            Bias = new SmuIvBias();
        }

        public ServiceInterface.SmuDescriptor Unit { get; set; }

        public SmuIvBias Bias { get; private set; }

        internal int Channel
        {
            get { return MeasurementSetup.ChannelOf(Unit); }
        }

        /// <summary>
        /// Offers V&lt;ch&gt; and I&lt;ch&gt;, the forced one as such.
        /// </summary>
        public void CollectData(DatumDescriptorSet data)
        {
            MeasurementSetup.Offer(data, Channel, Bias.Mode);
        }

        internal SmuIvBiasSetup Copy()
        {
            SmuIvBiasSetup copy = (SmuIvBiasSetup) MemberwiseClone();
            copy.Bias = (SmuIvBias) Bias.MemberwiseCopy();
            return copy;
        }
    }

    /// <summary>
    /// A bias: the forced quantity, its value (the pulse value when pulsed), compliance and pulse base.
    /// </summary>
    public class SmuIvBias
    {
        public PhysicalUnit Mode { get; set; } = PhysicalUnit.Voltage;

        public double Source { get; set; }

        public double Compliance { get; set; } = 0.1;

        public bool Pulsed { get; set; }

        public double Base { get; set; }

        /// <summary>
        /// The output range; 0 (auto) until confined.
        /// </summary>
        public int Range { get; set; }

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The DV or DI of this bias on <paramref name="smu"/>, as the standby feature uses it.
        /// </summary>
        internal SetupIntrinsic ToIntrinsic(Smu smu)
        {
            SetupIntrinsic intrinsic = Mode == PhysicalUnit.Voltage
                ? (SetupIntrinsic) new SmuVStepBiasIntrinsic(new Dv { Range = Range })
                : new SmuIStepBiasIntrinsic(new Di { Range = Range });
            intrinsic.Smu = smu;
            intrinsic.Source = new QualifiedDouble(Source);
            intrinsic.Compliance = new QualifiedDouble(Compliance);
            return intrinsic;
        }
    }
}

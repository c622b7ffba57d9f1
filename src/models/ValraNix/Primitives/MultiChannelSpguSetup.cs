using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The DC outputs of SPGU channels during a measurement (SIM 0, SPV); none by default.
    /// </summary>
    public class MultiChannelSpguSetup : MeasurementSetup, IMultiChannelSpguSetup
    {
        public MultiChannelSpguSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        /// <summary>
        /// The outputs: SPGU channel, base and peak voltage.
        /// </summary>
        public List<SpguOutput> Outputs { get; private set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Outputs = new List<SpguOutput>();
        }

        public override object Clone()
        {
            MultiChannelSpguSetup clone = (MultiChannelSpguSetup) base.Clone();
            // Each output is copied as well as the list, so editing a clone's outputs never
            // reaches the original's.
            clone.Outputs = Outputs.Select(output => (SpguOutput) output.MemberwiseCopy()).ToList();
            return clone;
        }

        /// <summary>
        /// Relates the SPGU outputs to the bias of the measurement; they are set up independently.
        /// </summary>
        public void Associate(MultiChannelBiasSetup bias)
        {
        }

        public override void SetUp()
        {
            // With no outputs nothing is written, not even SIM 0.
            if (Outputs.Count == 0)
                return;
            // SIM 0 goes out once, ahead of the SPV of every output; SPV carries channel, 1, base
            // and peak.
            Context.Cuio.Write(new Command("SIM", 0));
            foreach (SpguOutput output in Outputs)
                Context.Cuio.Write(new Command("SPV", output.Channel, 1, output.Base, output.Peak));
        }
    }

    /// <summary>
    /// The DC output of an SPGU channel.
    /// </summary>
    public class SpguOutput
    {
        public int Channel { get; set; }

        public double Base { get; set; }

        public double Peak { get; set; }

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }
}

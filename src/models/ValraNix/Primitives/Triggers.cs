using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Maps each measured channel to its current compliance.
    /// </summary>
    public class CurrentComplianceTable : Dictionary<int, double>
    {
    }

    /// <summary>
    /// Starts the measurement (XE) and aborts it (AB).
    /// </summary>
    public class InternalTrigger : Setup
    {
        public InternalTrigger(ISetupContext context) : base(context)
        {
        }

        public override void SetUp()
        {
            Trigger();
        }

        public void Trigger()
        {
            Context.Cuio.Write(new Command("XE"));
        }

        public void Abort()
        {
            Context.Cuio.WriteAb();
        }

        /// <summary>
        /// Reads the errors, leaving the output buffer as it is, when the status byte shows one.
        /// </summary>
        public void ThrowOnErrorNoClearBuffer()
        {
            if ((Context.Cuio.ReadStatusByte() & 32) != 0)
                ThrowQueuedErrors(Context, null);
        }
    }

    /// <summary>
    /// Runs (SRP) and stops (SPP) the SPGU outputs of a measurement, when it has any.
    /// </summary>
    public class SpguInternalTrigger : Setup
    {
        private MultiChannelSpguSetup spgu;

        public SpguInternalTrigger(ISetupContext context) : base(context)
        {
        }

        public void Associate(MultiChannelSpguSetup spgu)
        {
            this.spgu = spgu;
        }

        public override void SetUp()
        {
            Trigger();
        }

        public void Trigger()
        {
            if (spgu != null && spgu.Outputs.Count > 0)
                Context.Cuio.Write(new Command("SRP"));
        }

        public void Stop()
        {
            if (spgu != null && spgu.Outputs.Count > 0)
                Context.Cuio.Write(new Command("SPP"));
        }
    }

    /// <summary>
    /// Runs and stops the SPGU outputs of a sampling.
    /// </summary>
    public class SpguSamplingInternalTrigger : SpguInternalTrigger
    {
        public SpguSamplingInternalTrigger(ISetupContext context) : base(context)
        {
        }
    }
}

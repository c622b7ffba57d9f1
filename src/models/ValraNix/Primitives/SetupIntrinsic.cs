using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// A DC bias of an SMU: source and compliance over a DV or DI command.
    /// </summary>
    public abstract class SetupIntrinsic
    {
        private readonly DcOutput output;
        private readonly bool voltage;
        private Smu smu;

        protected SetupIntrinsic(DcOutput output, bool voltage)
        {
            this.output = output;
            this.voltage = voltage;
        }

        /// <summary>
        /// The DV or DI command of this bias.
        /// </summary>
        internal DcOutput Output
        {
            get { return output; }
        }

        public Smu Smu
        {
            get { return smu; }
            set
            {
                smu = value;
                output.Channel = value.Channel;
            }
        }

        public IQualifiedDouble Source
        {
            get { return new QualifiedDouble(output.Output); }
            set { output.Output = value.Value; }
        }

        public IQualifiedDouble Compliance
        {
            get { return new QualifiedDouble(output.Compliance); }
            set { output.Compliance = value.Value; }
        }

        /// <exception cref="SetupConsistencyException">The SMU is virtual, or a value is beyond its range.</exception>
        public void Inspect()
        {
            if (smu == null || smu is VirtualSmu)
                throw new SetupConsistencyException("No SMU is assigned.");
            double sourceLimit = voltage ? smu.Traits.MaxVoltage : smu.Traits.MaxCurrent;
            double complianceLimit = voltage ? smu.Traits.MaxCurrent : smu.Traits.MaxVoltage;
            if (Math.Abs(output.Output) > sourceLimit || Math.Abs(output.Compliance) > complianceLimit)
                throw new SetupConsistencyException(output.Text + " is beyond the range of " + smu + ".");
        }
    }

    /// <summary>
    /// A DC voltage bias (DV).
    /// </summary>
    public class SmuVStepBiasIntrinsic : SetupIntrinsic
    {
        public SmuVStepBiasIntrinsic() : this(new Dv())
        {
        }

        public SmuVStepBiasIntrinsic(Dv intrinsic) : base(intrinsic, true)
        {
            Intrinsic = intrinsic;
        }

        public Dv Intrinsic { get; private set; }
    }

    /// <summary>
    /// A DC current bias (DI).
    /// </summary>
    public class SmuIStepBiasIntrinsic : SetupIntrinsic
    {
        public SmuIStepBiasIntrinsic() : this(new Di())
        {
        }

        public SmuIStepBiasIntrinsic(Di intrinsic) : base(intrinsic, false)
        {
            Intrinsic = intrinsic;
        }

        public Di Intrinsic { get; private set; }
    }
}

/*
 * Builds the sweep from ten new setups bound to one context. They are passed in the same order as
 * the properties of IIvSweepSetupFunction. Clone goes through the copy constructor, so the copy is
 * an IvSweepSetupFunction and not just its base type.
 */
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
    /// <summary>
    /// The I/V staircase sweep measurement, made of its ten setups.
    /// </summary>
    public class IvSweepSetupFunction : IvSweepSetupFunctionBase
    {
        public IvSweepSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(context), new IvSweepSourceSetup(context), new MultiChannelBiasSetup(context),
                  new SmuIvPulseSetup(context), new IvSweepMonitorSetup(context), new IvSweepTimingSetup(context), new AdcSetup(context),
                  new WaitTimeSetupStub(context), new MultiChannelSpguSetup(context), new SelectorSemiconductorRelaySetup(context))
        {
        }

        public IvSweepSetupFunction(IvSweepSetupFunction x) : base(x)
        {
        }

        public override object Clone()
        {
            return new IvSweepSetupFunction(this);
        }
    }
}

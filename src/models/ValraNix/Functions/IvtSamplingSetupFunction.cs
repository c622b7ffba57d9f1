/*
 * Builds the sampling from eight new setups bound to one context. They are passed in the same
 * order as the properties of IIvtSamplingSetupFunction. Clone goes through the copy constructor,
 * so a clone keeps the derived type.
 */
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
    /// <summary>
    /// The I/V-t sampling measurement, made of its eight setups.
    /// </summary>
    public class IvtSamplingSetupFunction : IvtSamplingSetupFunctionBase
    {
        public IvtSamplingSetupFunction(ISetupContext context)
            : base(context, new MultiChannelPortSetup(context), new SmuSamplingSetup(context), new MultiChannelBiasSetup(context),
                  new IvtSamplingMonitorSetup(context), new AdcSetup(context), new WaitTimeSetupStub(context),
                  new MultiChannelSpguSetup(context), new SelectorSemiconductorRelaySetup(context))
        {
        }

        public IvtSamplingSetupFunction(IvtSamplingSetupFunction x) : base(x)
        {
        }

        public override object Clone()
        {
            return new IvtSamplingSetupFunction(this);
        }
    }
}

using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The wait time setup, a stub by name: the B1500 has no wait time to set.
    /// </summary>
    public class WaitTimeSetupStub : MeasurementSetup, IWaitTimeSetup
    {
        public WaitTimeSetupStub(ISetupContext context) : base(context)
        {
        }

        public override void SetUp()
        {
        }
    }
}

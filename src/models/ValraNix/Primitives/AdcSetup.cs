/*
 * Holds the ADC averaging count of a measurement and writes it to the analyzer as an AV command
 * when set up; construction presets the count to 1.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The ADC averaging (AV).
    /// </summary>
    public class AdcSetup : MeasurementSetup, IAdcSetup
    {
        public AdcSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        /// <summary>
        /// The number of samples averaged, 1 to 1023.
        /// </summary>
        public int Averaging { get; set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Averaging = 1;
        }

        public override void SetUp()
        {
            // Goes out at once or into the open Cuio queue, as Write decides.
            Context.Cuio.Write(new Command("AV", Averaging));
        }
    }
}

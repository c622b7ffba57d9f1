/*
 * Holds sweep and pulse timing values in seconds and sends them to the analyzer as WT and PT
 * commands when SetUp runs. Each constructor calls Preset, so a new setup starts at its factory
 * values. ApplyTo copies the sweep hold onto a pulse setup, and it must run before that pulse's
 * SetUp for the hold to reach its PT command.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The sweep timing (WT hold,delay), in seconds.
    /// </summary>
    public class IvSweepTimingSetup : MeasurementSetup, IIvSweepTimingSetup
    {
        public IvSweepTimingSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public double Hold { get; set; }

        public double Delay { get; set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            // Zeroing both values means an untouched setup sends WT with a zero hold and a zero
            // delay.
            Hold = 0;
            Delay = 0;
        }

        public override void SetUp()
        {
            Context.Cuio.Write(new Command("WT", Hold, Delay));
        }

        /// <summary>
        /// Hands the hold time to the pulse.
        /// </summary>
        public void ApplyTo(SmuIvPulseSetup pulse)
        {
            // Only the hold is shared; the pulse keeps its own width and period.
            pulse.Hold = Hold;
        }
    }

    /// <summary>
    /// The pulse timing (PT hold,width,period), in seconds.
    /// </summary>
    public class SmuIvPulseSetup : MeasurementSetup, ISmuIvPulseSetup
    {
        public SmuIvPulseSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public double Hold { get; set; }

        public double Width { get; set; }

        public double Period { get; set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Hold = 0;
            // The default pulse is 1 ms wide every 10 ms, a 10 % duty cycle, with no hold before
            // it.
            Width = 1E-3;
            Period = 10E-3;
        }

        public override void SetUp()
        {
            Context.Cuio.Write(new Command("PT", Hold, Width, Period));
        }
    }
}

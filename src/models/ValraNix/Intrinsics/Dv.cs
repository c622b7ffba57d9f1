namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// A DC output command: channel, range, output value and compliance.
    /// </summary>
    public abstract class DcOutput : ICommand
    {
        public int Channel { get; set; }

        public int Range { get; set; }

        public double Output { get; set; }

        public double Compliance { get; set; }

        protected abstract string Mnemonic { get; }

        public string Text
        {
            get { return new Command(Mnemonic, Channel, Range, Output, Compliance).Text; }
        }
    }

    /// <summary>
    /// DV: forces a DC voltage with a current compliance.
    /// </summary>
    public class Dv : DcOutput
    {
        protected override string Mnemonic
        {
            get { return "DV"; }
        }
    }

    /// <summary>
    /// DI: forces a DC current with a voltage compliance.
    /// </summary>
    public class Di : DcOutput
    {
        protected override string Mnemonic
        {
            get { return "DI"; }
        }
    }
}

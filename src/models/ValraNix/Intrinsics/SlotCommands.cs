namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// RCV: re-enables the module of a slot.
    /// </summary>
    public class Rcv : ICommand
    {
        public Slot Slot { get; set; }

        public string Text
        {
            get { return "RCV " + Slot; }
        }
    }

    /// <summary>
    /// CA: self-calibrates the module of a slot.
    /// </summary>
    public class Ca : ICommand
    {
        public Slot Slot { get; set; }

        public string Text
        {
            get { return "CA " + Slot; }
        }
    }
}

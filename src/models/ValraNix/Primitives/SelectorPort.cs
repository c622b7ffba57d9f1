namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// A channel of the selector an SMU is switched through, SMU fixed.
    /// </summary>
    public class SelectorPort
    {
        public SelectorPort(int channel)
        {
            Channel = channel;
        }

        /// <summary>
        /// The selector channel, 1 to 4.
        /// </summary>
        public int Channel { get; private set; }
    }

    /// <summary>
    /// A selector channel switched between its SMU and the aux (PGU) input.
    /// </summary>
    public class AuxBasedSelectorPort : SelectorPort
    {
        public AuxBasedSelectorPort(int channel) : base(channel)
        {
        }
    }
}

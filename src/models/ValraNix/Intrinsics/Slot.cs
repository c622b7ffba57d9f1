/*
 * Wraps a slot number that is fixed at construction, so a slot compares, hashes and prints as that
 * number alone.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// A slot of the mainframe; compares by number, whatever its subclass.
    /// </summary>
    public class Slot : ISlot
    {
        public Slot(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is Slot other && other.Number == Number;
        }

        public override int GetHashCode()
        {
            return Number;
        }

        public override string ToString()
        {
            // Command texts such as RCV and CA append a slot through this, giving the bare number.
            return Number.ToString();
        }
    }
}

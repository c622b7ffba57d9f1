using System.Linq;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// The module slots of the mainframe: slot 0 holds the GNDU, slots 1 to 10 the modules.
    /// </summary>
    public class ModuleSlot : Slot
    {
        private static readonly ModuleSlot[] all = Enumerable.Range(0, 11).Select(n => new ModuleSlot(n)).ToArray();

        public static readonly ModuleSlot Slot0 = all[0];

        private ModuleSlot(int number) : base(number)
        {
        }

        /// <summary>
        /// Gets slot <paramref name="number"/>, 0 to 10.
        /// </summary>
        public static ModuleSlot Of(int number)
        {
            return all[number];
        }

        public static ModuleSlot[] Enumerate()
        {
            return (ModuleSlot[]) all.Clone();
        }
    }
}

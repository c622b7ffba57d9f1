using System;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The base of the setups a measurement function is made of: each is preset to its factory
    /// settings on construction and cloned with the function.
    /// </summary>
    public abstract class MeasurementSetup : Setup, ICloneable
    {
        protected MeasurementSetup(ISetupContext context) : base(context)
        {
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Gets the SMU of the map that <paramref name="unit"/> names, or a virtual one when none.
        /// </summary>
        protected Smu SmuOf(SmuDescriptor unit)
        {
            return Context.Configuration.GetChannelUnits().FirstOrDefault(u => u.Resource.Equals(unit)) as Smu ?? new VirtualSmu();
        }

        /// <summary>
        /// The channel of SMU&lt;ch&gt;; 0 for a descriptor of no SMU, which the analyzer refuses.
        /// </summary>
        internal static int ChannelOf(SmuDescriptor unit)
        {
            int channel;
            return unit != null && unit.Name.StartsWith("SMU") && int.TryParse(unit.Name.Substring(3), out channel) ? channel : 0;
        }

        /// <summary>
        /// Offers V&lt;ch&gt; and I&lt;ch&gt; of a source channel; the <paramref name="forced"/> one is forced.
        /// </summary>
        internal static void Offer(DatumDescriptorSet data, int channel, PhysicalUnit forced)
        {
            foreach (PhysicalUnit unit in new[] { PhysicalUnit.Voltage, PhysicalUnit.Current })
            {
                DatumDescriptor datum = new DatumDescriptor((unit == PhysicalUnit.Voltage ? "V" : "I") + channel, channel, unit, unit == forced);
                if (data.IndexOf(datum) < 0)
                    data.Add(datum);
            }
        }

        /// <summary>
        /// The data of <paramref name="selection"/> that <paramref name="offered"/> holds, as offered.
        /// </summary>
        protected static DatumDescriptorSet Claim(DatumDescriptorSet selection, DatumDescriptorSet offered)
        {
            DatumDescriptorSet claimed = new DatumDescriptorSet();
            for (int i = 0; i < selection.Count; i++)
            {
                int index = offered.IndexOf(selection[i]);
                if (index >= 0 && offered[index].Forced && claimed.IndexOf(selection[i]) < 0)
                    claimed.Add(offered[index]);
            }
            return claimed;
        }

        /// <summary>
        /// The smallest output range code covering <paramref name="value"/>: FLEX voltage ranges 0.5 V to 200 V,
        /// current ranges 1 pA (8) to 1 A (20).
        /// </summary>
        protected static int RangeOf(PhysicalUnit unit, double value)
        {
            value = Math.Abs(value);
            if (unit == PhysicalUnit.Voltage)
                return new[] { 5, 20, 50, 200, 400, 1000, 2000 }.FirstOrDefault(code => code / 10.0 >= value);
            int range = 8;
            for (double full = 1E-12; full < value * (1 - 1E-9) && range < 20; full *= 10)
                range++;
            return range;
        }
    }
}

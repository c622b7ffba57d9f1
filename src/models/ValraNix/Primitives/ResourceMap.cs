/*
 * Looks up channel units by the resource descriptor each one holds, and lists those descriptors,
 * either all of them or only the SMU ones.
 */
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Maps resource descriptors to the units that hold them.
    /// </summary>
    public class ResourceMap
    {
        private readonly ChannelUnit[] units;

        public ResourceMap(ChannelUnit[] units)
        {
            this.units = units;
        }

        /// <exception cref="ArgumentException">No unit holds <paramref name="descriptor"/>.</exception>
        public ChannelUnit this[IResourceDescriptor descriptor]
        {
            get
            {
                // The first unit whose resource equals the descriptor wins, so with duplicates the
                // earlier array entry is returned; a miss throws, with the descriptor's text as
                // the message.
                ChannelUnit unit = units.FirstOrDefault(u => u.Resource.Equals(descriptor));
                if (unit == null)
                    throw new ArgumentException(Convert.ToString(descriptor));
                return unit;
            }
        }

        public ResourceDescriptorSet GetResourceDescriptors()
        {
            ResourceDescriptorSet set = new ResourceDescriptorSet();
            foreach (ChannelUnit unit in units)
                set.Add(unit.Resource);
            return set;
        }

        public SmuDescriptorSet GetSmuDescriptors()
        {
            // Keeps only resources that are SmuDescriptor instances, so units of other kinds drop
            // out while the array order is kept.
            return new SmuDescriptorSet(units.Select(u => u.Resource).OfType<SmuDescriptor>().ToArray());
        }
    }
}

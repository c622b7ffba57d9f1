/*
 * Keeps descriptors in insertion order and accepts duplicates. IndexOf finds items through
 * Descriptor.Equals, so it matches by name and returns -1 when no item matches.
 */
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// An ordered collection of descriptors.
    /// </summary>
    public class DescriptorSet : IDescriptorSet
    {
        private readonly List<IDescriptor> items = new List<IDescriptor>();

        public int Count
        {
            get { return items.Count; }
        }

        public IDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public void Add(IDescriptor item)
        {
            items.Add(item);
        }

        public int IndexOf(IDescriptor item)
        {
            return items.IndexOf(item);
        }
    }
}

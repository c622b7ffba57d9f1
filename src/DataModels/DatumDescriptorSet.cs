using System;
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// An ordered collection of datum descriptors with unique names.
    /// </summary>
    public class DatumDescriptorSet
    {
        private readonly List<DatumDescriptor> items = new List<DatumDescriptor>();

        public int Count
        {
            get { return items.Count; }
        }

        public DatumDescriptor this[int index]
        {
            get { return items[index]; }
        }

        /// <exception cref="ArgumentException">The set holds a datum of that name.</exception>
        public void Add(DatumDescriptor item)
        {
            if (items.Contains(item))
                throw new ArgumentException(item.Name);
            items.Add(item);
        }

        public int IndexOf(DatumDescriptor item)
        {
            return items.IndexOf(item);
        }
    }
}

using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface
{
    /// <summary>
    /// Describes an SMU.
    /// </summary>
    public interface ISmuDescriptor
    {
    }

    /// <summary>
    /// Marks an SMU descriptor that stands for no real SMU.
    /// </summary>
    public interface IVirtualSmuQualifier
    {
    }

    /// <summary>
    /// An ordered collection of SMU descriptors.
    /// </summary>
    public class SmuDescriptorSet : IDescriptorSet
    {
        private readonly List<SmuDescriptor> items;

        public SmuDescriptorSet(SmuDescriptor[] items)
        {
            this.items = new List<SmuDescriptor>(items);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SmuDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public int IndexOf(SmuDescriptor item)
        {
            return items.IndexOf(item);
        }

        public void Add(SmuDescriptor item)
        {
            items.Add(item);
        }

        public SmuDescriptor[] ToArray()
        {
            return items.ToArray();
        }
    }

    /// <summary>
    /// Thrown when a setup is inconsistent: a virtual unit, or a value beyond the unit's range.
    /// </summary>
    public class SetupConsistencyException : SetupException
    {
        public SetupConsistencyException(string message) : base(0, message)
        {
        }
    }
}

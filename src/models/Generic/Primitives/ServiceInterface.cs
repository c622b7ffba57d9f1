using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    /// <summary>
    /// Describes a resource of the analyzer: a channel of a module.
    /// </summary>
    public interface IResourceDescriptor : IDescriptor
    {
    }

    /// <summary>
    /// A collection of resource descriptors.
    /// </summary>
    public interface IResourceDescriptorSet : IDescriptorSet
    {
        IResourceDescriptor this[int index] { get; }
    }

    /// <summary>
    /// A resource descriptor named after its resource (GNDU, PGU101, SMU1).
    /// </summary>
    public class ResourceDescriptor : Descriptor, IResourceDescriptor
    {
        public ResourceDescriptor()
        {
        }

        public ResourceDescriptor(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Describes no resource.
    /// </summary>
    public class VoidResourceDescriptor : ResourceDescriptor
    {
        public VoidResourceDescriptor() : base(string.Empty)
        {
        }
    }

    /// <summary>
    /// An ordered collection of resource descriptors.
    /// </summary>
    public class ResourceDescriptorSet : IResourceDescriptorSet
    {
        private readonly List<IResourceDescriptor> items = new List<IResourceDescriptor>();

        public int Count
        {
            get { return items.Count; }
        }

        public IResourceDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public void Add(IResourceDescriptor item)
        {
            items.Add(item);
        }
    }

    /// <summary>
    /// A setup error that any instrument model may raise.
    /// </summary>
    public class GenericSetupException : Exception
    {
    }
}

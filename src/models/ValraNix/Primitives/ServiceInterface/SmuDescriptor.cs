using System;
using System.Text.RegularExpressions;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface
{
    /// <summary>
    /// Describes an SMU by its name, SMU1 to SMU10, or a virtual SMU that stands for none.
    /// </summary>
    public class SmuDescriptor : ResourceDescriptor, ISmuDescriptor
    {
        private const string VirtualPrefix = "VSMU";

        public SmuDescriptor()
        {
        }

        public SmuDescriptor(string name) : base(name)
        {
        }

        /// <summary>
        /// An <see cref="IVirtualSmuQualifier"/> when this descriptor stands for no real SMU, else null.
        /// </summary>
        public object Qualifier
        {
            get { return Name != null && Name.StartsWith(VirtualPrefix) ? new VirtualQualifier() : null; }
        }

        /// <summary>
        /// Creates a virtual descriptor, unlike any other.
        /// </summary>
        public static SmuDescriptor CreateVirtual()
        {
            return new SmuDescriptor(VirtualPrefix + Guid.NewGuid().ToString("N"));
        }

        /// <exception cref="ArgumentException"><paramref name="text"/> names no SMU.</exception>
        public static SmuDescriptor Parse(string text)
        {
            Match match = Regex.Match(text, "^SMU([1-9]|10)$");
            if (!match.Success)
                throw new ArgumentException(text);
            return new SmuDescriptor(text);
        }

        private class VirtualQualifier : IVirtualSmuQualifier
        {
        }
    }
}

/*
 * Descriptors are equal when their names are equal, whatever their description. Any subclass
 * counts, so a ResourceDescriptor named SMU1 equals a Descriptor named SMU1.
 */
namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A descriptor that compares by its name.
    /// </summary>
    public class Descriptor : IDescriptor
    {
        public Descriptor()
        {
        }

        public Descriptor(string name) : this(name, string.Empty)
        {
        }

        public Descriptor(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Descriptor other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            // The parameterless constructor leaves Name null, so a null name hashes to 0 instead
            // of throwing.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

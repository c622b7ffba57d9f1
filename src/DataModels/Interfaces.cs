namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// Identifies a named item: a resource, a mode, a status.
    /// </summary>
    public interface IDescriptor
    {
    }

    /// <summary>
    /// A collection of descriptors.
    /// </summary>
    public interface IDescriptorSet
    {
        int Count { get; }
    }

    /// <summary>
    /// A value with the status the analyzer gave it.
    /// </summary>
    public interface IQualifiedDouble
    {
        double Value { get; }

        /// <summary>
        /// The FLEX status letter: N when normal, C in compliance.
        /// </summary>
        string Status { get; }
    }

    /// <summary>
    /// The physical unit of a datum.
    /// </summary>
    public enum PhysicalUnit
    {
        None,
        Voltage,
        Current,
        Time,
    }
}

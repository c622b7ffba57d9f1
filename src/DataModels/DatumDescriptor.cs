namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// Describes a datum of a measurement: its name (V1, I1, @TIME), channel and unit,
    /// and whether the value is forced or measured. Compares by name.
    /// </summary>
    public class DatumDescriptor
    {
        public DatumDescriptor(string name, int channel, PhysicalUnit unit, bool forced)
        {
            Name = name;
            Channel = channel;
            Unit = unit;
            Forced = forced;
        }

        public string Name { get; private set; }

        public int Channel { get; private set; }

        public PhysicalUnit Unit { get; private set; }

        public bool Forced { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is DatumDescriptor other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A value with the FLEX status letter the analyzer gave it.
    /// </summary>
    public class QualifiedDouble : IQualifiedDouble
    {
        public QualifiedDouble(double value) : this(value, "N")
        {
        }

        public QualifiedDouble(double value, string status)
        {
            Value = value;
            Status = status;
        }

        public double Value { get; private set; }

        public string Status { get; private set; }
    }
}

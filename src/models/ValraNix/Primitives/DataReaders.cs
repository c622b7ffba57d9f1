using System;
using System.Globalization;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Reads the data a setup claimed into their positions of a measurement row.
    /// </summary>
    public interface IChannelDataReader
    {
        DatumDescriptorSet DatumDscrs { get; }

        /// <summary>
        /// Fills the claimed data of the next row from <paramref name="offset"/>; negative when no row is left.
        /// </summary>
        int Read(int timeout, IQualifiedDouble[] buffer, int offset);

        bool DataEnded { get; }

        /// <summary>
        /// Starts the rows again, as a secondary sweep step does.
        /// </summary>
        void ClearDataEnded();

        DatumDescriptorSet CloneDatumDscrs();
    }

    /// <summary>
    /// Reads values the setup knows itself, such as forced values or point indexes, for a number of rows
    /// (negative: without end).
    /// </summary>
    internal class ForcedDataReader : IChannelDataReader
    {
        private readonly int rows;
        private readonly Func<DatumDescriptor, int, double> value;
        private int row;

        public ForcedDataReader(DatumDescriptorSet claimed, int rows, Func<DatumDescriptor, int, double> value)
        {
            DatumDscrs = claimed;
            this.rows = rows;
            this.value = value;
        }

        public DatumDescriptorSet DatumDscrs { get; private set; }

        public bool DataEnded { get; private set; }

        public int Read(int timeout, IQualifiedDouble[] buffer, int offset)
        {
            if (rows >= 0 && row >= rows)
            {
                DataEnded = true;
                return -1;
            }
            for (int i = 0; i < DatumDscrs.Count; i++)
                buffer[offset + i] = new QualifiedDouble(value(DatumDscrs[i], row));
            DataEnded = ++row == rows;
            return DatumDscrs.Count;
        }

        public void ClearDataEnded()
        {
            row = 0;
            DataEnded = false;
        }

        public DatumDescriptorSet CloneDatumDscrs()
        {
            return Copy(DatumDscrs);
        }

        internal static DatumDescriptorSet Copy(DatumDescriptorSet data)
        {
            DatumDescriptorSet copy = new DatumDescriptorSet();
            for (int i = 0; i < data.Count; i++)
                copy.Add(data[i]);
            return copy;
        }
    }

    /// <summary>
    /// Reads the measured data of each row from one message of the analyzer: headers such as
    /// <c>NAI</c> (status, channel A-J or Z for the time stamp, type) before each value.
    /// </summary>
    internal class MonitorDataReader : IChannelDataReader
    {
        private readonly Cuio cuio;
        private readonly int rows;
        private int row;

        public MonitorDataReader(Cuio cuio, DatumDescriptorSet claimed, int rows)
        {
            this.cuio = cuio;
            DatumDscrs = claimed;
            this.rows = rows;
        }

        public DatumDescriptorSet DatumDscrs { get; private set; }

        public bool DataEnded { get; private set; }

        public int Read(int timeout, IQualifiedDouble[] buffer, int offset)
        {
            if (rows >= 0 && row >= rows)
            {
                DataEnded = true;
                return -1;
            }
            string[] tokens = cuio.Read(timeout).Split(',');
            for (int i = 0; i < DatumDscrs.Count; i++)
            {
                DatumDescriptor datum = DatumDscrs[i];
                string header = datum.Unit == PhysicalUnit.Time ? "ZT" : (char) ('A' + datum.Channel - 1) + (datum.Unit == PhysicalUnit.Voltage ? "V" : "I");
                string token = Array.Find(tokens, t => t.Length > 3 && t.Substring(1, 2) == header);
                buffer[offset + i] = token == null ? new QualifiedDouble(double.NaN)
                    : new QualifiedDouble(double.Parse(token.Substring(3), CultureInfo.InvariantCulture), token.Substring(0, 1));
            }
            row++;
            return DatumDscrs.Count;
        }

        public void ClearDataEnded()
        {
            row = 0;
            DataEnded = false;
        }

        public DatumDescriptorSet CloneDatumDscrs()
        {
            return ForcedDataReader.Copy(DatumDscrs);
        }
    }
}

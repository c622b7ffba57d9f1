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
    /// Reads a number of rows (negative: without end); <see cref="DataEnded"/> is set after the last.
    /// </summary>
    internal abstract class RowReader : IChannelDataReader
    {
        private int rows;
        private int row;

        protected RowReader(DatumDescriptorSet claimed, int rows)
        {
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
            Fill(timeout, buffer, offset, row);
            DataEnded = ++row == rows;
            return DatumDscrs.Count;
        }

        public void ClearDataEnded()
        {
            row = 0;
            DataEnded = false;
        }

        /// <summary>
        /// Starts the rows again for a new run of <paramref name="rows"/> rows.
        /// </summary>
        public void Restart(int rows)
        {
            this.rows = rows;
            ClearDataEnded();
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

        protected abstract void Fill(int timeout, IQualifiedDouble[] buffer, int offset, int row);
    }

    /// <summary>
    /// Reads values the setup knows itself, such as forced values or point indexes.
    /// </summary>
    internal class ForcedDataReader : RowReader
    {
        private readonly Func<DatumDescriptor, int, double> value;

        public ForcedDataReader(DatumDescriptorSet claimed, int rows, Func<DatumDescriptor, int, double> value) : base(claimed, rows)
        {
            this.value = value;
        }

        protected override void Fill(int timeout, IQualifiedDouble[] buffer, int offset, int row)
        {
            for (int i = 0; i < DatumDscrs.Count; i++)
                buffer[offset + i] = new QualifiedDouble(value(DatumDscrs[i], row));
        }
    }

    /// <summary>
    /// Reads the measured data of each row from one message of the analyzer: headers such as
    /// <c>NAI</c> (status, channel A-J or Z for the time stamp, type) before each value.
    /// </summary>
    internal class MonitorDataReader : RowReader
    {
        private readonly Cuio cuio;

        public MonitorDataReader(Cuio cuio, DatumDescriptorSet claimed, int rows) : base(claimed, rows)
        {
            this.cuio = cuio;
        }

        protected override void Fill(int timeout, IQualifiedDouble[] buffer, int offset, int row)
        {
            string[] tokens = cuio.Read(timeout).Split(',');
            for (int i = 0; i < DatumDscrs.Count; i++)
            {
                DatumDescriptor datum = DatumDscrs[i];
                string header = datum.Unit == PhysicalUnit.Time ? "ZT" : (char) ('A' + datum.Channel - 1) + (datum.Unit == PhysicalUnit.Voltage ? "V" : "I");
                string token = Array.Find(tokens, t => t.Length > 3 && t.Substring(1, 2) == header);
                buffer[offset + i] = token == null ? new QualifiedDouble(double.NaN)
                    : new QualifiedDouble(double.Parse(token.Substring(3), CultureInfo.InvariantCulture), token.Substring(0, 1));
            }
        }
    }
}

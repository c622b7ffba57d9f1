using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The measured channels of a measurement (MM, CMM) and its time stamp (TSC): claims the measured
    /// data of the selection, and @TIME when time stamps are on.
    /// </summary>
    public abstract class MonitorSetup : MeasurementSetup
    {
        public const string TimeStampName = "@TIME";

        private DatumDescriptorSet claimed;
        private RowReader reader;

        protected MonitorSetup(ISetupContext context) : base(context)
        {
        }

        public bool TimeStamp { get; set; }

        /// <summary>
        /// The measurement mode of MM.
        /// </summary>
        protected abstract int MeasurementMode { get; }

        /// <summary>
        /// The number of rows the measurement gives; negative: until the data end.
        /// </summary>
        protected abstract int Rows { get; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            claimed = new DatumDescriptorSet();
        }

        public override object Clone()
        {
            MonitorSetup clone = (MonitorSetup) base.Clone();
            clone.reader = null;
            return clone;
        }

        public void CollectTimeStampData(DatumDescriptorSet data)
        {
            // The time datum is on channel 0 and not forced, and it is added once only, and only
            // when time stamps are on.
            DatumDescriptor time = new DatumDescriptor(TimeStampName, 0, PhysicalUnit.Time, false);
            if (TimeStamp && data.IndexOf(time) < 0)
                data.Add(time);
        }

        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            // Each selection replaces the last claim, so SetUp sends only the channels of the
            // latest selection.
            claimed = new DatumDescriptorSet();
            for (int i = 0; i < selection.Count; i++)
            {
                DatumDescriptor datum = selection[i];
                // Measured means not forced, on channels 1 to 10, and either voltage or current.
                // Duplicates are skipped.
                bool measured = !datum.Forced && datum.Channel >= 1 && datum.Channel <= 10 && (datum.Unit == PhysicalUnit.Voltage || datum.Unit == PhysicalUnit.Current);
                if ((measured || TimeStamp && datum.Unit == PhysicalUnit.Time) && claimed.IndexOf(datum) < 0)
                    claimed.Add(datum);
            }
            // Rows may be negative, which means the reader reads until the data end.
            return reader = new MonitorDataReader(Context.Cuio, claimed, Rows);
        }

        /// <summary>
        /// Sends the measurement's channels and starts the reader's rows again.
        /// </summary>
        public override void SetUp()
        {
            // Restart comes before the commands, so the reader counts the rows of the coming run.
            reader?.Restart(Rows);
            // Time data are left out of MM and CMM; TSC covers them.
            DatumDescriptor[] measured = Enumerable.Range(0, claimed.Count).Select(i => claimed[i]).Where(d => d.Unit != PhysicalUnit.Time).ToArray();
            Context.Cuio.Write(new Command("FMT", 1));
            Context.Cuio.Write(new Command("TSC", TimeStamp ? 1 : 0));
            // Each channel is listed once after the mode, even when both its voltage and its
            // current are claimed. Distinct compares the boxed channels by value.
            Context.Cuio.Write(new Command("MM", new object[] { MeasurementMode }.Concat(measured.Select(d => (object) d.Channel).Distinct()).ToArray()));
            foreach (DatumDescriptor datum in measured)
                Context.Cuio.Write(new Command("CMM", datum.Channel, datum.Unit == PhysicalUnit.Current ? 1 : 2));
        }

        /// <summary>
        /// Limits the current measurement range of each measured current to its compliance (RI ch,-range).
        /// </summary>
        public void FixUpImRanging(CurrentComplianceTable table)
        {
            for (int i = 0; i < claimed.Count; i++)
            {
                if (claimed[i].Unit == PhysicalUnit.Current && table.TryGetValue(claimed[i].Channel, out double compliance))
                    Context.Cuio.Write(new Command("RI", claimed[i].Channel, -RangeOf(PhysicalUnit.Current, compliance)));
            }
        }
    }

    /// <summary>
    /// The monitor of a staircase sweep: MM 2, 4 (pulsed sweep) or 5 (sweep with pulsed bias).
    /// </summary>
    public class IvSweepMonitorSetup : MonitorSetup, Spa.Primitives.ServiceInterface.IIvSweepMonitorSetup
    {
        public IvSweepMonitorSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public enum Modes
        {
            SampleMeasurement,
            PulsedMeasurement,
            BurstMeasurement,
        }

        public Modes Mode { get; set; }

        protected override int MeasurementMode
        {
            // Pulsed gives 4, burst gives 5, and sampling gives 2.
            get { return Mode == Modes.PulsedMeasurement ? 4 : Mode == Modes.BurstMeasurement ? 5 : 2; }
        }

        protected override int Rows
        {
            // A sweep is read until the data end, not for a fixed number of rows.
            get { return -1; }
        }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Mode = Modes.SampleMeasurement;
            TimeStamp = false;
        }
    }
}

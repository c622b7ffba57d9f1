using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The timing of an I/V-t sampling (MT hold,interval,points, in seconds); the associated bias
    /// channels are its sources (MCC, MV/MI). Offers @INDEX, the number of each point.
    /// </summary>
    public class SmuSamplingSetup : MeasurementSetup, ISmuSamplingSetup
    {
        public const string IndexName = "@INDEX";

        private MultiChannelBiasSetup bias;
        private RowReader reader;

        public SmuSamplingSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public double Hold { get; set; }

        public double Interval { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// Whether the outputs are kept after the sampling.
        /// </summary>
        public bool BiasRetentive { get; set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Hold = 0;
            Interval = 2E-3;
            Points = 100;
            BiasRetentive = false;
        }

        public override object Clone()
        {
            SmuSamplingSetup clone = (SmuSamplingSetup) base.Clone();
            // The clone drops the reader so its SetUp cannot restart the original's; its own
            // reader comes from SelectData.
            clone.reader = null;
            return clone;
        }

        public void Associate(MultiChannelBiasSetup bias)
        {
            this.bias = bias;
        }

        public override void SetUp()
        {
            // The reader is null until SelectData. Restarting it with the current Points lets an
            // invoke after a change of Points yield each of its rows, e.g. 4, then 6, then 2.
            reader?.Restart(Points);
            Context.Cuio.Write(new Command("MCC"));
            Context.Cuio.Write(new Command("MT", Hold, Interval, Points));
            // Associate must have been called before SetUp, since bias is used without a check.
            foreach (SmuIvBiasSetup setup in bias.Sequence)
            {
                SmuIvBias source = setup.Bias;
                // A pulsed bias is held at its base during the sampling; the fifth argument is
                // always Source.
                Context.Cuio.Write(new Command(source.Mode == PhysicalUnit.Voltage ? "MV" : "MI", setup.Channel, source.Range,
                    source.Pulsed ? source.Base : source.Source, source.Source, source.Compliance));
            }
        }

        public void CollectData(DatumDescriptorSet data)
        {
            DatumDescriptor index = new DatumDescriptor(IndexName, 0, PhysicalUnit.None, true);
            // @INDEX is added at most once, even when the set already holds it.
            if (data.IndexOf(index) < 0)
                data.Add(index);
        }

        /// <summary>
        /// Claims @INDEX of the selection; its reader counts the points of each run that <see cref="SetUp"/> sends.
        /// </summary>
        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DatumDescriptorSet offered = new DatumDescriptorSet();
            CollectData(offered);
            // Each point maps to its own number, so 4 points give @INDEX 0, 1, 2, 3.
            return reader = new ForcedDataReader(Claim(selection, offered), Points, (datum, point) => point);
        }
    }

    /// <summary>
    /// The monitor of an I/V-t sampling: MM 10, one row per point of the associated sampling.
    /// </summary>
    public class IvtSamplingMonitorSetup : MonitorSetup, IIvtSamplingMonitorSetup
    {
        private SmuSamplingSetup sampling;

        public IvtSamplingMonitorSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        protected override int MeasurementMode
        {
            get { return 10; }
        }

        protected override int Rows
        {
            // Read from the associated sampling each time, so a change of Points is seen without
            // associating again.
            get { return sampling.Points; }
        }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            TimeStamp = true;
        }

        public void Associate(SmuSamplingSetup sampling)
        {
            this.sampling = sampling;
        }
    }
}

/*
 * Describes the sources of a staircase sweep and turns them into analyzer commands, range checks
 * and forced data. The setup owns a primary sweep, with an optional synchronous unit, and a
 * secondary sweep that keeps a back reference to its owner so that Step can write through the
 * owner's context. SelectData builds a reader of forced values and keeps it, and each later SetUp
 * restarts that reader for the current point count. The secondary's values in that reader follow
 * whichever step Step sent last. ConfineSourceRange sets the ranges that SetUp then sends, and
 * Clone deep-copies both sweeps.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The swept sources of a staircase sweep: the primary sweep (WV/WI, PWV/PWI when pulsed) with its
    /// synchronous sweep (WSV), and the secondary sweep stepped between primary sweeps.
    /// </summary>
    public class IvSweepSourceSetup : MeasurementSetup, IIvSweepSourceSetup
    {
        /// <summary>
        /// Set only by SelectData. SetUp restarts it, so the forced rows end after the points of
        /// the run just sent and not after a stale count.
        /// </summary>
        private RowReader reader;

        public IvSweepSourceSetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        public SweepSourcePrimary Primary { get; private set; }

        public SweepSourceSecondary Secondary { get; private set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Primary = new SweepSourcePrimary();
            Secondary = new SweepSourceSecondary(new SmuSecondarySweepSetup(this));
        }

        public override object Clone()
        {
            IvSweepSourceSetup clone = (IvSweepSourceSetup) base.Clone();
            clone.Primary = Primary.Copy();
            // The copied secondary is rebound to the clone, so its Step writes through the clone's
            // context and not the original's.
            clone.Secondary = new SweepSourceSecondary(Secondary.Sweep.CopyFor(clone));
            // The reader belongs to the original's selection, so the clone starts with none until
            // it selects data itself.
            clone.reader = null;
            return clone;
        }

        public override void SetUp()
        {
            PrimarySweep sweep = Primary.Sweep;
            // Points is read here and not at selection time, so changing Points between SelectData
            // and SetUp still gives the right number of rows.
            reader?.Restart(sweep.Points);
            string mnemonic = (sweep.PrimaryPulsed ? "PW" : "W") + (sweep.Mode == PhysicalUnit.Voltage ? "V" : "I");
            // The pulsed form adds Base before Start. Range is whatever ConfineSourceRange last
            // set, or 0 (auto) if it was never called.
            Context.Cuio.Write(sweep.PrimaryPulsed
                ? new Command(mnemonic, ChannelOf(sweep.Unit), 1, sweep.Range, sweep.Base, sweep.Start, sweep.Stop, sweep.Points, sweep.Compliance)
                : new Command(mnemonic, ChannelOf(sweep.Unit), 1, sweep.Range, sweep.Start, sweep.Stop, sweep.Points, sweep.Compliance));
            SynchronousSweep synchronous = sweep.Synchronous;
            // The synchronous command reuses the primary's mode and compliance, with the
            // synchronous unit's own range, start and stop.
            if (synchronous.Enabled)
                Context.Cuio.Write(new Command(sweep.Mode == PhysicalUnit.Voltage ? "WSV" : "WSI", ChannelOf(synchronous.Unit), synchronous.Range, synchronous.Start, synchronous.Stop, sweep.Compliance));
        }

        /// <exception cref="SetupConsistencyException">A swept unit is no installed SMU, there are no points, or a value is beyond the SMU's range.</exception>
        public void Inspect()
        {
            PrimarySweep sweep = Primary.Sweep;
            // Base is checked even when the sweep is not pulsed, so an out-of-range Base that is
            // never sent still fails the check.
            if (sweep.Points < 1)
                throw new SetupConsistencyException("A sweep has at least one point.");
            Inspect(sweep.Unit, sweep.Mode, sweep.Compliance, sweep.Start, sweep.Stop, sweep.Base);
            // The synchronous unit is checked against the primary's mode and compliance because it
            // sends with them.
            if (sweep.Synchronous.Enabled)
                Inspect(sweep.Synchronous.Unit, sweep.Mode, sweep.Compliance, sweep.Synchronous.Start, sweep.Synchronous.Stop);
            SmuSecondarySweepSetup secondary = Secondary.Sweep;
            if (!secondary.Enabled)
                return;
            if (secondary.Count < 1)
                throw new SetupConsistencyException("A sweep has at least one step.");
            Inspect(secondary.Unit, secondary.Mode, secondary.Compliance, secondary.Start, secondary.Stop, secondary.Base);
        }

        public void CollectData(DatumDescriptorSet data)
        {
            // Offer skips a datum that is already present, so on a shared channel the primary's
            // forced flag wins over the secondary's.
            Primary.Sweep.CollectData(data);
            if (Secondary.Sweep.Enabled)
                Offer(data, ChannelOf(Secondary.Sweep.Unit), Secondary.Sweep.Mode);
        }

        public void CollectCurrentCompliance(CurrentComplianceTable table)
        {
            PrimarySweep sweep = Primary.Sweep;
            // Only voltage-forced sweeps get an entry, since only they have a current compliance.
            // The secondary is written last and overrides a shared channel.
            if (sweep.Mode == PhysicalUnit.Voltage)
            {
                table[ChannelOf(sweep.Unit)] = sweep.Compliance;
                if (sweep.Synchronous.Enabled)
                    table[ChannelOf(sweep.Synchronous.Unit)] = sweep.Compliance;
            }
            if (Secondary.Sweep.Enabled && Secondary.Sweep.Mode == PhysicalUnit.Voltage)
                table[ChannelOf(Secondary.Sweep.Unit)] = Secondary.Sweep.Compliance;
        }

        public void ConfineSourceRange()
        {
            PrimarySweep sweep = Primary.Sweep;
            // For example, a voltage sweep from -3 V to 10 V with base 0 peaks at 10 V, and
            // RangeOf gives code 200. Base is left out for the synchronous unit and included for
            // the secondary.
            sweep.Range = Range(sweep.Mode, sweep.Start, sweep.Stop, sweep.Base);
            sweep.Synchronous.Range = Range(sweep.Mode, sweep.Synchronous.Start, sweep.Synchronous.Stop);
            Secondary.Sweep.Range = Range(Secondary.Sweep.Mode, Secondary.Sweep.Start, Secondary.Sweep.Stop, Secondary.Sweep.Base);
        }

        /// <summary>
        /// Claims the forced data of the selection; its reader gives the swept values point by point,
        /// and ends after the last point of each run that <see cref="SetUp"/> sends.
        /// </summary>
        public IChannelDataReader SelectData(DatumDescriptorSet selection)
        {
            DatumDescriptorSet offered = new DatumDescriptorSet();
            CollectData(offered);
            PrimarySweep sweep = Primary.Sweep;
            // Claim keeps only forced data. A claimed datum on neither the primary channel nor the
            // enabled synchronous channel is therefore the secondary's, and it takes the value of
            // the current secondary step.
            return reader = new ForcedDataReader(Claim(selection, offered), sweep.Points, (datum, point) =>
                datum.Channel == ChannelOf(sweep.Unit) ? Value(sweep.Start, sweep.Stop, sweep.Points, point)
                : datum.Channel == ChannelOf(sweep.Synchronous.Unit) && sweep.Synchronous.Enabled ? Value(sweep.Synchronous.Start, sweep.Synchronous.Stop, sweep.Points, point)
                : Secondary.Sweep.Value(Secondary.Sweep.Current));
        }

        internal static double Value(double start, double stop, int count, int index)
        {
            // The point is interpolated linearly. For example, start 0, stop 1, count 5 and index
            // 2 give 0 + 1 * 2 / 4 = 0.5. A single point always gives start.
            return count > 1 ? start + (stop - start) * index / (count - 1) : start;
        }

        private static int Range(PhysicalUnit mode, params double[] values)
        {
            // The peak magnitude decides the range. A current of 1.5 mA passes 1 mA after code 17
            // and lands on code 18. A voltage beyond 200 V matches no code, so FirstOrDefault
            // gives 0.
            double max = 0;
            foreach (double value in values)
                max = Math.Max(max, Math.Abs(value));
            return RangeOf(mode, max);
        }

        private void Inspect(SmuDescriptor unit, PhysicalUnit mode, double compliance, params double[] values)
        {
            // Each value is checked as a separate bias on the installed SMU. SmuOf gives a virtual
            // SMU for a unit that is not in the map.
            foreach (double value in values)
                new SmuIvBias { Mode = mode, Source = value, Compliance = compliance }.ToIntrinsic(SmuOf(unit)).Inspect();
        }
    }

    /// <summary>
    /// The primary sweep, and whether its outputs are kept after the measurement.
    /// </summary>
    public class SweepSourcePrimary
    {
        public bool BiasRetentive { get; set; }

        public PrimarySweep Sweep { get; private set; } = new PrimarySweep();

        internal SweepSourcePrimary Copy()
        {
            // MemberwiseClone carries BiasRetentive across, and the sweep is then copied
            // separately so the two copies do not share it.
            SweepSourcePrimary copy = (SweepSourcePrimary) MemberwiseClone();
            copy.Sweep = Sweep.Copy();
            return copy;
        }
    }

    /// <summary>
    /// A swept unit: the forced quantity, start, stop, compliance, pulse base and output range.
    /// </summary>
    public abstract class SmuSweep
    {
        public SmuDescriptor Unit { get; set; } = SmuDescriptor.CreateVirtual();

        public PhysicalUnit Mode { get; set; } = PhysicalUnit.Voltage;

        public double Start { get; set; }

        public double Stop { get; set; }

        public double Compliance { get; set; } = 0.1;

        public double Base { get; set; }

        /// <summary>
        /// The output range; 0 (auto) until confined.
        /// </summary>
        public int Range { get; set; }
    }

    /// <summary>
    /// The primary sweep over <see cref="Points"/> points, with its synchronous sweep.
    /// </summary>
    public class PrimarySweep : SmuSweep
    {
        public int Points { get; set; } = 1;

        public bool PrimaryPulsed { get; set; }

        public SynchronousSweep Synchronous { get; private set; } = new SynchronousSweep();

        public bool SynchronousPulsed { get; set; }

        public void CollectData(DatumDescriptorSet data)
        {
            MeasurementSetup.Offer(data, MeasurementSetup.ChannelOf(Unit), Mode);
            if (Synchronous.Enabled)
                MeasurementSetup.Offer(data, MeasurementSetup.ChannelOf(Synchronous.Unit), Mode);
        }

        internal PrimarySweep Copy()
        {
            PrimarySweep copy = (PrimarySweep) MemberwiseClone();
            // A separate synchronous object keeps edits on a clone's synchronous sweep out of the
            // original.
            copy.Synchronous = (SynchronousSweep) Synchronous.MemberwiseCopy();
            return copy;
        }
    }

    /// <summary>
    /// The sweep of a second unit in step with the primary sweep, over its own start and stop.
    /// </summary>
    public class SynchronousSweep
    {
        public bool Enabled { get; set; }

        public SmuDescriptor Unit { get; set; } = SmuDescriptor.CreateVirtual();

        public double Start { get; set; }

        public double Stop { get; set; }

        public int Range { get; set; }

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// The secondary sweep.
    /// </summary>
    public class SweepSourceSecondary
    {
        internal SweepSourceSecondary(SmuSecondarySweepSetup sweep)
        {
            Sweep = sweep;
        }

        public SmuSecondarySweepSetup Sweep { get; private set; }
    }

    /// <summary>
    /// The secondary sweep: a unit stepped from start to stop in <see cref="Count"/> steps, one primary sweep each.
    /// </summary>
    public class SmuSecondarySweepSetup : SmuSweep
    {
        /// <summary>
        /// The owner is needed only to reach its Context.Cuio when a step is sent.
        /// </summary>
        private IvSweepSourceSetup owner;

        internal SmuSecondarySweepSetup(IvSweepSourceSetup owner)
        {
            this.owner = owner;
        }

        public bool Enabled { get; set; }

        public int Count { get; set; } = 1;

        public bool Pulsed { get; set; }

        /// <summary>
        /// The step the last <see cref="Step"/> set.
        /// </summary>
        public int Current { get; private set; }

        public double Value(int step)
        {
            return IvSweepSourceSetup.Value(Start, Stop, Count, step);
        }

        /// <summary>
        /// Sends the step's DV/DI, or PV/PI when pulsed.
        /// </summary>
        public void Step(int step)
        {
            // Current is set before the write, so the forced reader reports this step's value even
            // if the write throws offline.
            Current = step;
            string mnemonic = (Pulsed ? "P" : "D") + (Mode == PhysicalUnit.Voltage ? "V" : "I");
            int channel = MeasurementSetup.ChannelOf(Unit);
            owner.Context.Cuio.Write(Pulsed ? new Command(mnemonic, channel, Range, Base, Value(step), Compliance) : new Command(mnemonic, channel, Range, Value(step), Compliance));
        }

        internal SmuSecondarySweepSetup CopyFor(IvSweepSourceSetup owner)
        {
            SmuSecondarySweepSetup copy = (SmuSecondarySweepSetup) MemberwiseClone();
            // MemberwiseClone would keep the old owner, so the copy is pointed at its new one
            // here.
            copy.owner = owner;
            return copy;
        }
    }
}

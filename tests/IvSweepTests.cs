/*
 * Tests IvSweepSetupFunction on a new Bench for each test, with every sunk row recorded in rows.
 * The analyzer models each SMU as driving 1000 Ω to ground, so each measured current is the forced
 * voltage divided by 1000. Sweep builds the common setup; tests then change it, pass what
 * CollectData offers to SelectData, and call Invoke, which returns false when aborted. The rows of
 * a finished sweep end with a null entry, which Column skips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Tests
{
    public class IvSweepTests
    {
        private readonly Bench bench = new Bench();
        private readonly List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

        /// <summary>
        /// SMU1 swept in V from 0 to 1 V in 5 points, SMU2 biased at 0.5 V.
        /// </summary>
        private IvSweepSetupFunction Sweep(Func<IvSweepSetupFunction, int, int> sink = null)
        {
            IvSweepSetupFunction function = new IvSweepSetupFunction(bench.Context);
            PrimarySweep sweep = function.Sweep.Primary.Sweep;
            sweep.Unit = new SmuDescriptor("SMU1");
            sweep.Stop = 1;
            sweep.Points = 5;
            SmuIvBiasSetup bias = new SmuIvBiasSetup(new SmuDescriptor("SMU2"));
            bias.Bias.Source = 0.5;
            function.Bias.Sequence.Add(bias);
            return Bench.Record(function, rows, sink);
        }

        private double[] Column(IvSweepSetupFunction function, string name)
        {
            // The column order comes from GetData, the selection actually in use, rather than from
            // what CollectData offered.
            return Bench.Column(function.GetData(), rows, name);
        }

        [Fact]
        public void SweepGivesTheForcedVoltagesAndMeasuredCurrents()
        {
            IvSweepSetupFunction function = Sweep();
            DatumDescriptorSet offered = function.CollectData();
            // Each SMU offers its forced voltage and its current, in the order the channels were
            // set up.
            Assert.Equal(new[] { "V1", "I1", "V2", "I2" }, Enumerable.Range(0, offered.Count).Select(i => offered[i].Name));
            function.SelectData(offered);

            Assert.True(function.Invoke());

            // Five points and the closing null make six entries; the 0.25 V steps give, for
            // example, 0.75 V / 1000 Ω = 0.75E-3 A for I1.
            Assert.Equal(6, rows.Count);
            Assert.Null(rows[5]);
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1 }, Column(function, "V1"));
            Assert.Equal(new[] { 0, 0.25E-3, 0.5E-3, 0.75E-3, 1E-3 }, Column(function, "I1"));
            // SMU2 holds 0.5 V, so every row reads 0.5 V / 1000 Ω = 0.5E-3 A.
            Assert.All(Column(function, "I2"), i => Assert.Equal(0.5E-3, i));
            Assert.Equal(4, function.GetData().Count);
        }

        [Fact]
        public void SecondarySweepRepeatsThePrimaryForEachStepUntilAborted()
        {
            IvSweepSetupFunction function = Sweep();
            // The bias is removed because SMU2 becomes the secondary sweep source.
            function.Bias.Sequence.Clear();
            SmuSecondarySweepSetup secondary = function.Sweep.Secondary.Sweep;
            secondary.Enabled = true;
            secondary.Unit = new SmuDescriptor("SMU2");
            secondary.Stop = 1;
            secondary.Count = 3;
            function.SelectData(function.CollectData());

            Assert.True(function.Invoke());

            Assert.Equal(3, function.Var2Count);
            // Three secondary steps of 0, 0.5 and 1 V, each with five primary points, give 15 rows
            // plus the null; every fifth row starts a new step.
            Assert.Equal(16, rows.Count);
            Assert.Equal(new[] { 0, 0.5, 1 }, Column(function, "V2").Where((v, i) => i % 5 == 0));
            Assert.Equal(Column(function, "V2").Select(v => v / 1000), Column(function, "I2"));

            int triggers = 0;
            // Written runs after the analyzer has taken a message. Aborting at the second XE and
            // then counting exactly two shows that each secondary step sends its own XE and that
            // no further one follows the abort.
            bench.Written = message => { if (message.Contains("XE") && ++triggers == 2) function.Abort(); };
            Assert.False(function.Invoke());
            Assert.Equal(2, triggers);
        }

        [Fact]
        public void EditingACloneLeavesTheSpguOutputsOfTheOriginal()
        {
            IvSweepSetupFunction function = Sweep();
            // The clone's peak is changed to 2; the SPV command expected is the one built from the
            // original's own settings, so the clone's edit must not reach the original's outputs.
            function.Spgu.Outputs.Add(new SpguOutput { Channel = 301, Peak = 1 });
            ((IvSweepSetupFunction) function.Clone()).Spgu.Outputs[0].Peak = 2;
            function.SelectData(function.CollectData());
            function.Invoke();
            Assert.Contains("SPV 301,1,0,1", bench.Analyzer.Received);
        }

        [Fact]
        public void EachInvokeReadsEveryRowInStepAfterAnAbortOrAChangeOfPoints()
        {
            bool abort = false;
            // The sink aborts at its third row, only while abort is set, so the second Invoke is
            // cut short.
            IvSweepSetupFunction function = Sweep((sweep, count) => { if (abort && count == 3) sweep.Abort(); return 0; });
            function.SelectData(function.CollectData());
            Assert.True(function.Invoke());
            rows.Clear();
            abort = true;
            Assert.False(function.Invoke());
            abort = false;

            // After the aborted run, each point count must give exactly points rows plus the null,
            // with no rows left over from an earlier run; 9 points, for example, step by 1/8 =
            // 0.125 V.
            foreach (int points in new[] { 5, 9, 3 })
            {
                rows.Clear();
                function.Sweep.Primary.Sweep.Points = points;
                Assert.True(function.Invoke());
                Assert.Equal(points + 1, rows.Count);
                Assert.Equal(Enumerable.Range(0, points).Select(i => i / (points - 1.0)), Column(function, "V1"));
                Assert.Equal(Column(function, "V1").Select(v => v / 1000), Column(function, "I1"));
            }
        }

        [Fact]
        public void ComplianceHoldsTheCurrentAndACurrentSweepGivesVoltages()
        {
            IvSweepSetupFunction function = Sweep();
            // At 0.5 mA compliance, 0.75 V and 1 V would need 0.75 mA and 1 mA, so those two rows
            // read C and are held at 0.5 mA, while 0.5 V at exactly 0.5 mA still reads N.
            function.Sweep.Primary.Sweep.Compliance = 0.5E-3;
            function.SelectData(function.CollectData());
            function.Invoke();
            int i1 = Enumerable.Range(0, function.GetData().Count).First(i => function.GetData()[i].Name == "I1");
            Assert.Equal(new[] { "N", "N", "N", "C", "C" }, rows.Take(5).Select(r => r[i1].Status));
            Assert.Equal(0.5E-3, Column(function, "I1")[4]);

            rows.Clear();
            PrimarySweep sweep = function.Sweep.Primary.Sweep;
            // Forcing 0 to 1 mA into 1000 Ω gives 0 to 1 V, well under the 10 V compliance.
            sweep.Mode = PhysicalUnit.Current;
            sweep.Stop = 1E-3;
            sweep.Compliance = 10;
            function.SelectData(function.CollectData());
            function.Invoke();
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1 }, Column(function, "V1"));
        }

        [Fact]
        public void PulsedSweepAndPulsedBiasSwitchTheModeAndTimeStampsRise()
        {
            IvSweepSetupFunction function = Sweep();
            // A pulsed primary, a delay and time stamps add @TIME after the four offered values
            // and choose the pulsed measurement mode, sent as MM 4 on channels 1 and 2, with no AV
            // command.
            function.Sweep.Primary.Sweep.PrimaryPulsed = true;
            function.Timing.Delay = 0.01;
            function.Monitor.TimeStamp = true;
            DatumDescriptorSet offered = function.CollectData();
            Assert.Equal("@TIME", offered[4].Name);
            function.SelectData(offered);

            function.Invoke();

            Assert.Equal(IvSweepMonitorSetup.Modes.PulsedMeasurement, function.Monitor.Mode);
            Assert.Contains("MM 4,1,2", bench.Analyzer.Received);
            Assert.DoesNotContain(bench.Analyzer.Received, c => c.StartsWith("AV"));
            double[] time = Column(function, "@TIME");
            Assert.True(time.Zip(time.Skip(1), (a, b) => b > a).All(rising => rising));

            function.Sweep.Primary.Sweep.PrimaryPulsed = false;
            // A pulsed bias on SMU2 instead switches the mode to burst measurement and sends the
            // PV command built from its 0.5 V bias.
            function.Bias.Sequence[0].Bias.Pulsed = true;
            function.Invoke();
            Assert.Equal(IvSweepMonitorSetup.Modes.BurstMeasurement, function.Monitor.Mode);
            Assert.Contains("PV 2,5,0,0.5,0.1", bench.Analyzer.Received);
        }

        [Fact]
        public void AbortFromTheSinkStopsTheSweep()
        {
            // Aborting at the sink's second call leaves three recorded sink calls, and the abort
            // reaches the analyzer as AB.
            IvSweepSetupFunction function = Sweep((sweep, count) => { if (count == 2) sweep.Abort(); return 0; });
            Assert.False(function.Invoke());
            Assert.Equal(3, rows.Count);
            Assert.Contains("AB", bench.Analyzer.Received);
        }

        [Fact]
        public void ErrorsOfSetupAndSelection()
        {
            IvSweepSetupFunction function = Sweep();
            // A virtual unit fails the consistency check before anything is sent.
            function.Sweep.Primary.Sweep.Unit = SmuDescriptor.CreateVirtual();
            Assert.Throws<SetupConsistencyException>(() => function.InspectSetups());
            // No channel 5 is installed, so the analyzer fails the command for it and queues error
            // 100, which Invoke raises as a SetupException.
            function.Sweep.Primary.Sweep.Unit = new SmuDescriptor("SMU5");
            Assert.Equal(100, Assert.Throws<SetupException>(() => function.Invoke()).Code);

            IvSweepSetupFunction clone = (IvSweepSetupFunction) function.Clone();
            clone.Sweep.Primary.Sweep.Unit = new SmuDescriptor("SMU1");
            // Sweep and bias both on SMU1 would name two data V1 and I1, so GetData refuses the
            // selection.
            clone.Bias.Sequence[0].Unit = new SmuDescriptor("SMU1");
            clone.SelectData(clone.CollectData());
            Assert.Throws<DuplicateDataNameException>(() => clone.GetData());

            rows.Clear();
            function.Sweep.Primary.Sweep.Unit = new SmuDescriptor("SMU1");
            DatumDescriptorSet selection = function.CollectData();
            // R1 is selected but never measured, so its column holds only NaN.
            selection.Add(new DatumDescriptor("R1", 1, PhysicalUnit.None, false));
            function.SelectData(selection);
            function.Invoke();
            Assert.All(Column(function, "R1"), r => Assert.True(double.IsNaN(r)));
        }
    }
}

/*
 * Tests run an IV-time sampling function against a simulated analyzer bench, with two SMU biases
 * and four points at 10 ms intervals. Sampling builds the function and hands it to Bench.Record
 * together with the shared rows list. Column later reads a named column back out of that same
 * list. The assertions cover the offered column names, the row count with its trailing null entry,
 * index and time-stamp columns, early stopping, and retentive bias that lasts until PortControl
 * idles the ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Tests
{
    public class IvtSamplingTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own bench and
        /// an empty rows list.
        /// </summary>
        private readonly Bench bench = new Bench();
        /// <summary>
        /// Filled by the recorder set up in Sampling. Tests that invoke more than once clear it
        /// first, so that Column sees only the latest run.
        /// </summary>
        private readonly List<IQualifiedDouble[]> rows = new List<IQualifiedDouble[]>();

        /// <summary>
        /// SMU1 biased at 1 V and SMU2 at 2 V, 4 points at 10 ms; the sink answers <paramref name="sink"/> of the row count.
        /// </summary>
        private IvtSamplingSetupFunction Sampling(Func<IvtSamplingSetupFunction, int, int> sink = null)
        {
            IvtSamplingSetupFunction function = new IvtSamplingSetupFunction(bench.Context);
            function.Sampling.Points = 4;
            function.Sampling.Interval = 0.01;
            // The channel number serves as both the SMU name suffix and the source value, so SMU1
            // sources 1 and SMU2 sources 2.
            for (int channel = 1; channel <= 2; channel++)
            {
                SmuIvBiasSetup bias = new SmuIvBiasSetup(new SmuDescriptor("SMU" + channel));
                bias.Bias.Source = channel;
                bias.Bias.Compliance = 0.01;
                function.Bias.Sequence.Add(bias);
            }
            // The rows list passed here must be the one Column reads, or the columns come back
            // from a different run.
            return Bench.Record(function, rows, sink);
        }

        private double[] Column(IvtSamplingSetupFunction function, string name)
        {
            // The columns are laid out by the function's current data descriptors, so the result
            // follows whichever selection is active, whether made by SelectData or left at the
            // default.
            return Bench.Column(function.GetData(), rows, name);
        }

        [Fact]
        public void SamplingGivesIndexesCurrentsAndTimeStamps()
        {
            IvtSamplingSetupFunction function = Sampling();
            DatumDescriptorSet offered = function.CollectData();
            // There is one index column, then a voltage and a current for each bias channel in
            // sequence order, then a time stamp.
            Assert.Equal(new[] { "@INDEX", "V1", "I1", "V2", "I2", "@TIME" }, Enumerable.Range(0, offered.Count).Select(i => offered[i].Name));
            function.SelectData(offered);

            Assert.True(function.Invoke());

            // Four points give four data rows plus a fifth, null entry.
            Assert.Equal(5, rows.Count);
            Assert.Null(rows[4]);
            Assert.Equal(new double[] { 0, 1, 2, 3 }, Column(function, "@INDEX"));
            Assert.All(Column(function, "I2"), i => Assert.Equal(2E-3, i));
            double[] time = Column(function, "@TIME");
            // Consecutive time stamps are differenced and rounded to 9 decimals to absorb
            // floating-point error. Four stamps give three gaps, each equal to the 0.01 s
            // interval.
            Assert.Equal(new[] { 0.01, 0.01, 0.01 }, time.Zip(time.Skip(1), (a, b) => Math.Round(b - a, 9)));
            // Without retention, SMU1 is back at 0 after the run.
            Assert.Equal(0, bench.Analyzer[1].Value);
        }

        [Fact]
        public void ASecondInvokeWithOtherPointsGivesEachOfItsRows()
        {
            IvtSamplingSetupFunction function = Sampling();
            function.SelectData(function.CollectData());
            // Points changes between invokes and shrinks on the last pass. Each run must restart
            // its index at 0 and record exactly Points current samples.
            foreach (int points in new[] { 4, 6, 2 })
            {
                rows.Clear();
                function.Sampling.Points = points;
                Assert.True(function.Invoke());
                Assert.Equal(Enumerable.Range(0, points).Select(i => (double) i), Column(function, "@INDEX"));
                Assert.Equal(points, Column(function, "I1").Count(i => i == 1E-3));
            }
        }

        [Fact]
        public void WithNoSelectionTheFirstBiasChannelIsMeasured()
        {
            IvtSamplingSetupFunction function = Sampling();
            // With nothing selected, only the first bias channel's voltage and current are offered
            // and measured.
            DatumDescriptorSet data = function.GetData();
            Assert.Equal(new[] { "V1", "I1" }, Enumerable.Range(0, data.Count).Select(i => data[i].Name));
            function.Invoke();
            Assert.Equal(new[] { 1E-3, 1E-3, 1E-3, 1E-3 }, Column(function, "I1"));
        }

        [Fact]
        public void ANegativeSinkStopsTheSamplingAndAbortFails()
        {
            // The sink returns -1 once the count reaches 2. Invoke still reports true, only three
            // entries are recorded, and an AB command is sent.
            Assert.True(Sampling((function, count) => count == 2 ? -1 : 0).Invoke());
            Assert.Equal(3, rows.Count);
            Assert.Contains("AB", bench.Analyzer.Received);

            rows.Clear();
            // Calling Abort from the sink instead makes Invoke return false, leaving two entries.
            Assert.False(Sampling((function, count) => { function.Abort(); return 0; }).Invoke());
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public void NoBiasCannotBeMonitoredAndRetentiveBiasStaysUntilIdled()
        {
            IvtSamplingSetupFunction function = Sampling();
            // The clone with its bias sequence cleared has nothing to monitor, so Invoke throws.
            IvtSamplingSetupFunction empty = (IvtSamplingSetupFunction) function.Clone();
            empty.Bias.Sequence.Clear();
            Assert.Throws<IvtSamplingMonitoringException>(() => empty.Invoke());

            // With BiasRetentive set, SMU2 still holds 2 after the run. Idle then returns it to 0
            // with its relay open.
            function.Sampling.BiasRetentive = true;
            function.Invoke();
            Assert.Equal(2, bench.Analyzer[2].Value);

            new PortControl(bench.Context).Idle();
            Assert.Equal((0.0, false), (bench.Analyzer[2].Value, bench.Analyzer[2].Relay));
        }
    }
}

/*
 * Tests Calibration and its RegularCalibration automation against a Bench whose analyzer has an
 * SMU in slot 1, an SMU in slot 2 and an SPGU in slot 3. The analyzer's CalibrationTime and
 * FailingSlots shape each run: a zero time lets CA finish at once, a long one keeps it busy so
 * that every write but AB times out, and a failing slot queues error 760 when its CA ends.
 * Calibrate starts a run that goes on after it returns, so tests poll with Bench.Until and read
 * results only once Calibrating is false.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Xunit;
using BusTimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// The cast is needed to reach Result, Notes, Enabled and Updated.
        /// </summary>
        private static CalibrationItem Item(Calibration calibration, int index)
        {
            return (CalibrationItem) calibration[index];
        }

        /// <summary>
        /// Calibrate is retried until it returns true. Each finished run is counted by one more
        /// *OPC? received on the bench, so run must be the 1-based number of this run on this
        /// bench.
        /// </summary>
        private static void RunToEnd(Calibration calibration, Bench bench, int run)
        {
            Bench.Until(() => calibration.Calibrate());
            Bench.Until(() => bench.Analyzer.Received.Count(c => c == "*OPC?") == run && !calibration.Calibrating);
        }

        [Fact]
        public void CalibratesEachModuleAndMasksTheFailingSlotUntilItPassesWithItsPortKept()
        {
            // The default modules give three calibration items, one per slot, and SMUs named SMU1
            // and SMU2.
            Bench bench = new Bench();
            SelectorSwitching switching = new SelectorSwitching(new SelectorController(bench.Context)) { Enabled = true };
            switching[0].Unit = new SmuDescriptor("SMU2");
            switching[0].SelectorSwitching = SelectorSwitchingItem.SwitchingOption.AuxBased;
            switching.SetUp();
            // The port object is kept so the second run can be shown to bring back this same
            // instance.
            ChannelUnitPort port = bench.Context.Configuration.Ports[2];
            // With a zero CalibrationTime, CA 2 finishes on the spot and queues error 760, which
            // the item shows as its note.
            bench.Analyzer.FailingSlots.Add(2);
            using (Calibration calibration = new Calibration(bench.Context))
            {
                int updates = 0;
                Item(calibration, 0).Updated += (s, e) => updates++;

                RunToEnd(calibration, bench, 1);

                Assert.Equal(3, calibration.Count);
                Assert.Equal(new[] { "Pass", "Fail", "Pass" }, Enumerable.Range(0, 3).Select(i => Item(calibration, i).Result.ToString()));
                Assert.Equal("(760) Self-calibration failed in slot 2.", Item(calibration, 1).Notes);
                Assert.True(updates >= 2);
                // The failing slot is masked: its port leaves the configuration and SMU2 drops out
                // of the map, leaving only SMU1, because slot 3 holds no SMU.
                Assert.Null(bench.Context.Configuration.Ports[2]);
                Assert.Equal(new[] { "SMU1" }, bench.Context.Configuration.Map.GetSmuDescriptors().ToArray().Select(d => d.Name));

                // Once slot 2 passes again, the same port returns, still with the aux-based
                // selector port that the switching setup gave it.
                bench.Analyzer.FailingSlots.Clear();
                RunToEnd(calibration, bench, 2);

                Assert.Equal("Pass", Item(calibration, 1).Result.ToString());
                Assert.Same(port, bench.Context.Configuration.Ports[2]);
                Assert.IsType<AuxBasedSelectorPort>(port.SelectorPort);
            }
        }

        [Fact]
        public void SkipsDisabledItems()
        {
            Bench bench = new Bench();
            using (Calibration calibration = new Calibration(bench.Context))
            {
                // A disabled item gets no CA at all and keeps its result at None, while the later
                // items still run.
                Item(calibration, 0).Enabled = false;

                RunToEnd(calibration, bench, 1);

                Assert.Equal(CalibrationStatus.None, Item(calibration, 0).Result);
                Assert.DoesNotContain("CA 1", bench.Analyzer.Received);
                Assert.Contains("CA 2", bench.Analyzer.Received);
            }
        }

        [Fact]
        public void AbortDuringALongCalibrationSendsAbAndLeavesTheItemNone()
        {
            Bench bench = new Bench();
            // Thirty seconds keeps CA 1 busy for the whole test, so only the AB from Abort can end
            // it.
            bench.Analyzer.CalibrationTime = TimeSpan.FromSeconds(30);
            using (Calibration calibration = new Calibration(bench.Context))
            {
                calibration.Calibrate();
                Bench.Until(() => bench.Analyzer.Received.Contains("CA 1"));

                calibration.Abort();
                Bench.Until(() => bench.Analyzer.Received.Contains("AB") && !calibration.Calibrating);

                // An aborted item stays None and the abort is not kept as a failure, so
                // ThrowRuntimeException does not throw.
                Assert.Equal(CalibrationStatus.None, Item(calibration, 0).Result);
                calibration.ThrowRuntimeException();
            }
        }

        [Fact]
        public void ThrowRuntimeExceptionRethrowsTheThreadsFailureOnce()
        {
            Bench bench = new Bench();
            bench.Analyzer.CalibrationTime = TimeSpan.FromSeconds(30);
            // CA 1 is written straight to the analyzer, so it is already busy before the run
            // starts and the run's first write times out.
            bench.Analyzer.Write("CA 1");
            using (Calibration calibration = new Calibration(bench.Context))
            {
                calibration.Calibrate();
                Bench.Until(() => calibration.StateChanged.WaitOne(0) && !calibration.Calibrating);

                // The timeout is rethrown once; after AB frees the analyzer, a second call finds
                // no failure left.
                Assert.Throws<BusTimeoutException>(() => calibration.ThrowRuntimeException());
                bench.Analyzer.Write("AB");
                calibration.ThrowRuntimeException();
            }
        }

        [Fact]
        public void ThrowRuntimeExceptionThrowsOfflineWithoutABus()
        {
            // A Cuio with no bus makes the context offline, which ThrowRuntimeException reports
            // rather than returning quietly.
            using (Calibration calibration = new Calibration(new SetupContext(new Cuio(null))))
                Assert.Throws<OfflineOperationException>(() => calibration.ThrowRuntimeException());
        }

        [Fact]
        public void AutomationCalibratesWhenThePeriodHasPassed()
        {
            Bench bench = new Bench();
            using (Calibration calibration = new Calibration(bench.Context))
            {
                // With a period of 200 ms the Alarmed handle is set well within the 10 s wait;
                // item 2, the last slot, passing shows a full run followed.
                calibration.Automation.Period = TimeSpan.FromMilliseconds(200);
                calibration.Automation.Enabled = true;

                Assert.True(calibration.Automation.Alarmed.WaitOne(10000));
                Bench.Until(() => Item(calibration, 2).Result.Equals(CalibrationStatus.Pass));
                calibration.Automation.Enabled = false;
                Bench.Until(() => !calibration.Calibrating);
                Assert.Contains("CA 1", bench.Analyzer.Received);
            }
        }

        [Fact]
        public void AutomationRefusesSuspendWhileCalibrating()
        {
            Bench bench = new Bench();
            // Automation's Calibrate blocks, so it runs on a thread of its own while the test
            // calls Suspend and Abort.
            bench.Analyzer.CalibrationTime = TimeSpan.FromSeconds(30);
            Calibration calibration = new Calibration(bench.Context);
            RegularCalibration automation = calibration.Automation;
            Thread run = new Thread(automation.Calibrate);
            run.Start();
            Bench.Until(() => bench.Analyzer.Received.Contains("CA 1"));

            // Suspend refuses while a CA is in progress; Abort sends AB, which ends the 30 s CA
            // early enough for the join.
            Assert.False(automation.Suspend());
            automation.Abort();
            Assert.True(run.Join(30000));

            // No CA 2 shows that the aborted run does not go on to the next slot.
            Assert.DoesNotContain("CA 2", bench.Analyzer.Received);
            calibration.Dispose();
        }
    }
}

/*
 * Tests cover standby channel control: a definition holding one assignment per SMU, its
 * verification, saving and loading, fix-up when modules change, and switching standby on and off
 * against the simulated analyzer. The assembly attribute turns off parallel test execution. As a
 * result, tests that set the static Setup.GlobalContext or reset static managers never run at the
 * same time. StandbyOfBoth is the shared helper. It marks both SMUs for standby: SMU1 with a 1.5 V
 * source, and SMU2 in current mode at 1 mA with a compliance of 5.
 */
using System;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.B1500.Tests
{
    public class StandbyTests : ModuleFolderTest
    {
        /// <summary>
        /// Assignment 0 keeps its default mode, which the save-and-load test shows as V.
        /// </summary>
        private static StandbyChannelControl StandbyOfBoth(Bench bench)
        {
            StandbyChannelControl control = new StandbyChannelControl(bench.Context);
            StandbyChannelAssignment v = control.Definition[0], i = control.Definition[1];
            v.Source = new QualifiedDouble(1.5);
            v.Standby = true;
            i.ModeIO = "I";
            i.Source = new QualifiedDouble(1E-3);
            i.Compliance = new QualifiedDouble(5);
            i.Standby = true;
            return control;
        }

        [Fact]
        public void DefinitionHasAnAssignmentPerSmuAndSavesAndLoadsBackEqual()
        {
            Bench bench = new Bench();
            StandbyChannelControl control = StandbyOfBoth(bench);
            StandbyChannelDefinition definition = control.Definition;
            StandbyChannelAssignment second = definition[1];

            Assert.Equal(new[] { "SMU1", "SMU2" }, definition.Assignments.Select(a => a.Unit.Name));
            definition.Verify();
            Assert.True(definition.IsStandby(second.GetSmu()));

            // Move(second, 1) returns 0. The saved order comes back as SMU2 then SMU1.
            Assert.Equal(0, definition.Move(second, 1));
            definition.Save();
            // A fresh default instance reads back what Save stored: order, modes, sources, SMU2's
            // compliance and every standby flag.
            StandbyChannelDefinition loaded = (StandbyChannelDefinition) FunctionModule.CreateDefaultModuleInstance(typeof(StandbyChannelDefinition));

            Assert.Equal(new[] { "SMU2", "SMU1" }, loaded.Assignments.Select(a => a.Unit.Name));
            Assert.Equal(new[] { "I", "V" }, loaded.Assignments.Select(a => a.ModeIO));
            Assert.Equal(new[] { 1E-3, 1.5 }, loaded.Assignments.Select(a => a.Source.Value));
            Assert.Equal(5, loaded[0].Compliance.Value);
            Assert.True(loaded.Assignments.All(a => a.Standby));
        }

        [Fact]
        public void VerifyThrowsForADuplicatedUnitAndABiasBeyondRange()
        {
            StandbyChannelControl control = new StandbyChannelControl(new Bench().Context);
            StandbyChannelDefinition definition = control.Definition;
            // A third assignment for SMU1 duplicates the first. Once it is removed at index 2, a
            // source of 150 on SMU1 fails the range check instead.
            definition.Add().Unit = new SmuDescriptor("SMU1");
            Assert.Throws<DuplicateStandbyChannelAssignmentException>(() => definition.Verify());

            definition.Remove(definition[2]);
            definition[0].Source = new QualifiedDouble(150);
            Assert.Throws<SetupConsistencyException>(() => definition.Verify());
        }

        [Fact]
        public void FixUpDropsUnitsNoLongerInstalledAndAddsNewOnes()
        {
            Bench bench = new Bench();
            StandbyChannelControl control = new StandbyChannelControl(bench.Context);
            // Masking slot 1 hides SMU1, so fix-up drops it. After unmasking, SMU1 is re-added
            // behind SMU2 rather than in its old place.
            bench.Context.Configuration.Mask(ModuleSlot.Of(1));
            control.FixUpDefinition();
            Assert.Equal(new[] { "SMU2" }, control.Definition.Assignments.Select(a => a.Unit.Name));

            bench.Context.Configuration.Unmask(ModuleSlot.Of(1));
            control.FixUpDefinition();
            Assert.Equal(new[] { "SMU2", "SMU1" }, control.Definition.Assignments.Select(a => a.Unit.Name));
        }

        [Fact]
        public void StandbyOnKeepsTheBiasThroughIdleAndStandbyOffZeroesIt()
        {
            // A three-module bench provides a third SMU outside the standby definition, which must
            // stay at 0.
            Bench bench = new Bench("B1511B,0;B1517A,0;B1511B,0");
            StandbyChannelControl control = StandbyOfBoth(bench);
            int issuing = 0, issued = 0, changed = 0;
            control.CommandIssuing += (s, e) => issuing++;
            control.CommandIssued += (s, e) => issued++;
            control.StandbyStateChanged += (s, e) => changed++;

            // StandbyOn raises each of the three events once. The Idle that follows leaves both
            // standby channels at their bias, with SMU1's relay still closed.
            control.StandbyOn();
            new PortControl(bench.Context).Idle();

            Assert.Equal((1, 1, 1, StandbyStates.On), (issuing, issued, changed, control.State));
            Assert.Equal(('V', 1.5, true), (bench.Analyzer[1].Mode, bench.Analyzer[1].Value, bench.Analyzer[1].Relay));
            Assert.Equal(('I', 1E-3), (bench.Analyzer[2].Mode, bench.Analyzer[2].Value));
            Assert.Equal(0, bench.Analyzer[3].Value);

            // StandbyOff returns SMU2 to V mode at 0 and opens its relay.
            control.StandbyOff();

            Assert.Equal(StandbyStates.Off, control.State);
            Assert.Equal(('V', 0.0, false), (bench.Analyzer[2].Mode, bench.Analyzer[2].Value, bench.Analyzer[2].Relay));
        }

        [Fact]
        public void StandbyOnIsRefusedWhileCalibratingAndSuspendsTheAutomationOtherwise()
        {
            Bench bench = new Bench();
            // While standby is on, calibration automation is suspended. Automation is then resumed
            // and a calibration started with a 30 s simulated duration; while it runs, StandbyOn
            // throws. The abort and the wait let the calibration finish before it is disposed.
            using (Calibration calibration = new Calibration(bench.Context))
            {
                StandbyChannelControl control = StandbyOfBoth(bench);
                control.SetCalibration(calibration);
                control.StandbyOn();
                Assert.True(calibration.Automation.Suspending);
                control.StandbyOff();

                bench.Analyzer.CalibrationTime = TimeSpan.FromSeconds(30);
                calibration.Automation.Resume();
                calibration.Calibrate();
                // The test waits for CA 1 to reach the analyzer, so calibration is known to be
                // running when StandbyOn is tried.
                Bench.Until(() => bench.Analyzer.Received.Contains("CA 1"));
                Assert.Throws<CalibratingException>(() => control.StandbyOn());
                calibration.Abort();
                Bench.Until(() => !calibration.Calibrating);
            }
        }

        [Fact]
        public void StandbyOnOfflineThrows()
        {
            // A context over a Cuio built from null is offline, so StandbyOn throws instead of
            // sending commands.
            StandbyChannelControl control = new StandbyChannelControl(new SetupContext(new Cuio(null)));
            Assert.Throws<OfflineOperationException>(() => control.StandbyOn());
        }

        [Fact]
        public void ManagerCreatesTheControlFromTheSavedDefinitionAndTurnsStandbyOffOnTerminate()
        {
            Bench bench = new Bench();
            Setup.GlobalContext = bench.Context;
            // Reset builds the control from the saved definition, with two assignments. The edits
            // made before Sync reappear in the new control that Control returns after Terminate.
            // Terminate also turns standby off and zeroes SMU2.
            StandbyChannelManager.Reset();
            StandbyChannelControl control = StandbyChannelManager.Control;
            Assert.Equal(2, control.Definition.Count);
            control.Definition[1].ModeIO = "I";
            control.Definition[1].Standby = true;
            StandbyChannelManager.Sync();
            control.StandbyOn();

            StandbyChannelManager.Terminate();

            Assert.Equal(StandbyStates.Off, control.State);
            Assert.Equal(0, bench.Analyzer[2].Value);
            StandbyChannelControl recalled = StandbyChannelManager.Control;
            Assert.NotSame(control, recalled);
            Assert.Equal("I", recalled.Definition[1].ModeIO);
            Assert.True(recalled.Definition[1].Standby);
        }
    }
}

/*
 * Tests save, restore and clear a selector switching preset through the static
 * SelectorPresetManager on one shared bench. Before each test, the constructor points
 * Setup.GlobalContext at that bench and runs Reset then Sync. SaveSmu1FixedSmu2AuxBased edits the
 * live switching, then calls Terminate, Reset and Sync, so the edit becomes the preset that
 * RestoreSelectorPreset applies. The tests check the analyzer's selector port array, the
 * SelectorPort objects in the port map, standby eligibility, an unparsable unit and offline
 * behaviour.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Tests
{
    public class SelectorPresetTests : ModuleFolderTest
    {
        // The manager keeps its switching on the context it first ran on, as the host keeps one.
        private static readonly Bench bench = new Bench();

        /// <summary>
        /// This runs before every test, so each one resyncs the static manager with the shared
        /// context instead of inheriting the previous test's state.
        /// </summary>
        public SelectorPresetTests()
        {
            Setup.GlobalContext = bench.Context;
            SelectorPresetManager.Reset();
            SelectorPresetManager.Sync();
        }

        private static void SaveSmu1FixedSmu2AuxBased()
        {
            SelectorSwitching switching = SelectorPresetManager.SelectorSwitching;
            switching.Enabled = true;
            switching[0].Unit = new SmuDescriptor("SMU1");
            switching[1].Unit = new SmuDescriptor("SMU2");
            switching[1].SelectorSwitching = SelectorSwitchingItem.SwitchingOption.AuxBased;
            SelectorPresetManager.Terminate();
            SelectorPresetManager.Reset();
            SelectorPresetManager.Sync();
        }

        [Fact]
        public void RestoresTheSavedPresetOnTheSelectorPorts()
        {
            SaveSmu1FixedSmu2AuxBased();

            SelectorPresetManager.RestoreSelectorPreset();

            // Only the entries at indexes 1 and 2 change, to 1 and 2. SMU1's port is linked to
            // selector channel 1, SMU2's port gets an aux-based selector port, and port 301 gets
            // none.
            Assert.Equal(new[] { 0, 1, 2, 0, 0 }, bench.Analyzer.SelectorPorts);
            ChannelUnitPortMap ports = bench.Context.Configuration.Ports;
            Assert.Equal(1, ports[1].SelectorPort.Channel);
            Assert.IsType<AuxBasedSelectorPort>(ports[2].SelectorPort);
            Assert.Null(ports[301].SelectorPort);
        }

        [Fact]
        public void AnAuxBasedSmuCannotStandBy()
        {
            SaveSmu1FixedSmu2AuxBased();
            SelectorPresetManager.RestoreSelectorPreset();

            StandbyChannelControl control = new StandbyChannelControl(bench.Context);
            control.Definition.Verify();

            // Once the preset is restored, fixed SMU1 may stand by but aux-based SMU2 may not.
            Assert.True(control.Definition[0].CanStandby);
            Assert.False(control.Definition[1].CanStandby);
        }

        [Fact]
        public void AnUnparsableUnitLeavesTheChannelVoidAndTerminateOpensAll()
        {
            // The preset is saved directly with PGU301 on channel 1. Restore leaves that channel's
            // unit void and switches only channel 2.
            new SelectorPreset
            {
                Enabled = true,
                ItemsIO = new[] { new SelectorPresetItem { Channel = 1, Unit = "PGU301" }, new SelectorPresetItem { Channel = 2, Unit = "SMU2" } },
            }.Save();
            SelectorPresetManager.Reset();
            SelectorPresetManager.Sync();

            SelectorPresetManager.RestoreSelectorPreset();

            Assert.IsType<VoidResourceDescriptor>(SelectorPresetManager.SelectorSwitching[0].Unit);
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, bench.Analyzer.SelectorPorts);
            // Terminating the switching opens every selector port and removes SMU2's SelectorPort.
            SelectorPresetManager.SelectorSwitching.Terminate();
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, bench.Analyzer.SelectorPorts);
            Assert.Null(bench.Context.Configuration.Ports[2].SelectorPort);
        }

        [Fact]
        public void RestoreOfflineDoesNothingAndResetForgetsThePreset()
        {
            SaveSmu1FixedSmu2AuxBased();
            // A context over a Cuio built from null is offline, so the restore attempted here has
            // nothing to act on. Reset afterwards returns the item to a void unit with the
            // SmuFixed option.
            Setup.GlobalContext = new SetupContext(new Cuio(null));
            SelectorPresetManager.RestoreSelectorPreset();

            SelectorPresetManager.Reset();

            Assert.IsType<VoidResourceDescriptor>(SelectorPresetManager.SelectorSwitching[1].Unit);
            Assert.Equal(SelectorSwitchingItem.SwitchingOption.SmuFixed, SelectorPresetManager.SelectorSwitching[1].SelectorSwitching);
        }
    }
}

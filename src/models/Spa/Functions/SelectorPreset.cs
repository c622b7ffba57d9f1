using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.Library;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The saved selector switching.
    /// </summary>
    [XmlRoot("SelectorPreset", Namespace = "Agilent.B1500.Instrumentation.Models.Spa.Functions")]
    public class SelectorPreset : FunctionModule
    {
        public SelectorPreset()
        {
            ItemsIO = new SelectorPresetItem[0];
        }

        public SelectorPreset(SelectorSwitching switching)
        {
            Enabled = switching.Enabled;
            ItemsIO = Enumerable.Range(0, switching.Count).Select(i => new SelectorPresetItem
            {
                Channel = switching[i].Channel,
                Unit = switching[i].Unit.ToString(),
                SwitchingMode = switching[i].SelectorSwitching == SelectorSwitchingItem.SwitchingOption.AuxBased
                    ? SelectorPresetItem.SwitchingModes.Aux : SelectorPresetItem.SwitchingModes.Smu,
            }).ToArray();
        }

        public bool Enabled { get; set; }

        public SelectorPresetItem[] ItemsIO { get; set; }

        /// <summary>
        /// The item of selector channel <paramref name="channel"/>; null when absent.
        /// </summary>
        public SelectorPresetItem this[int channel]
        {
            get { return ItemsIO.FirstOrDefault(item => item.Channel == channel); }
        }
    }

    /// <summary>
    /// The saved switching of one selector channel.
    /// </summary>
    public class SelectorPresetItem
    {
        public enum SwitchingModes
        {
            Smu,
            Aux,
        }

        public int Channel { get; set; }

        /// <summary>
        /// The SMU's name, as <c>SmuDescriptor.Parse</c> reads it.
        /// </summary>
        public string Unit { get; set; }

        public SwitchingModes SwitchingMode { get; set; }
    }
}

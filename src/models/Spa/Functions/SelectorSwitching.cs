using System.Linq;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The switching of selector channels 1 to 4: which SMU each connects, SMU fixed or aux based.
    /// </summary>
    public class SelectorSwitching
    {
        private readonly SelectorController controller;
        private SelectorSwitchingItem[] items;

        public SelectorSwitching(SelectorController controller)
        {
            this.controller = controller;
            Reset();
        }

        public bool Enabled { get; set; }

        public int Count
        {
            get { return items.Length; }
        }

        public SelectorSwitchingItem this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Switches every channel as its item says; a disabled switching opens them all.
        /// </summary>
        public void SetUp()
        {
            foreach (SelectorSwitchingItem item in items)
                controller.Switch(item.Channel, Enabled ? item.Unit : null, item.SelectorSwitching == SelectorSwitchingItem.SwitchingOption.AuxBased);
        }

        /// <summary>
        /// Sends the current switching again.
        /// </summary>
        public void Sync()
        {
            SetUp();
        }

        /// <summary>
        /// Opens every channel.
        /// </summary>
        public void Terminate()
        {
            foreach (SelectorSwitchingItem item in items)
                controller.Switch(item.Channel, null, false);
        }

        /// <summary>
        /// Returns the items to their defaults, without touching the analyzer.
        /// </summary>
        public void Reset()
        {
            Enabled = false;
            items = Enumerable.Range(1, 4).Select(n => new SelectorSwitchingItem(n)).ToArray();
        }
    }

    /// <summary>
    /// The switching of one selector channel.
    /// </summary>
    public class SelectorSwitchingItem
    {
        public SelectorSwitchingItem(int channel)
        {
            Channel = channel;
            Unit = new VoidResourceDescriptor();
        }

        public enum SwitchingOption
        {
            SmuFixed,
            AuxBased,
        }

        public int Channel { get; private set; }

        /// <summary>
        /// The SMU the channel connects, or a <see cref="VoidResourceDescriptor"/>.
        /// </summary>
        public IResourceDescriptor Unit { get; set; }

        public SwitchingOption SelectorSwitching { get; set; }
    }
}

using System.Linq;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Switches the selector channels of the analyzer (ERSSP) and gives each switched SMU's port its selector port.
    /// </summary>
    public class SelectorController
    {
        private readonly ISetupContext context;

        public SelectorController(ISetupContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Connects <paramref name="unit"/> to selector channel <paramref name="channel"/>, SMU fixed or aux based;
        /// opens the channel when <paramref name="unit"/> is no installed SMU.
        /// </summary>
        public void Switch(int channel, IResourceDescriptor unit, bool auxBased)
        {
            ChannelUnitPort[] ports = context.Configuration.Ports.ToArray();
            ChannelUnitPort port = ports.FirstOrDefault(p => p.Unit is Smu && p.Unit.Resource.Equals(unit));
            context.Cuio.Write(new Command("ERSSP", channel, port == null ? 0 : auxBased ? 2 : 1));
            foreach (ChannelUnitPort other in ports.Where(p => p.SelectorPort != null && p.SelectorPort.Channel == channel))
                other.SelectorPort = null;
            if (port != null)
                port.SelectorPort = auxBased ? new AuxBasedSelectorPort(channel) : new SelectorPort(channel);
        }
    }
}

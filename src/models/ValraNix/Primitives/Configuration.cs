using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The units installed in the analyzer, as UNT? lists them, the ports of those not masked,
    /// and the slots masked after a failed calibration.
    /// </summary>
    public class Configuration
    {
        private readonly ChannelUnit[] units;
        private readonly List<Slot> masked = new List<Slot>();
        private readonly Dictionary<int, ChannelUnitPort> maskedPorts = new Dictionary<int, ChannelUnitPort>();

        /// <param name="modules">The reply to UNT?: <c>model,revision</c> for slots 1 to 10, <c>0,0</c> for an empty slot.</param>
        public Configuration(string modules)
        {
            List<ChannelUnit> list = new List<ChannelUnit> { new GnduSmu() };
            string[] entries = modules.Split(';');
            for (int n = 1; n <= entries.Length && n <= 10; n++)
            {
                string[] pair = entries[n - 1].Split(',');
                string model = pair[0].Trim();
                string revision = pair.Length > 1 ? pair[1].Trim() : "0";
                ModuleSlot slot = ModuleSlot.Of(n);
                if (model == "0" || model.Length == 0)
                    continue;
                if (model.StartsWith("B151"))
                    list.Add(new Smu(slot, model, revision));
                else if (model == "B1525A")
                {
                    list.Add(new ChannelUnit(n * 100 + 1, slot, model, revision, new ResourceDescriptor("PGU" + (n * 100 + 1))));
                    list.Add(new ChannelUnit(n * 100 + 2, slot, model, revision, new ResourceDescriptor("PGU" + (n * 100 + 2))));
                }
                else
                    list.Add(new ChannelUnit(n, slot, model, revision, new ResourceDescriptor(model + ":" + n)));
            }
            units = list.ToArray();
            MasklessMap = new ResourceMap(units);
            Ports = new ChannelUnitPortMap();
            foreach (ChannelUnit unit in units.Skip(1))
                Ports[unit.Channel] = new ChannelUnitPort(unit);
        }

        /// <summary>
        /// Every installed unit.
        /// </summary>
        public ResourceMap MasklessMap { get; private set; }

        /// <summary>
        /// The units of the slots not masked.
        /// </summary>
        public ResourceMap Map
        {
            get { return new ResourceMap(GetChannelUnits()); }
        }

        /// <summary>
        /// The port of each unit of <see cref="Map"/> but the GNDU, by channel.
        /// </summary>
        public ChannelUnitPortMap Ports { get; private set; }

        public ChannelUnit[] GetChannelUnits()
        {
            lock (masked)
                return units.Where(u => !masked.Contains(u.Slot)).ToArray();
        }

        /// <summary>
        /// Leaves the units of <paramref name="slot"/> out of <see cref="Map"/> and <see cref="Ports"/>, keeping their ports.
        /// </summary>
        public void Mask(Slot slot)
        {
            lock (masked)
            {
                if (masked.Contains(slot))
                    return;
                masked.Add(slot);
                foreach (ChannelUnit unit in units.Skip(1).Where(u => u.Slot.Equals(slot)))
                {
                    maskedPorts[unit.Channel] = Ports[unit.Channel];
                    Ports[unit.Channel] = null;
                }
            }
        }

        /// <summary>
        /// Takes the units of <paramref name="slot"/> back into <see cref="Map"/> and <see cref="Ports"/>, with the ports they had.
        /// </summary>
        public void Unmask(Slot slot)
        {
            lock (masked)
            {
                if (!masked.Remove(slot))
                    return;
                foreach (ChannelUnit unit in units.Skip(1).Where(u => u.Slot.Equals(slot)))
                {
                    Ports[unit.Channel] = maskedPorts[unit.Channel];
                    maskedPorts.Remove(unit.Channel);
                }
            }
        }
    }
}

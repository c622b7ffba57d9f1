using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The output of a unit: Activate = CN, Idle = DZ, Damp = CL.
    /// </summary>
    public class ChannelUnitPort
    {
        public ChannelUnitPort(ChannelUnit unit)
        {
            Unit = unit;
        }

        public ChannelUnit Unit { get; private set; }

        /// <summary>
        /// The selector port the unit is switched through; null unless the selector switching set one.
        /// </summary>
        public SelectorPort SelectorPort { get; set; }

        public virtual void Activate(Cuio cuio)
        {
            cuio.Write(new Command("CN", Unit.Channel));
        }

        public virtual void Idle(Cuio cuio)
        {
            cuio.Write(new Command("DZ", Unit.Channel));
        }

        public virtual void Damp(Cuio cuio)
        {
            cuio.Write(new Command("CL", Unit.Channel));
        }
    }

    /// <summary>
    /// The port of a standby channel: it keeps its bias when idled, and is zeroed when damped.
    /// </summary>
    public class StandbyPort : ChannelUnitPort
    {
        private readonly ICommand bias;

        public StandbyPort(ChannelUnit unit, ICommand bias) : base(unit)
        {
            this.bias = bias;
        }

        public override void Activate(Cuio cuio)
        {
            base.Activate(cuio);
            cuio.Write(bias);
        }

        public override void Idle(Cuio cuio)
        {
            cuio.Write(bias);
        }

        public override void Damp(Cuio cuio)
        {
            base.Idle(cuio);
        }
    }

    /// <summary>
    /// Creates the ports of the units as standby turns on or off; each keeps the old port's selector port.
    /// </summary>
    public class ChannelUnitPortProviderSet
    {
        public ChannelUnitPort CreateStandbyOn(SmuVStepBiasIntrinsic bias, ChannelUnitPort port)
        {
            return Keep(new StandbyPort(bias.Smu, bias.Intrinsic), port);
        }

        public ChannelUnitPort CreateStandbyOn(SmuIStepBiasIntrinsic bias, ChannelUnitPort port)
        {
            return Keep(new StandbyPort(bias.Smu, bias.Intrinsic), port);
        }

        public ChannelUnitPort CreateNonStandbyOn(ChannelUnit unit, ChannelUnitPort port)
        {
            return Keep(new ChannelUnitPort(unit), port);
        }

        public ChannelUnitPort CreateStandbyOff(Smu unit, ChannelUnitPort port)
        {
            return Keep(new ChannelUnitPort(unit), port);
        }

        public ChannelUnitPort CreateNonStandbyOff(ChannelUnit unit, ChannelUnitPort port)
        {
            return Keep(new ChannelUnitPort(unit), port);
        }

        private static ChannelUnitPort Keep(ChannelUnitPort created, ChannelUnitPort port)
        {
            created.SelectorPort = port.SelectorPort;
            return created;
        }
    }

    /// <summary>
    /// The ports of the configuration by channel; a channel without a port gives null.
    /// </summary>
    public class ChannelUnitPortMap
    {
        private readonly SortedDictionary<int, ChannelUnitPort> ports = new SortedDictionary<int, ChannelUnitPort>();

        public ChannelUnitPort this[int channel]
        {
            get
            {
                lock (ports)
                    return ports.TryGetValue(channel, out ChannelUnitPort port) ? port : null;
            }
            set
            {
                lock (ports)
                {
                    if (value == null)
                        ports.Remove(channel);
                    else
                        ports[channel] = value;
                }
            }
        }

        public ChannelUnitPort[] ToArray()
        {
            lock (ports)
                return ports.Values.ToArray();
        }
    }

    /// <summary>
    /// An ordered collection of ports, such as those retained after a measurement.
    /// </summary>
    public class ChannelUnitPortCollection
    {
        private readonly List<ChannelUnitPort> ports = new List<ChannelUnitPort>();

        public int Count
        {
            get { return ports.Count; }
        }

        public ChannelUnitPort this[int index]
        {
            get { return ports[index]; }
        }

        public void Add(ChannelUnitPort port)
        {
            ports.Add(port);
        }

        public void Clear()
        {
            ports.Clear();
        }
    }
}

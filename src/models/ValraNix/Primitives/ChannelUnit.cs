using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// A channel of a module: its channel number, slot, model and revision, and the resource it is.
    /// </summary>
    public class ChannelUnit
    {
        public ChannelUnit(int channel, Slot slot, string model, string revision, IResourceDescriptor resource)
        {
            Channel = channel;
            Slot = slot;
            Model = model;
            Revision = revision;
            Resource = resource;
        }

        public int Channel { get; private set; }

        public Slot Slot { get; private set; }

        public string Model { get; private set; }

        public string Revision { get; private set; }

        public IResourceDescriptor Resource { get; private set; }

        public override string ToString()
        {
            return Resource.ToString();
        }
    }

    /// <summary>
    /// The ground unit in slot 0.
    /// </summary>
    public class GnduSmu : ChannelUnit
    {
        public GnduSmu() : base(0, ModuleSlot.Slot0, "GNDU", "0", new ResourceDescriptor("GNDU"))
        {
        }
    }
}

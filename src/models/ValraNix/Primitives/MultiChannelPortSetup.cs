using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The output ports of a measurement: activated before it, retained or idled after it.
    /// </summary>
    public class MultiChannelPortSetup : MeasurementSetup, IMultiChannelPortSetup
    {
        public MultiChannelPortSetup(ISetupContext context) : base(context)
        {
        }

        /// <summary>
        /// Activates every port of the configuration.
        /// </summary>
        public override void SetUp()
        {
            foreach (ChannelUnitPort port in Context.Configuration.Ports.ToArray())
                port.Activate(Context.Cuio);
        }

        /// <summary>
        /// Keeps the ports' outputs after the measurement, until the port control idles them.
        /// </summary>
        public void Retain()
        {
            foreach (ChannelUnitPort port in Context.Configuration.Ports.ToArray())
                Context.Retention.Add(port);
        }

        /// <summary>
        /// Idles every port of the configuration.
        /// </summary>
        public void Stabilize()
        {
            foreach (ChannelUnitPort port in Context.Configuration.Ports.ToArray())
                port.Idle(Context.Cuio);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The selector ports to set for a measurement (ERSSP port,status); none by default.
    /// </summary>
    public class SelectorSemiconductorRelaySetup : MeasurementSetup, ISelectorSemiconductorRelaySetup
    {
        public SelectorSemiconductorRelaySetup(ISetupContext context) : base(context)
        {
            Preset(context);
        }

        /// <summary>
        /// The status of each selector port to set, by port: 0 open, 1 SMU, 2 aux.
        /// </summary>
        public SortedDictionary<int, int> Ports { get; private set; }

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Ports = new SortedDictionary<int, int>();
        }

        public override object Clone()
        {
            SelectorSemiconductorRelaySetup clone = (SelectorSemiconductorRelaySetup) base.Clone();
            clone.Ports = new SortedDictionary<int, int>(Ports);
            return clone;
        }

        public override void SetUp()
        {
            foreach (KeyValuePair<int, int> port in Ports)
                Context.Cuio.Write(new Command("ERSSP", port.Key, port.Value));
        }
    }
}

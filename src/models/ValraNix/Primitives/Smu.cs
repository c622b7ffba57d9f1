using System;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// A source/monitor unit: channel = slot, resource SMU&lt;slot&gt;.
    /// </summary>
    public class Smu : ChannelUnit
    {
        public Smu(Slot slot, string model, string revision)
            : base(slot.Number, slot, model, revision, new SmuDescriptor("SMU" + slot.Number))
        {
            Traits = new SmuTraits(model);
        }

        /// <summary>
        /// The output ranges and typical values of the model.
        /// </summary>
        public SmuTraits Traits { get; private set; }
    }

    /// <summary>
    /// An SMU that stands for none, as an assignment without a unit holds.
    /// </summary>
    public class VirtualSmu : Smu
    {
        public VirtualSmu() : base(ModuleSlot.Slot0, "VSMU", "0")
        {
        }
    }

    /// <summary>
    /// The output ranges of an SMU model and short lists of typical values within them.
    /// </summary>
    public class SmuTraits
    {
        public SmuTraits(string model)
        {
            MaxVoltage = model.StartsWith("B1510") ? 200 : model.StartsWith("B1514") ? 30 : 100;
            MaxCurrent = model.StartsWith("B1510") ? 1 : 0.1;
        }

        public double MaxVoltage { get; private set; }

        public double MaxCurrent { get; private set; }

        public IQualifiedDouble[] GetTypicalVSources()
        {
            return Within(MaxVoltage, 0, 0.1, 1, 5, 10, 20, 40, 100, 200);
        }

        public IQualifiedDouble[] GetTypicalISources()
        {
            return Within(MaxCurrent, 0, 1E-9, 1E-6, 1E-3, 10E-3, 0.1, 1);
        }

        public IQualifiedDouble[] GetTypicalVCompliances()
        {
            return Within(MaxVoltage, 1, 2, 5, 10, 20, 40, 100, 200);
        }

        public IQualifiedDouble[] GetTypicalICompliances()
        {
            return Within(MaxCurrent, 1E-9, 1E-6, 100E-6, 1E-3, 10E-3, 0.1, 1);
        }

        private static IQualifiedDouble[] Within(double max, params double[] values)
        {
            return values.Where(v => v <= max).Select(v => (IQualifiedDouble) new QualifiedDouble(v)).ToArray();
        }
    }
}

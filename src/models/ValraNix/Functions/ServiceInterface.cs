using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions.ServiceInterface
{
    /// <summary>
    /// The diagnosis of the installed units.
    /// </summary>
    public interface IUnitDiagnosis
    {
    }

    /// <summary>
    /// The diagnosis of one module slot.
    /// </summary>
    public interface IUnitDiagnosisItem
    {
        ISlot Slot { get; }
    }
}

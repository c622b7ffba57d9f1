namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface
{
    /// <summary>
    /// A slot of the analyzer's mainframe.
    /// </summary>
    public interface ISlot
    {
    }
}

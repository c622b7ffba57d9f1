namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  using System = global::System;

  /// <summary>
  /// Represents context of managing customized code on executing a <see cref="Instrumentation.Models.Spa.Functions.ServiceInterface.DataCollector"/>.
  /// </summary>
  public class CodeModule : Library.ServiceInterface.CodeModule
  {
  }
}

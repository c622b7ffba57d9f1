namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  using System = global::System;

  /// <summary>
  /// Represents context of executing a customized code on data collection.
  /// </summary>
  public class DataModule : Library.ServiceInterface.DataModule
  {
  }
}

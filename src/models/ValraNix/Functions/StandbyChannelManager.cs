namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  //using directives
  using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
  using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
  using Agilent.B1500.Instrumentation.Models.Spa.Functions;
  using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
  using Agilent.B1500.Library;
  using Agilent.B1500.Library.ServiceInterface;

  /// <summary>
  /// Provides instance of the <see cref="StandbyChannelControl"/> class to be shared.
  /// </summary>
  public class StandbyChannelManager
  {
    //private fields
    private static StandbyChannelControl control;


    //static constructors
    static StandbyChannelManager()
    {
      control = null;
    }


    //public properties
    /// <summary>
    /// Returns an instance of the <see cref="StandbyChannelControl"/> class.
    /// </summary>
    public static StandbyChannelControl Control
    {
      get
      {
        // Created on first access and shared until Reset or Terminate clears it.
        if (control != null) //singleton
          return control;

        return control = CreateControl();
      }
    }


    //public methods
    public static void Terminate()
    {
      if (control != null)
      {
        // The finally block turns standby off and drops the control even when Save throws. The
        // Save exception still propagates.
        try { control.Definition.Save(); }
        finally
        { 
          StandbyOffAndReset();
        }
      }
    }

    public static void Sync()
    {
      if (control == null)
      {
        // Sync only creates the control when none exists. Otherwise it saves the current
        // definition and reloads nothing.
        control = CreateControl();
      }
      else
      {
        control.Definition.Save();
      }
    }

    /// <summary>
    /// Turns off the standby channel control and deletes the <see cref="StandbyChannelControl"/> object retained.
    /// </summary>
    public static void Reset()
    {
      StandbyOffAndReset();
    }


    //private static methods
    private static StandbyChannelControl CreateControl()
    {
      try
      {
        StandbyChannelDefinition definition =
          (StandbyChannelDefinition) FunctionModule.CreateDefaultModuleInstance(typeof(StandbyChannelDefinition)); 

        return new StandbyChannelControl(Setup.GlobalContext, definition);
      }
      catch (ModuleNotFoundException)
      {
        // With no default definition module, the control is built without a definition.
        return new StandbyChannelControl(Setup.GlobalContext);
      }      
    }

    private static void StandbyOffAndReset()
    {
      if (control != null)
      {
        // StandbyOff is sent only in the On state. The control is cleared in every state.
        if (control.State == StandbyStates.On)
        {
          control.StandbyOff();
        }
        control = null;
      }
    }
  }
}

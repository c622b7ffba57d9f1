namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  //using directives
  using System;
  using System.Collections;
  using System.Threading;

  using Agilent.B1500.DataModels;
  using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
  using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
  using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Spa.Functions;
  using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
  using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

  /// <summary>
  /// Provides an operational control of the standby channel feature.
  /// </summary>
  public class StandbyChannelControl : Setup,
    Agilent.B1500.Instrumentation.Models.Spa.Functions.IStandbyChannelControl,
    Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelControl
  {
    //private fields
    private EventHandler standbyStateChangedHandler;
    private EventHandler commandIssuingHandler;
    private EventHandler commandIssuedHandler;
    private AutoResetEvent stateChanged;
    private StandbyStates state;
    private StandbyChannelDefinition definition;
    private Calibration calibration;


    //public events
    /// <summary>
    /// Occures when the standby state changed.
    /// </summary>
    public event EventHandler StandbyStateChanged
    {
      // Lock-free subscription: the combined delegate is stored only if the field still holds the
      // value it was built from; otherwise the loop retries with the value another thread stored.
      add
      {
        EventHandler invocationList = this.standbyStateChangedHandler;
        EventHandler previous;

        do
        {
          previous = invocationList;
          EventHandler handler = (EventHandler)
            Delegate.Combine(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref standbyStateChangedHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
      // Same compare-and-swap retry as add, with the delegate removed.
      remove
      {
        EventHandler invocationList = this.standbyStateChangedHandler;
        EventHandler previous;

        do 
        {
          previous = invocationList;
          EventHandler handler = (EventHandler) Delegate.Remove(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref standbyStateChangedHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
    }

    public event EventHandler CommandIssuing
    {
      add
      {
        EventHandler invocationList = this.commandIssuingHandler;
        EventHandler previous;

        do
        {
          previous = invocationList;
          EventHandler handler = (EventHandler)
            Delegate.Combine(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref commandIssuingHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
      remove
      {
        EventHandler invocationList = this.commandIssuingHandler;
        EventHandler previous;

        do 
        {
          previous = invocationList;
          EventHandler handler = (EventHandler) Delegate.Remove(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref commandIssuingHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
    }

    public event EventHandler CommandIssued
    {
      add
      {
        EventHandler invocationList = this.commandIssuedHandler;
        EventHandler previous;

        do
        {
          previous = invocationList;
          EventHandler handler = (EventHandler)
            Delegate.Combine(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref commandIssuedHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
      remove
      {
        EventHandler invocationList = this.commandIssuedHandler;
        EventHandler previous;

        do 
        {
          previous = invocationList;
          EventHandler handler = (EventHandler) Delegate.Remove(previous, value);
          invocationList = System.Threading.Interlocked.CompareExchange(ref commandIssuedHandler, handler, previous);
        } while (!object.ReferenceEquals(invocationList, previous));
      }
    }

    //constructors
    /// <summary>
    /// Initializes a new instance of the <see
    /// cref="StandbyChannelControl"/> class
    /// with a <see cref="ISetupContext"/> object that procures environmental
    /// information independent from the standby channel feature.
    /// </summary>
    /// <param name="context">A <see cref="ISetupContext"/> object that
    /// procures environmental information independent from the standby channel
    /// feature.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> is
    /// null.</exception>
    /// <remarks>
    /// This constructor forces to define a new <see cref="StandbyChannelDefinition"/> object.
    /// </remarks>
    public StandbyChannelControl(ISetupContext context) :
      base(context)
    {
      // A new instance always starts Off.
      this.stateChanged = new AutoResetEvent(false);
      this.state = StandbyStates.Off;
      // One assignment per SMU descriptor in the configuration map.
      this.definition = CreateDefinition(context);
      this.calibration = null;

      // Subscribing a private no-op handler keeps each handler field non-null, so they are invoked
      // below without a null check.
      this.StandbyStateChanged += Fallback;
      this.CommandIssuing += Fallback;
      this.CommandIssued += Fallback;

      // Replaces each assignment's offline fallback queries with queries backed by this control's
      // configuration.
      this.SetQuery(this.definition);
    }

    /// <summary>
    /// Initializes a new instance of the <see
    /// cref="StandbyChannelControl"/> class
    /// with a <see cref="ISetupContext"/> object that procures environmental
    /// information independent from the standby channel feature and
    /// a <see cref="StandbyChannelDefinition"/> object that maintains list of <see cref="StandbyChannelAssignment"/>.
    /// </summary>
    /// <param name="context">A <see cref="ISetupContext"/> object that
    /// procures environmental information independent from the standby channel
    /// feature.</param>
    /// <param name="definition">A <see
    /// cref="StandbyChannelDefinition"/> object to define list of <see
    /// cref="StandbyChannelAssignment"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="definition"/> is null.</exception>
    public StandbyChannelControl(ISetupContext context, StandbyChannelDefinition definition) :
      base(context)
    {
      Throw.ForNull(definition);

      this.stateChanged = new AutoResetEvent(false);
      this.state = StandbyStates.Off;
      // FixUp edits the given definition in place and returns that same object.
      this.definition = FixUp(definition);
      this.calibration = null;

      this.StandbyStateChanged += Fallback;
      this.CommandIssuing += Fallback;
      this.CommandIssued += Fallback;

      this.SetQuery(this.definition);
    }


    //public methods
    /// <summary>
    /// Sets the <see cref="Calibration"/> object that performs calibration of the standby
    /// channel feature.
    /// </summary>
    /// <param name="calibration">The Calibration object that performs
    /// calibration of the standby channel feature.</param>
    public void SetCalibration(Calibration calibration)
    {
      // Null turns off the calibration check in StandbyOn.
      this.calibration = calibration;
    }

    //public properties
    /// <summary>
    /// Rteurns an <see cref="AutoResetEvent"/> object that performs
    /// synchronization of the modifications of the <see cref="State"/> property.
    /// </summary>
    public AutoResetEvent StateChanged
    {
      // Set after every state notification; an AutoResetEvent releases one waiter and then resets.
      get { return this.stateChanged; }
    }

    /// <summary>
    /// Gets the standby state that the standby channel feature is in.
    /// </summary>
    public StandbyStates State
    {
      get { return this.state; }
    }


    /// <summary>
    /// Returns <c>true</c> if the <see cref="State"/> property is <c>On</c>; otherwise returns <c>false</c>.
    /// </summary>
    public bool InOperation
    {
      get
      {
        if (state != StandbyStates.On)
          return false;
        return true;
      }
    }


    /// <summary>
    /// Returns the <see cref="StandbyChannelDefinition"/> object of which the standby
    /// channel feature operates.
    /// </summary>
    Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelDefinition Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelControl.Definition
    {
      get { return this.definition; }
    }

    /// <summary>
    /// Returns the <see cref="StandbyChannelDefinition"/> object of which the standby
    /// channel feature operates.
    /// </summary>
    public StandbyChannelDefinition Definition
    {
      get { return this.definition; }
    }

    /// <summary>
    /// Rearranges list of <see cref="StandbyChannelAssignment"/> object.
    /// </summary>
    public void FixUpDefinition()
    {
      // FixUp may add assignments that still carry the offline queries, so all queries are wired
      // again.
      FixUp(this.definition);
      this.SetQuery(this.definition);
    }


    //inherited methods
    public override void SetUp()
    {
      // no operation
    }


    //public methods
    /// <summary>
    /// Performs turning on of the standby channel feature.
    /// </summary>
    /// <exception cref="CalibratingException">B1500 is in calibration mode.</exception>
    /// <exception cref="SetupException"><see cref="SetupException"/> exception.</exception>
    public void StandbyOn()
    {
      // Only On returns early; when Off the full sequence runs.
      if (this.state == StandbyStates.On) //already operational
        return; 

      // These checks run before any port is changed, so a failure here leaves ports and state
      // untouched.
      Context.Cuio.AssertOnline();
      this.definition.Verify();
      this.AssertNotCalibrating();

      try
      {
        MakePortsStandbyOn();
      }
      catch (SetupException)
      {
        // On a SetupException the ports are switched back off, which also sets state Off, before
        // rethrowing; other exception types are not rolled back.
        MakePortsStandbyOff();
        throw;
      }
    }

    /// <summary>
    /// Performs turning off of the standby channel feature.
    /// </summary>
    public void StandbyOff()
    {
      // Runs the full off sequence even when the state is already Off.
      MakePortsStandbyOff();
    }

    /// <summary>
    /// Always false in this class.
    /// </summary>
    public bool MandatoryStandbyOffRequired(GenericSetupException e)
    {
      return false;
    }



    //private methods
    private void MakePortsStandbyOn()
    {
      // temporarily remember selector ports assignment in order to deal with them at the end of the operation
      ChannelUnitPortCollection standbySelectorPorts = this.SwitchToStandbyOnPorts();

      // cancel the standby operation in case of there is no standby channel in the definition
      if (standbySelectorPorts.Count <= 0) 
        return;

      // When no port qualified the method has already returned with state and events untouched,
      // though SwitchToStandbyOnPorts has rewritten the port map. CommandIssued is raised in the
      // finally below, so this pair always matches even when a phase fails.
      this.commandIssuingHandler(this, EventArgs.Empty);

      try
      {
        Context.Cuio.OpenQueue();

        try
        {
          int index;

          // make SMU into standby on
          // make selector port into on with the selector port arranged for standby purpose
          for (index = 0; index < standbySelectorPorts.Count; index++)
          {
            // Phase one activates every port and flushes before any port is idled; errors are
            // checked before phase two starts.
            standbySelectorPorts[index].Activate(Context.Cuio);
          }

          Context.Cuio.FlushQueue();
          this.ThrowOnError();
        }
        finally
        {
          Context.Cuio.CloseQueue();
        }

        // wait until the ports to be set
        Context.Cuio.OpenQueue();

        try
        {
          int index;
          for (index = 0; index < standbySelectorPorts.Count; index++)
          {
            standbySelectorPorts[index].Idle(Context.Cuio);
          }

          Context.Cuio.FlushQueue();
          this.ThrowOnError();

          this.WaitForCompletion();
        }
        finally
        {
          Context.Cuio.CloseQueue();
        }
      }
      finally
      {
        this.commandIssuedHandler(this, EventArgs.Empty);
      }

      // Reached only when both phases succeed; an exception leaves state as it was.
      this.state = StandbyStates.On;
      this.NotifyStateChanged();
    }

    private void MakePortsStandbyOff()
    {
      // always assign selector ports currently assigned for standby operation
      ChannelUnitPortCollection selectorPorts = this.SwitchToStandbyOffPorts();

      Context.Cuio.OpenQueue();

      try
      {
        int index;

        // Ports are damped in reverse of the order they were collected.
        for (index = selectorPorts.Count; index > 0; )
        {
          selectorPorts[--index].Damp(Context.Cuio);
        }

        Context.Cuio.FlushQueue();
      }
      finally
      {
        // Everything below runs even when damping or flushing throws, so the ports are idled,
        // errors cleared and the state forced to Off in every case.
        Context.Cuio.CloseQueue();

        for (int i = selectorPorts.Count; 0 < i; )
        {
          selectorPorts[--i].Idle(Context.Cuio);
        }

        this.WaitForCompletion();

        // Errors raised during the off sequence are cleared, not reported.
        Context.Cuio.ClearError();

        this.state = StandbyStates.Off;
        this.NotifyStateChanged();
      }
    }

    private ChannelUnitPortCollection SwitchToStandbyOnPorts()
    {
      ArrayList standby = new ArrayList();
      ChannelUnitPortCollection standbySelectorPorts = new ChannelUnitPortCollection();
      ChannelUnitPortMap ports = Context.Configuration.Ports;
      ChannelUnitPortProviderSet sps = new ChannelUnitPortProviderSet();

      // An assignment qualifies only when its channel has a port, its SMU can standby and it asks
      // for standby.
      for (int i = 0; i < this.definition.Count; i++)
      {
        StandbyChannelAssignment assignment = this.definition[i];
        Smu unit = assignment.GetSmu();

        if (ports[unit.Channel] == null || 
          !assignment.CanStandby || !assignment.Standby)
        {
          continue;
        }

        if (assignment.Mode.Equals(StandbyChannelAssignment.OpMode.V))
        {
          // The port map entry is replaced by a standby-on port built around the existing one, so
          // later lookups of that channel see the new port.
          ports[unit.Channel] = sps.CreateStandbyOn(assignment.GetVBiasIntrinsic(), ports[unit.Channel]);
        }
        else if (assignment.Mode.Equals(StandbyChannelAssignment.OpMode.I))
        {
          ports[unit.Channel] = sps.CreateStandbyOn(assignment.GetIBiasIntrinsic(), ports[unit.Channel]);
        }
        else
        {
          throw new InvalidOperationException();
        }

        standby.Add(unit);
        standbySelectorPorts.Add(ports[unit.Channel]);
      }

      // Every other configured unit with a port is also replaced, so the whole port map is
      // switched, not only the standby channels.
      ChannelUnit[] others = this.GetNonStandbyUnits((ChannelUnit[]) standby.ToArray(typeof(ChannelUnit)));
      for (int i = 0; i < others.Length; i++)
      {
        if (ports[others[i].Channel] != null)
        {
          ports[others[i].Channel] = sps.CreateNonStandbyOn(others[i], ports[others[i].Channel]);
        }
      }

      return standbySelectorPorts;
    }

    private ChannelUnitPortCollection SwitchToStandbyOffPorts()
    {
      ArrayList standby = new ArrayList();
      ChannelUnitPortCollection standbySelectorPorts = new ChannelUnitPortCollection();
      ChannelUnitPortMap ports = Context.Configuration.Ports;
      ChannelUnitPortProviderSet sps = new ChannelUnitPortProviderSet();

      // Selection is recomputed from the current assignments rather than remembered from
      // StandbyOn, so changing Standby while On changes which ports are switched off.
      for (int i = 0; i < this.definition.Count; i++)
      {
        StandbyChannelAssignment assignment = this.definition[i];
        Smu unit = assignment.GetSmu();

        if (ports[unit.Channel] == null || 
          !assignment.CanStandby || !assignment.Standby)
        {
          continue;
        }

        ports[unit.Channel] = sps.CreateStandbyOff(unit, ports[unit.Channel]);

        standby.Add(unit);
        standbySelectorPorts.Add(ports[unit.Channel]);
      }

      ChannelUnit[] others = this.GetNonStandbyUnits((ChannelUnit[]) standby.ToArray(typeof(ChannelUnit)));
      for (int i = 0; i < others.Length; i++)
      {
        if (ports[others[i].Channel] != null)
        {
          ports[others[i].Channel] = sps.CreateNonStandbyOff(others[i], ports[others[i].Channel]);
        }
      }

      return standbySelectorPorts;
    }

    //private methods
    private ChannelUnit[] GetNonStandbyUnits(ChannelUnit[] standbys)
    {
      ChannelUnit[] np = Context.Configuration.GetChannelUnits();
      ArrayList al = new ArrayList();

      for (int i = 0; i < np.Length; i++)
      {
        // Array.IndexOf compares with Equals; units found in standbys are excluded.
        if (Array.IndexOf(standbys, np[i]) == -1) 
        {
          al.Add(np[i]);
        }
      }

      return (ChannelUnit[]) al.ToArray(typeof(ChannelUnit));      
    }

    private void AssertNotCalibrating()
    {
      if (this.calibration == null) 
        return;

      // Suspend is called first and must succeed; a refused suspension or an ongoing calibration
      // both raise CalibratingException.
      if (!this.calibration.Automation.Suspend() || 
        this.calibration.Calibrating)
      {
        throw new CalibratingException();
      }
    }

    private void NotifyStateChanged() 
    {
      // Each subscriber is called separately and its exceptions are swallowed, so one failing
      // handler does not stop the others or the pulse below.
      Delegate[] invocation_list = this.standbyStateChangedHandler.GetInvocationList();
      foreach (Delegate d in invocation_list) 
      {
        EventHandler method = (EventHandler) d;
        try 
        {
          // Invoke each handler. All exceptions are suppressed.
          method(this, EventArgs.Empty);
        } 
        catch
        {
        }
      }

      // pulse
      this.stateChanged.Set();
    }


    private void SetQuery(StandbyChannelDefinition definition)
    {
      for (int i = 0; i < definition.Count; i++)
      {
        StandbyChannelAssignment assignment = definition[i];
        // Bound to this instance, so the assignments query the configuration through this
        // control's context.
        assignment.SetUnitCandidatesQuery(
          new StandbyChannelAssignment.UnitCandidatesQuery(GetConcreteSmuDescriptors));
        assignment.SetChannelUnitQuery(
          new StandbyChannelAssignment.ChannelUnitQuery(GetSmu));
        assignment.SetStandbyAvailabilityQuery(
          new StandbyChannelAssignment.StandbyAvailabilityQuery(this.TestSmuCanStandby));
      }
    }

    private StandbyChannelDefinition FixUp(StandbyChannelDefinition definition)
    {
      // 1. check non-installed assignments
      SmuDescriptor[] ds = Context.Configuration.Map.GetSmuDescriptors().ToArray();
      ArrayList al = new ArrayList();
      // Removals are collected first and applied afterwards, so removing does not shift the
      // indexes being iterated.
      for (int i = 0; i < definition.Count; i++)
      {
        StandbyChannelAssignment assignment = definition[i];
        if (Array.IndexOf(ds, assignment.Unit) == -1)
        {
          al.Add(assignment);
        }
      }
      for (int i = 0; i < al.Count; i++)
      {
        definition.Remove((StandbyChannelAssignment) al[i]);
      }

      // 2. check non-assigned units
      for (int i = 0; i < ds.Length; i++)
      {
        // Example: installed {A, B} and definition {B, C}: step 1 drops C, step 2 adds an
        // assignment for A, leaving one assignment each for A and B.
        if (definition.FindAssignmentFor(ds[i]) == null)
        {
          StandbyChannelAssignment assignment = definition.Add();
          assignment.Unit = ds[i];
        }
      }

      return definition;
    }

    private SmuDescriptorSet GetConcreteSmuDescriptors(SmuDescriptor unit)
    {
      SmuDescriptorSet s = Context.Configuration.Map.GetSmuDescriptors();
      
      // Keeps a concrete but uninstalled current unit among the candidates; a virtual unit is
      // never added.
      if (unit != null && s.IndexOf(unit) < 0 && !(unit.Qualifier is IVirtualSmuQualifier))
      {
        s.Add(unit);
      }

      return s;
    }

    private Smu GetSmu(SmuDescriptor unit)
    {
      return base.MapInCtxt(unit);
    }

    private bool TestSmuCanStandby(Smu smu)
    {
      if (smu == null) 
        return false;

      ChannelUnitPort selector = 
        Context.Configuration.Ports[smu.Channel];

      if (selector == null)
        return false;

      // Channels behind an AuxBasedSelectorPort cannot standby.
      if (selector.SelectorPort is AuxBasedSelectorPort)
        return false;

      return true;
    }


    //private static methods
    private static StandbyChannelDefinition CreateDefinition(ISetupContext context)
    {
      // Static and called before SetQuery, so these assignments carry the offline queries until
      // the constructor wires them.
      StandbyChannelDefinition definition = new StandbyChannelDefinition();

      SmuDescriptorSet sds = context.Configuration.Map.GetSmuDescriptors();
      for (int i = 0; i < sds.Count; i++)
      {
        StandbyChannelAssignment assignment = definition.Add();
        assignment.Unit = sds[i];
      }

      return definition;
    }

    private static void Fallback(object sender, EventArgs e)
    {
      // do nothing
    }
  }
}

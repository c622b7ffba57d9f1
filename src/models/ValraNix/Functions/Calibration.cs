/*
 * Runs instrument calibration on a single background thread in one of two modes. In itemized mode
 * each enabled CalibrationItem calibrates in turn; in regular mode the RegularCalibration
 * automation drives the run and calls back into the private Calibrate overload. Both start paths
 * refuse to start while an earlier worker thread is alive, and each installs the abort delegate
 * for its own mode so that Abort reaches the right code. Workers signal stateChanged at start and
 * end, and item updates signal resultUpdated. A worker's exception is held until
 * ThrowRuntimeException rethrows and clears it.
 */
namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
using Bus  = Instrumentation.Bus.ServiceInterface;
using System = global::System;
using Threading = global::System.Threading;

/// <summary>
/// Represents the service of the instrument's calibration.
/// </summary>
public class Calibration : Primitives.Setup, Spa.Functions.ServiceInterface.ICalibration, Spa.Functions.ICalibration, System.IDisposable
{
  private CalibrationItem[] items;
  private Threading.AutoResetEvent stateChanged;
  private Threading.AutoResetEvent resultUpdated;
  private Threading.Mutex calibrationMutex;
  private Threading.Thread calibration;
  private volatile bool calibrating;
  private Threading.Mutex abortionMutex;
  private AbortionMethod abortionMethod;
  private volatile bool aborting;
  private RegularCalibration automation;
  private PortControl portControl;
  private System.Exception exception;
  private object syncSmuZeroCancel;
  private SmuZeroCancel smuZeroCancel;
  static private void Fallback() {}
  /// <summary>
  /// Initializes a new instance of the <see cref="Calibration"/> class.
  /// </summary>
  /// <param name="context">The context of setup management system.</param>
  /// <exception cref="ArgumentNullException"><paramref name= "context"/> is a <see langword="null"/> reference.</exception>
  public Calibration( Primitives.ISetupContext context) : base( context)
  {
    items = CalibrationItem.CreateFullSet( context);
    // Any item's Updated event pulses resultUpdated, so one waiter can follow every item.
    foreach( CalibrationItem item in items) item.Updated += new System.EventHandler( AssertResultUpdate);
    stateChanged = new System.Threading.AutoResetEvent( false);
    resultUpdated = new System.Threading.AutoResetEvent( false);
    calibrationMutex = new System.Threading.Mutex();
    // This thread is never started, so IsAlive is false and the first start request proceeds
    // without a null check.
    calibration = new System.Threading.Thread( new System.Threading.ThreadStart( Fallback));
    calibrating = false;
    abortionMutex = new System.Threading.Mutex();
    abortionMethod = new AbortionMethod( AbortItemizedCalibration);
    aborting = false;
    // The automation starts a run through the private Calibrate overload, so it passes the same
    // mutex and running-thread checks as the itemized start.
    automation = new RegularCalibration( context, new RegularCalibration.Callback( Calibrate), items);
    portControl = new PortControl( context);
    exception = null;
    syncSmuZeroCancel = new object();
    smuZeroCancel = null;
  }
  /// <summary>
  /// The destructor.
  /// </summary>
  ~Calibration() { Dispose( false);}
  /// <summary>
  /// Gets the number of calibration items.
  /// </summary>
  public int Count { get { return items.Length;}}
  /// <summary>
  /// Gets the <see cref="CalibrationItem"/> at <paramref name="index"/>.
  /// </summary>
  public Spa.Functions.ServiceInterface.ICalibrationItem this[ int index]
  { get { return items[ index];}}
  /// <summary>
  /// Determines whether the instrument is carrying out calibration.
  /// </summary>
  public bool Calibrating { get { return calibrating;}}
  /// <summary>
  /// Gets an <see cref="AutoResetEvent"/> that indicates the start and end of calibration.
  /// </summary>
  public Threading.AutoResetEvent StateChanged { get { return stateChanged;}}
  /// <summary>
  /// Gets an <see cref="AutoResetEvent"/> that indicates the update of the result of calibration.
  /// </summary>
  public Threading.AutoResetEvent ResultUpdated { get { return resultUpdated;}}
  /// <summary>
  /// Gets an <see cref="ServiceInterface.IRegularCalibration"/> instance, i.e. automater of calibration.
  /// </summary>
  Spa.Functions.ServiceInterface.IRegularCalibration Spa.Functions.ServiceInterface.ICalibration.Automation { get { return Automation;}}
  /// <summary>
  /// Gets the facility for entire calibration.
  /// </summary>
  Spa.Functions.IRegularCalibration Spa.Functions.ICalibration.Automation { get { return Automation;}}
  /// <summary>
  /// Gets the facility for entire calibration.
  /// </summary>
  public RegularCalibration Automation { get { return automation;}}
  /// <summary>
  /// Implements IDispoable interface.
  /// </summary>
  public void Dispose()
  {
    Dispose( true);
    System.GC.SuppressFinalize( this);
  }
  /// <summary>
  /// Relates this object with a SMU Zero/Cancel facility.
  /// </summary>
  public void Associate( SmuZeroCancel smuZeroCancel)
  {
    // The lock keeps a new association from racing with a worker's ClearSmuZeroCancel calls;
    // associating null turns that clearing off.
    lock( syncSmuZeroCancel) this.smuZeroCancel = smuZeroCancel;
  }
  /// <summary>
  /// Validates all the settings.
  /// </summary>
  public override void SetUp()
  {
    Calibrate();
  }
  /// <summary>
  /// Starts calibration itemized.
  /// </summary>
  public bool Calibrate()
  {
    // With a zero timeout, a concurrent caller gets false at once instead of blocking. False is
    // also returned while a worker of either mode is running.
    if( calibrationMutex.WaitOne( timeout: System.TimeSpan.Zero, exitContext: false))
      try
      {
        if( calibration.IsAlive) return false;
        // Per-run state is reset here, and Abort is pointed at the items rather than the
        // automation.
        abortionMethod = new AbortionMethod( AbortItemizedCalibration);
        aborting = false;
        exception = null;
        calibration = new System.Threading.Thread( new System.Threading.ThreadStart( InvokeItemizedCalibration));
        calibration.Start();
        return true;
      }
      finally { calibrationMutex.ReleaseMutex();}
    return false;
  }
  /// <summary>
  /// Aborts calibration.
  /// </summary>
  public void Abort()
  {
    if( abortionMutex.WaitOne( timeout: System.TimeSpan.Zero, exitContext: false))
      try
      {
        // Abort does nothing once aborting is set, until the next start resets it. The itemized
        // loop reads the flag between items.
        if( aborting || !calibration.IsAlive) return;
        aborting = true;
        abortionMethod.Invoke();
      }
      finally { abortionMutex.ReleaseMutex();}
  }
  /// <summary>
  /// Detects runtime errors asynchronously.
  /// </summary>
  public void ThrowRuntimeException()
  {
    try
    {
      // With no held error, this checks that the instrument is online. The finally clears the
      // field, so a given error is thrown only once.
      if( exception is null) Context.Cuio.AssertOnline();
      else throw exception;
    }
    finally { exception = null;}
  }
  /// <summary>
  /// Disposes this object.
  /// </summary>
  protected void Dispose(
    bool disposing)
  {
    // The finalizer path returns here and touches none of the managed handles.
    if (!disposing)
      return;
    try
    {
      // Unlike the start paths, this waits without a timeout. The ObjectDisposedException catch
      // lets disposal go on if the mutex is already closed.
      this.calibrationMutex.WaitOne();
      try
      {
        try
        {
          if (this.calibration.IsAlive)
          {
            // A ThreadStateException from aborting or joining the worker is ignored, and disposal
            // continues.
            this.calibration.Abort();
            this.calibration.Join();
          }
        }
        catch (System.Threading.ThreadStateException)
        {
        }
      }
      finally
      {
        this.calibrationMutex.ReleaseMutex();
      }
    }
    catch (System.ObjectDisposedException )
    {
    }
    this.automation.Dispose();
    this.abortionMutex.Close();
    this.calibrationMutex.Close();
    this.resultUpdated.Close();
    this.stateChanged.Close();
  }
  private void InvokeItemizedCalibration()
  {
    // Calibrating turns true and stateChanged is pulsed. The outer finally pulses it again with
    // false, even when the run failed.
    AssertCalibrating( true);
    try
    {
      // Exceptions are stored rather than left to escape the worker thread; callers see them
      // through ThrowRuntimeException.
      try
      {
        ClearResults();
        // The ports return to idle whether the items finish, fail or are aborted.
        try
        {
          // Once aborting is set, no further items start; the item that is running stops through
          // its own Abort.
          for( int n = 0; n < items.Length && !aborting; ++n)
            if( items[ n].Enabled)
            {
              // Only the zero-cancel data for this item's target is cleared, right before that
              // item runs.
              ClearSmuZeroCancel( items[ n].Target);
              items[ n].Calibrate();
            }
        }
        finally { portControl.Idle();}
      }
      catch( System.Exception e) { exception = e;}
    }
    finally { AssertCalibrating( false);}
  }
  private void AbortItemizedCalibration()
  {
    foreach( CalibrationItem item in items) item.Abort();
  }
  /// <summary>
  /// The automation's callback lands here. It returns silently when the mutex is busy or a worker
  /// is alive.
  /// </summary>
  private void Calibrate(
    RegularCalibration cal)
  {
    if (!this.calibrationMutex.WaitOne(System.TimeSpan.Zero, false))
      return;
    try
    {
      if (this.calibration.IsAlive)
        return;
      this.abortionMethod = new AbortionMethod(this.AbortRegularCalibration);
      this.aborting = false;
      this.exception = null;
      this.calibration = new System.Threading.Thread(new System.Threading.ThreadStart(this.InvokeRegularCalibration));
      this.calibration.Start();
    }
    finally
    {
      this.calibrationMutex.ReleaseMutex();
    }
  }
  private void InvokeRegularCalibration()
  {
    this.AssertCalibrating(true);
    try
    {
      try
      {
        // Regular mode clears all zero-cancel data at once, whereas itemized mode clears it per
        // target.
        this.ClearSmuZeroCancel();
        this.ClearResults();
        try
        {
          this.automation.Calibrate();
        }
        finally
        {
          this.portControl.Idle();
        }
      }
      catch (System.Exception ex)
      {
        this.exception = ex;
      }
    }
    finally
    {
      this.AssertCalibrating(false);
    }
  }
  private void AbortRegularCalibration()
  {
    this.automation.Abort();
  }
  private void AssertCalibrating(
    bool calibrating)
  {
    // The flag is written before the event is set, so a woken waiter reads the new state.
    this.calibrating = calibrating;
    this.stateChanged.Set();
  }
  private void AssertResultUpdate(
    object sender,
    System.EventArgs args)
  {
    this.resultUpdated.Set();
  }
  private void ClearResults()
  {
    foreach (CalibrationItem calibrationItem in this.items)
    {
      // Detaching during Clear stops each item from pulsing resultUpdated; one pulse after the
      // loop then covers every item.
      calibrationItem.Updated -= new System.EventHandler(this.AssertResultUpdate);
      calibrationItem.Clear();
      calibrationItem.Updated += new System.EventHandler(this.AssertResultUpdate);
    }
    this.resultUpdated.Set();
  }
  private void ClearSmuZeroCancel()
  {
    lock (this.syncSmuZeroCancel)
    {
      if (this.smuZeroCancel == null)
        return;
      this.smuZeroCancel.Clear();
    }
  }
  private void ClearSmuZeroCancel(DataModels.IDescriptor target)
  {
    lock (this.syncSmuZeroCancel)
    {
      if (this.smuZeroCancel == null)
        return;
      this.smuZeroCancel.Clear(target);
    }
  }
  /// <summary>
  /// Lets Abort call whichever mode's abort routine the current run installed, without checking the
  /// mode.
  /// </summary>
  private delegate void AbortionMethod();
}
}

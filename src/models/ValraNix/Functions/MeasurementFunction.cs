namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
using Intrinsics = Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using System = global::System;
using Threading = global::System.Threading;

/// <summary>
/// Represents the base class of smu output controller for a specific measurement mode.
/// </summary>
public abstract class MeasurementFunction : InterOpModels.AutoMarshalByRefObject, Spa.Functions.IMeasurementFunction, System.ICloneable
{
  private Primitives.ISetupContext context;
  private Threading.Mutex triggerMutex;
  private Threading.Mutex abortMutex;
  private volatile bool aborting;
  private volatile bool errorAsserted;
  private Spa.Functions.DataSinkingMethod dataSinker;
  private Spa.Functions.BulkyDataSinkingMethod bulkyDataSinker;
  /// <summary>
  /// Default sinkers discard data and report 0, so the sinker fields are never null.
  /// </summary>
  private static int Fallback(
    DataModels.IQualifiedDouble[] buffer)
  {
    return 0;
  }
  private static int Fallback(
    DataModels.IQualifiedDouble[][] buffer,
    bool flushing)
  {
    return 0;
  }
  /// <summary>
  /// Duplicates this object.
  /// </summary>
  /// <returns></returns>
  public abstract object Clone();
  /// <summary>
  /// Invokes object for collecting measurement data.
  /// </summary>
  public abstract DataModels.DatumDescriptorSet CollectData();
  /// <summary>
  /// Selects parameters to collect by the measurement operation.
  /// </summary>
  /// <param name="data">A collection of measuremnt signatures.</param>
  public abstract void SelectData(DataModels.DatumDescriptorSet data);
  /// <summary>
  /// Gets a collection of selected data descriptors.
  /// </summary>
  /// <returns>A collection of selected data descriptors.</returns>
  public abstract DataModels.DatumDescriptorSet GetData();
  /// <summary>
  /// Invokes measurement. Derived classes must carry out measruement overriding this method.
  /// </summary>
  /// <returns><see langword="true"/> on success. <see langword="false"/> otherwise.</returns>
  protected abstract bool InvokeMeasurement();
  /// <summary>
  /// Aborts measurement. Derived classes should carry out retrieval of all the devices to the silent status with overriding this method.
  /// </summary>
  protected abstract void AbortMeasurement();
  /// <summary>
  /// Commands instrument to wind up measurements.
  /// </summary>
  protected abstract void WindUpMeasurement();
  /// <summary>
  /// Initializes a new instance of the <see cref="MeasurementFunction"/> class.
  /// </summary>
  /// <param name="context">The context of setup management system.</param>
  /// <exception cref="ArgumentNullException"><paramref name="context"/> is a <see langword="null"/> reference.</exception>
  protected MeasurementFunction(Primitives.ISetupContext context)
  {
    Throw.ForNull(context);
    this.context = context;
    this.triggerMutex = new Threading.Mutex();
    this.abortMutex = new Threading.Mutex();
    this.aborting = false;
    this.errorAsserted = false;
    this.dataSinker = new Spa.Functions.DataSinkingMethod(MeasurementFunction.Fallback);
    this.bulkyDataSinker = new Spa.Functions.BulkyDataSinkingMethod(MeasurementFunction.Fallback);
  }
  /// <summary>
  /// Initializes a new instance of the <see cref="MeasurementFunction"/> class.
  /// </summary>
  /// <param name="x">The source of the copy.</param>
  protected MeasurementFunction(MeasurementFunction x)
  {
    // The copy shares only the context. It gets its own mutexes and default sinkers, so sinkers
    // set on the source are not carried over.
    this.context = x.context;
    this.triggerMutex = new Threading.Mutex();
    this.abortMutex = new Threading.Mutex();
    this.aborting = false;
    this.errorAsserted = false;
    this.dataSinker = new Spa.Functions.DataSinkingMethod(MeasurementFunction.Fallback);
    this.bulkyDataSinker = new Spa.Functions.BulkyDataSinkingMethod(MeasurementFunction.Fallback);
  }
  /// <summary>
  /// Gets whether the instrument is carrying out measurement.
  /// </summary>
  public bool Running
  {
    get
    {
      // Mutex is reentrant, so a call from the thread running Invoke acquires it and reports
      // false.
      if (!triggerMutex.WaitOne(millisecondsTimeout: 0, exitContext: false)) return true;
      triggerMutex.ReleaseMutex();
      return false;
    }
  }
  /// <summary>
  /// Gets the context of setup management.
  /// </summary>
  public Primitives.ISetupContext Context { get { return context;}}
  /// <summary>
  /// Gets whether aborting is in progress.
  /// </summary>
  protected bool Aborting { get { return aborting;}}
  /// <summary>
  /// Gets the flag whether the error asserted during the measurement.
  /// </summary>
  protected bool ErrorAsserted { get { return errorAsserted;}}
  /// <summary>
  /// Gets the number of the steps on sweep variable #2. Override necessary.
  /// </summary>
  public virtual int Var2Count { get { return 0;}}
  /// <summary>
  /// Presets all the settings to the factory default states.
  /// </summary>
  public virtual void Preset(Primitives.ISetupContext context)
  {
    Throw.ForNull(context);
    this.context = context;
  }
  /// <summary>
  /// Sets a method object to handle buffered data.
  /// </summary>
  /// <param name="dataSinker">The method to handle data.</param>
  public void SetDataSinker(Spa.Functions.DataSinkingMethod dataSinker)
  {
    // Passing null restores the discarding default.
    this.dataSinker = dataSinker != null ? dataSinker : new Spa.Functions.DataSinkingMethod(MeasurementFunction.Fallback);
  }
  /// <summary>
  /// Sets a bulky method object to handle buffered data.
  /// </summary>
  /// <param name="dataSinker">The method to handle data.</param>
  public void SetBulkyDataSinker(Spa.Functions.BulkyDataSinkingMethod bulkyDataSinker)
  {
    this.bulkyDataSinker = bulkyDataSinker != null ? bulkyDataSinker : new Spa.Functions.BulkyDataSinkingMethod(MeasurementFunction.Fallback);
  }
  /// <summary>
  /// Starts measurement.
  /// </summary>
  /// <returns><see langword="true"/> on succes. <see langword="False"/> otherwise.</returns>
  public bool Invoke()
  {
    // A concurrent Invoke returns true at once without starting a second measurement.
    if (!this.triggerMutex.WaitOne(0, false))
      return true;
    try
    {
      // The flags are reset before the error handler is attached, so errors from a previous run
      // cannot leak in.
      this.aborting = false;
      this.errorAsserted = false;
      this.EnableRuntimeErrorHandling();
      try
      {
        this.context.Cuio.ResetQueue();
        try
        {
          return this.InvokeMeasurement();
        }
        finally
        {
          // Wind-up also runs when InvokeMeasurement throws or is aborted.
          this.WindUpMeasurement();
        }
      }
      finally
      {
        // The handler is detached before the flags are reset so a late error event cannot set
        // errorAsserted again.
        this.DisableRuntimeErrorHandling();
        this.errorAsserted = false;
        this.aborting = false;
        // An exception here replaces both the return value and any exception from
        // InvokeMeasurement. ClearError is reached only when no error is thrown.
        this.AssertNoError();
      }
    }
    finally
    {
      this.triggerMutex.ReleaseMutex();
    }
  }
  /// <summary>
  /// Aborts measurement.
  /// </summary>
  public void Abort()
  {
    // A concurrent Abort is dropped. The flag is set before AbortMeasurement so derived loops can
    // see it while the abort proceeds.
    if (!this.abortMutex.WaitOne(0, false))
      return;
    try
    {
      this.aborting = true;
      this.AbortMeasurement();
    }
    finally
    {
      this.abortMutex.ReleaseMutex();
    }
  }
  /// <summary>
  /// Sinks buffered data.
  /// </summary>
  /// <param name="buffer"></param>
  /// <returns></returns>
  protected int SinkData(DataModels.IQualifiedDouble[] buffer)
  {
    return this.dataSinker.Invoke(buffer);
  }
  protected int SinkBulkyData(
    DataModels.IQualifiedDouble[][] buffer,
    bool flushing)
  {
    return this.bulkyDataSinker.Invoke(buffer, flushing);
  }
  /// <summary>
  /// A null mask is passed to ThrowOnError unchanged; derived classes override this to supply error
  /// codes.
  /// </summary>
  protected virtual Intrinsics.ErrorCode[] GetErrorMask()
  {
    return null;
  }
  private void EnableRuntimeErrorHandling()
  {
    context.Cuio.ErrorOccurred += new System.EventHandler(AssertError);
  }
  private void DisableRuntimeErrorHandling()
  {
    context.Cuio.ErrorOccurred -= new System.EventHandler(AssertError);
  }
  private void AssertError(
    object sender,
    System.EventArgs args)
  {
    this.errorAsserted = true;
  }
  private void AssertNoError()
  {
    Primitives.Setup.ThrowOnError(this.context, this.GetErrorMask());
    context.Cuio.ClearError();
  }
}
}

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
using Bus = Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using System = global::System;
using Generic = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Intrinsics = Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Threading = System.Threading;

/// <summary>
/// Represents an article of calibration.
/// </summary>
public class CalibrationItem : Primitives.Setup, Spa.Functions.ServiceInterface.ICalibrationItem, Spa.Functions.ICalibrationItem
{
  /// <summary>
  /// Read timeout in ms for the error query reply; pollingSpan is the pause in ms between polls.
  /// </summary>
  private const int timeout = 50;
  private const int pollingSpan = 1000;
  private volatile bool enabled;
  private DataModels.IDescriptor target;
  private DataModels.IDescriptor result;
  private string notes;
  private Intrinsics.Rcv rcv;
  private Intrinsics.Ca ca;
  private System.EventHandler updated;
  private volatile bool calibrating;
  private volatile bool aborting;
  /// <summary>
  /// No-op handler that keeps updated non-null, so UpdateResult can invoke it without a null check.
  /// </summary>
  private static void Fallback(
    object sender,
    System.EventArgs args)
  {
  }
  /// <summary>
  /// Targets the calibration of <see langword="None"/>.
  /// </summary>
  public static readonly DataModels.IDescriptor None = Spa.Functions.CalibrationStatus.None;
  /// <summary>
  /// Targets success.
  /// </summary>
  public static readonly DataModels.IDescriptor Pass = Spa.Functions.CalibrationStatus.Pass;
  /// <summary>
  /// Targets failure.
  /// </summary>
  public static readonly DataModels.IDescriptor Fail = Spa.Functions.CalibrationStatus.Fail;
  /// <summary>
  /// Creates a full set of <see cref="CalibrationItem"/> instances based on the modules installed onto the instrument.
  /// </summary>
  /// <param name="context">The context of setup management system.</param>
  /// <returns>A full set of <see cref="CalibrationItem"/> instances based on the modules installed onto the instrument.</returns>
  /// <exception cref="ArgumentNullException"><paramref name= "context"/> is a <see langword="null"/> reference.</exception>
  public static CalibrationItem[] CreateFullSet(
    Primitives.ISetupContext context)
  {
    Throw.ForNull(context);
    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
    // Slot0 is skipped. A slot with one descriptor yields an item for that descriptor, and a slot
    // with several yields one item whose target joins their names, such as "A,B". A slot with none
    // yields no item.
    foreach (Intrinsics.ModuleSlot slot in Intrinsics.ModuleSlot.Enumerate())
    {
      if (!slot.Equals(Intrinsics.ModuleSlot.Slot0))
      {
        Generic.IResourceDescriptorSet descriptorsFromSlot = CalibrationItem.GetResourceDescriptorsFromSlot(context, slot);
        if (descriptorsFromSlot.Count == 1)
          arrayList.Add(new CalibrationItem(context, descriptorsFromSlot[0]));
        else if (descriptorsFromSlot.Count > 1)
          arrayList.Add(new CalibrationItem(context, slot, CalibrationItem.Concatenate(descriptorsFromSlot)));
      }
    }
    return (CalibrationItem[]) arrayList.ToArray(typeof (CalibrationItem));
  }
  /// <summary>
  /// Initializes a new instance of the <see cref="CalibrationItem"/> class.
  /// </summary>
  /// <param name="context">The context of setup management system.</param>
  /// <param name="target">The test channel on which the instrument is going to perform calibration.</param>
  /// <exception cref="ArgumentNullException"><paramref name= "context"/> or <paramref name= "target"/> is a <see langword="null"/> reference.</exception>
  public CalibrationItem(Primitives.ISetupContext context, Generic.IResourceDescriptor target) : this(context, context.Configuration.MasklessMap[ Verify.NotNull(target)].Slot, Verify.NotNull(target))
  {
  }
  private CalibrationItem(Primitives.ISetupContext context, Intrinsics.Slot slot, DataModels.IDescriptor target) : base(context)
  {
    // Items start enabled with a None result and empty notes.
    enabled = true;
    this.target = target;
    result = CalibrationItem.None;
    this.notes = string.Empty;
    (this.rcv = new Intrinsics.Rcv()).Slot = slot;
    (this.ca = new Intrinsics.Ca()).Slot = slot;
    // Starts the handler chain with Fallback, so removing every subscriber still leaves a callable
    // delegate.
    this.updated = new System.EventHandler(CalibrationItem.Fallback);
    this.calibrating = false;
    this.aborting = false;
  }
  /// <summary>
  /// Determines whether to allow the instrument to measure the value of the associated parameter.
  /// </summary>
  public bool Enabled
  {
    get
    {
      return this.enabled;
    }
    set
    {
      this.enabled = value;
    }
  }
  /// <summary>
  /// Indicates if this item has an extension.
  /// </summary>
  public bool Extendable
  {
    get
    {
      return false;
    }
  }
  /// <summary>
  /// Determines whether to extend the associated parameter for calibration.
  /// </summary>
  public bool Extended
  {
    get
    {
      return false;
    }
    set
    {
    }
  }
  /// <summary>
  /// Gets the targets of calibration.
  /// </summary>
  public DataModels.IDescriptor Target
  {
    get
    {
      return this.target;
    }
  }
  /// <summary>
  /// Gets the result of calibration.
  /// </summary>
  public DataModels.IDescriptor Result
  {
    get
    {
      return this.result;
    }
  }
  /// <summary>
  /// Gets the notes of calibration.
  /// </summary>
  public string Notes
  {
    get
    {
      return this.notes;
    }
  }
  /// <summary>
  /// Occurs on the completion of calibration.
  /// </summary>
  public event System.EventHandler Updated
  {
    add
    {
      this.updated += value;
    }
    remove
    {
      this.updated -= value;
    }
  }
  /// <summary>
  /// Validates all the settings.
  /// </summary>
  public override void SetUp()
  {
    this.Calibrate();
  }
  /// <summary>
  /// Starts calibration.
  /// </summary>
  public void Calibrate()
  {
    // A disabled item returns at once and its result and notes stay as they were.
    if (!this.enabled)
      return;
    try
    {
      this.calibrating = true;
      this.aborting = false;
      this.InvokeCalibration();
    }
    finally
    {
      // Both flags are cleared on every exit, so an Abort that lands late does not carry over to
      // the next run.
      this.aborting = false;
      this.calibrating = false;
    }
  }
  /// <summary>
  /// Aborts calibration.
  /// </summary>
  public void Abort()
  {
    // An Abort outside a run is ignored.
    if (!this.calibrating)
      return;
    this.aborting = true;
  }
  /// <summary>
  /// Clears the last result.
  /// </summary>
  public void Clear()
  {
    this.UpdateResult(CalibrationItem.None);
  }
  private void InvokeCalibration()
  {
    // Rcv is sent before Ca, both addressed to this item's slot. The result is then reset to None,
    // which also raises Updated.
    base.Context.Cuio.Write(this.rcv);
    base.Context.Cuio.Write(this.ca);
    this.UpdateResult(CalibrationItem.None);
    // Polls the error queue until a reply arrives. A timeout counts as the analyzer still being
    // busy, so it waits pollingSpan and retries. An abort is noticed only between polls, up to
    // about 1 s late.
    while (!this.aborting)
    {
      try
      {
        base.Context.Cuio.Write(new Intrinsics.SystErrQ());
        Intrinsics.SystErrQR systErrQr = Intrinsics.SystErrQR.Parse(this.Context.Cuio.ReadCsvAsStringArray(timeout));
        // Code 0 means Pass and unmasks the slot. Any other code means Fail and masks it, with
        // notes such as "(5) message".
        if (systErrQr.Code == 0)
        {
          this.notes = string.Empty;
          this.UpdateResult(CalibrationItem.Pass);
        }
        else
        {
          this.notes = "(" + systErrQr.Code.ToString() + ") " + systErrQr.Message;
          this.UpdateResult(CalibrationItem.Fail);
        }
      }
      catch (Bus.TimeoutException )
      {
        Threading.Thread.Sleep(pollingSpan);
        continue;
      }
      return;
    }
    // This is reached only when the run was aborted before any reply arrived.
    this.AbortCalibration();
  }
  private void AbortCalibration()
  {
    // After the abort command this polls with no exit until a reply arrives. No error gives None,
    // and any error gives Fail, which masks the slot.
    this.Context.Cuio.WriteAb();
    while (true)
    {
      try
      {
        base.Context.Cuio.Write(new Intrinsics.SystErrQ());
        Intrinsics.SystErrQR systErrQr = Intrinsics.SystErrQR.Parse(this.Context.Cuio.ReadCsvAsStringArray(timeout));
        this.UpdateResult(systErrQr.Code == 0 ? CalibrationItem.None : CalibrationItem.Fail);
      }
      catch (Bus.TimeoutException )
      {
        Threading.Thread.Sleep(pollingSpan);
        continue;
      }
      break;
    }
  }
  private void UpdateResult(
    DataModels.IDescriptor value)
  {
    // Only Fail masks and only Pass unmasks; None leaves the mask state of the slot as it is.
    if ((this.result = value).Equals(CalibrationItem.Fail))
      base.Context.Configuration.Mask(this.ca.Slot);
    else if (this.result.Equals(CalibrationItem.Pass))
      base.Context.Configuration.Unmask(this.ca.Slot);
    // Updated fires on every change, including the reset to None at the start of a run.
    this.updated.Invoke(this, System.EventArgs.Empty);
  }
  private static Generic.IResourceDescriptorSet GetResourceDescriptorsFromSlot(
    Primitives.ISetupContext context,
    Intrinsics.ModuleSlot slot)
  {
    Generic.ResourceDescriptorSet descriptorsFromSlot = new Generic.ResourceDescriptorSet();
    // Collects the descriptors whose mapped slot equals the given slot.
    Generic.ResourceDescriptorSet resourceDescriptors = context.Configuration.MasklessMap.GetResourceDescriptors();
    for (int index = 0; index < resourceDescriptors.Count; ++index)
    {
      if (context.Configuration.MasklessMap[ resourceDescriptors[ index]].Slot.Equals(slot))
        descriptorsFromSlot.Add(resourceDescriptors[ index]);
    }
    return descriptorsFromSlot;
  }
  private static DataModels.IDescriptor Concatenate(
    Generic.IResourceDescriptorSet set)
  {
    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
    for (int index = 0; index < set.Count; ++index)
      arrayList.Add(set[ index].ToString());
    // Names are joined with "," and no spaces, in the order of the set.
    return new DataModels.Descriptor(string.Join(",", (string[]) arrayList.ToArray(typeof (string))));
  }
}
}

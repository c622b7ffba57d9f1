/*
 * Represents one unit to be diagnosed. It records the unit's slot, model and revision, the target
 * descriptor the diagnosis covers, whether the item is enabled, and a result that starts as None.
 * The public constructors look up slot, model and revision in the context configuration's
 * MasklessMap, keyed by the resource descriptor. CreateGndu instead reads them straight from a
 * GnduSmu. Both paths hand everything to one private constructor.
 */
namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
   using Agilent.B1500.DataModels;
   using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
   using Agilent.B1500.Instrumentation.Models.ValraNix.Functions.ServiceInterface;
   using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
   using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

   using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

   public class UnitDiagnosisItem
          : Setup, IUnitDiagnosisItem
   {
      /// <summary>
      /// Volatile so that a value written on one thread is seen by reads on another thread without
      /// locking.
      /// </summary>
      private volatile bool enabled;
      private IDescriptor target;
      private Slot slot;
      private IDescriptor result;
      private string model;
      private string revision;
      private string notes;

      /// <summary>
      /// Takes slot, model and revision from the GNDU itself rather than from a MasklessMap lookup,
      /// and gives the item a new descriptor built from an empty string as its target.
      /// </summary>
      public static UnitDiagnosisItem CreateGndu(ISetupContext context, GnduSmu gndu)
      {
         return new UnitDiagnosisItem(context, 
                                      gndu.Slot, 
                                      new Descriptor(string.Empty), 
                                      gndu.Model, gndu.Revision);

      }

      /// <summary>
      /// Covers the whole unit, so the resource descriptor itself becomes the target. Every
      /// argument passes through Verify.NotNull first, so a null context or descriptor throws
      /// before the map is indexed.
      /// </summary>
      public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr)
       : this(Verify.NotNull(context),
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot,
              Verify.NotNull(resDscr),
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model,
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
      { }

      /*
       //
       // Method for diagnosis of a unit with limited Target list.
       //
      */
      public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr, IDescriptor targets)
       : this(Verify.NotNull(context),
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot,
              Verify.NotNull(targets),
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model,
              Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
      {}

      /// <summary>
      /// Every creation path ends here. A new item is enabled, has Result set to None and has empty
      /// Notes. Of these, only Enabled can be changed by the code shown.
      /// </summary>
      private UnitDiagnosisItem(ISetupContext context,
                                Slot slot,
                                IDescriptor target,
                                string model,
                                string revision)
        : base(context)
      {
         this.enabled = true;
         this.target = target;
         this.slot = slot;
         this.result = None;
         this.model = model;
         this.revision = revision;
         this.notes = string.Empty;
      }

      public bool Enabled
      {
         get { return this.enabled; }
         set { this.enabled = value; }
      }

      /// <summary>
      /// Always returns true, without reading any field.
      /// </summary>
      public bool TargetUnavailable
      {
         get { return true; }
      }

      public IDescriptor Target
      {
         get { return this.target; }
      }

      public IDescriptor Result
      {
         get { return this.result; }
      }

      /// <summary>
      /// Explicit interface implementation that returns the concrete Slot through the interface's
      /// ISlot type.
      /// </summary>
      Spa.Intrinsics.ServiceInterface.ISlot IUnitDiagnosisItem.Slot
      {
         get { return this.Slot; }
      }

      public Slot Slot
      {
         get { return this.slot; }
      }
      
      public string Model
      {
         get { return this.model; }
      }
      
      public string Revision
      {
         get { return this.revision; }
      }
      
      public string Notes
      {
         get { return this.notes; }
      }

      /// <summary>
      /// Result that every new item starts with.
      /// </summary>
      public static readonly IDescriptor None = new Descriptor("----", "Not diagnosed yet.");

      /// <summary>
      /// Does nothing, so running setup has no effect on this item.
      /// </summary>
      public override void SetUp()
      {
         // nop.
      }

   }
}

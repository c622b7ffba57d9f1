/*
 * Builds one interlock diagnosis item, at construction, for each module slot that has resources in
 * the configuration's maskless map, and exposes the items by index. For each slot from
 * ModuleSlot.Enumerate, it gathers the resource descriptors whose mapped slot equals that slot and
 * skips slots with none. A slot with one resource gets an item built from that descriptor alone. A
 * slot with several also gets a combined descriptor that joins every descriptor's text with
 * commas. Items keep slot enumeration order.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  //using directives
  using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;

  #region Unit Interlock Diagnosis function module
  /// <summary>
  /// Provides function module to diagnose interlock condition of the <see cref="IUnit"/> objects.
  /// </summary>
  public class UnitDiagnosis : Setup, IUnitDiagnosis, IDisposable
  {
    //fields
    private ArrayList items;


    //constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="UnitDiagnosis"/> class
    /// </summary>
    public UnitDiagnosis(ISetupContext context) : base(context)
    {
      items = new ArrayList();

      foreach (ModuleSlot slot in ModuleSlot.Enumerate())
      {
        IResourceDescriptorSet resources = GetResourceDescriptorsFromSlot(context, slot);
        if (resources.Count == 0)
          continue;

        UnitDiagnosisItem item;
        // For example, resources A and B in one slot give an item keyed on A with a combined
        // descriptor "A,B".
        if (resources.Count == 1)
          item = new UnitDiagnosisItem(context, resources[0]);
        else
          item = new UnitDiagnosisItem(context, resources[0], Concatenate(resources));
        items.Add(item);
      }
    }

    //properties
    public int Count
    {
      get { return items.Count; }
    }

    public IUnitDiagnosisItem this[int index]
    {
      // No range check is made here, so an out-of-range index throws from ArrayList.
      get { return (IUnitDiagnosisItem) items[index]; }
    }


    //inherited methods
    public override void SetUp()
    {
      // no operation.
    }


    //IDisposable members
    /// <summary>
    /// no resources to reclaim.
    /// </summary>
    public void Dispose() 
    {
    }


    //private static methods
    private static IResourceDescriptorSet GetResourceDescriptorsFromSlot(ISetupContext context, ModuleSlot slot)
    {
      ResourceDescriptorSet assigned_set = new ResourceDescriptorSet();
      ResourceDescriptorSet all_assignables = context.Configuration.MasklessMap.GetResourceDescriptors();
      
      for (int i = 0; i < all_assignables.Count; i ++ ) 
      {
        // Each descriptor is looked up in the maskless map to read its slot, so the set keeps the
        // order in which the map returns its descriptors.
        if (context.Configuration.MasklessMap[all_assignables[i]].Slot.Equals(slot))
        {
          assigned_set.Add(all_assignables[i]);
        }
      }

      return assigned_set;
    }

    private static IDescriptor Concatenate(IResourceDescriptorSet set)
    {
      ArrayList s = new ArrayList();
      for (int i = 0; i < set.Count; i ++)
      {
        s.Add(set[i].ToString());
      }

      return new Descriptor(string.Join(",", (string[]) s.ToArray(typeof(string))));
    }
  }
	#endregion
}

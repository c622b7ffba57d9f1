using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

using FunctionModuleAttribute = Agilent.B1500.Library.FunctionModuleAttribute;


namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
  #region Standby Channel Definition function module
  /// <summary>
  /// Provides functionality to handle the standby channel definition of
  /// the standby channel feature.
  /// </summary>
  /// <include file='Doc/ValraNix/EngMain.xml' path='//docs/member[@name="StandbyChannelDefinition"]'/>
  [Guid("7F525E53-E423-4899-8D60-6CE490721D91")]
  [FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
  [XmlRoot(ElementName="StandbyChannelDefinition", Namespace="Agilent.B1500.Instrumentation.Models.ValraNix.Functions")]
  public class StandbyChannelDefinition : FunctionModule, IStandbyChannelDefinition
  {
    /// <summary>
    /// Holds only StandbyChannelAssignment objects. Every cast in this class depends on that.
    /// </summary>
    private ArrayList assignments;


    /// <summary>
    /// Initializes a new instance of the
    /// StandbyChannelDefinition class.
    /// </summary>
    public StandbyChannelDefinition()
    {
      assignments = new ArrayList();
    }


    /// <summary>
    /// Gets or sets an array of StandbyChannelAssignment objects that constitute the
    /// standby channel definition.
    /// </summary>
    public StandbyChannelAssignment[] Assignments
    {
      // Returns a new array on each call. Changing that array leaves the definition unchanged, but
      // its elements are the same assignment objects that are stored here.
      get { return (StandbyChannelAssignment[]) assignments.ToArray(typeof(StandbyChannelAssignment)); }
      set 
      {
        Throw.ForNull(value);
        // Copies the array into a new list, so later changes to the caller's array are not seen
        // here. Only a null array is rejected; null elements are accepted.
        assignments = new ArrayList(value);
      }
    }

    /// <summary>
    /// Gets the number of StandbyChannelAssignment objects stored in the standby channel
    /// definition
    /// </summary>
    [XmlIgnore]
    public int Count
    {
      get { return assignments.Count; }
    }


    /// <summary>
    /// Gets the refereces to the <see cref="StandbyChannelAssignment"/> objects that constitute
    /// the standby channel definition.
    /// </summary>
    /// <param name="index">index overified in the standby channel
    /// definition.</param>
    /// <exception cref="ArgumentOutOfRangeException">Specified index is
    /// out of range.</exception>
    [XmlIgnore]
    IStandbyChannelAssignment IStandbyChannelDefinition.this[int index]
    {
      get { return this.GetAssignmentAt(index); }
    }

    /// <summary>
    /// Gets the StandbyChannelAssignment objects 
    /// that constitute the standby channel definition.
    /// </summary>
    /// <param name="index">index to be specified in the standby channel
    /// definition.</param>
    /// <exception cref="ArgumentOutOfRangeException">Specified index is
    /// out of range.</exception>
    [XmlIgnore]
    public StandbyChannelAssignment this[int index]
    {
      get { return this.GetAssignmentAt(index); }
    }


    /// <summary>
    /// Adds a new StandbyChannelAssignment object into the
    /// standby channel definition.
    /// </summary>
    public StandbyChannelAssignment Add()
    {
      StandbyChannelAssignment new_item = new StandbyChannelAssignment();

      int index = assignments.Add(new_item);

      // Returns the instance that was stored, so callers edit the entry held in the list.
      return (StandbyChannelAssignment) this.assignments[index];
    }

    /// <summary>
    /// Removes a specified IStandbyChannelAssignment object from the standby channel
    /// definition.
    /// </summary>
    /// <param name="item">An IStandbyChannelAssignment object to be removed from the standby channel
    /// definition.</param>
    public void Remove(IStandbyChannelAssignment item)
    {
      // Matches by Equals. An item that is not in the list is ignored without an error.
      assignments.Remove(item);
    }

    /// <summary>
    /// Moves a specified IStandbyChannelAssignment object from the standby channel
    /// definition.
    /// </summary>
    /// <param name="item">An IStandbyChannelAssignment object to be moved
    /// from the standby channel definition.</param>
    /// <param name="step">A index of direction and steps to be moved.</param>
    /// <exception cref="ArgumentException">Specified object does not exists in the standby channel
    /// definition.</exception>
    public int Move(IStandbyChannelAssignment item, int step)
    {
      int index = this.assignments.IndexOf(item);

      // IndexOf returns -1 when the item is absent. That also guarantees Count is at least 1 for
      // CirculateIndex below.
      if (index < 0)
        throw new ArgumentException();

      // The step may be negative or larger than Count, and the index wraps around. With 4 items,
      // index 3 plus step 2 gives 1, and index 0 plus step -1 gives 3.
      int new_index = this.CirculateIndex(index + step);

      object temp = this.assignments[index];
      // The new index is below Count, so it is still a valid insert position after the removal.
      // Moving from 3 to 3 appends the item back at the end.
      this.assignments.RemoveAt(index);
      this.assignments.Insert(new_index, temp);

      return new_index;
    }


    /// <summary>
    /// Verifies standby channel definition.
    /// </summary>
    /// <exception cref="IntegrityException">Failed to verify resource integrity.</exception>
    /// <exception cref="DuplicateStandbyChannelAssignmentException">Duplicated standby channel assignment is included.</exception>
    public void Verify()
    {
      // Duplicates are checked before any single assignment is verified. A duplicate is therefore
      // reported even when an assignment is also invalid.
      this.AssertChannelUniqueness();
      for (int i = 0; i < assignments.Count; i++)
      {
        StandbyChannelAssignment assignment = 
          (StandbyChannelAssignment) assignments[i];
        assignment.Verify();
      }
    }


    /// <summary>
    /// Finds an existing <see cref="StandbyChannelAssignment"/> object for each consituent of
    /// the standby channel feature.
    /// </summary>
    /// <param name="unit">SmuDescriptor object that modles the consituent of
    /// the standby channel feature.</param>
    /// <returns>IStandbyChannelAssignment object or null if not found.</returns>
    public StandbyChannelAssignment FindAssignmentFor(SmuDescriptor unit)
    {
      for (int i = 0; i < assignments.Count; i++)
      {
        StandbyChannelAssignment assignment =
          (StandbyChannelAssignment) assignments[i];
        // Returns the first match. Units are kept unique only when Verify is called, not when
        // items are added.
        if (assignment.Unit.Equals(unit))
        {
          return assignment;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns <c>true</c> if specified consituent of the standby
    /// chanel feature is in the standby channel operation; otherwise
    /// <c>false</c>.
    /// </summary>
    /// <param name="unit">A consituent to be tested in the standby
    /// channel operation.</param>
    /// <returns><c>true</c> if specified consituent of the standby
    /// chanel feature is in the standby channel operation; otherwise
    /// <c>false</c>.</returns>
    public bool IsStandby(Smu unit)
    {
      for (int i = 0; i < assignments.Count; i++)
      {
        StandbyChannelAssignment assignment =
          (StandbyChannelAssignment) assignments[i];

        if (assignment.GetSmu().Equals(unit))
        {
          // Only the first assignment matching the SMU decides the result. An assignment marked
          // Standby still gives false when CanStandby is false.
          return assignment.CanStandby && assignment.Standby;
        }
      }

      return false;
    }


    private void AssertChannelUniqueness()
    {
      // Compares every pair and throws at the first duplicate unit found, naming that unit.
      for (int i = 0; i < assignments.Count; i++)
      {
        StandbyChannelAssignment a = (StandbyChannelAssignment) assignments[i];
        for (int j = i + 1; j < assignments.Count; j++)
        {
          StandbyChannelAssignment b = (StandbyChannelAssignment) assignments[j];

          if (a.Unit.Equals(b.Unit))
          {
            throw new DuplicateStandbyChannelAssignmentException(a.Unit.ToString());
          }
        }        
      }
    }

    private StandbyChannelAssignment GetAssignmentAt(int index)
    {
      if (index < 0 || index >= assignments.Count)
        throw new ArgumentOutOfRangeException();

      return (StandbyChannelAssignment) assignments[index];
    }

    private int CirculateIndex(int index)
    {
      // C# % keeps the sign of the dividend, so -1 % 4 gives -1 and needs Count added. A Count of
      // zero would throw DivideByZeroException; Move calls this only after finding the item.
      index %= assignments.Count;

      if (index >= 0)
        return index;

      return assignments.Count + index;
    }
  }
	#endregion


}

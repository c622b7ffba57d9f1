using System.Xml.Serialization;
using System;
using InterOp = Agilent.B1500.InterOpModels;
using Data = Agilent.B1500.DataModels;
using Svc = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Intr = Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Psvc = Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Generic = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Prim = Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{    
    /// <summary>
    /// Represents the standby output setup conveying the setup target
    /// and operation mode and bias settings for standby timing.
    /// </summary>
    [XmlRoot("StandbyChannelAssignment", Namespace="Agilent.B1500.Instrumentation.Models.ValraNix.Functions")]
    public class StandbyChannelAssignment : InterOp.AutoMarshalByRefObject, Svc.IStandbyChannelAssignment
    {    
        /// <summary>
        /// Every field is non-null after construction; the constructor and the setters replace null
        /// input with a default rather than storing it.
        /// </summary>
        private Psvc.SmuDescriptor unit;
        private Prim.Smu smu;
        private Data.Descriptor mode;
        private bool standby;
        private Prim.SmuVStepBiasIntrinsic vBiasIntrinsic;
        private Prim.SmuIStepBiasIntrinsic iBiasIntrinsic;
        /// <summary>
        /// Adapter wrapping the intrinsic for the current mode; null means GetEffective rebuilds it
        /// on the next access.
        /// </summary>
        private IBiasSetupAdapter effective;
        private UnitCandidatesQuery queryUnits;
        private ChannelUnitQuery querySmu;
        private StandbyAvailabilityQuery querySmuCanStandby;        
        /// <summary>
        /// Initializes a new instance of the StandbyChannelAssignment class configured 
        /// with default settings.
        /// </summary>
        public StandbyChannelAssignment()
        {    
            // Offline defaults: a virtual descriptor and SMU, so the object is usable before any
            // configuration-backed query is attached.
            unit = Psvc.SmuDescriptor.CreateVirtual();
            smu = new Prim.VirtualSmu();
            mode = Default.Mode;
            standby = false;
            
            vBiasIntrinsic = CreateDefaultVBias();
            vBiasIntrinsic.Smu = this.smu;
            
            iBiasIntrinsic = CreateDefaultIBias();
            iBiasIntrinsic.Smu = this.smu;
            
            effective = null;
        
            // The fallback queries answer without an instrument: the candidate set holds only the
            // current unit, the SMU is always virtual, and standby is always unavailable.
            queryUnits = new UnitCandidatesQuery(GetSingleton);
            querySmu = new ChannelUnitQuery(GetVirtualSmu);
            querySmuCanStandby = new StandbyAvailabilityQuery(GetFalse);
        }
        
        /// <summary>
        /// Gets or changes the DC voltage source intrinsic.
        /// </summary>
        public Intr.Dv DvIO
        {
            get
            {
                return this.vBiasIntrinsic.Intrinsic;
            }
            set
            {
                // Null restores the default intrinsic; a non-null value is wrapped in a new
                // intrinsic object.
                if(value == null) 
                    this.vBiasIntrinsic = CreateDefaultVBias();
                else
                    this.vBiasIntrinsic = new Prim.SmuVStepBiasIntrinsic(value);
                // The replacement intrinsic must point at the current SMU, and the cached adapter
                // still wraps the old intrinsic, so it is cleared.
                this.vBiasIntrinsic.Smu = this.smu;
                this.ClearEffective();
            }
        }
        
        /// <summary>
        /// Gets or changes the DC current source intrinsic.
        /// </summary>
        public Intr.Di DiIO
        {
            get
            {
                return this.iBiasIntrinsic.Intrinsic;
            }
            set
            {
                if(value == null)
                    this.iBiasIntrinsic = CreateDefaultIBias();
                else 
                    this.iBiasIntrinsic = new Prim.SmuIStepBiasIntrinsic(value);
                // As in DvIO: rebind the SMU and drop the adapter that wraps the replaced
                // intrinsic.
                this.iBiasIntrinsic.Smu = this.smu;
                this.ClearEffective();
            }
        }
        
        //IStandbyChannelAssignment
        /// <summary>
        /// Gets or changes the target descriptor.
        /// </summary>
        [XmlIgnore]
        Data.IDescriptor Svc.IStandbyChannelAssignment.Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                // A descriptor that is not an SmuDescriptor becomes null here and is rejected by
                // SetUnit; a valid one also re-resolves the SMU.
                this.SetUnit(value as Psvc.SmuDescriptor);
            }
        }
        //IStandbyChannelAssignment
        /// <summary>
        /// Gets the available target descriptors.
        /// </summary>
        [XmlIgnore]
        Data.IDescriptorSet Svc.IStandbyChannelAssignment.Units
        {
            get
            {
                return this.queryUnits(this.unit);
            }
        }
        //IStandbyChannelAssignment
        /// <summary>
        /// Gets or changes the operation mode descriptor.
        /// </summary>
        [XmlIgnore]
        Data.IDescriptor Svc.IStandbyChannelAssignment.Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                // Verify rejects descriptors outside OpMode.Set and substitutes the set's own
                // instance.
                this.SetMode(this.Verify(value));
            }
        }
        
        /// <summary>
        /// Gets or changes the target descriptor.
        /// </summary>
        public Psvc.SmuDescriptor Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                // Unlike the interface setter, this does not resolve the SMU; the SMU reference
                // changes only when SetUnit runs or GetEffective rebuilds the adapter.
                this.unit = (value == null) ? Psvc.SmuDescriptor.CreateVirtual() : value;
            }
        }
        
        /// <summary>
        /// Gets the available target descriptors.
        /// </summary>
        [XmlIgnore]
        public Psvc.SmuDescriptorSet Units
        {
            get
            {
                return this.queryUnits(this.unit);
            }
        }
        
        /// <summary>
        /// Gets or changes the operation mode descriptor.
        /// </summary>
        /// <remarks>
        /// The XML serializer does not serialize a descriptor of a complicated type.
        /// use the text equivalent ModeIO instead.
        /// </remarks>
        [XmlIgnore]
        public Data.IDescriptor Mode
        {
            get
            {
                return this.mode;
            }
        }
        
        /// <summary>
        /// Gets or changes the mode descriptor by text.
        /// </summary>
        public string ModeIO
        {
            get
            {
                return this.mode.ToString();
            }
            set
            {
                // Unknown or null text falls back to V, e.g. "I" gives OpMode.I and "X" gives
                // OpMode.V; matching is exact and case-sensitive.
                this.SetMode(this.Verify(OpMode.FindInSet(value) == null ? OpMode.V : OpMode.FindInSet(value)));
            }
        }
        
        /// <summary>
        /// Gets the available Mode descriptors.
        /// </summary>
        [XmlIgnore]
        public Data.IDescriptorSet Modes
        {
            get
            {
                return OpMode.Set;
            }
        }
        
        /// <summary>
        /// Gets or changes the bias source.
        /// </summary>
        [XmlIgnore]
        public Data.IQualifiedDouble Source
        {
            get
            {
                // Reads and writes go to the intrinsic of the current mode only; the other
                // intrinsic keeps its own Source and Compliance.
                return this.GetEffective().Source;
            }
            set
            {
                // Null is rejected here so the intrinsic never receives a null Source.
                Throw.ForNull(value);
                this.GetEffective().Source = value;
            }
        }
        
        /// <summary>
        /// Gets a typical set of the available bias sources.
        /// </summary>
        [XmlIgnore]
        public Data.IQualifiedDouble[] Sources
        {
            get
            {
                return this.GetEffective().Sources;
            }
        }
        
        /// <summary>
        /// Gets the bias source unit.
        /// </summary>
        [XmlIgnore]
        public string SourceUnit
        {
            get
            {
                return this.GetEffective().SourceUnit;
            }
        }
        
        /// <summary>
        /// Gets or changes the bias compliance.
        /// </summary>
        [XmlIgnore]
        public Data.IQualifiedDouble Compliance
        {
            get
            {
                return this.GetEffective().Compliance;
            }
            set
            {
                Throw.ForNull(value);
                this.GetEffective().Compliance = value;
            }
        }
                
        /// <summary>
        /// Gets a typical set of the available bias compliance.
        /// </summary>
        [XmlIgnore]
        public Data.IQualifiedDouble[] Compliances
        {
            get
            {
                return this.GetEffective().Compliances;
            }
        }
        
        /// <summary>
        /// Gets the bias compliance unit.
        /// </summary>
        [XmlIgnore]
        public string ComplianceUnit
        {
            get
            {
                return this.GetEffective().ComplianceUnit;
            }
        }
        
        /// <summary>
        /// Gets or changes whether the channel is set in standby.
        /// </summary>
        /// <remarks>
        /// True for standby, or false for terminal, 
        /// when the last output is terminated,
        /// </remarks>
        public bool Standby
        {
            get
            {
                return this.standby;
            }
            set
            {
                this.standby = value;
            }
        }
        
        /// <summary>
        /// Gets whether the target channel can be set in standby.
        /// </summary>
        public bool CanStandby
        {
            get
            {
                // Evaluated on every read against the SMU resolved so far; always false while the
                // fallback query is attached.
                return this.querySmuCanStandby(this.smu);
            }
        }
        
        /// <summary>
        /// Inspects the setup consistency.
        /// </summary>
        /// <exception cref="Prim.ServiceInterface.SetupConsistencyException">
        /// Inconsistency was found.
        /// </exception>
        public void Verify()
        {
            // Only the intrinsic of the current mode is inspected.
            this.GetEffective().Inspect();
        }
        
        /// <summary>
        /// Changes the delegate invoked to obtain available units.
        /// </summary>
        /// <param name="query">The new UnitCandidatesQuery delegate.</param>
        public void SetUnitCandidatesQuery(UnitCandidatesQuery query)
        {
            // Null restores the offline fallback, so the query delegates are never null. A new
            // query does not re-resolve the SMU until SetUnit or GetEffective runs.
            queryUnits = (query != null) ?  query : new UnitCandidatesQuery(GetSingleton);
        }
        
        /// <summary>
        /// Changes the query to obtain the SMU instance referenced by a descriptor.
        /// </summary>
        /// <param name="query">The new ChannelUnitQuery delegate.</param>
        public void SetChannelUnitQuery(ChannelUnitQuery query)
        {
            querySmu = (query != null) ?  query : new ChannelUnitQuery(GetVirtualSmu);
        }
        
        /// <summary>
        /// Changes the query to check if the SMU supports standby.
        /// </summary>
        /// <param name="query">The new StandbyAvailabilityQuery delegate.</param>
        public void SetStandbyAvailabilityQuery(StandbyAvailabilityQuery query)
        {
            querySmuCanStandby = (query != null) ?  query : new StandbyAvailabilityQuery(GetFalse);
        }
        
        /// <summary>
        /// Gets the referenced SMU.
        /// </summary>
        /// <returns>The SMU instance.</returns>
        public Prim.Smu GetSmu()
        {
            return this.smu;
        }
        
        /// <summary>
        /// Gets the voltage bias intrinsic for the referenced SMU.
        /// </summary>
        public Prim.SmuVStepBiasIntrinsic GetVBiasIntrinsic()
        {
            return this.vBiasIntrinsic;
        }
        
        /// <summary>
        /// Gets the current bias intrinsic for the referenced SMU.
        /// </summary>
        public Prim.SmuIStepBiasIntrinsic GetIBiasIntrinsic()
        {
            return this.iBiasIntrinsic;
        }
        
        private IBiasSetupAdapter GetEffective()
        {
            // Resolving first makes the new adapter's intrinsic refer to the SMU from the current
            // query, whose traits Sources and Compliances read.
            if(effective == null)
            {
                this.ResolveSmu();
                
                if(this.mode.Equals(OpMode.V))
                    effective = new VoltageBiasSetupAdapter(this.vBiasIntrinsic);
                else if(this.mode.Equals(OpMode.I))
                    effective = new CurrentBiasSetupAdapter(this.iBiasIntrinsic);
                else
                    throw new ArgumentException();
            }
            return effective;
        }
        
        private void ClearEffective()
        {
            effective = null;
        }
        
        private void SetUnit(Psvc.SmuDescriptor unit)
        {
            Throw.ForNull(unit);
            this.unit = unit;
            
            this.ResolveSmu();
        }
        
        private void ResolveSmu()
        {
            try
            {
                // Only an ArgumentException from the query is turned into a virtual SMU; other
                // exceptions propagate and leave smu unchanged.
                this.smu = this.querySmu(this.unit);
            }
            catch(ArgumentException)
            {
                this.smu = new Prim.VirtualSmu();
            }
            
            // Both intrinsics are rebound, not just the one for the current mode, so a later mode
            // switch finds the same SMU.
            this.vBiasIntrinsic.Smu = this.smu;
            this.iBiasIntrinsic.Smu = this.smu;
        }
        
        private Data.Descriptor Verify(Data.IDescriptor value)
        {
            Throw.ForNull(value);
            // Returns the instance held in the set rather than the caller's object, so mode always
            // holds the stored OpMode.I or OpMode.V.
            int index = OpMode.Set.IndexOf(value);
            
            if(index < 0) throw new ArgumentException();
            
            return (Data.Descriptor)OpMode.Set[index];
        }
        
        private void SetMode(Data.Descriptor mode)
        {
            Throw.ForNull(mode);
            this.mode = mode;
            
            // The adapter type depends on the mode, so it must be rebuilt.
            this.ClearEffective();
        }
        
        /// <summary>
        /// Each call creates a new intrinsic: 0 source voltage with 100E-6 current compliance.
        /// </summary>
        private static Prim.SmuVStepBiasIntrinsic CreateDefaultVBias()
        {
            Prim.SmuVStepBiasIntrinsic intrinsic = new Prim.SmuVStepBiasIntrinsic();
            intrinsic.Source = Default.VSource;
            intrinsic.Compliance = Default.ICompliance;
            
            return intrinsic;
        }
        
        /// <summary>
        /// Each call creates a new intrinsic: 1E-6 source current with 1E-3 voltage compliance.
        /// </summary>
        private static Prim.SmuIStepBiasIntrinsic CreateDefaultIBias()
        {
            Prim.SmuIStepBiasIntrinsic intrinsic = new Prim.SmuIStepBiasIntrinsic();
            intrinsic.Source = Default.ISource;
            intrinsic.Compliance = Default.VCompliance;
            
            return intrinsic;
        }
        
        private static Psvc.SmuDescriptorSet GetSingleton(Psvc.SmuDescriptor unit)
        {
            return new Psvc.SmuDescriptorSet(new Psvc.SmuDescriptor[]{ unit });
        }
        
        private static Prim.Smu GetVirtualSmu(Psvc.SmuDescriptor unit)
        {
            return new Prim.VirtualSmu();
        }
        
        private static bool GetFalse(Prim.Smu smu)
        {
            return false;
        }
        
        /// <summary>
        /// Represents the available Mode options.
        /// </summary>
        public class OpMode
        {
            
            /// <summary>
            /// Gets the bare current force output descriptor.
            /// </summary>
            public static readonly Data.Descriptor I;
            
            /// <summary>
            /// Gets the bare voltage force output descriptor.
            /// </summary>
            public static readonly Data.Descriptor V;
            
            /// <summary>
            /// Gets the descriptor set including all mode descriptors.
            /// </summary>
            public static readonly Data.DescriptorSet Set;
            
            static OpMode()
            {
                Data.DescriptorSet set = new Data.DescriptorSet();
                
                set.Add(I = new Data.Descriptor("I"));
                set.Add(V = new Data.Descriptor("V"));
                
                Set = set;
            }
            
            /// <summary>
            /// Returns the operation mode descriptor corresponding to the specified string.
            /// </summary>
            /// <remarks>
            /// Returns null, if a mode corresponding to the specified string is not found.
            /// </remarks>
            public static Data.IDescriptor FindInSet(string value)
            {
            
                // Linear search comparing each descriptor's ToString with value; null or unmatched
                // text returns null.
                for(int i = 0; i < OpMode.Set.Count; i++)
                {
                    
                    if(OpMode.Set[i].ToString() == value)
                    {
                        
                        return OpMode.Set[i];
                    }
                }
            
                return null;
            }
            
        }
        
        /// <summary>
        /// Default presets for StandbyChannelAssignment objects.
        /// </summary>
        public class Default
        {
            /// <summary>
            /// Predefined Mode for a default StandbyChannelAssignment instance.
            /// </summary>
            public static readonly Data.Descriptor Mode = StandbyChannelAssignment.OpMode.V;
            
            /// <summary>
            /// Predefined Source for a default StandbyChannelAssignment instance.
            /// </summary>
            public static readonly Data.IQualifiedDouble VSource = new Data.QualifiedDouble(0D);
            
            /// <summary>
            /// Predefined Compliance for a default StandbyChannelAssignment instance.
            /// </summary>
            public static readonly Data.IQualifiedDouble ICompliance = new Data.QualifiedDouble(100E-6D);
            
            /// <summary>
            /// Predefined Source for a default StandbyChannelAssignment instance.
            /// </summary>
            public static readonly Data.IQualifiedDouble ISource = new Data.QualifiedDouble(1E-6D);
            
            /// <summary>
            /// Predefined Compliance for a default StandbyChannelAssignment instance.
            /// </summary>
            public static readonly Data.IQualifiedDouble VCompliance = new Data.QualifiedDouble(1E-3D);
        }
        
        /// <summary>
        /// Voltage force: source in voltage, compliance in current, typical values taken from the
        /// traits of the SMU bound to the intrinsic.
        /// </summary>
        private class VoltageBiasSetupAdapter : IBiasSetupAdapter
        {
            private Prim.SmuVStepBiasIntrinsic intrinsic;
            public VoltageBiasSetupAdapter(Prim.SmuVStepBiasIntrinsic intrinsic)
            {
                this.intrinsic = intrinsic;
            }
            
            public Data.IQualifiedDouble Source
            {
                get
                {
                    return this.intrinsic.Source;
                }
                set
                {
                    this.intrinsic.Source = value;
                }
            }
            
            public Data.IQualifiedDouble[] Sources
            {
                get
                {
                    // Relies on intrinsic.Smu being set; the outer class binds it before building
                    // the adapter.
                    return this.intrinsic.Smu.Traits.GetTypicalVSources();
                }
            }
            
            public string SourceUnit
            {
                get
                {
                    return Data.PhysicalUnit.Voltage.ToString();
                }
            }
            
            public Data.IQualifiedDouble Compliance
            {
                get
                {
                    return this.intrinsic.Compliance;                    
                }
                set
                {
                    this.intrinsic.Compliance = value;
                }
            }
                
            public Data.IQualifiedDouble[] Compliances
            {
                get
                {
                    return this.intrinsic.Smu.Traits.GetTypicalICompliances();
                }
            }
            
            public string ComplianceUnit
            {
                get
                {
                    return Data.PhysicalUnit.Current.ToString();
                }
            }
            
            public Prim.SetupIntrinsic Intrinsic
            {
                get
                {
                    return this.intrinsic;
                }
            }
            
            public void Inspect()
            {
                this.intrinsic.Inspect();
            }        
        }
        
        /// <summary>
        /// Current-force counterpart of VoltageBiasSetupAdapter: source in current, compliance in
        /// voltage.
        /// </summary>
        private class CurrentBiasSetupAdapter : IBiasSetupAdapter
        {
            private Prim.SmuIStepBiasIntrinsic intrinsic;
            public CurrentBiasSetupAdapter(Prim.SmuIStepBiasIntrinsic intrinsic)
            {
                this.intrinsic = intrinsic;
            }
            
            public Data.IQualifiedDouble Source
            {
                get
                {
                    return this.intrinsic.Source;
                }
                set
                {
                    this.intrinsic.Source = value;
                }
            }
            
            public Data.IQualifiedDouble[] Sources
            {
                get
                {
                    return this.intrinsic.Smu.Traits.GetTypicalISources();
                }
            }
            
            public string SourceUnit
            {
                get
                {
                    return Data.PhysicalUnit.Current.ToString();
                }
            }
            
            public Data.IQualifiedDouble Compliance
            {
                get
                {
                    return this.intrinsic.Compliance;
                }
                set
                {
                    this.intrinsic.Compliance = value;
                }
            }
                
            public Data.IQualifiedDouble[] Compliances
            {
                get
                {
                    return this.intrinsic.Smu.Traits.GetTypicalVCompliances();
                }
            }
            
            public string ComplianceUnit
            {
                get
                {
                    return Data.PhysicalUnit.Voltage.ToString();
                }
            }
            
            public Prim.SetupIntrinsic Intrinsic
            {
                get
                {
                    return this.intrinsic;
                }
            }
            
            public void Inspect()
            {
                this.intrinsic.Inspect();
            }
        }
        
        /// <summary>
        /// Resolves the SMU reference from the descripting object.
        /// </summary>
        /// <remarks>
        /// This actions as poor man's controller to make this object model available
        /// offline. In the runtime, it is delegated to the methods in this class. 
        /// </remarks>
        /// <param name="unit">The descriptor of the output.</param>
        public delegate Prim.Smu ChannelUnitQuery(Psvc.SmuDescriptor unit);
        /// <summary>
        /// Identifies the available SMU channels.
        /// </summary>
        /// <remarks>
        /// This actions as poor man's controller to make this object model available
        /// offline. In the runtime, it is delegated to the methods in this class. 
        /// </remarks>
        public delegate Psvc.SmuDescriptorSet UnitCandidatesQuery(Psvc.SmuDescriptor unit);
        /// <summary>
        /// Checks if the target SMU supports standby.
        /// </summary>
        /// <remarks>
        /// This actions as poor man's controller to make this object model available
        /// offline. In the runtime, it is delegated to the methods in this class. 
        /// </remarks>
        public delegate bool StandbyAvailabilityQuery(Prim.Smu smu);
        
        /// <summary>
        /// Lets the outer properties forward to whichever intrinsic the mode selects without
        /// branching on mode in each member.
        /// </summary>
        private interface IBiasSetupAdapter
        {
            Data.IQualifiedDouble Source
            {
                get;
                set;
            }
            
            Data.IQualifiedDouble[] Sources
            {
                get;
            }
            
            string SourceUnit
            {
                get;
            }
            
            Data.IQualifiedDouble Compliance
            {
                get;
                set;
            }
                
            Data.IQualifiedDouble[] Compliances
            {
                get;
            }
            
            string ComplianceUnit
            {
                get;
            }
            
            Prim.SetupIntrinsic Intrinsic
            {
                get;
            }
            
            void Inspect();
        }
    }
}

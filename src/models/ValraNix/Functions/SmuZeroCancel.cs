using System;
using System.Threading;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Svc = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Data = Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
    /// <summary>
    /// Provides dummy instances of SmuZeroCancel.
    /// </summary>
    public class SmuZeroCancel : Primitives.Setup, Svc.ISmuZeroCancel, Spa.Functions.ISmuZeroCancel, IDisposable
    {
        /// <summary>
        /// Owned by this instance and closed only by Dispose(true). This class never sets it.
        /// </summary>
        private AutoResetEvent stateChanged;
        
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public SmuZeroCancel(Primitives.ISetupContext context) : base(context)
        {
            this.stateChanged = new AutoResetEvent(false);
        }
        
        /// <summary>
        /// Finalizes the instance.
        /// </summary>
        ~SmuZeroCancel()
        {
            // Passes false so the finalizer does not touch the event, which may already be
            // finalized.
            this.Dispose(false);
        }
        
        /// <summary>
        /// Gets the number of items contained in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                
                // The collection is always empty, which matches the indexer throwing for every
                // index.
                return 0;
            }
        }
        
        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        public Svc.ISmuZeroCancelItem this[int index]
        {
            get
            {
                
                // Any index is out of range because Count is always 0.
                throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Gets whether the function is taking data.
        /// </summary>
        public bool Measuring
        {
            get
            {
                
                return false;
            }
        }
        
        /// <summary>
        /// Gets the event that is explicitly set when the state is changed.
        /// </summary>
        public AutoResetEvent StateChanged
        {    
            get
            {
                
                return this.stateChanged;
            }
        }
        
        /// <remarks>
        /// System.IDisposable implementation.
        /// </remarks>
        public void Dispose()
        {
            this.Dispose(true);
            // The event is already released here, so the finalizer does not need to run.
            System.GC.SuppressFinalize(this);
        }
        
        /// <remarks>
        /// Spa.Primitives.ISetup implementation.
        /// </remarks>
        public override void SetUp()
        {
            // The result of Measure is discarded, so SetUp gives no sign that nothing was
            // executed.
            this.Measure();
        }
        
        /// <summary>
        /// Executes the function on the setup.
        /// </summary>
        /// <returns>
        /// True, if the function was fully executed; 
        /// otherwise false.
        /// </returns>
        public bool Measure()
        {
            
            // Always false, meaning the function was not fully executed.
            return false;
        }
        
        /// <summary>
        /// Aborts the function execution immediately.
        /// </summary>
        public void Abort()
        {
        }
        
        /// <summary>
        /// Clears the contents of the collection.
        /// </summary>
        public void Clear()
        {
        }
        
        /// <summary>
        /// Removes the item with the calibration target.
        /// </summary>
        /// <param name="target">The calibration target descriptor.</param>
        public void Clear(Data.IDescriptor target)
        {
        }
        
        /// <summary>
        /// Throws an exception in the mainsequencer thread context.
        /// </summary>
        public void ThrowRuntimeException()
        {
        }
        
        /// <summary>
        /// Returns an array that contains a copy of all items in the collection.
        /// </summary>
        public Svc.ISmuZeroCancelItem[] ToArray()
        {            
            
            // A new empty array is returned each time, never null, so callers can iterate without
            // a check.
            return new Svc.ISmuZeroCancelItem[]{};
        }
        
        /// <summary>
        /// Gets the available collection items.
        /// </summary>
        public Svc.ISmuZeroCancelItem[] GetAvailableItems()
        {            
            
            // No items are ever available, and the result is an empty array rather than null.
            return new Svc.ISmuZeroCancelItem[]{};
        }
        
        /// <summary>
        /// Releases resources owned by the instance.
        /// </summary>
        /// <remarks>
        /// Must be called when an instance is terminated.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The managed event is closed only on an explicit Dispose, not from the finalizer.
                this.stateChanged.Close();
            }
        }
    }
}

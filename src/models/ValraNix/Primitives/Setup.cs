using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// The base of everything that sets the analyzer up on a context.
    /// </summary>
    public abstract class Setup
    {
        protected Setup(ISetupContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            Context = context;
        }

        /// <summary>
        /// The context the host runs its functions on.
        /// </summary>
        public static ISetupContext GlobalContext { get; set; }

        public ISetupContext Context { get; private set; }

        /// <summary>
        /// Sends the setup's commands to the analyzer.
        /// </summary>
        public abstract void SetUp();

        /// <summary>
        /// Sets the context; setups override it to restore their factory settings.
        /// </summary>
        public virtual void Preset(ISetupContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            Context = context;
        }

        /// <exception cref="SetupException">The analyzer holds an error.</exception>
        public void ThrowOnError()
        {
            ThrowOnError(Context, null);
        }

        /// <summary>
        /// Sends BC, reads every queued error and throws the first whose code is not in <paramref name="mask"/>.
        /// </summary>
        /// <exception cref="SetupException">The analyzer held an error outside the mask.</exception>
        public static void ThrowOnError(ISetupContext context, ErrorCode[] mask)
        {
            context.Cuio.ClearBuffer();
            ThrowQueuedErrors(context, mask);
        }

        /// <summary>
        /// Reads every queued error and throws the first whose code is not in <paramref name="mask"/>.
        /// </summary>
        protected static void ThrowQueuedErrors(ISetupContext context, ErrorCode[] mask)
        {
            SetupException first = null;
            for (SystErrQR error = context.Cuio.ReadError(); error.Code != 0; error = context.Cuio.ReadError())
            {
                if (first == null && (mask == null || Array.IndexOf(mask, new ErrorCode(error.Code)) < 0))
                    first = new SetupException(error.Code, error.Message);
            }
            if (first != null)
            {
                context.Cuio.RaiseErrorOccurred();
                throw first;
            }
        }

        /// <summary>
        /// Waits until the analyzer has carried out every command sent.
        /// </summary>
        public void WaitForCompletion()
        {
            while (Context.Cuio.Query("*OPC?").Trim() != "1")
            {
            }
        }

        /// <summary>
        /// Gets the SMU of the (masked) map that <paramref name="descriptor"/> names.
        /// </summary>
        /// <exception cref="ArgumentException">The map holds no such SMU.</exception>
        public Smu MapInCtxt(ISmuDescriptor descriptor)
        {
            Smu smu = Context.Configuration.Map[(SmuDescriptor) descriptor] as Smu;
            if (smu == null)
                throw new ArgumentException(descriptor.ToString());
            return smu;
        }
    }
}

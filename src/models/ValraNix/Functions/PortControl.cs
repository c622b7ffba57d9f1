/*
 * Returns all instrument ports to idle as a setup step. Retained ports are damped first inside one
 * command queue and the retention list is cleared. Every configured port is then idled, the code
 * waits for completion, and errors are cleared when asked.
 */
using System;

using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;


namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions {
    public class PortControl : Setup, IPortControl {

        public PortControl(ISetupContext context)
            : base(context) {
        }

        // OVERRIDDEN MEMBERS

        public override void SetUp() {
            this.Idle();
        }

        // IPortControl MEMBERS

        public void Idle() {
            // IdleAll runs even if clearing retention throws.
            try {
                this.ClearRetention();
            } finally {
                this.IdleAll(true);
            }
        }

        public void Idle(Boolean clearError) {
            try {
                this.ClearRetention();
            } finally {
                this.IdleAll(clearError);
            }
        }

        // INTERNAL MEMBERS

        private void ClearRetention() {
            Context.Cuio.OpenQueue();
            try {
                Int32 count = Context.Retention.Count;
                // Walks the retention list from last to first, skipping null entries.
                while (count > 0) {
                    ChannelUnitPort port = Context.Retention[--count];
                    if (port != null) {
                        port.Damp(Context.Cuio);
                    }
                }
                // The flush sends the damping commands before the list is emptied.
                Context.Cuio.FlushQueue();
                Context.Retention.Clear();
            } finally {
                Context.Cuio.CloseQueue();
            }
        }

        private void IdleAll(Boolean clearError) {
            // Idles a snapshot of the configured ports.
            foreach (ChannelUnitPort port in Context.Configuration.Ports.ToArray()) {
                port.Idle(Context.Cuio);
            }
            // Errors are cleared only after the idle commands complete.
            this.WaitForCompletion();
            if (clearError) {
                Context.Cuio.ClearError();
            }
        }
    }
}

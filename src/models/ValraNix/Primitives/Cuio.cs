using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Writes commands to the analyzer's bus, queues them, and reads replies and errors.
    /// Without a bus (offline) every bus operation throws <see cref="OfflineOperationException"/>.
    /// </summary>
    public class Cuio
    {
        private const int queryTimeout = 10000;

        private readonly IBus bus;
        private readonly List<string> queue = new List<string>();
        private int depth;

        public Cuio(IBus bus)
        {
            this.bus = bus;
        }

        /// <summary>
        /// Occurs when a read times out while the analyzer holds an error.
        /// </summary>
        public event EventHandler ErrorOccurred;

        public void AssertOnline()
        {
            if (bus == null)
                throw new OfflineOperationException();
        }

        /// <summary>
        /// Sends the command, or appends it to the open queue.
        /// </summary>
        public void Write(ICommand command)
        {
            AssertOnline();
            lock (queue)
            {
                if (depth > 0)
                    queue.Add(command.Text);
                else
                    bus.Write(command.Text);
            }
        }

        public void OpenQueue()
        {
            lock (queue)
                depth++;
        }

        /// <summary>
        /// Sends what is queued as one message.
        /// </summary>
        public void FlushQueue()
        {
            lock (queue)
            {
                if (queue.Count == 0)
                    return;
                AssertOnline();
                string message = string.Join(";", queue);
                queue.Clear();
                bus.Write(message);
            }
        }

        /// <summary>
        /// Closes a queue level; the outermost sends what is left.
        /// </summary>
        public void CloseQueue()
        {
            lock (queue)
            {
                if (depth > 0 && --depth == 0)
                    FlushQueue();
            }
        }

        /// <summary>
        /// Drops queued commands and all queue levels.
        /// </summary>
        public void ResetQueue()
        {
            lock (queue)
            {
                queue.Clear();
                depth = 0;
            }
        }

        /// <summary>
        /// Reads the next reply message.
        /// </summary>
        /// <exception cref="TimeoutException">No reply came; <see cref="ErrorOccurred"/> is raised first when an error is queued.</exception>
        public string Read(int timeout)
        {
            AssertOnline();
            try
            {
                return bus.Read(timeout);
            }
            catch (TimeoutException)
            {
                if ((ReadStatusByte() & 32) != 0)
                    RaiseErrorOccurred();
                throw;
            }
        }

        /// <summary>
        /// Serial poll: bit 32 is set while an error is queued.
        /// </summary>
        public byte ReadStatusByte()
        {
            AssertOnline();
            return bus.ReadStatusByte();
        }

        public string[] ReadCsvAsStringArray(int timeout)
        {
            return Read(timeout).Split(',');
        }

        /// <summary>
        /// Sends what is queued, then the query, and reads its reply.
        /// </summary>
        public string Query(string query)
        {
            lock (queue)
            {
                FlushQueue();
                AssertOnline();
                bus.Write(query);
            }
            return Read(queryTimeout);
        }

        /// <summary>
        /// Reads and removes the oldest queued error.
        /// </summary>
        public SystErrQR ReadError()
        {
            return SystErrQR.Parse(Query(new SystErrQ().Text).Split(','));
        }

        /// <summary>
        /// Sends AB at once, bypassing the queue.
        /// </summary>
        public void WriteAb()
        {
            AssertOnline();
            bus.Write("AB");
        }

        /// <summary>
        /// Sends BC: clears the analyzer's output buffer.
        /// </summary>
        public void ClearBuffer()
        {
            AssertOnline();
            bus.Write("BC");
        }

        /// <summary>
        /// Reads errors until none is queued.
        /// </summary>
        public void ClearError()
        {
            while (ReadError().Code != 0)
            {
            }
        }

        internal void RaiseErrorOccurred()
        {
            ErrorOccurred?.Invoke(this, EventArgs.Empty);
        }
    }
}

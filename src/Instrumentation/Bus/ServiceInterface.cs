using System;

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    /// <summary>
    /// The message bus to the analyzer.
    /// </summary>
    public interface IBus
    {
        /// <summary>
        /// Sends one message: commands joined by ';'.
        /// </summary>
        /// <exception cref="TimeoutException">The analyzer is busy and refuses the message.</exception>
        void Write(string message);

        /// <summary>
        /// Reads the next reply message.
        /// </summary>
        /// <exception cref="TimeoutException">No reply arrives within <paramref name="timeout"/> ms.</exception>
        string Read(int timeout);

        /// <summary>
        /// Serial poll: bit 32 is set while an error is queued.
        /// </summary>
        byte ReadStatusByte();
    }

    /// <summary>
    /// Thrown when the bus gets no answer in time.
    /// </summary>
    public class TimeoutException : Exception
    {
    }
}

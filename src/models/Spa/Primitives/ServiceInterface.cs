using System;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    public interface IAdcSetup { }
    public interface IIvSweepMonitorSetup { }
    public interface IIvSweepSourceSetup { }
    public interface IIvSweepTimingSetup { }
    public interface IIvtSamplingMonitorSetup { }
    public interface IMultiChannelBiasSetup { }
    public interface IMultiChannelPortSetup { }
    public interface IMultiChannelSpguSetup { }
    public interface ISelectorSemiconductorRelaySetup { }
    public interface ISmuIvPulseSetup { }
    public interface ISmuSamplingSetup { }
    public interface IWaitTimeSetup { }

    /// <summary>
    /// Thrown when the bus is used on a context that has none.
    /// </summary>
    public class OfflineOperationException : Exception
    {
    }

    /// <summary>
    /// Thrown when the analyzer reports an error for a setup: carries the error's code.
    /// </summary>
    public class SetupException : Exception
    {
        public SetupException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}

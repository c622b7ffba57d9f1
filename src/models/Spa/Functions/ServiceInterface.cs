using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// The itemized calibration service.
    /// </summary>
    public interface ICalibration
    {
        IRegularCalibration Automation { get; }
    }

    /// <summary>
    /// An item of calibration, as the regular calibrator runs it.
    /// </summary>
    public interface ICalibrationItem
    {
        bool Enabled { get; }

        void Calibrate();

        void Abort();
    }

    /// <summary>
    /// The automatic calibration service.
    /// </summary>
    public interface IRegularCalibration
    {
    }

    /// <summary>
    /// The SMU zero cancel service.
    /// </summary>
    public interface ISmuZeroCancel
    {
    }

    /// <summary>
    /// An item of SMU zero cancel.
    /// </summary>
    public interface ISmuZeroCancelItem
    {
    }

    /// <summary>
    /// The standby channel control service.
    /// </summary>
    public interface IStandbyChannelControl
    {
        IStandbyChannelDefinition Definition { get; }
    }

    /// <summary>
    /// The list of standby channel assignments.
    /// </summary>
    public interface IStandbyChannelDefinition
    {
        IStandbyChannelAssignment this[int index] { get; }
    }

    /// <summary>
    /// The standby setup of one channel.
    /// </summary>
    public interface IStandbyChannelAssignment
    {
        IDescriptor Unit { get; set; }

        IDescriptorSet Units { get; }

        IDescriptor Mode { get; set; }
    }

    /// <summary>
    /// The I/V sweep measurement and its setups.
    /// </summary>
    public interface IIvSweepSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        IIvSweepSourceSetup Sweep { get; }
        IMultiChannelBiasSetup Bias { get; }
        ISmuIvPulseSetup Pulse { get; }
        IIvSweepMonitorSetup Monitor { get; }
        IIvSweepTimingSetup Timing { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        IMultiChannelSpguSetup Spgu { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
    }

    /// <summary>
    /// The I/V-t sampling measurement and its setups.
    /// </summary>
    public interface IIvtSamplingSetupFunction
    {
        IMultiChannelPortSetup Port { get; }
        ISmuSamplingSetup Sampling { get; }
        IMultiChannelBiasSetup Bias { get; }
        IIvtSamplingMonitorSetup Monitor { get; }
        IAdcSetup Adc { get; }
        IWaitTimeSetup Wait { get; }
        IMultiChannelSpguSetup Spgu { get; }
        ISelectorSemiconductorRelaySetup SelectorRelay { get; }
    }

    /// <summary>
    /// The standby states.
    /// </summary>
    public enum StandbyStates
    {
        Off,
        On,
    }

    /// <summary>
    /// Thrown when standby is asked for while the analyzer calibrates.
    /// </summary>
    public class CalibratingException : Exception
    {
    }

    /// <summary>
    /// Thrown when two readers of a measurement claim one datum name.
    /// </summary>
    public class DuplicateDataNameException : Exception
    {
        public DuplicateDataNameException(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Thrown when a standby definition assigns one unit twice.
    /// </summary>
    public class DuplicateStandbyChannelAssignmentException : Exception
    {
        public DuplicateStandbyChannelAssignmentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a sampling has no bias channel to monitor.
    /// </summary>
    public class IvtSamplingMonitoringException : Exception
    {
    }
}

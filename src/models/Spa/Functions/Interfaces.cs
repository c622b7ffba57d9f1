using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The itemized calibration.
    /// </summary>
    public interface ICalibration
    {
        IRegularCalibration Automation { get; }
    }

    /// <summary>
    /// An item of calibration.
    /// </summary>
    public interface ICalibrationItem
    {
    }

    /// <summary>
    /// The automatic calibration.
    /// </summary>
    public interface IRegularCalibration
    {
    }

    /// <summary>
    /// The SMU zero cancel.
    /// </summary>
    public interface ISmuZeroCancel
    {
    }

    /// <summary>
    /// The standby channel control.
    /// </summary>
    public interface IStandbyChannelControl
    {
    }

    /// <summary>
    /// A measurement.
    /// </summary>
    public interface IMeasurementFunction
    {
    }

    /// <summary>
    /// The control of the output ports.
    /// </summary>
    public interface IPortControl
    {
    }

    /// <summary>
    /// Takes one row of measurement data; null ends the data. A negative result stops the measurement.
    /// </summary>
    public delegate int DataSinkingMethod(IQualifiedDouble[] buffer);

    /// <summary>
    /// Takes rows of measurement data in bulk.
    /// </summary>
    public delegate int BulkyDataSinkingMethod(IQualifiedDouble[][] buffer, bool flushing);

    /// <summary>
    /// The results of calibration.
    /// </summary>
    public class CalibrationStatus
    {
        public static readonly IDescriptor None = new Descriptor("None");
        public static readonly IDescriptor Pass = new Descriptor("Pass");
        public static readonly IDescriptor Fail = new Descriptor("Fail");
    }
}

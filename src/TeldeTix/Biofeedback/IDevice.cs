/*
 * Contract for a biofeedback device. It offers starting and target levels per feedback with
 * recalibration controls, data channels looked up by measurement id with update events,
 * configuration options as string name/value pairs, and error reporting through LastErrorKind and
 * LastErrorMessage.
 */
using TeldeTix.Data;

namespace TeldeTix.Biofeedback
{
    public interface IDevice
    {
        string Name { get; }
        string UserFriendlyName { get; }
        DeviceErrorKind LastErrorKind { get; }
        string LastErrorMessage { get; }
        IDeviceStatusExtras StatusExtras { get; }
        void SetTargetLevel(string feedback, float targetLevel);

        void SetStartingLevel(string feedback, float startingLevel);
        /// <summary>
        /// Out-parameter form: the bool result tells whether a level was written.
        /// </summary>
        bool TryGetTargetLevel(string feedback, out float targetLevel);
        bool TryGetStartingLevel(string feedback, out float startingLevel);

        void Recalibrate(string feedback);
        void RecalibrateStartingLevel(string feedback);
        void RecalibrateTargetLevel(string feedback);

        void EnableAutoRecalibrate(string feedback);
        void DisableAutoRecalibrate(string feedback);

        IDataChannel GetDataChannel(string measurementId);
        ISpectralDataChannel GetSpectralDataChannel(string measurementId);

        event DataChannelUpdatedDelegate DataChannelUpdated;
        event SpectralDataChannelUpdatedDelegate SpectralDataChannelUpdated;

        IMeasurementRegistry MeasurementRegistry { get; }

        void TryRestart();

        string GetConfigurationOption(string optionName);
        void SetConfigurationOption(string optionName, string optionValue);

        IDeviceScalarDataChannelEvents ScalarDataChannelEvents { get; }
        IDeviceSpectralDataChannelEvents SpectralDataChannelEvents { get; }
    }
}

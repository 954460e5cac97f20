/*
 * The application's settings that the device views read.
 */
namespace Infrastructure;

/// <summary>
/// A read-only set of settings that Config fills from appSettings, so anything implementing this
/// interface can supply the same values from elsewhere.
/// </summary>
public interface IConfig
{
    double DefaultStartTemperature { get; }
    int DefaultRotation { get; }
    double RotationDeviation { get; }
    bool ShowExecutionServiceMessages { get; }
    bool ShowScriptServiceMessages { get; }
    int NumberOfLogMessagesInDeviceView { get; }
    int MaxNumberOfTemperatureValues { get; }
    int MaxRotationAxisThreshold { get; }
    string DefaultScriptDirectoryPath { get; }
    string DefaultScriptFileName { get; }
}

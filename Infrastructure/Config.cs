/*
 * Reads the settings from the appSettings of the application's configuration file.
 */
using System.Configuration;
using System.Globalization;

namespace Infrastructure;

/// <summary>
/// Each property reads and parses its setting on every access, and nothing is cached in this class.
/// </summary>
public class Config : IConfig
{
    /// <summary>
    /// Numbers are parsed with the invariant culture, so a value such as 0.5 must use a dot;
    /// malformed text throws FormatException.
    /// </summary>
    public double DefaultStartTemperature => double.Parse(Get(nameof(DefaultStartTemperature)), CultureInfo.InvariantCulture);
    public int DefaultRotation => int.Parse(Get(nameof(DefaultRotation)), CultureInfo.InvariantCulture);
    public double RotationDeviation => double.Parse(Get(nameof(RotationDeviation)), CultureInfo.InvariantCulture);
    /// <summary>
    /// bool.Parse accepts true or false in any letter case; other text throws FormatException.
    /// </summary>
    public bool ShowExecutionServiceMessages => bool.Parse(Get(nameof(ShowExecutionServiceMessages)));
    public bool ShowScriptServiceMessages => bool.Parse(Get(nameof(ShowScriptServiceMessages)));
    public int NumberOfLogMessagesInDeviceView => int.Parse(Get(nameof(NumberOfLogMessagesInDeviceView)), CultureInfo.InvariantCulture);
    public int MaxNumberOfTemperatureValues => int.Parse(Get(nameof(MaxNumberOfTemperatureValues)), CultureInfo.InvariantCulture);
    public int MaxRotationAxisThreshold => int.Parse(Get(nameof(MaxRotationAxisThreshold)), CultureInfo.InvariantCulture);
    public string DefaultScriptDirectoryPath => Get(nameof(DefaultScriptDirectoryPath));
    public string DefaultScriptFileName => Get(nameof(DefaultScriptFileName));

    private static string Get(string key)
    {
        // A missing key throws at the first read of that property, not when Config is created.
        return ConfigurationManager.AppSettings[key] ?? throw new ConfigurationErrorsException($"The setting '{key}' is missing.");
    }
}

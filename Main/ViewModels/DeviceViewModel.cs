/*
 * Drives one USB heater-shaker from the UI. Bound properties and DelegateCommands check the power
 * supply, validate temperature and speed input, send start, stop and clamp requests through the
 * execution service, and log the status byte each reply carries. Two polling loops read
 * temperature and rotation speed every few seconds and feed capped display collections behind
 * OxyPlot models, while scripts run through the script factory and script service with the
 * controls locked. Each hardware operation owns a CancellationTokenSource that its start path
 * replaces and its stop path cancels, and short queries use fresh sources that expire after
 * COMMAND_TIMEOUT. Enablement flags such as RunScriptEnabled and UpdateFirmwareIsEnabled are
 * derived from the rotating, heating, monitoring and script states, so the setters of those states
 * raise the dependent notifications.
 */
namespace Main.ViewModels;

using Infrastructure;
using Infrastructure.Mvvm;
using Microsoft.Win32;
using OxyPlot;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Device;
using Selnovik.TeleshakeAcUsb.Device.FileSystem;
using Selnovik.TeleshakeAcUsb.Extensions;
using Selnovik.TeleshakeAcUsb.Services;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;

/// <summary>
/// Bound to the single UsbDevice given at construction: every command addresses that Device, and
/// every log line goes into this instance's own collections.
/// </summary>
public class DeviceViewModel : BindableBase
{
    /// <summary>
    /// Windowed copy of _temperatureValues that the temperature line series reads. After every
    /// reading it is cleared and refilled with the newest MaxNumberOfTemperatureValues points,
    /// while the full history stays in the private list for saving.
    /// </summary>
    public ObservableCollection<ChartValue> SensorTemperatureValuesDisplay { get; } = [];

    /// <summary>
    /// Windowed copy of _shakerRotationValues holding the newest _rotationDisplayAmount points; it
    /// is refilled after every rotation reading.
    /// </summary>
    public ObservableCollection<ChartValue> ShakerRotationValuesDisplay { get; } = [];

    /// <summary>
    /// Newest-first log shown in the view, filled only through Log and emptied by ClearLog.
    /// </summary>
    public ObservableCollection<string> LogMessages { get; } = [];

    /// <summary>
    /// Polling period of the temperature loop. Nothing outside can change it, and it is multiplied
    /// by 1000 for Task.Delay, so the default of 2 waits 2000 ms between readings.
    /// </summary>
    public int TemperatureCheckIntervalInSeconds { get; private set; } = 2;
    
    public int RotationCheckIntervalInSeconds { get; private set; } = 2;

    /// <summary>
    /// Newest-first list for error details, counter reports and actual temperatures, filled by
    /// Error and by the report commands.
    /// </summary>
    public ObservableCollection<string> ErrorMessages { get; } = [];

    // ReSharper disable once InconsistentNaming
    private const int COMMAND_TIMEOUT = 5000;
    /// <summary>
    /// Key that links the left temperature axis built in SetupTemperaturePlotModel to the
    /// TargetTemperature setter, which looks the axis up by this key to move the target gridline.
    /// </summary>
    private const string AXIS_WITH_TARGET_TEMPERATURE_GRIDLINE = "AxisWithTargetTemperatureGridline";
    /// <summary>
    /// Command bytes of RSR, ASE and RAT, looked up once in the constructor. Replies are compared
    /// to them with SequenceEqual before their values are parsed.
    /// </summary>
    private readonly byte[] _cmd_RSR;
    private readonly byte[] _cmd_ASE;
    private readonly byte[] _cmd_RAT;

    /// <summary>
    /// One source per operation. The start methods replace the heating, rotation, monitoring and
    /// script sources with new ones and the stop paths cancel them. _ctsClamping is created only
    /// here and is passed to the clamp read and toggle in StartRotationInternal.
    /// </summary>
    private CancellationTokenSource _ctsClamping = new();
    private CancellationTokenSource _ctsHeating = new();
    private CancellationTokenSource _ctsTemperatureMonitoring = new();
    private CancellationTokenSource _ctsRotation = new();
    private CancellationTokenSource _ctsRotationMonitoring = new();
    private CancellationTokenSource _ctsRunScript = new();

    /// <summary>
    /// Full histories since the last clear. Each point's index is the list count at the moment it
    /// is added, so the first point gets 0 and the tenth gets 9.
    /// </summary>
    private readonly List<ChartValue> _shakerRotationValues = [];
    private readonly List<ChartValue> _temperatureValues = [];

    /// <summary>
    /// Tolerance below which a new TargetTemperature counts as unchanged: going from 37.5 to
    /// 37.50005 is ignored, while 37.5 to 37.6 is applied.
    /// </summary>
    private double _targetTemperatureThreshold = 0.0001;
    /// <summary>
    /// Number of newest rotation points copied into ShakerRotationValuesDisplay after each reading.
    /// </summary>
    private int _rotationDisplayAmount = 200;
    private string _scriptText = string.Empty;
    private string firmwareVersionText = "";
    private string articleNumberText = "";
    private string deviceSerialNumberText = "";
    private string deviceTypeText = "";
    /// <summary>
    /// Cleared for the whole firmware upload attempt and read by UpdateFirmwareIsEnabled.
    /// </summary>
    private bool _isUpdateEnabled = true;
    /// <summary>
    /// The only flag behind both RotationDirectionClockwise and RotationDirectionCounterClockwise,
    /// so the two can never both be true.
    /// </summary>
    private bool _rotationDirectionClockwise = true;

    /// <summary>
    /// Both models are created by the setup methods in the constructor. The rotation model is built
    /// again each time a rotation starts.
    /// </summary>
    private PlotModel _plotModelTemperatureMeasurement;
    private PlotModel _plotModelRotationMeasurement;
    private readonly IConfig _config;
    private readonly IDeviceStatusService _deviceStatusService;
    private readonly IExecutionService _executionService;
    private readonly IScriptService _scriptService;
    private readonly IScriptFactory _scriptFactory;
    private readonly IFileService _fileService;
    private readonly IPasswordService _passwordService;
    private readonly ICommandDefinitionService _commandDefinitionService;
    private readonly IMessageTransformationService _messageTransformationService;
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// The last values that passed validation and were sent. Rejected input is rolled back to them.
    /// </summary>
    private double _targetTemperature;
    private double _lastTargetTemperature;
    private int _targetRotation;
    private int _lastTargetRotation;
    /// <summary>
    /// _targetRotationDeviation is a fraction of the target speed. _maxRotationDeviation and
    /// _minRotationDeviation keep the widest band computed by SetupRotationDeviation since
    /// construction.
    /// </summary>
    private double _targetRotationDeviation;
    private double _maxRotationDeviation;
    private double _minRotationDeviation;
    private bool _isRotating;
    private bool _isHeating;
    private bool _isScriptRunning;
    private int _selectedTab;
    private bool _has24V;

    /// <summary>
    /// Hold the text as entered. The bytes derived from it live in the password service map, not
    /// here.
    /// </summary>
    private string _devicePassword;
    private string targetTemperatureText;
    private string targetRotationText;
    private string _updateKey;
    /// <summary>
    /// Error index that ReadErrorDetails sends to the device formatted as hexadecimal.
    /// </summary>
    private byte _errorNumber;

    /// <summary>
    /// Re-entry guards. Each is set while a start request awaits the device, so a second press
    /// during that await returns early.
    /// </summary>
    private bool _startHeatingIsExecuting;
    private bool _startShakingIsExecuting;

    private string _tooltipContent;
    private bool _isTooltipVisible;
    /// <summary>
    /// Last value reported by the running script through the Progress callback created in
    /// RunScript.
    /// </summary>
    private double _executionProgress;
    /// <summary>
    /// Only the stored part of RunScriptEnabled; that getter also requires that nothing is rotating
    /// or heating.
    /// </summary>
    private bool _runScriptEnabled;
    private bool _stopScriptEnabled;
    private bool _monitoringIsRunning;
    /// <summary>
    /// True only while the firmware file upload call is awaited.
    /// </summary>
    private bool _isUpdatingFirmware;
    
    

    public string TooltipContent
    {
        get => _tooltipContent;
        set => SetProperty(ref _tooltipContent, value);
    }

    public bool IsTooltipVisible
    {
        get => _isTooltipVisible;
        set => SetProperty(ref _isTooltipVisible, value);
    }

    /// <summary>
    /// The device every command addresses. Its Path keys the password map, and its ShortName
    /// supplies the serial number text.
    /// </summary>
    public UsbDevice Device { get; }

    /// <summary>
    /// Both RunScriptEnabled and UpdateFirmwareIsEnabled read this flag, so a real change re-raises
    /// them. SetProperty returns false when the value is the same, and nothing is raised then.
    /// </summary>
    public bool IsRotating
    {
        get => _isRotating;
        set
        {
            if (SetProperty(ref _isRotating, value))
            {
                RaisePropertyChanged(nameof(RunScriptEnabled));
                RaisePropertyChanged(nameof(UpdateFirmwareIsEnabled));
            }
        }
    }

    /// <summary>
    /// Same dependency as IsRotating: a change re-raises the two derived enablement properties.
    /// </summary>
    public bool IsHeating
    {
        get => _isHeating;
        set
        {
            if (SetProperty(ref _isHeating, value))
            {
                RaisePropertyChanged(nameof(RunScriptEnabled));
                RaisePropertyChanged(nameof(UpdateFirmwareIsEnabled));
            }
        }
    }

    /// <summary>
    /// Only firmware enablement reads this flag, so only UpdateFirmwareIsEnabled is re-raised.
    /// </summary>
    public bool IsScriptRunning
    {
        get => _isScriptRunning;
        set
        {
            if (SetProperty(ref _isScriptRunning, value))
            {
                RaisePropertyChanged(nameof(UpdateFirmwareIsEnabled));
            }
        }
    }

    /// <summary>
    /// Index of the shown tab. The monitoring loops switch it to 1 for temperature and to 2 for
    /// rotation when they start.
    /// </summary>
    public int SelectedTab
    {
        get => _selectedTab;
        set => SetProperty(ref _selectedTab, value);
    }

    public bool RotationDirectionClockwise
    {
        get => _rotationDirectionClockwise;
        set => SetProperty(ref _rotationDirectionClockwise, value);
    }

    /// <summary>
    /// Mirror of RotationDirectionClockwise over the same field: setting this to true stores false
    /// for clockwise.
    /// </summary>
    public bool RotationDirectionCounterClockwise
    {
        get => !_rotationDirectionClockwise;
        set => RotationDirectionClockwise = !value;
    }

    public double ExecutionProgress
    {
        get => _executionProgress;
        set => SetProperty(ref _executionProgress, value);
    }

    /// <summary>
    /// Hidden by default. EnableDisableControlsOnRunScript shows it while a script runs, and
    /// StopScript hides it again.
    /// </summary>
    public Visibility ProgressBarVisibility
    {
        get => _progressBarVisibility;
        set => SetProperty(ref _progressBarVisibility, value);
    }

    public bool AreControlsEnabled
    {
        get => _areControlsEnabled;
        set => SetProperty(ref _areControlsEnabled, value);
    }

    /// <summary>
    /// The stored flag is combined with the live rotating and heating state, so the stored flag can
    /// be true while the property still reads false during rotation or heating. The setter also
    /// refuses to store true while monitoring runs.
    /// </summary>
    public bool RunScriptEnabled
    {
        get => _runScriptEnabled && !IsRotating && !IsHeating;
        set
        {
            // disable wenn running monitoring
            if (value && !MonitoringIsRunning)
            {
                SetProperty(ref _runScriptEnabled, true);
            }
            else
            {
                SetProperty(ref _runScriptEnabled, false);
            }
        }
    }

    /// <summary>
    /// Computed on every read with no backing field, so each setter of its inputs raises this name
    /// itself. For example, a running script with everything else idle still yields false.
    /// </summary>
    public bool UpdateFirmwareIsEnabled =>
        !IsRotating && !IsHeating && !MonitoringIsRunning && IsUpdateEnabled && !IsScriptRunning;

    public bool LoadScriptEnabled
    {
        get => _loadScriptEnabled;
        set => SetProperty(ref _loadScriptEnabled, value);
    }

    public bool MonitoringTabsEnabled
    {
        get => _monitoringTabsEnabled;
        set => SetProperty(ref _monitoringTabsEnabled, value);
    }

    public bool StopScriptEnabled
    {
        get => _stopScriptEnabled;
        set => SetProperty(ref _stopScriptEnabled, value);
    }

    /// <summary>
    /// Starting monitoring forces RunScriptEnabled off before the flag is stored, and stopping
    /// leaves RunScriptEnabled as it is. UpdateFirmwareIsEnabled is re-raised on every assignment,
    /// whether or not the value changed.
    /// </summary>
    public bool MonitoringIsRunning
    {
        get => _monitoringIsRunning;
        set
        {
            if (value)
            {
                RunScriptEnabled = false;
            }

            SetProperty(ref _monitoringIsRunning, value);
            RaisePropertyChanged(nameof(UpdateFirmwareIsEnabled));
        }
    }
    
    /// <summary>
    /// Joins serial number, firmware version, article number, device type and the entry assembly's
    /// version with slashes. All four device texts come from UpdateDeviceInformation.
    /// </summary>
    public string ExpertTabHeader =>
        $"Expert ({this.DeviceSerialNumberText}/{this.FirmwareVersionText}/{this.ArticleNumberText}/{this.DeviceTypeText}/{Assembly.GetEntryAssembly().GetName().Version})";

    /// <summary>
    /// Set only by RefreshStatus from the measured supply voltage.
    /// </summary>
    public bool Has24V
    {
        get => _has24V;
        set => SetProperty(ref _has24V, value);
    }

    #region UI Interaction

    /// <summary>
    /// Each read of this property builds a new DelegateCommand, and the same holds for every
    /// command below. The identity texts are refreshed first because StartRotation's speed limit
    /// and the firmware upload read ArticleNumberText and DeviceSerialNumberText. Has24V is true
    /// only for a voltage strictly between 21.6 and 26.4, which is 24 V plus or minus 10% as the
    /// warning states: 24.0 gives true and 26.4 gives false. The log line comes from a separate
    /// HasPowerSupplyAsync query rather than from this voltage.
    /// </summary>
    public ICommand RefreshStatus =>
        new DelegateCommand(async () =>
        {
            await UpdateDeviceInformation();
            var voltage = await _executionService.GetPowerSupplyValue(Device);
            if (voltage > 21.6 && voltage < 26.4)
            {
                Has24V = true;
            }
            else
            {
                Has24V = false;
            }

            if (await _executionService.HasPowerSupplyAsync(Device))
            {
                this.Log("24V Power Supply is available.");
            }
            else
            {
                var voltageStr = voltage.ToString("0.000");
                this.Log($"Warning! Supply voltage of {voltageStr}V is outside the specified range. Please connect a proper DC power supply with a voltage level of +24 V (+/- 10%) and a max. current of 6.3 A).");
            }
        });

    /// <summary>
    /// Refuses to act without a valid supply, logging and showing a warning; the same guard comes
    /// first in CloseClamp, StartHeating, StartRotation and RunScript. The third byte of the reply
    /// (index 2) is the status byte, translated through the status text table. A byte missing from
    /// the table is logged with its number, and a null reply is logged as No response.
    /// </summary>
    public ICommand OpenClamp => new DelegateCommand(
        async () =>
        {
            if (!await _executionService.HasPowerSupplyAsync(Device))
            {
                this.Log(
                    "Supply voltage outside specified range.Please connect a proper power supply(+24 Vdc, max. 6.3 A).");
                MessageBox.Show(
                    "Supply voltage outside specified range. Please connect a proper power supply (+24 Vdc, max. 6.3 A).",
                    "Invalid Voltage Level",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var result = await _executionService.OpenClamps(Device);

            string message;

            if (result != null)
            {
                message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                    ? TeleshakeAcUsbConstants.StatusByteText[result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                    : $"Unknown status byte: {result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
            }
            else
            {
                message = "No response";
            }

            this.Log($"Opening Clamps => Status Byte: {message}");
        });

    /// <summary>
    /// Mirror of OpenClamp: it sends the close request and logs the status byte the same way.
    /// </summary>
    public ICommand CloseClamp => new DelegateCommand(
        async () =>
        {
            

            if (!await _executionService.HasPowerSupplyAsync(Device))
            {
                this.Log(
                    "Supply voltage outside specified range.Please connect a proper power supply(+24 Vdc, max. 6.3 A).");
                MessageBox.Show(
                    "Supply voltage outside specified range. Please connect a proper power supply (+24 Vdc, max. 6.3 A).",
                    "Invalid Voltage Level",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var result = await _executionService.CloseClamps(Device);

            string message;

            if (result != null)
            {
                message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                    ? TeleshakeAcUsbConstants.StatusByteText[result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                    : $"Unknown status byte: {result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
            }
            else
            {
                message = "No response";
            }

            this.Log($"Closing Clamps => Status Byte: {message}");
        });

    /// <summary>
    /// The checks run in a fixed order. The raw text must parse, a start already in progress makes
    /// the press a no-op, the supply must be valid, and the value must lie within the STT
    /// parameter's limits. Only when all of them pass is the value stored as LastTargetTemperature
    /// and sent, so every rejection can roll back to the last accepted value.
    /// </summary>
    public ICommand StartHeating => new DelegateCommand(
        async () =>
        {
            // info: this evades the rare case that the binding is not set in time when pressing Enter
            // which can happen since the binding is updated only on textbox losing focus or enter press
            if (!this.TargetTemperatureIsValid())
            {
                this.TargetTemperature = this.LastTargetTemperature;
                // to update the updated value in the text box
                this.TargetTemperatureText = this.TargetTemperature.ToString();
                return;
            }

            // Guards against a second press while the first StartHeatingInternal call is still
            // awaited. Clearing it afterwards always runs, because StartHeatingInternal catches
            // its own exceptions.
            if (this._startHeatingIsExecuting)
            {
                return;
            }

            if (!await _executionService.HasPowerSupplyAsync(Device))
            {
                this.Log(
                    "Supply voltage outside specified range.Please connect a proper power supply(+24 Vdc, max. 6.3 A).");
                MessageBox.Show(
                    "Supply voltage outside specified range. Please connect a proper power supply (+24 Vdc, max. 6.3 A).",
                    "Invalid Voltage Level",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            
            // The limits are the Min and Max validators of the first STT parameter in
            // the command definitions, and Single throws unless each type appears exactly once.
            // For example, if the minimum payload were 4, entering 2 would show the warning and
            // put the last accepted value back into both the number and the text box.
            var validators = this._commandDefinitionService.CommandDefinitions["STT"].Parameters[0].Validators;
            var minTemperature = double.Parse(validators.Single(x => x.ValidatorType == $"{ValidatorType.Min}")
                .Payload);

            if (minTemperature > this.TargetTemperature)
            {
                MessageBox.Show(
                    $"The value you entered ({this.TargetTemperature}°C) is smaller than the minimal expected value ({minTemperature}°C).",
                    "Invalid Input Value",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                this.TargetTemperature = this.LastTargetTemperature;
                this.TargetTemperatureText = this.TargetTemperature.ToString(CultureInfo.CurrentCulture);
                return;
            }

            var maxTemperature = double.Parse(validators.Single(x => x.ValidatorType == $"{ValidatorType.Max}")
                .Payload);

            if (maxTemperature < this.TargetTemperature)
            {
                MessageBox.Show(
                    $"The value you entered ({this.TargetTemperature}°C) exceeds than the maximal expected value ({maxTemperature}°C).",
                    "Invalid Input Value",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                this.TargetTemperature = this.LastTargetTemperature;
                this.TargetTemperatureText = this.TargetTemperature.ToString(CultureInfo.CurrentCulture);
                return;
            }

            // The accepted value becomes the rollback value before it is sent, so a later invalid
            // entry returns to it.
            this._startHeatingIsExecuting = true;
            this.LastTargetTemperature = this.TargetTemperature;
            await this.StartHeatingInternal();
            this._startHeatingIsExecuting = false;
        });

    /// <summary>
    /// Uses the same comma-to-dot, invariant-culture parse as the TargetTemperatureText setter:
    /// 37,5 and 37.5 both pass, abc fails, and a null text also fails because the resulting
    /// exception is caught.
    /// </summary>
    private bool TargetTemperatureIsValid()
    {
        try
        {
            double.Parse(this.TargetTemperatureText.Replace(',', '.'), CultureInfo.InvariantCulture);
            return true;
        }
        catch 
        {
            return false;
        }
    }

    /// <summary>
    /// Same test for the rotation text. A fractional entry such as 1200.7 passes here and loses its
    /// fraction later in the TargetRotationText setter.
    /// </summary>
    private bool TargetRotationIsValid()
    {
        try
        {
            double.Parse(this.TargetRotationText.Replace(',', '.'), CultureInfo.InvariantCulture);
            return true;
        }
        catch 
        {
            return false;
        }
    }

    /// <summary>
    /// Asks for the heater state with a token that expires after COMMAND_TIMEOUT and sends the stop
    /// only if the heater reports enabled, so pressing stop on an idle heater sends no stop
    /// request.
    /// </summary>
    public ICommand StopHeating => new DelegateCommand(
        async () =>
        {
            var cts = new CancellationTokenSource(COMMAND_TIMEOUT);

            if (await _executionService.IsHeaterEnabled(Device, cts.Token))
            {
                await this.StopHeatingInternal();
            }
        });

    /// <summary>
    /// The awaited loop keeps running after the press until StopTemperatureMonitoring cancels its
    /// token.
    /// </summary>
    public ICommand StartTemperatureMonitoring => new DelegateCommand(
        async () =>
        {
            await this.StartTemperatureMonitoringInternal();
        });

    /// <summary>
    /// Synchronous: it cancels the loop's token and restores the monitoring and script-loading
    /// flags at once.
    /// </summary>
    public ICommand StopTemperatureMonitoring => new DelegateCommand(
        this.StopTemperatureMonitoringInternal);

    /// <summary>
    /// Empties both the full history and the displayed window, then redraws with updateData true so
    /// the series rereads its now empty source.
    /// </summary>
    public ICommand ClearTemperatureMonitoring => new DelegateCommand(
        () =>
        {
            this._temperatureValues.Clear();
            this.SensorTemperatureValuesDisplay.Clear();
            this.PlotModelTemperatureMeasurement.InvalidatePlot(true);
        });

    /// <summary>
    /// Accepts a comma or a dot as decimal separator and rounds to one decimal. For example, 37,46
    /// becomes 37.46 and then 37.5, both for TargetTemperature and for the stored text.
    /// </summary>
    public string TargetTemperatureText
    {
        get => this.targetTemperatureText;
        set
        {
            if (this.SetProperty(ref this.targetTemperatureText, value))
            {
                var rounded = Math.Round(double.Parse(this.targetTemperatureText.Replace(',', '.'), CultureInfo.InvariantCulture), 1);
                this.TargetTemperature = rounded;
                this.targetTemperatureText = rounded.ToString();
            }
        }
    }

    /// <summary>
    /// Parses with a comma or a dot and drops the fraction instead of rounding: 1200,7 becomes
    /// 1200.7 and then 1200. Unlike the temperature text, the stored text is not rewritten.
    /// </summary>
    public string TargetRotationText
    {
        get => this.targetRotationText;
        set
        {
            if (this.SetProperty(ref this.targetRotationText, value))
            {
                var parsed = double.Parse(this.targetRotationText.Replace(',', '.'), CultureInfo.InvariantCulture);
                this.TargetRotation = (short)Math.Truncate(parsed);
            }
        }
    }

    public string FirmwareVersionText
    {
        get => this.firmwareVersionText;
        set => this.SetProperty(ref this.firmwareVersionText, value);
    }

    public string ArticleNumberText
    {
        get => this.articleNumberText;
        set => this.SetProperty(ref this.articleNumberText, value);
    }

    public string DeviceSerialNumberText
    {
        get => this.deviceSerialNumberText;
        set => this.SetProperty(ref this.deviceSerialNumberText, value);
    }

    public string DeviceTypeText
    {
        get => this.deviceTypeText;
        set => this.SetProperty(ref this.deviceTypeText, value);
    }

    /// <summary>
    /// Version of the entry assembly, the same value that ends ExpertTabHeader.
    /// </summary>
    public string SoftwareVersionText => Assembly.GetEntryAssembly().GetName().Version.ToString();

    #endregion

    #region Temperature Control Tab

    /// <summary>
    /// Changes smaller than _targetTemperatureThreshold are dropped before SetProperty. Once the
    /// plot exists, the keyed axis gets a single extra gridline at the new value, and
    /// InvalidatePlot(false) redraws without rereading data because only the gridline moved. During
    /// construction the plot is still null, so SetupTemperaturePlotModel places the first gridline
    /// itself.
    /// </summary>
    public double TargetTemperature
    {
        get => this._targetTemperature;
        set
        {
            if (Math.Abs(this._targetTemperature - value) < this._targetTemperatureThreshold)
            {
                return;
            }

            if (this.SetProperty(ref this._targetTemperature, value))
            {
                if (this.PlotModelTemperatureMeasurement is not null)
                {
                    this.PlotModelTemperatureMeasurement.GetAxis(AXIS_WITH_TARGET_TEMPERATURE_GRIDLINE).ExtraGridlines =
                        [value];
                    this.PlotModelTemperatureMeasurement.InvalidatePlot(false);
                }
            }
        }
    }

    public PlotModel PlotModelTemperatureMeasurement
    {
        get => this._plotModelTemperatureMeasurement;
        set => this.SetProperty(ref this._plotModelTemperatureMeasurement, value);
    }

    /// <summary>
    /// Saves the full history rather than the displayed window, labelled Temperature and tagged
    /// with the device's ShortName.
    /// </summary>
    public ICommand SaveTemperatureMonitoringData => new DelegateCommand(
        () => { this._temperatureValues.SaveChartDataToFile("Temperature", this.Device.ShortName); });

    #endregion

    #region Rotation Control Tab

    /// <summary>
    /// Follows the same order of checks as StartHeating, but the limits come from code. Negative
    /// speeds are rejected, and the maximum is looked up by ArticleNumberText, which RefreshStatus
    /// fills through UpdateDeviceInformation.
    /// </summary>
    public ICommand StartRotation => new DelegateCommand(
        async () =>
        {
            // info: this evades the rare case that the binding is not set in time when pressing Enter
            // which can happen since the binding is updated only on textbox losing focus or enter press
            if (!this.TargetRotationIsValid())
            {
                this.TargetRotation = this.LastTargetRotation;
                this.TargetRotationText = this.TargetRotation.ToString();
                return;
            }

            if (this._startShakingIsExecuting)
            {
                return;
            }

            if (!await _executionService.HasPowerSupplyAsync(Device))
            {
                this.Log(
                    "Supply voltage outside specified range.Please connect a proper power supply(+24 Vdc, max. 6.3 A).");
                MessageBox.Show(
                    "Supply voltage outside specified range. Please connect a proper power supply (+24 Vdc, max. 6.3 A).",
                    "Invalid Voltage Level",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The direction is taken from the bound radio state at the moment of the press.
            await this._executionService.SetRotationDirection(Device, this.RotationDirectionClockwise);
            
            short minRotation = 0;

            if (minRotation > this.TargetRotation)
            {
                MessageBox.Show(
                    $"The value you entered ({TargetRotation} RPM) is smaller than the minimal expected value ({minRotation} RPM).",
                    "Invalid Input Value",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                this.TargetRotation = this.LastTargetRotation;
                this.TargetRotationText = this.TargetRotation.ToString();
                return;
            }

            // Example: if the table held 1500 for the current article number, 1800 RPM would be
            // rejected and 1500 accepted, since only values above the maximum fail.
            if (TeleshakeAcUsbConstants.MaxRPMPerDevice.ContainsKey(this.ArticleNumberText))
            {
                var maxRotation = TeleshakeAcUsbConstants.MaxRPMPerDevice[this.ArticleNumberText];

                if (maxRotation < this.TargetRotation)
                {
                    MessageBox.Show(
                        $"The value you entered ({TargetRotation} RPM) exceeds than the maximal expected value ({maxRotation} RPM).",
                        "Invalid Input Value",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    this.TargetRotation = this.LastTargetRotation;
                    this.TargetRotationText = this.TargetRotation.ToString();
                    return;
                }
            }
            else
            {
                MessageBox.Show(
                    "An incorrect device configuration has been detected (\"invalid article number\") and the rotation feature remains disabled. \nPlease contact the manufacturer for further assistance and report this warning note.",
                    "Warning!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The rollback value is updated before sending. The guard is cleared afterwards, which
            // always runs because StartRotationInternal catches its own exceptions.
            this._startShakingIsExecuting = true;
            this.LastTargetRotation = this.TargetRotation;
            await this.StartRotationInternal();
            this._startShakingIsExecuting = false;
        });

    /// <summary>
    /// Shaker counterpart of StopHeating: the stop is sent only if the shaker reports enabled
    /// within COMMAND_TIMEOUT.
    /// </summary>
    public ICommand StopRotation => new DelegateCommand(
        async () =>
        {
            var cts = new CancellationTokenSource(COMMAND_TIMEOUT);

            if (await _executionService.IsShakerEnabled(Device, cts.Token))
            {
                await this.StopRotationInternal();
            }
        });

    /// <summary>
    /// Runs the rotation polling loop until StopRotationMonitoring cancels it.
    /// </summary>
    public ICommand StartRotationMonitoring => new DelegateCommand(
        async () =>
        {
            await this.StartRotationMonitoringInternal();
        });

    public ICommand StopRotationMonitoring => new DelegateCommand(
        this.StopRotationMonitoringInternal);

    /// <summary>
    /// Empties the rotation history and its window, then redraws with updateData true.
    /// </summary>
    public ICommand ClearRotationMonitoring => new DelegateCommand(
        () =>
        {
            this._shakerRotationValues.Clear();
            this.ShakerRotationValuesDisplay.Clear();
            this.PlotModelRotationMeasurement.InvalidatePlot(true);
        });

    /// <summary>
    /// Saves the full rotation history, labelled Rotation and tagged with the device's ShortName.
    /// </summary>
    public ICommand SaveRotationMonitoringData => new DelegateCommand(
        () => { this._shakerRotationValues.SaveChartDataToFile("Rotation", this.Device.ShortName); });

    public PlotModel PlotModelRotationMeasurement
    {
        get => this._plotModelRotationMeasurement;
        set => this.SetProperty(ref this._plotModelRotationMeasurement, value);
    }

    /// <summary>
    /// Narrows every value to short before storing; an int input has no fraction, so Math.Round
    /// changes nothing. Only a redraw happens here. The target gridline on the rotation axis moves
    /// when StartRotationInternal rebuilds the plot model.
    /// </summary>
    public int TargetRotation
    {
        get => _targetRotation;
        set
        {
            short editedValue = (short)Math.Round((double)value);
            
            if (SetProperty(ref _targetRotation, editedValue))
            {
                if (PlotModelRotationMeasurement is not null)
                {
                    PlotModelRotationMeasurement.InvalidatePlot(true);
                }
            }
        }
    }

    /// <summary>
    /// Set from config.RotationDeviation in the constructor. SetupRotationDeviation multiplies it
    /// by the target speed.
    /// </summary>
    public double TargetRotationDeviation
    {
        get => _targetRotationDeviation;
        set => SetProperty(ref _targetRotationDeviation, value);
    }

    /// <summary>
    /// A change takes effect on the next reading, because the display is refilled only inside
    /// EvaluateShakerResponse.
    /// </summary>
    public int RotationDisplayAmount
    {
        get => this._rotationDisplayAmount;
        set => this.SetProperty(ref this._rotationDisplayAmount, value);
    }

    #endregion

    #region Script Control tab

    /// <summary>
    /// Every assignment, including the empty text the monitoring loops write, recomputes
    /// RunScriptEnabled: a non-empty script enables running only while no monitoring is active.
    /// </summary>
    public string ScriptText
    {
        get => this._scriptText;
        set
        {
            this.SetProperty(ref this._scriptText, value);
            this.RunScriptEnabled = !string.IsNullOrEmpty(this.ScriptText) && !this.MonitoringIsRunning;
        }
    }

    #endregion

    #region Firmware Tab

    /// <summary>
    /// The map entry for this Device.Path is dropped before the new value is checked. A value of
    /// the wrong size, or one that cannot be converted, therefore leaves the device with no
    /// password rather than the old one. Only a conversion yielding exactly 8 bytes is stored. The
    /// update key and the firmware upload use the same slot.
    /// </summary>
    public string DevicePassword
    {
        get => _devicePassword;
        set
        {
            SetProperty(ref _devicePassword, value);

            // Slot must be free before setting any new password
            this._passwordService.PasswordMap.Remove(this.Device.Path);

            try
            {
                var passwordBytes = this._devicePassword.StringToByteArray();
                if (passwordBytes.Length == TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_PASSWORD_PARAMETER_LENGTH)
                {
                    // Insert new password 8 byte length for command password
                    this._passwordService.PasswordMap.Add(this.Device.Path, passwordBytes);
                }
                else
                {
                    Log("Password must consist of 8 bytes !");
                }
            }
            catch (Exception)
            {
                Log($"Can not set password!{Environment.NewLine}");
            }
        }
    }

    /// <summary>
    /// Re-raises UpdateFirmwareIsEnabled because that derived property reads this flag.
    /// </summary>
    public bool IsUpdateEnabled
    {
        get => this._isUpdateEnabled;
        set
        {
            this.SetProperty(ref this._isUpdateEnabled, value);
            this.RaisePropertyChanged(nameof(UpdateFirmwareIsEnabled));
        }
    }

    /// <summary>
    /// Works like DevicePassword but needs exactly 20 bytes. Both share the Device.Path slot, so
    /// entering an update key discards a stored password and the other way round.
    /// </summary>
    public string UpdateKey
    {
        get => this._updateKey;
        set
        {
            this.SetProperty(ref this._updateKey, value);

            // Slot must be free before setting any new password
            this._passwordService.PasswordMap.Remove(this.Device.Path);

            try
            {
                var updateKeyBytes = this._updateKey.StringToByteArray();
                if (updateKeyBytes.Length == 20)
                {
                    // Insert new update key 20 byte length for command password
                    this._passwordService.PasswordMap.Add(this.Device.Path, updateKeyBytes);
                }
                else
                {
                    this.Log("Password must consist of 20 bytes !");
                }
            }
            catch (Exception)
            {
                this.Log($"Can not set password!{Environment.NewLine}");
            }
        }
    }

    /// <summary>
    /// Resolves the file relative to the folder of the executing assembly rather than the current
    /// directory, combined with the configured folder and file name. Assigning ScriptText also
    /// recomputes RunScriptEnabled.
    /// </summary>
    public ICommand LoadDefaultScript => new DelegateCommand(
        () =>
        {
            var scriptPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                this._config.DefaultScriptDirectoryPath,
                this._config.DefaultScriptFileName);

            if (File.Exists(scriptPath))
            {
                this.ScriptText = File.ReadAllText(scriptPath);
                return;
            }

            MessageBox.Show(
                $"{this._config.DefaultScriptFileName} could not be found.",
                "File not found",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        });

    /// <summary>
    /// Opens in the configured script folder. A cancelled dialog leaves the current script
    /// unchanged.
    /// </summary>
    public ICommand LoadCustomScript => new DelegateCommand(
        () =>
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    this._config.DefaultScriptDirectoryPath)
            };

            if (openFileDialog.ShowDialog() == true)
            {
                this.ScriptText = File.ReadAllText(openFileDialog.FileName);
            }
        });

    /// <summary>
    /// Checks the supply and the text, then loads the JSON script with a fresh token and runs it
    /// with the controls locked. A load failure or any exception stops heater, shaker and
    /// positioner through BreakScriptOnError, and the exception path also unlocks the controls.
    /// </summary>
    public ICommand RunScript => new DelegateCommand(
        async () =>
        {
            try
            {
                if (!await _executionService.HasPowerSupplyAsync(Device))
                {
                    this.Log(
                        "Supply voltage outside specified range.Please connect a proper power supply(+24 Vdc, max. 6.3 A).");
                    MessageBox.Show(
                        "Supply voltage outside specified range. Please connect a proper power supply (+24 Vdc, max. 6.3 A).",
                        "Invalid Voltage Level",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(this.ScriptText))
                {
                    return;
                }

                // The previous script token is cancelled before it is replaced, so an older script
                // still holding it is told to stop. The new token goes to LoadJsonScript, which is
                // how StopScript reaches the loaded script.
                this._ctsRunScript.Cancel();
                this._ctsRunScript = new CancellationTokenSource();
                var scriptResponse = await this._scriptFactory.LoadJsonScript(this.ScriptText, _ctsRunScript.Token, this.Device);

                if (!scriptResponse.Result.Success)
                {
                    await this.BreakScriptOnError(scriptResponse.Result.Message);
                    return;
                }

                if (scriptResponse.Script is not null)
                {
                    // Progress<double> captures the UI thread's synchronization context here, so
                    // its callback can set the bound ExecutionProgress safely from script
                    // execution.
                    var progress = new Progress<double>(
                        value => { ExecutionProgress = value; }
                    );

                    // The controls are locked before the await and unlocked when it returns. If
                    // execution throws, the catch block below unlocks them.
                    this.EnableDisableControlsOnRunScript(true);
                    await this._scriptService.ExecuteScript(scriptResponse.Script, progress);

                    this.EnableDisableControlsOnRunScript(false);
                    this.Log("Script execution finished.");
                }
                else
                {
                    this.Log("Error: The script could not be executed. Check that it is available and formatted correctly.");
                }
            }
            catch (Exception ex)
            {
                await this.BreakScriptOnError(ex.Message);
                this.EnableDisableControlsOnRunScript(false);
            }
        });

    /// <summary>
    /// Single switch for all script-dependent UI state: true shows the progress bar, enables only
    /// Stop and disables loading, the monitoring tabs and the other controls, and false reverses
    /// each. RunScriptEnabled still passes through its setter, so it stays false after a script if
    /// monitoring is running.
    /// </summary>
    private void EnableDisableControlsOnRunScript(bool scriptIsRunning)
    {
        IsScriptRunning = scriptIsRunning;
        MonitoringTabsEnabled = !scriptIsRunning;
        LoadScriptEnabled = !scriptIsRunning;
        AreControlsEnabled = !scriptIsRunning;
        ProgressBarVisibility = scriptIsRunning ? Visibility.Visible : Visibility.Collapsed;
        RunScriptEnabled = !scriptIsRunning;
        StopScriptEnabled = scriptIsRunning;
    }

    /// <summary>
    /// Logs the message, then stops heater, shaker and positioner one after another, each only if
    /// it reports enabled. Each subsystem gets its own COMMAND_TIMEOUT token, so a slow answer from
    /// one does not use up the time left for the next.
    /// </summary>
    private async Task BreakScriptOnError(string message)
    {
        this.Log($"Error executing script: {message}");

        var ctsHeating = new CancellationTokenSource(COMMAND_TIMEOUT);
        if (await _executionService.IsHeaterEnabled(Device, ctsHeating.Token))
        {
            await this._executionService.StopHeating(Device, ctsHeating.Token);
        }

        var ctsShaking = new CancellationTokenSource(COMMAND_TIMEOUT);
        if (await _executionService.IsShakerEnabled(Device, ctsShaking.Token))
        {
            await this._executionService.StopRotation(Device, ctsShaking.Token);
        }

        var ctsPositioning = new CancellationTokenSource(COMMAND_TIMEOUT);
        if (await _executionService.IsPositionerEnabled(Device, ctsPositioning.Token))
        {
            await this._executionService.StopPositioner(Device, ctsPositioning.Token);
        }
    }

    /// <summary>
    /// Cancels the script, rotation and heating tokens first so that operations awaiting them end,
    /// then stops each subsystem that still reports enabled. Heater and shaker go through
    /// StopHeatingInternal and StopRotationInternal, which also update IsHeating and IsRotating.
    /// The progress bar is hidden here, while the other controls are unlocked by RunScript once
    /// ExecuteScript returns or throws.
    /// </summary>
    public ICommand StopScript => new DelegateCommand(
        async () =>
        {
            this.Log("Stopping the Script...");
            this._ctsRunScript.Cancel();
            this._ctsRotation.Cancel();
            this._ctsHeating.Cancel();

            var ctsHeating = new CancellationTokenSource(COMMAND_TIMEOUT);
            if (await _executionService.IsHeaterEnabled(Device, ctsHeating.Token))
            {
                await this.StopHeatingInternal();
            }

            var ctsShaking = new CancellationTokenSource(COMMAND_TIMEOUT);
            if (await _executionService.IsShakerEnabled(Device, ctsShaking.Token))
            {
                await this.StopRotationInternal();
            }

            var ctsPositioning = new CancellationTokenSource(COMMAND_TIMEOUT);
            if (await _executionService.IsPositionerEnabled(Device, ctsPositioning.Token))
            {
                await this._executionService.StopPositioner(Device, ctsPositioning.Token);
            }

            this.ProgressBarVisibility = Visibility.Collapsed;
        });

    public ICommand ShowUpdateKeyInfo => new DelegateCommand(() =>
    {
        MessageBox.Show(
            "To update the firmware of the device, please request the necessary update key from the manufacturer.",
            "Info",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    });

    public bool IsUpdatingFirmware
    {
        get => this._isUpdatingFirmware;
        set => this.SetProperty(ref this._isUpdatingFirmware, value);
    }

    /// <summary>
    /// Disables the update button, parses the serial number and lets the user pick a .fw file. It
    /// then derives the device key from the serial and places it in this device's password slot,
    /// reads the file and uploads it to system flash under a timestamped name. Finally it frees the
    /// slot, reports the result and sends SRS. The button is enabled again when the serial cannot
    /// be parsed, the dialog is cancelled, the file is no .fw file or it cannot be read.
    /// </summary>
    public ICommand UploadFirmwareUpdateFile => new DelegateCommand(
        async () =>
        {
            this.IsUpdateEnabled = false;
            uint serial = 0;
            bool fail = false;

            try
            {
                // DeviceSerialNumberText stays empty until UpdateDeviceInformation has run, so
                // parsing fails here until RefreshStatus has been used.
                serial = uint.Parse(DeviceSerialNumberText);
            }
            catch (Exception)
            {
                fail = true;
                this.Log("Could not read serial number");
            }

            if (fail)
            {
                this.IsUpdateEnabled = true;
                return;
            }

            var openFileDialog = new OpenFileDialog { Filter = "Velora Firmware Update (*.fw)|*.fw" };

            if (openFileDialog.ShowDialog() == true)
            {
                // A name typed into the dialog can bypass the filter, so the chosen name is
                // checked for .fw again.
                if (openFileDialog.FileName.Contains(".fw"))
                {
                    // The key is computed from the numeric serial and goes into the same
                    // Device.Path slot that DevicePassword and UpdateKey use. It is removed again
                    // once the upload call returns.
                    var devKey = this._passwordService.GetDevKey(serial); // Create deviceKey temporalByPass

                    this._passwordService.PasswordMap[this.Device.Path] = devKey;

                    if (this._passwordService.PasswordMap.ContainsKey(this.Device.Path))
                    {
                        // The target name carries a timestamp down to the second, so repeated
                        // uploads get different names.
                        FileItem softwareUpdateFileItem =
                            new FileItem($"/FirmwareUpdate{DateTime.Now:yyyyMMddHHmmss}.fw");

                        fail = false;
                        try
                        {
                            softwareUpdateFileItem.Bytes = File.ReadAllBytes(openFileDialog.FileName);
                        }
                        catch
                        {
                            fail = true;
                            this.Log("Could not read file");
                        }

                        if (fail)
                        {
                            this.IsUpdateEnabled = true;
                            return;
                        }

                        // One token covers both the upload and the SRS request and cancels itself
                        // after 180000 ms, that is three minutes.
                        CancellationTokenSource cts = new CancellationTokenSource();
                        cts.CancelAfter(180000);
                        this.Log("Starting Firmware update, please wait...");
                        this.IsUpdatingFirmware = true;
                        var firmwareUpdateResponse = await this._fileService.UploadFileSystemItem(
                            this.Device,
                            softwareUpdateFileItem,
                            StorageLocation.Flash,
                            cts.Token);

                        // The key is removed whether the upload succeeded or failed. SRS is sent
                        // afterwards in either case, once the user has closed the notice.
                        this._passwordService.PasswordMap.Remove(this.Device.Path);

                        var firmwareUpdateResult =
                            firmwareUpdateResponse ? "succeeded" : "failed";
                        this.IsUpdatingFirmware = false;
                        var msg = $"Firmware file upload {firmwareUpdateResult}.";
                        this.Log(msg);

                        MessageBox.Show($"{msg} Your device will be rebooted.", "Info", MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        await this._executionService.ExecuteAsync(Device, "SRS", string.Empty, cts.Token, 0);
                    }
                    else
                    {
                        MessageBox.Show(
                            "Could not compute the device key !",
                            "Device key needed",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(
                        "Please choose a .fw file type !",
                        "Wrong File Type",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    this.IsUpdateEnabled = true;
                }
            }
            else
            {
                this.IsUpdateEnabled = true;
            }
        });

    /// <summary>
    /// Empties LogMessages only; ErrorMessages is left as it is.
    /// </summary>
    public ICommand ClearLog => new DelegateCommand(
        () =>
        {
            this.LogMessages.Clear();
        });

    #endregion

    /// <summary>
    /// Initial UI state: the progress bar is hidden and every control group is enabled until a
    /// script runs.
    /// </summary>
    private Visibility _progressBarVisibility = Visibility.Collapsed;
    private bool _areControlsEnabled = true;
    private bool _loadScriptEnabled = true;
    private bool _monitoringTabsEnabled = true;

    /// <summary>
    /// Caches the three command byte arrays, then applies the configured defaults through the
    /// public setters so the usual rounding and narrowing take place. The plots are built last so
    /// their target gridlines start at those defaults. The texts are written with a dot because
    /// their setters parse with the invariant culture, so a default formatted as 37,5 in the
    /// current culture becomes 37.5. Service messages are forwarded to Log only when the matching
    /// config switch is on.
    /// </summary>
    public DeviceViewModel(
        UsbDevice device,
        IConfig config,
        IDeviceStatusService deviceStatusService,
        IExecutionService executionService,
        IScriptService scriptService,
        IScriptFactory scriptFactory,
        IFileService fileService,
        IPasswordService passwordService,
        ICommandDefinitionService commandDefinitionService,
        IMessageTransformationService messageTransformationService,
        IEventAggregator eventAggregator)
    {
        this._config = config;
        this._deviceStatusService = deviceStatusService;
        this._executionService = executionService;
        this._scriptService = scriptService;
        this._scriptFactory = scriptFactory;
        this._fileService = fileService;
        this._passwordService = passwordService;
        this._commandDefinitionService = commandDefinitionService;
        this._messageTransformationService = messageTransformationService;
        this._eventAggregator = eventAggregator;

        this._cmd_RSR = this._commandDefinitionService.CommandDefinitions["RSR"].CommandBytes;
        this._cmd_ASE = this._commandDefinitionService.CommandDefinitions["ASE"].CommandBytes;
        this._cmd_RAT = this._commandDefinitionService.CommandDefinitions["RAT"].CommandBytes;

        this.Device = device;

        // The rollback values start at the defaults, so the first rejected entry returns to them.
        this.TargetTemperature = config.DefaultStartTemperature;
        this.LastTargetTemperature = config.DefaultStartTemperature;
        this.TargetTemperatureText = config.DefaultStartTemperature.ToString().Replace(',', '.');

        this.TargetRotation = config.DefaultRotation;
        this.TargetRotationText = config.DefaultRotation.ToString().Replace(",", ".");
        this.LastTargetRotation = config.DefaultRotation;
        this.TargetRotationDeviation = config.RotationDeviation;

        if (this._config.ShowExecutionServiceMessages)
        {
            this._executionService.MessageHandler += (_, e) => { this.Log(e.Message); };
        }

        if (this._config.ShowScriptServiceMessages)
        {
            this._scriptService.MessageHandler += (_, e) => { this.Log(e.Message); };
        }

        // The rotation plot comes first, then the temperature plot with its left axis fixed from 0
        // to 135.
        SetupRotationView();
        SetupTemperaturePlotModel(0, 135);
    }

    /// <summary>
    /// Keeps the newest entry first: each message is stamped with the local time and inserted at
    /// index 0, and the last, oldest entry is removed once the count exceeds the configured limit.
    /// </summary>
    public void Log(string msg)
    {
        if (this.LogMessages.Count > this._config.NumberOfLogMessagesInDeviceView)
        {
            this.LogMessages.Remove(this.LogMessages.Last());
        }

        this.LogMessages.Insert(0, $"{DateTime.Now} {msg}");
    }
    
    /// <summary>
    /// Same stamping and capping as Log, applied to ErrorMessages.
    /// </summary>
    public void Error(string msg)
    {
        if (this.ErrorMessages.Count > this._config.NumberOfLogMessagesInDeviceView)
        {
            this.ErrorMessages.Remove(this.ErrorMessages.Last());
        }

        this.ErrorMessages.Insert(0, $"{DateTime.Now} {msg}");
    }
    
    /// <summary>
    /// Clearing first lets a caller show one fresh message on its own.
    /// </summary>
    public void Error(string msg, bool shouldClearBeforeWrite)
    {
        if (shouldClearBeforeWrite)
        {
            this.ErrorMessages.Clear();
        }

        this.Error(msg);
    }

    /// <summary>
    /// Sends the set point with a fresh heating token and logs it. If the heater already reports
    /// enabled, the method stops there, so a running heater receives only the new target. Otherwise
    /// IsHeating is set before the start request, which locks script running and firmware update,
    /// and the reply's status byte is logged. Every exception is caught and logged in short form.
    /// </summary>
    private async Task StartHeatingInternal()
    {
        try
        {
            this._ctsHeating = new CancellationTokenSource();
            await this._executionService.SetTargetTemperature(Device, this.TargetTemperature, this._ctsHeating.Token);
            this.Log($"Setting Target Temperature to {this.TargetTemperature} °C.");

            var cts = new CancellationTokenSource();

            if (await _executionService.IsHeaterEnabled(Device, cts.Token))
            {
                return;
            }

            this.IsHeating = true;

            var result = await _executionService.StartHeating(Device, this._ctsHeating.Token);

            string message;

            if (result != null)
            {
                message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                    ? TeleshakeAcUsbConstants.StatusByteText[result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                    : $"Unknown status byte: {result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
            }
            else
            {
                message = "No response";
            }

            this.Log($"Started Heating to Target Temperature {this.TargetTemperature} °C  => Status Byte: {message}");
        }
        catch (Exception ex)
        {
            this.Log($"Error in Start Heating: {ex.ToSimpleMessage()}");
        }
    }

    /// <summary>
    /// Cancels the heating token so pending heating calls end, then sends the stop with a separate
    /// token that expires after COMMAND_TIMEOUT, since the cancelled token cannot carry a new
    /// request. IsHeating is cleared after the reply is logged, whatever status byte came back.
    /// </summary>
    private async Task StopHeatingInternal()
    {
        this._ctsHeating.Cancel();

        var stopTokens = new CancellationTokenSource();
        stopTokens.CancelAfter(COMMAND_TIMEOUT);

        var result = await this._executionService.StopHeating(Device, stopTokens.Token);

        string message;

        if (result != null)
        {
            message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                ? TeleshakeAcUsbConstants.StatusByteText[result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                : $"Unknown status byte: {result.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
        }
        else
        {
            message = "No response";
        }

        this.Log($"Stopped Heating => Status Byte: {message}");
        this.IsHeating = false;
    }

    /// <summary>
    /// Cancelling ends the loop at its next check. Setting MonitoringIsRunning to false re-raises
    /// firmware enablement.
    /// </summary>
    private void StopTemperatureMonitoringInternal()
    {
        this._ctsTemperatureMonitoring.Cancel();
        this.MonitoringIsRunning = false;
        this.LoadScriptEnabled = true;
    }

    /// <summary>
    /// Switches to tab 1 and polls until its token is cancelled. Each pass clears the script and
    /// marks monitoring as running, which keeps script runs off, then requests a RAT reading with
    /// parameter 0 and plots it. The wait between passes does not take the token, so a stop is
    /// noticed once the current wait ends. Exceptions, including the cancellation of a pending
    /// request, are logged, the wait follows either way, and the loop condition then decides
    /// whether to go on.
    /// </summary>
    private async Task StartTemperatureMonitoringInternal()
    {
        this.SelectedTab = 1;
        this._ctsTemperatureMonitoring = new CancellationTokenSource();

        while (!this._ctsTemperatureMonitoring.IsCancellationRequested)
        {
            try
            {
                this.ScriptText = string.Empty;
                this.MonitoringIsRunning = true;
                this.LoadScriptEnabled = false;

                var response = await this._executionService.ExecuteAsync(Device, "RAT", "0", this._ctsTemperatureMonitoring.Token, 1000);

                this.EvaluateTemperatureResponse(response, this._temperatureValues, this.SensorTemperatureValuesDisplay);
            }
            catch (Exception exception)
            {
                this.Log($"{exception}");
            }
            await Task.Delay(TemperatureCheckIntervalInSeconds * 1000);
        }
    }

    /// <summary>
    /// Ignores replies whose command bytes are not RAT. The last space-separated token of the
    /// beautified reply is parsed and rounded to two decimals, so a final token of 37.456 gives
    /// 37.46. The point gets the current time and the next index. The display is then refilled with
    /// the newest MaxNumberOfTemperatureValues points: with 500 stored and a limit of 300, indices
    /// 200 to 499 are shown.
    /// </summary>
    private void EvaluateTemperatureResponse(
        IResponse response,
        List<ChartValue> temperatureValues,
        ObservableCollection<ChartValue> sensorTemperatureValuesDisplay)
    {
        if (response.Command.SequenceEqual(this._cmd_RAT))
        {
            var lastValue = this._messageTransformationService.BeautifyResponse(response, true).Split(' ').Last();
            double temp = Math.Round(double.Parse(lastValue), 2);
            temperatureValues.Add(new ChartValue(
                new Tuple<DateTime, double, double>(DateTime.Now, temperatureValues.Count, temp)));

            sensorTemperatureValuesDisplay.Clear();
            sensorTemperatureValuesDisplay.AddRange(
                temperatureValues.TakeLast(_config.MaxNumberOfTemperatureValues));

            this.PlotModelTemperatureMeasurement.InvalidatePlot(true);
        }
    }

    /// <summary>
    /// Builds a fresh model with a left value axis from min to max, a titled bottom axis and hidden
    /// right and top axes, and binds one line series to SensorTemperatureValuesDisplay. The left
    /// axis carries the key the TargetTemperature setter uses and starts with one dotted gridline
    /// at the current target. Only the left and bottom edges get a border, from the thickness 1, 0,
    /// 0, 1.
    /// </summary>
    private void SetupTemperaturePlotModel(double min, double max)
    {
        var temperatureModel = new PlotModel()
        {
            PlotAreaBorderThickness = new OxyThickness(1, 0, 0, 1)
        };

        var axisColor = Constants.OXY_COLORS.SELNOVIK_BLUE;
        temperatureModel.PlotAreaBorderColor = axisColor;

        temperatureModel.Axes.Add(
            new LinearAxis
            {
                Key = AXIS_WITH_TARGET_TEMPERATURE_GRIDLINE,
                TextColor = axisColor,
                TicklineColor = axisColor,
                AxislineColor = axisColor,
                Minimum = min,
                Maximum = max,
                Position = AxisPosition.Left,
                ExtraGridlines = [this.TargetTemperature],
                ExtraGridlineColor = Constants.OXY_COLORS.SELNOVIK_SILVER,
                ExtraGridlineStyle = LineStyle.Dot,
                Title = "Temperature [°C]",
                AxisTitleDistance = 6,
            });

        temperatureModel.Axes.Add(new LinearAxis
        {
            TextColor = axisColor,
            TicklineColor = axisColor,
            AxislineColor = axisColor,
            Position = AxisPosition.Bottom,
            Title = "Time [s]",
        });

        temperatureModel.Axes.Add(new LinearAxis()
        {
            Position = AxisPosition.Right,
            IsAxisVisible = false,
        });

        temperatureModel.Axes.Add(new LinearAxis()
        {
            Position = AxisPosition.Top,
            IsAxisVisible = false,
        });

        temperatureModel.Series.Add(
            new LineSeries()
            {
                ItemsSource = this.SensorTemperatureValuesDisplay,
                StrokeThickness = 1.0,
                LineStyle = LineStyle.Solid,
                MarkerSize = 1.7,
                MarkerFill = Constants.OXY_COLORS.SELNOVIK_RED,
                MarkerType = MarkerType.Circle,
                Color = Constants.OXY_COLORS.SELNOVIK_RED,
            });

        this.PlotModelTemperatureMeasurement = temperatureModel;
    }

    /// <summary>
    /// Updates the deviation band first, then builds the rotation model. The value axis shows 0 to
    /// the configured MaxRotationAxisThreshold and cannot be panned or zoomed outside 0 to 3200.
    /// Its dotted gridline is fixed at TargetRotation when the model is built. The bottom axis
    /// starts at 0 with steps of at least 1, and the single series is bound to
    /// ShakerRotationValuesDisplay.
    /// </summary>
    private void SetupRotationPlotModel(double limit)
    {
        this.SetupRotationDeviation();

        var rotationModel = new PlotModel()
        {
            PlotAreaBorderThickness = new OxyThickness(1, 0, 0, 1)
        };
        var axisColor = Constants.OXY_COLORS.SELNOVIK_BLUE;
        rotationModel.PlotAreaBorderColor = axisColor;

        rotationModel.Axes.Add(
            new LinearAxis
            {
                TextColor = axisColor,
                TicklineColor = axisColor,
                AxislineColor = axisColor,
                Minimum = 0,
                Maximum = this._config.MaxRotationAxisThreshold,
                AbsoluteMinimum = 0,
                AbsoluteMaximum = 3200,
                Position = AxisPosition.Left,
                ExtraGridlines = [this.TargetRotation],
                ExtraGridlineColor = Constants.OXY_COLORS.SELNOVIK_SILVER,
                ExtraGridlineStyle = LineStyle.Dot,
                Title = "Rotations Per Minute [RPM]",
                AxisTitleDistance = 10,
            });

        rotationModel.Axes.Add(new LinearAxis
        {
            TextColor = axisColor,
            TicklineColor = axisColor,
            AxislineColor = axisColor,
            Position = AxisPosition.Bottom,
            AbsoluteMinimum = 0,
            MinimumMajorStep = 1,
            MinorTickSize = 1,
            Title = "Time [s]",
        });

        rotationModel.Axes.Add(new LinearAxis()
        {
            Position = AxisPosition.Right,
            IsAxisVisible = false,
        });

        rotationModel.Axes.Add(new LinearAxis()
        {
            Position = AxisPosition.Top,
            IsAxisVisible = false,
        });

        rotationModel.Series.Add(
            new LineSeries()
            {
                ItemsSource = this.ShakerRotationValuesDisplay,
                MarkerType = MarkerType.Circle,
                MarkerSize = 1.5,
                MarkerFill = Constants.OXY_COLORS.SELNOVIK_RED,
                Color = Constants.OXY_COLORS.SELNOVIK_RED,
            });

        this.PlotModelRotationMeasurement = rotationModel;
    }
    
    /// <summary>
    /// Rebuilds the model and forces a redraw. StartRotationInternal calls it before every start so
    /// the gridline follows the new target.
    /// </summary>
    private void SetupRotationView()
    {
        this.SetupRotationPlotModel(this.TargetRotation);
        this.PlotModelRotationMeasurement.InvalidatePlot(true);
    }

    /// <summary>
    /// Builds a band of the target speed plus or minus the deviation fraction and widens the stored
    /// band to include it, treating a stored minimum of 0 as unset. Example: target 1000 with
    /// fraction 0.05 gives 950 to 1050. A later target of 800 gives 760 to 840, so the minimum
    /// becomes 760 and the maximum stays 1050.
    /// </summary>
    private void SetupRotationDeviation()
    {
        double rotationDeviation = this.TargetRotation * this.TargetRotationDeviation;

        var minRotationValue = this.TargetRotation - rotationDeviation;
        this._minRotationDeviation = minRotationValue < this._minRotationDeviation || this._minRotationDeviation == 0
            ? minRotationValue
            : this._minRotationDeviation;

        var maxRotationValue = this.TargetRotation + rotationDeviation;
        this._maxRotationDeviation = this._maxRotationDeviation < maxRotationValue
            ? maxRotationValue
            : this._maxRotationDeviation;
    }

    /// <summary>
    /// Rebuilds the plot, logs and sends the new target speed without a token.
    /// </summary>
    private async Task StartRotationInternal()
    {
        try
        {
            this.SetupRotationView();

            this.Log($"Setting Target Rotation on Device {this.Device} to {this.TargetRotation} RPM");
            var responseSSR = await this._executionService.SetTargetRotation(Device, this.TargetRotation);

            // A shaker that already runs receives only the new speed. The status log, the clamp
            // handling and the start below are skipped.
            if (await _executionService.IsShakerEnabled(Device,
                    new CancellationTokenSource(COMMAND_TIMEOUT).Token))
            {
                return;
            }
            
            string message;

            if (responseSSR != null)
            {
                message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(responseSSR.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                    ? TeleshakeAcUsbConstants.StatusByteText[responseSSR.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                    : $"Unknown status byte: {responseSSR.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
            }
            else
            {
                message = "No response";
            }

            this.Log($"Set RPM => Status Byte: {message}");

            // IsRotating decides whether a start is needed. It is set before the start request, so
            // the script and firmware controls lock while the request is in flight.
            if (!this.IsRotating)
            {
                this._ctsRotation = new CancellationTokenSource();

                this.Log($"Reading Clamp Status on Device {this.Device}");
                // Starting requires closed clamps. An error status aborts, and an open clamp is
                // closed first and must then report Closed.
                var clampStatus = await this._executionService.GetClampStatus(Device, this._ctsClamping.Token);

                if (clampStatus is ClampStatus.Error)
                {
                    this.Log($"Invalid Clamp Status '{clampStatus}' on Device {this.Device} ! Operation cancelled !");
                    return;
                }

                if (clampStatus is ClampStatus.Open)
                {
                    this.Log($"Close Clamp on Device {this.Device}");
                    var clampStatusToggled = await this._executionService.ToggleClampStatus(Device, true, this._ctsClamping.Token);

                    if (clampStatusToggled is not ClampStatus.Closed)
                    {
                        this.Log($"Invalid Clamp Status '{clampStatusToggled}' on Device {this.Device} ! Operation cancelled !");
                        return;
                    }
                }

                this.IsRotating = true;

                var response = await this._executionService.StartRotation(Device, this._ctsRotation.Token);

                if (response != null)
                {
                    message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                        ? TeleshakeAcUsbConstants.StatusByteText[response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                        : $"Unknown status byte: {response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
                }
                else
                {
                    message = "No response";
                }

                this.Log($"Start Shaking on Device {this.Device} => Status Byte: {message}");

                // Waits 3000 ms after the start request before returning, which keeps
                // StartRotation's guard set for that time.
                await Task.Delay(3000);
            }
        }
        catch (OperationCanceledException)
        {
            this.Log("Stopped Shaker Rotation Task");
        }
        catch (Exception exception)
        {
            this.Log($"{exception}");
        }
    }
    
    /// <summary>
    /// Cancels the rotation token, then sends ASE with parameter 0 under a COMMAND_TIMEOUT token
    /// and logs the status byte. IsRotating is cleared only if the reply is HIDCommandOk, echoes
    /// the ASE command bytes and carries 0 as its first value; any other reply leaves the flag set.
    /// Exceptions are logged rather than passed on.
    /// </summary>
    private async Task StopRotationInternal()
    {
        try
        {
            this._ctsRotation.Cancel();

            var ctsRotation = new CancellationTokenSource(COMMAND_TIMEOUT);

            string message;
            var response = await this._executionService.ExecuteAsync(Device, "ASE", "0", ctsRotation.Token, 0);

            if (response != null)
            {
                message = TeleshakeAcUsbConstants.StatusByteText.ContainsKey(response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX])
                    ? TeleshakeAcUsbConstants.StatusByteText[response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]]
                    : $"Unknown status byte: {response.Bytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX]}";
            }
            else
            {
                message = "No response";
            }

            this.Log($"Stopped Shaking on Device {this.Device} => Status Byte: {message}");

            if (response.MessageStatus == MessageStatus.HIDCommandOk && response.Command.SequenceEqual(_cmd_ASE) &&
                response.Values[0] == 0)
            {
                this.IsRotating = false;
            }
        }
        catch (Exception exception)
        {
            this.Log($"{exception}");
        }
    }

    /// <summary>
    /// Works like the temperature loop but switches to tab 2 and requests RSR without a parameter
    /// every RotationCheckIntervalInSeconds. After the loop ends, it enables the controls again and
    /// logs the finish.
    /// </summary>
    private async Task StartRotationMonitoringInternal()
    {
        this.SelectedTab = 2;
        this._ctsRotationMonitoring = new CancellationTokenSource();

        while (!this._ctsRotationMonitoring.IsCancellationRequested)
        {
            try
            {
                this.ScriptText = string.Empty;
                this.MonitoringIsRunning = true;
                this.LoadScriptEnabled = false;

                var response = await this._executionService.ExecuteAsync(Device, "RSR", string.Empty, this._ctsRotationMonitoring.Token, 1000);

                this.EvaluateShakerResponse(response);
            }
            catch (Exception exception)
            {
                this.Log($"{exception}");
            }
            await Task.Delay(RotationCheckIntervalInSeconds * 1000);
        }

        this.AreControlsEnabled = true;
        this.Log("Finished Rotation Rotation Check");
    }

    /// <summary>
    /// Ignores replies whose command bytes are not RSR. The first four value bytes are read as an
    /// Int32 in the machine's byte order; on a little-endian machine, bytes B0 04 00 00 in
    /// hexadecimal give 1200 RPM. The point is added with the current time and the next index, and
    /// the display keeps the newest _rotationDisplayAmount points.
    /// </summary>
    private void EvaluateShakerResponse(IResponse response)
    {
        if (response.Command.SequenceEqual(_cmd_RSR))
        {
            var value = BitConverter.ToInt32(response.Values, 0);
            this._shakerRotationValues.Add(new ChartValue(new Tuple<DateTime, double, double>(DateTime.Now,
                this._shakerRotationValues.Count, value)));

            this.ShakerRotationValuesDisplay.Clear();
            this.ShakerRotationValuesDisplay.AddRange(
                this._shakerRotationValues.TakeLast(this._rotationDisplayAmount));

            this.PlotModelRotationMeasurement.InvalidatePlot(true);
        }
    }

    /// <summary>
    /// Cancelling ends the loop at its next check and restores the monitoring and script-loading
    /// flags.
    /// </summary>
    private void StopRotationMonitoringInternal()
    {
        this._ctsRotationMonitoring.Cancel();
        this.MonitoringIsRunning = false;
        this.LoadScriptEnabled = true;
    }

    /// <summary>
    /// Reads the firmware version and then the article number from the device. The serial number
    /// text comes from Device.ShortName without any device query. The article number also selects
    /// the device type text, and an article missing from the table gives Unknown Device.
    /// </summary>
    public async Task UpdateDeviceInformation()
    {
        this.FirmwareVersionText = await this._executionService.GetFirmwareVersion(Device);

        var article = await this._executionService.GetArticleNumber(Device);
        this.ArticleNumberText = article;

        this.DeviceSerialNumberText = this.Device.ShortName;

        this.DeviceTypeText = TeleshakeAcUsbConstants.DeviceType.ContainsKey(article)
            ? TeleshakeAcUsbConstants.DeviceType[article]
            : "Unknown Device";
        this.RaisePropertyChanged(nameof(ExpertTabHeader));
    }
    
    /// <summary>
    /// Publishes a GenericCommand for REC with empty parameters through the event aggregator
    /// instead of calling the execution service here; whoever subscribes to that event handles the
    /// request.
    /// </summary>
    public ICommand ReadErrors => new DelegateCommand(() =>
    {
        // to run async tasks in DelegateCommand for UI thread process blobking
        _eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Publish(new GenericCommand("REC", "", 0));
    });
    
    /// <summary>
    /// Same publish path, for RNE.
    /// </summary>
    public ICommand ReadNewErrors => new DelegateCommand(() =>
    {
        this._eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Publish(new GenericCommand("RNE", "", 0));
    });
    
    /// <summary>
    /// Same publish path, for SEC.
    /// </summary>
    public ICommand ResetErrors => new DelegateCommand(() =>
    {
        this._eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Publish(new GenericCommand("SEC", "", 0));
    });
    
    public byte ErrorNumber
    {
        get => this._errorNumber;
        set => this.SetProperty(ref this._errorNumber, value);
    }
    
    /// <summary>
    /// ErrorNumber is formatted as uppercase hexadecimal without padding, so 10 is sent as A and
    /// 255 as FF. The returned text goes straight to the top of ErrorMessages.
    /// </summary>
    public ICommand ReadErrorDetails => new DelegateCommand(async () =>
    {
        var errorMessage = await this._executionService.GetErrorDetails(this.Device, this.ErrorNumber.ToString("X"));
        this.ErrorMessages.Insert(0, $"{DateTime.Now} {errorMessage}");
    });
    
    /// <summary>
    /// Each counter report awaits one service call and puts its text, stamped with the local time,
    /// at the top of ErrorMessages; the motor, heating and clamp reports below work the same way.
    /// </summary>
    public ICommand ReportDiagnosticCounter => new DelegateCommand(async () =>
    {
        var counterDiagnostic = await this._executionService.GetDiagnosticCounter(this.Device);
        this.ErrorMessages.Insert(0, $"{DateTime.Now} {counterDiagnostic}");
    });
    
    public ICommand ReportMotorCounter => new DelegateCommand(async () =>
    {
        var counterMotor = await this._executionService.GetMotorCounter(this.Device);
        this.ErrorMessages.Insert(0, $"{DateTime.Now} {counterMotor}");
    });
    
    public ICommand ReportHeatingCounter => new DelegateCommand(async () =>
    {
        var counterHeating = await this._executionService.GetHeatingCounter(this.Device);
        this.ErrorMessages.Insert(0, $"{DateTime.Now} {counterHeating}");
    });
    
    public ICommand ReportClampCounter => new DelegateCommand(async () =>
    {
        var counterClamp = await this._executionService.GetClampCounter(this.Device);
        this.ErrorMessages.Insert(0, $"{DateTime.Now} {counterClamp}");
    });
    
    /// <summary>
    /// Reads RAT with parameter 0 and then with parameter 1, each with its own COMMAND_TIMEOUT
    /// token. Every reply whose command bytes match RAT has its beautified text put at the top of
    /// ErrorMessages, so the second reading ends up above the first.
    /// </summary>
    public ICommand ReportActualTemperatures => new DelegateCommand(async () =>
    {
        var cts = new CancellationTokenSource(COMMAND_TIMEOUT);
        var sensor1Response = await this._executionService.ExecuteAsync(Device, "RAT", "0", cts.Token, 1000);
        if (sensor1Response.Command.SequenceEqual(_cmd_RAT))
        {
            var str = this._messageTransformationService.BeautifyResponse(sensor1Response, true);
            this.ErrorMessages.Insert(0, $"{DateTime.Now} {str}");
        }

        cts = new CancellationTokenSource(COMMAND_TIMEOUT);
        var sensor2Response = await this._executionService.ExecuteAsync(Device, "RAT", "1", cts.Token, 1000);
        if (sensor2Response.Command.SequenceEqual(_cmd_RAT))
        {
            var str = this._messageTransformationService.BeautifyResponse(sensor2Response, true);
            this.ErrorMessages.Insert(0, $"{DateTime.Now} {str}");
        }
    });

    /// <summary>
    /// Rollback values for rejected input. Their setters raise no change notification.
    /// </summary>
    public int LastTargetRotation
    {
        get => this._lastTargetRotation;
        set => this._lastTargetRotation = value;
    }

    public double LastTargetTemperature
    {
        get => this._lastTargetTemperature;
        set => this._lastTargetTemperature = value;
    }
}

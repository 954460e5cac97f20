/*
 * Keeps the list of attached shaker units in step with the HID device manager and runs commands
 * published on the event aggregator against the selected unit. Each device search event goes
 * through the dispatcher to a rebuild that adds view models for new paths, drops units whose path
 * is gone, refreshes the 24 V state of the rest and selects the first unit if none is selected. A
 * published GenericCommand runs its own command and then each child in order, awaiting each reply
 * before sending the next. Every reply is split, logged on the selected unit and, for REC and RNE
 * replies, turned into one error entry per reported error byte.
 */
using Infrastructure;
using Infrastructure.Mvvm;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Services;
using Main.Services;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Main.ViewModels
{
    public class MainViewModel : BindableBase, IMessageHandler
    {
        private readonly IDeviceViewModelBuilder _deviceViewModelBuilder;
        private readonly IExecutionService _executionService;
        private readonly IMessageTransformationService _messageTransformationService;
        private readonly IHidDeviceManager _hidDeviceManager;
        private readonly IDeviceStatusService _deviceStatusService;
        private DeviceViewModel? _selectedDevice;
        private readonly IEventAggregator _eventAggregator;
        private bool _hasFoundDevices;

        /// <summary>
        /// Raised only by OnSendMessage, which forwards a message to whoever subscribes.
        /// </summary>
        public event EventHandler<MessageEventArgs>? MessageHandler;
        public ObservableCollection<DeviceViewModel> Devices { get; } = new ObservableCollection<DeviceViewModel>();
        public DeviceViewModel? SelectedDevice
        {
            get { return _selectedDevice; }
            set { SetProperty(ref _selectedDevice, value); }
        }

        /// <summary>
        /// Set at the end of each rebuild: true when a unit ended up selected.
        /// </summary>
        public bool HasFoundDevices
        {
            get { return _hasFoundDevices; }
            set { SetProperty(ref _hasFoundDevices, value); }
        }

        public MainViewModel(IDeviceViewModelBuilder deviceViewModelBuilder,
                             IExecutionService executionService,
                             IMessageTransformationService messageTransformationService,
                             IHidDeviceManager hidDeviceManager,
                             IDeviceStatusService deviceStatusService,
                             IEventAggregator eventAggregator)
        {
            _deviceViewModelBuilder = deviceViewModelBuilder;
            _executionService = executionService;
            _messageTransformationService = messageTransformationService;
            _hidDeviceManager = hidDeviceManager;
            _deviceStatusService = deviceStatusService;
            _eventAggregator = eventAggregator;

            // The rebuild runs through DispatcherHelper because it changes Devices, a bound
            // ObservableCollection, and the selection.
            _hidDeviceManager.OnDevicesSearched += (s, e) => DispatcherHelper.InvokeOrExecuteAction(() => SetupHidDeviceViewModels());

            _eventAggregator.GetEvent<PubSubEvent<GenericCommand>>().Subscribe((GenericCommand cmd) =>
            {
                // Commands published while no unit is selected are dropped without any log entry.
                if (SelectedDevice == null)
                    return;

                DispatcherHelper.InvokeOrExecuteAction(async () =>
                {
                    var cts = new CancellationTokenSource();
                    // SelectedDevice is read again for each call, so changing the selection
                    // mid-sequence sends the remaining children to the newly selected unit.
                    var response = await _executionService.ExecuteAsync(SelectedDevice.Device, cmd.Command, cmd.Parameters, cts.Token, cmd.DelayInMilliseconds);
                    LogOnSelectedDevice(response);

                    // Children run strictly after the parent and in list order, each one waiting
                    // for the previous reply.
                    foreach (var child in cmd.Children)
                    {
                        response = await _executionService.ExecuteAsync(SelectedDevice.Device, child.Command, child.Parameters, cts.Token, child.DelayInMilliseconds);
                        LogOnSelectedDevice(response);
                    }
                });
            });
        }

        /// <summary>
        /// Splits the reply into command name (Item1), status (Item2) and values (Item3), writes
        /// one log line, then sends REC, RNE and SEC replies to the error view.
        /// </summary>
        private void LogOnSelectedDevice(IResponse response)
        {
            var responseParts = _messageTransformationService.GetResponseParts(response.Bytes);

            var values = string.Join(" ", responseParts.Item3);
            if (responseParts.Item1 == "REC" || responseParts.Item1 == "RNE")
            {
                // For REC and RNE, values made only of zeros mean nothing to report. For example,
                // parts "0 0 0" become "" once spaces and zeros are removed, so the suffix is left
                // out. Any other digit, as in "0 12", replaces the raw values with the formatted
                // error codes.
                values = values.Replace(" ", string.Empty).Replace("0", string.Empty).Length == 0 ? string.Empty : _messageTransformationService.GetFormattedErrorCodes(response.Bytes, true);
            }
            // The suffix is added only when values holds something other than spaces.
            string suffix = string.IsNullOrEmpty(values.Replace(" ", string.Empty)) ? string.Empty : " with values '" + values.TrimEnd() + "'";
            SelectedDevice!.Log($"Received Response for Command '{responseParts.Item1}' with Status {(MessageStatus)responseParts.Item2}{suffix}");

            if (responseParts.Item1 == "REC" || responseParts.Item1 == "SEC" || responseParts.Item1 == "RNE")
            {
                // REC and RNE both list their errors. SEC reports a reset and passes true, like
                // the first entry that ShowErrors writes.
                if (responseParts.Item1 == "REC")
                {
                    ShowErrors(response);
                }
                else if (responseParts.Item1 == "RNE")
                {
                    ShowErrors(response);
                }
                else if (responseParts.Item1 == "SEC")
                {
                    SelectedDevice!.Error($"Errors reset. Received Response for Command '{responseParts.Item1}' with Status {(MessageStatus)responseParts.Item2}{suffix}", true);
                }
                else
                {
                    SelectedDevice!.Error($"Received Response for Command '{responseParts.Item1}' with Status {(MessageStatus)responseParts.Item2}{suffix}");
                }
            }
        }

        private void ShowErrors(IResponse response)
        {
            var errorMessages = GetErrorMessages(response);

            // With no reported codes, a single "No Errors detected." entry is written. Otherwise
            // only the first message gets true.
            if (errorMessages.Count == 0)
                SelectedDevice!.Error("No Errors detected.", true);
            else
            {
                for (int i = 0; i < errorMessages.Count; i++)
                    SelectedDevice!.Error(errorMessages[i], i == 0);
            }
        }

        private static List<string> GetErrorMessages(IResponse response)
        {
            var errorMessages = new List<string>();
            // Every byte after the first four is read as one error code. Each code other than
            // NoError is looked up in ErrorCodeDescriptionMap and listed with its number.
            foreach (var errorByte in response.Bytes.Skip(4).ToList())
            {
                var errorCode = (ErrorCodes)errorByte;

                if (errorCode != ErrorCodes.NoError)
                    errorMessages.Add($"{TeleshakeAcUsbConstants.ErrorCodeDescriptionMap[errorCode]} (Errorcode {(int)errorCode})");
            }

            return errorMessages;
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private async Task SetupHidDeviceViewModels()
        {
            foreach (var device in _hidDeviceManager.Devices)
            {
                // Units are matched by Path, so a path already listed is neither added again nor
                // read again.
                var isListed = Devices.Any(x => x.Device.Path == device.Path);
                if (!isListed)
                {
                    var deviceViewModel = _deviceViewModelBuilder.Create(device.Name, device.Path);
                    Devices.Add(deviceViewModel);
                    deviceViewModel.Log($"Found Device '{device.Name}'");
                    await deviceViewModel.UpdateDeviceInformation();
                }
            }

            for (int i = 0; i < Devices.Count; i++)
            {
                // A unit that is no longer attached is dropped before its 24 V state is read,
                // since reading an unplugged unit fails.
                var exists = _hidDeviceManager.Devices.Any(x => x.Path == Devices[i].Device.Path);
                if (!exists)
                {
                    Devices.RemoveAt(i);
                    // Step back after RemoveAt so the element that shifted into index i is not
                    // skipped.
                    i--;
                    continue;
                }

                Devices[i].Has24V = await _deviceStatusService.Has24V(Devices[i].Device);
            }

            // An existing selection is kept; only an empty selection falls back to the first unit.
            SelectedDevice ??= Devices.FirstOrDefault();

            HasFoundDevices = SelectedDevice is not null;
        }
    }
}

/*
 * Runs each device operation as one exchange with the unit. A command name and its parameters
 * become a request through the command factory, the device manager sends it on the unit's path and
 * gets the reply, and the reply is wrapped in a Response. Both a completed and a failed exchange
 * are reported on MessageHandler. The typed helpers read the reply's Values bytes: one byte as a
 * status or flag, four bytes as a UInt32 or a float. When the exchange fails or the status is not
 * HIDCommandOk, they return a fallback value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Device;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Sends commands to a unit and turns the replies into values. A failed exchange is reported
    /// through MessageHandler and gives null, false or an empty text.
    /// </summary>
    public class ExecutionService : IExecutionService
    {
        private readonly IHidDeviceManager _hidDeviceManager;
        private readonly IHidCommandFactory _hidCommandFactory;

        public event EventHandler<MessageEventArgs> MessageHandler;

        public ExecutionService(IHidDeviceManager hidDeviceManager, IHidCommandFactory hidCommandFactory)
        {
            _hidDeviceManager = hidDeviceManager;
            _hidCommandFactory = hidCommandFactory;
        }

        public Task<IResponse> ExecuteAsync(IUsbDevice device, string cmd, string parameters, CancellationToken token, int delayInMilliseconds = 0)
        {
            // The request is built through a delegate so that the call happens inside the private
            // method's try block. An unknown command or invalid parameters, which the factory
            // throws for, is then reported and gives null like any failed exchange.
            return ExecuteAsync(device, cmd, () => _hidCommandFactory.GetRequest(cmd, parameters), token, delayInMilliseconds);
        }

        public Task<IResponse> ExecuteAsync(IUsbDevice device, string cmd, byte[] parameters, CancellationToken token, int delayInMilliseconds = 0)
        {
            return ExecuteAsync(device, cmd, () => _hidCommandFactory.GetRequest(cmd, parameters), token, delayInMilliseconds);
        }

        private async Task<IResponse> ExecuteAsync(IUsbDevice device, string cmd, Func<IRequest> getRequest, CancellationToken token, int delayInMilliseconds)
        {
            try
            {
                // Any exception here, including cancellation of the exchange through the token, is
                // caught below and gives null.
                var response = new Response(await _hidDeviceManager.ResponseByRequest(device.Path, getRequest(), token));
                // The status is reported whatever it is, so a reply other than HIDCommandOk still
                // counts as a completed exchange and is returned.
                OnSendMessage(new MessageEventArgs($"{device.ShortName}: {cmd} => {response.MessageStatus}"));

                // The time the unit needs to carry the command out; a cancelled wait ends early and
                // the reply received is still returned.
                if (delayInMilliseconds > 0)
                {
                    await Task.Delay(delayInMilliseconds, token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }

                return response;
            }
            catch (Exception exception)
            {
                // The error is reported at Error level and null is returned, so every caller must
                // handle a null response.
                OnSendMessage(new ActionResultMessage(false, $"{device.ShortName}: {cmd} failed: {exception.Message}", LogLevel.Error));
                return null;
            }
        }

        public async Task<ClampStatus> ToggleClampStatus(IUsbDevice device, bool shouldClose, CancellationToken token)
        {
            // The clamp status is read even when the open or close command failed, so the value
            // returned reflects what the unit reports afterwards, or Error.
            await (shouldClose ? CloseClamps(device, token) : OpenClamps(device, token));
            return await GetClampStatus(device, token);
        }

        public async Task<ClampStatus> GetClampStatus(IUsbDevice device, CancellationToken token)
        {
            var response = await ExecuteAsync(device, "RCS", string.Empty, token);
            // The first reply byte is cast directly, so a byte with no named ClampStatus member
            // still gives that numeric value.
            return IsOk(response) ? (ClampStatus)response.Values[0] : ClampStatus.Error;
        }

        public Task SetTargetTemperature(IUsbDevice device, double targetTemperature, CancellationToken token)
        {
            // The value is sent as text, and the factory converts and checks it against the
            // command's parameter definition; an invalid value is reported and the task still
            // completes.
            return ExecuteAsync(device, "STT", $"{targetTemperature}", token);
        }

        public Task SetTargetTemperature(IUsbDevice device, double targetTemperature, double boostDelta, int boostIntervalInSeconds, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IResponse> StartHeating(IUsbDevice device, CancellationToken token)
        {
            // Start and stop send the same command and differ only in the parameter: 1 starts, 0
            // stops. The rotation and clamp pairs follow the same pattern.
            return ExecuteAsync(device, "ATE", "1", token);
        }

        public Task<IResponse> StopHeating(IUsbDevice device, CancellationToken token)
        {
            return ExecuteAsync(device, "ATE", "0", token);
        }

        public Task<IResponse> GetTemperature1(IUsbDevice device, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IResponse> GetTemperature2(IUsbDevice device, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IResponse> SetTargetRotation(IUsbDevice device, int targetRotation, CancellationToken token = default)
        {
            return ExecuteAsync(device, "SSR", $"{targetRotation}", token);
        }

        public Task<IResponse> SetRotationDirection(IUsbDevice device, bool ClockwiseDirection, CancellationToken token = default)
        {
            // True sends 1 and false sends 0.
            return ExecuteAsync(device, "SRD", ClockwiseDirection ? "1" : "0", token);
        }

        public Task<IResponse> StartRotation(IUsbDevice device, CancellationToken token)
        {
            return ExecuteAsync(device, "ASE", "1", token);
        }

        public Task<IResponse> StopRotation(IUsbDevice device, CancellationToken token)
        {
            return ExecuteAsync(device, "ASE", "0", token);
        }

        public Task<IResponse> GetRotationSpeed(IUsbDevice device, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public async Task<string> GetFirmwareVersion(IUsbDevice device, CancellationToken token = default)
        {
            var response = await ExecuteAsync(device, "RFV", string.Empty, token);
            // The first three reply bytes are joined with dots; for example, bytes 1, 4 and 2 give
            // "1.4.2".
            return IsOk(response) ? $"{response.Values[0]}.{response.Values[1]}.{response.Values[2]}" : string.Empty;
        }

        public async Task<float> GetPowerSupplyValue(IUsbDevice device, CancellationToken token = default)
        {
            var response = await ExecuteAsync(device, "RHV", string.Empty, token);
            // Reads bytes 1 to 4 as a float in the platform's byte order; byte 0 is not used. A
            // failed read gives 0, which HasPowerSupplyAsync treats as no supply.
            return IsOk(response) ? BitConverter.ToSingle(response.Values, 1) : 0f;
        }

        /// <summary>True for a supply of 24 V plus or minus 10 %.</summary>
        public async Task<bool> HasPowerSupplyAsync(IUsbDevice device, CancellationToken token = default)
        {
            var voltage = await GetPowerSupplyValue(device, token);
            // Both bounds are exclusive: 24.0 passes, while 21.6 and a failed read giving 0 fail.
            return voltage > 21.6 && voltage < 26.4;
        }

        public async Task<string> GetArticleNumber(IUsbDevice device, CancellationToken token = default)
        {
            var response = await ExecuteAsync(device, "RAN", string.Empty, token);
            // Bytes 0 to 3 as an unsigned number in the platform's byte order; on a little-endian
            // machine, 0x39, 0x30, 0, 0 give "12345".
            return IsOk(response) ? $"{BitConverter.ToUInt32(response.Values, 0)}" : string.Empty;
        }

        public Task<IResponse> CloseClamps(IUsbDevice device, CancellationToken token = default)
        {
            return ExecuteAsync(device, "ACE", "1", token);
        }

        public Task<IResponse> OpenClamps(IUsbDevice device, CancellationToken token = default)
        {
            return ExecuteAsync(device, "ACE", "0", token);
        }

        /// <summary>Details of the error history entry whose index is given in hexadecimal.</summary>
        public async Task<string> GetErrorDetails(IUsbDevice device, string inputError, CancellationToken token = default)
        {
            var response = await ExecuteAsync(device, "RED", inputError, token);

            // No reply and a status other than OK give different texts, so the caller can tell
            // which case occurred.
            if (response == null)
            {
                return $"Error {inputError}: No response";
            }

            if (response.MessageStatus != MessageStatus.HIDCommandOk)
            {
                return $"Error {inputError}: {response.MessageStatus}";
            }

            // Byte 0 is the error code and bytes 1 to 4 are the seconds of operation. A code
            // missing from the map reads as "Unknown error"; for example, code 3 after 3600
            // seconds gives "Error 0A: <text> (Errorcode 3) after 3600 s of operation".
            var errorCode = (ErrorCodes)response.Values[0];
            var description = TeleshakeAcUsbConstants.ErrorCodeDescriptionMap.TryGetValue(errorCode, out var text) ? text : "Unknown error";
            return $"Error {inputError}: {description} (Errorcode {(int)errorCode}) after {BitConverter.ToUInt32(response.Values, 1)} s of operation";
        }

        public Task<string> GetDiagnosticCounter(IUsbDevice device, CancellationToken token = default)
        {
            // The four counters share GetCounter and differ only in their command and label.
            return GetCounter(device, "RDC", "Diagnostic counter", token);
        }

        public Task<string> GetMotorCounter(IUsbDevice device, CancellationToken token = default)
        {
            return GetCounter(device, "RMC", "Motor counter", token);
        }

        public Task<string> GetHeatingCounter(IUsbDevice device, CancellationToken token = default)
        {
            return GetCounter(device, "RHC", "Heating counter", token);
        }

        public Task<string> GetClampCounter(IUsbDevice device, CancellationToken token = default)
        {
            return GetCounter(device, "RCC", "Clamp counter", token);
        }

        public Task<bool> IsHeaterEnabled(IUsbDevice device, CancellationToken token)
        {
            // The three enabled queries share IsEnabled and differ only in their command.
            return IsEnabled(device, "RTE", token);
        }

        public Task<bool> IsShakerEnabled(IUsbDevice device, CancellationToken token)
        {
            return IsEnabled(device, "RSE", token);
        }

        public Task<bool> IsPositionerEnabled(IUsbDevice device, CancellationToken token)
        {
            return IsEnabled(device, "RPE", token);
        }

        public Task<IResponse> SetTargetPosition(IUsbDevice device, int targetPosition, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IResponse> StartPositioner(IUsbDevice device, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IResponse> StopPositioner(IUsbDevice device, CancellationToken token)
        {
            return ExecuteAsync(device, "APE", "0", token);
        }

        public Task<IResponse> GetPosition(IUsbDevice device, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            // Handlers run synchronously on the caller's thread; with no subscriber nothing
            // happens.
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private static bool IsOk(IResponse response)
        {
            // A null response means the exchange failed, whether from an exception or from an
            // invalid request.
            return response != null && response.MessageStatus == MessageStatus.HIDCommandOk;
        }

        private async Task<string> GetCounter(IUsbDevice device, string cmd, string name, CancellationToken token)
        {
            var response = await ExecuteAsync(device, cmd, string.Empty, token);
            // For example, "Motor counter: 1500"; a failed exchange or a status other than OK both
            // give "Motor counter: No response".
            return IsOk(response) ? $"{name}: {BitConverter.ToUInt32(response.Values, 0)}" : $"{name}: No response";
        }

        private async Task<bool> IsEnabled(IUsbDevice device, string cmd, CancellationToken token)
        {
            var response = await ExecuteAsync(device, cmd, string.Empty, token);
            // Any nonzero first byte counts as enabled. A failed exchange reads as false, the same
            // as disabled.
            return IsOk(response) && response.Values[0] != 0;
        }
    }
}

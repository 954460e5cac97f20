/*
 * Declares the service contracts for a USB HID device. They cover command execution for heating,
 * rotation, clamps, the positioner and counters, as well as file transfer on device storage,
 * request building, response formatting, key lookup and scripting. Most contracts extend
 * IMessageHandler, so an implementation can also be used as a message handler. IHidDeviceManager
 * finds devices and, through IHidResponseRequest, sends a built IRequest to a device path and gets
 * back raw bytes. IScriptFactory builds scripts, IScriptCalculationService sums their duration,
 * and IScriptService runs, exports and saves them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Communication.Responses;
using Selnovik.TeleshakeAcUsb.Device;
using Selnovik.TeleshakeAcUsb.Device.FileSystem;
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Every method takes the target IUsbDevice as an argument, so one service instance is not
    /// bound to a single device. The two ExecuteAsync overloads send any command, with parameters
    /// given as text or as raw bytes. The other members either return the raw IResponse or an
    /// already parsed value such as a string, float, bool or ClampStatus.
    /// </summary>
    public interface IExecutionService : IMessageHandler
    {
        /// <summary>
        /// delayInMilliseconds defaults to 0, so callers that need no extra wait can leave it out.
        /// </summary>
        Task<IResponse> ExecuteAsync(IUsbDevice device, string cmd, string parameters,CancellationToken token, int delayInMilliseconds = 0);
        Task<IResponse> ExecuteAsync(IUsbDevice device, string cmd, byte[] parameters,CancellationToken token, int delayInMilliseconds = 0);
        Task<ClampStatus> ToggleClampStatus(IUsbDevice device, bool shouldClose, CancellationToken token);
        Task<ClampStatus> GetClampStatus(IUsbDevice device, CancellationToken token);
        Task SetTargetTemperature(IUsbDevice device, double targetTemperature, CancellationToken token);
        /// <summary>
        /// This overload adds a boost step to the plain target. Note that its interval is given in
        /// seconds, while the delay of ExecuteAsync is given in milliseconds.
        /// </summary>
        Task SetTargetTemperature(IUsbDevice device, double targetTemperature, double boostDelta, int boostIntervalInSeconds,CancellationToken token);
        Task<IResponse> StartHeating(IUsbDevice device, CancellationToken token);
        Task<IResponse> StopHeating(IUsbDevice device, CancellationToken token);
        Task<IResponse> GetTemperature1(IUsbDevice device, CancellationToken token);
        Task<IResponse> GetTemperature2(IUsbDevice device, CancellationToken token);
        Task<IResponse> SetTargetRotation(IUsbDevice device, int targetRotation, CancellationToken token = default);
        Task<IResponse> SetRotationDirection(IUsbDevice device, bool ClockwiseDirection, CancellationToken token = default);
        Task<IResponse> StartRotation(IUsbDevice device, CancellationToken token);
        Task<IResponse> StopRotation(IUsbDevice device, CancellationToken token);
        Task<IResponse> GetRotationSpeed(IUsbDevice device, CancellationToken token);
        Task<string> GetFirmwareVersion(IUsbDevice device, CancellationToken token = default);
        Task<float> GetPowerSupplyValue(IUsbDevice device, CancellationToken token = default);
        /// <summary>
        /// Returns only a yes/no answer, while GetPowerSupplyValue returns the measured value as a
        /// float.
        /// </summary>
        Task<bool> HasPowerSupplyAsync(IUsbDevice device, CancellationToken token = default);
        Task<string> GetArticleNumber(IUsbDevice device, CancellationToken token = default);
        Task<IResponse> CloseClamps(IUsbDevice device, CancellationToken token = default);
        Task<IResponse> OpenClamps(IUsbDevice device, CancellationToken token = default);
        /// <summary>
        /// Takes an error string already received from the device and returns its details as text.
        /// </summary>
        Task<string> GetErrorDetails(IUsbDevice device, string inputError, CancellationToken token = default);
        Task<string> GetDiagnosticCounter(IUsbDevice device, CancellationToken token = default);
        Task<string> GetMotorCounter(IUsbDevice device, CancellationToken token = default);
        Task<string> GetHeatingCounter(IUsbDevice device, CancellationToken token = default);
        Task<string> GetClampCounter(IUsbDevice device, CancellationToken token = default);
        Task<bool> IsHeaterEnabled(IUsbDevice device, CancellationToken token);
        Task<bool> IsShakerEnabled(IUsbDevice device, CancellationToken token);
        Task<bool> IsPositionerEnabled(IUsbDevice device, CancellationToken token);
        Task<IResponse> SetTargetPosition(IUsbDevice device, int targetPosition, CancellationToken token);
        Task<IResponse> StartPositioner(IUsbDevice device, CancellationToken token);
        Task<IResponse> StopPositioner(IUsbDevice device, CancellationToken token);
        Task<IResponse> GetPosition(IUsbDevice device, CancellationToken token);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// The storageLocation argument picks which storage on the device each operation works on.
    /// </summary>
    public interface IFileService : IMessageHandler
    {
        Task<bool> UploadFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token);
        /// <summary>
        /// Returns a list of items rather than a single one, even though it is given a single item.
        /// </summary>
        Task<IList<FileSystemItem>> DownloadFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token);
        /// <summary>
        /// The Tuple pairs a success flag with the DirectoryItem that was read. path defaults to
        /// "/", so leaving it out lists the root.
        /// </summary>
        Task<Tuple<bool, DirectoryItem>> GetDirectoryContent(IUsbDevice device, StorageLocation storageLocation, CancellationToken token,string path = "/");
        Task<bool> DeleteFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// The IRequest overloads build a request from a command plus text, raw bytes, a NiceType, or a
    /// NiceType with keyword bytes. The byte[] overloads return raw bytes instead. GetCommandString
    /// maps command bytes back to a name, and ValidCommands exposes the command definitions.
    /// </summary>
    public interface IHidCommandFactory : IMessageHandler
    {
        IRequest GetRequest(string cmd, string payload);
        IRequest GetRequest(string cmd, byte[] values);
        IRequest GetRequest(string cmd, NiceType parameter);
        IRequest GetRequest(string cmd, NiceType parameter,byte[] keyword);
        byte[] GetRequest(byte[] input);
        byte[] GetRequest(string input);
        IEnumerable<CommandDefinition> ValidCommands { get; }
        string GetCommandString(byte[] command);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Offers a blocking and an awaitable search. Devices and the OnDevicesSearched event are how
    /// callers see the results.
    /// </summary>
    public interface IHidDeviceManager : IHidResponseRequest
    {
        IList<IUsbDevice> Devices { get; }
        event EventHandler<MessageEventArgs> MessageHandler;
        event EventHandler OnDevicesSearched;
        void SearchForDevices();
        Task SearchForDevicesAsync();
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IHidResponseRequest
    {
        /// <summary>
        /// path selects the device. The reply comes back as raw bytes, which
        /// IMessageTransformationService can split and format.
        /// </summary>
        Task<byte[]> ResponseByRequest(String path, IRequest request, CancellationToken token);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IMessageTransformationService
    {
        Tuple<string, IList<string>> GetRequestParts(byte[] message);
        /// <summary>
        /// Unlike GetRequestParts, the response tuple carries an int between the command string and
        /// the list of parts.
        /// </summary>
        Tuple<string, int, IList<string>> GetResponseParts(byte[] message);
        String BeautifyResponse(IResponse message, bool transformBytes = false);
        String BeautifyResponse(byte[] message, bool transformBytes = false);
        String BeautifyRequest(IRequest message, bool transformBytes = false);
        String BeautifyRequest(byte[] message, bool transformBytes = false);
        /// <summary>
        /// includeErrorDescription chooses whether a description is added to each formatted code.
        /// </summary>
        String GetFormattedErrorCodes(byte[] message, bool includeErrorDescription);
        List<NiceType> MakeNiceResponse(IResponse message);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IPasswordService : Selnovik.TeleshakeAcUsb.Communication.Messages.IMessageHandler
    {
        /// <summary>
        /// Maps string keys to byte-array keys. The methods below derive a key from a device, a
        /// string or a uint.
        /// </summary>
        IDictionary<string, byte[]> PasswordMap { get; }
        byte[] GetKey(IUsbDevice device);
        byte[] GetFWUpdateKey(string input);
        byte[] GetDevKey(uint input);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IScriptFactory : IMessageHandler
    {
        Task<IScript> GetScript(IEnumerable<IScriptElement> children, IUsbDevice device);
        Task<ScriptResponse> LoadJsonScriptFromFile(string filePath, CancellationToken cancellationToken);
        /// <summary>
        /// usbDevice is optional and defaults to null, so a script can be loaded without a device.
        /// </summary>
        Task<ScriptResponse> LoadJsonScript(string json, CancellationToken cancellationToken, IUsbDevice usbDevice = null);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IScriptCalculationService
    {
        /// <summary>
        /// The duration is passed by ref, so the caller supplies a starting value (for example 0)
        /// and reads the updated total from the same variable afterwards.
        /// </summary>
        void CalculateScriptDuration(IEnumerable<IScriptElement> scriptElements, ref int durationInMilliseconds);
    }
}

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IScriptService : IMessageHandler
    {
        Task ExecuteScript(IScript script, IProgress<double> progress);
        /// <summary>
        /// This overload also takes the device, a root element, a token and a ProgressState, along
        /// with the progress sink.
        /// </summary>
        Task ExecuteScript(IUsbDevice device, IScript script, IScriptElement scriptRootElement, CancellationToken cancellationToken, IProgress<double> progress, ProgressState progressState);
        /// <summary>
        /// Reports each IResponse through responseAction instead of reporting progress.
        /// </summary>
        Task ExecuteScript(IUsbDevice device, IScriptElement scriptRootElement, Action<IResponse> responseAction, CancellationToken cancellationToken);
        Task ExportScript(IEnumerable<IScriptElement> scriptRootElement,string filePath, CancellationToken cancellationToken);
        Task SaveScript(IScriptElement scriptElements, string scriptName, string description, CancellationToken cancellationToken);
        /// <summary>
        /// Passes CommunicationDiagnosticsData to subscribers, wrapped in EventArgs.
        /// </summary>
        event EventHandler<Selnovik.TeleshakeAcUsb.Communication.Messages.EventArgs<CommunicationDiagnosticsData>> DiagnosticsHandler;
    }
}

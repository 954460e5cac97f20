/*
 * Uploads a file to the unit as a sequence of SZZ requests: open for writing, one request per
 * part, then close. Send packs each request into a fixed-size payload and sends it through the
 * execution service. The key is fetched once per upload and put into every request. Each step's
 * failure is reported on MessageHandler. A failed write stops the remaining writes but still sends
 * the close, while a failed open sends nothing more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Device.FileSystem;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// The unit's file system through SZZ: every request carries the sub-command and the unit's
    /// 8-byte key, then the sub-command's data.
    /// </summary>
    public class FileService : IFileService
    {
        private readonly IExecutionService _executionService;
        private readonly IPasswordService _passwordService;

        public event EventHandler<MessageEventArgs> MessageHandler;

        public FileService(IExecutionService executionService, IPasswordService passwordService)
        {
            _executionService = executionService;
            _passwordService = passwordService;
        }

        /// <summary>Opens the file for writing, writes it in parts of up to 51 bytes and closes it.</summary>
        public async Task<bool> UploadFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token)
        {
            // The item must be a FileItem; any other FileSystemItem throws InvalidCastException
            // here.
            var file = (FileItem)fileSystemItem;
            var key = _passwordService.GetKey(device);
            // Encoding.ASCII turns any non-ASCII character of the path into '?'.
            var path = Encoding.ASCII.GetBytes(file.Path);

            // The open request's data is the storage location byte followed by the path bytes.
            var opened = await Send(device, SzzSubCommand.FileOpenWrite, key, new[] { (byte)storageLocation }.Concat(path), token);
            // Starting from the open's result means no part is sent after a failed open. An empty
            // file with a successful open sends no write at all.
            var written = opened;

            // For a part length of 51, a 120-byte file is sent as parts of 51, 51 and 18 bytes at
            // offsets 0, 51 and 102. The loop ends at the first failed write.
            for (var offset = 0; written && offset < file.Bytes.Length; offset += TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD_FILEPART_FULL_LENGTH)
            {
                var part = file.Bytes.Skip(offset).Take(TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD_FILEPART_FULL_LENGTH).ToArray();
                // Each write's data begins with the part's length byte, then the part itself.
                written = await Send(device, SzzSubCommand.FileWrite, key, new[] { (byte)part.Length }.Concat(part), token);
            }

            // The && skips the close when the open failed; a failed write does not prevent it.
            var closed = opened && await Send(device, SzzSubCommand.FileClose, key, Enumerable.Empty<byte>(), token);

            OnSendMessage(new MessageEventArgs($"Upload of '{file.Path}' ({file.Bytes.Length} bytes) {(written && closed ? "succeeded" : "failed")}."));
            return written && closed;
        }

        public Task<IList<FileSystemItem>> DownloadFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<Tuple<bool, DirectoryItem>> GetDirectoryContent(IUsbDevice device, StorageLocation storageLocation, CancellationToken token, string path = "/")
        {
            throw new NotImplementedException();
        }

        public Task<bool> DeleteFileSystemItem(IUsbDevice device, FileSystemItem fileSystemItem, StorageLocation storageLocation, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        /// <summary>True when the unit acknowledges the request.</summary>
        private async Task<bool> Send(IUsbDevice device, SzzSubCommand subCommand, byte[] key, IEnumerable<byte> data, CancellationToken token)
        {
            // The payload has a fixed length, and every byte that is not set below stays zero.
            var payload = new byte[TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD];
            payload[0] = (byte)subCommand;
            // The key goes at offset 1 and is cut to the password parameter length; a shorter key
            // leaves zeros after it.
            Array.Copy(key, 0, payload, 1, Math.Min(key.Length, TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_PASSWORD_PARAMETER_LENGTH));
            // Only as many data bytes as fit after the sub-command header are taken.
            var bytes = data.Take(payload.Length - TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_META_DATA_SUBCMD_LENGTH).ToArray();
            bytes.CopyTo(payload, TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_META_DATA_SUBCMD_LENGTH);

            var response = await _executionService.ExecuteAsync(device, TeleshakeAcUsbConstants.SZZ, payload, token);

            // With a null response the left side is null, which also differs from HIDCommandOk, so
            // no reply and a bad status both give false.
            if (response?.MessageStatus != MessageStatus.HIDCommandOk)
            {
                OnSendMessage(new ActionResultMessage(false, $"SZZ {subCommand} => {response?.MessageStatus.ToString() ?? "No response"}", LogLevel.Error));
                return false;
            }

            return true;
        }
    }
}

/*
 * Keeps a table of open HID units keyed by device path and refreshes it on each search: units that
 * disappeared are disposed, new TeleshakeAcUsbDevice entries are opened and get a one-permit
 * semaphore, and Devices is rebuilt with names from the repository. ResponseByRequest looks up a
 * unit and its semaphore under _lock, then holds the semaphore across one write and one read, so
 * two requests to the same unit never interleave. A path can only be used after a search has
 * opened it. Progress and errors go out through MessageHandler, and OnDevicesSearched fires after
 * each search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidApi;
using Selnovik.HidApi.Devices;
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Finds and opens the attached shaker units, names them through the device repository and
    /// runs one request and reply at a time on each of them.
    /// </summary>
    public class HidDeviceManager : IHidDeviceManager
    {
        private readonly IHidDeviceDispatcher _hidDeviceDispatcher;
        private readonly IHidDeviceRepository<TransactionResultMessage, SelnovikHidDevice> _hidDeviceRepository;
        /// <summary>
        /// Holds one open unit per path. Entries are added and removed only inside SearchForDevices
        /// while _lock is held.
        /// </summary>
        private readonly Dictionary<string, IHidDevice> _openDevices = new Dictionary<string, IHidDevice>();
        /// <summary>
        /// Holds one semaphore per path. TryAdd keeps an existing entry, and entries are never
        /// removed, so a unit that comes back under the same path reuses its old semaphore.
        /// </summary>
        private readonly Dictionary<string, SemaphoreSlim> _exchangeLocks = new Dictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Guards both dictionaries and the swap of Devices.
        /// </summary>
        private readonly object _lock = new object();

        public IList<IUsbDevice> Devices { get; private set; } = new List<IUsbDevice>();

        public event EventHandler<MessageEventArgs> MessageHandler;
        public event EventHandler OnDevicesSearched;

        public HidDeviceManager(IHidDeviceDispatcher hidDeviceDispatcher,
            IHidDeviceRepository<TransactionResultMessage, SelnovikHidDevice> hidDeviceRepository)
        {
            _hidDeviceDispatcher = hidDeviceDispatcher;
            _hidDeviceRepository = hidDeviceRepository;
        }

        public void SearchForDevices()
        {
            var devices = new List<IUsbDevice>();

            lock (_lock)
            {
                var found = _hidDeviceDispatcher.SearchDevices(fromDb: true)
                    .Where(x => x.Value is TeleshakeAcUsbDevice)
                    .ToDictionary(x => x.Key, x => x.Value);

                // ToList copies the stale keys first, because removing from the dictionary while
                // enumerating its keys would throw.
                foreach (var path in _openDevices.Keys.Where(x => !found.ContainsKey(x)).ToList())
                {
                    _openDevices[path].Dispose();
                    _openDevices.Remove(path);
                    OnSendMessage(new MessageEventArgs($"Device '{path}' removed."));
                }

                foreach (var item in found)
                {
                    try
                    {
                        // A unit that is already open is not reopened. The instance from this
                        // search is dropped, and the stored instance is used for the name.
                        if (!_openDevices.ContainsKey(item.Key))
                        {
                            // Open comes before Add, so a unit that fails to open is left out of
                            // the table and of Devices. Its exception is reported and the loop
                            // goes on to the next unit.
                            item.Value.Open();
                            _openDevices.Add(item.Key, item.Value);
                            _exchangeLocks.TryAdd(item.Key, new SemaphoreSlim(1, 1));
                        }

                        // If GetName throws, the unit stays open but is missing from Devices until
                        // a later search gets its name.
                        devices.Add(new UsbDevice(item.Key, GetName(_openDevices[item.Key])));
                    }
                    catch (Exception exception)
                    {
                        OnSendMessage(new ActionResultMessage(exception));
                    }
                }

                // Devices is replaced by a new list rather than changed in place, so a reader
                // holding the old list never sees a half-built one.
                Devices = devices;
            }

            // The count message and OnDevicesSearched fire after the lock is released.
            OnSendMessage(new MessageEventArgs($"Found {devices.Count} device(s)."));
            OnDevicesSearched?.Invoke(this, EventArgs.Empty);
        }

        public Task SearchForDevicesAsync()
        {
            return Task.Run(SearchForDevices);
        }

        public async Task<byte[]> ResponseByRequest(string path, IRequest request, CancellationToken token)
        {
            IHidDevice device;
            SemaphoreSlim exchangeLock;

            lock (_lock)
            {
                // An unknown path fails here, before any wait on the semaphore.
                if (!_openDevices.TryGetValue(path, out device))
                {
                    throw new KeyNotFoundException($"No open device at '{path}'.");
                }

                exchangeLock = _exchangeLocks[path];
            }

            // If the token is cancelled while waiting, the exception is thrown before the try
            // block, so Release is not called for a permit that was never taken.
            await exchangeLock.WaitAsync(token);
            try
            {
                // Only the first metadata-length bytes are logged, so request.Bytes must be at
                // least that long or BitConverter throws.
                OnSendMessage(new MessageEventArgs($"Request to '{path}': {BitConverter.ToString(request.Bytes, 0, TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_METADATA_LENGTH)}"));
                // Cancelling the token ends this wait, but it does not stop a Write or Read that
                // is already running on the pool thread.
                var reply = await Task.Run(() =>
                {
                    device.Write(request.Bytes);
                    device.Read(out var data);
                    return data;
                }).WaitAsync(token);

                // A reply shorter than the response length is returned whole, because Take stops
                // at the end of the array.
                return reply.Take(TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_BYTE_LENGTH).ToArray();
            }
            finally
            {
                exchangeLock.Release();
            }
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private string GetName(IHidDevice device)
        {
            var identifier = device.Identifier;
            // Blocking on .Result wraps repository failures in an AggregateException, which the
            // catch in SearchForDevices reports.
            var hidDevice = _hidDeviceRepository.GetHidDevice(identifier).Result;

            if (hidDevice == null)
            {
                // An identifier not yet in the repository gets a new record saved, so later
                // searches find it and reuse its name.
                hidDevice = new SelnovikHidDevice(identifier.Item1, identifier.Item2, identifier.Item3);
                _hidDeviceRepository.SaveHidDevice(hidDevice).Wait();
            }

            return hidDevice.Name;
        }
    }
}

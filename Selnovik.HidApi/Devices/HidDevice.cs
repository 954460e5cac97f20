/*
 * Wraps one native hidapi device handle, opened by path, and exposes reads, writes, input reports,
 * error text and blocking mode on it. The constructor has the builder fill a device info struct;
 * Open uses its path to get a native handle and builds a platform-sized declarations object that
 * later reads depend on. Every device operation goes through AssertOK first, so calls made before
 * Open or after Dispose throw instead of touching a zero handle. The handle is released by Dispose
 * or by the finalizer, and equality between instances is decided by path alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services;

namespace Selnovik.HidApi.Devices
{
    /// <summary>
    /// Wrapper for accessing HIDAPI.
    /// Gives the ability to create the low level <see cref="HidApiTypes.HID_DEVICE" /> for use with
    /// the native library at <see cref="HidApiDeclarations" />
    /// </summary>
    public class HidDevice : IDisposable, IHidDevice
    {
        #region Fields
        /// <summary>
        /// Set once by Dispose(bool) and never cleared; after that, Path, Open and every member
        /// that calls AssertOK throw ObjectDisposedException.
        /// </summary>
        private bool _disposedValue;
        /// <summary>
        /// Filled only in the constructor through the builder; Path and Identifier read it directly
        /// without needing an open handle, and Open takes the path from it.
        /// </summary>
        private readonly HidApiTypes.HID_DEVICE_INFO _deviceInfo;
        /// <summary>
        /// Native handle returned by HidOpenPath; zero means not yet opened or already closed,
        /// which is how Open, AssertOK and Dispose tell the state.
        /// </summary>
        private nint _devicePtr = IntPtr.Zero;
        /// <summary>
        /// Created only in Open, with a length that depends on the OS, and passed to HidRead and
        /// HidGetInputReport; it is unset until Open gets past the platform checks.
        /// </summary>
        private HidApiDeclarations _hidApiDeclaration;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the device path
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        public string Path =>
            _disposedValue ? throw new ObjectDisposedException(GetType().Name) : _deviceInfo.path;

        /// <summary>
        /// Specify of how to get a identifier for a device
        ///
        /// Item1: vendor_id
        /// Item2: product_id
        /// Item3: serial_number
        /// </summary>
        public Tuple<ushort, ushort, string> Identifier =>
            new(_deviceInfo.vendor_id, _deviceInfo.product_id, _deviceInfo.serial_number);

        /// <summary>
        /// Gets a value indicating whether the device is in blocking mode.
        /// </summary>
        public bool IsBlocking
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            get
            {
                // AssertOK throws ObjectDisposedException or InvalidOperationException for a
                // disposed or unopened device rather than letting this getter return a value.
                if (!AssertOK())
                {
                    return false;
                }

                // Reads the flag from a fresh copy of the native struct obtained through Device.
                return Device.blocking;
            }
        }

        /// <summary>
        /// Gets the low-level <see cref="HidApiTypes.HID_DEVICE" /> representation.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">The device is not open.</exception>
        public HidApiTypes.HID_DEVICE Device
        {
            get
            {
                AssertOK();
                // PtrToStructure copies the native struct into a managed value on every call, so
                // the result is a snapshot and later changes in native memory do not appear in it.
                return Marshal.PtrToStructure<HidApiTypes.HID_DEVICE>(_devicePtr);
            }
        }

        #endregion Properties

        #region Constructor

        protected HidDevice(IHidDeviceBuilder hidDeviceBuilder)
        {
            // Called before the builder runs, on every construction.
            HidApiDeclarations.HidVersion();

            // Passed by ref so the builder writes straight into the readonly field, which can only
            // be assigned in the constructor.
            hidDeviceBuilder.Build(ref _deviceInfo);
        }

        #endregion Constructor

        #region Public

        /// <summary>
        /// Opens the connection to the HID device.
        /// </summary>
        /// <returns>If successful, `String.Empty` otherwise, an error message.</returns>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// HID_DEVICE_INFO not set or device with given path not found.
        /// </exception>
        public string Open()
        {
            if (_disposedValue)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Already open: returns an empty string and keeps the existing handle instead of
            // opening a second one.
            if (_devicePtr != IntPtr.Zero)
            {
                return string.Empty;
            }

            // A struct equal to its default means the builder set nothing; this is checked before
            // the path so that case gets its own message.
            if (_deviceInfo.Equals(default(HidApiTypes.HID_DEVICE_INFO)))
            {
                throw new InvalidOperationException("HID_DEVICE_INFO is default.");
            }

            if (string.IsNullOrEmpty(_deviceInfo.path))
            {
                throw new InvalidOperationException("Path is null or empty.");
            }

            // Only the path is used to open; vendor id, product id and serial number play no part
            // here.
            _devicePtr = HidApiDeclarations.HidOpenPath(_deviceInfo.path);

            if (_devicePtr == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device not found.");
            }

            var device = Marshal.PtrToStructure<HidApiTypes.HID_DEVICE>(_devicePtr);
            // Windows and macOS size the declarations object from the device's
            // output_report_length, Linux passes a fixed 255, and any other OS throws; in that
            // case the handle already opened stays in _devicePtr, so Dispose still closes it.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _hidApiDeclaration = new HidApiDeclarations(device.output_report_length);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _hidApiDeclaration = new HidApiDeclarations(255);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _hidApiDeclaration = new HidApiDeclarations(device.output_report_length);
            }
            else
            {
                throw new PlatformNotSupportedException();
            }

            // Returns the native error text read right after opening; per the summary, an empty
            // string means success.
            return GetError();
        }

        /// <summary>
        /// Checks current state if it is possible to use device object
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Device was not opened.
        /// </exception>
        /// <returns>True</returns>
        private bool AssertOK()
        {
            // Disposal is checked before the handle because Dispose also zeroes the handle, so a
            // disposed device reports ObjectDisposedException rather than "not opened".
            if (_disposedValue)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_devicePtr == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device not opened.");
            }

            return true;
        }

        /// <summary>
        /// Gets the device error.
        /// </summary>
        /// <returns><see cref="string" /> of the error</returns>
        public string GetError()
        {
            AssertOK();
            return HidApiDeclarations.HidError(_devicePtr);
        }

        /// <summary>
        /// Reads data from the device.
        /// </summary>
        /// <param name="data">The device output buffer.</param>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">The device is not open.</exception>
        public virtual void Read(out byte[] data)
        {
            AssertOK();

            // A negative return means failure; the error text is fetched immediately afterwards so
            // it refers to this call.
            if (HidApiDeclarations.HidRead(_hidApiDeclaration, _devicePtr, out data) < 0)
            {
                var error = HidApiDeclarations.HidError(_devicePtr);
                throw new InvalidOperationException("Could not read data: " + error);
            }
        }

        /// <summary>
        /// Reads text from the device.
        /// </summary>
        /// <returns>The read text.</returns>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">The device is not open.</exception>
        public virtual string Read()
        {
            Read(out var data);

            // ASCII decoding turns bytes above 127 into '?', and only trailing NULs are trimmed,
            // e.g. bytes 'O','K',0,0 give "OK" while NULs between characters stay in the string.
            return System.Text.Encoding.ASCII.GetString(data).TrimEnd('\0');
        }

        /// <summary>
        /// Writes the specified data to the device.
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The device is not open or the data could not be written.
        /// </exception>
        /// <exception cref="ArgumentNullException">'data' is null.</exception>
        public virtual void Write(byte[] data)
        {
            AssertOK();

            // Checked after AssertOK, so on a disposed or unopened device that exception wins over
            // the null-argument one.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (HidApiDeclarations.HidWrite(_devicePtr, data) < 0)
            {
                var error = HidApiDeclarations.HidError(_devicePtr);
                throw new InvalidOperationException("Could not write data: " + error);
            }
        }

        /// <summary>
        /// Writes text to the device.
        /// </summary>
        /// <param name="data">The data as text to send</param>
        public virtual void Write(string data)
        {
            // Encoding.ASCII.GetBytes throws ArgumentNullException for a null string before the
            // byte overload runs, and characters outside ASCII are sent as '?'.
            Write(System.Text.Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Reads the input report.
        /// </summary>
        /// <param name="data">The device output buffer.</param>
        /// <exception cref="ObjectDisposedException">
        /// The device instance was previously disposed. Disposal can occur by
        /// manually disposing the object or through the use of
        /// a `using` (`Using` in Visual Basic) clause.
        /// </exception>
        /// <exception cref="InvalidOperationException">The device is not open.</exception>
        public virtual void ReadInputReport(out byte[] data)
        {
            AssertOK();
            // Same failure handling as Read, but requests an input report, sized through the same
            // declarations object built in Open.
            if (HidApiDeclarations.HidGetInputReport(_hidApiDeclaration, _devicePtr, out data) < 0)
            {
                var error = HidApiDeclarations.HidError(_devicePtr);
                throw new InvalidOperationException("Could not read data: " + error);
            }
        }

        /// <summary>
        /// Both the Dispose and finalizer paths close the handle, since it is unmanaged; the
        /// _disposedValue guard makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (_devicePtr != IntPtr.Zero)
                {
                    // The handle is zeroed right after closing so no later check treats the closed
                    // handle as open.
                    HidApiDeclarations.HidClose(_devicePtr);
                    // Set our pointer to zero to indicate we've disposed
                    _devicePtr = IntPtr.Zero;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Closes the native handle if the caller never called Dispose.
        /// </summary>
        ~HidDevice()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            // The handle is already released, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }
        public override bool Equals(object obj)
        {
            // Two instances are equal when their paths match, even if they are separate handles;
            // Path throws on a disposed instance, so comparing one throws.
            return obj is HidDevice device && Path == device.Path;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Derived from Path alone, matching Equals; hashing a disposed instance throws for the
            // same reason.
            return Path.GetHashCode() * 17;
        }

        public virtual void SetNotBlocking(bool notblocking = true)
        {
            AssertOK();
            // The flag is passed straight through: true asks for non-blocking reads, false
            // restores blocking.
            HidApiDeclarations.HidSetNonBlocking(_devicePtr, notblocking);
        }
        

        public static bool operator ==(HidDevice left, HidDevice right)
        {
            // EqualityComparer.Default treats two nulls as equal and one null as unequal, and
            // otherwise calls the Equals override.
            return EqualityComparer<HidDevice>.Default.Equals(left, right);
        }

        public static bool operator !=(HidDevice left, HidDevice right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }
        #endregion Public
    }
}

/*
 * Wraps the native hidapi library so that one set of static methods works on 64-bit and 32-bit
 * Windows, Linux and macOS. The static constructor detects the platform once, stores it in _os and
 * calls hid_init, so the library is initialized before any other call can be made. Each public
 * method then switches on _os and forwards its arguments to one of four nested P/Invoke classes
 * that bind the same hidapi entry points from different library files. Strings cross the boundary
 * in two ways: Windows marshals UTF-16 directly, while Linux and macOS go through the UTF-32
 * helpers ToWideString and FromWideString. An instance holds only the read buffer length, so the
 * read and report-fetch methods take an instance to size the buffers they allocate.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Selnovik.HidApi.Native
{
    /// <summary>
    /// Mixes a static dispatch layer, shared by the whole process, with per-instance state that
    /// only sets buffer sizes for reads and report fetches.
    /// </summary>
    public class HidApiDeclarations
    {
        /// <summary>
        /// Runs once, before the first static call or instance creation. If it throws, the runtime
        /// wraps the exception in TypeInitializationException, and every later use of the type
        /// fails for the life of the process.
        /// </summary>
        static HidApiDeclarations()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // IntPtr.Size is 4 in a 32-bit process, so the choice follows the bitness of the
                // process and not of the OS. A 32-bit process on 64-bit Windows gets WindowsX86
                // and loads the 32-bit DLL, which it must do because one process cannot load a DLL
                // of the other bitness.
                _os = IntPtr.Size == 4 ? SupportedOS.WindowsX86 : SupportedOS.WindowsX64;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _os = SupportedOS.Linux;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _os = SupportedOS.MacOs;
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
            // This must come after _os is set, because HidInit dispatches on it. hidapi reports
            // failure as a negative return value.
            if (HidInit() < 0)
            {
                throw new InvalidOperationException("Could not initialize libusb/hidapi.");
            }
        }

        /// <summary>
        /// The value sizes every buffer that HidRead, HidGetInputReport and HidGetFeatureReport
        /// allocate for this instance. It should cover the largest report plus the report-ID byte.
        /// It must be at least 1 for HidGetFeatureReport, which writes to index 0 of the buffer.
        /// </summary>
        public HidApiDeclarations(uint readBufferLength)
        {
            _readBufferLength = readBufferLength;
        }

        /// <summary>
        /// Sends hid_init to the library that matches _os. The static constructor is its only
        /// caller here.
        /// </summary>
        private static int HidInit()
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    return NativeWindowsMethodsX64.HidInit();
                case SupportedOS.WindowsX86:
                    return NativeWindowsMethodsX86.HidInit();
                case SupportedOS.Linux:
                    return NativeLinuxMethods.HidInit();
                case SupportedOS.MacOs:
                    return NativeOsxMethods.HidInit();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns a pointer to hidapi's native linked list of device-info structures, or
        /// IntPtr.Zero if nothing matches. In hidapi, 0 for vendorId or productId acts as a
        /// wildcard. The list is owned by native code and must be released once through
        /// HidFreeEnumeration.
        /// </summary>
        public static IntPtr HidEnumerate(ushort vendorId, ushort productId)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    return NativeWindowsMethodsX64.HidEnumerate(vendorId, productId);
                case SupportedOS.WindowsX86:
                    return NativeWindowsMethodsX86.HidEnumerate(vendorId, productId);
                case SupportedOS.Linux:
                    return NativeLinuxMethods.HidEnumerate(vendorId, productId);
                case SupportedOS.MacOs:
                    return NativeOsxMethods.HidEnumerate(vendorId, productId);
                default:
                    throw new NotSupportedException();
            }
        }

        public static Version HidVersion()
        {
            // Picks the platform's hid_version binding with a switch expression. This has the same
            // effect as the switch statements in the other methods.
            var res = _os switch
            {
                SupportedOS.WindowsX64 => NativeWindowsMethodsX64.HidVersion(),
                SupportedOS.WindowsX86 => NativeWindowsMethodsX86.HidVersion(),
                SupportedOS.Linux => NativeLinuxMethods.HidVersion(),
                SupportedOS.MacOs => NativeOsxMethods.HidVersion(),
                _ => throw new NotSupportedException(),
            };
            // hid_version returns a pointer to a structure that the library keeps. It is copied
            // into a managed struct here and is not freed. The three fields map onto Version's
            // major, minor and build, so library version 0.14.0 becomes Version 0.14.0.
            var version = Marshal.PtrToStructure<HidApiTypes.HID_API_VERSION>(res);
            return new Version(version.major, version.minor, version.patch);
        }

        /// <summary>
        /// Returns a native device handle, or IntPtr.Zero if the device can't be opened. A null
        /// serialNumber reaches native code as a null pointer on every platform, and hidapi then
        /// opens the first device that matches the IDs.
        /// </summary>
        public static IntPtr HidOpen(ushort vendorId, ushort productId, string serialNumber)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    // On Windows, wchar_t is UTF-16, so the LPWStr attribute on the binding
                    // marshals the string directly.
                    return NativeWindowsMethodsX64.HidOpen(vendorId, productId, serialNumber);
                case SupportedOS.WindowsX86:
                    return NativeWindowsMethodsX86.HidOpen(vendorId, productId, serialNumber);
                case SupportedOS.Linux:
                    // On Linux and macOS the serial is passed as a null-terminated UTF-32 byte
                    // array to match the 4-byte wchar_t there.
                    return NativeLinuxMethods.HidOpen(vendorId, productId, ToWideString(serialNumber));
                case SupportedOS.MacOs:
                    return NativeOsxMethods.HidOpen(vendorId, productId, ToWideString(serialNumber));
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Releases the native handle. The IntPtr must not be used again afterwards, including in
        /// HidError.
        /// </summary>
        public static void HidClose(IntPtr device)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    NativeWindowsMethodsX64.HidClose(device);
                    break;
                case SupportedOS.WindowsX86:
                    NativeWindowsMethodsX86.HidClose(device);
                    break;
                case SupportedOS.Linux:
                    NativeLinuxMethods.HidClose(device);
                    break;
                case SupportedOS.MacOs:
                    NativeOsxMethods.HidClose(device);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Frees the whole list returned by HidEnumerate. Freeing it twice, or reading list entries
        /// after this call, touches released native memory.
        /// </summary>
        public static void HidFreeEnumeration(IntPtr deviceInfo)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    NativeWindowsMethodsX64.HidFreeEnumeration(deviceInfo);
                    break;
                case SupportedOS.WindowsX86:
                    NativeWindowsMethodsX86.HidFreeEnumeration(deviceInfo);
                    break;
                case SupportedOS.Linux:
                    NativeLinuxMethods.HidFreeEnumeration(deviceInfo);
                    break;
                case SupportedOS.MacOs:
                    NativeOsxMethods.HidFreeEnumeration(deviceInfo);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Opens a device by the platform path from an enumeration entry. The path is marshalled as
        /// a narrow LPStr because hidapi's path field is char*, not wchar_t*. The result is
        /// IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr HidOpenPath(string path)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    return NativeWindowsMethodsX64.HidOpenPath(path);
                case SupportedOS.WindowsX86:
                    return NativeWindowsMethodsX86.HidOpenPath(path);
                case SupportedOS.Linux:
                    return NativeLinuxMethods.HidOpenPath(path);
                case SupportedOS.MacOs:
                    return NativeOsxMethods.HidOpenPath(path);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads hidapi's last-error text for a device as a native wide string. FromWideString then
        /// decodes it in the platform's wchar_t width, and a null pointer comes back as a null
        /// string.
        /// </summary>
        public static string HidError(IntPtr device)
        {
            IntPtr res;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    res = NativeWindowsMethodsX64.HidError(device);
                    break;
                case SupportedOS.WindowsX86:
                    res = NativeWindowsMethodsX86.HidError(device);
                    break;
                case SupportedOS.Linux:
                    res = NativeLinuxMethods.HidError(device);
                    break;
                case SupportedOS.MacOs:
                    res = NativeOsxMethods.HidError(device);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return FromWideString(res);
        }

        /// <summary>
        /// Each call allocates a new buffer, and data is always the full buffer, even on error. The
        /// return value is the number of valid bytes, and hidapi returns -1 on error. For example,
        /// with a buffer length of 65 and an 8-byte report, res is 8 and only data[0..7] hold
        /// report bytes; the rest stay zero.
        /// </summary>
        public static int HidRead(HidApiDeclarations hidApiDeclaration, IntPtr device, out byte[] data)
        {
            var bytearray = new byte[hidApiDeclaration._readBufferLength];
            int res;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    res = NativeWindowsMethodsX64.HidRead(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.WindowsX86:
                    res = NativeWindowsMethodsX86.HidRead(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.Linux:
                    res = NativeLinuxMethods.HidRead(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.MacOs:
                    res = NativeOsxMethods.HidRead(device, bytearray, bytearray.Length);
                    break;
                default:
                    throw new NotSupportedException();
            }
            data = bytearray;
            return res;
        }

        /// <summary>
        /// Like the overload above, but it waits at most timeout milliseconds. In hidapi, -1 blocks
        /// until data arrives, and a return of 0 means the timeout passed with no report.
        /// </summary>
        public static int HidRead(HidApiDeclarations hidApiDeclaration, IntPtr device, out byte[] data, int timeout)
        {
            var bytearray = new byte[hidApiDeclaration._readBufferLength];
            int result;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    result = NativeWindowsMethodsX64.HidReadTimeout(device, bytearray, bytearray.Length, timeout);
                    break;
                case SupportedOS.WindowsX86:
                    result = NativeWindowsMethodsX86.HidReadTimeout(device, bytearray, bytearray.Length, timeout);
                    break;
                case SupportedOS.Linux:
                    result = NativeLinuxMethods.HidReadTimeout(device, bytearray, bytearray.Length, timeout);
                    break;
                case SupportedOS.MacOs:
                    result = NativeOsxMethods.HidReadTimeout(device, bytearray, bytearray.Length, timeout);
                    break;
                default:
                    throw new NotSupportedException();
            }
            data = bytearray;
            return result;
        }

        /// <summary>
        /// Sends a copy of data rather than the caller's array, with the full array length. hidapi
        /// treats byte 0 as the report ID, so a device without numbered reports needs a leading 0
        /// byte. Example: a 64-byte payload is sent as a 65-byte array. A null data throws before
        /// any native call.
        /// </summary>
        public static int HidWrite(IntPtr device, byte[] data)
        {
            var bytearray = new byte[data.Length];
            Array.Copy(data, 0, bytearray, 0, data.Length);
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    return NativeWindowsMethodsX64.HidWrite(device, bytearray, bytearray.Length);
                case SupportedOS.WindowsX86:
                    return NativeWindowsMethodsX86.HidWrite(device, bytearray, bytearray.Length);
                case SupportedOS.Linux:
                    return NativeLinuxMethods.HidWrite(device, bytearray, bytearray.Length);
                case SupportedOS.MacOs:
                    return NativeOsxMethods.HidWrite(device, bytearray, bytearray.Length);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The native int result is discarded, so a failure to switch modes is not visible to
        /// callers. After nonblocking is set to true, HidRead returns 0 at once when no report is
        /// waiting.
        /// </summary>
        public static void HidSetNonBlocking(IntPtr device, bool nonblock)
        {
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    NativeWindowsMethodsX64.HidSetNonBlocking(device, nonblock);
                    break;
                case SupportedOS.WindowsX86:
                    NativeWindowsMethodsX86.HidSetNonBlocking(device, nonblock);
                    break;
                case SupportedOS.Linux:
                    NativeLinuxMethods.HidSetNonBlocking(device, nonblock);
                    break;
                case SupportedOS.MacOs:
                    NativeOsxMethods.HidSetNonBlocking(device, nonblock);
                    break;
            }
        }

        /// <summary>
        /// The buffer starts zeroed, so byte 0, which hidapi reads as the report ID, asks for
        /// report 0. The return value is the byte count, including the report-ID byte, or -1 on
        /// error.
        /// </summary>
        public static int HidGetInputReport(HidApiDeclarations hidApiDeclaration, IntPtr device, out byte[] data)
        {
            var bytearray = new byte[hidApiDeclaration._readBufferLength];
            int res;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    res = NativeWindowsMethodsX64.HidGetInputReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.WindowsX86:
                    res = NativeWindowsMethodsX86.HidGetInputReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.Linux:
                    res = NativeLinuxMethods.HidGetInputReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.MacOs:
                    res = NativeOsxMethods.HidGetInputReport(device, bytearray, bytearray.Length);
                    break;
                default:
                    throw new NotSupportedException();
            }
            data = bytearray;
            return res;
        }

        /// <summary>
        /// Uses the same buffer handling as HidGetInputReport, except that the caller picks the
        /// report ID. For example, reportId 3 with a 65-byte buffer sends a request whose first
        /// byte is 3. On success, data[0] holds the ID and the count covers it.
        /// </summary>
        public static int HidGetFeatureReport(HidApiDeclarations hidApiDeclaration, IntPtr device, out byte[] data, byte reportId = 0)
        {
            var bytearray = new byte[hidApiDeclaration._readBufferLength];
            // hidapi reads the number of the requested report from the first byte.
            bytearray[0] = reportId;
            int res;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    res = NativeWindowsMethodsX64.HidGetFeatureReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.WindowsX86:
                    res = NativeWindowsMethodsX86.HidGetFeatureReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.Linux:
                    res = NativeLinuxMethods.HidGetFeatureReport(device, bytearray, bytearray.Length);
                    break;
                case SupportedOS.MacOs:
                    res = NativeOsxMethods.HidGetFeatureReport(device, bytearray, bytearray.Length);
                    break;
                default:
                    throw new NotSupportedException();
            }
            data = bytearray;
            return res;
        }

        /// <summary>
        /// Passes the caller's array and length straight through, with no copy. length must not be
        /// larger than data.Length, and data[0] must hold the report ID. The instance argument
        /// plays no part in the call.
        /// </summary>
        public static int HidSendFeatureReport(HidApiDeclarations hidApiDeclaration, IntPtr device, byte[] data, int length)
        {
            int res;
            switch (_os)
            {
                case SupportedOS.WindowsX64:
                    res = NativeWindowsMethodsX64.HidSendFeatureReport(device, data, length);
                    break;
                case SupportedOS.WindowsX86:
                    res = NativeWindowsMethodsX86.HidSendFeatureReport(device, data, length);
                    break;
                case SupportedOS.Linux:
                    res = NativeLinuxMethods.HidSendFeatureReport(device, data, length);
                    break;
                case SupportedOS.MacOs:
                    res = NativeOsxMethods.HidSendFeatureReport(device, data, length);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return res;
        }


        // hidapi's strings are wchar_t: UTF-16 on Windows, UTF-32 on Linux and macOS.
        private static byte[] ToWideString(string text)
        {
            // The appended "\0" becomes four zero bytes, which ends the string for native code.
            // Encoding.UTF32 is little-endian, so "AB" becomes 12 bytes: 41 00 00 00, 42 00 00 00,
            // then 00 00 00 00. A null text stays null, so HidOpen passes a null pointer.
            return text == null ? null : Encoding.UTF32.GetBytes(text + "\0");
        }

        /// <summary>
        /// Turns a native wchar_t string into a managed string in the width that matches _os.
        /// </summary>
        private static string FromWideString(IntPtr text)
        {
            // A null pointer also takes this branch because PtrToStringUni returns null for
            // IntPtr.Zero. The UTF-32 scan below would read through a null pointer.
            if (text == IntPtr.Zero || _os == SupportedOS.WindowsX64 || _os == SupportedOS.WindowsX86)
            {
                return Marshal.PtrToStringUni(text);
            }
            var length = 0;
            // length is a byte offset that moves one 4-byte unit at a time until it reaches the
            // zero terminator. For "AB" the units are 0x41, 0x42 and 0, so the loop stops with
            // length 8 and the terminator is left out of the copy.
            while (Marshal.ReadInt32(text, length) != 0)
            {
                length += 4;
            }
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF32.GetString(bytes);
        }

        /// <summary>
        /// Binds hidapi from a 64-bit DLL given by a relative path in a win-X64 subfolder. Every
        /// entry point uses the Cdecl calling convention, matching hidapi's exports.
        /// </summary>
        private class NativeWindowsMethodsX64
        {
            private const string API = "win-X64\\hidapi.dll";

            [DllImport(API, EntryPoint = "hid_init", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidInit();
            [DllImport(API, EntryPoint = "hid_enumerate", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidEnumerate(ushort vendorId, ushort productId);
            /// <summary>
            /// LPWStr marshals the managed UTF-16 string as a null-terminated wchar_t pointer,
            /// which matches Windows wchar_t.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_open", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpen(ushort vendorId, ushort productId, [MarshalAs(UnmanagedType.LPWStr)] string serialNumber);
            [DllImport(API, EntryPoint = "hid_close", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidClose(IntPtr device);
            [DllImport(API, EntryPoint = "hid_free_enumeration", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidFreeEnumeration(IntPtr deviceInfo);
            /// <summary>
            /// The bool is marshalled as a 4-byte Win32 BOOL, which has the same width as the C int
            /// that hid_set_nonblocking expects.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_set_nonblocking", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSetNonBlocking(IntPtr device, [MarshalAs(UnmanagedType.Bool)]bool nonblock);
            [DllImport(API, EntryPoint = "hid_error", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidError(IntPtr device);
            [DllImport(API, EntryPoint = "hid_open_path", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpenPath([MarshalAs(UnmanagedType.LPStr)] string path);
            [DllImport(API, EntryPoint = "hid_send_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSendFeatureReport(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            /// <summary>
            /// [Out] marks the array as filled by native code, so the bytes that hidapi writes are
            /// in the managed array when the call returns.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_get_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetFeatureReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_input_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetInputReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidRead(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read_timeout", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidReadTimeout(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length, int milliseconds);
            [DllImport(API, EntryPoint = "hid_write", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidWrite(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_indexed_string", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetIndexedString(IntPtr device, int string_index, StringBuilder bufString, uint maxLen);
            [DllImport(API, EntryPoint = "hid_version", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidVersion();
        }

        /// <summary>
        /// Matches NativeWindowsMethodsX64 entry for entry but loads the 32-bit DLL from a win-X86
        /// subfolder. It is chosen when IntPtr.Size is 4.
        /// </summary>
        private class NativeWindowsMethodsX86
        {
            private const string API = "win-X86\\hidapi.dll";

            [DllImport(API, EntryPoint = "hid_init", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidInit();
            [DllImport(API, EntryPoint = "hid_enumerate", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidEnumerate(ushort vendorId, ushort productId);
            [DllImport(API, EntryPoint = "hid_open", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpen(ushort vendorId, ushort productId, [MarshalAs(UnmanagedType.LPWStr)] string serialNumber);
            [DllImport(API, EntryPoint = "hid_close", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidClose(IntPtr device);
            [DllImport(API, EntryPoint = "hid_free_enumeration", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidFreeEnumeration(IntPtr deviceInfo);
            [DllImport(API, EntryPoint = "hid_set_nonblocking", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSetNonBlocking(IntPtr device, [MarshalAs(UnmanagedType.Bool)]bool nonblock);
            [DllImport(API, EntryPoint = "hid_error", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidError(IntPtr device);
            [DllImport(API, EntryPoint = "hid_open_path", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpenPath([MarshalAs(UnmanagedType.LPStr)] string path);
            [DllImport(API, EntryPoint = "hid_send_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSendFeatureReport(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetFeatureReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_input_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetInputReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidRead(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read_timeout", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidReadTimeout(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length, int milliseconds);
            [DllImport(API, EntryPoint = "hid_write", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidWrite(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_indexed_string", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetIndexedString(IntPtr device, int string_index, StringBuilder bufString, uint maxLen);
            [DllImport(API, EntryPoint = "hid_version", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidVersion();
        }

        /// <summary>
        /// Binds the libusb-based build of hidapi by its bare name. On Linux the runtime loader
        /// tries name variants such as the .so suffix when it resolves it.
        /// </summary>
        private class NativeLinuxMethods
        {
            private const string API = "libhidapi-libusb";

            [DllImport(API, EntryPoint = "hid_init", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidInit();
            [DllImport(API, EntryPoint = "hid_enumerate", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidEnumerate(ushort vendorId, ushort productId);
            /// <summary>
            /// serialNumber is a byte[] here, so the pre-encoded UTF-32 bytes from ToWideString
            /// reach native code unchanged, as a pointer to the first byte.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_open", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpen(ushort vendorId, ushort productId, byte[] serialNumber);
            [DllImport(API, EntryPoint = "hid_close", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidClose(IntPtr device);
            [DllImport(API, EntryPoint = "hid_free_enumeration", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidFreeEnumeration(IntPtr deviceInfo);
            [DllImport(API, EntryPoint = "hid_set_nonblocking", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSetNonBlocking(IntPtr device, [MarshalAs(UnmanagedType.Bool)]bool nonblock);
            /// <summary>
            /// hid_error's result is left as an IntPtr because the wide string has to be decoded as
            /// UTF-32 by FromWideString, not by the default marshaller.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_error", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidError(IntPtr device);
            [DllImport(API, EntryPoint = "hid_open_path", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpenPath([MarshalAs(UnmanagedType.LPStr)] string path);
            [DllImport(API, EntryPoint = "hid_send_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSendFeatureReport(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetFeatureReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_input_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetInputReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidRead(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read_timeout", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidReadTimeout(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length, int milliseconds);
            [DllImport(API, EntryPoint = "hid_write", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidWrite(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_indexed_string", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetIndexedString(IntPtr device, int string_index, StringBuilder bufString, uint maxLen);
            [DllImport(API, EntryPoint = "hid_version", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidVersion();
        }

        /// <summary>
        /// Binds hidapi on macOS through hidapi.dylib. Like Linux, it takes the serial number as a
        /// UTF-32 byte array.
        /// </summary>
        private class NativeOsxMethods
        {
            private const string API = "hidapi.dylib";

            [DllImport(API, EntryPoint = "hid_init", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidInit();
            [DllImport(API, EntryPoint = "hid_enumerate", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidEnumerate(ushort vendorId, ushort productId);
            /// <summary>
            /// The byte[] signature matches the Linux binding, so HidOpen can send the output of
            /// ToWideString to either one.
            /// </summary>
            [DllImport(API, EntryPoint = "hid_open", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpen(ushort vendorId, ushort productId, byte[] serialNumber);
            [DllImport(API, EntryPoint = "hid_close", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidClose(IntPtr device);
            [DllImport(API, EntryPoint = "hid_free_enumeration", CallingConvention = CallingConvention.Cdecl)]
            public static extern void HidFreeEnumeration(IntPtr deviceInfo);
            [DllImport(API, EntryPoint = "hid_set_nonblocking", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSetNonBlocking(IntPtr device, [MarshalAs(UnmanagedType.Bool)]bool nonblock);
            [DllImport(API, EntryPoint = "hid_error", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidError(IntPtr device);
            [DllImport(API, EntryPoint = "hid_open_path", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidOpenPath([MarshalAs(UnmanagedType.LPStr)] string path);
            [DllImport(API, EntryPoint = "hid_send_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidSendFeatureReport(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_feature_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetFeatureReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_input_report", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetInputReport(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidRead(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_read_timeout", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidReadTimeout(IntPtr device, [Out][MarshalAs(UnmanagedType.LPArray)]byte[] data, int length, int milliseconds);
            [DllImport(API, EntryPoint = "hid_write", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidWrite(IntPtr device, [MarshalAs(UnmanagedType.LPArray)]byte[] data, int length);
            [DllImport(API, EntryPoint = "hid_get_indexed_string", CallingConvention = CallingConvention.Cdecl)]
            public static extern int HidGetIndexedString(IntPtr device, int string_index, StringBuilder bufString, uint maxLen);
            [DllImport(API, EntryPoint = "hid_version", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr HidVersion();
        }

        /// <summary>
        /// Set only in the static constructor and read by every dispatch switch, so all calls in
        /// the process go to the same native library.
        /// </summary>
        private static readonly SupportedOS _os;
        /// <summary>
        /// Buffer size in bytes for reads and report fetches. It is fixed when the instance is
        /// created.
        /// </summary>
        private readonly uint _readBufferLength;

        /// <summary>
        /// Windows is split by process bitness because each bitness loads its own DLL. Linux and
        /// macOS each have one value, and the library name decides what gets loaded.
        /// </summary>
        private enum SupportedOS
        {
            WindowsX64,
            WindowsX86,
            Linux,
            MacOs
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Selnovik.HidApi.Native
{
    public class HidApiTypes
    {
        public struct HID_API_VERSION
        {
            public int major;
            public int minor;
            public int patch;
        }
        
        // Handle for the API instance.
        [StructLayout(LayoutKind.Sequential)]
        public struct HID_DEVICE
        {
            public IntPtr device_handle;
            [MarshalAs(UnmanagedType.Bool)]
            public bool blocking;
            public ushort output_report_length;
            //  Size of the Output report, including the Report ID (if
            //  there is one). May not be set.
            public uint input_report_length;
            //  Size of the Input report, including the Report ID (if
            //  there is one).
            //  A HID report is the data, formatted in a specific format, that one sends or receives the device.
            public IntPtr last_error_str; //wchar_t *last_error_str;
            public uint last_error_num; //DWORD last_error_num;
            [MarshalAs(UnmanagedType.Bool)]
            public bool read_pending;
            public IntPtr read_buf; //char *read_buf;

            OVERLAPPED ol;
        }

        // hid_device_info - Device Information structure
        //
        // This structure contains detailed information about an HID device.
        //
        // `typedef struct hid_device_info` is defined in `dll/hidapi.h` as well as `HID_API_EXPORT struct HID_API_CALL hid_device_info`:
        //

        [StructLayout(LayoutKind.Sequential)]
        public struct HID_DEVICE_INFO
        {
            /** Platform-specific device path */
            [MarshalAs(UnmanagedType.LPStr)]
            public string path;

            /** Device Vendor ID */
            public ushort vendor_id;

            /** Device Product ID */
            public ushort product_id;

            /** Serial Number */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string serial_number;

            /** Device Release Number in binary-coded decimal, also known as Device Version Number */
            public ushort release_number;

            /** Manufacturer String */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string manufacturer_string;

            /** Product string */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string product_string;

            /* Usage Page for this Device/Interface
             * (Windows/Mac/hidraw only) */
            public ushort usage_page;

            /* Usage for this Device/Interface
             * (Windows/Mac/hidraw only) */
            public ushort usage;

            /** The USB interface which this logical device represents.
             *
             * Valid on both Linux implementations in all cases, and valid on the
             * Windows implementation only if the device contains more than one
             * interface.
             *
             * For all non-USB device types or for non-composite devices this value is -1 */
            public int interface_number;

            /** Pointer to the next device */
            public IntPtr next;
        }

        // OVERLAPPED STRUCT
        [StructLayout(LayoutKind.Sequential)]
        public struct OVERLAPPED
        {
            private IntPtr internal_;
            private IntPtr internalHigh;
            private uint offset;
            private uint offsetHigh;
            private IntPtr Pointer;
            private IntPtr hEvent;
        }
    }
}

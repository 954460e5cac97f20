/*
 * Records an error code for a HID device and the moment it occurred as a DateTime; the owning
 * device is attached through a settable reference that the constructor leaves null.
 */
using System;

namespace Selnovik.HidDevice.Shared.Domain
{
    public class HidDeviceError
    {
        public int Id { get; private set; }
        public int ErrorCode { get; set; }
        public DateTime TimeStamp { get; set; }

        public SelnovikHidDevice SelnovikHidDevice { get; set; }
        public HidDeviceError()
        {
        }
        public HidDeviceError(int id, int errorCode, DateTime timeStamp)
        {
            Id = id;
            ErrorCode = errorCode;
            TimeStamp = timeStamp;
        }
    }
}

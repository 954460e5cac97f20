/*
 * Status codes read from a response's status byte and written into requests. Values 0 to 9 run in
 * sequence, while the no-commands code stands apart at 0x49.
 */
namespace Selnovik.TeleshakeAcUsb.Communication
{
    public enum MessageStatus : int
    {
        HIDCommandOk = 0,
        HIDCommandCommandTimeout = 1,
        HIDCommandReadWithoutWrite = 2,
        HIDCommandNotExecutable = 3,
        HIDCommandUnknown = 4,
        HIDCommandWrongParameter = 5,
        HIDDeviceRestartDetected = 6,
        HIDDeviceCannotCool = 7,
        HIDWrongKey = 8,
        HIDInformationUpdateInProgress = 9,
        HIDNoCommandsInList = 0x49
    }
}

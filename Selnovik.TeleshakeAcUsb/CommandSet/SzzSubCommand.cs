/*
 * Sub-command codes as bytes, starting at 0x01 with each later member one higher, so Delay is
 * 0x13. Inserting a member shifts every value after it.
 */
namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public enum SzzSubCommand : byte
    {
        FileOpenRead = 0x01,
        FileOpenWrite,
        FileRead,
        FileWrite,
        FileClose,
        Delete,
        OpenDir,
        ListNextDir,
        CloseDir,
        CreateDir,
        GetId,
        SetThread,
        GetThread,
        SetDriveState,
        GetDriveState,
        SetModeOperation,
        GetModeOperation,
        Measurement,
        Delay
    };
}

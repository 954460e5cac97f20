/*
 * Device error codes, written in hex from 0x00 to 0xFE. The values have gaps, so a member's value
 * cannot be inferred from its position in the list.
 */
namespace Selnovik.TeleshakeAcUsb
{
    public enum ErrorCodes : int
    {
        /// <summary>
        /// Zero means no error, so a frame whose error field is zeroed reads as NoError.
        /// </summary>
        NoError = 0x00,
        USupplyOutOfRange = 0x01,
        USupplyLoss = 0x02,
        DeviceTempTooHigh = 0x08,
        TempSensorDifference = 0x0C,
        TempContrSensorShort = 0x10,
        TempMonitorSensorShort = 0x11,
        TempContrSensorCableBreak = 0x12,
        TempMonitorSensorCableBreak = 0x13,
        ClampErrorOpen = 0x1C,
        ClampErrorClose = 0x20,
        ClampErrorUnknownPos = 0x21,
        ShakerNotOnTarget = 0x22,
        TempNotOnTarget = 0x23,
        SPICommError = 0x26,
        MotorOverCurrent = 0x28,
        PowerUnderVoltage = 0x2B,
        PowerOverVoltage = 0x2D,
        MotorVelocityOnTarget = 0x2E,
        MotorPositionOnTarget = 0x2F,
        LogicOverVoltage = 0x30,
        LogicUnderVoltage = 0x31,
        ServoOverCurrent = 0x32,
        MotorSensorCRC = 0x33,
        RtosResourceNotFound = 0xFE,
    }
}

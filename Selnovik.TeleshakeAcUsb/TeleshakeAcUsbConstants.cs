using System;
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb
{
    /// <summary>
    /// Constants verwendet zur Kommunikation mit dem Teleshake AC USB HID Gerät
    /// </summary>
    public static class TeleshakeAcUsbConstants
    {
        /// <summary>
        /// Länge einer Kommandonachricht die an das Gerät geschickt wird (inkl. Vorfeldbyte für HID API)
        /// </summary>
        public const int HID_REQUEST_MESSAGE_BYTE_LENGTH = 65;
        /// <summary>
        /// Länge einer Antwortnachricht die vom Gerät geschickt wird
        /// </summary>
        public const int HID_RESPONSE_MESSAGE_BYTE_LENGTH = 64;
        /// <summary>
        /// Index des HID Report Byte. Das is Byte kann nur auf 0 gesetzt werden
        /// </summary>
        public const int HID_REQUEST_REPORT_BYTE_INDEX = 0;
        /// <summary>
        /// Anfang eine Kommandonachricht. Das Kommandonachrichtenanfang kann auf 0 oder 1 gesetzt werden
        /// </summary>
        public const int HID_REQUEST_START_INDEX = 1;
        /// <summary>
        /// Anfang einer Antwortnachricht. Die Antwortnachricht fängt mit dem ersten Byte an
        /// </summary>
        public const int HID_RESPONSE_START_INDEX = 0;
        /// <summary>
        /// Länge eines Kommandos. Ein Kommando hat immer zwei Bytes. Das erste gibt die Kommandotypfamilie, das zweite den konkreten Kommandotyp an 
        /// </summary>
        public const int HID_COMMAND_LENGTH = 2;
        /// <summary>
        /// Index des Statusbytes in einer Kommandonachricht (wird bei jeder Kommandonachricht auf 0 gesetzt)
        /// </summary>
        public const int HID_REQUEST_STATUSMESSAGE_INDEX = 3;
        /// <summary>
        /// Index des Statusbytes in einer Antwortnachricht. Das Statusbyte gibt an, wie der Ausführungsstatus des Kommandos ist. Zusätzlich wird dort das Length-Byte abgelegt
        /// </summary>
        public const int HID_RESPONSE_STATUSMESSAGE_INDEX = 2;
        /// <summary>
        /// hier wird angegeben wieviele Metadaten in einer Kommandonachricht mitgeschickt werden
        /// - ein Byte für das Vorfeldbyte, das vom HID-API verlangt wird
        /// - ein Byte für das Reportbyte des HIDS 
        /// - zwei Bytes für das zweiteilige Kommando
        /// - ein Byte für das Ausführungsstatusbyte (wird vom Device zur Ausführungsstatusanzeige verwendet) 
        /// </summary>
        public const int HID_REQUEST_MESSAGE_METADATA_LENGTH = HID_REQUEST_START_INDEX + HID_REQUEST_REPORT_BYTE_INDEX + HID_COMMAND_LENGTH + 1;
        /// <summary>
        /// hier wird angegeben wieviele Metadaten in einer Antwortnachricht mitgeschickt werden. Entweder das erste Byte, da in einer Antwortnachricht immer mit dem ersten Byte angefangen wird oder eben der Element Index im C# Array der mit 0 beginnt und nicht bei 1 
        /// </summary>
        public const int HID_RESPONSE_MESSAGE_METADATA_LENGTH = HID_RESPONSE_START_INDEX + HID_COMMAND_LENGTH + 1;
        /// <summary>
        /// Anzahl der Bytes, die für den Inhalt einer Kommandonachricht verwendet werden
        /// </summary>
        public const int HID_REQUEST_MESSAGE_PAYLOAD = HID_REQUEST_MESSAGE_BYTE_LENGTH - HID_REQUEST_MESSAGE_METADATA_LENGTH;
        /// <summary>
        /// Anzahl der Bytes, die für den Inhalt einer Antwortnachricht verwendet werden
        /// </summary>
        public const int HID_RESPONSE_MESSAGE_PAYLOAD = HID_RESPONSE_MESSAGE_BYTE_LENGTH - HID_RESPONSE_MESSAGE_METADATA_LENGTH;

        public const int HID_MESSAGE_PAYLOAD_PASSWORD_PARAMETER_LENGTH = 8;
        public const int HID_MESSAGE_PAYLOAD_OPEN_FILE_WRITE_LENGTH = 10;
        public const int HID_MESSAGE_PAYLOAD_FILE_WRITE_LENGTH = 10;

        public const int HID_MESSAGE_PAYLOAD_META_DATA_SUBCMD_LENGTH = 9;
        public const int HID_REQUEST_MESSAGE_PAYLOAD_FILEPART_FULL_LENGTH = 51;

        /// <summary>
        /// Länge des Befehls in einer Nachricht. Da alle Kommandobefehle mit zwei Bytes codiert sind immer 2 
        /// </summary>
        public const int COMMAND_BYTES_LENGTH = 2;

        /// <summary>
        /// die Zeit die im Standardfall auf die Ausführung eines Kommandos gewartet wird
        /// </summary>
        public const int DEFAULT_COMMAND_DURATION_IN_MILLISECONDS = 5;
        /// <summary>
        /// Das Gerät antwortet auf den Empfang einer Kommandonachricht nicht
        /// </summary>
        public const string REC = "REC";
        /// <summary>
        /// Das Gerät sendet seine Auführungsbefehle weiter ans NE (darüber kommuniziert das Gerät direkt mit dem USB Stack).
        /// Das kann sinnvoll sein, weil das Gerät noch nicht fertig gestartet ist und die USB Schnittstelle noch nicht konfiguriert wurde 
        /// </summary>
        public const string RNE = "RNE";
        /// <summary>
        /// die empfangene und zu interpretierende Kommandonachricht des Geräts, weil sie fehlerhaft war (fehlerhafte Länge, Kommando mit fehlerhafter speziellerer Zweitcodierung,...)
        /// </summary>
        public const string SEC = "SEC";
        /// <summary>
        /// Das Gerät ist im BootLoader Mode und antwortet nach wie vor setzt es das Status-Byte auf Zero
        /// </summary>
        public const string SZZ = "SZZ";
        /// <summary>
        /// wie lange auf eine Antwort des Geräts  wird in Millisekunden gewartet
        /// </summary>
        public const int REQUEST_RESPONSE_TIMEOUT_IN_MILLISECONDS = 3000;
        /// <summary>
        /// Resource name für die Ressource in der die Kommandodefinitionsdatei ist, die dem Kommando immer mitgegeben wird das Programm zu laden.
        /// Dort ist eine Liste mit allen Kommandobefehlen und welche Datentypen für die Parameter in den zugehörigen Kommandonachrichten verwendet werden 
        /// </summary>
        public const string COMMAND_DEFINITIONS_RESOURCE_NAME = "Selnovik.TeleshakeAcUsb.CommandDefinitions.json";

        public static Dictionary<ErrorCodes, string> ErrorCodeDescriptionMap = new Dictionary<ErrorCodes, string>()
        {
            {
                ErrorCodes.NoError,
                "No Error"
            },
            {
                ErrorCodes.USupplyOutOfRange,
                "Voltage Power Supply Out Of Range"
            },
            {
                ErrorCodes.USupplyLoss,
                "Voltage Power Supply Loss"
            },
            {
                ErrorCodes.DeviceTempTooHigh,
                "Device Temperature is too high"
            },
            {
                ErrorCodes.TempSensorDifference,
                "The difference between the control and monitor temperature sensors is too high"
            },
            {
                ErrorCodes.TempContrSensorShort,
                "Temp Control Sensor short"
            },
            {
                ErrorCodes.TempMonitorSensorShort,
                "Temp Monitor Sensor short"
            },
            {
                ErrorCodes.TempContrSensorCableBreak,
                "Temp Control Sensor cable break"
            },
            {
                ErrorCodes.TempMonitorSensorCableBreak,
                "Temp Monitor Sensor cable break"
            },
            {
                ErrorCodes.ClampErrorOpen,
                "Clamps could not open"
            },
            {
                ErrorCodes.ClampErrorClose,
                "Clamps could not close"
            },
            {
                ErrorCodes.ClampErrorUnknownPos,
                "Clamps position unknown"
            },
            {
                ErrorCodes.ShakerNotOnTarget,
                "Motor cannot reach the target"
            },
            {
                ErrorCodes.TempNotOnTarget,
                "Temp Module cannot reach the target"
            },
            {
                ErrorCodes.SPICommError,
                "Error in the SPI communication"
            },
            {
                ErrorCodes.MotorOverCurrent,
                "Motor Overcurrent fault"
            },
            {
                ErrorCodes.PowerUnderVoltage,
                "Power Undervoltage fault"
            },
            {
                ErrorCodes.PowerOverVoltage,
                "Power Overvoltage fault"
            },
            {
                ErrorCodes.MotorVelocityOnTarget,
                "Motor Velocity On Target"
            },
            {
                ErrorCodes.MotorPositionOnTarget,
                "Motor Position On Target"
            },
            {
                ErrorCodes.LogicOverVoltage,
                "Logic Overvoltage fault"
            },
            {
                ErrorCodes.LogicUnderVoltage,
                "Logic Undervoltage fault"
            },
            {
                ErrorCodes.ServoOverCurrent,
                "Servo Overcurrent fault"
            },
            {
                ErrorCodes.RtosResourceNotFound,
                "Rtos Resource not available"
            },
            {
                ErrorCodes.MotorSensorCRC,
                "Motor sensor incorrect crc"
            }
        };

        public static Dictionary<string, string> DeviceType = new Dictionary<string, string>
        {
            { "7100180", "Teleshake AC USB 2mm" },
            { "7100181", "Teleshake AC USB 3mm" },
            { "7100182", "Teleshake 95 AC USB 2mm" },
            { "7100183", "Teleshake 95 AC USB 3mm" },
            { "7100184", "Teleshake 95 AC USB 3mm" }
        };

        public static Dictionary<string, short> MaxRPMPerDevice = new Dictionary<string, short>
        {
            { "7100180", 3000 },
            { "7100181", 2000 },
            { "7100182", 3000 },
            { "7100183", 2000 },
            { "7100184", 3000 }
        };

        public static Dictionary<byte, string> StatusByteText = new Dictionary<byte, string>
        {
            { 0, "OK" },
            { 3, "Command not executable" },
            { 4, "Command unknown" },
            { 5, "Wrong parameter" },
            { 8, "Wrong key" }
        };
    }
}

/*
 * A contract for raising USB connect and removal events between StartMonitoring and StopMonitoring
 * calls.
 */
using System;

namespace Infrastructure.Services;

public interface IUSBDeviceChangeMonitor
{
    event Action<UsbDeviceStatusChanged> ConnectedDevicesStatusChanged;
    void StartMonitoring();
    void StopMonitoring();
}

public enum UsbDeviceStatusChanged
{
    DeviceConnected,
    DeviceRemoved
}

/*
 * Contract for a runnable script. It holds a root node with child elements, the USB device the
 * script targets, and a cancellation source that can be reset for each run. It also carries the
 * start time, progress and expected duration used to report the expected end.
 */
using Selnovik.HidDevice.Shared.Domain;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Selnovik.TeleshakeAcUsb.Scripting
{
    public interface IScript
    {
        bool IsRunning { get; set; }

        CancellationTokenSource CancellationTokenSource { get; }

        int ExpectedDurationInMilliseconds { get; }

        int CurrentProgressInMilliseconds { get; set; }

        DateTime ExpectedEnd { get; }

        DateTime StartTimestamp { get; set; }

        IUsbDevice Device { get; }

        IScriptElementBase RootScriptElement { get; }

        void SetUsbDevice(IUsbDevice usbDevice);

        void AddChildToRootNode(IScriptElement child);

        void AddChildrenToRootNode(IEnumerable<IScriptElement> children);

        void ResetCancellationTokenSource();
    }
}

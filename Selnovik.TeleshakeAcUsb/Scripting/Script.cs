/*
 * Holds a loaded script's state: the unit it targets, its cancellation source and its expected
 * duration, plus timing values that callers set while it runs. Elements hang under a private root
 * node that only keeps a child list; AddChildrenToRootNode appends to that list. ExpectedEnd is
 * recomputed from StartTimestamp on each read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Selnovik.HidDevice.Shared.Domain;

namespace Selnovik.TeleshakeAcUsb.Scripting
{
    /// <summary>A loaded script: its elements under one root, the unit it runs on and its token.</summary>
    public class Script : IScript
    {
        /// <summary>
        /// A node with no content of its own, serving only as the parent of the top-level elements.
        /// </summary>
        private sealed class RootElement : IScriptElementBase
        {
            public List<IScriptElement> Children { get; } = new List<IScriptElement>();
        }

        public Script(IUsbDevice device, CancellationTokenSource cancellationTokenSource, int expectedDurationInMilliseconds)
        {
            Device = device;
            CancellationTokenSource = cancellationTokenSource;
            ExpectedDurationInMilliseconds = expectedDurationInMilliseconds;
        }

        public bool IsRunning { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; }
        public int ExpectedDurationInMilliseconds { get; }
        public int CurrentProgressInMilliseconds { get; set; }
        /// <summary>
        /// For example, a start at 10:00:00 with 90000 ms expected gives 10:01:30. Before
        /// StartTimestamp is set, the sum counts from DateTime.MinValue.
        /// </summary>
        public DateTime ExpectedEnd => StartTimestamp.AddMilliseconds(ExpectedDurationInMilliseconds);
        public DateTime StartTimestamp { get; set; }
        public IUsbDevice Device { get; }
        public IScriptElementBase RootScriptElement { get; } = new RootElement();

        public void SetUsbDevice(IUsbDevice usbDevice)
        {
            throw new NotImplementedException();
        }

        public void AddChildToRootNode(IScriptElement child)
        {
            throw new NotImplementedException();
        }

        public void AddChildrenToRootNode(IEnumerable<IScriptElement> children)
        {
            // The elements are appended after any already present, in the order given; a null
            // sequence throws ArgumentNullException.
            RootScriptElement.Children.AddRange(children);
        }

        public void ResetCancellationTokenSource()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * An immutable record of one exchange with a device, kept for diagnostics. The three constructors
 * cover a request that got a response, a pass that records only the loop count and duration, and a
 * request that ended in an exception. Properties a constructor does not set stay null or zero.
 */
using System;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class CommunicationDiagnosticsData
    {
        public IUsbDevice Device { get; }
        public IRequest Request { get; }
        public DateTime? RequestTimestamp { get; }
        public IResponse Response { get; }
        public DateTime? ResponseTimestamp { get; }
        public int LoopCount { get; }
        public int DelayInMilliseconds { get; }
        public Exception Exception { get; }
        public DateTime? ExceptionTimestamp { get; }

        /// <summary>
        /// The durationInMilliseconds argument is stored in DelayInMilliseconds.
        /// </summary>
        public CommunicationDiagnosticsData(IUsbDevice device, IRequest request, DateTime? requestTimestamp, IResponse response, DateTime? responseTimestamp, int loopCount, int durationInMilliseconds)
        {
            Device = device;
            Request = request;
            RequestTimestamp = requestTimestamp;
            Response = response;
            ResponseTimestamp = responseTimestamp;
            LoopCount = loopCount;
            DelayInMilliseconds = durationInMilliseconds;
        }

        /// <summary>
        /// Request, response, exception and all timestamps stay null here.
        /// </summary>
        public CommunicationDiagnosticsData(IUsbDevice device, int loopCount, int durationInMilliseconds)
        {
            Device = device;
            LoopCount = loopCount;
            DelayInMilliseconds = durationInMilliseconds;
        }

        /// <summary>
        /// Response and ResponseTimestamp stay null, and only this constructor sets Exception, so a
        /// non-null Exception marks the failed case.
        /// </summary>
        public CommunicationDiagnosticsData(IUsbDevice device, IRequest request, DateTime? requestTimestamp, Exception exception, DateTime? exceptionTimestamp, int loopCount, int durationInMilliseconds)
        {
            Device = device;
            Request = request;
            RequestTimestamp = requestTimestamp;
            Exception = exception;
            ExceptionTimestamp = exceptionTimestamp;
            LoopCount = loopCount;
            DelayInMilliseconds = durationInMilliseconds;
        }
    }
}

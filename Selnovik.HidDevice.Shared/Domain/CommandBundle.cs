/*
 * Holds one command sent to a diagnostic device together with its response: the request side
 * (command, parameter, loop count, delay, timestamp) and the response side (command, status code,
 * results, timestamp), with both timestamps kept as strings.
 */
namespace Selnovik.HidDevice.Shared.Domain
{
    public class CommandBundle
    {
        /// <summary>
        /// Id has a private setter, so from outside the class it is set only through the full
        /// constructor; the parameterless one leaves it at 0.
        /// </summary>
        public int Id { get; private set; }
        public DiagnosticDevice Device { get; set; }
        public string RequestTimestamp { get; set; }
        public string ResponseTimestamp { get; set; }
        public string RequestCommand { get; set; }
        public string RequestParameter { get; set; }
        public int Loop { get; set; }
        public int DelayInMilliseconds { get; set; }

        public string ResponseCommand { get; set; }
        public int ResponseStatus { get; set; }
        public string ResponseResults { get; set; }

        public CommandBundle()
        {
        }

        public CommandBundle(int id, DiagnosticDevice device, string requestTimestamp, string responseTimestamp, string requestCommand,
            string requestParameter, int loop, int delayInMilliseconds, string responseCommand, int responseStatus, string responseResults)
        {
            Id = id;
            Device = device;
            RequestTimestamp = requestTimestamp;
            ResponseTimestamp = responseTimestamp;
            RequestCommand = requestCommand;
            RequestParameter = requestParameter;
            Loop = loop;
            DelayInMilliseconds = delayInMilliseconds;
            ResponseCommand = responseCommand;
            ResponseStatus = responseStatus;
            ResponseResults = responseResults;
        }
    }
}

/*
 * Contract for a service that raises message events and also stores a bundle of communication
 * diagnostics asynchronously.
 */
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using System.Threading.Tasks;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IDiagnosticsService : IMessageHandler
    {
        Task SaveCommandBundle(CommunicationDiagnosticsData communicationDiagnosticsData);
    }
}

/*
 * Serves one WebSocket connection asynchronously through Handle. Completed client shutdown is
 * signalled through an event, and the handler is disposable.
 */
using AuraPlugin.Types.Cls;
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace AuraPlugin.Types.Interfaces
{
    public interface IRequestHandler: IDisposable
    {
        event EventHandler onClientShutdownCompleted;
        void Init();
        Task Handle(WebSocket webSocket);
    }
}

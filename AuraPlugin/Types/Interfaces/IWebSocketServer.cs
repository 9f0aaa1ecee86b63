/*
 * Starts serving on a list of ports, and is cancellable through the supplied token source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AuraPlugin.Types.Interfaces
{
    public interface IWebSocketServer
    {
        Task Start(List<int> ports, CancellationTokenSource token);
    }
}

/*
 * Implementations are registered automatically by ObjectFactory's assembly scan and answer through
 * the reply callback.
 */
using AuraPlugin.Types.Cls;
using System;

namespace AuraPlugin.Types.Interfaces
{
    public interface IRequestTypeHandler
    {
        string RequestType { get; }
        bool IsMatchingHandler(WebSocketRequest request);
        void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request);
    }
}

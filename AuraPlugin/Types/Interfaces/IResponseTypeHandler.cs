/*
 * Implementations are registered automatically by ObjectFactory's scan, match on an event-type
 * string and reply through the callback.
 */
using AuraPlugin.Types.Cls;
using System;

namespace AuraPlugin.Types.Interfaces
{
    public interface IResponseTypeHandler
    {
        string ResponseType { get; }
        bool IsMatchingHandler(string responseEventType);
        void HandleEvent(Action<WebSocketResponse> reply, EventArgs args);
    }
}

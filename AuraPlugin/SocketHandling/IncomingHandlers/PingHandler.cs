/*
 * Answers a ping socket request with a Pong response that carries success true and code OK and
 * echoes the request id. It has no dependencies and ignores the request data.
 */
using System;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class PingHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.Ping;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // Unlike the other handlers, this reply names a response type, Pong, and its status
            // code is added only through WithCode.
            reply(WebSocketResponse.WithDynamicDataNoCode(
                               request.requestId,
                               new
                               {
                                   success = true
                               },
                               ResponseTypes.Pong
                               ).WithCode(WebSocketResponseStatusCode.OK)
                               );
        }
    }
}

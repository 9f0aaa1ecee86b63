/*
 * Reports the call log service's current capabilities when a capabilities-changed event arrives,
 * fetching the service from the injected call services object rather than from the event args.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    class CallLogCapabilitiesChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallLogCapabilitiesChanged;

        public ISdkCallServices sdkCallServices { get;  set; }

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            AppCallLogService callLogService = sdkCallServices.GetCallLogService();
            // When no call log service is available, no reply is sent at all.
            if (callLogService != null)
            {
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, callLogService.GetCallLogServiceCurrentCapabilities(), ResponseType));
            }
        }

    }
}

/*
 * Pairs an event args type holding an AppCallService with a handler. On a
 * call-service-capabilities-changed event, that handler sends the service's capabilities to the
 * client under capabilities.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using Avaya.ClientServices;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    class CallServiceCapabilitiesChangedEventArgs: EventArgs
    {

        public AppCallService callService { get; private set; }
        
         public CallServiceCapabilitiesChangedEventArgs(AppCallService callService) 
        {
            this.callService = callService;
        }
    }

    class CallServiceCapabilitiesChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallServiceCapabilitiesChanged;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // Expects e to be CallServiceCapabilitiesChangedEventArgs, since the as-cast result is
            // read directly; a null service inside it skips the reply.
            var capabilitiesEventArgs = e as CallServiceCapabilitiesChangedEventArgs;
            if (capabilitiesEventArgs.callService != null)
            {
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
                {
                    capabilities = capabilitiesEventArgs.callService.GetCallServiceCapabilities()
                }, ResponseType));
            }
        }


    }
}

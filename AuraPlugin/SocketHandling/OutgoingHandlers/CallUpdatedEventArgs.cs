/*
 * Carries call-level changes out to the client in two pairs of event args and handlers. The
 * capabilities pair holds a raw SDK Call, which the handler wraps with AppCall.FromSDK before
 * reading its capabilities. The updated pair already holds an AppCall and sends its basic call
 * detail under call. Both handlers expect their own args type and send nothing when the carried
 * call is null.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    class CallCapabilitiesChangedEventArgs: EventArgs
    {

        /// <summary>
        /// Kept as the SDK type; conversion to AppCall happens only when the handler builds the
        /// reply.
        /// </summary>
        public Avaya.ClientServices.Call call { get; private set; }
        
         public CallCapabilitiesChangedEventArgs(Avaya.ClientServices.Call call) 
        {
            this.call = call;
        }
    }

    class CallCapabilitiesChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallCapabilitiesChanged;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // The as-cast result is read directly, so e must be CallCapabilitiesChangedEventArgs.
            var capabilitiesEventArgs = e as CallCapabilitiesChangedEventArgs;
            if (capabilitiesEventArgs.call != null)
            {
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
                {
                    capabilities = AppCall.FromSDK(capabilitiesEventArgs.call).GetCallCapabilities()
                }, ResponseType));
            }
        }


    }

    class CallUpdatedEventArgs: EventArgs
    {

        public AppCall callUpdated { get; private set; }
        
         public CallUpdatedEventArgs(AppCall callUpdated) 
        {
            this.callUpdated = callUpdated;
        }
    }

    class CallUpdatedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallUpdated;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var callEventArgs = e as CallUpdatedEventArgs;
            // A null callUpdated skips the reply entirely rather than sending an empty call.
            if (callEventArgs.callUpdated != null)
            {
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
                {
                    call = callEventArgs.callUpdated.BasicCallDetail()
                }, ResponseType));
            }
        }


    }
}

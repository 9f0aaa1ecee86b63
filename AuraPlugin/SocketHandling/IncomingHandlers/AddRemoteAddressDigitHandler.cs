/*
 * Handles a keypad digit sent for a call. The digit string is always appended to the call's remote
 * address, and when the call allows it the same key is also sent as a DTMF tone. The two private
 * converters map the request's string onto the SDK's AddressDigit and DtmfTone enums.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class AddRemoteAddressDigitHandler : IRequestTypeHandler
    {
        public ISdkCallFeature sdkCallHandling
        {
            get; set;
        }
        public string RequestType { get; } = RequestTypes.AddRemoteAddressDigit;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        /// <summary>
        /// Maps "*", "#" and "+" to their members, and "0" to "9" by casting the parsed number,
        /// which relies on the enum's underlying values 0 to 9 matching the digits. Anything else,
        /// such as "12" or "a", falls back to n_0 rather than failing.
        /// </summary>
        private Avaya.ClientServices.AddressDigit GetDigit(string digit)
        {
            if (digit == "*") return Avaya.ClientServices.AddressDigit.STAR;
            else if (digit == "#") return Avaya.ClientServices.AddressDigit.POUND;
            else if (digit == "+") return Avaya.ClientServices.AddressDigit.PLUS;
            int number = 0;
            if (int.TryParse(digit, out number) == true)
            {
                if (number >= 0 && number <= 9)
                {
                    return (Avaya.ClientServices.AddressDigit)number;
                }
            }
            return Avaya.ClientServices.AddressDigit.n_0;
        }
        /// <summary>
        /// Same mapping for tones, except that "+" and any unparseable or out-of-range text return
        /// null, so no tone is sent.
        /// </summary>
        private Avaya.ClientServices.DtmfTone? GetDtmfTone(string digit)
        {
            if (digit == "*") return Avaya.ClientServices.DtmfTone.STAR;
            else if (digit == "#") return Avaya.ClientServices.DtmfTone.POUND;
            int number = 1;
            if (int.TryParse(digit, out number) == true)
            {
                if (number >= 0 && number <= 9)
                {
                    return (Avaya.ClientServices.DtmfTone)number;
                }
            }
            return null;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int id = request.data.callId;
            string digit = request.data.digit;
            AppCall call = sdkCallHandling.GetCallFromCallId(id);

            if (call != null)
            {
                // Runs before the DTMF check and for any input, so an unrecognised digit still
                // adds n_0 to the address.
                call.AddRemoteAddressDigit(GetDigit(digit));
                // The pattern match unwraps the nullable tone and skips sending when it is null.
                // For "+", the address gains PLUS but no tone is played.
                if(call.SendDtmfCapability.Allowed && GetDtmfTone(digit) is Avaya.ClientServices.DtmfTone tone)
                {
                    call.SendDtmf(tone);
                }
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, true,
                "Digit added.", WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                 $"No call found with id: {id}", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

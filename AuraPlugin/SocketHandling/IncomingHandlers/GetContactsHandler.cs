/*
 * Returns the contacts known to the injected contact service, sorted and reduced to basic details.
 * When no contact service has been supplied, it sends a NotFound reply instead.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System.Linq;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetContactsHandler : IRequestTypeHandler
    {
        public ISdkContactService sdkContactService { get; set; }
        public string RequestType { get; } = RequestTypes.GetContacts;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // Unlike the media handlers, this checks the injected service reference itself rather
            // than a service object it returns.
            if (sdkContactService != null)
            {
                // Contacts are ordered by first name, with last name breaking ties, so two
                // contacts named Ann are ordered by surname. Each contact is mapped through
                // BasicContactDetail and typed as object for the data list.
                var contacts = sdkContactService.GetContacts()
                    .OrderBy(c => c.FirstName)
                    .ThenBy(c => c.LastName)
                    .Select(c => c.BasicContactDetail()).ToList<object>();
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = $"All Contacts.", data = contacts }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Contact service is not available.", WebSocketResponseStatusCode.OK)
                        .WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

/*
 * Builds the JSON envelope sent back over the WebSocket: a type, a JObject payload and two ids.
 * Every static factory goes through Instance, which serializes the payload and may add a numeric
 * "code" to it. The chainable With… methods then change data["code"] on the returned object in
 * place, so the last call wins.
 */
using System;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AuraPlugin.Types.Cls
{
    public class WebSocketResponse
    {
        public String type { get; set; }
        public JObject data { get; set; } = new JObject();

        public String responseId { get; set; }
        public String requestId { get; set; }


        public static WebSocketResponse WithOnlyRequestId(String requestId)
        {
            // With null data, Instance serializes an empty anonymous object, so the payload holds
            // only the OK code.
            return WithDynamicDataAndOK(requestId, null);
        }


        public static WebSocketResponse WithDynamicDataAndOK(String requestId, dynamic data, WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK)
        {
            return Instance(ResponseTypes.Reply, requestId, data, code);
        }


        public static WebSocketResponse WithDynamicDataNoCode(String requestId, dynamic data, String responseType)
        {
            // A null code leaves "code" out of data entirely, unlike the Reply factories.
            return Instance(responseType, requestId, data, null);
        }


        public static WebSocketResponse WithSuccessAndMessage(String requestId, bool success, String message, WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK)
        {
            // The payload keys are success and message, plus code, e.g.
            // {"success":false,"message":"...","code":n}.
            return Instance(ResponseTypes.Reply, requestId, new { success, message }, code);
        }


        private static WebSocketResponse Instance(String responseEventType, String requestId, dynamic data, WebSocketResponseStatusCode? code)
        {
            // JObject.FromObject needs a non-null object, hence the empty fallback; data must
            // serialize to a JSON object, since an array or a primitive makes FromObject throw.
            JObject jsonObject = JObject.FromObject(data ?? new { });

            if (code.HasValue)
            {
                // The enum is stored as its integer value, so clients receive a number.
                jsonObject["code"] = (int)code;
            }

            // The caller's requestId is echoed in responseId, and requestId gets a new GUID for
            // each response.
            return new WebSocketResponse
            {
                type = responseEventType,
                responseId = requestId,
                // Random guid as request Id
                requestId = Guid.NewGuid().ToString(),
                data = jsonObject,
            };
        }


        /// <summary>
        /// A null code leaves any existing code in place.
        /// </summary>
        public WebSocketResponse WithCode(int? code)
        {
            if (code != null)
            {
                data["code"] = (int)code;
            }

            return this;
        }


        public WebSocketResponse WithCode(WebSocketResponseStatusCode code)
        {
            data["code"] = (int)code;

            return this;
        }


        /// <summary>
        /// A null exception keeps the current code, such as OK from a factory; any non-null one
        /// sets ErrorNormal.
        /// </summary>
        public WebSocketResponse WithCodeIfError(CallFailureException ex)
        {
            if (ex != null)
            {
                data["code"] = (int)WebSocketResponseStatusCode.ErrorNormal;
            }

            return this;
        }

        public WebSocketResponse WithCodeIfError(FeatureException ex)
        {
            if (ex != null)
            {
                data["code"] = (int)WebSocketResponseStatusCode.ErrorNormal;
            }

            return this;
        }

        /// <summary>
        /// OperationStatus is read without a null check, so status must be non-null; only Failed
        /// switches the code to ErrorNormal.
        /// </summary>
        public WebSocketResponse WithCodeIfError(AppCallLogOperationStatusArgs status)
        {
            if (status.OperationStatus == CallLogOperationStatus.Failed)
            {
                data["code"] = (int)WebSocketResponseStatusCode.ErrorNormal;
            }

            return this;
        }
    }
}

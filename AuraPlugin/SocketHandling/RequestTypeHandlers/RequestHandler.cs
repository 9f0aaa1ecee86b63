/*
 * Hosts the WebSocket side of the plugin. Init attaches the SDK events, loads the request and
 * response handlers from ObjectFactory and loads settings. Handle reads frames from one socket,
 * joins them into whole messages and sends each one to ProcessMessage on the thread pool.
 * ProcessMessage deserializes the message and routes it to the first matching incoming handler.
 * Incoming and outgoing handlers both reply through SendToClient, which broadcasts to every socket
 * that appStatus returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Avaya.ClientServices;

using Newtonsoft.Json;

using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System.Runtime.InteropServices;
using AuraPlugin.SocketHandling.OutgoingHandlers;

namespace AuraPlugin.SocketHandling.RequestTypeHandlers
{
    public partial class RequestHandler: IRequestHandler, IDisposable
    {
        /// <summary>
        /// These dependencies are set through properties; the constructor assigns nothing, so they
        /// must be set before Init.
        /// </summary>
        public IAuraLogger logger { get; set; }
        public IAppStatus appStatus { get; set; }
        public ISdkWrapper sdkWrapper { get; set; }
        public ISettingsHandler settingsHandler { get; set; }

        private List<IRequestTypeHandler> IncomingHandlers = new List<IRequestTypeHandler>();
        private List<IResponseTypeHandler> OutgoingHandlers = new List<IResponseTypeHandler>();

        public event EventHandler<LoginStatus> onLoginStatusChange;
        public event EventHandler onClientRestartCompleted;
        public event EventHandler onClientShutdownCompleted;
        public event EventHandler onIncomingCall;
        public event EventHandler onMissedCall;
        public event EventHandler onCallStarted;
        public event EventHandler onCallEstablished;
        public event EventHandler<MuteStatus> onCallMute;
        public event EventHandler onCallStateChanged;

        #region ICTORS

        public RequestHandler() { }

        /// <summary>
        /// The SDK events are attached before the handlers are loaded, and settings are loaded
        /// last.
        /// </summary>
        public void Init()
        {
            Init_RequestHandlerEvents();

            LoadHandlers();

            settingsHandler.LoadSettings();
        }

        public void Dispose()
        {
            Dispose_RequestHandlerEvents();
        }

        private void LoadHandlers()
        {
            this.IncomingHandlers.AddRange(ObjectFactory.GetAll<IRequestTypeHandler>());
            // The logged list is sorted by type name. The list itself keeps ObjectFactory order,
            // which is the order used for matching.
            logger.LogInfo("Registering Incoming Handlers - " + string.Join(", ", this.IncomingHandlers.Select(c => c.RequestType).OrderBy(c => c)));

            this.OutgoingHandlers.AddRange(ObjectFactory.GetAll<IResponseTypeHandler>());
            logger.LogInfo("Registering Outgoing Handlers - " + string.Join(", ", this.OutgoingHandlers.Select(c => c.ResponseType).OrderBy(c => c)));
        }

        #endregion

        public async Task Handle(WebSocket webSocket)
        {
            // Uses a 4 KB buffer. A longer message spans several receives and builds up in
            // 'received' until EndOfMessage; for example, a 10 KB message arrives as 4096, 4096
            // and 2048 bytes. The message type is not checked, so binary frames are also decoded
            // as UTF-8.
            var buffer = new byte[1024 * 4];
            var received = new List<byte>();
            WebSocketReceiveResult result;

            while (true)
            {
                result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

                // A close frame ends the loop, and the close status and description are echoed
                // back to the peer.
                if (result.CloseStatus.HasValue)
                    break;

                received.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                if (!result.EndOfMessage)
                    continue;

                string message = Encoding.UTF8.GetString(received.ToArray());
                received.Clear();

                // Fire-and-forget. Messages can be processed at the same time and finish out of
                // order, and the read loop goes on without waiting.
                _ = Task.Run(() => ProcessMessage(message));
            }

            await webSocket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, CancellationToken.None);
        }

        private void SendToClient(WebSocketResponse messageToSend)
        {
            // The message is serialized once and the same bytes are sent to every client.
            string msg = JsonConvert.SerializeObject(messageToSend);
            var sendBuffer = Encoding.UTF8.GetBytes(msg);

            appStatus.GetClientsSocket().ForEach(socket =>
            {
                // Locking on the socket keeps concurrent callers from sending on it at once. Wait
                // holds the lock until the send completes. A failure on one socket is logged and
                // the other sockets still receive the message.
                lock (socket)
                {
                    try
                    {
                        socket.SendAsync(new ArraySegment<byte>(sendBuffer), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("couldn't send the message to a web socket client", ex);
                    }
                }
            });
        }

        private void ProcessMessage(string message)
        {
            WebSocketRequest webReq = null;

            try
            {
                webReq = JsonConvert.DeserializeObject<WebSocketRequest>(message);
            }
            catch (Exception ex)
            {
                logger.LogError("couldn't parse the message received on web socket to WebSocketRequest(Payload: [" + message + "])", ex);
            }

            // webReq is null when parsing failed or the payload was the JSON literal null. A
            // missing or empty type is also rejected.
            if (webReq == null || string.IsNullOrEmpty(webReq.type))
            {
                logger.LogWarning("WebSocketRequest is not initialized OR couldn't find the 'Request Type' to process further. Payload: [" + message + "]");
                return;
            }

            // The first incoming handler whose IsMatchingHandler accepts the request is used, in
            // ObjectFactory order.
            var handler = this.IncomingHandlers.FirstOrDefault(c => c.IsMatchingHandler(webReq));

            if (handler != null)
            {
                try
                {
                    handler.HandleRequest(SendToClient, webReq);
                }
                catch (Exception ex)
                {
                    logger.LogError("request handler for: [" + webReq.type + "] failed.", ex);
                }
            }
            else
                logger.LogWarning("No incoming handler registered for: " + webReq.type);
        }
    }
}

using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace AuraPlugin.SocketHandling
{
    public class WebSocketServer : IWebSocketServer
    {
        public IAuraLogger logger { get; set; }
        public IAppStatus status { get; set; }
        public IRequestHandler requestHandler { get; set; }

        public WebSocketServer()
        {
        }

        private async Task HandleWebSocketClient(HttpListenerContext context)
        {
            HttpListenerWebSocketContext webSocketContext = null;
            WebSocketClientData webSocketClientData = null;

            try
            {
                webSocketContext = await context.AcceptWebSocketAsync(subProtocol: null);
                // Built from the Origin header and the remote port. If this line throws,
                // webSocketClientData stays null and the finally block closes the raw socket
                // instead.
                webSocketClientData = WebSocketClientData.Instance(context.Request.Headers["Origin"].ToString(), context.Request.RemoteEndPoint.Port.ToString(), webSocketContext.WebSocket);
                status.SocketConnected(webSocketClientData);

                await requestHandler.Handle(webSocketContext.WebSocket);
            }
            catch (Exception ex)
            {
                logger.LogError($"Error occurred in Request Handler, when handling WebSocket", ex);
                // Only a registered client whose socket is still open gets an InternalServerError
                // close that names its origin.
                if (webSocketClientData != null && webSocketClientData.WebSocket.State == WebSocketState.Open)
                {
                    string msg = $"Internal Server Error. Client: {webSocketClientData.HeaderOrigin} disconnected.";
                    webSocketClientData.WebSocket.CloseAsync(WebSocketCloseStatus.InternalServerError, msg, CancellationToken.None).Wait();
                }
            }
            finally
            {
                // Every registered client is reported as disconnected, whether Handle finished
                // normally or threw.
                if (webSocketClientData != null)
                {
                    status.SocketDisconnected(webSocketClientData);
                }
                else if (webSocketContext != null && webSocketContext.WebSocket.State == WebSocketState.Open)
                {
                    await webSocketContext.WebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Ports are tried in list order. Cancelling the token ends the accept loop and closes the
        /// listener.
        /// </summary>
        public async Task Start(List<int> ports, CancellationTokenSource token)
        {
            HttpListener listener = null;
            bool serverStarted = false;

            // Trying to start HttpListener in one of the ports in the list
            foreach (int port in ports)
            {
                try
                {
                    listener = new HttpListener();
                    listener.Prefixes.Clear(); // Clear prefixes before adding new ones, adding can throw exception
                    listener.Prefixes.Add($"http://localhost:{port}/");
                    listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                    listener.Start();
                    Console.WriteLine($"--auraPort={port}");

                    logger.LogInfo($"Server started, and ready to listen incoming connect at port: {port}");
                    serverStarted = true;
                    // The first port that starts wins, and the remaining ports are not tried.
                    break;
                }
                catch (Exception ex)
                {
                    logger.LogError($"Failed to start Server to listen WebSocket incoming connection on Port: {port}", ex);
                    // The failed listener is closed before the next port is tried. The variable
                    // can still hold this closed instance, which is why serverStarted, not the
                    // null check alone, decides below.
                    listener.Close();
                }
            }

            if (listener != null && serverStarted)
            {
                // Closing the listener on cancellation makes a pending GetContextAsync throw. The
                // filtered catch below turns that into a normal exit from the loop.
                token.Token.Register(listener.Close);
                while (!token.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    // An exception is swallowed only when cancellation has been requested. Any
                    // other accept error propagates out of Start.
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (context.Request.IsWebSocketRequest)
                    {
                        // StartNew with an async delegate returns Task<Task>, and awaiting the
                        // outer task waits only until the handler reaches its first await. The
                        // loop therefore goes on accepting new clients while this one is still
                        // served.
                        await Task.Factory.StartNew(() => HandleWebSocketClient(context));
                    }
                    else
                    {
                        // Requests that are not WebSocket upgrades are answered with 400 and
                        // closed at once.
                        context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                        context.Response.Close();
                    }
                }
            }
            else
            {
                Console.WriteLine("--auraPort=null");
                logger.LogError("WebSocket Server not started.");
            }
        }
    }

}

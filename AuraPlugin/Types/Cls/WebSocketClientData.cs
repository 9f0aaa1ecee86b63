using System.Net.WebSockets;

namespace AuraPlugin.Types.Cls
{
    /// <summary>
    /// A connected web client: its Origin header, the port it connected from and its socket.
    /// </summary>
    public class WebSocketClientData
    {
        public string HeaderOrigin { get; private set; }
        /// <summary>
        /// Filled from the client's remote endpoint port, kept as a string.
        /// </summary>
        public string LocalPortOccupied { get; private set; }
        public WebSocket WebSocket { get; private set; }

        /// <summary>
        /// Properties have private setters, so values are fixed once this factory returns.
        /// </summary>
        public static WebSocketClientData Instance(string headerOrigin, string localPortOccupied, WebSocket webSocket)
        {
            return new WebSocketClientData
            {
                HeaderOrigin = headerOrigin,
                LocalPortOccupied = localPortOccupied,
                WebSocket = webSocket
            };
        }
    }
}

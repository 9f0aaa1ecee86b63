/*
 * Shared application state covering login, mute, the extension number and connected socket
 * clients.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.WebSockets;

namespace AuraPlugin.Types.Interfaces
{
    public interface IAppStatus
    {
        /// <summary>
        /// Listeners subscribe to these two events rather than polling the properties.
        /// </summary>
        public event PropertyChangedEventHandler OnPropertyChanged;
        public event EventHandler OnClientCountChanged;
        LoginStatus LoginStatus { get; }
        MuteStatus MuteStatus { get; }
        string? ExtensionNo { get; }
        /// <summary>
        /// The status and the extension number are always set together in a single call.
        /// </summary>
        void SetLoginStatus(LoginStatus status, string extNo);

        void SocketDisconnected(WebSocketClientData ClientInfo);
        void SocketConnected(WebSocketClientData ClientInfo);
        List<WebSocket> GetClientsSocket();
    }
}

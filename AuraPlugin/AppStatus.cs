/*
 * Holds the program's shared state and tells listeners when it changes. The status setters compare
 * with the current value and return early when nothing changed, so property events fire only on
 * real changes. The client list is guarded by a private lock, and its getters return copies taken
 * under that lock. Every method that changes state logs through logger, which must be assigned
 * before any of them runs.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.WebSockets;

namespace AuraPlugin
{
    /// <summary>
    /// The program's state: login status, extension, mute status and the connected web clients.
    /// Raises OnPropertyChanged ("LoginStatus", "ExtensionNo", "MuteStatus") and OnClientCountChanged on changes.
    /// </summary>
    public class AppStatus : IAppStatus
    {
        public IAuraLogger logger { get; set; }

        public event PropertyChangedEventHandler OnPropertyChanged;
        public event EventHandler OnClientCountChanged;

        /// <summary>
        /// Held in every method that reads or changes connectedClients.
        /// </summary>
        private readonly object clientsLock = new object();
        private readonly List<WebSocketClientData> connectedClients = new List<WebSocketClientData>();

        public LoginStatus LoginStatus { get; private set; } = LoginStatus.NotLoggedIn;
        public MuteStatus MuteStatus { get; private set; } = MuteStatus.Unknown;
        public string? ExtensionNo { get; private set; }

        /// <summary>
        /// Sets the login status and the extension; nothing changes when the status is the same.
        /// </summary>
        public void SetLoginStatus(LoginStatus status, string extNo)
        {
            // A call with the same status returns at once even if extNo differs, so ExtensionNo
            // keeps its old value in that case.
            if (LoginStatus == status)
            {
                return;
            }

            logger.LogInfo($"Login status changed from {LoginStatus} to {status}, extension: [{extNo}]");
            // Compared before the assignment overwrites ExtensionNo; for example, a change of
            // status that keeps extension "100" raises only the LoginStatus event.
            bool extensionChanged = ExtensionNo != extNo;
            LoginStatus = status;
            ExtensionNo = extNo;

            RaisePropertyChanged(nameof(LoginStatus));
            if (extensionChanged)
            {
                RaisePropertyChanged(nameof(ExtensionNo));
            }
        }

        public void SetMuteStatus(MuteStatus status)
        {
            if (MuteStatus == status)
            {
                return;
            }

            logger.LogInfo($"Mute status changed from {MuteStatus} to {status}");
            MuteStatus = status;
            RaisePropertyChanged(nameof(MuteStatus));
        }

        public void SocketConnected(WebSocketClientData ClientInfo)
        {
            int count;
            lock (clientsLock)
            {
                connectedClients.Add(ClientInfo);
                // The count is read inside the lock, so the logged number matches the list just
                // after this add.
                count = connectedClients.Count;
            }
            logger.LogInfo($"Client connected: {ClientInfo.HeaderOrigin} [Port: {ClientInfo.LocalPortOccupied}], connected clients: {count}");
            // The event is raised after the lock is released, so handler code does not run while
            // the list is locked.
            OnClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SocketDisconnected(WebSocketClientData ClientInfo)
        {
            int count;
            lock (clientsLock)
            {
                // Remove drops only the first equal entry and does nothing if the client is
                // absent; the event is raised either way.
                connectedClients.Remove(ClientInfo);
                count = connectedClients.Count;
            }
            logger.LogInfo($"Client disconnected: {ClientInfo.HeaderOrigin} [Port: {ClientInfo.LocalPortOccupied}], connected clients: {count}");
            OnClientCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public List<WebSocket> GetClientsSocket()
        {
            lock (clientsLock)
            {
                // A new list is returned, so callers can iterate it without the lock while clients
                // come and go.
                return connectedClients.Select(c => c.WebSocket).ToList();
            }
        }

        public List<WebSocketClientData> GetConnectedClients()
        {
            lock (clientsLock)
            {
                return connectedClients.ToList();
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Runs the notification-area icon and its context menu. The icon and tooltip track the login
 * status, and the menu shows a status label, build details and an Exit entry. Optional debug
 * entries show configuration, call logs, connected clients and log files, each refilled from its
 * source on hover or on an event. Events from status and settings arrive through uiThreadExecutor
 * so menu items are only changed on the main thread. A hotkey, listened for only while the menu is
 * open, flips whether the debug entries appear the next time the icon is clicked.
 */
using AuraPlugin.Helper;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AuraPlugin
{
    public class TrayApp : ApplicationContext, ITrayApp
    {
        /// <summary>
        /// Captions for the debug submenus.
        /// </summary>
        private class MenuItemNames
        {
            public const string Configuration = "Configuration";
            public const string CallLogs = "Call Logs";
            public const string ConnectedClients = "Clients";
            public const string DebugLogs = "Debug Logs";
        }

        private ToolStripMenuItem DebugLoginData;
        private ToolStripMenuItem DebugCallLogs;
        private ToolStripMenuItem DebugConnectedClients;
        private ToolStripMenuItem DebugLogs;
        public IAuraLogOperation logOperation { get; set; }

        /// <summary>
        /// Built once in AddDebugMenuItems; ShowContextMenu adds or removes these same instances on
        /// each click instead of creating new ones.
        /// </summary>
        private List<ToolStripItem> debugItems = new List<ToolStripItem>();

        private HotKeyCaptureForm hotKeyCaptureForm;
        private NotifyIcon notifyIcon = new NotifyIcon();
        private ContextMenuStrip menuStrip = new ContextMenuStrip();
        private ToolStripItem loginStatusItem = new ToolStripLabel("");
        private ToolStripMenuItem aboutItem = new ToolStripMenuItem("About");

        private string basePath = AppDomain.CurrentDomain.BaseDirectory;

        public event EventHandler onCloseRequest;

        private About aboutUsForm = new About();

        private IAppStatus appStatus;
        private IUIThreadExecutor uiThreadExecutor;
        private ISettingsHandler settingsHandler;
        private IAppSettingReader appSettingReader;
        /// <summary>
        /// Starts from the app settings and is flipped by the hotkey; it is read only when the icon
        /// is clicked, so a flip takes effect on the next opening.
        /// </summary>
        private bool showDebugMenu;

        public TrayApp(IAppStatus _appStatus, IUIThreadExecutor _uiThreadExecutor, ISettingsHandler _settingsHandler, IAppSettingReader _appSettingReader, IRuntimeData runtimeData)
        {
            appStatus = _appStatus;
            uiThreadExecutor = _uiThreadExecutor;
            settingsHandler = _settingsHandler;
            appSettingReader = _appSettingReader;
            showDebugMenu = _appSettingReader.EnableDebugMenus();

            // Status events can come from any thread, so the handler is queued onto the main
            // thread before it touches the icon or menu items.
            appStatus.OnPropertyChanged += (sender, e) => uiThreadExecutor.RunInMainThread(() => Status_PropertyChanged(sender, e));

            loginStatusItem.Text = Enum.GetName(typeof(LoginStatus), appStatus.LoginStatus);

            menuStrip.Items.Add(loginStatusItem);
            aboutItem.DropDownItems.Add("Version: " + runtimeData.GetKey("productVersion"));
            aboutItem.DropDownItems.Add("Build: " + runtimeData.GetKey("packageVersion"));
            aboutItem.DropDownItems.Add("Build Branch: " + runtimeData.GetKey("git.branch"));
            aboutItem.DropDownItems.Add("Build Hash: " + runtimeData.GetKey("git.hash"));
            menuStrip.Items.Add(aboutItem);

            // The debug items are created and wired here but only added to the menu when the icon
            // is clicked with showDebugMenu set.
            AddDebugMenuItems(menuStrip);

            menuStrip.Items.Add("Exit", null, Exit);

            notifyIcon.Text = "Avaya";

            // Left and right clicks both go through ShowContextMenu, so debug visibility is
            // applied before each display.
            notifyIcon.MouseClick += new MouseEventHandler(ShowContextMenu);

            notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_gray.ico"));
            notifyIcon.ContextMenuStrip = menuStrip;
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Syncs the debug items with showDebugMenu, then opens the menu. Removing items that are
        /// not present has no effect, so this is safe to repeat.
        /// </summary>
        private void ShowContextMenu(object sender, MouseEventArgs e)
        {
            if (showDebugMenu)
            {
                menuStrip.Items.AddRange(debugItems.ToArray());
            }
            else
            {
                debugItems.ForEach(d => menuStrip.Items.Remove(d));
            }

            notifyIcon.ContextMenuStrip = menuStrip;

            // Calls NotifyIcon's non-public ShowContextMenu by reflection so the menu opens the
            // way a normal tray right-click would; if that method is not found, it falls back to
            // showing the strip at the cursor.
            MethodInfo mi = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
            if (mi != null)
                mi.Invoke(notifyIcon, null);
            else
                menuStrip.Show(Cursor.Position);
        } 

        /// <summary>
        /// Builds the debug items and subscribes to the configuration and client-count events. It
        /// must run before any LoadConfigurationData or client-count update, because those write
        /// into items created here.
        /// </summary>
        private void AddDebugMenuItems(ContextMenuStrip menuStrip)
        {                       
            debugItems.Add(new ToolStripSeparator());

            DebugLoginData = new ToolStripMenuItem(MenuItemNames.Configuration);
            debugItems.Add(DebugLoginData);

            // Starts disabled and is enabled by LoggedStatusChanged only while logged in;
            // "Loading..." stays until a hover fetches real entries.
            DebugCallLogs = new ToolStripMenuItem(MenuItemNames.CallLogs) { Enabled = false };
            DebugCallLogs.DropDownItems.Add("Loading...");
            DebugCallLogs.MouseHover += GetCallLogs;
            debugItems.Add(DebugCallLogs);

            DebugConnectedClients = new ToolStripMenuItem(MenuItemNames.ConnectedClients);
            debugItems.Add(DebugConnectedClients);

            DebugLogs = new ToolStripMenuItem(MenuItemNames.DebugLogs);
            DebugLogs.DropDownItems.Add("Loading...");
            DebugLogs.MouseHover += GetCurrentLogFiles;
            DebugLogs.DropDownItemClicked += OpenLogInEditor;
            debugItems.Add(DebugLogs);

            debugItems.Add(new ToolStripSeparator());

            settingsHandler.onConfigurationChanged += SettingsHandler_onConfigurationChanged;

            appStatus.OnClientCountChanged += (sender, e) => uiThreadExecutor.RunInMainThread(() => Status_OnClientCountChanged(sender, e));

            // Seeds the Configuration submenu with the current values, because no change event may
            // fire before the menu is first opened.
            LoadConfigurationData(new SipConfigChangedData());

            // Hotkey listening is limited to the time the menu is open, matching the Visible check
            // in the handler below.
            menuStrip.Opened += MenuStrip_Opened;
            menuStrip.Closed += MenuStrip_Closed;
            hotKeyCaptureForm = new HotKeyCaptureForm();
            // Flips debug visibility and closes the menu; the new state shows on the next click,
            // since ShowContextMenu applies it.
            hotKeyCaptureForm.onHotKey += (sender, e) => {
                if (menuStrip.Visible)
                {
                    showDebugMenu = !showDebugMenu;
                    menuStrip.Close();
                }
            };
        }

        private void MenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            hotKeyCaptureForm.StopListeningHotKey();
        }

        private void MenuStrip_Opened(object sender, EventArgs e)
        {
            hotKeyCaptureForm.StartListeningHotKey();
        }

        /// <summary>
        /// Each hover sends an empty request to the call-log handler. The callback replaces the
        /// submenu with one line per log in the form "remoteNumber @ startTime (callType)", for
        /// example "1234 @ 10:00 (incoming)".
        /// </summary>
        private void GetCallLogs(object sender, EventArgs e)
        {
            var getCallLogsHandler = ObjectFactory.Get<IRequestTypeHandler>(typeof(GetCallLogsHandler).FullName);
            getCallLogsHandler.HandleRequest(
                new Action<WebSocketResponse>(
                    c => {
                        DebugCallLogs.DropDownItems.Clear();

                        // The "callLogs" value is read as untyped entries and its fields are
                        // reached through dynamic, so a missing field only fails when this
                        // callback runs.
                        System.Collections.IEnumerable objectLogs = (System.Collections.IEnumerable)c.data.GetValue("callLogs");

                        List<dynamic> logs = objectLogs.Cast<dynamic>().ToList();

                        logs.ForEach(
                            d => {
                                DebugCallLogs.DropDownItems.Add(
                                    string.Format(
                                        "{0} @ {1} ({2})",
                                        (object)d.remoteNumber,
                                        (object)d.startTime,
                                        (object)d.callType
                                    )
                                );
                            }
                        );
                    }
                ),
                new WebSocketRequest()
            );
        }

        /// <summary>
        /// Rebuilds the submenu on every hover so newly created log files appear, with the export
        /// entry always at index 0.
        /// </summary>
        private void GetCurrentLogFiles(object sender, EventArgs e)
        {
            DebugLogs.DropDownItems.Clear();

            DebugLogs.DropDownItems.Add("Export All as ZIP");
            DebugLogs.DropDownItems[0].ForeColor = System.Drawing.Color.Blue;
            // OpenLogInEditor tells the export entry apart from file entries by this name; file
            // entries keep the default empty name.
            DebugLogs.DropDownItems[0].Name = "ExportZIP";

            logOperation.GetAllLogFileNames().ForEach (
                file => {
                    DebugLogs.DropDownItems.Add(file);
                }
            );
        }

        /// <summary>
        /// The export entry builds a zip and reports its path; any other entry's text is treated as
        /// a log file name and opened with explorer.
        /// </summary>
        private void OpenLogInEditor(object sender, ToolStripItemClickedEventArgs e)
        {
            if(e.ClickedItem.Name == "ExportZIP")
            {
                string path = logOperation.CreateZip();
                MessageBox.Show("File created at - \n " + path, "Exported successfully!");
            }
            else
            {
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = "explorer";
                    // The full path is wrapped in quotes so a path containing spaces reaches
                    // explorer as one argument.
                    process.StartInfo.Arguments = "\"" + logOperation.GetLogFileFullPath(e.ClickedItem.Text) + "\"";
                    process.Start();
                }
            }
        }

        /// <summary>
        /// The settings event is raised on the caller's thread, so the menu update is queued onto
        /// the main thread.
        /// </summary>
        private void SettingsHandler_onConfigurationChanged(object sender, SipConfigChangedData e)
        {
            uiThreadExecutor.RunInMainThread(() => LoadConfigurationData(e));
        }

        /// <summary>
        /// Rebuilds the Configuration submenu from the snapshot, one line per field, secret key
        /// included.
        /// </summary>
        private void LoadConfigurationData(SipConfigChangedData data)
        {
            DebugLoginData.DropDownItems.Clear();
            DebugLoginData.DropDownItems.Add("SipUserName: " + data.SipUserName);
            DebugLoginData.DropDownItems.Add("SipSecretKey: " + data.SipSecretKey);
            DebugLoginData.DropDownItems.Add("SipSecretKeyType: " + data.SipSecretKeyType.ToString());
            DebugLoginData.DropDownItems.Add("SipDomain: " + data.SipDomain);
            DebugLoginData.DropDownItems.Add("SipServerAddress: " + data.SipServerAddress);
            DebugLoginData.DropDownItems.Add(string.Format("SipPort: {0}", data.SipPort));
            DebugLoginData.DropDownItems.Add(string.Format("IsSecure: {0}", data.IsSecure));
        }

        /// <summary>
        /// The null check covers calls that might arrive before AddDebugMenuItems has created the
        /// item.
        /// </summary>
        private void LoggedStatusChanged(bool isLoggedIn)
        {
            if (DebugCallLogs != null)
            {
                DebugCallLogs.Enabled = isLoggedIn;
            }
        }

        /// <summary>
        /// Expects the sender to be an AppStatus; lists each client as "origin[Port: n] - [socket
        /// state]" after clearing the old entries.
        /// </summary>
        private void Status_OnClientCountChanged(object sender, EventArgs e)
        {
            var status = sender as AppStatus;

            DebugConnectedClients.DropDownItems.Clear();
           
            status.GetConnectedClients().ForEach(
                c => {
                    DebugConnectedClients.DropDownItems.Add(
                        string.Format( 
                            "{0}[Port: {1}] - [{2}]",
                            c.HeaderOrigin,
                            c.LocalPortOccupied,
                            c.WebSocket.State
                        )
                    );
                }
            );
        }

        /// <summary>
        /// Only LoginStatus changes are handled. Each state picks a tray icon and tooltip; connect
        /// failure, retrying and login failure share the red icon and differ only in their text.
        /// </summary>
        private void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAppStatus.LoginStatus))
            {
                switch (appStatus.LoginStatus)
                {
                    case LoginStatus.NotLoggedIn:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_gray.ico"));
                        notifyIcon.Text = "Avaya - not logged-in.";
                        break;
                    case LoginStatus.LoggingIn:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_orange.ico"));
                        notifyIcon.Text = "Avaya - logging-in";
                        break;
                    case LoginStatus.LoggedIn:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_green.ico"));
                        notifyIcon.Text = "Avaya - logged-in.";
                        break;
                    case LoginStatus.ConnectFailed:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_red.ico"));
                        notifyIcon.Text = "Avaya - connect failed.";
                        break;
                    case LoginStatus.Retrying:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_red.ico"));
                        notifyIcon.Text = "Avaya - retrying.";
                        break;
                    case LoginStatus.LoginFailed:
                        notifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(basePath, "icons/icon_red.ico"));
                        notifyIcon.Text = "Avaya - login failed.";
                        break;
                }

                // The status label shows the raw enum member name, for example "LoggedIn".
                loginStatusItem.Text = Enum.GetName(typeof(LoginStatus), appStatus.LoginStatus);
                LoggedStatusChanged(appStatus.LoginStatus == LoginStatus.LoggedIn);
            }
        }

        /// <summary>
        /// Brings an already visible About window to the front; otherwise opens it modally, which
        /// blocks until it is closed.
        /// </summary>
        private void ShowAbout(object sender, EventArgs e)
        {
            if (aboutUsForm.Visible)
            {
                aboutUsForm.Activate();
            }
            else
            {
                aboutUsForm.ShowDialog();
            }
        }

        /// <summary>
        /// The icon is hidden first so it leaves the notification area right away; closing the app
        /// is left to onCloseRequest subscribers.
        /// </summary>
        private void Exit(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;

            onCloseRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}

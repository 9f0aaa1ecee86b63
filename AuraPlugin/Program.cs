/*
 * Starts the tray program in a fixed order. The setting reader gets the command line and is shared
 * before the logger is created and shared. The WinForms synchronization context is installed
 * before the UI executor captures this thread's dispatcher, and the request handler is initialized
 * before the WebSocket server starts on the allowed ports. Application.Run then runs the tray
 * app's message loop on this STA thread until it exits.
 */
using AuraPlugin.Helper;
using AuraPlugin.Shared;
using AuraPlugin.Types.Interfaces;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace AuraPlugin
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var appSettingReader = ObjectFactory.Get<IAppSettingReader>();
            appSettingReader.SetCommandLineArgs(args);
            SharedFactoryObject.SetAppSettingReader(appSettingReader);
            var logger = ObjectFactory.Get<IAuraLogger>();
            SharedFactoryObject.SetLogger(logger);
            logger.LogStarting();

            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var uiThreadExecutor = ObjectFactory.Get<IUIThreadExecutor>();
            uiThreadExecutor.Init(Dispatcher.CurrentDispatcher);

            var requestHandler = ObjectFactory.Get<IRequestHandler>();
            requestHandler.Init();

            var trayApp = (TrayApp)ObjectFactory.Get<ITrayApp>();
            var token = new CancellationTokenSource();
            trayApp.onCloseRequest += (sender, e) =>
            {
                token.Cancel();
                // Subscribing before Dispose means a completion raised during Dispose is still
                // seen. ExitThread is then run on the main thread, which ends Application.Run.
                requestHandler.onClientShutdownCompleted += (s, a) => uiThreadExecutor.RunInMainThread(trayApp.ExitThread);
                requestHandler.Dispose();
            };

            ObjectFactory.Get<IWebSocketServer>().Start(appSettingReader.AllowedPorts(), token);

            Application.Run(trayApp);
        }
    }
}

/*
 * Keeps a WPF dispatcher set by Init and runs each action synchronously on that dispatcher's
 * thread, so Init must come first.
 */
using AuraPlugin.Types.Interfaces;
using System;
using System.Windows.Threading;

namespace AuraPlugin.Helper
{
    public class UIThreadExecutor : IUIThreadExecutor
    {
        private Dispatcher uiThreadDispatcher;
        public void Init(Dispatcher dispatcher) { uiThreadDispatcher = dispatcher; }

        public void RunInMainThread(Action action)
        {
            uiThreadDispatcher.Invoke(action);
        }

    }
}

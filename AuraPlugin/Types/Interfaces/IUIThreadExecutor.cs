/*
 * Init must supply the dispatcher before RunInMainThread is used.
 */
using System;
using System.Windows.Threading;

namespace AuraPlugin.Types.Interfaces
{
    public interface IUIThreadExecutor
    {
        void Init(Dispatcher dispatcher);
        void RunInMainThread(Action action);
    }
}

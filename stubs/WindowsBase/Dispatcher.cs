// Stand-in for WPF's System.Windows.Threading.Dispatcher (WindowsBase), used on builds that are not on
// Windows: Mono's WindowsBase cannot run a dispatcher under a Windows Forms message loop. Only the
// members that AuraPlugin calls: CurrentDispatcher and Invoke(Action), which runs the action on the
// thread that owns the dispatcher, through that thread's SynchronizationContext (the Windows Forms one
// on the UI thread), or inline on that thread or where the thread has no context.
using System;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly Thread thread = Thread.CurrentThread;
        private SynchronizationContext context;

        private Dispatcher() { }

        public static Dispatcher CurrentDispatcher
        {
            get
            {
                current = current ?? new Dispatcher();
                current.context = SynchronizationContext.Current ?? current.context;
                return current;
            }
        }

        public bool CheckAccess() => Thread.CurrentThread == thread;

        public void Invoke(Action callback)
        {
            if (CheckAccess() || context == null)
            {
                callback();
            }
            else
            {
                context.Send(_ => callback(), null);
            }
        }
    }
}

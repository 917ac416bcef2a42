using System;
using System.Threading;
using System.Windows.Threading;

namespace telrara.Helpers
{
    /// <summary>
    /// Runs work on the main (UI) thread. The main thread is the one that called initialize(); before
    /// that, every thread counts as the main one.
    /// </summary>
    public static class ThreadHelper
    {
        private static int _mainThreadId = -1;
        private static SynchronizationContext _mainContext;

        public static void initialize()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _mainContext = SynchronizationContext.Current;
        }

        public static bool IsMainThread()
        {
            return _mainThreadId < 0 || _mainThreadId == Thread.CurrentThread.ManagedThreadId;
        }

        public static void RunInMainThreadWait(Action action)
        {
            if (IsMainThread() || _mainContext == null)
                action();
            else
                _mainContext.Send(_ => action(), null);
        }

        /// <summary> Lets the main thread's dispatcher process what is queued. </summary>
        public static void DoEvents()
        {
            if (!IsMainThread())
                return;
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}

using System;
using System.Collections.Generic;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    /// <summary>
    /// Progress of work running in parallel: every NewProgress adds a line, held until disposed.
    /// ShowDialog shows the lines in a window while the work runs. The lines need no WPF, so work
    /// below the window (and its tests) reports progress whether or not a window shows it.
    /// </summary>
    public static class ParallelProgressDialog
    {
        private static readonly List<SingleProgress> _progresses = new List<SingleProgress>();

        /// <summary> A line was added, changed or removed (raised on the thread that did it). </summary>
        public static event Action Changed;

        public static SingleProgress NewProgress(string caption, int count)
        {
            var progress = new SingleProgress(caption, count);
            lock (_progresses)
                _progresses.Add(progress);
            changed();
            return progress;
        }

        public static List<SingleProgress> Progresses
        {
            get
            {
                lock (_progresses)
                    return new List<SingleProgress>(_progresses);
            }
        }

        /// <summary>
        /// Shows the progress window over the main window (which is disabled meanwhile) until the
        /// result is disposed. Cancelling it (its button or closing it) calls onCancel. Without a
        /// running WPF application (tests, Mono) nothing is shown.
        /// </summary>
        public static IDisposable ShowDialog(string caption, Action onCancel)
        {
            try
            {
                return openWindow(caption, onCancel) ?? new Helpers.CDisposableAction(null);
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
                return new Helpers.CDisposableAction(null);
            }
        }

        /// <summary> Apart from ShowDialog, so that only this method fails to compile where WPF is absent. </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IDisposable openWindow(string caption, Action onCancel)
        {
            return ParallelProgressWindow.open(caption, onCancel);
        }

        internal static void remove(SingleProgress progress)
        {
            lock (_progresses)
                if (!_progresses.Remove(progress))
                    return;
            changed();
        }

        internal static void changed()
        {
            Changed?.Invoke();
        }
    }
}

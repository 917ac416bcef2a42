using System;
using System.Threading;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    /// <summary>
    /// One line of the shared progress dialog: a caption and Count steps. Made by
    /// ParallelProgressDialog.NewProgress; disposing it removes the line. Any thread may use it.
    /// </summary>
    public sealed class SingleProgress : IDisposable
    {
        private string _caption;
        private int _done;

        internal SingleProgress(string caption, int count)
        {
            _caption = caption;
            Count = count;
        }

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                ParallelProgressDialog.changed();
            }
        }

        public int Count { get; }

        public int Done => _done;

        /// <summary> Done steps as a fraction of Count, 0..1. </summary>
        public double Fraction => Count <= 0 ? 0 : Math.Min(1.0, (double)_done / Count);

        /// <summary> The line also drives the progress shown on the main window's taskbar button. </summary>
        public bool IsTaskbarProgress { get; set; }

        public void Inc(int steps = 1)
        {
            Interlocked.Add(ref _done, steps);
            ParallelProgressDialog.changed();
        }

        public void Dispose()
        {
            ParallelProgressDialog.remove(this);
        }
    }
}

using System;

namespace telrara.Views.TreeView
{
    /// <summary> A selection change about to happen on Item; setting CancelAll stops it. </summary>
    public class PreviewSelectionChangedEventArgs : EventArgs
    {
        public PreviewSelectionChangedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public bool CancelAll { get; set; }
    }
}

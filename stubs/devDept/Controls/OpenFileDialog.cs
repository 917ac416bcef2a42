// Stand-in for the devDept Eyeshot library (devDept.Controls.Wpf): the import file dialog with an
// add-on panel. Written from the callers in this repository. It shows the standard WPF
// (Microsoft.Win32) open-file dialog with the settings the code gives; the add-on panel is not
// shown: ChildWnd is created, handed to OnChildWndCreated and keeps the values set on it.
using System;

namespace devDept.Controls.Wpf
{
    public enum AddonWindowLocation { None, Right, Bottom }

    public static class NativeMethods
    {
        public enum FolderViewMode { Default, Icon, SmallIcon, List, Details, Thumbnail, Title, Thumbstrip }
    }

    /// <summary>The add-on panel of the import dialog: the Y-axis-up choice.</summary>
    public class ImportFileAddOn
    {
        public bool YAxisUp { get; set; } = true;
    }

    public class OpenFileDialog<T> where T : new()
    {
        public delegate void ChildWndCreatedEventHandler(object control);
        public event ChildWndCreatedEventHandler OnChildWndCreated;

        public string Filter { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public AddonWindowLocation FileDlgStartLocation { get; set; }
        public NativeMethods.FolderViewMode FileDlgDefaultViewMode { get; set; }
        public string FileName { get; private set; }
        public object ChildWnd { get; private set; }

        public bool? ShowDialog()
        {
            var child = new T();
            ChildWnd = child;
            OnChildWndCreated?.Invoke(child);
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = Filter, Title = Title, Multiselect = Multiselect, AddExtension = AddExtension,
                CheckFileExists = CheckFileExists, CheckPathExists = CheckPathExists
            };
            var res = dlg.ShowDialog();
            FileName = dlg.FileName;
            return res;
        }
    }
}

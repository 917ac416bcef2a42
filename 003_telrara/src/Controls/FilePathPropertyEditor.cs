using System.IO;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary> The path as text and a "..." button that picks the file with the property's Filter. </summary>
    public class FilePathPropertyEditor : PropertyEditor
    {
        protected override FrameworkElement createValueControl()
        {
            var panel = new DockPanel();
            var browse = new Button { Content = "...", MinWidth = 25 };
            browse.Click += (s, e) => browseFile();
            DockPanel.SetDock(browse, Dock.Right);
            panel.Children.Add(browse);
            panel.Children.Add(base.createValueControl());
            return panel;
        }

        private void browseFile()
        {
            if (LinkedProperty == null)
                return;
            var current = LinkedProperty.getValueAsObject() as string;
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = (LinkedProperty as CFilePathProperty)?.Filter ?? "*.*|*.*" };
            if (!string.IsNullOrEmpty(current))
            {
                dialog.FileName = Path.GetFileName(current);
                dialog.InitialDirectory = Path.GetDirectoryName(current);
            }
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
                commit(dialog.FileName);
        }
    }
}

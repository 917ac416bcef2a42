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
            return withButton(base.createValueControl(), browseFile);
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

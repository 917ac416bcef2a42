using System.Windows.Forms;

namespace zennoren.Controls
{
    /// <summary>
    /// Shows a folder browser dialog, over the given owner window when there is one.
    /// </summary>
    public static class FolderBrowserLauncher
    {
        public static DialogResult ShowFolderBrowser(FolderBrowserDialog dialog, IWin32Window owner)
        {
            return owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
        }
    }
}

/*
 * Opens the folder of the last saved screenshot in Explorer. UpdateState enables the menu item
 * only while the LastFolderScreenshot parameter names an existing directory.
 */
using System.IO;
using telrara.Buses;
using telrara.Controls.Dialogs;
using telrara.Instruments;
using zennoren.Objects;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace zennoren.Instruments
{
    public class CScreenshotOpenFolderInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuScreenshotOpenFolder");
            setToolTip("ScreenshotOpenFolder");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void UpdateState()
        {
            // An empty or missing parameter gives string.Empty, which is not an existing
            // directory, so the item is disabled.
            setEnabled(Directory.Exists(ParameterBus.getParameter("LastFolderScreenshot", string.Empty)));
        }

        public override void select()
        {
            string lastFolderScreenshot = ParameterBus.getParameter("LastFolderScreenshot", string.Empty);
            // Existence is checked again because the folder may be removed after UpdateState; the
            // path is quoted so that spaces survive the command line.
            if (Directory.Exists(lastFolderScreenshot))
                System.Diagnostics.Process.Start("explorer.exe", "\"" + lastFolderScreenshot + "\"");
        }
    }
}

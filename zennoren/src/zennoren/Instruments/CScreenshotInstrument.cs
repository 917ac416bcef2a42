using telrara.Instruments;
using System.IO;
using System.Windows;
using telrara.Buses;
using System.Windows.Forms;
using zennoren.Controls;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace zennoren.Instruments
{
    public class CScreenshotInstrument : CPushButtonInstrument
    {
        protected devDept.Eyeshot.Model _viewportLayout;

        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuScreenshot");
            addComponentName("btnScreenshot");
            addComponentName("viewportLayout1");
            setToolTip("Screenshot");
            setHotKeyToolTip("F2");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void linkWithControl(object control)
        {
            if (control is devDept.Eyeshot.Model)
            {
                _viewportLayout = control as devDept.Eyeshot.Model;
            } 
            else
            {
                base.linkWithControl(control);
            }
        }

        /// <summary>
        /// Left empty so the screenshot tool is always available.
        /// </summary>
        public override void setEnabled(bool isEnabled)
        {
            // Состояние доступности инструмента не меняется
        }

        public override void select()
        {
            // Clamped to 1..10000 pixels per side; for example a configured 20000 gives 10000 and
            // 0 gives 1.
            int size = System.Math.Max(1, System.Math.Min(ConfigBus.getParameter("ScreenshotSize", 2048), 10000));

            string screenshotFolder = ParameterBus.getParameter<string>("ProjectFileName");
            // The default folder is the project file's folder; an unsaved project gives an empty
            // path and so opens the folder dialog.
            screenshotFolder = File.Exists(screenshotFolder) ? new FileInfo(screenshotFolder).DirectoryName : string.Empty;
            if (!Directory.Exists(screenshotFolder) || !Utils.HasFolderWritePermission(screenshotFolder))
            {
                using (var fbd = new FolderBrowserDialog())
                {
                    fbd.SelectedPath = screenshotFolder;
                    // Cancelling the dialog aborts without a message.
                    if (FolderBrowserLauncher.ShowFolderBrowser(fbd,null) == DialogResult.OK)
                        screenshotFolder = fbd.SelectedPath;
                    else
                        return;
                }
            }

            if (Directory.Exists(screenshotFolder) && Utils.HasFolderWritePermission(screenshotFolder))
            {
                int i = 0;

                // Получаем имя проекта. 
                // Если проект не сохранен - то имя - "screenshot"
                string prname = ParameterBus.getParameter("ProjectName", "screenshot");

                // Создание имени файла для сохранения
                string filename;

                // Формат имени файла будет: 
                //   "Имя проекта_xxxx.png"
                // где "xxxx" - число в диапазоне [0..99999].
                do
                {
                    // Сборка имени (но порядок будет какой-то неочевидный; так их будет сложно листать).
                    filename = screenshotFolder + string.Format("\\{0}_{1:d4}.png", prname, i);
                    i++;

                }
                // Проверяем, не занят ли файл с таким именем, если занят - добавляем к имени 1
                while (i < 100000 && File.Exists(filename));

                // Если не превышена нумерация
                if (i < 100000)
                {
                    {
                        // The flag stays set only while rendering, so drawing code can tell a
                        // screenshot render from a normal one.
                        ParameterBus.setParameter("IsScreenshot", true);
                        var bmp = _viewportLayout.RenderToBitmap(new System.Drawing.Size(size, size));
                        ParameterBus.setParameter("IsScreenshot", false);
                        bmp.Save(filename);
                        var dir = new FileInfo(filename).DirectoryName;
                        // Stores the folder for the open-folder tool, which enables itself only
                        // while this folder exists.
                        ParameterBus.setParameter("LastFolderScreenshot",dir);
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene);
                        if (ConfigBus.getParameter<bool>("OpenFolderAfterCreateScreenshot", false))
                        {
                            System.Diagnostics.Process.Start("explorer.exe", "\"" + dir + "\"");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Превышена нумерация файлов!");
                }
                
            }
            else
            {
                MessageBox.Show("Нет каталога для сохранения скриншота, либо нет доступа к каталогу",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Saves to a configured or My Pictures folder at 1920 by 1080 and offers the settings menu
        /// when the folder is not writable.
        /// </summary>
        public void select1()
        {
            string screenshotFolder =
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "\\Zennoren";

            //Задается исходя из текущего параметра или из папки по умолчанию. Добавлено на случай экстренного случая
            screenshotFolder = ConfigBus.getParameter("ScreenshotFolder", screenshotFolder);

            //Создание папки в случае отсутствия
            try
            {
                if (!Directory.Exists(screenshotFolder))
                {
                    Directory.CreateDirectory(screenshotFolder);
                }
            }
            catch
            {
                // ignored
            }

            //Если путь до папки недоступен для записи, делается предложение сменить ее в настройках
            if (!Utils.HasFolderWritePermission(screenshotFolder))
            {
                // Opens settings by raising Click on the main window's mnuSettings menu item.
                MessageBoxResult dialogResult = MessageBox.Show("Необходимо настроить каталог для скриншотов, открыть настройки?", "Ошибка", MessageBoxButton.YesNo, MessageBoxImage.Hand);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    ((System.Windows.Controls.MenuItem)(ParameterBus.getParameter<System.Windows.Window>("MainWindow").FindName("mnuSettings"))).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
                }

                return;
            }

            //Если папка считалась успешно - производится сохранение, иначе делается предложение сменить папку в настройках
            try
            {
                if (Directory.Exists(screenshotFolder))
                {
                    int i = 0;

                    // Получаем имя проекта. 
                    // Если проект не сохранен - то имя - "screenshot"
                    string prname = ParameterBus.getParameter("ProjectName", "screenshot");

                    // Создание имени файла для сохранения
                    string filename;

                    // Формат имени файла будет: 
                    //   "Имя проекта_xxxx.png"
                    // где "xxxx" - число в диапазоне [0..99999].
                    do
                    {
                        // Сборка имени (но порядок будет какой-то неочевидный; так их будет сложно листать).
                        filename = screenshotFolder + string.Format("\\{0}_{1:d4}.png", prname, i);
                        i++;

                    }
                    // Проверяем, не занят ли файл с таким именем, если занят - добавляем к имени 1
                    while (i < 100000 && File.Exists(filename));

                    // Если не превышена нумерация
                    if (i < 100000)
                    {
                        {
                            _viewportLayout.RenderToBitmap(new System.Drawing.RectangleF(0, 0, (float)_viewportLayout.ActualWidth, (float)_viewportLayout.ActualHeight), new System.Drawing.Size(1920, 1080), 1.0, true, true).Save(filename);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Превышена нумерация файлов!");
                    }
                }
            }
            catch (System.Exception) 
            {
                MessageBoxResult dialogResult = MessageBox.Show("Необходимо настроить каталог для скриншотов, открыть настройки?", "Ошибка", MessageBoxButton.YesNo, MessageBoxImage.Hand);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    ((System.Windows.Controls.MenuItem)(ParameterBus.getParameter<System.Windows.Window>("MainWindow").FindName("mnuSettings"))).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
                }
            }
        }
    }
}

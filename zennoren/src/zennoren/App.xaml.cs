using System.IO;
using System.Reflection;
using System.Windows;
using telrara.Buses;
using telrara.Common;

namespace zennoren
{
    /// <summary>
    /// The program's start: loads the settings, sets the run's values that the code reads
    /// (ParameterBus MainWindow, ProgramName, ProgramVersionString, Library3DModelsFolder), creates
    /// the main window and its controller, shows the window and, while it is wanted, the lessons tip.
    /// </summary>
    public partial class App : Application
    {
        public const string ProgramName = "ZennoRen";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ConfigBus.load();
            Resources["UIScale"] = ConfigBus.UIScale;
            Resources["UIScaleInversed"] = 1 / ConfigBus.UIScale;

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ParameterBus.setParameter("MainWindow", mainWindow);
            ParameterBus.setParameter("ProgramName", ProgramName);
            ParameterBus.setParameter("ProgramVersionString", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            ParameterBus.setParameter("Library3DModelsFolder", CCommonFunctions.getFullFileNameFromExeApp(Path.Combine("data", "Library3DModels")));

            mainWindow.Controller = new CZennoRenMainController(mainWindow);
            mainWindow.Show();

            // Shown until its "don't show again" box sets ShowLessonsVideosTip to false.
            if (ConfigBus.getParameter("ShowLessonsVideosTip", true))
                new Window
                {
                    Title = ProgramName, Content = new Controls.Dialogs.LessonsVideosTip(), Owner = mainWindow, ShowInTaskbar = false,
                    SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                }.Show();
        }
    }
}

/*
 * Application main controller: it lists the libraries it needs, starts with a new project and sets
 * the auto-save interval from configuration. It also supplies the concrete model and instrument
 * controller types that the base controller creates.
 */
using System.IO;
using System.Windows;
using telrara.Buses;
using telrara.Controllers;
using telrara.Instruments;
using zennoren.Model;

namespace zennoren
{
    public class CZennoRenMainController : telrara.Controllers.CMainController
    {
        public CZennoRenMainController(Window mainWindow) : base(mainWindow)
        {
        }

        protected override void initialize(Window mainWindow)
        {
            // The list is filled before base.initialize runs, so it is already in place when the
            // base initializer executes.
            _need_dlls.AddRange(new[]
            {
                "telraraBaseClasses.dll", "telraraBaseExecutors.dll", "telraraInstruments.dll","CalcHelper.dll",
                "enigma_ide64.dll", "Nevron.Chart.dll", "Nevron.Chart.Wpf.dll", "Nevron.Diagram.dll",
                "Nevron.Diagram.Shapes.dll", "Nevron.Diagram.WinForm.dll", "Nevron.GraphicsGL.dll",
                "Nevron.Presentation.dll", "Nevron.System.dll", "NLog.dll", "zennorenBaseClasses.dll",
                "zennorenExecutors.dll", "zennorenInstruments.dll", "zennorenObjects.dll",
                "zennorenViews.dll", "SQLite.Interop.dll", "System.Data.SQLite.dll",
                "System.Data.SQLite.EF6.dll", "System.Data.SQLite.Linq.dll"
            });

            base.initialize(mainWindow);

            // The program starts with a new project: the factory, its managers and the default objects.
            MessageBus.sendQuery((int)telrara.Data.CQueryType.NEW_PROJECT);

            UpdateAutoSave();
        }

        /// <summary>
        /// Создать и получить новую модель
        /// </summary>
        public override telrara.Model.IModel CreateModel()
        {
            return new CZennoRenTransactionModel();
        }

        public void UpdateAutoSave()
        {
            string projectFile = ParameterBus.getParameter("ProjectFileName", string.Empty);
            bool isProjectEditable = true;
            // A missing or empty project file name counts as editable, so a new unsaved project
            // keeps auto-save if it is configured; an existing file is editable only if its folder
            // is writable.
            if (File.Exists(projectFile))
            {
                isProjectEditable = Utils.HasFolderWritePermission(new FileInfo(projectFile).DirectoryName);
            }


            // An unwritable project folder or IsAutoSaveEveryEnabled being false sets the interval
            // to 0. Otherwise it comes from AutoSaveEveryIntervalMinutes, which defaults to 10.
            if (!isProjectEditable || !ConfigBus.getParameter("IsAutoSaveEveryEnabled", true))
                _model.SetTimeAutoSaveProject(0);
            else
                _model.SetTimeAutoSaveProject(ConfigBus.getParameter("AutoSaveEveryIntervalMinutes", 10));
        }

        protected override CInstrumentController CreateInstrumentController()
        {
            return new CZennoRenInstrumentController();
        }
    }
}

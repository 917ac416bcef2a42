using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using telrara.Buses;
using telrara.Helpers;
using telrara.Info;
using telrara.Instruments;
using telrara.Model;

namespace telrara.Controllers
{
    /// <summary>
    /// Starts the program's parts: the model and the instrument controller through the overridable
    /// factories, then every executor, instrument and view of the program's assemblies, linked to
    /// the main window's named controls.
    /// </summary>
    public class CMainController
    {
        protected readonly List<string> _need_dlls = new List<string>();
        protected ITransactionModel _model;
        protected CInstrumentController _instrumentController;

        public CMainController(Window mainWindow)
        {
            initialize(mainWindow);
        }

        public IModel Model => _model;

        public CInstrumentController InstrumentController => _instrumentController;

        protected virtual void initialize(Window mainWindow)
        {
            ThreadHelper.initialize();
            logMissingDlls(AppDomain.CurrentDomain.BaseDirectory);
            _model = CreateModel() as ITransactionModel;
            ParameterBus.setParameter("Model", _model);
            _instrumentController = CreateInstrumentController();
            CComponentRegistry.register(programAssemblies(), _model, _instrumentController, name => mainWindow.FindName(name));
        }

        /// <summary> Writes to the log each listed file that is not in the folder; it stops nothing. </summary>
        public void logMissingDlls(string folder)
        {
            foreach (var dll in _need_dlls.Where(d => !File.Exists(Path.Combine(folder, d))))
                LogBus.addRecord(MessagePriority.Warning, "Not in the program folder: " + dll);
        }

        /// <summary> The framework and every loaded assembly that uses it. </summary>
        protected virtual IEnumerable<Assembly> programAssemblies()
        {
            var framework = typeof(CMainController).Assembly;
            var name = framework.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == framework || a.GetReferencedAssemblies().Any(r => r.Name == name));
        }

        public virtual IModel CreateModel()
        {
            return new CTransactionModel();
        }

        protected virtual CInstrumentController CreateInstrumentController()
        {
            return new CInstrumentController();
        }
    }
}

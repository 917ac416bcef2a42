/*
 * Runs the project commands on a CTransactionModel. It takes the file name from the query or else
 * from a file dialog, and the current name from the "ProjectFileName" bus parameter. A save
 * reports success on the MessageBus as ProjectSaved, while a refused or failed save sets
 * "IsOperationCancelled" so callers can stop. CHECK_AND_SAVE_CHANGES asks only when
 * "IsModelChanged" is set and, on Yes, reaches the save case again through a SAVE_PROJECT query.
 */
using System;
using System.Windows;
using telrara.Buses;
using telrara.Controls.Dialogs;
using telrara.Data;
using telrara.Info;
using telrara.Model;

namespace telrara.Executors
{
    /// <summary>
    /// The project queries: new, open, save, save as, and the question whether to save a changed
    /// project first. A "FileName" parameter stands in for the file dialog.
    /// </summary>
    public class CProjectExecutor : CExecutor
    {
        public const string FileFilter = "Project (*.zrp)|*.zrp|All files (*.*)|*.*";

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)CQueryType.NEW_PROJECT);
            addOperationCode((int)CQueryType.OPEN_PROJECT);
            addOperationCode((int)CQueryType.SAVE_PROJECT);
            addOperationCode((int)CQueryType.SAVE_PROJECT_AS);
            addOperationCode((int)CQueryType.CHECK_AND_SAVE_CHANGES);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            var model = _model as CTransactionModel;
            if (model == null)
                return;
            var fileName = query.getParameter<string>("FileName");
            var current = ParameterBus.getParameter("ProjectFileName", string.Empty);
            switch ((CQueryType)query.OperationCode)
            {
                case CQueryType.NEW_PROJECT:
                    model.newProject();
                    break;
                case CQueryType.OPEN_PROJECT:
                    // No name and a cancelled dialog end the query with ResultCode untouched and
                    // the project unchanged.
                    fileName = fileName ?? askFileName(false, current);
                    if (fileName == null)
                        return;
                    try
                    {
                        model.openProject(fileName);
                    }
                    catch (Exception ex)
                    {
                        // A file that is missing or no project: the current project stays.
                        ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, telrara.Properties.Resources.Error);
                        return;
                    }
                    break;
                case CQueryType.SAVE_PROJECT:
                case CQueryType.SAVE_PROJECT_AS:
                    // The dialog opens only without a "FileName", and then only for Save As or
                    // while the project has no file yet; a plain save of a named project goes
                    // straight to its current file.
                    if (fileName == null && (query.OperationCode == (int)CQueryType.SAVE_PROJECT_AS || string.IsNullOrEmpty(current)))
                        fileName = askFileName(true, current);
                    fileName = fileName ?? current;
                    // Still no name, e.g. a first save whose dialog was cancelled: the caller is
                    // told the operation was cancelled and ResultCode stays untouched.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        query.setParameter("IsOperationCancelled", true);
                        return;
                    }
                    try
                    {
                        model.saveProject(fileName);
                    }
                    catch (Exception ex)
                    {
                        // A folder that is missing or not writable: nothing is saved.
                        ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, telrara.Properties.Resources.Error);
                        query.setParameter("IsOperationCancelled", true);
                        return;
                    }
                    // Sent only after saveProject returned without an exception.
                    MessageBus.sendMessage(MessageDefinitions.ProjectSaved, fileName);
                    break;
                case CQueryType.CHECK_AND_SAVE_CHANGES:
                    if (!ParameterBus.getParameter("IsModelChanged", false))
                        break;
                    // A "Save" parameter answers the question without the message box; null stands
                    // for Cancel.
                    var answer = query.getParameter<bool?>("Save") ?? askSaveChanges();
                    if (answer == null)
                        query.setParameter("IsOperationCancelled", true);
                    else if (answer == true)
                    {
                        // Yes saves through the bus as the SAVE_PROJECT case does and passes its
                        // cancel flag on, so a cancelled save dialog or a failed save also cancels
                        // whatever needed the check.
                        var save = MessageBus.sendQuery((int)CQueryType.SAVE_PROJECT);
                        query.setParameter("IsOperationCancelled", save.getParameter("IsOperationCancelled", false));
                    }
                    break;
            }
            query.ResultCode = ResultCode.SUCCESS;
        }

        private static string askFileName(bool isSave, string current)
        {
            Microsoft.Win32.FileDialog dialog = isSave ? (Microsoft.Win32.FileDialog)new Microsoft.Win32.SaveFileDialog() : new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = FileFilter;
            dialog.FileName = current ?? string.Empty;
            // The main window from the ParameterBus owns the modal dialog; only an OK (true) gives
            // the chosen name.
            return dialog.ShowDialog(ParameterBus.getParameter<Window>("MainWindow")) == true ? dialog.FileName : null;
        }

        /// <summary> Yes: save; No: go on without saving; Cancel: null. </summary>
        private static bool? askSaveChanges()
        {
            var result = MessageBox.Show(telrara.Properties.Resources.ProjectWasChanged, ParameterBus.getParameter("ProgramName", string.Empty),
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            return result == MessageBoxResult.Cancel ? (bool?)null : result == MessageBoxResult.Yes;
        }
    }
}

/*
 * Builds reports for four query codes. For a full report it generates LaTeX through
 * CReportGenerator, converts it with the bundled Pandoc to a .docx in the temp folder, copies that
 * to the requested file and offers to open it. It also fills placeholders in a Word title page
 * template, turns a single object's preview into HTML, and shows the report settings dialog. The
 * full report runs as two progress-dialog stages that share _isInProcess and _isCanceled, and a
 * cancel message from the bus can set them while a stage runs.
 */
using System;
using System.Threading;
using System.IO;
using System.IO.Packaging;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows;
using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Executors;
using telrara.Helpers;
using telrara.Info;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.Controls.Dialogs;
using zennoren.Executors.ReportGenerator;
using zennoren.Properties;
using TelraraResources = telrara.Properties.Resources;

namespace zennoren.Executors
{
    public class ReportCreateExecutor : CExecutor
    {
        /// <summary>
        /// True only while one of createReport's two progress stages is running. The cancel handler
        /// acts only while it is set.
        /// </summary>
        private bool _isInProcess;
        /// <summary>
        /// Set by the cancel handler, by an exception in either stage or by a failed conversion.
        /// createReport checks it after each stage and stops without copying or opening anything.
        /// </summary>
        private bool _isCanceled;

        public override void initialize()
        {
            base.initialize();
            // Registers the codes that execute dispatches. A query with any other code falls
            // through the switch and nothing happens.
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT_TITLEPAGE);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.SHOW_REPORT_SETTINGS_DIALOG);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT_PREVIEW);
            // Lets a running report be aborted by a message sent from elsewhere on the bus.
            MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.CANCEL_CURRENT_OPERATION, OnCancelCurrentOperation);
        }

        /// <summary>
        /// Runs only while a stage is in progress and does its work on the main thread; cancel
        /// messages that arrive between or after stages are ignored. The optional argument is not
        /// used.
        /// </summary>
        private void OnCancelCurrentOperation(object a = null)
        {
            if (_isInProcess)
            {
                ThreadHelper.RunInMainThreadWait(() =>
                {
                     _isCanceled = true;
                     ZennoRenProgressDialog.KillCurrentAction();
                });
            }
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// A null query is ignored, and so is a code not registered in initialize.
        /// </summary>
        public override void execute(IQuery query)
        {
            if (query == null)
                return;

            switch (query.OperationCode)
            {
                case (int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT:
                    createReport(query);
                    break;

                case (int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT_TITLEPAGE:
                    CreateReportTitlePage(query);
                    break;

                case (int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT_PREVIEW:
                    CreateReportPreview(query);
                    break;

                case (int)zennoren.Info.ZennoRenQueryCode.SHOW_REPORT_SETTINGS_DIALOG:
                    showReportSettingsDialog(query);
                    break;
            }
        }

        private void showReportSettingsDialog(IQuery query)
        {
            // The dialog is created before the factory check, but it is shown only when an
            // IFactory object exists; otherwise the method returns and Result stays unset.
            var reportSettingsDialog = new ReportSettingsDialog();

            var zennorenSystem = _model.getFirstObject<IFactory>();
            if (zennorenSystem == null)
                return;

            // The button is looked up by name. If the dialog has no such element, the button keeps
            // its default state.
            var button = reportSettingsDialog.FindName("btnPrintReport") as System.Windows.Controls.Button;
            // Printing is offered only after the factory has been calculated.
            if (button != null)
                button.IsEnabled = zennorenSystem.IsCalculated;

            // Only the people groups directly under the factory's people manager are counted, and
            // Any() below stops at the first enabled one.
            var enabledPeopleGroups = zennorenSystem.getDirectChildCast<IPeopleManager>().getChildsCast<IPeopleGroup>().Where(pg => pg.IsEnabled);

            // For example, two groups that are both disabled give true, and so does having no
            // groups at all.
            reportSettingsDialog.IsHaveOnlyPotentialRisk = !enabledPeopleGroups.Any();

            // Result is set only when the user confirms. On cancel the parameter is left absent,
            // not set to false.
            if (reportSettingsDialog.ShowDialog() == true)
                query.setParameter("Result", true);
        }

        private void createReport(IQuery query)
        {
            // A missing FileName gives an empty destination, which the final copy step has to
            // handle.
            var fileName = query.getParameter("FileName", string.Empty);
            // The intermediate LaTeX and .docx files have fixed names in the temp folder and are
            // overwritten on every run.
            var latexFileName = Path.GetTempPath() + "ZennoRenReport.tex";
            var tmpFileName = Path.GetTempPath() + "ZennoRenReport.docx";

            // The cursor object is saved and cleared for generation. It is restored only when
            // stage one ends without cancel or error, so after a failure it stays null.
            var cursor = _model.Cursor.Object;
            _model.Cursor.Object = null;

            _isInProcess = true;
            _isCanceled = false;

            var reportGenerator = new CReportGenerator(_model);
            // The step count sizes the first progress bar to match the generator's own progress
            // increments.
            var stepsCount = reportGenerator.GetReportProgressStepsCount();

            // The flags are reset and read right after StartProgress returns, so the code below
            // depends on the outcome of this stage.
            ZennoRenProgressDialog.StartProgress("ZennoRen", Resources.ReportCreateProgress, stepsCount, true, false, _model, () =>
            {
                try
                {
                    reportGenerator.GenerateReport(latexFileName);
                }
                catch (ThreadAbortException){ }
                catch (ScreenshotException screenshotException)
                {
                    _isCanceled = true;
                    CDialogRunner.show(() => MessageBox.Show(screenshotException.Message, TelraraResources.ReportCreationError, MessageBoxButton.OK, MessageBoxImage.Hand));
                }
                catch (Exception exception)
                {
                    _isCanceled = true;
                    CDialogRunner.show(() => Application.Current.Dispatcher.Invoke(() =>
                    {
                        ErrorMessageDialog.ShowErrorMessageWithStackTrace(exception, TelraraResources.ReportCreationError);
                    }));
                }
            });

            _isInProcess = false;
            if (_isCanceled)
            {
                return;
            }

            _model.Cursor.Object = cursor;

            // Zooming happens only in 2D view. It finds the main window's viewport by name and
            // does nothing if either one is missing.
            var is2DView = ConfigBus.getParameter("Is2DView", false);

            if (is2DView)
            CDialogRunner.show(() =>
            {
                var mw = ParameterBus.getParameter<Window>("MainWindow");
                var viewportLayout = mw?.FindName("viewportLayout1") as devDept.Eyeshot.Model;

                viewportLayout?.ZoomFit(false, 20);
            });

            _isInProcess = true;
            // The second stage has two steps, one before and one after the conversion. A
            // conversion that returns false counts as a cancel, and the dialog is closed
            // explicitly at the end of the action.
            ZennoRenProgressDialog.StartProgress("ZennoRen", Resources.ReportConvertingToDocx, 2, true, false, _model, () =>
            {
                try
                {
                    ZennoRenProgressDialog.IncProgress();
                    _isCanceled = !ConvertToDocx(latexFileName, tmpFileName);
                    ZennoRenProgressDialog.IncProgress();
                }
                catch (ThreadAbortException){ }
                catch (Exception exception)
                {
                    _isCanceled = true;
                    CDialogRunner.show(() => Application.Current.Dispatcher.Invoke(() =>
                    {
                        ErrorMessageDialog.ShowErrorMessageWithStackTrace(exception, TelraraResources.ReportCreationError);
                    }));
                }

                ZennoRenProgressDialog.CloseDialog();
            });
            _isInProcess = false;

            if (_isCanceled)
            {
                return;
            }

            // If the copy fails and the user declines to retry, the finished message is not sent
            // and no open prompt appears.
            if (!TryToCopyFile(tmpFileName, fileName))
                return;

            // The finished message goes out only after the .docx has reached its destination.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.REPORT_CREATION_FINISHED);
            TryToOpenFileQueryDialog(TelraraResources.OpenReportQuery, fileName);
        }

        /// <summary>
        /// Returns true only when Pandoc exits with nothing but whitespace on standard error. Any
        /// exception, including a missing executable at Start, gives false. The arguments ask for a
        /// standalone document with a table of contents, styled from the reference .docx, with
        /// Russian language metadata and a table-of-contents title.
        /// </summary>
        private bool ConvertToDocx(string latexFileName, string docxFileName)
        {
            try
            {
                var pandocExe = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\LaTeX\pandoc.exe");
                var docxStylesheet = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\LaTeX\stylesheet.docx");

                // The bundled stylesheet is copied to the user's application-data Styles folder
                // only if no copy exists there. After that the existing copy is always used, so
                // edits to it persist and updates to the bundled file are not picked up.
                var stylesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZennoRen\\Styles\\";
                Directory.CreateDirectory(stylesDirectory);
                if (!File.Exists(stylesDirectory + "stylesheet.docx"))
                {
                    File.Copy(docxStylesheet, stylesDirectory + "stylesheet.docx");
                }
                docxStylesheet = stylesDirectory + "stylesheet.docx";

                var pandocProcess = new Process();
                pandocProcess.StartInfo.FileName = pandocExe;
                pandocProcess.StartInfo.Arguments = $"-s --toc \"{latexFileName}\" -o \"{docxFileName}\" --reference-doc=\"{docxStylesheet}\" -M lang=ru-RU -M toc-title=\"Оглавление\"";
                pandocProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pandocProcess.StartInfo.CreateNoWindow = true;
                pandocProcess.StartInfo.UseShellExecute = false;
                pandocProcess.EnableRaisingEvents = true;
                pandocProcess.StartInfo.RedirectStandardError = true;
                pandocProcess.Start();
                var stdErr = pandocProcess.StandardError.ReadToEnd();
                pandocProcess.WaitForExit();

                // Standard error is read to the end before waiting for exit, so a full pipe
                // cannot keep Pandoc from exiting. Any text on standard error,
                // warnings included, is treated as a failed conversion.
                if (!string.IsNullOrWhiteSpace(stdErr))
                {
                    CDialogRunner.show(() => MessageBox.Show(stdErr, TelraraResources.ReportCreationError, MessageBoxButton.OK, MessageBoxImage.Hand));
                    return false;
                }
            }
            catch (Exception exception)
            {
                // A thread abort still returns false, but no error dialog is shown for it.
                if (!(exception is ThreadAbortException))
                {
                    ErrorMessageDialog.ShowErrorMessageWithStackTrace(exception, TelraraResources.ReportCreationError);
                }
                return false;
            }                  
            return true;
        }

        /// <summary>
        /// Works on a temp copy of the bundled template. It reads the main document part, replaces
        /// placeholder words with configured values, writes the part back, and then copies the
        /// result to FileName.
        /// </summary>
        private void CreateReportTitlePage(IQuery query)
        {
            var fileName = query.getParameter("FileName", string.Empty);

            var titlePagePath = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\LaTeX\TitlePage.docx");
            var tmpFileName = TempFilesBus.GetTempFileName();

            // The temp file is overwritten if it already exists, so repeated calls start from a
            // fresh template.
            File.Copy(titlePagePath, tmpFileName, true);

            // This path is the main body part inside the .docx package, where the placeholder
            // words are stored.
            var wordSettingsFileName = "/word/document.xml";
            var wordSettingsFile = new Uri(wordSettingsFileName, UriKind.Relative);

            string wordSettings;

            // The read package is fully disposed before it is reopened for writing, because both
            // open the same temp file.
            using (var titlePackage = (ZipPackage)Package.Open(tmpFileName))
            using (var titleDocumentStream = titlePackage.GetPart(wordSettingsFile).GetStream())
            using (var titleDocumentReader = new StreamReader(titleDocumentStream))
            {
                wordSettings = titleDocumentReader.ReadToEnd();
                titleDocumentStream.Close();
            }

            var configBuffer = new ConfigBusBuffer();

            // Replace is plain text matching over the XML. SecurityElement.Escape keeps configured
            // values from breaking it: for example, "A & B" becomes "A &amp; B". Year is not
            // escaped because it is always four digits.
            wordSettings = wordSettings
                .Replace("ReportOrganizationName", SecurityElement.Escape(configBuffer.Report.ReportOrganizationName))
                .Replace("ReportApprovePost", SecurityElement.Escape(configBuffer.Report.ReportApprovePost))
                .Replace("ReportApproveName", SecurityElement.Escape(configBuffer.Report.ReportApproveName))
                .Replace("Year", string.Format("{0:yyyy}", DateTime.Today))
                .Replace("FactoryName", SecurityElement.Escape(configBuffer.StoredInProject.FactoryName))
                .Replace("FactoryAddress", SecurityElement.Escape(configBuffer.StoredInProject.FactoryAddress))
                .Replace("ReportCoordinatorPost", SecurityElement.Escape(configBuffer.StoredInProject.ReportCoordinatorPost))
                .Replace("ReportCoordinatorName", SecurityElement.Escape(configBuffer.StoredInProject.ReportCoordinatorName))
                .Replace("ReportAuthorPost", SecurityElement.Escape(configBuffer.Report.ReportAuthorPost))
                .Replace("ReportAuthorName", SecurityElement.Escape(configBuffer.Report.ReportAuthorName))
                .Replace("ReportCity", SecurityElement.Escape(configBuffer.Report.ReportCity));

            using (var tmpPackage = (ZipPackage)Package.Open(tmpFileName, FileMode.Open, FileAccess.ReadWrite))
            using (var documentStream = tmpPackage.GetPart(wordSettingsFile).GetStream(FileMode.Open, FileAccess.Write))
            {
                // The UTF-8 byte count is used to size the part stream. Truncating it matters when
                // the new text is shorter: a 5000-byte part rewritten with 4900 bytes would
                // otherwise keep 100 stale bytes at the end.
                var buffer = Encoding.UTF8.GetBytes(wordSettings);
                documentStream.SetLength(buffer.Length);

                // StreamWriter's default UTF-8 without a byte-order mark writes exactly the byte
                // count set above.
                using (var writer = new StreamWriter(documentStream))
                {
                    writer.Write(wordSettings);
                }
                documentStream.Close();
            }

            // Unlike the full report, the title page sends no finished message.
            if (!TryToCopyFile(tmpFileName, fileName))
                return;

            TryToOpenFileQueryDialog(TelraraResources.OpenTitlePageQuery, fileName);
        }

        /// <summary>
        /// Keeps retrying while the user answers Yes. IOException and UnauthorizedAccessException
        /// both derive from SystemException, so a locked or read-only destination leads to the
        /// retry prompt. Returns false only when the user gives up.
        /// </summary>
        private bool TryToCopyFile(string source, string destination)
        {
            while (true)
            {
                try
                {
                    File.Copy(source, destination, true);
                    return true;
                }
                catch (SystemException)
                {
                    if (!CDialogRunner.ask(() => MessageBox.Show("Не удается заменить файл " + destination + "." + Environment.NewLine + "Если файл открыт, закройте его и повторите попытку." + Environment.NewLine + "Повторить попытку?", "Ошибка записи файла", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes, false))
                        return false;
                }
            }
        }

        /// <summary>
        /// Returns false at once if the user declines to open the file. Otherwise it hands the path
        /// to Process.Start and repeats after each failure for as long as the user chooses to
        /// retry.
        /// </summary>
        private bool TryToOpenFileQueryDialog(string messageBoxText, string filename)
        {
            if (!CDialogRunner.ask(() => MessageBox.Show(messageBoxText, TelraraResources.Report, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes, false))
                return false;

            while (true)
            {
                try
                {
                    Process.Start(filename);
                    return true;
                }
                catch (Exception exception)
                {
                    if (!CDialogRunner.ask(() => MessageBox.Show("Ошибка при открытии файла: " + exception.Message + Environment.NewLine + "Повторить попытку?", TelraraResources.Error, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes, false))
                        return false;
                }
            }
        }

        private void CreateReportPreview(IQuery query)
        {
            // The preview's LaTeX never goes to LatexFileName here, because it is piped to Pandoc.
            // That path is only deleted if it exists.
            var reportingObject = query.getParameter<IReportingObject>("ReportingObject");
            var latexFileName = query.getParameter<string>("LatexFileName");
            var htmlFileName = query.getParameter<string>("HtmlFileName");

            var latex = CReportGenerator.GenerateReportPreview(reportingObject);

            // Short-circuit evaluation means Pandoc is not started when the generated LaTeX is
            // blank.
            if (string.IsNullOrWhiteSpace(latex) || !ConvertToHtml(latex, htmlFileName))
            {
                query.ResultCode = ResultCode.Error;
                return;
            }

            // A failed delete is ignored and the query still reports Okay, because the HTML has
            // already been produced.
            try
            {
                if (File.Exists(latexFileName))
                {
                    File.Delete(latexFileName);
                }
            }
            catch (Exception){ }

            query.ResultCode = ResultCode.Okay;
        }

        private bool ConvertToHtml(string latex, string htmlFileName)
        {
            try
            {
                // Stays empty if Pandoc writes nothing, and in that case no HTML file is written
                // below.
                var buffer = string.Empty;
                var pandocExe = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\LaTeX\pandoc.exe");
                // MathJax is referenced as a local script path, so the preview renders formulas
                // without network access.
                var mathJs = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\MathJax\es5\tex-mml-chtml.js");

                var templateFile = CCommonFunctions.getFullFileNameFromExeApp(@"3rdparty\LaTeX\template.html");

                var stylesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZennoRen\\Styles\\";
                Directory.CreateDirectory(stylesDirectory);
                // As with the .docx stylesheet, the template is copied once to application data,
                // and the user's copy is used from then on.
                if (!File.Exists(stylesDirectory + "template.html"))
                {
                    File.Copy(templateFile, stylesDirectory + "template.html");
                }
                templateFile = stylesDirectory + "template.html";

                using (var pandocProcess = new Process())
                {
                    pandocProcess.StartInfo.FileName = pandocExe;
                    // No input or output file is named: the LaTeX arrives on standard input and
                    // the HTML is read from standard output.
                    pandocProcess.StartInfo.Arguments = $"--from=latex --standalone --mathjax=\"{mathJs}\" --template=\"{templateFile}\" -M lang=ru-RU";
                    pandocProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pandocProcess.StartInfo.CreateNoWindow = true;
                    pandocProcess.StartInfo.UseShellExecute = false;
                    pandocProcess.EnableRaisingEvents = true;
                    pandocProcess.StartInfo.RedirectStandardError = true;
                    pandocProcess.StartInfo.RedirectStandardInput = true;
                    pandocProcess.StartInfo.RedirectStandardOutput = true;
                    pandocProcess.Start();
                    // Reading standard error asynchronously starts before the input is written, so
                    // error output cannot fill its pipe while this thread is busy with stdin or
                    // stdout.
                    var stdErrTask = pandocProcess.StandardError.ReadToEndAsync();

                    // The LaTeX is written as UTF-8 to the raw stream, and the output is read back
                    // as UTF-8, so Cyrillic text keeps the same encoding both ways.
                    var sw = new StreamWriter(pandocProcess.StandardInput.BaseStream, Encoding.UTF8);
                    sw.Write(latex);
                    // Closing the writer ends Pandoc's input stream, which Pandoc reads to the end
                    // before it produces output.
                    sw.Close();

                    var stdOutReader = new StreamReader(pandocProcess.StandardOutput.BaseStream, Encoding.UTF8);
                    buffer = stdOutReader.ReadToEnd();
                    pandocProcess.WaitForExit();

                    // Standard error is read alongside the output, so a full error pipe cannot stop
                    // Pandoc either. Any non-blank text, warnings included, is treated as a failure,
                    // and the HTML file is then not written.
                    var stdErr = stdErrTask.Result;
                    if (!string.IsNullOrWhiteSpace(stdErr))
                    {
                        CDialogRunner.show(() => MessageBox.Show(stdErr, TelraraResources.ReportCreationError, MessageBoxButton.OK, MessageBoxImage.Hand));
                        return false;
                    }
                }

                // Blank output still returns true but leaves any earlier file at htmlFileName
                // untouched.
                if (!string.IsNullOrWhiteSpace(buffer))
                {
                    File.WriteAllText(htmlFileName, buffer);
                }
            }
            catch (Exception exception)
            {
                // Unlike ConvertToDocx, every exception here, with no special case for thread
                // aborts, shows the stack-trace dialog before returning false.
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(exception, TelraraResources.ReportCreationError);
                return false;
            }

            return true;
        }
    }
}

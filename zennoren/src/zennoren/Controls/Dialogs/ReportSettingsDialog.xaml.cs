/*
 * Lets the user adjust report settings, which are bound to a ConfigBusBuffer loaded from the
 * configuration, and then produce either a full report or a title page as a .docx file. Both
 * buttons save the buffer and keep asking for a file name until a writable folder is chosen or the
 * save dialog is cancelled. They then close the window with DialogResult true and hand the path to
 * the report code through MessageBus.sendQuery. The caller sets IsHaveOnlyPotentialRisk before
 * showing the window to get an extra confirmation on the full report.
 */
using telrara.Buses;
using Microsoft.Win32;
using zennoren.BaseClasses;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls.Dialogs
{
    public partial class ReportSettingsDialog : Window
    {
        /// <summary>
        /// Конфигурационный конфигурационная шина данных программы.
        /// </summary>
        private readonly ConfigBusBuffer configBusBuffer;

        /// <summary>
        /// Устанавливается в конструкторе является ли проект только с оценкой потенциального риска
        /// </summary>
        public bool IsHaveOnlyPotentialRisk = false;

        /// <summary>
        /// конструктор
        /// </summary>
        public ReportSettingsDialog()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The owner comes from the MainWindow entry of ParameterBus, defaulting to null, and
            // the window centres on it.
            Owner = ParameterBus.getParameter("MainWindow", (Window)null);

            // The buffer is initialised before it becomes the DataContext, so the bindings see the
            // current settings.
            configBusBuffer = new ConfigBusBuffer();
            configBusBuffer.initialize();
            DataContext = configBusBuffer;
            Resources["UIScale"] = ConfigBus.UIScale;
            // The width and height from the markup are multiplied by the UI scale, so 400 at scale
            // 1.5 becomes 600.
            Width *= ConfigBus.UIScale;
            Height *= ConfigBus.UIScale;
        }

        /// <summary>
        /// Обработка нажатия кнопки создания полного отчета.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">The e.</param>
        private void BtnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before any question or file choice, so they persist even if the
            // user then answers No or cancels the save dialog.
            configBusBuffer.Save();

            if (IsHaveOnlyPotentialRisk)
            {
                var message = zennoren.Properties.Resources.PeopleGroupsNotDefinedError + Environment.NewLine + zennoren.Properties.Resources.PeopleGroupsNotDefinedQuestion;
                if (MessageBox.Show(message, "Проверка модели", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }

            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = "",
                FileName = "",
                DefaultExt = ".docx",
                Filter = @"Word 2007-2013 documents|*.docx"
            };
            // Cancelling the save dialog ends the loop and leaves this window open. A folder
            // without write permission shows a warning and reopens the file dialog.
            while (saveFileDialog.ShowDialog() == true)
            {
                // проверяем доступ в созданию в выбранной директории
                var path = new FileInfo(saveFileDialog.FileName).DirectoryName;
                if (Utils.HasFolderWritePermission(path))
                {
                    // The window is closed before the query is sent, so report creation starts
                    // after it is gone.
                    DialogResult = true;
                    Close();
                    // и вызываем создание отчета
                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT, "FileName", saveFileDialog.FileName);
                    return;
                }
                else
                    MessageBox.Show("У Вас нет доступа для создания файла в указанной директории" + Environment.NewLine +
                        path + "." + Environment.NewLine +
                        "Выберите другую папку для сохранения.",
                        "Нет доступа к папке", MessageBoxButton.OK, MessageBoxImage.Warning);
            };
        }

        /// <summary>
        /// Обработка нажатия кнопки формирования титульного листа.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">The e.</param>
        private void BtnPrintTitlePage_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the full report, but without the potential-risk question, and it sends
            // the title-page query.
            configBusBuffer.Save();

            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = "",
                FileName = "",
                DefaultExt = ".docx",
                Filter = @"Word 2007-2013 documents|*.docx"
            };
            while (saveFileDialog.ShowDialog() == true)
            {
                // проверяем доступ в созданию в выбранной директории
                var path = new FileInfo(saveFileDialog.FileName).DirectoryName;
                if (Utils.HasFolderWritePermission(path))
                {
                    DialogResult = true;
                    Close();
                    // и вызываем создание отчета
                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.CREATE_REPORT_TITLEPAGE, "FileName", saveFileDialog.FileName);
                    return;
                }
                else
                    MessageBox.Show("У Вас нет доступа для создания файла в указанной директории" + Environment.NewLine +
                        path + "." + Environment.NewLine +
                        "Выберите другую папку для сохранения.", 
                        "Нет доступа к папке", MessageBoxButton.OK, MessageBoxImage.Warning);
            };
        }

        /// <summary>
        /// Обработка нажатия кнопки отмены формирования отчета.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">The e.</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using System.Windows;
using telrara.Controls;
using telrara.Model;
using zennoren.Controls.Dialogs;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Общий класс для запуска длительных операций с индикатором прогресса
    /// </summary>
    public static class ZennoRenProgressDialog
    {
        #region Fields

        /// <summary>
        /// ProgressDialog; the field is an object so that the class loads where WPF is absent
        /// </summary>
        private static object _shownDialog;
        private static ProgressDialog _dialog { get => (ProgressDialog)_shownDialog; set => _shownDialog = value; }

        /// <summary>Всего итераций в прогрессбаре
        /// </summary>
        private static int _count;

        /// <summary>
        /// Текущая итерация в прогрессбаре
        /// </summary>
        private static int _progress;

        #endregion

        /// <summary>
        /// Запрос окон пользователя
        /// </summary>
        /// <param name="messageBoxText"></param>
        /// <param name="caption"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        public static void ShowMesage(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // With no progress window open the message is dropped.
            if (_dialog == null)
                return;
            // межпоточный вызов
            if (!_dialog.Dispatcher.CheckAccess())
                _dialog.Dispatcher.Invoke(new Action<string, string, MessageBoxButton, MessageBoxImage>(ShowMesage), messageBoxText, caption, button, icon);
            else
                // вывод сообщения
                MessageBox.Show(_dialog, messageBoxText, caption, button, icon);
        }
        
        #region Methods

        /// <summary>
        /// Начать выполнение пространной операции.
        /// </summary>
        /// <param name="title">Заголовок операции</param>
        /// <param name="message">Сообщение о выполняемой операции</param>
        /// <param name="count">Количество высчитываемых итераций</param>
        /// <param name="isBtnCancelVisible">Показывать ли кнопку отмены выполнения</param>
        /// <param name="model">Модель, в которой идёт работа. Будет отключено автосохранение</param>
        /// <param name="action">Код, который будет выполняться</param>
        public static void StartProgress(string title, string message, int count, bool isBtnCancelVisible, bool isSubProgressVisible, IModel model, Action action)
        {
            // Without a running WPF application (tests under Mono) nothing is shown and the action
            // runs here, as with ParallelProgressDialog.
            if (!isApplicationRunning())
            {
                using (new AutoSaveDisabler(model))
                    action();
                return;
            }
            showProgress(title, message, count, isBtnCancelVisible, isSubProgressVisible, model, action);
        }

        private static bool isApplicationRunning()
        {
            try
            {
                return applicationRunning();
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool applicationRunning() => Application.Current != null;

        private static void showProgress(string title, string message, int count, bool isBtnCancelVisible, bool isSubProgressVisible, IModel model, Action action)
        {
            // окно прогресса создаём в главном потоке вывода на экран
            Application.Current.Dispatcher.Invoke(() =>
            {
                // если для модели включено автосохранение, то приостанавливаем
                using (new AutoSaveDisabler(model))
                {
                    // создаём индикатор обработки строк
                    _dialog = new ProgressDialog(isBtnCancelVisible, isSubProgressVisible, action) { Title = title, OnCancel = () => telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CANCEL_CURRENT_OPERATION) };
                    _dialog.setMessage(message);
                    // Counters are reset for each run because they are static and shared by every
                    // operation.
                    _count = count;
                    _progress = 0;
                    _dialog.setProgress(0);
                    // открываем
                    _dialog.ShowDialog();
                }
            });
        }

        /// <summary>
        /// Инкремент главного прогрессбара
        /// </summary>
        public static void IncProgress(int n = 1)
        {
            _progress += n;
            // The bar is driven in percent: 30 of 120 steps gives 25; a count of zero gives a
            // non-finite value.
            if (_shownDialog != null)
                setDialogProgress((double)_progress / _count * 100);
        }

        // The dialog's calls stay apart from their callers, which so run where WPF is absent
        // (no dialog shown).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void setDialogProgress(double percent) => _dialog.setProgress(percent);

        public static void StartSubProgress(string message, int count)
        {
            // Unlike the other calls this one has no null check and needs an open progress window.
            _dialog.StartSubProgress(message, count);
        }

        public static void IncSubProgress(int n = 1)
        {
            _dialog?.IncSubProgress(n);
        }

        /// <summary>
        /// Текущий процент выполнения операции
        /// </summary>
        public static int Percent
        { get => (int)((double)_progress / _count * 100); }

        /// <summary>
        /// Закрытие диалогового окна
        /// </summary>
        public static void CloseDialog()
        {
            if (_shownDialog == null)
                return;
            closeShownDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void closeShownDialog()
        {
            // выполняем в главном потоке
            Application.Current.Dispatcher.Invoke( () =>
            {
                // Closing runs on the UI thread, and the field is cleared there so later calls see
                // that no window is open.
                _dialog.Close();
                _dialog = null;
            });
        }

        /// <summary>
        /// Прерывает текущую операцию и закрывает окно
        /// </summary>
        public static void KillCurrentAction()
        {
            if (_shownDialog == null)
                return;
            // The action is stopped first, then the window is closed.
            killDialogAction();

            CloseDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void killDialogAction() => _dialog.KillCurrentAction();

        #endregion
    }

}

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using telrara.Buses;
using telrara.Controls.Dialogs;

namespace telrara.Controls
{
    /// <summary>
    /// A modal progress window that runs its action on a worker thread once shown: a message, a
    /// main bar (percent), an optional sub-progress (message and steps) and an optional Cancel
    /// that runs OnCancel, or without it stops the action (KillCurrentAction). It closes itself
    /// when the action ends. Its methods may be called from any thread.
    /// </summary>
    public class ProgressDialog : Window
    {
        private readonly Action _action;
        private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        private readonly ProgressBar _progress = new ProgressBar { Height = 18, Maximum = 100 };
        private readonly TextBlock _subMessage = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 4) };
        private readonly ProgressBar _subProgress = new ProgressBar { Height = 12 };
        private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) };
        private Thread _worker;
        private bool _isClosed;

        public ProgressDialog(bool isBtnCancelVisible, bool isSubProgressVisible, Action action)
        {
            _action = action;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            var owner = ParameterBus.getParameter<Window>("MainWindow");
            if (owner != null && owner.IsLoaded && owner.Dispatcher.CheckAccess())
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var cancel = new Button { Content = "Отмена", MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsCancel = true };
            cancel.Click += (s, e) => { if (OnCancel != null) OnCancel(); else KillCurrentAction(); };
            cancel.Visibility = isBtnCancelVisible ? Visibility.Visible : Visibility.Collapsed;
            _subMessage.Visibility = _subProgress.Visibility = isSubProgressVisible ? Visibility.Visible : Visibility.Collapsed;
            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (var element in new UIElement[] { _title, _message, _progress, _subMessage, _subProgress, cancel })
                panel.Children.Add(element);
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
            _title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Title)) { Source = this });

            ContentRendered += (s, e) => start();
            Closed += (s, e) => _isClosed = true;
        }

        /// <summary> Run by Cancel in place of KillCurrentAction: it asks the running operation to stop. </summary>
        public Action OnCancel { get; set; }

        private void start()
        {
            if (_worker != null || _action == null)
                return;
            _worker = new Thread(run) { IsBackground = true, Name = "ProgressDialog" };
            _worker.SetApartmentState(ApartmentState.STA);
            _worker.Start();
        }

        private void run()
        {
            try
            {
                _action();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, Title);
            }
            onUi(() =>
            {
                if (!_isClosed)
                    Close();
            });
        }

        private void onUi(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.BeginInvoke(action);
        }

        public void setMessage(string message)
        {
            onUi(() => _message.Text = message);
        }

        /// <summary> The main bar, in percent. </summary>
        public void setProgress(double percent)
        {
            onUi(() => _progress.Value = double.IsNaN(percent) || double.IsInfinity(percent) ? 0 : Math.Max(0, Math.Min(100, percent)));
        }

        public void StartSubProgress(string message, int count)
        {
            onUi(() =>
            {
                _subMessage.Text = message;
                _subProgress.Maximum = Math.Max(1, count);
                _subProgress.Value = 0;
            });
        }

        public void IncSubProgress(int n = 1)
        {
            onUi(() => _subProgress.Value = Math.Min(_subProgress.Maximum, _subProgress.Value + n));
        }

        /// <summary> Stops the running action (unless called from it); the window closes when the action has stopped. </summary>
        public void KillCurrentAction()
        {
            var worker = _worker;
            if (worker != null && worker.IsAlive)
            {
                if (worker != Thread.CurrentThread)
                    worker.Abort();
            }
            else
                onUi(() =>
                {
                    if (!_isClosed)
                        Close();
                });
        }
    }
}

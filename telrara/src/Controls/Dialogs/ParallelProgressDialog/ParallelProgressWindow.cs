using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using telrara.Buses;
using telrara.Helpers;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    /// <summary> The window of ParallelProgressDialog: a caption, one bar per progress line, Cancel. </summary>
    internal class ParallelProgressWindow : Window
    {
        private readonly StackPanel _lines = new StackPanel();
        private readonly Action _onCancel;
        private Window _owner;
        private bool _isRefreshQueued;
        private bool _isDisposed;

        private ParallelProgressWindow(string caption, Action onCancel)
        {
            _onCancel = onCancel;
            Title = caption;
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            var cancel = new Button { Content = "Отмена", MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsCancel = true };
            cancel.Click += (s, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_lines);
            panel.Children.Add(cancel);
            Content = panel;
            ParallelProgressDialog.Changed += queueRefresh;
            Closing += (s, e) =>
            {
                if (!_isDisposed)
                    _onCancel?.Invoke();
            };
            Closed += (s, e) => detach();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static IDisposable open(string caption, Action onCancel)
        {
            if (Application.Current == null)
                return null;
            ParallelProgressWindow window = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                window = new ParallelProgressWindow(caption, onCancel);
                var owner = ParameterBus.getParameter<Window>("MainWindow");
                if (owner != null && owner.IsLoaded && owner.Dispatcher.CheckAccess())
                {
                    window._owner = owner;
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    owner.IsEnabled = false;
                }
                window.refresh();
                window.Show();
            });
            return new CDisposableAction(() => window.Dispatcher.Invoke(new Action(() =>
            {
                window._isDisposed = true;
                if (window.IsVisible)
                    window.Close();
                window.detach();
            })));
        }

        private void detach()
        {
            ParallelProgressDialog.Changed -= queueRefresh;
            if (_owner == null)
                return;
            _owner.IsEnabled = true;
            if (_owner.TaskbarItemInfo != null)
                _owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            _owner = null;
        }

        private void queueRefresh()
        {
            lock (_lines)
            {
                if (_isRefreshQueued)
                    return;
                _isRefreshQueued = true;
            }
            Dispatcher.BeginInvoke(new Action(refresh));
        }

        private void refresh()
        {
            lock (_lines)
                _isRefreshQueued = false;
            var progresses = ParallelProgressDialog.Progresses;
            _lines.Children.Clear();
            foreach (var progress in progresses)
            {
                _lines.Children.Add(new TextBlock { Text = progress.Caption, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 4, 0, 2) });
                _lines.Children.Add(new ProgressBar { Height = 14, Maximum = 1, Value = progress.Fraction });
            }
            var taskbar = progresses.FirstOrDefault(p => p.IsTaskbarProgress);
            if (_owner != null && taskbar != null)
            {
                if (_owner.TaskbarItemInfo == null)
                    _owner.TaskbarItemInfo = new TaskbarItemInfo();
                _owner.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                _owner.TaskbarItemInfo.ProgressValue = taskbar.Fraction;
            }
        }
    }
}

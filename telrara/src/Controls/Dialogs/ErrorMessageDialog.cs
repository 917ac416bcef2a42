using System;
using System.IO;
using System.Runtime.CompilerServices;
using telrara.Buses;
using System.Windows;
using System.Windows.Controls;
using telrara.Info;

namespace telrara.Controls.Dialogs
{
    /// <summary>
    /// Reports an error: it goes to the error log, then (where a WPF application runs) into a window
    /// with the message and the stack trace. Callable from any thread and where WPF is absent.
    /// </summary>
    public static class ErrorMessageDialog
    {
        public static void ShowErrorMessageWithStackTrace(Exception exception, string caption)
        {
            ErrorBus.addError(MessagePriority.Error, (caption ?? string.Empty) + ": " + exception);
            try
            {
                ErrorMessageWindow.show(exception, caption);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                // No WPF here (tests under Mono): the log keeps the error.
            }
        }
    }

    internal static class ErrorMessageWindow
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void show(Exception exception, string caption)
        {
            var application = Application.Current;
            if (application == null)
                return;
            if (!application.Dispatcher.CheckAccess())
            {
                application.Dispatcher.Invoke(new Action(() => show(exception, caption)));
                return;
            }
            var details = new TextBox
            {
                Text = exception?.ToString() ?? string.Empty, IsReadOnly = true, TextWrapping = TextWrapping.NoWrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            };
            var message = new TextBlock
            {
                Text = exception?.Message ?? string.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8),
            };
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            var layout = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(message, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            layout.Children.Add(message);
            layout.Children.Add(ok);
            layout.Children.Add(new Expander { Header = "Подробности", Content = details, IsExpanded = false });
            var window = new Window
            {
                Title = string.IsNullOrEmpty(caption) ? telrara.Properties.Resources.Error : caption,
                Content = layout, Width = 600, Height = 360, ShowInTaskbar = false,
            };
            var owner = application.MainWindow;
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            ok.Click += (s, e) => window.Close();
            window.ShowDialog();
        }
    }
}

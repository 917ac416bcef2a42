using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using telrara.Buses;
using telrara.Data;
using telrara.Instruments;

namespace zennoren
{
    /// <summary>
    /// The main window: holds every control that an instrument or view names; the controller links
    /// them. Its own File items send the framework's project queries. The instruments' hot keys
    /// click their menu item (or button).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary> Hot key, and the controls of its instrument (the first one found is clicked). </summary>
        private static readonly (KeyGesture gesture, string[] names)[] _hotKeys =
        {
            (new KeyGesture(Key.F1), new[] { "mnuUserManual" }),
            (new KeyGesture(Key.F2), new[] { "mnuScreenshot", "btnScreenshot" }),
            (new KeyGesture(Key.F5), new[] { "mnuUpdateCalculationFast", "btnUpdateCalculationFast" }),
            (new KeyGesture(Key.F6), new[] { "mnuUpdateCalculation", "btnUpdateCalculation" }),
            (new KeyGesture(Key.F7), new[] { "mnuUpdatePeopleCalculation", "btnUpdatePeopleCalculation" }),
            (new KeyGesture(Key.N, ModifierKeys.Control), new[] { "mnuNewProject", "btnNewProject" }),
            (new KeyGesture(Key.Z, ModifierKeys.Control), new[] { "mnuUndo", "btnUndo" }),
            (new KeyGesture(Key.R, ModifierKeys.Control), new[] { "mnuRedo", "btnRedo" }),
            (new KeyGesture(Key.F, ModifierKeys.Control), new[] { "mnuFindObjects", "btnFindObjects" }),
            (new KeyGesture(Key.P, ModifierKeys.Control), new[] { "mnuCreateReport", "btnReportCreate" }),
            (new KeyGesture(Key.D, ModifierKeys.Control), new[] { "mnuDuplicateObject", "btnDuplicateObject" }),
            (new KeyGesture(Key.Delete), new[] { "mnuDeleteObject", "btnDeleteObject" }),
        };

        private CZennoRenMainController _controller;

        public MainWindow()
        {
            InitializeComponent();
            // The viewport's toolbar buttons live in its ToolBarButtons list, outside the element tree.
            foreach (var button in new[] { btn2D, btnRiskVisibility })
                if (FindName(button.Name) == null)
                    RegisterName(button.Name, button);
            foreach (var (gesture, names) in _hotKeys)
                InputBindings.Add(new KeyBinding(new ClickCommand(this, names), gesture));
        }

        /// <summary> Setting it labels each instrument's menu item and button with the instrument's text. </summary>
        public CZennoRenMainController Controller
        {
            get => _controller;
            set
            {
                _controller = value;
                if (value?.InstrumentController != null)
                    foreach (var instrument in value.InstrumentController.Instruments)
                        if (instrument is CInstrument i)
                            LabelControls(i);
            }
        }

        private void LabelControls(CInstrument instrument)
        {
            var text = instrument.getToolTipText();
            foreach (var name in instrument.getComponentNames())
            {
                if (FindName(name) is MenuItem menuItem && menuItem.Header == null)
                {
                    var gesture = " (" + menuItem.InputGestureText + ")";
                    menuItem.Header = text.EndsWith(gesture) ? text.Substring(0, text.Length - gesture.Length) : text;
                }
                else if (FindName(name) is ButtonBase button && button.Content == null)
                    button.Content = text;
            }
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            // As NewProjectInstrument: a cancelled save question keeps the current project.
            if (!MessageBus.sendQuery((int)CQueryType.CHECK_AND_SAVE_CHANGES).getParameter("IsOperationCancelled", false))
                MessageBus.sendQuery((int)CQueryType.OPEN_PROJECT);
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)CQueryType.SAVE_PROJECT);
        }

        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)CQueryType.SAVE_PROJECT_AS);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary> Exit, the window's close box and the licence refusal ask to save changes; Cancel keeps the window. </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = MessageBus.sendQuery((int)CQueryType.CHECK_AND_SAVE_CHANGES).getParameter("IsOperationCancelled", false);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new Controls.Dialogs.AboutDialog().ShowDialog();
        }

        /// <summary> Clicks the first enabled control of the names, as a user's click would. </summary>
        private class ClickCommand : ICommand
        {
            private readonly FrameworkElement _window;
            private readonly string[] _names;

            public ClickCommand(FrameworkElement window, string[] names)
            {
                _window = window;
                _names = names;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            private UIElement target()
            {
                foreach (var name in _names)
                    if (_window.FindName(name) is UIElement element && element.IsEnabled)
                        return element;
                return null;
            }

            public bool CanExecute(object parameter) => target() != null;

            public void Execute(object parameter)
            {
                switch (target())
                {
                    case MenuItem menuItem:
                        menuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                        break;
                    case ButtonBase button:
                        button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                }
            }
        }
    }
}

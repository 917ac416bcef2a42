/*
 * Asks the user to pick a replacement for a substance from the options supplied. The dialog is its
 * own DataContext, so bindings can read SubstancesList and read and write SelectedSubstance. The
 * caller reads SelectedSubstance when the dialog closes with DialogResult true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using telrara.Buses;
using zennoren.Objects;

namespace zennoren.Controls.Dialogs
{
    public partial class SubstanceReplaceDialog
    {
        private readonly IEnumerable<ISubstance> _substanceReplacingOptions;

        public SubstanceReplaceDialog(ISubstance replacingSubstance, IEnumerable<ISubstance> substanceReplacingOptions)
        {
            InitializeComponent();

            lblSubstanceName.Content = replacingSubstance.SubstanceName;
            _substanceReplacingOptions = substanceReplacingOptions;
            // The first option is preselected, so the constructor throws if the options are empty.
            SelectedSubstance = _substanceReplacingOptions.First();
            DataContext = this;

            Resources["UIScale"] = ConfigBus.UIScale;

            // The owner comes from the "MainWindow" parameter so the dialog opens centred over it.
            Owner = ParameterBus.getParameter("MainWindow", default(Window));
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public IEnumerable<ISubstance> SubstancesList => _substanceReplacingOptions;

        public ISubstance SelectedSubstance { get; set; }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

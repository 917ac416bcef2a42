/*
 * Property editor that lets the user pick equipment for a multi-select combo property in a modal
 * dialog. On confirmation it stores the selection keyed by each item's id and broadcasts
 * ObjectListChanged for the owning object.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls.PropertyEditors
{
    public partial class ApparatesToGenerateReportsPropertyEditor : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor
    {

        public ApparatesToGenerateReportsPropertyEditor()
        {
            InitializeComponent();
            DataContext = this;
        }


        public telrara.Objects.IProperty LinkedProperty { get; set; }

        public string PropertyName
        {
            get
            {
                return LinkedProperty == null ? string.Empty : LinkedProperty.DisplayName;
            }
        }

        public double WidthEditField
        {
            get
            {
                return LinkedProperty == null ? -1 : LinkedProperty.WidthEditField;
            }
        }

        public void BtnOpenDialog_Click(object sender, RoutedEventArgs e)
        {
            if (LinkedProperty != null)
            {
                // The property is cast with "as", so the dialog receives null if it is not a
                // CComboBoxMultiProperty.
                var win = new zennoren.Controls.Dialogs.SelectApparatesDialog(LinkedProperty as telrara.Objects.CComboBoxMultiProperty)
                {
                    Title = "Оборудование, относительно которого выполняются расчеты",
                    Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow", null)
                };
                // ShowDialog returns bool?, so closing without confirming counts as cancel. The
                // ids of the selected items must be unique, since ToDictionary throws on a
                // repeated key.
                if (win.ShowDialog() == true)
                {
                    (LinkedProperty as telrara.Objects.CComboBoxMultiProperty).setValue(win.SelectedApparates.ToDictionary(x => x.getId(), x => (object)x));
                    // ObjectListChanged is broadcast with the owning object after the value is
                    // replaced.
                    telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, LinkedProperty.LinkedObject);
                }
            }
        }
    }
}

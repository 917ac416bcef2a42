/*
 * Property editor whose row is visible only when the model's first IFactory has at least one child
 * in its zones manager and at least one in its people manager. Its button opens
 * PeopleDistributionDialog modally on the linked object.
 */
using telrara.Objects;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for PeopleDistributionPropertyEditor.xaml
    /// </summary>
    public partial class PeopleDistributionPropertyEditor : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor
    {
        private IProperty _linkedProperty;
        public PeopleDistributionPropertyEditor()
        {
            InitializeComponent();
            DataContext = this;
        }

        public IProperty LinkedProperty
        {
            get
            {
                return _linkedProperty;
            }
            set
            {
                // Visibility is decided only when the property is assigned; later changes to zones
                // or people do not update it here.
                _linkedProperty = value;
                // Any null along the chain makes the lifted int? comparison with 0 false, so the
                // editor collapses.
                if (_linkedProperty != null && 
                    _linkedProperty.LinkedObject != null &&
                    _linkedProperty.LinkedObject.Model!=null &&
                    _linkedProperty.LinkedObject.Model.getFirstObject<zennoren.BaseClasses.IFactory>()?.getDirectChildCast<zennoren.BaseClasses.Zones.IZonesManager>()?.getChildCount()>0 &&
                    _linkedProperty.LinkedObject.Model.getFirstObject<zennoren.BaseClasses.IFactory>()?.getDirectChildCast<zennoren.BaseClasses.People.IPeopleManager>()?.getChildCount()>0)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }

            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the linked object through its DataContext, and its result is
            // ignored.
            var dialog = new Dialogs.PeopleDistributionDialog
            {
                Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow"),
                DataContext = LinkedProperty.LinkedObject,
                ShowInTaskbar = false
            };

            dialog.ShowDialog();
        }

    }
}

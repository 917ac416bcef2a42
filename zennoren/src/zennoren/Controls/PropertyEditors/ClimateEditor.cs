/*
 * Opens ClimateDialog on the linked object. On confirmation it may clear accumulated event trees,
 * then clears the object's calculation.
 */
using System.Windows;
using System.Windows.Controls;
using zennoren.Objects;

namespace zennoren.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ClimateEditor.xaml
    /// </summary>
    public partial class ClimateEditor : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor
    {
        public ClimateEditor()
        {
            InitializeComponent();
            DataContext = this;
        }

        public telrara.Objects.IProperty LinkedProperty { get; set; }




        private void btnClimateEdit_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Dialogs.ClimateDialog();
            // The dialog edits the linked object directly through its DataContext; a null
            // LinkedProperty throws here.
            dialog.DataContext = LinkedProperty.LinkedObject;
            // After confirmation the calculation is cleared whether or not the windless percentage
            // changed, provided the object is an ICalculatingObject.
            if (dialog.ShowDialog() == true)
            {
				// Если изменилась процентная обеспеченность ветра, то необходимо сбросить все накопившиеся расчеты в дереве событий
				if (dialog.IsWindlessPercentChanged)
					LinkedProperty.LinkedObject?.GetAllChildsCast<zennoren.Objects.IObjectWithSubstance>().ForEach(o => o.ClearEventsTree());
                (LinkedProperty.LinkedObject as zennoren.BaseClasses.Calculation.ICalculatingObject)?.Clear();
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary>
    /// Several objects of the model: the chosen names and a "..." button listing the model's other
    /// objects with check boxes; OK commits the ticked ones.
    /// </summary>
    public class ComboBoxMultiSelectPropertyEditor : TextButtonPropertyEditor
    {
        protected override void onButtonClick()
        {
            var property = LinkedProperty as CComboBoxMultiProperty;
            var model = property?.LinkedObject?.Model;
            if (model == null)
                return;
            var chosen = property.getValue() ?? new Dictionary<string, object>();
            // The edited object is left out of its own choices. A box starts ticked when its id is
            // already a key of the chosen values.
            var boxes = model.getAllObjects().Where(o => o != property.LinkedObject)
                .Select(o => new CheckBox { Content = o.getName(), Tag = o, IsChecked = chosen.ContainsKey(o.getId()) }).ToList();
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            var layout = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            layout.Children.Add(ok);
            layout.Children.Add(new ListBox { ItemsSource = boxes });
            var window = new Window
            {
                Title = property.DisplayName, Content = layout, Width = 360, Height = 450,
                Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // Closing the window any other way leaves DialogResult unset, so nothing is committed.
            ok.Click += (s, e) => window.DialogResult = true;
            if (window.ShowDialog() == true)
                commit(string.Join(";", boxes.Where(b => b.IsChecked == true).Select(b => ((IObject)b.Tag).getId())));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary> A choice from the property's static values and the matching files of its folder. </summary>
    public class ComboBoxFileListPropertyEditor : ComboBoxPropertyEditor
    {
        protected override IEnumerable<string> getItems(IProperty property)
        {
            return (property as CComboBoxFileListProperty)?.getItems() ?? Enumerable.Empty<string>();
        }
    }
}

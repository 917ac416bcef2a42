using System.Windows;

namespace telrara.Controls.PropertyEditors
{
    /// <summary> A column of the property bar holding the editors of one category. </summary>
    public interface ICategoryPanel
    {
        void addPropertyEditor(UIElement editor);
    }
}

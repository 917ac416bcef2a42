using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary> An editor control of the property bar, bound to one property. </summary>
    public interface IPropertyEditor
    {
        IProperty LinkedProperty { get; set; }
    }
}

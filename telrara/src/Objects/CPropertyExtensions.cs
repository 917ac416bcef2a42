namespace telrara.Objects
{
    /// <summary>
    /// The text-editor settings of a string property, read through IProperty. They are extension
    /// members so that IProperty itself names no WPF type (it must load where WPF is absent).
    /// </summary>
    public static class CPropertyExtensions
    {
        extension(IProperty property)
        {
            public System.Windows.TextWrapping TextWrapping =>
                property is CStringProperty text ? text.TextWrapping : System.Windows.TextWrapping.NoWrap;

            public bool AcceptsReturn => property is CStringProperty text && text.AcceptsReturn;
        }
    }
}

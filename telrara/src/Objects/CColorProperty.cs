namespace telrara.Objects
{
    /// <summary> A colour kept as its ARGB number (System.Drawing.Color.ToArgb()); the editor is a colour picker. </summary>
    public class CColorProperty : CProperty<int>
    {
        public CColorProperty()
        {
        }

        public CColorProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public override string ToFormattedString()
        {
            return "#" + getValue().ToString("X8");
        }
    }
}

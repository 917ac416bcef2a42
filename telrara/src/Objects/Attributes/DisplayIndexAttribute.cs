using System;

namespace telrara.Objects.Attributes
{
    /// <summary> The place of the class's objects among their siblings when shown (lower first). </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DisplayIndexAttribute : Attribute
    {
        public DisplayIndexAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}

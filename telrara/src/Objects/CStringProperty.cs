using System;
using System.Linq.Expressions;

namespace telrara.Objects
{
    /// <summary>
    /// A text. TextWrapping, AcceptsReturn and MinWidthEditField shape its editor. TextWrapping is
    /// WPF's System.Windows.TextWrapping (the callers name it so); it is kept as a number so that
    /// the class loads where WPF is absent (Mono) as long as that property is not touched.
    /// </summary>
    public class CStringProperty : CProperty<string>
    {
        private int _textWrapping = 1;

        public CStringProperty()
        {
        }

        public CStringProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public CStringProperty(string name, IObject linkedObject, Expression<Func<string>> getter, Action<string> setter = null)
            : base(name, linkedObject, getter, setter)
        {
        }

        public System.Windows.TextWrapping TextWrapping
        {
            get => (System.Windows.TextWrapping)_textWrapping;
            set => _textWrapping = (int)value;
        }

        public bool AcceptsReturn { get; set; }
    }
}

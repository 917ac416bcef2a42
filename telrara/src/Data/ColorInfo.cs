using System;
using System.ComponentModel;

namespace telrara.Data
{
    /// <summary> A named colour (the name is an object class name); kept as ARGB. </summary>
    [Serializable]
    public class ColorInfo : INotifyPropertyChanged
    {
        private int _argb;

        /// <summary>
        /// The handlers are not serialised, so subscribers are never stored with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ColorInfo(string colorName, int argb)
        {
            ColorName = colorName;
            _argb = argb;
        }

        public ColorInfo(string colorName, System.Windows.Media.Color color)
            : this(colorName, Helpers.ColorHelper.ToArgb(color))
        {
        }

        public string ColorName { get; set; }

        public int Argb
        {
            get => _argb;
            set
            {
                _argb = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Argb)));
                // Color is derived from Argb, so a change is reported for both.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        public System.Windows.Media.Color Color
        {
            get => Helpers.ColorHelper.ToColorWMC(_argb);
            set => Argb = Helpers.ColorHelper.ToArgb(value);
        }
    }
}

using System;
using System.ComponentModel;

namespace telrara.Data
{
    /// <summary>
    /// One band of a colour legend: the values up to MaxLevel (above the previous band's level) get
    /// its colour. The colour is kept as ARGB, so the band is stored and compared without WPF.
    /// </summary>
    [Serializable]
    public class LegendRange : INotifyPropertyChanged
    {
        private int _argb;
        private double _maxLevel;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public LegendRange(int argb, double maxLevel)
        {
            _argb = argb;
            _maxLevel = maxLevel;
        }

        public LegendRange(System.Windows.Media.Color color, double maxLevel)
            : this(Helpers.ColorHelper.ToArgb(color), maxLevel)
        {
        }

        public int Argb
        {
            get => _argb;
            set { _argb = value; changed(nameof(Argb)); changed(nameof(Color)); }
        }

        public System.Windows.Media.Color Color
        {
            get => Helpers.ColorHelper.ToColorWMC(_argb);
            set => Argb = Helpers.ColorHelper.ToArgb(value);
        }

        public double MaxLevel
        {
            get => _maxLevel;
            set { _maxLevel = value; changed(nameof(MaxLevel)); }
        }

        public LegendRange Clone()
        {
            return new LegendRange(_argb, _maxLevel);
        }

        private void changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

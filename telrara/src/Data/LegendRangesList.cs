using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace telrara.Data
{
    /// <summary>
    /// A colour legend: its bands in ascending MaxLevel order. It serialises its bands as plain
    /// numbers, so the settings store it without touching the WPF members of LegendRange.
    /// </summary>
    [Serializable]
    public class LegendRangesList : List<LegendRange>, ICloneable, ISerializable
    {
        public LegendRangesList()
        {
        }

        public LegendRangesList(IEnumerable<LegendRange> ranges) : base(ranges)
        {
        }

        protected LegendRangesList(SerializationInfo info, StreamingContext context)
        {
            var colors = (int[])info.GetValue("Argb", typeof(int[]));
            var levels = (double[])info.GetValue("MaxLevel", typeof(double[]));
            for (int i = 0; i < Math.Min(colors.Length, levels.Length); i++)
                Add(new LegendRange(colors[i], levels[i]));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Argb", this.Select(r => r.Argb).ToArray());
            info.AddValue("MaxLevel", this.Select(r => r.MaxLevel).ToArray());
        }

        /// <summary> A deep copy: the bands are copied too. </summary>
        public object Clone()
        {
            return new LegendRangesList(this.Select(r => r.Clone()));
        }

        /// <summary>
        /// The index of the first band whose MaxLevel is not below the value; Count for a value above
        /// every band.
        /// </summary>
        public int getRangeIndex(double value)
        {
            var index = FindIndex(r => value <= r.MaxLevel);
            return index < 0 ? Count : index;
        }

        /// <summary>
        /// The bands' captions, "a – b" from the previous band's level (0 for the first), and one
        /// more, "> a", for the values above every band (the index getRangeIndex gives them).
        /// </summary>
        public Lazy<string[]> RangeCaptions => new Lazy<string[]>(() =>
            this.Select((r, i) => $"{(i == 0 ? 0 : this[i - 1].MaxLevel):0.###} – {r.MaxLevel:0.###}")
                .Concat(new[] { $"> {(Count == 0 ? 0 : this[Count - 1].MaxLevel):0.###}" }).ToArray());
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace telrara.Data
{
    /// <summary>
    /// The colours of the object classes. It serialises names and ARGB values, so the settings
    /// store it without touching the WPF members of ColorInfo.
    /// </summary>
    [Serializable]
    public class CObjectColorList : List<ColorInfo>, ISerializable
    {
        public CObjectColorList()
        {
        }

        public CObjectColorList(IEnumerable<ColorInfo> colors) : base(colors)
        {
        }

        protected CObjectColorList(SerializationInfo info, StreamingContext context)
        {
            var names = (string[])info.GetValue("ColorName", typeof(string[]));
            var colors = (int[])info.GetValue("Argb", typeof(int[]));
            for (int i = 0; i < Math.Min(names.Length, colors.Length); i++)
                Add(new ColorInfo(names[i], colors[i]));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ColorName", this.Select(c => c.ColorName).ToArray());
            info.AddValue("Argb", this.Select(c => c.Argb).ToArray());
        }
    }
}

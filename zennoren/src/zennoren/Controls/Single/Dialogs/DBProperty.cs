/*
 * One key/value row of a property list. The label comes from the resources by Key, and read-only
 * rows get a light grey value background.
 */
using System.Windows.Media;

namespace zennoren.Controls.Single.Dialogs
{
    public class DBProperty
    {
        public string Key { get; private set; }
        public string Value { get; set; }
        public string LocalizedKey { get => zennoren.Properties.Resources.ResourceManager.GetString(Key);} //текст, который переводчик вставляет в Resources_**.resx, ключ это свойство Key
        public bool IsReadOnly { get; private set; }
        public bool IsMultiline { get; private set; }
        public Brush ValueBackground { get => IsReadOnly ? _readonlyBackgroundBrush : null; }


        /// <summary>
        /// Each instance creates its own brush, which is used only while IsReadOnly is true.
        /// </summary>
        private readonly Brush _readonlyBackgroundBrush = new SolidColorBrush(Color.FromRgb(240, 240, 240));
        public DBProperty(string key, string val, bool is_read_only, bool is_multiline) {
            Key = key;
            Value = val;
            IsReadOnly = is_read_only;
            IsMultiline = is_multiline;
        }
    }
}

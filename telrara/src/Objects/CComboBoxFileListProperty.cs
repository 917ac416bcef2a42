using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace telrara.Objects
{
    /// <summary> A file name chosen from the files in Path that match SearchPattern and SpecificFilter, after StaticValues. </summary>
    public class CComboBoxFileListProperty : CProperty<string>
    {
        public CComboBoxFileListProperty()
        {
        }

        public CComboBoxFileListProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public string Path { get; set; }
        public string SearchPattern { get; set; } = "*.*";
        /// <summary> Takes a file's full path; a file it refuses is not offered. </summary>
        public Func<string, bool> SpecificFilter { get; set; }
        public List<string> StaticValues { get; set; } = new List<string>();

        /// <summary> The choices: the static values, then the names of the matching files. </summary>
        public List<string> getItems()
        {
            var items = new List<string>(StaticValues ?? new List<string>());
            if (!string.IsNullOrEmpty(Path) && Directory.Exists(Path))
                items.AddRange(Directory.GetFiles(Path, string.IsNullOrEmpty(SearchPattern) ? "*.*" : SearchPattern)
                    .Where(file => SpecificFilter == null || SpecificFilter(file))
                    .Select(file => System.IO.Path.GetFileName(file))
                    .OrderBy(file => file, StringComparer.CurrentCultureIgnoreCase));
            return items;
        }
    }
}

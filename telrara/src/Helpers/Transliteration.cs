/*
 * Finds each character's lower-case form in the Cyrillic string and writes the Latin entry at the
 * same index, capitalising only its first letter for an upper-case source; other characters pass
 * through.
 */
using System.Text;

namespace telrara.Helpers
{
    /// <summary> Writes Russian letters in Latin ones (ж → zh, щ → shch); other characters stay. </summary>
    public static class Transliteration
    {
        private const string Cyrillic = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
        private static readonly string[] Latin =
        {
            "a", "b", "v", "g", "d", "e", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t",
            "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya",
        };

        public static string ConvertToLatin(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var result = new StringBuilder(text.Length * 2);
            foreach (var c in text)
            {
                // E.g. "Щи" gives "Shchi": Щ is found as щ, whose entry is "shch". Letters whose
                // entry is empty are dropped.
                var index = Cyrillic.IndexOf(char.ToLowerInvariant(c));
                if (index < 0)
                    result.Append(c);
                else if (char.IsUpper(c) && Latin[index].Length > 0)
                    result.Append(char.ToUpperInvariant(Latin[index][0])).Append(Latin[index].Substring(1));
                else
                    result.Append(Latin[index]);
            }
            return result.ToString();
        }
    }
}

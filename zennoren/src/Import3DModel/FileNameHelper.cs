/*
 * Reports whether a file name contains non-ASCII characters, spaces or '?'. Converting UTF-16 to
 * ASCII replaces non-ASCII characters with '?'; stripping '?' and spaces afterwards makes any such
 * name differ from the original. For example, "a b.obj" becomes "ab.obj", so the result is true.
 */
using System.Text;

namespace Import3DModel
{
    public static class FileNameHelper
    {
        public static bool ContainUnwantedSymbols(string filename)
        {
            var encodingASCII = Encoding.ASCII;
            var encodingUnicode = Encoding.Unicode;

            byte[] unicodeBytes = encodingUnicode.GetBytes(filename);


            byte[] asciiBytes = Encoding.Convert(encodingUnicode, encodingASCII, unicodeBytes);


            string asciiString = encodingASCII.GetString(asciiBytes);
            string converted = asciiString.Replace("?", "").Replace(" ", "");
            return filename != converted;
        }
    }
}

/*
 * Keeps named settings in an in-memory dictionary and mirrors it to a UTF-8 text file. load
 * replaces the dictionary from the file, getParameter reads a value with a caller-supplied
 * default, and setParameter stores a value and rewrites the whole file at once. Each line holds a
 * key, a kind and a value separated by tabs, and encode and decode turn values into that text and
 * back. ParameterStorage records one key's state and restores it when disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace telrara.Buses
{
    /// <summary>
    /// The program's settings, kept in the settings file (config.cfg): one line a key, its value's
    /// kind and the value: text ("s"), a plain value under its type's name (e.g. "Double") read back
    /// as that type, or serialised ("b").
    /// </summary>
    public static class ConfigBus
    {
        /// <summary>
        /// The dictionary is also the lock for every read and write, including those made through
        /// ParameterStorage.
        /// </summary>
        private static readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private static string _fileName;

        /// <summary> The settings file; by default config.cfg in the program's folder of the user's application data. </summary>
        public static string FileName
        {
            get
            {
                if (_fileName == null)
                {
                    // The folder takes the entry assembly's file name without its extension, for
                    // example "app" for app.exe, or "telrara" when there is no entry assembly.
                    var program = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "telrara");
                    _fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), program, "config.cfg");
                }
                return _fileName;
            }
        }

        public static double UIScale => getParameter("UIScale", 1.0);

        /// <summary> Reads the settings file; values already set in this run are replaced. </summary>
        public static void load(string fileName = null)
        {
            lock (_parameters)
            {
                // The chosen path is kept in _fileName, so later saves write to the file that was
                // loaded.
                _fileName = fileName ?? FileName;
                _parameters.Clear();
                // A missing file leaves the settings empty, so every read returns its default.
                if (!File.Exists(_fileName))
                    return;
                foreach (var line in File.ReadAllLines(_fileName, Encoding.UTF8))
                {
                    // Splitting into at most three parts keeps any further tab inside the value.
                    // Lines with fewer parts are skipped, and for a repeated key the last line
                    // wins.
                    var parts = line.Split(new[] { '\t' }, 3);
                    if (parts.Length == 3)
                        _parameters[parts[0]] = decode(parts[1], parts[2]);
                }
            }
        }

        public static T getParameter<T>(string name, T defaultValue = default(T))
        {
            // A missing key yields defaultValue. A stored value is passed to
            // ValueConverter.convert together with the default.
            lock (_parameters)
                return _parameters.TryGetValue(name, out var value) ? ValueConverter.convert(value, defaultValue) : defaultValue;
        }

        public static void setParameter(string name, object value)
        {
            lock (_parameters)
            {
                _parameters[name] = value;
                // Every call rewrites the whole file while the lock is still held.
                save();
            }
        }

        private static void save()
        {
            var text = new StringBuilder();
            // Null values get no line, so after a reload such a key reads as its default.
            foreach (var pair in _parameters)
                if (pair.Value != null)
                    text.Append(pair.Key).Append('\t').Append(encode(pair.Value)).Append('\n');
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            File.WriteAllText(FileName, text.ToString(), Encoding.UTF8);
        }

        private static string encode(object value)
        {
            // The backslash is escaped first so the escapes added after it aren't doubled; for
            // example, a tab inside the text is written as a backslash followed by t.
            if (value is string s)
                return "s\t" + s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
            // Non-enum IConvertible values are written as their TypeCode name and
            // invariant-culture text, for example 1.5 as "Double" and "1.5". Enums and all other
            // types go to binary serialisation.
            if (value is IConvertible c && !(value is Enum))
                return c.GetTypeCode() + "\t" + c.ToString(CultureInfo.InvariantCulture);
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return "b\t" + Convert.ToBase64String(stream.ToArray());
            }
        }

        private static object decode(string kind, string text)
        {
            switch (kind)
            {
                case "s":
                    var result = new StringBuilder();
                    for (int i = 0; i < text.Length; i++)
                    {
                        // A backslash followed by n, r or t yields that control character.
                        // Followed by any other character, it yields that character. A lone
                        // backslash at the end stays as it is.
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            char next = text[++i];
                            result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
                        }
                        else
                            result.Append(text[i]);
                    }
                    return result.ToString();
                case "b":
                    try
                    {
                        using (var stream = new MemoryStream(Convert.FromBase64String(text)))
                            return new BinaryFormatter().Deserialize(stream);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is System.Runtime.Serialization.SerializationException)
                    {
                        // Bad Base64 or unreadable serialised data yields null instead of ending
                        // load.
                        return null;
                    }
                default:
                    // A kind that names a TypeCode converts the text with the invariant culture,
                    // so "Double" with "1.5" gives 1.5. Any other kind returns the text unchanged.
                    return Enum.TryParse(kind, out TypeCode type) ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture) : text;
            }
        }

        /// <summary> Keeps a setting's value and puts it back when disposed. </summary>
        public sealed class ParameterStorage : IDisposable
        {
            private readonly string _name;
            private readonly object _value;
            private readonly bool _isSet;

            /// <summary>
            /// Records whether the key exists and what it holds, so a using block can change the
            /// setting and have Dispose put it back.
            /// </summary>
            public ParameterStorage(string name)
            {
                _name = name;
                lock (_parameters)
                    _isSet = _parameters.TryGetValue(name, out _value);
            }

            public void Dispose()
            {
                lock (_parameters)
                {
                    // A key that was absent at construction is removed again instead of being set
                    // to null, and the file is rewritten either way.
                    if (_isSet)
                        _parameters[_name] = _value;
                    else
                        _parameters.Remove(_name);
                    save();
                }
            }
        }
    }
}

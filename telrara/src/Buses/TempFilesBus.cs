using System;
using System.IO;

namespace telrara.Buses
{
    /// <summary>
    /// Temporary files of this run, in one folder of the system's temp folder made for the run and
    /// removed when the program ends.
    /// </summary>
    public static class TempFilesBus
    {
        private static readonly object _lock = new object();
        private static string _folder;

        public static string Folder
        {
            get
            {
                lock (_lock)
                {
                    if (_folder == null)
                    {
                        _folder = Path.Combine(Path.GetTempPath(), "telrara-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(_folder);
                        AppDomain.CurrentDomain.ProcessExit += (s, e) => clear();
                    }
                    return _folder;
                }
            }
        }

        /// <summary> The path of the named file in the run's folder; without a name, a new unique name. </summary>
        public static string GetTempFileName(string name = null)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = Guid.NewGuid().ToString("N") + ".tmp";
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(Folder, name);
        }

        private static void clear()
        {
            try
            {
                if (_folder != null && Directory.Exists(_folder))
                    Directory.Delete(_folder, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }
    }
}

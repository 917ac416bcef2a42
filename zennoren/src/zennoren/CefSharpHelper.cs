/*
 * Sets up the CefSharp browser engine from files under 3rdparty\CefSharp in the application base
 * directory. InitCefSharp loads libcef.dll to probe it, builds settings from the subprocess,
 * locales and resources paths, checks that those dependencies are present and then calls
 * Cef.Initialize. PreInitCefSharp only points the process working directory at the base directory.
 */
using System;
using System.IO;
using CefSharp;

namespace zennoren
{
    class CefSharpHelper
    {
        public static void InitCefSharp()
        {
            // путь к бинарникам CefSharp
            string libcef_dll = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"3rdparty\CefSharp\libcef.dll");
            string browserDllPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"3rdparty\CefSharp\CefSharp.BrowserSubprocess.exe");
            string locales_folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"3rdparty\CefSharp\locales\");
            string resources_folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"3rdparty\CefSharp\");

            // проверка наличия этих компонент в папке
            using (CefLibraryHandle libraryHandle = new CefLibraryHandle(libcef_dll))
            {
                // IsInvalid is true when libcef.dll could not be loaded from that path; the handle
                // is released when the using block ends.
                bool libcef_dll_exists = !libraryHandle.IsInvalid;
                var settings = new CefSharp.Wpf.CefSettings
                {
                    // задание пути к файлам
                    BrowserSubprocessPath = browserDllPath,
                    LocalesDirPath = locales_folder,
                    ResourcesDirPath = resources_folder,
                };
                bool performDependencyCheck = true;
                // Checks the locales, resources and subprocess files at the given paths and throws
                // when any is missing, so Initialize is not reached.
                DependencyChecker.AssertAllDependenciesPresent(null, locales_folder, resources_folder, false, browserDllPath);
                IBrowserProcessHandler browserProcessHandler = null;
                // CefSharp allows one initialization per process, so InitCefSharp must run only
                // once.
                bool inited = CefSharp.Cef.Initialize(settings, performDependencyCheck, browserProcessHandler);
            }
        }

        /// <summary>
        /// The current directory is shared by the whole process, and relative paths resolve against
        /// it.
        /// </summary>
        internal static void PreInitCefSharp()
        {
            // место правильной инициализации Cefsharp, не проедрасывайте рабочий каталог между потоками.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}

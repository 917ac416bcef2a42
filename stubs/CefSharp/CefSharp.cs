// Stand-in for CefSharp (the Chromium browser control), namespaces CefSharp, CefSharp.Handler and
// CefSharp.Wpf. Written from the callers in this repository. No browsing: ChromiumWebBrowser is an
// empty WPF control that keeps the address it is given and loads nothing, raises no events and
// never consults its request handler; Cef.Initialize starts nothing.
using System;
using System.IO;

namespace CefSharp
{
    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IFrame { }
    public interface IBrowserProcessHandler { }

    public interface IRequest
    {
        string Url { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; }
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
    }

    /// <summary>Handle of the native libcef library; the stand-in loads nothing, so it is always invalid.</summary>
    public class CefLibraryHandle : IDisposable
    {
        public CefLibraryHandle(string path) { }
        public bool IsInvalid => true;
        public void Dispose() { }
    }

    public static class DependencyChecker
    {
        /// <summary>Throws when the locales or resources folder or the subprocess file is missing.</summary>
        public static void AssertAllDependenciesPresent(string locale, string localesDirPath, string resourcesDirPath, bool packLoadingDisabled, string browserSubProcessPath)
        {
            if (!Directory.Exists(localesDirPath))
                throw new DirectoryNotFoundException(localesDirPath);
            if (!Directory.Exists(resourcesDirPath))
                throw new DirectoryNotFoundException(resourcesDirPath);
            if (!File.Exists(browserSubProcessPath))
                throw new FileNotFoundException(null, browserSubProcessPath);
        }
    }

    public static class Cef
    {
        /// <summary>There is no browser engine to start: returns false.</summary>
        public static bool Initialize(Wpf.CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler) => false;
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler
    {
        /// <summary>Return true to cancel the navigation.</summary>
        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect) => false;
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }
        public string LocalesDirPath { get; set; }
        public string ResourcesDirPath { get; set; }
    }

    public class ChromiumWebBrowser : System.Windows.Controls.Control, IWebBrowser
    {
        public string Address { get; set; }
        public Handler.RequestHandler RequestHandler { get; set; }
#pragma warning disable CS0067 // nothing loads, so the event is never raised
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
#pragma warning restore CS0067
        public void SetZoomLevel(double zoomLevel) { }
    }
}

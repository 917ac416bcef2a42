/*
 * An embedded CefSharp browser hands every navigation whose URL begins with "http" (https
 * included) to the system via Process.Start and cancels it in the browser. Other URLs load
 * normally.
 */
using System;
using System.Diagnostics;
using CefSharp;
using CefSharp.Handler;

namespace zennoren.Controls.Single.Dialogs
{
    internal class DBBrowserRequestHandler : RequestHandler
    {
        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            if (IsNeedHandleProgrammatically(request.Url))
            {
                HandleLinkProgrammatically(request.Url);
                // Returning true cancels the navigation inside the embedded browser.
                return true;   
            }
            return false;
        }

        private bool IsNeedHandleProgrammatically(string url)
        {
            return url.StartsWith("http");
        }

        private void HandleLinkProgrammatically(string url)
        {
            Process.Start(url);
        }
    }
}

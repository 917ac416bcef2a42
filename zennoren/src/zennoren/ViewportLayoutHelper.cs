/*
 * Finds the Eyeshot Model named viewportLayout1 in the main window taken from the parameter bus,
 * caches it, and switches it to top or trimetric view on the window's UI thread.
 */
using System;
using devDept.Eyeshot;
using static telrara.Buses.ParameterBus;

namespace zennoren
{
    public static class ViewportLayoutHelper
    {
        private static devDept.Eyeshot.Model _viewportLayout;

        private static devDept.Eyeshot.Model FindViewportLayout()
        {
            var mainWindow = getParameter<System.Windows.Window>("MainWindow") ?? throw new NotImplementedException("mainWindow not found");

            // FindName must run on the UI thread, so callers on other threads re-enter through
            // Dispatcher.Invoke and return its result.
            if (!mainWindow.Dispatcher.CheckAccess())
                return mainWindow.Dispatcher.Invoke(() => FindViewportLayout());

            _viewportLayout = mainWindow.FindName("viewportLayout1") as devDept.Eyeshot.Model ?? throw new NotImplementedException("viewportLayout1 not found");
            return _viewportLayout;
        }

        /// <summary>
        /// The first read looks the model up and caches it; if the window or the model is missing,
        /// a NotImplementedException is thrown instead.
        /// </summary>
        public static devDept.Eyeshot.Model ViewportLayout => _viewportLayout ?? FindViewportLayout();

        public static void SetView_Top() => SetView(viewType.Top);
        public static void SetView_Trimetric() => SetView(viewType.Trimetric);

        private static void SetView(viewType viewType)
        {
            if (!ViewportLayout.Dispatcher.CheckAccess())
            {
                ViewportLayout.Dispatcher.Invoke(() => SetView(viewType));
                return;
            }
            ViewportLayout.SetView(viewType, restrictRotation: false, ignoreParentModel: false);
        }
    }
}

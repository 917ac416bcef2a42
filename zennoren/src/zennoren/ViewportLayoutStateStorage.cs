/*
 * Snapshots the viewport's camera, projection mode and rotate setting when constructed and puts
 * them back on Dispose, so temporary view changes can be wrapped in a using block.
 */
using System;
using devDept.Eyeshot;
using devDept.Graphics;
using System.Windows;

namespace zennoren
{
    public class ViewportLayoutStateStorage : IDisposable
    {
        private Camera _old_camera;
        private projectionType _projectionMode;
        private bool _isRotateEnabled;
        private readonly devDept.Eyeshot.Model _viewportLayout = null;

        public ViewportLayoutStateStorage()
        {
            _viewportLayout = ViewportLayoutHelper.ViewportLayout;
            SaveViewportLayoutState();
        }

        private void SaveViewportLayoutState()
        {
            if (!_viewportLayout.Dispatcher.CheckAccess())
            {
                _viewportLayout.Dispatcher.Invoke(() => SaveViewportLayoutState());
                return;
            }

            // The projection mode is kept in a separate field so it can be reapplied to the camera
            // after RestoreView.
            _viewportLayout.SaveView(out _old_camera);
            if (_old_camera != null)
                _projectionMode = _old_camera.ProjectionMode;
            _isRotateEnabled = _viewportLayout.Rotate.Enabled;
        }

        public void Dispose()
        {
            if (!_viewportLayout.Dispatcher.CheckAccess())
            {
                _viewportLayout.Dispatcher.Invoke(() => Dispose());
                return;
            }

            // NaN returns both sizes to WPF auto layout, undoing a fixed size such as the height
            // CreateScreenshot sets from the aspect ratio.
            _viewportLayout.Width = Double.NaN;
            _viewportLayout.Height = Double.NaN;
            _viewportLayout.Rotate.Enabled = _isRotateEnabled;
            _viewportLayout.RestoreView(_old_camera);
            if (_old_camera != null)
                _old_camera.ProjectionMode = _projectionMode;
            _viewportLayout.Invalidate();
            // The saved camera is released only after it has been restored and the view redrawn.
            _old_camera?.Dispose();
        }
    }
}

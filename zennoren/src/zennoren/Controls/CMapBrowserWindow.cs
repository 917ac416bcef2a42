using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CefSharp.Wpf;
using zennoren.MapBrowser;

namespace zennoren.Controls
{
    /// <summary>
    /// The map substrate picker (CMapBrowserPropertyEditor shows it in a dialog window): a picture
    /// from a file or a shot of the online map, its scale (two points and their real length) and its
    /// north (a line drawn northwards). OK closes the window with DialogResult true.
    /// </summary>
    public class CMapBrowserWindow : UserControl
    {
        private readonly ZennoRenMapAddingEyeshotViewportLayout _layout = new ZennoRenMapAddingEyeshotViewportLayout();
        private readonly ChromiumWebBrowser _browser = new ChromiumWebBrowser { Visibility = Visibility.Collapsed };

        public double Longitude { get; set; }
        public double Latitude { get; set; }
        /// <summary> The online map's zoom; -1 when no place is known yet. </summary>
        public double Zoom { get; set; } = -1;
        /// <summary> The picture: the opened file or the shot of the online map. </summary>
        public Bitmap ScreenShot { get; private set; }
        public bool IsOnlineMap { get; private set; }

        public double RotationRad
        {
            get => _layout.RotationRad;
            set => _layout.ImageRotate(value - _layout.RotationRad);
        }

        public double MetersPerPixel
        {
            get => _layout.ScaleInstrument.Scale;
            set => _layout.ScaleInstrument.Scale = value;
        }

        public CMapBrowserWindow()
        {
            var scale = new ToggleButton { Content = Properties.Resources.ResourceManager.GetString("MapScale") ?? "Scale", Margin = new Thickness(2) };
            var north = new ToggleButton { Content = Properties.Resources.ResourceManager.GetString("MapOrientationNorth") ?? "North", Margin = new Thickness(2) };
            _layout.ScaleInstrument.Button = scale;
            _layout.NorthInstrument.Button = north;
            scale.Click += (s, e) => _layout.SelectInstrument(_layout.ScaleInstrument, scale.IsChecked == true);
            north.Click += (s, e) => _layout.SelectInstrument(_layout.NorthInstrument, north.IsChecked == true);

            var tools = new StackPanel { Orientation = Orientation.Horizontal };
            tools.Children.Add(button("Open...", (s, e) => openFile()));
            tools.Children.Add(button("Map", (s, e) => showOnlineMap()));
            tools.Children.Add(button("Take the map", (s, e) => takeOnlineMap()));
            tools.Children.Add(scale);
            tools.Children.Add(north);
            tools.Children.Add(button("OK", (s, e) => close(ScreenShot != null)));
            tools.Children.Add(button("Cancel", (s, e) => close(false)));

            var view = new Grid { MinWidth = 640, MinHeight = 480 };
            view.Children.Add(_layout);
            view.Children.Add(_browser);
            var dock = new DockPanel();
            DockPanel.SetDock(tools, Dock.Top);
            dock.Children.Add(tools);
            dock.Children.Add(view);
            Content = dock;
        }

        private static Button button(string text, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            b.Click += click;
            return b;
        }

        /// <summary> Shows the picture; its rotation and scale start anew. </summary>
        public void OpenBitmap(Bitmap bitmap)
        {
            ScreenShot = bitmap;
            _browser.Visibility = Visibility.Collapsed;
            _layout.SetPicture(bitmap, 0);
        }

        private void openFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif" };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return;
            // A copy, so that the file is not kept locked.
            using (var file = new Bitmap(dialog.FileName))
                OpenBitmap(new Bitmap(file));
            IsOnlineMap = false;
        }

        /// <summary> Opens the online map at the place known (OpenStreetMap's address carries zoom, latitude and longitude). </summary>
        private void showOnlineMap()
        {
            var ci = CultureInfo.InvariantCulture;
            _browser.Address = Zoom < 0
                ? "https://www.openstreetmap.org/"
                : string.Format(ci, "https://www.openstreetmap.org/#map={0}/{1}/{2}", (int)Zoom, Latitude, Longitude);
            _browser.Visibility = Visibility.Visible;
        }

        /// <summary> The shot of the online map shown now becomes the picture; its place is read from the map's address. </summary>
        private void takeOnlineMap()
        {
            if (_browser.Visibility != Visibility.Visible || _browser.ActualWidth < 1 || _browser.ActualHeight < 1)
                return;
            var render = new RenderTargetBitmap((int)_browser.ActualWidth, (int)_browser.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            render.Render(_browser);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(render));
            var stream = new MemoryStream();
            encoder.Save(stream);
            if (MapHelper.ParseCoords(_browser.Address ?? string.Empty, out var latitude, out var longitude, out var zoom))
            {
                Latitude = latitude;
                Longitude = longitude;
                Zoom = zoom;
            }
            OpenBitmap(new Bitmap(stream));
            IsOnlineMap = true;
        }

        private void close(bool result)
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.DialogResult = result;
        }
    }
}

/*
 * Shows one picture in a linked Image control, refreshed on update and on cursor change. The
 * picture comes from the file named by getImagePath when that file exists. Otherwise it is read
 * from the project package named by the "ProjectFileName" parameter, under the resource key of the
 * current object's CResourceProperty. Calls from another thread are re-posted to the Image's
 * dispatcher.
 */
using telrara.Buses;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace telrara.Views
{
public abstract class CImageView : CCursorView
    {
        protected Image _image;

        public override void linkWithControl(object control)
        {
            if (control is Image)
            {
                _image = control as Image;
            }
        }

        public override void update()
        {
            base.update();
            fullUpdateImage();
        }

        public override void onCursorChanged()
        {
            base.onCursorChanged();
            fullUpdateImage();
        }

        protected override void setControlsVisible(bool isVisible)
        {
            base.setControlsVisible(isVisible);
            if (_image == null)
                return;

            // Off the UI thread, the call is re-posted to the Image's dispatcher and returns, so
            // the change lands later.
            if (!_image.Dispatcher.CheckAccess())
            {
                _image.Dispatcher.BeginInvoke(new Action<bool>(setControlsVisible), new object[] { isVisible });
                return;
            }

            if (isVisible)
                _image.Visibility = System.Windows.Visibility.Visible;
            else
                _image.Visibility = System.Windows.Visibility.Hidden;
        }

            protected virtual void fullUpdateImage()
            {
            if (_image == null)
                return;
            if (!_image.Dispatcher.CheckAccess())
            {
                _image.Dispatcher.BeginInvoke(new Action(fullUpdateImage), new object[] { });
                return;
            }

            // If loading throws, the assignment is skipped and the previous picture stays. A
            // result that is not a BitmapImage clears it.
            try
            {
                _image.Source = getImageSource() as BitmapImage;
            }
            catch (Exception e)
            {
            }

        }


        public virtual object getImageSource()
        {
            string imagePath = getImagePath();
            if (!string.IsNullOrWhiteSpace(imagePath) && System.IO.File.Exists(imagePath))
            {
                BitmapImage bi = new BitmapImage();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(imagePath);
                bi.EndInit();

                return bi;
            }

            // Package loading needs an existing project file; without one, null is returned.
            string fileName = ParameterBus.getParameter("ProjectFileName", string.Empty);
            if (string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName))
                return null;

            // OnLoad below decodes the bitmap inside EndInit, so the stream can be disposed when
            // this using block ends.
            using (System.IO.MemoryStream strm = new System.IO.MemoryStream())
            {
                loadImageStream(strm);
                // An empty stream means nothing was read from the package, and the result is null.
                if (strm.Length > 0)
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = strm;
                    bi.EndInit();

                    return bi;
                }
            }

            return null;

        }

        /// <summary>
        /// Returns a fixed absolute file path that subclasses can override. If the path does not
        /// exist, getImageSource falls back to the package.
        /// </summary>
        public virtual string getImagePath()
        {
            return @"W:\user1\Fire\FireSafety\docs\рекомендации_пример 1\ex1\Сценарий_01_VISIBILITY_PBZ_1.75\SOOT VISIBILITY_00240.png";
        }

        public virtual void loadImageStream(System.IO.Stream stream)
        {
            // Each early return leaves the stream untouched, which getImageSource reads as no
            // picture.
            Objects.IObject obj = getCurrentObject();
            if (obj == null)
                return;

            Objects.CResourceProperty pr = obj.getProperty<Objects.CResourceProperty>();
            if (pr == null)
                return;

            string resourceKey = pr.getResourceKey();
            if (string.IsNullOrWhiteSpace(resourceKey))
                return;

            string fileName = ParameterBus.getParameter("ProjectFileName", string.Empty);
            try
            {
                Project.ProjectPackageManager pm = new Project.ProjectPackageManager();
                // Resources are addressed by part name with a leading slash. For example, key
                // "img1" is read from "/img1".
                pm.readDataFromPackage(fileName, "/" + resourceKey, stream);
                // If the object's own resource gave no data and ClonePrototypeResourceKey is set,
                // the picture is read from that key instead.
                if (stream.Length == 0 && !string.IsNullOrWhiteSpace(pr.ClonePrototypeResourceKey))
                {
                    pm.readDataFromPackage(fileName, "/" + pr.ClonePrototypeResourceKey, stream);
                }

            }
            catch (Exception e)
            {

            }

            // Writing leaves the position at the end; rewinding lets the decoder read from the
            // start, even after a failed read.
            stream.Position = 0;
        }
    }
}

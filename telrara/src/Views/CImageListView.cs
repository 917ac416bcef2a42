/*
 * Shows the PNG files of one folder as square images in a linked ListView. linkWithControl
 * attaches the list and an empty context menu whose opening calls an overridable hook. Both update
 * and cursor changes rebuild the list from getItems. Visibility changes and list rebuilds run on
 * the ListView's dispatcher thread, re-posting themselves when called from another thread. Nothing
 * is shown until a ListView has been linked.
 */
using telrara.Buses;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace telrara.Views
{
    public abstract class CImageListView : CCursorView
    {
        protected ListView _listView;
        protected ContextMenu _contextMenu;
        protected int _imageSize = 300;

        /// <summary>
        /// Any other control type is ignored and leaves the view unlinked.
        /// </summary>
        public override void linkWithControl(object control)
        {
            if (control is ListView)
            {
                _listView = control as ListView;
                _contextMenu = new ContextMenu();
                _listView.ContextMenu = _contextMenu;
                _listView.ContextMenuOpening += _listView_ContextMenuOpening;
            }
        }

        private void _listView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            onContextMenuOpening();
        }

        protected virtual void onContextMenuOpening()
        {
        }


        public override void update()
        {
            base.update();
            fullUpdateList();
        }

        public override void onCursorChanged()
        {
            base.onCursorChanged();
            fullUpdateList();
        }

        protected override void setControlsVisible(bool isVisible)
        {
            base.setControlsVisible(isVisible);
            if (_listView == null)
                return;

            // Off the UI thread, the method posts itself to the ListView's dispatcher and returns
            // at once, so the change lands later.
            if (!_listView.Dispatcher.CheckAccess())
            {
                _listView.Dispatcher.BeginInvoke(new Action<bool>(setControlsVisible), new object[] { isVisible });
                return;
            }

            // Hidden keeps the list's layout space, unlike Collapsed.
            if (isVisible)
                _listView.Visibility = System.Windows.Visibility.Visible;
            else
                _listView.Visibility = System.Windows.Visibility.Hidden;
        }

        protected virtual void fullUpdateList()
        {
            if (_listView == null)
                return;
            if (!_listView.Dispatcher.CheckAccess())
            {
                _listView.Dispatcher.BeginInvoke(new Action(fullUpdateList), new object[] {  });
                return;
            }

            // A null result from getItems clears the list.
            _listView.ItemsSource = getItems() as System.Collections.IEnumerable;
        }


        public virtual object getItems()
        {
            string folderName = getFolderName();
            if (string.IsNullOrWhiteSpace(folderName))
                return null;

            if (!System.IO.Directory.Exists(folderName))
                return null;

            // Only *.png files are read. A null return covers three cases: an empty folder name, a
            // missing folder, or a folder with no PNG files.
            string[] files = System.IO.Directory.GetFiles(folderName, "*.png");
            if (files.Length == 0)
                return null;

            List<Image> images = new List<Image>();
            foreach (string fileName in files)
            {
                // A file that fails to load is left out while the remaining files still load.
                try
                {
                    Image im = new Image();
                    BitmapImage bi = new BitmapImage();
                    // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                    bi.BeginInit();
                    // IgnoreImageCache rereads a file even if the same path was loaded before.
                    // OnLoad reads it fully during EndInit, so the file is not held open
                    // afterwards.
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(fileName);
                    bi.EndInit();

                    im.Source = bi;
                    // Each image is shown as a square of _imageSize units, 300 by default, with a
                    // 5-unit margin.
                    im.Height = im.Width = _imageSize;
                    im.Margin = new Thickness(5.0);
                    images.Add(im);

                }
                catch (Exception e)
                {

                }
            }

            return images;
        }

        public virtual string getFolderName()
        {
            // Returns a fixed absolute folder; subclasses can override this virtual method to
            // point elsewhere.
            return @"W:\user1\Fire\FireSafety\docs\рекомендации_пример 1\ex1\Сценарий_01_VISIBILITY_PBZ_1.75";
        }

    }
}

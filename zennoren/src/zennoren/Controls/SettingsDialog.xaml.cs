/*
 * Keeps a settings window bound to a working copy of the configuration. On OK it saves that copy
 * and tells the rest of the program through the message bus; color pickers and legend dialogs
 * write into the same copy. A map-browser property editor opens a browser window seeded from the
 * linked bitmap layer, and on confirmation copies the image, position, zoom, scale and rotation
 * back to the layer. The abstract instrument class collects clicked world points and draws them as
 * a line strip. If it is switched off before a full pair is placed, it brings back the previous
 * pair. Its two subclasses turn a finished pair of clicks into a map scale or a north rotation.
 */
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Data;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Controls.PropertyEditor;
using zennoren.Maps;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace zennoren.Controls
{
    public partial class SettingsDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


		/// <summary>
		/// Working copy of the settings that every bound control edits. Save is called only in
		/// SaveAndClose; Cancel and Escape close without calling it.
		/// </summary>
		private readonly ConfigBusBuffer ConfigBusBuffer;
        /// <summary> The controls of the type in the element's logical tree (the element too); the tree is there before the window is shown. </summary>
        private static List<T> GetControlsByType<T>(DependencyObject element) where T : DependencyObject
        {
            var found = new List<T>();
            if (element is T control)
                found.Add(control);
            // Walks the tree depth-first, so a parent comes before its descendants. OfType drops
            // logical children that are not DependencyObjects, such as plain string content.
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                found.AddRange(GetControlsByType<T>(child));
            return found;
        }

        public SettingsDialog()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The owner comes from the parameter bus under "MainWindow"; the CenterOwner placement
            // set above uses it.
            Owner = ParameterBus.getParameter<Window>("MainWindow");
            ConfigBusBuffer = new ConfigBusBuffer();
            // initialize runs before the buffer becomes the DataContext and before Common.UIScale
            // is read below.
            ConfigBusBuffer.initialize();
            DataContext = ConfigBusBuffer;
            ShowFontScale(ConfigBusBuffer.Common.UIScale);
            Resources["UIScale"] = ConfigBusBuffer.Common.UIScale;
            // The XAML size is scaled once at construction; for example, a 600-wide dialog at
            // scale 1.5 opens 900 wide. Later slider moves change only the UIScale resource, not
            // the window size.
            Width *= ConfigBusBuffer.Common.UIScale;
            Height *= ConfigBusBuffer.Common.UIScale;
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Two hours-per-year editors go into the same panel. The first is linked to the
            // buffer's own HoursInYear property, the second to HoursInYear in the fuel-station
            // section defaults.
            HoursInYearPropertyEditor hoursInYearPropertyEditor = new HoursInYearPropertyEditor();
            hoursInYearPropertyEditor.txtValue.Visibility = Visibility.Hidden; // скрываем textbox, т.к. он не нужен - неправильно работает потом при сохранении по нажатию enter/return
            hoursInYearPropertyEditor.LinkedProperty = ConfigBusBuffer.getProperty("HoursInYear");            
            spHoursInYear.Children.Add(hoursInYearPropertyEditor);

            HoursInYearPropertyEditor hoursInYearPropertyEditor2 = new HoursInYearPropertyEditor();
            hoursInYearPropertyEditor2.txtValue.Visibility = Visibility.Hidden; // скрываем textbox, т.к. он не нужен - неправильно работает потом при сохранении по нажатию enter/return
            hoursInYearPropertyEditor2.LinkedProperty = ConfigBusBuffer.FuelStationSectionDefaultValues.getProperty("HoursInYear");
            spHoursInYear.Children.Add(hoursInYearPropertyEditor2);


            // The 3D tab is found by comparing its header with the localized Model3D string, so
            // the combo defaults below apply only when the header equals that string exactly.
            var tab3D = GetControlsByType<TabItem>(this).Find((tab) => tab.Header.Equals(telrara.Properties.Resources.Model3D));
            if (tab3D != null)
            {
                // The IsModelChanged flag is read before the combo boxes get a default selection
                // and written back afterwards. Whatever setting SelectedIndex does to it therefore
                // does not outlast this step.
                bool last_IsModelChanged = ParameterBus.getParameter("IsModelChanged", false);
                List<ComboBox> boxes = GetControlsByType<ComboBox>(tab3D);
                // Only boxes with no selection and at least one item are changed, and they get the
                // first item.
                foreach (var box in boxes)
                    if (box.SelectedIndex == -1 && box.Items.Count > 0)
                        box.SelectedIndex = 0;
                ParameterBus.setParameter("IsModelChanged", last_IsModelChanged);
            }
           
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Saving happens only when isCanClose is set. Otherwise the click just sets the flag,
            // so the next OK click saves.
            if (ConfigBusBuffer.isCanClose)
                SaveAndClose();
            else
                ConfigBusBuffer.isCanClose = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SaveAndClose()
        {
            // The buffer is saved before DialogResult is set and the window closes.
            ConfigBusBuffer.Save();
			DialogResult = true;
			Close();

			// The options-updated message goes out after the window is closed.
			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.GLOBAL_APP_OPTIONS_UPDATED);

			// Object colors are pushed to all objects only if a legend dialog reported a change
			// during this dialog's life.
			if (IsLegendSettingsChanged)
			{
				var q = new CQuery((int)zennoren.Info.ZennoRenQueryCode.APPLY_OBJECT_COLORS_TO_ALL_OBJECTS, "ObjectColors", ConfigBusBuffer.ObjectColors);
				MessageBus.sendQuery(q);
			}
		}

        private void window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape closes without saving.
                Close();
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                // Return only moves focus to OK and does not press it. Taking focus from a text
                // box lets a binding that updates on focus loss push the typed value.
                btnOK.Focus();
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender is Slider sl)
            {
                // The label and the UIScale resource follow the slider live; the window size is
                // not touched.
                ShowFontScale(sl.Value);
                Resources["UIScale"] = sl.Value;
            }
        }

        /// <summary>
        /// Shows the scale as a whole percent, truncated by the int cast; for example, 1.257 gives
        /// 125.7, shown as 125%.
        /// </summary>
        private void ShowFontScale(double value) => lblScale.Content = telrara.Properties.Resources.UiScaling_withMouse + $"{(int)(value * 100)}%";

        private void OnSelectColor(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lb = sender as ListBox;
            var item = lb.SelectedItem as ColorInfo;
            var clickedElement = e.OriginalSource as FrameworkElement;
            // Walks up the templated parents of the clicked element. If one is a ScrollViewer, the
            // click hit the list's scrolling area rather than an item, and no picker opens.
            while (clickedElement != null)
            {
                if (clickedElement is ScrollViewer)
                    return;
                clickedElement = clickedElement.TemplatedParent as FrameworkElement;
            }

            
            // The WinForms picker starts at the item's current color. On OK its ARGB components
            // are copied back into the item's Color.
            var dlg = new System.Windows.Forms.ColorDialog();
            dlg.Color = System.Drawing.Color.FromArgb(item.Color.A, item.Color.R, item.Color.G, item.Color.B);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                item.Color = System.Windows.Media.Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
        }

		/// <summary>
		/// Изменены ли настройки LegendtSettings (граф.объекты на карте)
		/// </summary>
		public bool IsLegendSettingsChanged { get; private set; } = false;

        private void SelectedObjectColor_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reacts only to double-clicks (ClickCount above one).
            if (e.ClickCount > 1)
            {
                var dlg = new System.Windows.Forms.ColorDialog
                {
                    Color = System.Drawing.Color.FromArgb(ConfigBusBuffer.SelectedObjectColorBrush.Color.A, ConfigBusBuffer.SelectedObjectColorBrush.Color.R, ConfigBusBuffer.SelectedObjectColorBrush.Color.G, ConfigBusBuffer.SelectedObjectColorBrush.Color.B)
                };
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Both the brush and the stored property are updated: the brush for display,
                    // and SelectedObjectColor as the packed integer from ToArgb.
                    ConfigBusBuffer.SelectedObjectColorBrush.Color = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    ConfigBusBuffer.setPropertyValue("SelectedObjectColor", ConfigBusBuffer.SelectedObjectColorBrush.Color.ToArgb());
                }
            }
        }

        private void EditVertexWireframeColor_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                var dlg = new System.Windows.Forms.ColorDialog();
                dlg.Color = System.Drawing.Color.FromArgb(ConfigBusBuffer.EditVertexWireframeColorInt);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var color = Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    // Only the packed integer is stored here, so the brush property's change is
                    // raised by hand for its bindings.
                    ConfigBusBuffer.EditVertexWireframeColorInt = color.ToArgb();
                    ConfigBusBuffer.RaisePropertyChanged(nameof(ConfigBusBuffer.EditVertexWireframeColorBrush));
                }
            }
        }

        private void btnApplyAllObjectColors(object sender, RoutedEventArgs e)
        {
            // Applies the current object colors to all objects right away, without saving or
            // closing the dialog.
            CQuery q = new CQuery((int)zennoren.Info.ZennoRenQueryCode.APPLY_OBJECT_COLORS_TO_ALL_OBJECTS, "ObjectColors", ConfigBusBuffer.ObjectColors);
            MessageBus.sendQuery(q);
        }

        private void ResetObjectColorsToDefaultValues_Click(object sender, RoutedEventArgs e)
        {
            // Both the per-object colors and the selected-object color are reset, and only after
            // the user answers Yes.
            if (MessageBox.Show("Сбросить цвета объектов?", "Предупреждение", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ConfigBusBuffer.ResetObjectColorsToDefaultValues();
                ConfigBusBuffer.ResetSelectedObjectColorToDefaultValue();
            }
        }
        private void BtnFireLegendSettings_Click(object sender, RoutedEventArgs e)
        {
            // Each legend helper returns true when its dialog changed settings. The flag is never
            // cleared, and SaveAndClose uses it to reapply colors.
            if (LegendSettingsDialogHelper.FireLegendSettings(ConfigBusBuffer, this))
                IsLegendSettingsChanged = true;
        }
        private void BtnExplosionLegendSettings_Click(object sender, RoutedEventArgs e)
        {
            if (LegendSettingsDialogHelper.ExplosionLegendSettings(ConfigBusBuffer, this))
                IsLegendSettingsChanged = true;
        }
        private void BtnDangerLegendSettings_Click(object sender, RoutedEventArgs e)
        {
            if (LegendSettingsDialogHelper.DangerLegendSettings(ConfigBusBuffer, this))
                IsLegendSettingsChanged = true;
        }
        private void BtnPotentialRiskLegendSettings_Click(object sender, RoutedEventArgs e)
        {
            if (LegendSettingsDialogHelper.PotentialLegendSettings(ConfigBusBuffer, this))
                IsLegendSettingsChanged = true;
        }
        private void BtnPersonalRiskLegendSettings_Click(object sender, RoutedEventArgs e)
        {
            if (LegendSettingsDialogHelper.PersonalLegendSettings(ConfigBusBuffer, this))
                IsLegendSettingsChanged = true;
        }

        private void btnApplyAllObject3DModel(object sender, RoutedEventArgs e)
        {
            var models = new Dictionary<string, string>();
            // Collects every string property whose name contains "_3DModel", keyed by the text
            // before the first occurrence. For example, Pump_3DModel gives the key Pump.
            // Dictionary.Add throws if two names share a prefix, such as Pump_3DModel and
            // Pump_3DModelB.
            foreach (var IProperty in ConfigBusBuffer.getProperties())
            {
                if (IProperty.Name.Contains("_3DModel") &&
                    IProperty is CStringProperty sp)
                {
                    var name = IProperty.Name.Substring(0, IProperty.Name.IndexOf("_3DModel"));
                    var value = sp.getValue();
                    models.Add(name, value);
                }
            }
            var q = new CQuery((int)zennoren.Info.ZennoRenQueryCode.APPLY_3DMODELS_TO_ALL_OBJECTS, "3DModels", models);
            MessageBus.sendQuery(q);
        }

        private void btnImport3DModelInstrument_Click(object sender, RoutedEventArgs e)
        {
            // Runs the import tool through the message bus, then rescans the library files. It
            // raises change notifications for the three library lists so their bindings reload.
            MessageBus.sendMessage(MessageDefinitions.RunInstrument, "Import3DModelInstrument");
            ConfigBusBuffer.UpdateLibrary3DModelsFiles();
            ConfigBusBuffer.RaisePropertyChanged(nameof(ConfigBusBuffer.LibraryHorizontal3DModels));
            ConfigBusBuffer.RaisePropertyChanged(nameof(ConfigBusBuffer.LibraryVertical3DModels));
            ConfigBusBuffer.RaisePropertyChanged(nameof(ConfigBusBuffer.LibraryOther3DModels));
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check guards against the event arriving before the named button field is
            // assigned.
            if (btnImport3DModelInstrument != null)
            {
                // The import button shows only while the 3D model tab is selected.
                if (e.AddedItems.Count > 0 && e.AddedItems[0] == this.tabModel3D)
                    btnImport3DModelInstrument.Visibility = Visibility.Visible;
                else
                    btnImport3DModelInstrument.Visibility = Visibility.Collapsed;
            }
            
        }

        private void cbExternalIncidents_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads rbStandardQ's IsChecked from its binding source after the check box is
            // clicked.
            var binding = rbStandardQ.GetBindingExpression(ToggleButton.IsCheckedProperty);
            binding.UpdateTarget();
        }

        private void Window_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control))
            {
                // Each wheel event moves the scale by 0.1 in the wheel's direction, clamped to 1
                // through 2. For example, 1.95 plus 0.1 clamps to 2. Handled keeps the wheel from
                // also scrolling content.
                var val = Math.Max(Math.Min(sliderScale.Value + Math.Sign(e.Delta) * 0.1, 2), 1);
                sliderScale.Value = val;
                e.Handled = true;
            }
            
            
        }
    }

    public partial class CMapBrowserPropertyEditor : System.Windows.Controls.UserControl, IPropertyEditor
    {
        private IProperty _linkedProperty;
        public CMapBrowserPropertyEditor()
        {
            InitializeComponent();
            // Binds the control's own properties. Each of them returns a neutral value when no
            // property is linked: an empty string, false, or -1 for the width.
            this.DataContext = this;
        }

        public IProperty LinkedProperty
        {
            get
            {
                return _linkedProperty;
            }
            set
            {
                _linkedProperty = value;
            }
        }

        public string PropertyName {
            get => _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;
        }

        public string Value {
            get => _linkedProperty == null ? string.Empty : _linkedProperty.ToString();
            set
            {
                // Text is parsed into the linked property; with no link it is ignored.
                _linkedProperty?.parse(value);
            }
        }

        public bool IsPropertyEnabled {
            get => _linkedProperty != null && !_linkedProperty.IsReadOnly;
        }

        public double WidthEditField {
            get => _linkedProperty == null ? -1 : _linkedProperty.WidthEditField;
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
                if (textBox != null)
                {
                    // The typed text is committed only on Return, through the Value setter.
                    Value = textBox.Text;
                }
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            CMapBitmap bitmapLayer = LinkedProperty.LinkedObject as CMapBitmap;
            CMapBrowserWindow browserWindow = new CMapBrowserWindow
            {
                Longitude = bitmapLayer.Longitude,
                Latitude = bitmapLayer.Latitude,
                Zoom = (bitmapLayer.Longitude == 0 && bitmapLayer.Latitude == 0) ? -1 : bitmapLayer.Zoom
            };

            Window window = new Window
            {
                Title = Properties.Resources.ResourceManager.GetString("AddSubstrate"),
                Content = browserWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

			// An existing image is reopened together with its rotation and scale, so the browser
			// starts from the layer's current state.
			var bitmap = bitmapLayer.GetMapBitmap();
			if (bitmap != null)
			{
				browserWindow.OpenBitmap(bitmap);
				browserWindow.RotationRad = bitmapLayer.Rotation;
				browserWindow.MetersPerPixel = bitmapLayer.MetersPerPixel;
			}
			
			// The layer is changed only when the browser window returns true.
			if (window.ShowDialog()==true)
            {
                bitmapLayer.SetMapBitmap(browserWindow.ScreenShot);
                bitmapLayer.Longitude = browserWindow.Longitude;
                bitmapLayer.Latitude = browserWindow.Latitude;
                bitmapLayer.Zoom = browserWindow.Zoom;
                bitmapLayer.MetersPerPixel = browserWindow.MetersPerPixel;
                bitmapLayer.Rotation = browserWindow.RotationRad;
                // For an online map, the scale just copied is replaced by the ground resolution
                // for the new latitude and zoom.
                if (browserWindow.IsOnlineMap)
                    bitmapLayer.MetersPerPixel = GEO.CMapLayer.GroundResolution(bitmapLayer.Latitude, bitmapLayer.Zoom);
                // Entities are refreshed after every layer field has been set.
                bitmapLayer.UpdateEntities();
			}
		}
	}

    public abstract class CMapBrowserInstrument
    {
        public ToggleButton Button { get; set; }
        /// <summary>
        /// Turning on moves the current points into _old_points and starts an empty list. Turning
        /// off keeps the new points only if exactly two were placed, otherwise restores the stashed
        /// ones, so an unfinished measurement does not erase the previous one. Button is
        /// dereferenced on every state change.
        /// </summary>
        public bool IsActive { get => _isActive; set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    if (_isActive == true)
                    {
                        _old_points.Clear();
                        _old_points.AddRange(_points);
                        _points.Clear();
                    }
                    else
                    {
                        if (_points.Count != 2)
                        {
                            _points.Clear();
                            _points.AddRange(_old_points);
                        }
                    }
                    Button.IsChecked = _isActive;
                }
            } }

        public abstract void OnMouseUp(ZennoRenMapAddingEyeshotViewportLayout layout, devDept.Geometry.Point3D point);
        public virtual void Clear()
        {
            // Drops both point lists and the cursor position. Subclasses extend this to reset
            // their own results.
            _points.Clear();
            _old_points.Clear();
            _current = null;
        }

		public virtual void DrawOverlay(ZennoRenMapAddingEyeshotViewportLayout layout)
		{
			if (_points.Count > 0)
			{
				// With only one placed point, the cursor position is added so a line follows the
				// mouse. Z is zeroed so the strip is drawn flat on screen.
				var pointsScreen = Utils.WorldToScreen(layout, _points);
                if (pointsScreen.Count < 2 && _current != null)
                {
                    pointsScreen.Add(Utils.WorldToScreen(layout, _current));
                }
                pointsScreen.ForEach( p => p.Z = 0);

				layout.renderContext.SetColorWireframe(Color, false);
				layout.renderContext.DrawLineStrip(pointsScreen.ToArray());
			}
		}
        public virtual void OnMouseMove(ZennoRenMapAddingEyeshotViewportLayout layout, devDept.Geometry.Point3D point)
        {
            _current = point;
        }
        public void OnRotate(double radian)
        {
            if (_points.Count == 2)
            {
                // Rotates both points about the world origin around the Z axis. The first point is
                // rotated, then the second is placed at the rotated offset, so the segment keeps
                // its length.
                devDept.Geometry.Vector3D point = new devDept.Geometry.Vector3D(_points[0], _points[1]);
                devDept.Geometry.Rotation rotation = new devDept.Geometry.Rotation(radian, devDept.Geometry.Vector3D.AxisZ);
                _points[0] = rotation * _points[0];
                _points[1] = _points[0] + (rotation * point);
            }
        }

        /// <summary>
        /// _old_points holds the pair stashed on activation. _points holds the clicks of the
        /// current measurement. _current is the last mouse position and stays null until the mouse
        /// moves.
        /// </summary>
        protected List<devDept.Geometry.Point3D> _old_points = new List<devDept.Geometry.Point3D>();
        protected List<devDept.Geometry.Point3D> _points = new List<devDept.Geometry.Point3D>();
        protected devDept.Geometry.Point3D _current = null;
        protected System.Drawing.Color Color = System.Drawing.Color.Gray;
        protected bool _isActive = false;
    }

    public class CMapBrowserMapScaleInstrument : CMapBrowserInstrument
	{
        public CMapBrowserMapScaleInstrument() :base()
        {
            Color = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Factor that turns a measured world length into the user's units; 1 means unscaled.
        /// </summary>
        public double Scale { get; set; } = 1;

        public override void Clear()
        {
            base.Clear();
            Scale = 1;
        }
        public override void OnMouseUp(ZennoRenMapAddingEyeshotViewportLayout layout,devDept.Geometry.Point3D point)
        {
            _points.Add(point);
            if (_points.Count == 2)
            {
                Controls.SetScale.SetScaleDialog setScaleDialog = new Controls.SetScale.SetScaleDialog(layout.GetWindow());
                devDept.Geometry.Vector3D vector = new devDept.Geometry.Vector3D(_points[0],_points[1]);
                // The dialog shows the segment's current scaled length. For example, with Scale 1
                // and a 250-long segment it shows 250; entering 500 then gives Scale = 500 / 250 =
                // 2. Cancelling drops the points, and either way the instrument is deselected.
                setScaleDialog.Scale = Scale * vector.Length;
                if(setScaleDialog.ShowDialog().Value == true)
                {
                    Scale = setScaleDialog.Scale / vector.Length;                   
                }
                else
                {
                    _points.Clear();
                }
                layout.SelectInstrument(this, false);
            }
        }
	}

    public class CMapBrowserMapOrientationNorthInstrument : CMapBrowserInstrument
	{
        /// <summary>
        /// Direction of north accumulated from all rotations so far; it starts as the Y axis.
        /// </summary>
        devDept.Geometry.Vector2D FirstNorth = devDept.Geometry.Vector2D.AxisY;

        public CMapBrowserMapOrientationNorthInstrument() : base()
        {
            Color = System.Drawing.Color.Blue;
        }
        public double TotalAngleRad { 
            get 
            {
                // знак угла
                return devDept.Geometry.Vector2D.SignedAngleBetween(devDept.Geometry.Vector2D.AxisY, FirstNorth);
            } 
            set
            {
                // Setting the angle rebuilds FirstNorth by rotating the Y axis. If no points
                // exist, it adds a default upward segment from (100,0) to (100,100) so there is a
                // pair to draw and rotate.
                devDept.Geometry.Rotation rotation = new devDept.Geometry.Rotation(value, devDept.Geometry.Vector3D.AxisZ);
                FirstNorth = rotation * devDept.Geometry.Vector2D.AxisY;
                if (_points.Count == 0)
                {
                    _points.Add(new devDept.Geometry.Point3D(100,0,0));
                    _points.Add(new devDept.Geometry.Point3D(100, 100, 0));
                }
            }
        }
        public double AngleRad { 
            get
            {
                // Signed angle from +Y to the segment's direction; it is 0 until two points exist.
                if (_points.Count == 2)
                {
                    devDept.Geometry.Vector2D x = new devDept.Geometry.Vector2D(0, 1);
                    devDept.Geometry.Vector2D y = new devDept.Geometry.Vector2D(_points[0] as devDept.Geometry.Point2D, _points[1] as devDept.Geometry.Point2D);
                    y.Normalize();
                    return devDept.Geometry.Vector2D.SignedAngleBetween(x, y);
                }
                return 0;
            } 
        }

        public override void Clear()
        {
            base.Clear();
            FirstNorth = devDept.Geometry.Vector2D.AxisY;
		}

        public override void DrawOverlay(ZennoRenMapAddingEyeshotViewportLayout layout)
        {
            base.DrawOverlay(layout);
            if (_points.Count>0)
            {
                List<devDept.Geometry.Point3D> screen = new List<devDept.Geometry.Point3D>();
                var a = _points[0];
                var b = _points.Last();
				// While only one point is placed, the arrow tip follows the cursor.
				if (_points.Count < 2)
					b = _current;
                devDept.Geometry.Vector3D between = new devDept.Geometry.Vector3D(a,b);
                between.Normalize();
                var c = Utils.WorldToScreen(layout,b);
                c.Z = 0;

                // A vector from the tip back along the segment, 20 screen units long. Rotating it
                // by +10 and -10 degrees gives the two barbs of the arrowhead.
                devDept.Geometry.Vector3D last = new devDept.Geometry.Vector3D(c,c-between*20);
                
                // вправо
                devDept.Geometry.Rotation rotation = new devDept.Geometry.Rotation(devDept.Geometry.Utility.DegToRad(10), devDept.Geometry.Vector3D.AxisZ);
                screen.Add(c + rotation*last);
                screen.Add(c);
                // влево
                rotation.Rotation(devDept.Geometry.Utility.DegToRad(-10), devDept.Geometry.Vector3D.AxisZ);
                screen.Add(c + rotation * last);
                layout.renderContext.DrawLineStrip(screen.ToArray());
            }
        }

        public override void OnMouseUp(ZennoRenMapAddingEyeshotViewportLayout layout, devDept.Geometry.Point3D point)
        {
            _points.Add(point);
            if (_points.Count == 2)
            {
                // The segment's angle is negated so that rotating by it turns the segment to point
                // straight up. The same rotation is added to FirstNorth and applied to the image,
                // and the instrument is then deselected.
                var angle = -AngleRad;
                OnRotate(angle);
                devDept.Geometry.Rotation rotation = new devDept.Geometry.Rotation(angle, devDept.Geometry.Vector3D.AxisZ);
                FirstNorth = rotation * FirstNorth;
                layout.ImageRotate(angle);
				layout.SelectInstrument(this, false);
            }
        }
    }
}

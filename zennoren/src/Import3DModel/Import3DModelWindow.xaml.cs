/*
 * Hosts a window that imports a 3D model file into an Eyeshot viewport, lets the user rotate,
 * scale and move it, fits a cylinder or box marker to it, and writes the result as OBJ into a
 * two-folder model library. Files are read and written as asynchronous work units;
 * model1_WorkCompleted picks up each finished unit, loads entities and materials, and then
 * re-detects the marker geometry and redraws it. The Pitch, Yaw, Roll, Scale and Offset properties
 * store absolute values, but each setter applies only the change from the stored value to every
 * non-marker entity. The _file_name, IsNeedSave and _is_update_ui fields tie the library tree, the
 * window title and the save prompts to the current model.
 */
using telrara;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Import3DModel
{
    /// <summary>
    /// Interaction logic for Import3DModelWindow.xaml
    /// </summary>
    public partial class Import3DModelWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Absolute angles in degrees; Transform3DModel receives only the change from these values,
        /// so they must stay in step with the geometry actually in model1.
        /// </summary>
        private double _Pitch, _Yaw, _Roll;
        /// <summary>
        /// _Scale starts at 1 so that the first Scale change divides by 1; the offsets are absolute
        /// shifts in model units.
        /// </summary>
        private double _Scale = 1, _OffsetX, _OffsetY, _OffsetZ;
        private double _BoxX, _BoxY, _BoxZ;
        /// <summary>
        /// X size of the detected box divided by the scale that was current when it was measured,
        /// i.e. the X size at scale 1; linked BoxX edits scale against it.
        /// </summary>
        private double _BoxX_init = 0;
        private double _CylinderR, _CylinderH;
        private bool _LinkedBoxSize = true;
        private string _file_name = "";
        /// <summary>
        /// While true, trvFileList_SelectedItemChanged skips loading, so selections made by code do
        /// not reload the model.
        /// </summary>
        private bool _is_update_ui = false;
        /// <summary>
        /// True once the geometry was transformed after the last load or write; drives the "*" in
        /// the title and the unsaved-changes prompts.
        /// </summary>
        private bool _is_need_save = false;
        /// <summary>
        /// The two group nodes are created once and refilled on each LibraryFiles read;
        /// FileNameSelectedLibrary compares against these instances to pick the folder.
        /// </summary>
        private TreeViewItem _tvi_apparates = new TreeViewItem() { Header = "Резервуары", IsExpanded = true };
        private TreeViewItem _tvi_other = new TreeViewItem() { Header = "Другие объекты", IsExpanded = true };
        /// <summary>
        /// The order is fixed by the constructor: index 0 horizontal cylinder, 1 vertical cylinder,
        /// 2 empty; model1_WorkCompleted picks items by these indexes.
        /// </summary>
        public List<ComboBoxItem> PrimitiveObjects { get; } = new List<ComboBoxItem>();
        /// <summary>
        /// Passed to RegenOptions when a file finishes loading; false here.
        /// </summary>
        private bool _asyncRegen = false;
        /// <summary>
        /// Set from the import dialog's checkbox; when true, non-library models are turned 90
        /// degrees about X after loading.
        /// </summary>
        private bool _yAxisUp = true;
        private DateTime _last_dt = DateTime.Now;
        private Transformation _identity = new Identity();
        /// <summary>
        /// True while a slider thumb is being dragged, so intermediate ValueChanged events do not
        /// rotate the model.
        /// </summary>
        private bool _dragStarted = false;
        /// <summary>
        /// Current view mode; Set2D3DView flips it before applying, so callers set the opposite of
        /// the wanted mode first.
        /// </summary>
        private bool Is2DView = false;

        /// <summary>
        /// Wires the viewport events, sets this window as the binding source and fills the
        /// primitive list before SelectionChanged is hooked, so filling raises no redraw.
        /// </summary>
        public Import3DModelWindow()
        {
            InitializeComponent();

            model1.Unlock("YOUR-EYESHOT-LICENSE-KEY");

            // on-screen messages
            model1.WorkCompleted += new devDept.Eyeshot.Environment.WorkCompletedEventHandler(model1_WorkCompleted);
            // Both handlers are empty, so a cancelled or failed read or write leaves the window
            // unchanged.
            model1.WorkCancelled += new devDept.Eyeshot.Environment.WorkCancelledEventHandler(model1_WorkCancelled);
            model1.WorkFailed += new devDept.Eyeshot.Environment.WorkFailedEventHandler(model1_WorkFailed);


            InitializeViewport();

            // Bindings in the XAML resolve against this window's own properties, which is why it
            // implements INotifyPropertyChanged.
            DataContext = this;

            Owner = Application.Current.MainWindow;


            // fill primitive objects
            PrimitiveObjects.Add(new ComboBoxItem() { Content = new CHorizontalCylinderPrimitiveObject() { GetR = new GetDoubleValueDelegate(GetR), GetH = new GetDoubleValueDelegate(GetH) } });
            // The cylinder primitives read R and H through these delegates at build time, so they
            // always draw the current CylinderR and CylinderH.
            PrimitiveObjects.Add(new ComboBoxItem() { Content = new CVerticalCylinderPrimitiveObject() { GetR = new GetDoubleValueDelegate(GetR), GetH = new GetDoubleValueDelegate(GetH) } });
            PrimitiveObjects.Add(new ComboBoxItem() { Content = new CEmptyPrimitiveObject() });

            cbOrientation.SelectionChanged += cbOrientation_SelectionChanged;

            // The helper gets the viewport before any load, so its dispose and remove calls act on
            // model1.
            EyeShotEntityHelper.Initialize(model1);

        }


        #region Поля и свойства

        /// <summary>
        /// Delegate targets handed to the cylinder primitives; they return the property values, not
        /// a copy taken at construction.
        /// </summary>
        private double GetR() => CylinderR;
        private double GetH() => CylinderH;

        /// <summary>
        /// Every assignment refreshes the title, so the "*" marker follows this flag.
        /// </summary>
        private bool IsNeedSave
        {
            get
            {
                return _is_need_save;
            }
            set
            {
                _is_need_save = value;
                UpdateUIWindowTitle();
            }
        }

        public double Pitch
        {
            get
            {
                return _Pitch;
            }
            set
            {
                // The rotation uses the difference from the stored angle, so it must run before
                // SetProperty overwrites _Pitch; e.g. 30 to 45 turns the model 15 degrees about Y.
                // Setting the same value rotates by 0 and raises no change.
                Transform3DModel(new Rotation(Utility.DegToRad(value - _Pitch), Vector3D.AxisY));
                SetProperty(ref _Pitch, value);
            }
        }

        public double Yaw
        {
            get
            {
                return _Yaw;
            }
            set
            {
                // Same delta scheme as Pitch, about the Z axis; e.g. Yaw 90 to 0 turns the model
                // -90 degrees.
                Transform3DModel(new Rotation(Utility.DegToRad(value - _Yaw), Vector3D.AxisZ));
                SetProperty(ref _Yaw, value);
            }
        }

        public double Roll
        {
            get
            {
                return _Roll;
            }
            set
            {
                // Same delta scheme as Pitch, about the X axis.
                Transform3DModel(new Rotation(Utility.DegToRad(value - _Roll), Vector3D.AxisX));
                SetProperty(ref _Roll, value);
            }
        }

        public double Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                // Zero is rejected because the next assignment would divide by it and the model
                // would collapse to a point.
                if (value == 0)
                    return;
                // Scales by the ratio new/old, so the model ends at the absolute factor; e.g.
                // Scale 2 to 3 multiplies all coordinates by 1.5.
                Transform3DModel(new Scaling(1.0 / _Scale * value));
                SetProperty(ref _Scale, value);
            }
        }

        public double OffsetX
        {
            get
            {
                return _OffsetX;
            }
            set
            {
                // Moves only by the difference; e.g. OffsetX 5 to 2 translates by -3 along X.
                Transform3DModel(new Translation(value - _OffsetX, 0, 0));
                SetProperty(ref _OffsetX, value);
            }
        }

        public double OffsetY
        {
            get
            {
                return _OffsetY;
            }
            set
            {
                Transform3DModel(new Translation(0, value - _OffsetY, 0));
                SetProperty(ref _OffsetY, value);
            }
        }

        public double OffsetZ
        {
            get
            {
                return _OffsetZ;
            }
            set
            {
                Transform3DModel(new Translation(0, 0, value - _OffsetZ));
                SetProperty(ref _OffsetZ, value);
            }
        }

        public double BoxX
        {
            get
            {
                return _BoxX;
            }
            set
            {
                // Without a measured size (0) there is nothing to scale against; 0 would collapse the model.
                if (value == 0 || (_LinkedBoxSize ? _BoxX_init : _BoxX) == 0)
                    return;
                if (_LinkedBoxSize)
                {
                    // In linked mode the X size is turned into a uniform scale relative to
                    // _BoxX_init, the X size at scale 1.
                    Scale = value / _BoxX_init;
                }
                else
                {
                    // Unlinked mode stretches X alone by the ratio of new to current size; e.g. 5
                    // to 10 doubles X while Y and Z stay.
                    Transform3DModel(new Scaling(value / _BoxX, 1, 1));
                }
                // In linked mode the Scale setter above has already scaled the model; this only
                // records the new size.
                SetProperty(ref _BoxX, value);
            }
        }

        public double CylinderR
        {
            get
            {
                return _CylinderR;
            }
            set
            {
                // Stores first so that UpdateSimpleGeometry, through GetR, builds the primitive
                // with the new radius.
                SetProperty(ref _CylinderR, value);
                UpdateSimpleGeometry();
                // CylinderD has no field of its own, so bindings must be told it changed whenever
                // R changes.
                RaisePropertyChanged("CylinderD");
            }
        }

        /// <summary>
        /// Derived from the radius: R 1.5 gives D 3, and setting D 3 stores R 1.5 through the
        /// CylinderR setter, which redraws the primitive.
        /// </summary>
        public double CylinderD
        {
            get
            {
                return CylinderR * 2;
            }
            set
            {
                CylinderR = value / 2;
            }
        }

        public double CylinderH
        {
            get
            {
                return _CylinderH;
            }
            set
            {
                // Stores first so GetH returns the new height when the primitive is rebuilt.
                SetProperty(ref _CylinderH, value);
                UpdateSimpleGeometry();
            }
        }

        public bool LinkedBoxSize
        {
            get
            {
                return _LinkedBoxSize;
            }
            set
            {
                SetProperty(ref _LinkedBoxSize, value);
            }
        }

        /// <summary>
        /// Возвращет Файлы из окна
        /// </summary>
        public List<TreeViewItem> LibraryFiles
        {
            // Remembers the selected file name and its group node before the groups are emptied,
            // so the same file can be selected again afterwards.
            get
            {
                var selected_node = trvFileList.SelectedItem as TreeViewItem;
                string selected_file = string.Empty;
                if (selected_node != null)
                {
                    selected_file = selected_node.Header.ToString();
                    selected_node = selected_node.Parent as TreeViewItem;
                }
                // Each read empties and refills the same two group nodes from disk, so a file
                // added or deleted in the folders shows up on the next refresh.
                _tvi_apparates.Items.Clear();
                _tvi_other.Items.Clear();
                List<TreeViewItem> result = new List<TreeViewItem>();
                result.Add(_tvi_apparates);
                result.Add(_tvi_other);

                string libraryFolder = Library3DModelsPathHelper.Library3DModels;

                {
                    DirectoryInfo dir_info = new DirectoryInfo(Path.Combine(libraryFolder, "Apparates"));
                    // Only *.obj files are listed; a missing folder leaves its group empty.
                    if (dir_info.Exists)
                        Array.ForEach(dir_info.GetFiles("*.obj"), i => _tvi_apparates.Items.Add(new TreeViewItem { Header = i.Name }));
                }

                {
                    DirectoryInfo dir_info = new DirectoryInfo(Path.Combine(libraryFolder, "Other"));
                    if (dir_info.Exists)
                        Array.ForEach(dir_info.GetFiles("*.obj"), i => _tvi_other.Items.Add(new TreeViewItem { Header = i.Name }));
                }

                // A group node itself has no parent TreeViewItem, so only a selected file restores
                // its selection here.
                if (selected_node != null)
                {
                    // Guards the reselection so trvFileList_SelectedItemChanged does not reload
                    // the model; DoEvents lets that event run while the flag is still set.
                    _is_update_ui = true;
                    foreach (TreeViewItem node in selected_node.Items)
                    {
                        if (node.Header.ToString() == selected_file)
                        {
                            node.IsSelected = true;
                            break;
                        }
                    }
                    telrara.Helpers.ThreadHelper.DoEvents();
                    _is_update_ui = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Возвращает полное имя папки с библиотекой материалов
        /// </summary>
        public string GetFullLibraryPath
        {
            // Library root combined with the Category of the selected primitive;
            // SelectedPrimitiveObject must be set before this is read.
            get
            {
                string ext = ((IPrimitiveObject)SelectedPrimitiveObject.Content).Category;
                return Path.Combine(Library3DModelsPathHelper.Library3DModels, ext);
            }
        }


        /// <summary>
        /// Returns false and raises no event when the value is unchanged; otherwise stores it and
        /// notifies under the caller's property name.
        /// </summary>
        public virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null)
        {
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ComboBoxItem SelectedPrimitiveObject { get; set; }

        #endregion Поля и свойства

        /// <summary>
        /// Внутренние методы класса
        /// </summary>
        #region Внутренние методы класса

        public void InitializeViewport()
        {
            // Rebinds mouse buttons: rotate on the right button, pan on the middle one, and the
            // listed default shortcut keys are cleared.
            model1.WaitCursorMode = waitCursorType.None;

            // Switching off default shortcut keys
            model1.ShortcutKeys.DeleteSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.CopySelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.CutSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.PasteSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.SelectAll = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.GroupSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.UngroupSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.InvertSelection = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.RotateLeft = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.RotateRight = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.RotateUp = System.Windows.Forms.Keys.None;
            model1.ShortcutKeys.RotateDown = System.Windows.Forms.Keys.None;

            model1.Rotate.MouseButton = new MouseButton(devDept.Eyeshot.mouseButtonsZPR.Right, devDept.Eyeshot.modifierKeys.None);
            model1.Pan.MouseButton = new MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.None);

            model1.GetBackground().TopColor = devDept.Graphics.RenderContextUtility.ConvertColor(System.Drawing.Color.FromArgb(237, 237, 237));
            model1.DisplayMode = displayType.Rendered;
            // The renderer comes from a saved integer setting, with OpenGL when none is stored.
            model1.Renderer = (devDept.Eyeshot.rendererType)telrara.Buses.ConfigBus.getParameter<int>("RendererType", (int)devDept.Eyeshot.rendererType.OpenGL);
            model1.AskForHardwareAcceleration = false;
            model1.AskForAntiAliasing = true; model1.AntiAliasing = true;

            Point3D min = new Point3D(0, 0, 0);
            Point3D max = new Point3D(80, 0, 0);
            Point3D center = new Point3D(0, 80, 0);

            // Starts from the top view; model1_WorkCompleted later toggles 2D or 3D and zooms
            // after a load.
            model1.SetView(viewType.Top);
        }

        /// <summary>
        /// Сохраняет файл с нажатием на кнопку
        /// </summary>
        /// <param name="file_name">текущий файл</param>
        private void SaveAsToFile(string file_name)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            string filter = "WaveFront OBJ (*.obj)|*.obj" +
                   "|Stereolithography (*.stl)|*.stl" +
                   "|Laser LAS (*.las)|*.las" +
                   "|WebGL (*.html)|*.html";

            // Starts in the folder of the selected primitive's category, so Apparates and Other
            // models are saved to their own library folder.
            string default_ext = ((IPrimitiveObject)SelectedPrimitiveObject.Content).Category;

            dlg.InitialDirectory = this.GetFullLibraryPath;

            //Присваиваем имя файлу (можно задать через конструктор во 2 параметре)
            string s_file = System.IO.Path.GetFileNameWithoutExtension(file_name);
            // Suggests a name already made of safe characters by transliterating it; the user may
            // still type any name.
            if (FileNameHelper.ContainUnwantedSymbols(s_file))
            {
                s_file = telrara.Helpers.Transliteration.ConvertToLatin(s_file);
            }
            dlg.FileName = s_file;
            if (!Directory.Exists(this.GetFullLibraryPath))
            {
                System.IO.Directory.GetParent(telrara.Common.CCommonFunctions.getFullFileNameFromCommonApp(GetFullLibraryPath + @"\dummy"));
            }
            dlg.Filter = filter;
            dlg.AddExtension = true;
            dlg.CheckPathExists = true;

            bool is_ok;
            // Keeps showing the dialog while a chosen name has unwanted characters and the user
            // declines to cancel; a safe name breaks out, and closing the dialog or answering Yes
            // ends with is_ok false and nothing saved.
            do
            {
                //Отображаем окно сохранения файла
                is_ok = dlg.ShowDialog().GetValueOrDefault(false);
                //### Если файл выбран удачно и можно сохранять:
                if (is_ok)
                {
                    s_file = System.IO.Path.GetFileName(dlg.FileName);
                    if (FileNameHelper.ContainUnwantedSymbols(s_file))
                    {
                        if (System.Windows.MessageBox.Show("Имя файла содержит символы (кириллица, пробел и т.д.)," +
                            " которые могут повлиять некорректную загрузку материала. Рекомендуется использовать символы " +
                            "латиницы и цифры. Отмеить сохранение?", "Предупреждение",
                            MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                            MessageBoxResult.Yes)
                        {
                            is_ok = false;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            while (is_ok);

            if (is_ok)
            {
                // SaveToFile writes OBJ for any name picked here, whatever filter was chosen.
                SaveToFile(dlg.FileName);
            }
        }

        private void SaveAs_Button_Click(object sender, RoutedEventArgs e)
        {
            this.SaveAsToFile(this._file_name);
        }

        /// <summary>
        /// A file whose folder equals the current category folder is overwritten directly; any
        /// other path opens Save As.
        /// </summary>
        private void TrySaveToFile(string file_name)
        {
            try
            {
                string s_path = System.IO.Directory.GetParent(file_name)?.FullName;
                if (s_path == GetFullLibraryPath)
                    SaveToFile(file_name);
                else
                    SaveAsToFile(file_name);
            }
            catch (Exception)
            {
                // An empty name makes Directory.GetParent throw, so an unsaved model goes to the
                // Save As dialog through this branch.
                SaveAsToFile(file_name);
            }
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            TrySaveToFile(this._file_name);
        }

        private void SaveToFile(string file_name)
        {
            Entity entity = null;
            if (!Directory.Exists(this.GetFullLibraryPath))
            {
                System.IO.Directory.GetParent(telrara.Common.CCommonFunctions.getFullFileNameFromCommonApp(GetFullLibraryPath + @"\dummy"));
            }
            // The last entity is taken as the primitive marker when it carries the
            // "PrimitiveObject" tag.
            if (model1.Entities.Count > 0)
            {
                entity = model1.Entities[model1.Entities.Count - 1];
                if (entity != null && entity.EntityData != null)
                {
                    if (entity.EntityData.Equals("PrimitiveObject"))
                    {
                        // Before writing, the marker gets its own material, a half-transparent
                        // cyan, so it is exported distinguishable from the model; any old material
                        // of that name is replaced first.
                        string material_name = ((IPrimitiveObject)SelectedPrimitiveObject.Content).MarkerPrimitiveObject_MaterialID;
                        if (!String.IsNullOrEmpty(material_name))
                        {
                            EyeShotEntityHelper.DisposeAndRemoveMaterial(entity);
							if (model1.Materials.Contains(material_name))
								model1.Materials.Remove(material_name);
							model1.Materials.Add(new devDept.Graphics.Material(material_name, System.Drawing.Color.FromArgb(127, 0, 254, 254)));
                            // The entity is removed and added again so the viewport picks up the
                            // new material name.
                            model1.Entities.Remove(entity);
                            entity.MaterialName= material_name;
                            model1.Entities.Add(entity);
                        }
                    }
                }
            }

            // The write runs asynchronously; model1_WorkCompleted's WriteFileAsync branch records
            // the file name, clears the dirty flag and strips the marker material again.
            WriteFileAsync writer = null;
            
            {
                WriteParamsWithMaterials param = new WriteParamsWithMaterials(model1, false);
                
                writer = new WriteOBJ(param, file_name);
            }
            model1.StartWork(writer);

        }

        /// <summary>
        /// Dispatches on the kind of finished work unit; for every kind the marker geometry is then
        /// re-detected and redrawn, and only a successful read also refreshes the view.
        /// </summary>
        private void model1_WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            // In this sample the Ball Pivoting command is issued, then the result of the operation is assigned to a mesh entity
            // which is substituted to the point cloud in the Environment entities collection.

            Entity entity = null;


            Boolean is_update_library_files = false;
            // Replaces all entities with the reconstructed mesh.
            if (e.WorkUnit is devDept.Eyeshot.Triangulation.BallPivoting)
            {
                var ballPivoting = (devDept.Eyeshot.Triangulation.BallPivoting)e.WorkUnit;

                // To avoid an excessive number of triangles it is preferable to call ball pivoting on the sampled points (that have been obtained for example from ASC or LAS files).

                Mesh reconstructedMesh = ballPivoting.Result;
                reconstructedMesh.EdgeStyle = Mesh.edgeStyleType.Filled;

                model1.Entities.Clear();
                model1.Entities.Add(reconstructedMesh, "Default", System.Drawing.Color.Beige);
                Debug.Print("Ball pivoting reconstruction completed.", "Debug", System.Diagnostics.PresentationTraceLevel.High);
            }
            else if (e.WorkUnit is ReadFileAsync)
            {
                ReadFileAsync readFileWorkUnit = (ReadFileAsync)e.WorkUnit;

                // A failed read forgets the file name and stops here, skipping the geometry
                // refresh at the end.
                if (!readFileWorkUnit.Result)
                {
                    _file_name = string.Empty;
                    MessageBox.Show("Загрузка не удалась", "Ошибка");
                    return;
                }

                RegenOptions regenOptions = new RegenOptions();
                regenOptions.Async = _asyncRegen;
                bool is_main_library = Library3DModelsPathHelper.FileFromLibrary3DModelsFolder(_file_name);
                // Files outside the main library are rotated a quarter turn about X when the
                // y-axis-up option was ticked; library files are stored already turned.
                if (!is_main_library &&
                    readFileWorkUnit.Entities != null)
                    if(_yAxisUp)
                        readFileWorkUnit.RotateEverythingAroundX(Math.PI / 2); // Rotate the model so it displays more naturally

                bool need_FindSupportObjectGeometry = false;
                // Defaults to the horizontal cylinder; the Apparates branch switches to vertical
                // only when a support object is found and measured as vertical.
                ComboBoxItem item = PrimitiveObjects[0];

                if (readFileWorkUnit.Entities != null &&
                    readFileWorkUnit.Entities.Length != 0)
                {
                    foreach (Entity ent in readFileWorkUnit.Entities)
                        ent.UpdateBoundingBox();

                    if (System.IO.File.Exists(_file_name) &&
                        Library3DModelsPathHelper.Apparates == System.IO.Path.GetDirectoryName(_file_name))
                    {
                        Entity supportEntity;
                        int hr = zennoren.EyeShotEntityHelper.FindSupportObjectGeometry(new List<Entity>(readFileWorkUnit.Entities), out supportEntity);
                        if (hr == (int)zennoren.EyeShotEntityHelper.FindSupportObjectGeometryError.Successfully)
                        {
                            double r, h;
                            int hr1 = zennoren.Utils.GetCylinderRH(supportEntity, out r, out h);
                            if (hr1 == (int)zennoren.Utils.GetCylinderRHError.Vertical)
                            {
                                item = PrimitiveObjects[1];
                            }
                        }
                    }
                    else if (System.IO.File.Exists(_file_name) &&
                        Library3DModelsPathHelper.Other == System.IO.Path.GetDirectoryName(_file_name))
                    {
                        // Models from the Other folder get the empty primitive, so no marker is
                        // drawn.
                        item = PrimitiveObjects[2];
                    }
                    else
                    {
                        // A file from outside the library is scaled down afterwards if it is
                        // larger than 200 units.
                        need_FindSupportObjectGeometry = true;
                    }
                }
                SelectedPrimitiveObject = item;
                RaisePropertyChanged("SelectedPrimitiveObject");


                var new_material_dictionary = new Dictionary<string, string>();
                var names = new List<string>();
                int i = 0;

                ReadFileAsyncWithMaterials readMaterials = readFileWorkUnit as ReadFileAsyncWithMaterials;
                if (readMaterials != null)
                {
                    // Material names with unwanted characters are renamed to material_N, and the
                    // old-to-new mapping is kept so entities can follow; e.g. two such materials
                    // become material_0 and material_1.
                    foreach (var mtl in readMaterials.Materials)
                    {
                        if (!new_material_dictionary.ContainsKey(mtl.Name) &&
                            FileNameHelper.ContainUnwantedSymbols(mtl.Name))
                        {
                            string s_tmp = String.Format("material_{0}", i);
                            while (names.Contains(s_tmp))
                            {
                                s_tmp = String.Format("material_{0}", i++);
                            }
                            names.Add(s_tmp);
                            new_material_dictionary.Add(mtl.Name, s_tmp);
                            mtl.Name = s_tmp;
                            i++;
                        }

                        model1.Materials.Add(mtl);
                    }
                }


                // Entities are added as clones with their renamed materials, and each original
                // from the reader is disposed.
                if (readFileWorkUnit.Entities != null)
                {
                    foreach (Entity ent in readFileWorkUnit.Entities)
                    {
                        if (!String.IsNullOrEmpty(ent.MaterialName) && new_material_dictionary.ContainsKey(ent.MaterialName))
                            ent.MaterialName = new_material_dictionary[ent.MaterialName];
                        model1.Entities.Add(ent.Clone() as Entity);
                        ent.Dispose();
                    }
                }
                if (need_FindSupportObjectGeometry)
                    AutoScale3DModel();
                is_update_library_files = true;
            }
			// Entity regeneration after visibility property changed.
			else if (e.WorkUnit is Regeneration)
			{
				model1.Entities.UpdateBoundingBox();
				model1.Invalidate();
			}
			else if (e.WorkUnit is WriteFileAsync)
			{
                // The written name becomes the current file, so a later Save overwrites it
                // directly.
                WriteFileAsync writeFile = (WriteFileAsync)e.WorkUnit;
                this._file_name = writeFile.FileName;
                IsNeedSave = false;
                if (model1.Entities.Count > 0)
                {
                    entity = model1.Entities[model1.Entities.Count - 1];
                    if (entity != null && entity.EntityData != null)
                    {
                        // Undoes the marker material set in SaveToFile, so the on-screen marker
                        // goes back to its own color.
                        if (entity.EntityData.Equals("PrimitiveObject"))
                        {
                            string material_name = ((IPrimitiveObject)SelectedPrimitiveObject.Content).MarkerPrimitiveObject_MaterialID;
                            if (!String.IsNullOrEmpty(material_name))
                            {

                                model1.Entities.Remove(entity);
                                entity.MaterialName = "";
                                EyeShotEntityHelper.DisposeAndRemoveMaterial(entity);
                                model1.Entities.Add(entity);
                            }
                        }
                    }
                }
                // Makes the tree rebuild so a newly written file appears in the library list.
                RaisePropertyChanged("LibraryFiles");
			}

            FindSupportObjectGeometry();

            UpdateSimpleGeometry();

            if (is_update_library_files)
            {
                // Flipped here and flipped back inside Set2D3DView, so the current 2D or 3D mode
                // is reapplied for the new model before zooming to fit.
                this.Is2DView = !this.Is2DView;
                Set2D3DView();
                model1.ZoomFit();
            }
        }

        /// <summary>
        /// Автоматически масштабирует 3D-модель под размер экрана.
        /// </summary>
        private void AutoScale3DModel()
        {
            // The extents start at 0, so the origin is always inside the measured area.
            double zero = 0;
            double maxX = zero, maxY = zero, minX = zero, minY = zero;

            foreach (Entity ent in model1.Entities)
            {
                minX = Math.Min(minX, ent.BoxMin.X);
                minY = Math.Min(minY, ent.BoxMin.Y);
                maxX = Math.Max(maxX, ent.BoxMax.X);
                maxY = Math.Max(maxY, ent.BoxMax.Y);
            }
            // Uses the larger of the X and Y spans; e.g. a span of 1000 gives Scale 0.2, bringing
            // it to 200, while spans of 200 or less stay unscaled.
            double dist = Math.Max(maxX - minX, maxY - minY);
            if(dist > 200)
                this.Scale = 200 / dist;
        }

        /// <summary>
        /// Fills the cylinder or box fields from a support object found among the entities, removes
        /// that object, and for Apparates falls back to the model's bounding box when R or H is
        /// still 0.
        /// </summary>
        private void FindSupportObjectGeometry()
        {
            bool needChangeButton_CylinderenProperties = false;
            int hr;
            Entity supportEntity;
            hr = zennoren.EyeShotEntityHelper.FindSupportObjectGeometry(new List<Entity>(model1.Entities), out supportEntity);
            if (hr == (int)zennoren.EyeShotEntityHelper.FindSupportObjectGeometryError.Successfully)
            {
                int hr1;
                double r, h;
                hr1 = zennoren.Utils.GetCylinderRH(supportEntity, out r, out h);
                // Only a measured cylinder with both values defined updates R and H; the fields
                // are set directly so no primitive is rebuilt mid-detection.
                if (!(double.IsNaN(r) || double.IsNaN(h)))
                {
                    SetProperty(ref this._CylinderR, r, "CylinderR");
                    SetProperty(ref this._CylinderH, h, "CylinderH");
                    RaisePropertyChanged("CylinderD");
                    EyeShotEntityHelper.DisposeAndRemove(supportEntity);
                    EyeShotEntityHelper.DisposeAndRemoveMaterial(supportEntity);
                    string sname = "";
                    if (hr1 == (int)zennoren.Utils.GetCylinderRHError.Successfully)
                    {
                        sname = "CHorizontalCylinderPrimitiveObject";
                    }
                    else if (hr1 == (int)zennoren.Utils.GetCylinderRHError.Vertical)
                    {
                        sname = "CVerticalCylinderPrimitiveObject";
                    }
                    // Selects the combo item whose content type matches the measured orientation;
                    // any other result leaves an empty name and FindIndex returns -1.
                    int i_primitiveobject = PrimitiveObjects.FindIndex(o => o.Content.GetType().Name == sname);
                    cbOrientation.SelectedIndex = i_primitiveobject;
                }
            }
            else if(hr == (int)zennoren.EyeShotEntityHelper.FindSupportObjectGeometryError.Box)
            {
                Point3D minPoint, maxPoint;
                double dx, dy, dz;
                zennoren.Utils.GetBoxEntities(new List<Entity>() { supportEntity }, out minPoint, out maxPoint);
                dx = maxPoint.X - minPoint.X;
                dy = maxPoint.Y - minPoint.Y;
                dz = maxPoint.Z - minPoint.Z;
                SetProperty(ref this._BoxX, dx, "BoxX");
                // Stores the size at scale 1; e.g. dx 10 measured at Scale 2 gives 5, so a linked
                // BoxX of 10 keeps Scale 2.
                _BoxX_init = dx / _Scale;
                SetProperty(ref this._BoxY, dy, "BoxY");
                SetProperty(ref this._BoxZ, dz, "BoxZ");
            }
			if (!needChangeButton_CylinderenProperties)
            {
                if (hr != (int)zennoren.EyeShotEntityHelper.FindSupportObjectGeometryError.Invalid)
                {
                    EyeShotEntityHelper.DisposeAndRemove(supportEntity);
                    EyeShotEntityHelper.DisposeAndRemoveMaterial(supportEntity);
                }
                model1.Entities.UpdateBoundingBox();
                // Without a measured cylinder the marker is sized from the bounding box of what is
                // left: for Apparates R is half the larger XY span and H the Z span; e.g. 4 by 6
                // by 10 gives R 3 and H 10.
                if (this._CylinderR == 0 || this._CylinderH == 0)
                {
                    Point3D min, max;
                    zennoren.Utils.GetBoxEntities(new List<Entity>(model1.Entities), out min, out max);

                    if (min != null && max != null)
                    {
                        if (((IPrimitiveObject)SelectedPrimitiveObject.Content).Category == "Apparates")
                        {
                            double R = Math.Max(max.X - min.X, max.Y - min.Y) / 2;
                            double H = max.Z - min.Z;

                            SetProperty(ref this._CylinderR, R, "CylinderR");
                            SetProperty(ref this._CylinderH, H, "CylinderH");
                            RaisePropertyChanged("CylinderD");
                        }
                        else if (((IPrimitiveObject)SelectedPrimitiveObject.Content).Category == "Other")
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the panels, then adds the primitive built for the selected item with the
        /// current R and H; CreateEntiry may return null, and then nothing is added.
        /// </summary>
        private void UpdateSimpleGeometry()
        {
            this.UpdateUI();
            if (SelectedPrimitiveObject != null)
            {
                Entity entity = ((IPrimitiveObject)SelectedPrimitiveObject.Content).CreateEntiry();
                if (entity != null)
                {
                    model1.Entities.Add(entity, entity.Color);
                }
            }
            model1.Invalidate();
        }

        private void model1_WorkCancelled(object sender, EventArgs e)
        {
        }

        private void model1_WorkFailed(object sender, WorkFailedEventArgs e)
        {
        }

        private void Open_Button_Click(object sender, RoutedEventArgs e)
        {
            // Asks only when there is something unsaved; Cancel aborts the open and No discards
            // the changes.
            if (IsNeedSave &&
                this.model1.Entities.Count > 0)
            {
                MessageBoxResult res = MessageBox.Show(telrara.Properties.Resources.ProjectWasChanged, "", MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Cancel)
                    return;
                if (res == MessageBoxResult.Yes)
                {
                    TrySaveToFile(this._file_name);
                    // The save runs as a work unit, so messages are pumped until it finishes
                    // before the scene is cleared.
                    while (model1.IsBusy)
                        telrara.Helpers.ThreadHelper.DoEvents();
                }
            }
            var f = new devDept.Controls.Wpf.OpenFileDialog<devDept.Controls.Wpf.ImportFileAddOn>();

            string all_extensions_types = "All compatible file types (*.*)|*.asc;*.stl;*.obj;*.las;*.3ds";

            string filter = all_extensions_types +
                    "|Points (*.asc)|*.asc" +
                    "|WaveFront OBJ (*.obj)|*.obj" +
                    "|Stereolithography (*.stl)|*.stl" +
                    "|Laser LAS (*.las)|*.las" +
                    "|3D Studio Max (*.3ds)|*.3ds";

            f.Filter = filter;
            f.Title = "Import";
            f.Multiselect = false;
            f.AddExtension = true;
            f.CheckFileExists = true;
            f.CheckPathExists = true;

            f.FileDlgStartLocation = devDept.Controls.Wpf.AddonWindowLocation.Right;
            f.FileDlgDefaultViewMode = devDept.Controls.Wpf.NativeMethods.FolderViewMode.Title;
            // Lets the dialog's add-on show the current y-axis-up choice when it is created.
            f.OnChildWndCreated += this.ImportFileDialog1_OnChildWndCreated;

            if (f.ShowDialog() == true)
            {
                // Determine the YAxisUp flag from user selection of the checkbox.
                _yAxisUp = ((devDept.Controls.Wpf.ImportFileAddOn)f.ChildWnd).YAxisUp;

                // Clear scene
                model1.Clear();
                // Reset rewinds every transform property to its neutral value and clears the file
                // name before the new read starts.
                Reset();

                ReadFileAsync reader = this.getReader(f.FileName);
                if(reader != null)
                {
                    model1.StartWork(reader);
                    model1.SetView(viewType.Top, true, model1.AnimateCamera);
                    // The name is set after StartWork; model1_WorkCompleted reads it to decide
                    // rotation, primitive type and scaling.
                    _file_name = f.FileName;
                }
            }
        }

        private void ImportFileDialog1_OnChildWndCreated(object control)
        {
            devDept.Controls.Wpf.ImportFileAddOn fileAddOn = control as devDept.Controls.Wpf.ImportFileAddOn;
            if (fileAddOn != null)
                fileAddOn.YAxisUp = this._yAxisUp; // If ASC end 3DS file is selected the y-axis is up.
        }

        /// <summary>
        /// Maps the extension, case-insensitive and without the dot, to a reader; e.g. "Tank.OBJ"
        /// gives ReadOBJ, and unknown extensions give null, so nothing is loaded.
        /// </summary>
        private ReadFileAsync getReader(string fileName)
        {
            // Get reader based on file extension
            string extension = System.IO.Path.GetExtension(fileName);
            if (extension != null)
            {
                extension = extension.TrimStart(new char[] { '.' }).ToLower();
                switch (extension)
                {
                    case "asc":
                        return new ReadASC(fileName);
                    case "stl":
                        return new ReadSTL(fileName);

                    case "obj":
                        return new ReadOBJ(fileName);

                    case "las":
                        return new ReadLAS(fileName, ReadLAS.formatType.all);

                    case "3ds":
                        return new Read3DS(fileName);
                }

            }
            return null;
        }

        /// <summary>
        /// Applies one transform to each entity not tagged "PrimitiveObject", so the marker keeps
        /// its size and place while the model moves under it, then regenerates and marks the model
        /// unsaved.
        /// </summary>
        private void Transform3DModel(Transformation t)
        {
            if (t == _identity)
                return;
            foreach (Entity i in model1.Entities)
            {
                if (i.EntityData == null ||
                    !i.EntityData.Equals("PrimitiveObject"))
                {
                    i.TransformBy(t);
                    i.RegenMode = regenType.RegenAndCompile;
                }
            }
            model1.Entities.Regen();
            model1.Invalidate();
            this.IsNeedSave = true;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// During a drag only the final value counts; clicks and keyboard steps apply at once.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_dragStarted)
            {
                SetPitchYawRollBySlider(sender, e.NewValue);
            }
        }

        private void slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _dragStarted = true;
        }

        /// <summary>
        /// Applies the value reached at the end of a drag in one step.
        /// </summary>
        private void slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _dragStarted = false;
            Slider slider = sender as Slider;
            if (slider != null)
                SetPitchYawRollBySlider(sender, slider.Value);
        }

        private void SetPitchYawRollBySlider(object sender, double new_value)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                // The slider is recognised by its XAML name; any other slider only sets the dirty
                // flag.
                if (slider.Name == "pitch_slider")
                    Pitch = new_value;
                else if (slider.Name == "yaw_slider")
                    Yaw = new_value;
                else if (slider.Name == "roll_slider")
                    Roll = new_value;
                this.IsNeedSave = true;
            }
        }

        /// <summary>
        /// Undoes the current offset, measures the model, then moves its XY center to the origin
        /// and its lowest point to Z 0.
        /// </summary>
        private void AutoOffset_Button_Click(object sender, RoutedEventArgs e)
        {
            Transform3DModel(new Translation(-this._OffsetX, -this._OffsetY, -this._OffsetZ));

            // The fields are zeroed directly because the geometry was already moved back above;
            // the setters below then shift from 0.
            this._OffsetZ = this._OffsetY = this._OffsetX = 0;
            Point3D min = null, max = null;
            foreach (Entity ent in model1.Entities)
            {
                // The marker is excluded so only the model's own bounds count.
                if (ent.EntityData != null &&
                    ent.EntityData.Equals("PrimitiveObject"))
                    continue;
                var ent_BoxMin = ent.BoxMin;
                var ent_BoxMax = ent.BoxMax;
                if (min == null)
                {
                    min = new Point3D(ent_BoxMin.X, ent_BoxMin.Y, ent_BoxMin.Z);
                    max = new Point3D(ent_BoxMax.X, ent_BoxMax.Y, ent_BoxMax.Z);
                }
                else
                {
                    min.X = Math.Min(min.X, ent_BoxMin.X);
                    min.Y = Math.Min(min.Y, ent_BoxMin.Y);
                    min.Z = Math.Min(min.Z, ent_BoxMin.Z);
                    max.X = Math.Max(max.X, ent_BoxMax.X);
                    max.Y = Math.Max(max.Y, ent_BoxMax.Y);
                    max.Z = Math.Max(max.Z, ent_BoxMax.Z);
                }
            }
            if (min != null)
            {
                Point3D center = new Point3D((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);

                // E.g. a box from X 2 to 6 has center 4, so OffsetX becomes -4 and the model moves
                // 4 units toward the origin.
                this.OffsetX = -center.X;
                this.OffsetY = -center.Y;
                this.OffsetZ = -min.Z;
                this.IsNeedSave = true;
            }
        }

        /// <summary>
        /// The transform setters run in order, so entities still present are moved back by each
        /// stored amount; after model1.Clear there are none to move.
        /// </summary>
        private void Reset()
        {
            model1.Reset();
            this.Scale = 1;
            this.OffsetX = 0;
            this.OffsetY = 0;
            this.OffsetZ = 0;
            this.Pitch = 0;
            this.Yaw = 0;
            this.Roll = 0;
            this.CylinderR = 0;
            this.CylinderH = 0;
            IsNeedSave = false;
            _file_name = "";
            // Forces 3D mode only when the flag disagrees with what the camera rotation implies.
            if (this.Is2DView != Is2DViewFromRotation())
            {
                Set3DView();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            model1.LinkButtonInstrument(MapSelectedInstrument.Scale, this.btnMapScale);
            model1.LinkButtonInstrument(MapSelectedInstrument.North, this.btnMapOrientationNorth);
            btn2D.ToolTipText = telrara.Properties.Resources.Is2DView;
            // Choosing index 0 raises SelectionChanged, which builds the first primitive.
            cbOrientation.SelectedIndex = 0;
        }

        private void btnMapScale_Click(object sender, RoutedEventArgs e)
        {
            model1.SelectInstrument(MapSelectedInstrument.Scale, this.btnMapScale.IsChecked.GetValueOrDefault());
        }

        private void btnMapOrientationNorth_Click(object sender, RoutedEventArgs e)
        {
            model1.SelectInstrument(MapSelectedInstrument.North, this.btnMapOrientationNorth.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Shows the R/H panel only for the vertical cylinder; the _is_update_ui guard keeps the
        /// button update from causing tree-driven loads.
        /// </summary>
        private void UpdateUI()
        {
            this._is_update_ui = true;
            grid_CylinderRHProperties.Visibility = SelectedPrimitiveObject?.Content is CVerticalCylinderPrimitiveObject ? Visibility.Visible : Visibility.Collapsed;
            UpdateBtnDeleteFromLibrary();
            this._is_update_ui = false;
            UpdateUIWindowTitle();

            // The model's folder decides the panels: Other hides the geometry panel, Apparates
            // hides the empty option and switches away from it, anything else shows both.
            bool is_Other_type = System.IO.File.Exists(_file_name) &&
                        Library3DModelsPathHelper.Other == System.IO.Path.GetDirectoryName(_file_name);
            bool is_Apparates_type = System.IO.File.Exists(_file_name) &&
                        Library3DModelsPathHelper.Apparates == System.IO.Path.GetDirectoryName(_file_name);

            if (is_Other_type)
            {
                grid_Geometry.Visibility = Visibility.Hidden;
            }
            else if (is_Apparates_type)
            {
                ComboBoxItem empty_item = PrimitiveObjects.Find(o => o.Content.GetType() == typeof(CEmptyPrimitiveObject));
                empty_item.Visibility = Visibility.Collapsed;
                if (empty_item.IsSelected)
                    SelectedPrimitiveObject = PrimitiveObjects[0];
                grid_Geometry.Visibility = Visibility.Visible;
            }

            else
            {
                ComboBoxItem empty_item = PrimitiveObjects.Find(o => o.Content.GetType() == typeof(CEmptyPrimitiveObject));
                empty_item.Visibility = Visibility.Visible;
                grid_Geometry.Visibility = Visibility.Visible;
            }
            RaisePropertyChanged("SelectedPrimitiveObject");
        }

        private void UpdateBtnDeleteFromLibrary()
        {
            // Enabled only when the tree selection maps to an existing library file.
            btnDeleteFromLibrary.IsEnabled = File.Exists(FileNameSelectedLibrary);
        }

        /// <summary>
        /// Maps the selected file node to a path in its group's folder; a group node, no selection
        /// or a missing folder gives an empty string.
        /// </summary>
        private string FileNameSelectedLibrary
        {
            get
            {
                string result = string.Empty;
                var item = trvFileList.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    var node = item.Parent as TreeViewItem;
                    if (node != null)
                    {
                        DirectoryInfo di = null;
                        if (node == this._tvi_apparates)
                            di = new DirectoryInfo(Library3DModelsPathHelper.Apparates);
                        else if (node == this._tvi_other)
                            di = new DirectoryInfo(Library3DModelsPathHelper.Other);
                        if (di != null && di.Exists)
                            result = Path.Combine(di.FullName, item.Header.ToString());
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Shows the file name with a "*" when unsaved, or only the window title when no file is
        /// open.
        /// </summary>
        private void UpdateUIWindowTitle()
        {
            if (String.IsNullOrEmpty(_file_name))
                Title = telrara.Properties.Resources.ResourceManager.GetString("Import3DModel");
            else
                Title = _file_name + (IsNeedSave ? "*" : "") + " - " + telrara.Properties.Resources.ResourceManager.GetString("Import3DModel");
        }

        private void cbOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateSimpleGeometry();
        }

        /// <summary>
        /// Reloads the current file from disk and keeps the user's cylinder size across Reset; a
        /// later re-detection after the reload may still overwrite it.
        /// </summary>
        private void Reset_Button_Click(object sender, RoutedEventArgs e)
        {
            string tmp = _file_name;

            double r = this.CylinderR;
            double h = this.CylinderH;

            Reset();

            SetProperty(ref this._CylinderR, r, "CylinderR");
            SetProperty(ref this._CylinderH, h, "CylinderH");
            RaisePropertyChanged("CylinderD");

            ReadFileAsync reader = this.getReader(tmp);
            if (reader != null)
            {
                model1.StartWork(reader);
                model1.SetView(viewType.Top, true, model1.AnimateCamera);
                _file_name = tmp;
            }
        }

        /// <summary>
        /// Zeroes R and H so FindSupportObjectGeometry measures them again, removes the old marker,
        /// then draws a new one.
        /// </summary>
        private void ResetGeometry_Button_Click(object sender, RoutedEventArgs e)
        {
            this._CylinderR = 0;
            this._CylinderH = 0;
            ((IPrimitiveObject)SelectedPrimitiveObject.Content).DisposeAndRemove();
            FindSupportObjectGeometry();
            UpdateSimpleGeometry();
        }

        private void trvFileList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateBtnDeleteFromLibrary();
            // Selections made by code are ignored, as are clicks on group nodes and on the file
            // already open.
            if (this._is_update_ui)
                return;
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item == this._tvi_apparates || item == this._tvi_other)
                return;
            string fileName = FileNameSelectedLibrary;
            if (this._file_name != fileName && File.Exists(fileName))
            {
                model1.Clear();
                Reset();
                ReadFileAsync reader = this.getReader(fileName);
                if (reader != null)
                {
                    model1.StartWork(reader);
                    model1.SetView(viewType.Top, true, model1.AnimateCamera);
                    _file_name = fileName;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel keeps the window open; Yes waits for the asynchronous save before closing; No
        /// closes without saving.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            if (IsNeedSave &&
                this.model1.Entities.Count > 0)
            {
                var res = MessageBox.Show(telrara.Properties.Resources.ProjectWasChanged, "", MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Cancel)
                    e.Cancel = true;
                else if (res == MessageBoxResult.Yes)
                {
                    TrySaveToFile(this._file_name);
                    while (model1.IsBusy)
                        telrara.Helpers.ThreadHelper.DoEvents();
                }
            }
        }

        private void btnDeleteFromLibrary_Click(object sender, RoutedEventArgs e)
        {
            DeleteFromLibrary();
        }

        /// <summary>
        /// Deletes the OBJ, a same-named .mtl beside it and a same-named folder with all its
        /// contents.
        /// </summary>
        private void DeleteFromLibrary()
        {
            string fileName = FileNameSelectedLibrary;
            if (File.Exists(fileName))
            {
                if (MessageBox.Show("Удалить файл?" + System.Environment.NewLine + fileName, "Предупреждение", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    File.Delete(fileName);
                    string fileNameMaterial = Path.ChangeExtension(fileName, "mtl");
                    if (File.Exists(fileNameMaterial))
                        File.Delete(fileNameMaterial);
                    string directory_name = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
                    if (Directory.Exists(directory_name))
                        Directory.Delete(directory_name, true);

                    TreeViewItem item = trvFileList.SelectedItem as TreeViewItem;
                    if (item != null)
                    {
                        TreeViewItem node = item.Parent as TreeViewItem;
                        if (node != null)
                        {
                            // Selecting the group node first moves the selection off the item
                            // before it is removed from the tree.
                            node.IsSelected = true;
                            node.Items.Remove(item);
                        }
                    }
                }
            }
        }


        private void btn2D_Click(object sender, EventArgs e)
        {
            Set2D3DView();
        }

        /// <summary>
        /// Flips the mode and applies it: 2D uses an orthographic front view without rotation or
        /// view cube, 3D restores both and perspective. Errors from the animated SetView are
        /// swallowed.
        /// </summary>
        private void Set2D3DView()
        {
            this.Is2DView = !this.Is2DView;
            if (this.Is2DView)
            {
                model1.Rotate.Enabled = false;
                model1.GetViewCubeIcon().Visible = false;
                var cam = model1.Camera;
                if (cam.ProjectionMode != devDept.Graphics.projectionType.Orthographic)
                    cam.ProjectionMode = devDept.Graphics.projectionType.Orthographic;
                model1.AdjustNearAndFarPlanes();
                try
                {
                    model1.SetView(viewType.Front, false, model1.AnimateCamera);
                }
                catch
                {
                }
            }
            else
            {
                model1.Rotate.Enabled = true;
                model1.GetViewCubeIcon().Visible = true;
                if (model1.Camera.ProjectionMode != devDept.Graphics.projectionType.Perspective)
                    model1.Camera.ProjectionMode = devDept.Graphics.projectionType.Perspective;
            }

            btn2D.Pushed = this.Is2DView;
            model1.Invalidate();
        }

        private void HomeToolBarButton_Click(object sender, EventArgs e)
        {
            Set3DView();
        }

        /// <summary>
        /// True when all four camera quaternion components are equal within 1e-5, e.g. 0.5, 0.5,
        /// 0.5, 0.5.
        /// </summary>
        bool Is2DViewFromRotation()
        {
            double eps = 0.00001;
            var rot = model1.Camera.Rotation;
            return Math.Abs(rot.X - rot.Y) < eps && Math.Abs(rot.X - rot.Z) < eps && Math.Abs(rot.X - rot.W) < eps;
        }

        private void Set3DView()
        {
            // Set to true so the toggle in Set2D3DView always lands on 3D.
            this.Is2DView = true;
            Set2D3DView();
        }

        #endregion Внутренние методы класса
    }
}

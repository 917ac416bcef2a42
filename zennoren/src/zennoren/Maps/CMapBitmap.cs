/*
 * Shows a map bitmap as a flat Eyeshot Picture in the scene, sized by meters per pixel and placed
 * by a translation and a rotation about Z. The bitmap and placement live in fields bound to
 * properties registered in initialize, and a Url change, ChangeScale or OnGeometryChange all end
 * in UpdateEntities. That rebuilds the picture (dispose old, create new, add to model), reapplies
 * map visibility when this object or a group holding it is under the cursor, and may broadcast
 * ModelChanged. initialize must run before SetMapBitmap or GetMapBitmap, because both go through
 * the bitmap property it creates.
 */
using System;
using System.Drawing;
using telrara.Objects;
using telrara.Buses;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.Objects.Properties;

namespace zennoren.Maps
{
  public abstract class CMapBitmap : CObject, IMapInterface, IGraphicObject
  {
    /// <summary>
    /// Each of these fields is registered by its name as a string in initialize, so renaming one
    /// means changing that string too.
    /// </summary>
    protected Bitmap _MapBitmap = null;
    protected string _Url = "";
    protected Vector3D _translate = new Vector3D();
    protected double _rotation = 0;

    /// <summary>
    /// Created in initialize; until then it is null and SetMapBitmap or GetMapBitmap would fail.
    /// </summary>
    private CDrawingBitmapProperty MapBitmapProperty;

    protected double _latitude;
    protected double _longitude;
    protected double _zoom;
    protected double _metersPerPixel;

    #region Реализация CObject

    /// <summary>
    /// Registers the visible Url picker in the 02_Map category plus hidden properties for the
    /// bitmap, geolocation and placement; both handlers attached to Url end in UpdateEntities.
    /// </summary>
    public override void initialize()
    {
      base.initialize();

      CMapBrowserProperty CUrl
        = new CMapBrowserProperty("Url", this, "_Url");

      CUrl.Category = "02_Map";
      CUrl.DisplayName = "Выбрать подложку";

      CUrl.setOnChange(OnBitmapPathChange);

      addProperty(CUrl);

      MapBitmapProperty
        = new CDrawingBitmapProperty("MapBitmap", this, "_MapBitmap");
      MapBitmapProperty.IsVisible = false;

      CUrl.setOnChange(MapBitmapPropertyChange);

      addProperty(MapBitmapProperty);


      // IsVisible is false for these, so they exist as properties but are not shown for editing.
      addProperty(new CDoubleProperty("Latitude", this, "_latitude") { IsVisible = false });
      addProperty(new CDoubleProperty("Longitude", this, "_longitude") { IsVisible = false });
      addProperty(new CDoubleProperty("Zoom", this, "_zoom") { IsVisible = false });
      addProperty(new CDoubleProperty("MetersPerPixel", this, "_metersPerPixel") { IsVisible = false });

      addProperty(new CVector3DProperty("Translate", this, "_translate") { IsVisible = false });
      addProperty(new CDoubleProperty("Rotation", this, "_rotation") { IsVisible = false });
    }

    public override void afterLoad()
    {
      base.afterLoad();
    }

    protected virtual void OnBitmapPathChange(object obj = null)
    {
      UpdateEntities();
    }

    protected virtual void MapBitmapPropertyChange(
      object obj
      )
    {
      UpdateEntities();
    }

    /// <summary>
    /// Multiplies the stored resolution and rebuilds; e.g. scale 2 turns 0.5 into 1.0 meters per
    /// pixel, doubling the drawn width and height.
    /// </summary>
    public virtual void ChangeScale(double scale)
    {
      MetersPerPixel *= scale;
      UpdateEntities();
    }

    #endregion

    #region Реализация интерфейса IMapInterface

    public string ScreenshotCaption => getDefaultName();

    public void SetMapBitmap(
      Bitmap bitmap
      )
    {
      MapBitmapProperty.setValue(bitmap);
    }

    public Bitmap GetMapBitmap()
    {
      return MapBitmapProperty.getValue();
    }

    public double Latitude { get => _latitude; set => _latitude = value; }
    public double Longitude { get => _longitude; set => _longitude = value; }
    public double Zoom { get => _zoom; set => _zoom = value; }

    public double MetersPerPixel { get => _metersPerPixel; set => _metersPerPixel = value; }
    public Vector3D Translate
    {
      get => _translate;
      set
      {
        _translate = value;
      }
    }
    public double Rotation
    {
      get => _rotation;
      set
      {
        _rotation = value;
      }
    }
    public Entity GetEntity()
    {
      return null;
    }

    #endregion

    protected Picture _picture_entity = null;

    protected CMapBitmap()
    {
    }

    /// <summary>
    /// Clearing first disposes and removes the previous picture so only one stays in the model;
    /// AddToScene does nothing when CreateEntity built none.
    /// </summary>
    protected void RecreateEntity()
    {
      ClearEntity();
      CreateEntity();
      AddToScene();
    }

    public bool IsMapExist()
    {
      return _MapBitmap != null;
    }

    public virtual void ClearEntity()
    {
      EyeShotEntityHelper.DisposeAndRemove(_picture_entity);
      _picture_entity = null;
    }

    private void CreateEntity()
    {
      var property = getProperty<CMapBrowserProperty>();

      // Without a CMapBrowserProperty or a bitmap no picture is made, and _picture_entity stays
      // null after ClearEntity.
      if (property != null && IsMapExist())
      {
        double scale = 1.0;
        var imgMarginX = 0.0;
        var imgMarginY = 0.0;

        var sourceWidth = 200d;
        var sourceHeight = 200d;

        // нужно установить MetersPerPixel. Если его не задали, пытаемся вычислить на основе grid'a
        if (MetersPerPixel <= 0)
        {
          // Fits the longer image side to the grid width: a grid from -500 to 500 and a 2000×1000
          // bitmap give 1000 / 2000 = 0.5 m per pixel, which is stored and reused by later
          // rebuilds.
          var maxDim = Math.Max(_MapBitmap.Size.Width, _MapBitmap.Size.Height);

          var grid = EyeShotEntityHelper.GetGrid();
          MetersPerPixel = ((grid.Max.X - grid.Min.X) / maxDim);
        }

        sourceWidth = MetersPerPixel * _MapBitmap.Size.Width;
        sourceHeight = MetersPerPixel * _MapBitmap.Size.Height;

        // scale is 1.0 here, so the else branch runs and the margins are half the size, centering
        // the picture on the origin; e.g. 0.5 m/px and 2000×1000 px give 1000×500 with offset
        // (-500, -250).
        if (scale < 1)
        {
          imgMarginX = - (sourceWidth / 2) * scale;
          imgMarginY = - (sourceHeight / 2);
          sourceWidth *= scale;
          sourceHeight *= 1;
        }
        else
        {
          imgMarginX = - (sourceWidth / 2);
          imgMarginY = - (sourceHeight / 2) / scale;
          sourceWidth *= 1;
          sourceHeight /= scale;
        }

        // Applied right to left: shift by the margins to center the picture, rotate about Z by
        // Rotation, then move to Translate with GetTranslateZ added to Z.
        Transformation transform = new Translation(Translate + new Vector3D(0, 0, GetTranslateZ()))
             * new Rotation(Rotation, Vector3D.AxisZ)
             * new Translation(imgMarginX, imgMarginY, 0);

        _picture_entity = new Picture(Plane.XY, sourceWidth, sourceHeight, _MapBitmap, true);
        _picture_entity.TransformBy(transform);
        _picture_entity.DrawEdge = false;
        _picture_entity.Lighted = false;
        _picture_entity.Selectable = false;
        _picture_entity.EntityData = this;
      }
    }

    /// <summary>
    /// Default height of the picture plane, just below Z = 0; subclasses may override it.
    /// </summary>
    public virtual double GetTranslateZ()
    {
      return -0.001;
    }

    /// <summary>
    /// Rebuilds, then calls SetSelectedEntity only when the cursor holds this object or a
    /// CGroupObject containing it; ModelChanged is sent only while IsChangeNotificationEnabled.
    /// </summary>
    public virtual void UpdateEntities()
    {
      RecreateEntity();

      //синхронизируем выделение, только если этот объект и выделен, или входит в выделенную группу
      bool selected =
        ReferenceEquals(_model.Cursor.Object, this)
        || (_model.Cursor.Object is CGroupObject group && Array.Find(group.getObjects(), o => ReferenceEquals(o, this)) != null);
      if (selected)
        SetSelectedEntity(true);

      if (IsChangeNotificationEnabled)
        telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
    }

    private void AddToScene()
    {
      Entity entity = _picture_entity;
      if (entity == null)
        return;

      EyeShotEntityHelper.AddToModel(entity);
    }

    public virtual void SetSelectedEntity(bool selected)
    {
      // по дефолту выводим подложку, только если выставлено отображение карт
      if (_picture_entity == null)
        return;

      // Visibility is MapVisible from ConfigBus (default true) and a bitmap being present; the
      // model is touched only when this differs from the picture's current Visible, so repeat
      // calls add or remove nothing.
      bool visible = ConfigBus.getParameter<bool>("MapVisible", true) && IsMapExist();

      if (_picture_entity.Visible != visible)
      {
        if (visible)
          EyeShotEntityHelper.TryAddToModel(_picture_entity);
        else
          EyeShotEntityHelper.TryRemoveFromModel(_picture_entity);

        _picture_entity.Visible = visible;
      }
    }

    public void OnGeometryChange()
    {
      UpdateEntities();
    }
  }
}

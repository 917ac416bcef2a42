/*
 * A civilian building zone that extrudes its vertex outline into walls of a set height and can
 * also show a chosen .obj model. Changes to height, model location or model orientation go through
 * OnGeometryChange, which rebuilds the polygon and then the scene entities. Changes to the model
 * or the colour flag rebuild the entities directly and then send redraw messages. Each rebuild
 * clears the old entities, creates the walls inside a block that a BlockReference points to,
 * restores the selection and adds both to the model. For calculation, the outline gives the
 * calculation points; outside fast mode, offset rings add display points and an outer loop.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telrara.Buses;
using telrara.Objects;

namespace zennoren.Objects.Zones
{
  /// <summary>
  /// Гражданское здание.
  /// </summary>
  public class CCivilianBuilding : CCivilianPolygonZone, ICivilianBuilding
  {
    /// <summary>
    /// Графические примитивы, отображающие 3D-модель.
    /// </summary>
    private Entity _wallsEntity;

    /// <summary>
    /// 3D модель, о которой говориться в свойстве <see cref="_Override3DModel"/>, загружена.
    /// </summary>
    private bool _exist3DModel;

    /// <summary>
    /// Высота стен.
    /// </summary>
    protected double _Height = 4;

    /// <inheritdoc />
    public override void initialize()
    {
      base.initialize();

      // Height is kept between 1 and 100 metres. Any change rebuilds the geometry, while a change
      // made by the user also invalidates the viewport layout.
      addProperty(new CDoubleProperty("Height", this, "_Height")
      {
        DisplayName = zennoren.Properties.Resources.Height,
        Category = "10_Calc",
        isInReport = true,
        Format = "0.##",
        MeasureUnit = telrara.Properties.Resources.muMeter,
        MinValue = 1,
        MaxValue = 100,
        OnChange = (_) => { OnGeometryChange(); },
        OnChangedByUser = (_) => { MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE); }
      });

      // The choices are the *.obj files in the "Other" subfolder of Library3DModelsFolder, plus
      // two fixed entries. The folder is read from ConfigBus, falling back to the ParameterBus
      // value.
      addProperty(new CComboBoxFileListProperty("Override3DModel", this, "_Override3DModel")
      {
        DisplayName = "Модель 3D",
        Category = "01_3DModelAndColor",
        Order = 1,
        WidthEditField = 150,
        Path = Path.Combine(ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Other"),
        SearchPattern = "*.obj",
        StaticValues = new List<string> { telrara.Properties.Resources.NoValue, telrara.Properties.Resources.Default },
        OnChangedByUser = (_) =>
        {
          // Entities are rebuilt before the messages are sent, so the redraw and selection updates
          // see the new block.
          UpdateEntities();
          MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
          MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
          MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, this);
          MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY);
        }
      });

      // The field starts at the NoValue entry of the list.
      _Override3DModel = telrara.Properties.Resources.NoValue;

      // This flag only has an effect in AddToScene, where the block gets the zone colour when a
      // model is also loaded.
      addProperty(new CBoolProperty("Override3DModelColor", this, "_Override3DModelColor")
      {
        DisplayName = "Применить цвет к 3D Модели",
        Category = "01_3DModelAndColor",
        Order = 2,
        OnChangedByUser = (_) =>
        {
          UpdateEntities();
          MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
          MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
          MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, this);
          MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY);
        }
      });

      // The location and orientation are hidden from the grid. Changing either one rebuilds the
      // geometry, and only the location is marked as affecting the result.
      addProperty(new Properties.CPoint3DProperty("Location3DModel", this, "_Location3DModel")
      {
        IsVisible = false,
        isAffectsTheResult = true,
        OnChange = (_) => OnGeometryChange()
      });

      addProperty(new CDoubleProperty("Orientation3DModel", this, "_Orientation3DModel")
      {
        IsVisible = false,
        OnChange = (_) => OnGeometryChange()
      });
    }

    /// <inheritdoc />
    public override void afterLoad()
    {
      base.afterLoad();

      // Rebuilds Polygon from the loaded vertices so that it exists before any entities or
      // calculations use it.
      CreatePolygon();
    }

    /// <inheritdoc />
    public override void Destroy()
    {
      // The walls entity is released here because it is held only by this class and not by the
      // base.
      _wallsEntity?.DisposeAndRemove();
      _wallsEntity = null;

      base.Destroy();
    }

    /// <summary>
    /// Высота стен.
    /// </summary>
    public double Height
    {
      get { return _Height; }
      set { setPropertyValue("Height", value); }
    }

    /// <inheritdoc />
    /// <remarks>Полигон этого здания имеет только внешние участки.</remarks>
    public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
    {
      // Each outline point is added to the mesh. The returned indices go into a set, so repeated
      // indices collapse into one.
      CalcPoints = new HashSet<int>(new Utils.PointsEnumerable(Polygon).Select(p => calcMesh.AddPoint(p)));
      PointsForEntity.UnionWith(CalcPoints);

      // Fast mode keeps only the outline points and leaves OuterLoop unchanged.
      if (!ParameterBus.getParameter<bool>("CalculationFast"))
      {
        // Rings offset by -0.6 and +0.6 on either side of the outline add display points only, not
        // calculation points.
        Utils.GetOffsetPolygonPoints(Polygon, -0.6, 1).ToList().ForEach(p =>
        {
          PointsForEntity.Add(calcMesh.AddPoint(p));
        });

        Utils.GetOffsetPolygonPoints(Polygon, 0.6, 1).ToList().ForEach(p =>
        {
          PointsForEntity.Add(calcMesh.AddPoint(p));
        });

        // A ring offset by 2 becomes OuterLoop and is also added to the display points.
        OuterLoop = new HashSet<int>(Utils.GetOffsetPolygonPoints(Polygon, 2, 3).Select(p => calcMesh.AddPoint(p)));
        PointsForEntity.UnionWith(OuterLoop);
      }
    }

    /// <inheritdoc />
    public override string getDefaultName()
    {
      return zennoren.Properties.Resources.CivilianBuilding;
    }

    /// <inheritdoc />
    public override string ImageName => "CivilianBuilding.png";

    /// <inheritdoc />
    public override void OnGeometryChange()
    {
      CreatePolygon();
      UpdateEntities();
    }

    /// <inheritdoc />
    private void RecreateEntity()
    {
      // The selection state has to be read before ClearEntity sets _entity to null.
      var wasSelected = _entity != null && _entity.Selected;
      ClearEntity();
      CreateEntity();
      if (wasSelected)
        SetSelectedEntity(wasSelected);

      AddToScene();
    }

    /// <inheritdoc />
    public override void ClearEntity()
    {
      base.ClearEntity();

      _wallsEntity?.DisposeAndRemove();
      _block?.DisposeAndRemove();
      _entity?.DisposeAndRemove();

      _wallsEntity = null;
      _block = null;
      _entity = null;

      // Polygon is cleared here and is built again by CreateEntity, so it stays null if entity
      // creation stops early.
      Polygon = null;
    }

    /// <inheritdoc />
    private void CreateEntity()
    {
      // Null vertices or a NaN height leave every entity null, and AddToScene then adds nothing.
      if (_Vertices == null)
        return;
      if (Double.IsNaN(Height))
        return;

      _Square = Utility.PolygonArea(_Vertices);

      // EntityData links the walls, and later the reference, back to this zone.
      _wallsEntity = EyeShotEntityHelper.CreatePolygon3D(_Vertices, Height);
      _wallsEntity.EntityData = this;

      // The block is named by getId, and the reference finds it through that name.
      _block = new Block(getId());
      _block.Entities.Add(_wallsEntity);
      _entity = new BlockReference(_block.Name) { EntityData = this };

      CreatePolygon();

      // The result of loading the model is stored in _exist3DModel, which UpdateVisible and
      // AddToScene use later.
      if (IsDrawOverride3DModel)
        _exist3DModel = CreateOverride3DModel();
    }

    /// <inheritdoc />
    public override void UpdateEntities()
    {
      RecreateEntity();
    }

    /// <inheritdoc />
    private void AddToScene()
    {
      if (_entity == null)
        return;

      UpdateVisible();
      UpdateColor();

      if (_block != null)
      {
        // The block gets the zone colour only when a model is loaded and the colour flag is set;
        // otherwise it keeps its own colours.
        if (_exist3DModel && _Override3DModelColor)
          EyeShotEntityHelper.AddToModel(_block, Color, true);
        else
          EyeShotEntityHelper.AddToModel(_block);
      }

      EyeShotEntityHelper.AddToModel(_entity);
    }

    /// <inheritdoc />
    private void UpdateColor()
    {
      // The walls use the zone colour with transparency applied, not the raw Color.
      var c = zennoren.BaseClasses.IGraphicObjectExtentions.TransparencyColor(this, Color);
      if (_wallsEntity != null)
        _wallsEntity.Color = c;
    }

    /// <inheritdoc />
    public override void SetSelectedEntity(bool selected)
    {
      // Visibility and colour are refreshed before the base applies the selection state.
      UpdateVisible();
      UpdateColor();

      base.SetSelectedEntity(selected);
    }

    /// <inheritdoc />
    private void UpdateVisible()
    {
      if (_wallsEntity == null)
        return;

      // The walls show when no model is loaded. When a model is loaded, they show only if the
      // ShowHide3DModelPrimitive setting is true, which is its default.
      var visible = !_exist3DModel || ConfigBus.getParameter("ShowHide3DModelPrimitive", true);

      _wallsEntity.Visible = visible;
    }
  }
}

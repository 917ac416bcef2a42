/*
 * An abstract base for risk zones. Each zone keeps index sets into the factory's calculation mesh:
 * its calculation points, the points it is drawn with, and a boundary loop. Calculation runs the
 * children first, then merges their point sets into this zone's. A risk field built from the zones
 * manager's values is created only when the zone is first shown selected. The class can also load
 * an override 3D model into the zone's block.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Zones;
using zennoren.Model3D;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static zennoren.Utils;
using zennoren.Objects.People;

namespace zennoren.Objects.Zones
{
	public abstract class CZone : CObject, IZone, IImagedObject
	{

		/// <summary>
		/// Mesh point indices whose risk values make up the drawn field. The set grows by union
		/// with the children's sets and is emptied by Clear.
		/// </summary>
		public HashSet<int> PointsForEntity
        {
			get;
			private set;
        } = new HashSet<int>();

		public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

		public HashSet<int> OuterLoop { get; protected set; } = new HashSet<int>();

		protected bool IsDrawOverride3DModel { get; set; } = true;

		#region private fields

		protected string _Description = "";
        protected int _Color;
		protected devDept.Eyeshot.Block _block;
		protected Entity _entity;
		protected int _order = -1;
		protected bool _Override3DModelColor = false;
		protected string _Override3DModel = "---";
		protected Point3D _Location3DModel = new Point3D();
		protected double _Orientation3DModel = 0;

		#endregion

		#region public propertys

		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				setPropertyValue(nameof(Description), value);
			}
		}

		public virtual string PeopleZoneDistributionClassName => nameof(CPeopleZoneDistribution);

		public Color Color
		{
			get
			{
				return telrara.Helpers.ColorHelper.ToColorSDC(_Color);
			}
			set
			{
				setPropertyValue(nameof(Color), value.ToArgb());
			}
		}

		public int Order
		{
			get { return _order; }
			set { _order = value; }
		}

		public Point3D Location3DModel
		{
			get
			{
				return _Location3DModel;
			}
			set
			{
				// Writes are ignored unless a subclass has registered a Location3DModel property.
				if (getProperty(nameof(Location3DModel)) != null)
				{
					setPropertyValue(nameof(Location3DModel), value);
				}
			}
		}

		public double Orientation3DModel
		{
			get
			{
				return _Orientation3DModel;
			}
			set
			{
				if (getProperty(nameof(Orientation3DModel)) != null)
				{
					setPropertyValue(nameof(Orientation3DModel), value);
				}
			}
		}

		#endregion

		public override void initialize()
		{
			base.initialize();

			var prop_name = getProperty(nameof(Name));
			// A rename by the user requests a document change and broadcasts the property change,
			// but only while change notifications are enabled.
			prop_name?.setOnChangedByUser(x=> 
			{
				if (IsChangeNotificationEnabled)
				{
					MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.DOCUMENT_CHANGE_REQUEST);
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
				}
			});

			CStringProperty prop_description = new CStringProperty(nameof(Description), this, nameof(_Description))
			{
				DisplayName = Resources.Description,
				Category = "00_Identification",
				MinWidthEditField = 200,
				AcceptsReturn = true
			};
			addProperty(prop_description);

			CColorProperty prop_color = new CColorProperty(nameof(Color), this, nameof(_Color))
			{
				DisplayName = telrara.Properties.Resources.Color,
				Category = "01_3DModelAndColor",
				Order = 3
			};
			prop_color.OnChange = _ => OnGeometryChange();
			addProperty(prop_color);

			// The stored color is set after registration, with the default taken from
			// Utils.GetObjectColorARGB for this object.
			_Color = Utils.GetObjectColorARGB(this);

			CIntProperty prop_order = new CIntProperty(nameof(Order), this, nameof(_order))
			{
				Category = nameof(Order),
				DisplayName = nameof(Order),
				IsVisible = false
			};
			addProperty(prop_order);
		}

        public override void Destroy()
		{
			ClearEntity();

			Clear();

			_entity?.DisposeAndRemove();
			_entity = null;

			base.Destroy();
		}

        public override bool isCreatable()
		{
			return true;
		}

        #region ICalculatingObject Members

        public virtual string ImageName => "Territory.png";

		public virtual void ClearEntity()
		{

		}

		public virtual void UpdateEntities()
		{
		}

		public virtual void Clear()
		{
			// FieldPoints is disposed but the same instance is kept. The index sets are emptied
			// rather than replaced, and CalcPoints stays null until PrepareCalculationPoints sets
			// it.
			FieldPoints.Dispose();

			OuterLoop?.Clear();
			CalcPoints?.Clear();
			PointsForEntity?.Clear();


			this.ClearChilds(this);
		}

		public HashSet<int> CalcPoints { get; protected set; }
		public abstract Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken);

		/// <summary>
		/// Children are calculated first because CalculateAfterChilds merges their finished
		/// PointsForEntity sets into this one.
		/// </summary>
		public virtual async Task Calculate(CancellationToken cancellationToken)
		{
			await this.CalculateChilds(this, cancellationToken);
			CalculateAfterChilds();
		}

		protected void CalculateAfterChilds()
		{
			getChildsCast<IZone>().ForEach((ch) =>
			{
				// Each IZone child is cast to IRiskObject, so a child that does not implement it
				// throws InvalidCastException.
				PointsForEntity.UnionWith(((IRiskObject)ch).PointsForEntity);
			});

		}

		protected void CreateFieldPoints()
		{
			// Mesh points come from the first CFactory in the model, while risk values come from
			// the ancestor zones manager.
			var riskValues = RiskValuesInPoints;

			var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;

			// Each field point takes X and Y from the mesh point and Z from the risk value at the
			// same index. RiskValuesInPoints therefore needs an entry for every index in
			// PointsForEntity and OuterLoop.
			var points3D = from i in PointsForEntity
											 let p = calcMeshPoints[i]
											 let v = riskValues[i]
											 select new Point3D(p.X, p.Y, v);
			var outerLoop = (from i in OuterLoop
											 let p = calcMeshPoints[i]
											 let v = riskValues[i]
											 select new Point3D(p.X, p.Y, v)).ToList();

			// The legend works in log10, so a risk of 1e-6 per year sits at level -6 and is
			// labelled as a power of ten.
			var legend = new ZennoRenLegend()
			{
				Title = Resources.PotentialRisk,
				Subtitle = telrara.Properties.Resources.muPerYear,
				ValueConverter = v => Math.Log10(v),
				LegendRanges_key = "PotentialRiskLegendRanges",
				LevelToStringConverter = level => CCommonFunctions.ToPowerOfTenString((int)level),
				IsSmooth_key = "IsPotentialRiskLegendSmooth",
				Visible = false
			};


			FieldPoints.AddRange(points3D);
			FieldPoints.OuterLoop = outerLoop;
			FieldPoints.Legend = legend;

			FieldPoints.UpdateEntities();
		}

		public List<double> RiskValuesInPoints => this.getObjectCast<CZonesManager>()?.RiskValuesInPoints;

		public virtual void SetSelectedEntity(bool selected)
		{
			if(_entity != null)
            {
				_entity.Selected = selected;
			}
			
			// The field is shown only for a selected zone and only while the IsRiskVisible
			// setting, true by default, allows it. It is built on first display and then reused
			// while it is non-empty.
			var fpVisible = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);
			if (fpVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
			{
				CreateFieldPoints();
			}
			FieldPoints.Visible = fpVisible;

		}

		public string ScreenshotCaption => getDefaultName();

		public Entity GetEntity() => _entity;

		/// <summary>
		/// Needs a block and an Override3DModel file-list property. Returns true only when a model
		/// file was loaded into _block, and that result also unlocks editing of
		/// Override3DModelColor.
		/// </summary>
		protected bool CreateOverride3DModel()
		{
			bool isCreate = false;

			if (_block != null)
			{
				var prop = getProperty("Override3DModel") as CComboBoxFileListProperty;
				if (prop != null)
				{
					var path = prop.Path;
					var override3DModel = _Override3DModel;
					// An empty value or the NoValue text means no override. A value without .obj
					// is replaced by the configured setting named after the type plus _3DModel.
					if (!string.IsNullOrEmpty(override3DModel) && override3DModel != telrara.Properties.Resources.NoValue)
					{
						//ищем файл с путём, заданным пользователем
						if (!override3DModel.Contains(".obj"))
						{
							//если файл модели не задан, берём модель из настроек
							override3DModel = ConfigBus.getParameter<string>(GetType().Name + "_3DModel", "");
						}

						// The file name is resolved against the property's folder, and nothing is
						// loaded if the file does not exist.
						var pathModel = Path.Combine(path, override3DModel);
						if (File.Exists(pathModel))
						{

							//загружаем модель
							Entity[] entities = null;
							Material[] materials = null;
							C3DModelManager.LoadModel(pathModel, ref entities, ref materials);

							//изменяем трансформацию и размещаем в блоке
							Transformation transform =
								new Translation(new
									Vector3D(_Location3DModel.X, _Location3DModel.Y, _Location3DModel.Z)) *
									new Rotation(Orientation3DModel, Vector3D.AxisZ);



							// Each loaded entity is placed by a translation to Location3DModel
							// combined with a rotation about Z by Orientation3DModel.
							foreach (var entity in entities)
							{
								_block.Entities.Add(entity);
								// This tag lets Get3DModel tell loaded model entities apart from
								// the other entities in the block.
								entity.EntityData = "3DMODEL";

								entity.TransformBy(transform);
							}

							//добавляем материал
							foreach (var mat in materials)
							{
								EyeShotEntityHelper.AddToModel(mat);
							}

							isCreate = true;

						}

					}
				}
			}

			//Устанавливаем возможность редактирования цветов
			getProperty("Override3DModelColor").IsReadOnly = !isCreate;

			return isCreate;
		}

		public List<Entity> Get3DModel()
		{
			var model = new List<Entity>();

			if(_block != null)
            {
				foreach (var entity in _block.Entities)
				{
					// Returns only entities tagged 3DMODEL; with no block, the list is empty.
					if(Equals(entity.EntityData, "3DMODEL"))
                    {
						model.Add(entity);
					}
				}
			}

			return model;
		}

		#region abstract methods

		public abstract void OnGeometryChange();

		#endregion

		#endregion
	}
}

/*
 * Defines a polyline result that samples potential risk along a user-drawn path and shows it both
 * as a chart and in the 3D scene. PrepareCalculationPoints adds points along the vertices to the
 * shared calculation mesh and keeps their indices. Calculate must run after that step, because it
 * reads the zones manager's per-point risk values by those indices. AddSeries plots the values
 * against position on a logarithmic risk axis, and SaveChartToPng exports the chart. Any change of
 * vertices or colour rebuilds the scene objects: a LinearPath inside a Block, placed through a
 * BlockReference that shares the object id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telrara.Buses;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;
using zennoren.Objects.Properties;
using zennoren.Properties;
using zennoren.Objects.Zones;
using zennoren.Objects.TreeEvents;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using System.Drawing;
using Nevron.GraphicsCore;
using Nevron.Dom;
using telrara.Helpers;
using zennoren.BaseClasses;

namespace zennoren.Objects.Results
{
	/// <summary>Линейный путь.</summary>
	public class CPolylineResult : CResult, IPolylineResult
	{
		/// <summary>Опорные точки.</summary>
		protected List<Point3D> _Vertices = new List<Point3D>();
		/// <summary>Цвет.</summary>
		protected int _Color;

		/// <summary>Список точек для расчета.</summary>
		public List<int> CalcPoints { get; protected set; }
		/// <summary>Потенциальных риск вдоль линии.</summary>
		protected List<double> _PotentialRiskValues = new List<double>();

		/// <summary>Объект отображения.</summary>
		protected Entity _entity;
		/// <summary>Дочерние объекты отображения.</summary>
		private List<Entity> _subEntities;
		private Block _block;

		public override void initialize()
		{
			base.initialize();

			new CColorProperty(nameof(Color), this, nameof(_Color))
			{
				DisplayName = telrara.Properties.Resources.Color,
				Category = "00_Identification",
				OnChange = parent => UpdateEntities()
			}.AddTo(this);
			// The initial colour is taken from Utils after the property is registered and is
			// stored as an ARGB integer.
			_Color = Utils.GetObjectColorARGB(this);

			// The vertex list is hidden from the property grid. Changes to it both affect the
			// result and trigger a rebuild of the scene objects.
			new CPoints3DProperty(nameof(Vertices), this, nameof(_Vertices))
			{
				IsVisible = false,
				isAffectsTheResult = true,
				OnChange = parent => OnGeometryChange()
			}.AddTo(this);

		}
		
		/// <summary>Освободить ресурсы.</summary>
		public override void Destroy()
		{
			// The block and its reference are disposed and nulled so that later calls find nothing
			// left to remove.
			_block?.DisposeAndRemove();
			_block = null;
			_entity?.DisposeAndRemove();
			_entity = null;

			base.Destroy();
		}

		/// <summary>Получить имя по умолчанию.</summary>
		/// <returns>Имя по умолчанию.</returns>
		public override string getDefaultName() => zennoren.Properties.Resources.PolylineResult;

		public override string ImageName => "PolylineResult.png";

		public string ChartCaption => zennoren.Properties.Resources.PolylineResult;
		public string ScreenshotCaption => zennoren.Properties.Resources.PolylineResult;

		/// <summary>Очистить.</summary>
		public override void Clear()
		{
			// Only the sampled risk values are reset here; CalcPoints stays until the next
			// PrepareCalculationPoints.
			_PotentialRiskValues.Clear();

			base.Clear();
		}

		#region Properties

		/// <summary>Опорные точки.</summary>
		public List<Point3D> Vertices
		{
			get { return _Vertices; }
			set { this.setPropertyValue(nameof(Vertices), value); }
		}

		public bool IsVertexLoop => false;

		/// <summary>Цвет.</summary>
		public System.Drawing.Color Color
		{
			// The colour is kept as an ARGB int and converted on read. Setting it goes through
			// setPropertyValue, so the property's OnChange rebuilds the entities.
			get => telrara.Helpers.ColorHelper.ToColorSDC(_Color);
			set => this.setPropertyValue(nameof(Color), value.ToArgb());
		}

		#endregion

		#region Calculation

		/// <summary>Подготовить точки для расчетов.</summary>
		/// <param name="calcMesh">Расчетная сетка.</param>
		/// <param name="cancellationToken">Токен, с помощью которого можно отменить выполнение задачи.</param>
		/// <returns>Выполняемая задача.</returns>
		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			// The vertices are split into evenly spaced points using the argument 1. Each point is
			// added to the mesh, and the index returned by AddPoint is kept in path order.
			CalcPoints = Utils.GetLinearPathEvenlyPoints(_Vertices, 1).Select(p => calcMesh.AddPoint(p)).ToList();
		}

		/// <summary>Расчет потенциального риска в точках.</summary>
		public List<double> PotentialRiskValues
		{
			get { return _PotentialRiskValues; }
			set { _PotentialRiskValues = value; }
		}

		/// <summary>Выполнить расчет.</summary>
		/// <param name="cancellationToken">Токен, с помощью которого можно отменить выполнение задачи.</param>
		/// <returns>Выполняемая задача.</returns>
		public override async Task Calculate(CancellationToken cancellationToken)
		{
			CZonesManager zonesManager = _model.getFirstObject<IFactory>().getDirectChildCast<CZonesManager>();
			// Produces one risk value per CalcPoints entry, in path order. It depends on the zones
			// manager having filled RiskValuesInPoints for those mesh indices.
			PotentialRiskValues = CalcPoints.Select(p => zonesManager.RiskValuesInPoints[p]).ToList();
		}

		public void AddSeries(NChartControl nChartControl)
		{
			// Uses the first chart and hides the first legend, since there is only one series.
			NChart nChart = nChartControl.Charts[0];
			nChartControl.Legends[0].Visible = false;

			NLineSeries lineSeries = (NLineSeries)nChart.Series.Add(SeriesType.Line);
			// Adds one data point per sampled risk value, so the X position is the sample index
			// along the path.
			PotentialRiskValues.ForEach(v => lineSeries.AddDataPoint(new NDataPoint(v)));
			lineSeries.DataLabelStyle.Visible = false;
			lineSeries.BorderStyle.Color = Color.Red;
			lineSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);

			NLinearScaleConfigurator linearscale = new NLinearScaleConfigurator();
			linearscale.Title.Text = "dx, м";
			nChart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = linearscale;
			// The X range starts at 0; NaN leaves the upper bound open.
			nChart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, double.NaN), true, false);


			// Risk spans several orders of magnitude, so the Y axis is logarithmic, with major
			// ticks at a custom step of 1, 8 minor ticks between them, and dashed minor gridlines.
			NLogarithmicScaleConfigurator scale = new NLogarithmicScaleConfigurator();
			scale.Title.Text = zennoren.Properties.Resources.PotentialRisk + ", " + telrara.Properties.Resources.muPerYear;
			scale.MajorTickMode = MajorTickMode.CustomStep;
			scale.CustomStep = 1;
			scale.MinorTickCount = 8;
			scale.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
			scale.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
			scale.MinorGridStyle.LineStyle.Pattern = LinePattern.Dash;
			scale.MinorGridStyle.SetShowAtWall(ChartWallType.Back, true);
			nChart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = scale;

		}
		/// <summary>
		/// The chart is rendered and saved as an 800×450 PNG at screen resolution.
		/// </summary>
		public void SaveChartToPng(NDocument chartDocument, string chartFileName)
		{
			//Export to image
			NImageExporter chartImageExporter = new NImageExporter(chartDocument, new NSize(800, 450));

			//And save to file
			chartImageExporter.SaveToFile(chartFileName, new NSize(800, 450), NResolution.ScreenResolution, new NPngImageFormat());
		}
		#endregion

		#region Graphics

		public void OnGeometryChange()
		{
			UpdateEntities();
		}

		/// <summary>Пересоздать объекты отображения.</summary>
		private void RecreateEntity()
		{
			// Clears first so the old block and reference are disposed before new ones with the
			// same id are created and added.
			ClearEntity();

			CreateEntity();

			AddToScene();
		}

		/// <summary>Удалить объекты отображения.</summary>
		public void ClearEntity()
		{
			_entity?.DisposeAndRemove();

			// Each sub-entity is disposed along with the block, and all three references are
			// nulled so that SetSelectedEntity and AddToScene can tell no display exists.
			_subEntities?.ForEach(e => e.DisposeAndRemove());

			_block?.DisposeAndRemove();

			_entity = null;
			_subEntities = null;
			_block = null;
		}

		/// <summary>Создать объекты отображения.</summary>
		private void CreateEntity()
		{
			// A single LinearPath through the vertices, with weight 3 and colour set per entity.
			// EntityData points back to this result so a picked entity can be traced to it.
			_subEntities = new List<Entity>()
			{
				new LinearPath(Vertices)
				{
					LineWeight = 3,
					LineWeightMethod = colorMethodType.byEntity,
					ColorMethod = colorMethodType.byEntity,
					Color = Color,
					EntityData = this,
				}
			};
			// The block and its reference both use the object id, which is how the reference finds
			// its block.
			_entity = new BlockReference(getId()) { EntityData = this };
			_block = new Block(getId());
			foreach (var e in _subEntities)
			{
				_block.Entities.Add(e);
			}
		}

		/// <summary>Обновить объекты отображения.</summary>
		public void UpdateEntities()
		{
			RecreateEntity();
		}

		/// <summary>Добавить объекты на сцену.</summary>
		private void AddToScene()
		{
			// Without sub-entities nothing was built, so nothing is added to the scene.
			if (_subEntities == null)
				return;

			// The block is added before the reference that points to it.
			_block.AddToModel();
			_entity.AddToModel();
		}

		/// <summary>Выбрать объект.</summary>
		/// <param name="selected">True - объект выбран, false - объект выбран не выбран.</param>
		public void SetSelectedEntity(bool selected)
		{
			if (_entity == null)
				return;

			_entity.Selected = selected;

			// When the path is selected, the factory's field points are created if they are empty
			// and then shown. Deselecting leaves them as they are.
			if (selected)
			{
				CFactory factory = _model.getFirstObject<CFactory>();
				if (factory != null && factory.FieldPoints != null)
				{
					if (factory.FieldPoints.IsEmpty())
						factory.CreateFieldPoints();

					factory.FieldPoints.Visible = true;
				}
			}
		}

		/// <summary>Получить объект отображения.</summary>
		/// <returns>Объект отображения.</returns>
		public Entity GetEntity() => _entity;

		#endregion // Graphics
	}
}

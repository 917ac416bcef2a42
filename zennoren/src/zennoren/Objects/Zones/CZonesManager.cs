/*
 * The root of the zone tree under a factory, holding the per-point risk values and a risk field
 * over the whole calculation mesh. Calculation first maps each 2D mesh point to the innermost zone
 * containing it. Child zones then calculate using that map, and finally every mesh point is marked
 * for drawing. The field is built lazily from RiskValuesInPoints when the manager is shown
 * selected.
 */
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
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static zennoren.Utils;
using telrara.Buses;

namespace zennoren.Objects.Zones
{
	internal class CZonesManager : CObject, IZonesManager
	{
		protected int _PeopleDistribution;

		public CZonesManager()
		{
			IsNameIndexEnabled = false;
		}

		public override string getDefaultName() => Resources.Territory;

		public override bool isCreatable() => true;

		public string ImageName => "Territory.png";

		/// <summary>
		/// Parent resolution goes to the enclosing CFactory, which supplies CalcMesh to the methods
		/// below.
		/// </summary>
		public override IObject castToParent(IObject obj)
		{
			if (obj == null)
				return null;
			return obj.getObject<CFactory>();
		}

		public override void initialize()
		{
			base.initialize();

			setCanBeDeletedByUser(false);
			//Контролируем IsVisible
			getProperty(nameof(Name)).IsVisible = false;

			CIntProperty prop_People = new CIntProperty("PeopleDistribution", this, nameof(_PeopleDistribution));
			prop_People.Category = "10_Calc";
			prop_People.EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.PeopleDistributionPropertyEditor";
			addProperty(prop_People);


		}

		public List<IZone> ZonesByPoints { get; private set; }

		private void DetectZonesByPoints()
		{
			var points = (_parent as CFactory).CalcMesh.Points2D;

			// Gives one entry per Points2D element, null where no zone contains the point.
			// CSubZone reads the list by that index.
			ZonesByPoints = (from p in points
											 select GetZoneByPoint<IZone>(p, this)).ToList();
		}

		/// <summary>
		/// A polygon containing the point returns its deepest containing descendant, or itself. A
		/// polygon that misses the point returns null without searching its children. Polyline
		/// zones match only themselves. Any other root returns the first child subtree that
		/// matches.
		/// </summary>
		public T GetZoneByPoint<T>(Point2D point, IObject root = null) where T : class, IZone
		{
			if (root == null)
			{
				root = this;
			}

			T FindInChilds(IObject parentObject)
			{
				foreach (var child in parentObject.getChildsCast<IZone>())
				{
					var z = GetZoneByPoint<T>(point, child);
					if (z != null)
					{
						return z;
					}
				}
				return null;
			}

			T zone;

			if (root is IPolygonZone) //если Polygon
			{
				if (((IPolygonZone)root).IsPointInside(point))
				{
					// If the root is not a T, the cast gives null even when the point is inside.
					zone = root as T;
					// For example, a point inside zone A and inside A's sub-zone B yields B; if B
					// misses the point, A is returned.
					var childInRootZone = FindInChilds(root);
					if (childInRootZone != null)
					{
						zone = childInRootZone;
					}
				}
				else
				{
					zone = null;
				}
			}
			else if (root is IPolylineZone) //IndustrialPolyline
			{
				if (((IPolylineZone)root).IsPointInside(point))
				{
					zone = root as T;
				}
				else
				{
					zone = null;
				}
			}
			else
			{
				zone = FindInChilds(root) ?? null;
			}

			return zone;
		}

		public void Clear()
		{
			RiskValuesInPoints?.Clear();
			PointsForEntity?.Clear();
			FieldPoints?.Dispose();

			this.ClearChilds(this);
		}

		public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
		}


		public async Task Calculate(CancellationToken cancellationToken)
		{
			// Must run before the children calculate, because CSubZone.Calculate reads
			// ZonesByPoints.
			DetectZonesByPoints();

			await this.CalculateChilds(this, cancellationToken);
			CalculateAfterChilds();
		}

		protected void CalculateAfterChilds()
		{
			var points = (_parent as CFactory).CalcMesh.Points;

			// Replaces the set with every mesh index from 0 to Count-1, so the manager's field
			// covers the whole mesh.
			PointsForEntity = new HashSet<int>(Enumerable.Range(0, points.Count));
		}

		public HashSet<int> PointsForEntity
		{
			get;
			protected set;
		} = new HashSet<int>();

		public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

		public void CreateFieldPoints()
		{
			var calcMeshPoints = (_parent as CFactory).CalcMesh.Points;

			// Unlike CZone.CreateFieldPoints, no outer loop is set here. RiskValuesInPoints must
			// hold a value for every mesh index.
			var points3D = from i in PointsForEntity
				let p = calcMeshPoints[i]
				let v = RiskValuesInPoints[i]
				select new Point3D(p.X, p.Y, v);



			ZennoRenLegend legend = new ZennoRenLegend()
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
			FieldPoints.Legend = legend;

			FieldPoints.UpdateEntities();
		}

		public void OnGeometryChange()
		{

		}

		public List<double> RiskValuesInPoints { get; set; }

		public string ScreenshotCaption => getDefaultName();

		public void ClearEntity()
		{
		}

		public void UpdateEntities()
		{

		}

		public void SetSelectedEntity(bool selected)
		{
			// Same lazy rule as for zones: the field is built on the first selected display that
			// IsRiskVisible allows.
			var fpVisible = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);
			if (fpVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
			{
				CreateFieldPoints();
			}
			FieldPoints.Visible = fpVisible;
		}

		public Entity GetEntity() => FieldPoints?.GetEntity();


	}
}

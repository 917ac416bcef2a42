/*
 * Abstract base for gas tanks whose plan footprint is a circle of diameter D at Location. The
 * footprint polygon, its vertices and its area are built lazily and rebuilt on geometry change.
 * QLive has hidden hours-per-day, days-per-year and hours-per-year figures, which OnQLiveChange
 * recalculates on a user edit or a setter call. The standard events tree adds five
 * depressurization sizes and a destruction incident tied to QLive. It also adds an external
 * incident for liquefied gas when the tank is not underground and the factory rule allows one.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using telrara.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using CPZennorenResources = zennoren.Properties.Resources;

namespace zennoren.Objects
{
	abstract class CTankGas : COutdoorInstallationGas, ITank
	{
		/// <summary>
		/// _D is the circle diameter in metres; _Orientation is stored and exposed but not used by
		/// the footprint built here.
		/// </summary>
		protected double _D;
		protected double _Orientation;

		/// <summary>
		/// Cached footprint: _polygon and _vertices are null until CreatePolygon runs and are reset
		/// by ClearEntity; _Square only changes inside CreatePolygon.
		/// </summary>
		Polygon2D _polygon;
		protected double _Square;
		List<Point3D> _vertices;
		
		/// <summary>
		/// Starts as Utils.UndefinedLocation until the object is placed.
		/// </summary>
		protected Point3D _Location = zennoren.Utils.UndefinedLocation;

		protected double _QLive = 1;

		/// <summary>
		/// Hidden operating-time figures that OnQLiveChange keeps consistent with QLive; the
		/// defaults match QLive = 1, that is 24 hours a day over 365 days.
		/// </summary>
		protected double _hoursInDay    = 24;
		protected double _daysInYear    = 365;
		protected double _hoursInYear   = (24 * 365);

		public override void initialize()
		{
			base.initialize();

			var d = new CDoubleProperty("D", this, "_D");
			d.DisplayName = CPZennorenResources.Diameter;
			d.Category = "10_Calc";
			d.isInReport = true;
			d.Format = "0.##";
			d.MeasureUnit = telrara.Properties.Resources.muMeter;
			// Diameter is limited to 0.2–50 m; a user edit rebuilds the polygon and entities and
			// then redraws the scene.
			d.MinValue = 0.2;
			d.MaxValue = 50;
			d.isAffectsTheResult = true;
			d.OnChangedByUser = _ =>
			{
				OnGeometryChange();
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene);
			};
			addProperty(d);

			var fl = new CPoint3DProperty("Location", this, "_Location");
			fl.IsVisible = false;
			fl.isAffectsTheResult = true;
			// Location is hidden from the property grid; a change to it rebuilds the scene
			// entities.
			fl.OnChange = _ => UpdateEntities();
			addProperty(fl);

			var so = new CDoubleProperty("Orientation", this, "_Orientation");
			so.IsVisible = false;
			addProperty(so);

			var ql = new CDoubleProperty("QLive", this, "_QLive");
			ql.DisplayName = CPZennorenResources.QLive;
			ql.Category = "10_Calc";
			ql.Order = 20;
			ql.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor";
			ql.isInReport = true;
			ql.Format = "0.#####";
			// QLive must be positive; a user edit recomputes the hidden time figures through
			// OnQLiveChange.
			ql.MinValue = 0.0000001;
			ql.isAffectsTheResult = true;
			ql.OnChangedByUser = _ => OnQLiveChange();
			addProperty(ql);

			var hi = new CDoubleProperty("HoursInDay", this, "_hoursInDay") { Format = "0.#####" };
			hi.IsVisible = false;
			addProperty(hi);

			var dy = new CDoubleProperty("DaysInYear", this, "_daysInYear");
			dy.IsVisible = false;
			addProperty(dy);

			var hy = new CDoubleProperty("HoursInYear", this, "_hoursInYear");
			hy.IsVisible = false;
			addProperty(hy);

			// Override 3D model files are limited to those that Utils.GetCylinderType classifies
			// as 1.
			if (getProperty("Override3DModel") is CComboBoxFileListProperty p)
				p.SpecificFilter = file_name => Utils.GetCylinderType(file_name) == 1;
		}


		protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
		{
			// With a non-null box, the smaller plan side becomes D and the box height becomes the
			// liquid level: a 10 × 8 × 5 box gives D = 8 and Hliquid = 5.
			if (boxMin is Point3D)
			{
				var l = boxMax.X - boxMin.X;
				var w = boxMax.Y - boxMin.Y;
				var h = boxMax.Z - boxMin.Z;

				D = Math.Min(l, w);
                Hliquid = h;
            }
        }

		public override void GetRH(out double R, out double H)
		{
			// Reports zero radius and height unless a subclass overrides this.
			R = 0;
			H = 0;
		}



		public override void UpdatePropertiesCondition(bool bWithChilds = false)
		{
			base.UpdatePropertiesCondition(bWithChilds);
			// After the base refresh, ObjectPropertyChanged is sent only while change notification
			// is enabled.
			if(IsChangeNotificationEnabled)
			{
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
			}
		}



		public override object Clone()
		{
			object o = base.Clone();
			_Location = _Location.Clone() as Point3D;

			// OnGeometryChange on the copy rebuilds its polygon, vertices, area and entities.
			if(o is IGraphicObject g)
				g.OnGeometryChange();
			return o;
		}

		/// <summary>
		/// Setters go through setPropertyValue with the names registered in initialize, while
		/// getters read the fields directly.
		/// </summary>
		public double D { get => _D; 
			set => setPropertyValue("D", value); }

		public Point3D Location { get => _Location;
			set => setPropertyValue("Location", value); }

		public double Orientation { get => _Orientation; 
			set => setPropertyValue("Orientation", value); }


		public Polygon2D Polygon
		{
			get
			{
				// Polygon and Vertices are built on first access; either one, read after
				// ClearEntity, runs CreatePolygon again.
				if (_polygon == null)
					CreatePolygon();
				return _polygon;
			}
			protected set
			{
				_polygon = value;
			}
		}


		
		/// <summary>
		/// Area from the last CreatePolygon; it stays 0 until the footprint has been built once.
		/// </summary>
		public double Square => _Square;
                
		
		public List<Point3D> Vertices
		{
			get
			{
				if (_vertices == null)
					CreatePolygon();
				return _vertices;
			}
			set
			{
				_vertices = value;
			}
		}
		
		

		public override void ClearEntity()
		{
			// Dropping the cached footprint makes the next Polygon or Vertices access rebuild it
			// from the current D and Location.
			_polygon = null;
			_vertices = null;
			base.ClearEntity();
		}



		public virtual bool IsVertexLoop => true;
		
		

		public double QLive { get => _QLive;
			set
			{
                // Stores the value through the property system, then recomputes the time figures
                // just as a user edit does.
                setPropertyValue("QLive", value);

				OnQLiveChange();
			}
		}

		void OnQLiveChange()
		{
			// Hours per year is QLive × 8760. QLive 0.5 with 365 days gives 4380 h, or 12 h a day.
			// QLive 1 with 200 days gives 43.8 h a day, so the day count is raised to ceil(8760 /
			// 24) = 365 and hours per day becomes 24.
			_hoursInYear = _QLive * 365 * 24;
			_hoursInDay = 0;

			// With a day count of zero or less, hours per day stays 0 and no division happens.
			if (_daysInYear > 0)
			{
				_hoursInDay = _hoursInYear / _daysInYear;

				if (_hoursInDay > 24)
				{
					_daysInYear = Math.Ceiling(_hoursInYear / 24);
					_hoursInDay = _hoursInYear / _daysInYear;
				}
			}
		}		



		protected virtual void CreatePolygon()
		{
			// Circle of radius D/2 around the location; its bounding rect is updated before the
			// points are used.
			Polygon = Utils.GetCirclePolygon(_Location, _D/2);

			Polygon.UpdateBoundingRect();
			
			// Vertices copy the polygon points at z = 0, and the area is computed from the same
			// points.
			Vertices = new List<Point3D>(Polygon.Points.Select(p => new Point3D(p.X, p.Y, 0)));
			_Square = Utility.PolygonArea(Polygon.Points);
		}



		public override void OnGeometryChange()
		{
			// The footprint is rebuilt before the entities are updated.
			CreatePolygon();
			UpdateEntities();
		}



		/// <summary>
		/// Default frequencies per hole diameter and for destruction, written by
		/// SetStandardEventsTree and compared by IsIncidentsQrateModified.
		/// </summary>
		double StandardQrateOfDepressurizationIncident_5 => 40E-6;

		double StandardQrateOfDepressurizationIncident_12_5 => 10E-6;

		double StandardQrateOfDepressurizationIncident_25 => 6.2E-6;

		double StandardQrateOfDepressurizationIncident_50 => 3.8E-6;

		double StandardQrateOfDepressurizationIncident_100 => 1.7E-6;

		double StandardQrateOfDestructionIncident => 0.3E-6;


		public override void SetStandardEventsTree()
		{
			// The tree is cleared first, so with the standard tree switched off the method only
			// clears it.
			this.ClearEventsTree();

			if (!IsUsingStandardEventsTree)
				return;


			var propOnWhichDepend = getProperty("QLive") as CDoubleProperty;

			
			// Each depressurization incident gets its diameter d, a name derived from it, its
			// default Qrate and the QLive link before UpdateQ, and is then registered with the
			// ADDINCIDENTEVENTSTREE query.
			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i5)
            {
				i5.d = 5;
				i5.SetCorrespondingName();
				i5.Qrate = StandardQrateOfDepressurizationIncident_5;
				i5.PropertyOnWhichDepends = propOnWhichDepend;
				i5.UpdateQ();						

				var q5 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q5.setParameter("Incident", i5);
				MessageBus.sendQuery(q5);
			}


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i12_5)
			{
				i12_5.d = 12.5;
				i12_5.SetCorrespondingName();
				i12_5.Qrate = StandardQrateOfDepressurizationIncident_12_5;
				i12_5.PropertyOnWhichDepends = propOnWhichDepend;
				i12_5.UpdateQ();	

				var q12_5 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q12_5.setParameter("Incident", i12_5);
				MessageBus.sendQuery(q12_5);
			}


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i25)
            {
				i25.d = 25;
				i25.SetCorrespondingName();
				i25.Qrate = StandardQrateOfDepressurizationIncident_25;
				i25.PropertyOnWhichDepends = propOnWhichDepend;
				i25.UpdateQ();	

				var q25 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q25.setParameter("Incident", i25);
				MessageBus.sendQuery(q25);
			}


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i50)
            {
				i50.d = 50;
				i50.SetCorrespondingName();
				i50.Qrate = StandardQrateOfDepressurizationIncident_50;
				i50.PropertyOnWhichDepends = propOnWhichDepend;
				i50.UpdateQ();	

				var q50 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q50.setParameter("Incident", i50);
				MessageBus.sendQuery(q50);
			}


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i100)
            {
				i100.d = 100;
				i100.SetCorrespondingName();
				i100.Qrate = StandardQrateOfDepressurizationIncident_100;
				i100.PropertyOnWhichDepends = propOnWhichDepend;
				i100.UpdateQ();	

				var q100 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q100.setParameter("Incident", i100);
				MessageBus.sendQuery(q100);
			}


			if (Utils.CreateObject("CDestructionIncident", this) is CDestructionIncident ii)
            {
				ii.Qrate = StandardQrateOfDestructionIncident;           
				ii.PropertyOnWhichDepends = propOnWhichDepend;
				ii.UpdateQ();	

				var qi = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				qi.setParameter("Incident", ii);
				MessageBus.sendQuery(qi);
			}



			// Only liquefied gas gets an external incident. The tank must not be an ICistern, or
			// be one that is not underground, and the factory's ExternalIncidentCalcRule must not
			// be NoExternalIncident. No default Qrate is set on this incident here.
			if(GasState == EGasState.Liquified)
			{
				var cistern = this as ICistern;

				if(cistern == null || !cistern.IsUnderGround)
				{
					var rule = getObjectCast<IFactory>().ExternalIncidentCalcRule;
					if (rule != ExternalIncidentCalcRule.NoExternalIncident)
					{
						if (Utils.CreateObject("CExternalIncident", this) is CExternalIncident i)
						{
							i.PropertyOnWhichDepends = propOnWhichDepend;

							MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", i);
						}
					}
				}
			}
		}


		
		public override bool IsIncidentsQrateModified
		{
			get
			{
				// Depressurization incidents are matched by diameter, and destruction is looked up
				// as a direct child. Missing incidents count as unmodified, and the external
				// incident is not checked.
				var ichilds = getChildsCast<CDepressurizationIncident>();

				(double diameter, double q)[] values =
				{
					( 5,	StandardQrateOfDepressurizationIncident_5 ),
					( 12.5,	StandardQrateOfDepressurizationIncident_12_5 ),
					( 25,	StandardQrateOfDepressurizationIncident_25 ),
					( 50,	StandardQrateOfDepressurizationIncident_50 ),
					( 100,	StandardQrateOfDepressurizationIncident_100 )
				};

				foreach (var value in values)
                {
					var idep = ichilds.FirstOrDefault(i => i.d == value.diameter);

					if (idep != null)
					{
						if (!CCommonFunctions.EqualsApproximately(idep.Qrate, value.q))
							return true;
					}
				}
				

				var iin = getDirectChildCast<CDestructionIncident>();

				if (iin != null)
				{
					if (!CCommonFunctions.EqualsApproximately(iin.Qrate, StandardQrateOfDestructionIncident))
						return true;
				}


				return false;
			}
		}
	}
}

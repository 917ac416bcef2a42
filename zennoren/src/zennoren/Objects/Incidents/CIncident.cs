/*
 * Base for incident objects. It holds the frequency Q with its rate Qrate, optional links to other
 * properties that scale it, the ignition points, distances from them to the calculation mesh, and
 * risk values summed from child tree elements. A calculation runs in two passes.
 * PrepareCalculationPoints fixes the init points and incident properties, then prepares the
 * children. Calculate measures every mesh point against every init point, calculates the children,
 * then sums their per-point risk. CreateFieldPoints turns those sums into coloured mesh points,
 * and Clear resets the cached state so the passes can run again.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Calculation;
using zennoren.Objects.TreeEvents;
using zennoren.Objects.Zones;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace zennoren.Objects.Incidents
{
    internal abstract class CIncident : CObject, IIncident
    {
        /// <summary>
        /// Links to another object's property on which Q depends; once set, edits of that property
        /// trigger a Q update and the unit of Qrate is adjusted.
        /// </summary>
        protected ILimitedProperty _PropertyOnWhichDepends;
        protected ILimitedProperty _PropertyOnWhichDependsEx;

        #region Fields

        /// <summary>
        /// Report text built up during calculation and emptied by Clear.
        /// </summary>
        protected StringBuilder _latex = new StringBuilder();
        public string LatexGeneratedByParent = string.Empty;

        /// <summary>
        /// Stays NaN until Q is computed or assigned.
        /// </summary>
        protected double _Q = double.NaN;
        protected double _Qrate = 1;

        /// <summary>
        /// The InitPoint setter appends to this list, so it grows until Clear empties it.
        /// </summary>
        public readonly List<Point3D> InitPoints = new List<Point3D>();
        /// <summary>
        /// Keyed by the X,Y of each init point; each list holds the distance to every mesh point,
        /// in the mesh's own point order.
        /// </summary>
        public Dictionary<Point2D, List<double>> DistancesFromInitPoint { get; private set; } = new Dictionary<Point2D, List<double>>();
        /// <summary>
        /// Indices into the calculation mesh's point list, the same index space as
        /// RiskValuesInPoints.
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        #endregion

        #region Properties

        public abstract string ScreenshotCaption { get; }
        public string LatexCode => _latex.ToString();

        public virtual Point3D InitPoint
        {
            get
            {
                // Before CalculateInitPoints has run there is no point, so reading throws instead
                // of returning a default.
                if (!InitPoints.Any()) throw new NotImplementedException("InitPoint not initialized.");
                return InitPoints[0];
            }
            // Assigning adds a point rather than replacing one; the getter keeps returning the
            // first, so a second assignment without Clear leaves InitPoint as it was.
            set => InitPoints.Add(value);
        }

        public double Q { get => _Q; set => _Q = value; }
        public double Qrate { get => _Qrate; set => _Qrate = value; }

        public ILimitedProperty PropertyOnWhichDepends
        {
            get => _PropertyOnWhichDepends;
            // Going through setPropertyValue runs the OnChange handler wired up in initialize.
            set => setPropertyValue("PropertyOnWhichDepends", value);
        }


        public ILimitedProperty PropertyOnWhichDependsEx
        {
            get => _PropertyOnWhichDependsEx;
            set => setPropertyValue("PropertyOnWhichDependsEx", value);
        }

        public List<double> RiskValuesInPoints { get; protected set; }

        private IIndustrialZone _industrialZone;
        public IIndustrialZone IndustrialZone
        {
            get
            {
                // The zone is looked up once from the apparatus centre and cached; Clear sets it
                // back to null so the next read repeats the lookup.
                if (_industrialZone == null)
                {
                    lock (this)
                    {
                        _industrialZone = _model.getFirstObject<IFactory>().getDirectChildCast<IZonesManager>().GetZoneByPoint<IIndustrialZone>(GetCenterPointOfApparate(), null);
                    }
                }

                return _industrialZone;
            }
        }

        #endregion

        #region Инициализация и финализация

        protected CIncident()
        {
        }

        public override void initialize()
        {
            base.initialize();

            getProperty("Name").IsVisible = false;

            var propQrate = new CDoubleProperty("Qrate", this, "_Qrate");
            propQrate.Category = "01_Params";
            propQrate.DisplayName = Resources.IncidentQrate;
            propQrate.MeasureUnit = telrara.Properties.Resources.muPerYearMeter;
            propQrate.Format = "e3";
            // The lower bound 1E-15 keeps the rate positive; format "e3" shows it in exponential
            // form with three decimals.
            propQrate.MinValue = 1E-15;
            propQrate.isAffectsTheResult = true;
            // Hidden until a PropertyOnWhichDepends link exists; the link's OnChange below makes
            // it visible.
            propQrate.IsVisible = false;
            // A user edit recalculates Q and then broadcasts ObjectPropertyChanged so that listeners
            // refresh.
            propQrate.OnChangedByUser = (_) =>
            {
                IIncidentExtentions.UpdateQ(this);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            };
            addProperty(propQrate);


            var propLinkToProp = new CLinkToPropProperty("PropertyOnWhichDepends", this, "_PropertyOnWhichDepends");
            propLinkToProp.Category = "01_Params";
            propLinkToProp.IsReadOnly = true;
            propLinkToProp.IsVisible = false;
            propLinkToProp.OnChange = (sender) =>
            {
                var p = sender as IProperty;
                // The link property is shown only while a link is set.
                p.IsVisible = _PropertyOnWhichDepends != null;
                if (_PropertyOnWhichDepends != null)
                {
                    // Subscribes so that edits of the linked property recompute Q.
                    _PropertyOnWhichDepends.OnChange += (_) => IIncidentExtentions.UpdateQ(this);
                    p.DisplayName = _PropertyOnWhichDepends.LinkedObject.getName() + ". " + _PropertyOnWhichDepends.DisplayName;
                }

                var pp = getProperty("Qrate");
                if (pp != null)
                {
                    pp.IsVisible = _PropertyOnWhichDepends != null;
                    if (_PropertyOnWhichDepends != null)
                    {
                        // The unit is rebuilt from per-year each time and then divided by the
                        // linked unit, so a link measured in m gives per-year/m.
                        pp.MeasureUnit = telrara.Properties.Resources.muPerYear;
                        if (!string.IsNullOrEmpty(_PropertyOnWhichDepends.MeasureUnit))
                        {
                            pp.MeasureUnit += "/" + _PropertyOnWhichDepends.MeasureUnit;
                        }
                    }
                }
            };
            addProperty(propLinkToProp);

            var propLinkToPropEx = new CLinkToPropProperty("PropertyOnWhichDependsEx", this, "_PropertyOnWhichDependsEx");
            propLinkToPropEx.Category = "01_Params";
            propLinkToPropEx.IsReadOnly = true;
            propLinkToPropEx.IsVisible = false;
            propLinkToPropEx.OnChange = (sender) =>
            {
                var p = sender as IProperty;
                p.IsVisible = _PropertyOnWhichDependsEx != null;
                if (_PropertyOnWhichDependsEx != null)
                {
                    _PropertyOnWhichDependsEx.OnChange += (_) => IIncidentExtentions.UpdateQ(this);
                    p.DisplayName = _PropertyOnWhichDependsEx.LinkedObject.getName() + ". " + _PropertyOnWhichDependsEx.DisplayName;
                }

                var property = getProperty("Qrate");
                // Appends to whatever unit Qrate already has, so with the first link in m and this
                // one in s the unit reads per-year/m/s.
                if( property != null && _PropertyOnWhichDependsEx != null && !string.IsNullOrEmpty(_PropertyOnWhichDependsEx.MeasureUnit))
                {
                    property.MeasureUnit += "/" + _PropertyOnWhichDependsEx.MeasureUnit;
                }
            };
            addProperty(propLinkToPropEx);

            var propQ = new CDoubleProperty("Q", this, "_Q");
            propQ.Category = "01_Params";
            propQ.DisplayName = Resources.IncidentQ;
            propQ.Format = "e3";
            propQ.MeasureUnit = telrara.Properties.Resources.muPerYear;
            propQ.IsReadOnly = true;
            addProperty(propQ);

            var propLatexGeneratedByParent = new CStringProperty("LatexGeneratedByParent", this, "LatexGeneratedByParent");
            propLatexGeneratedByParent.IsVisible = false;
            addProperty(propLatexGeneratedByParent);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void Destroy()
        {
            // Graphics are removed first, then the calculated state and children, and only then
            // the base object.
            ClearEntity();
            Clear();
            base.Destroy();
        }

        public virtual void Clear()
        {
            // Children are cleared along with each cached collection; the null-conditional calls
            // skip collections not yet created, such as RiskValuesInPoints before the first
            // Calculate.
            this.ClearChilds(this);
            InitPoints?.Clear();
            DistancesFromInitPoint?.Clear();
            RiskValuesInPoints?.Clear();

            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            _industrialZone = null;
            _latex.Clear();
        }
        #endregion

        #region Методы

        protected abstract void CalculateIncidentProperties();
        public abstract void ClearEntity();
        public abstract void UpdateEntities();
        public abstract void SetSelectedEntity(bool selected);

        public virtual async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Cancellation is checked here at entry; the child pass receives the same token.
            cancellationToken.ThrowIfCancellationRequested();
            // Init points come before incident properties because subclasses use InitPoint there,
            // e.g. the gap fire places its region at InitPoint's height.
            CalculateInitPoints();
            CalculateIncidentProperties();
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }

        public virtual void CalculateInitPoints()
        {
            // Appends the apparatus centre to InitPoints.
            InitPoint = GetCenterPointOfApparate();
        }

        protected Point3D GetCenterPointOfApparate()
        {
            var g = (getObjectCast<IObjectWithSubstance>());
            // Checked in order: a fuel station section uses its station's location, a point object
            // its X,Y with Z = 0, a polyline the point halfway along its length; anything else
            // throws.
            var fuel = g as zennoren.BaseClasses.Apparates.IFuelStationSection;
            if (fuel != null)
                return fuel.Station.Location;
            var p = g as zennoren.BaseClasses.IPointObject;
            if (p != null)
                return new Point3D(p.Location.X, p.Location.Y);
            var pl = g as zennoren.BaseClasses.IPolylineObject;
            if (pl != null)
            {
                using (var lp = new LinearPath(pl.Vertices))
                {
                    // Halfway by length: a path (0,0)→(10,0)→(10,10) has length 20, so the point
                    // at 10 is (10,0).
                    return lp.PointAt(lp.Length() / 2);
                }
            }
            else
            {
                throw new NotImplementedException("Can't detect incident InitPoint.");
            }
        }

        public async Task Calculate(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Distances must exist before the children calculate, and summing needs the children's
            // results, hence this order.
            CalculateThis();
            await this.CalculateChilds(this, cancellationToken);
            CalculateAfterChilds();
        }

        protected virtual void CalculateThis()
        {
            var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points2D;
            DistancesFromInitPoint = InitPoints.ToDictionary(ip => (Point2D)ip, ip => calcMeshPoints.ConvertAll(cp => cp.DistanceTo(ip)));
        }

        protected void CalculateAfterChilds()
        {
            // Only children with non-empty risk values take part; if none do, RiskValuesInPoints
            // keeps its previous value.
            var childs = getChildsCast<CTreeElement>().Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
            if (childs.Any())
            {
                // Sums per mesh index, with the length taken from the first child: [1e-6, 2e-6]
                // and [3e-6, 0] give [4e-6, 2e-6].
                RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
                       .Select(i => childs.Sum(child => child.RiskValuesInPoints[i])).ToList();
            }

            // Replaced on each run rather than merged with earlier indices.
            PointsForEntity = new HashSet<int>();
            foreach (var ch in childs)
                PointsForEntity.UnionWith(ch.PointsForEntity);
        }

        protected void CreateFieldPoints()
        {
            var pointsAll = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var i in PointsForEntity)
            {
                // The same index selects both the mesh point and its risk value.
                var p = pointsAll[i];
                var v = RiskValuesInPoints[i];
                FieldPoints.Add(p.X, p.Y, v);
            }

            // Colours follow log10 of the risk, so 1e-6 maps to level -6, labelled as a power of
            // ten; the legend starts hidden.
            FieldPoints.Legend = new zennoren.BaseClasses.Graphic.ZennoRenLegend
            {
                Title = Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = (v) => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = (level) => CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false
            };
            FieldPoints.UpdateEntities();
        }

        public virtual Entity GetEntity()
        {
            // Returns null here; subclasses may supply their own entity.
            return null;
        }

        #endregion

        public System.Drawing.RectangleF GridCell { get; set; }

        public void OnGeometryChange()
        {
        }
    }
}

/*
 * Declares shared model contracts: report, wind and calculation-reason enums, chart, climate,
 * diagram, evaporation, factory, incident, reporting and selection interfaces, the point, polyline
 * and polygon geometry layers, the shield, and the dust, vapor, gas and liquid apparatus
 * interfaces. Geometry builds up in steps: ISelectedEntityObject sits under IGraphicObject, which
 * IPointObject and IPolylineObject extend, and IPolygonObject adds a Polygon2D and Square on top
 * of the polyline. ITechApparateGas and ITechApparateLiquid both extend ITechApparateVapor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace zennoren.BaseClasses
{
    /// <summary>
    /// ByMethodic is zero and so the default grouping.
    /// </summary>
    public enum EReportGroupingOption
    {
        ByMethodic,
        ByApparates
    }

    public enum EReportOption
    {
        IsShort, IsFull
    }
    /// <summary>
    /// The eight values are 45 apart within -135..180: going W, SW, S, SE, E, NE, N, NW adds 45 at
    /// each step, wrapping from 180 to -135. W is zero, so default(EWindDirection) is W.
    /// </summary>
    public enum EWindDirection
    {
        N = -90,
        NE = -45 - 90,
        E = 180,
        SE = 90 + 45,
        S = 90,
        SW = 45,
        W = 0,
        NW = -45
    }

    public enum EWindGeneralChartType
    {
        OFP, Danger
    }

    /// <summary>
    /// Uses the same numbers as EWindDirection, so an int cast converts one to the other, e.g.
    /// (EWindState)(int)EWindDirection.SE is SE (135); WINDLESSNESS uses int.MaxValue to stay
    /// outside that range, and the default value is W, not WINDLESSNESS.
    /// </summary>
    public enum EWindState
    {
        WINDLESSNESS = int.MaxValue,
        N = -90,
        NE = -45 - 90,
        E = 180,
        SE = 90 + 45,
        S = 90,
        SW = 45,
        W = 0,
        NW = -45
    }

    public interface IChartObject : telrara.Objects.IObject, ICloneable
    {
        string ChartCaption { get; }
        void AddSeries(Nevron.Chart.Wpf.NChartControl nChartControl);
    }

    /// <summary>
    /// WindPercent is keyed by EWindDirection, which has no windless member, so the windless share
    /// is held separately as WindlessPercent; Ro is the only read-only member.
    /// </summary>
    public interface IClimate
    {
        string Region { get; set; }
        string City { get; set; }
        double T { get; set; }
        double Tmean { get; set; }
        double Ro { get; }
        Dictionary<EWindDirection, int> WindPercent { get; set; }
        double WindVelocity { get; set; }
        int WindlessPercent { get; set; }
    }

    public interface IDiagramObject : telrara.Objects.IObject, ICloneable
	{
		RectangleF GridCell { get; set; }
	}

    public interface IEvaporationDevice : telrara.Objects.IObject, ICloneable
    {
        double Tvaporing { get; set; }
        double Mvapor { get; set; }
    }

    public interface IEvaporationSurface : IEvaporationDevice, telrara.Objects.IObject, ICloneable
    {
        double Square { get; set; }
        double Mass { get; set; }
    }

    /// <summary>
    /// RecalculatePeople is asynchronous and takes a CancellationToken, so callers await the
    /// returned Task and can cancel it.
    /// </summary>
    public interface IFactory : telrara.Objects.IObject, ICloneable, IImagedObject, IClimate, zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, IGraphicObject, ISelectedEntityObject
    {
        public Task RecalculatePeople(CancellationToken cancellationToken);

        bool IsAutoUpdateEventsTree { get; set; }
        bool IsLinearPipelineIncidents { get; set; }
        bool IsCloudFormationIfVaporLighterThanAir { get; set; }
        bool IsUseSpecificsOfAmmonia { get; set; }
        Incidents.ExternalIncidentCalcRule ExternalIncidentCalcRule { get; set; }
        bool IsCalculated { get; }
        string Address { get; set; }
        string ReportCoordinatorPost { get; set; }
        string ReportCoordinatorName { get; set; }
        ReasonForCalculation ReasonForCalculation { get; set; }
        int ReportImagesAspectRatio { get; set; }
        double ReportImagesResolution { get; set; }
        bool ReportIsIncludeGraphics { get; set; }
        bool ReportIsIncludeDocsOfFirefightingSystems { get; set; }
        bool ReportIsIncludeDocsOfSoftware { get; set; }
    }

    /// <summary>
    /// Every IGraphicObject is also an ISelectedEntityObject, so anything drawn can be marked
    /// through SetSelectedEntity.
    /// </summary>
    public interface IGraphicObject : telrara.Objects.IObject, ICloneable, ISelectedEntityObject
    {
        void UpdateEntities();
        void ClearEntity();
        devDept.Eyeshot.Entities.Entity GetEntity();
        string ScreenshotCaption { get; }
        void OnGeometryChange();
    }

    public interface IImagedObject
    {
        string ImageName { get; }
    }

    /// <summary>
    /// An incident is also an IDiagramObject, so it has a GridCell rectangle besides its read-only
    /// 3D InitPoint.
    /// </summary>
    public interface IIncident : telrara.Objects.IObject, ICloneable,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, IGraphicObject, ISelectedEntityObject, IDiagramObject, IReportingObject
    {
        double Qrate { get; set; }

        telrara.Objects.ILimitedProperty PropertyOnWhichDepends { get; set; }
        telrara.Objects.ILimitedProperty PropertyOnWhichDependsEx { get; set; }

        double Q { get; set; }

        devDept.Geometry.Point3D InitPoint { get; }

    }

    public interface IMapTerritoryManager : telrara.Objects.IObject, ICloneable, IManager, telrara.Objects.IDeactivatableObject
    {
        void UpdateMapTerritoryZ();
    }

    public interface IMultiChartObject : ILineChartObject, IChartObject, telrara.Objects.IObject, ICloneable
    {
        int ActiveChart { get; set; }
    }

    public interface IPointObject : IGraphicObject, telrara.Objects.IObject, ICloneable, ISelectedEntityObject
    {
        devDept.Geometry.Point3D Location { get; set; }

        double Orientation { get; set; }
    }

    /// <summary>
    /// Through this interface the only way to change the shape is the settable Vertices inherited
    /// from IPolylineObject; Polygon and Square are read-only.
    /// </summary>
    public interface IPolygonObject : IPolylineObject, IGraphicObject, telrara.Objects.IObject, ICloneable, ISelectedEntityObject
    {
        devDept.Geometry.Polygon2D Polygon { get; }

        double Square { get; }
    }

    public interface IPolylineObject : IGraphicObject, telrara.Objects.IObject, ICloneable, ISelectedEntityObject
    {
        List<devDept.Geometry.Point3D> Vertices { get; set; }

        bool IsVertexLoop { get; }
    }

    public interface IReportingObject : telrara.Objects.IObject, ICloneable
    {
        string LatexCode { get; }

    }

    public interface ISelectedEntityObject
    {
        void SetSelectedEntity(bool selected);
    }

    /// <summary>
    /// IShield declares its own PointsForEntity, matching IRiskObject's in name and type, because
    /// IRiskObject is not among its bases; it is a calculating object with a settable Height.
    /// </summary>
    public interface IShield : IPolylineObject, IGraphicObject, telrara.Objects.IObject, ICloneable, ISelectedEntityObject, IImagedObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject
    {
        public double Height { get; set; }
        public HashSet<int> PointsForEntity { get; }
    }

    public interface ITechApparateDust : ITechApparate, zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject,
        telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject
    {
        double Mdust { get; }
        double Disp { get; }
        zennoren.Objects.IDust Dust { get; }
        bool VdustIsKnown { get; }
    }

    public interface ITechApparateGas : ITechApparateVapor, ITechApparate,
        zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject,
        telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject
    {
        /// <summary>
        /// new marks this Gas as separate from any inherited member of that name; a call binds to
        /// this one only when it is made through an ITechApparateGas reference.
        /// </summary>
        new zennoren.Objects.IGas Gas { get; }
        double P { get; }
        zennoren.Objects.EGasState GasState { get; set; }
    }

    public interface ITechApparateLiquid : ITechApparateVapor, ITechApparate, zennoren.Objects.IObjectWithSetSubstance,
        zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject
    {
        /// <summary>
        /// As with ITechApparateGas.Gas, new makes this Liquid a separate member, reached through
        /// an ITechApparateLiquid reference.
        /// </summary>
        new zennoren.Objects.ILiquid Liquid { get; }
    }

    /// <summary>
    /// Vapor is read-only while V, FillRate, t and Hliquid are settable; the gas and liquid
    /// apparatus interfaces build on this one.
    /// </summary>
    public interface ITechApparateVapor : ITechApparate,
        zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject,
        telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject
    {
        public double V { get; set; }

        public double FillRate { get; set; }

        public double t { get; set; }

        public zennoren.Objects.IVapor Vapor { get; }

        public double Hliquid { get; set; }
    }

    /// <summary>
    /// StandardViolation is zero and so the default reason.
    /// </summary>
    public enum ReasonForCalculation
    {
        StandardViolation, StandardAbsence
    }
}

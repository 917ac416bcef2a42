/*
 * Declares the equipment interface hierarchy: the apparates manager, tanks and cisterns, flexible
 * connections, fuel and gas stations with their sections, IMagistral lines, pipelines and pumpers,
 * plus the switch-off and water-area enums. Each interface combines capability contracts such as
 * risk, calculating, graphic, selection, cloning and geometry, so one object can be handled
 * through any of them. Where a base list repeats interfaces that a named parent already brings, C#
 * merges the duplicates, so the effective contract is that parent plus the members declared in the
 * body.
 */
using System;
using System.Collections.Generic;

namespace zennoren.BaseClasses.Apparates
{
    /// <summary>
    /// Members number from zero in declaration order, so default(ESwitchOffMethod) and any
    /// unassigned field of this type read as soManual, not soNotDefined; soNotDefined has to be set
    /// explicitly.
    /// </summary>
    public enum ESwitchOffMethod
    {
        soManual, soAutomatic120, soAutomaticX, soNotDefined, soByExpense
    }

    /// <summary>
    /// NoWater is zero and therefore the default; IMagistral exposes this enum through its
    /// read-only WaterArea.
    /// </summary>
    public enum EWaterArea
    {
        NoWater,
        WaterArea,
        Swamp
    }

    /// <summary>
    /// The manager is itself a risk, calculating, graphic, selectable and deactivatable object, and
    /// GetApparatesByTechnologicalLines hands back equipment typed only as IObjectWithSubstance, so
    /// callers need a cast to reach anything more specific.
    /// </summary>
    public interface IApparatesManager : zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, IManager, telrara.Objects.IDeactivatableObject
    {
        public List<zennoren.Objects.IObjectWithSubstance> GetApparatesByTechnologicalLines();
        CApparatesDangerEvents EnabledApparatesDangerEvents { get; }
    }

    /// <summary>
    /// ICistern adds only the read-only IsUnderGround to ITank; every other name in its base list
    /// already comes through ITank.
    /// </summary>
    public interface ICistern : ITank, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
            zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
            ISelectedEntityObject, telrara.Objects.IDeactivatableObject, IPointObject, IPolygonObject, IPolylineObject
    {
        public bool IsUnderGround { get; }
    }

    /// <summary>
    /// A flexible connection is placed as a single point through IPointObject rather than as a
    /// vertex list, and its switch-off data comes from ISwitchableByExpence, which brings
    /// ISwitchable with it.
    /// </summary>
    public interface IFlexibleConnection : zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject,
        telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject,
        ISwitchableByExpence, ISwitchable, IPointObject, IImagedObject
    {
        double D { get; }
        int OperationsPerYear { get; }
        double Q { get; }
    }

    /// <summary>
    /// Apart from IFlexibleConnection, the only new base here is ITechApparateLiquid, so a liquid
    /// connection can also be handled as a liquid technological apparatus.
    /// </summary>
    public interface IFlexibleConnectionLiquid : IFlexibleConnection, zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance,
        zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject,
        telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject,
        ISwitchableByExpence, ISwitchable, IPointObject, IImagedObject, ITechApparateLiquid
    {
        zennoren.Objects.ESupplyMethod SupplyMethod { get; set; }
    }

    /// <summary>
    /// The base list of IFuelStation names no risk or calculation interface, whereas
    /// IFuelStationSection lists both; the link runs both ways, with Sections on the station and a
    /// settable Station on each section, two separate members.
    /// </summary>
    public interface IFuelStation : ISwitchable, telrara.Objects.IObject, ICloneable, IPointObject, IGraphicObject, ISelectedEntityObject, IImagedObject, telrara.Objects.IOrderedObject
    {
        void AcceptPipeline(IPipeline pipeline);
        double Q { get; set; }
        public List<IFuelStationSection> Sections { get; }
    }

    public interface IFuelStationSection : IImagedObject, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
            zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject
    {
        IFuelStation Station { get; set; }
        void UpdateName();
        public zennoren.Objects.IVapor Fuel { get; }
        double HoursInYear { get; }
    }

    /// <summary>
    /// IGasStation adds only the read-only P and d to IFuelStation and keeps the settable Q it
    /// inherits.
    /// </summary>
    public interface IGasStation : IFuelStation, ISwitchable, telrara.Objects.IObject, ICloneable, IPointObject, IGraphicObject, ISelectedEntityObject, IImagedObject, telrara.Objects.IOrderedObject
    {
        double P { get; }
        double d { get; }
    }

    /// <summary>
    /// Unlike IPipeline, IMagistral lists IObjectWithSetSubstance; t and D are its only settable
    /// members, while IsUnderGround, IsIncline, IsTransition, IsInCase, HasImprovedMaterial,
    /// HasCorrosionProtection, Depth and WaterArea are read-only.
    /// </summary>
    public interface IMagistral : zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
            zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
            ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, ISwitchableByExpence,
            ISwitchable, IPolylineObject
    {
        double P { get; }
        double t { get; set; }
        double D { get; set; }
        double Delta { get; }
        bool IsUnderGround { get; }
        double Depth { get; }
        bool IsIncline { get; }
        bool IsTransition { get; }
        bool IsInCase { get; }
        bool HasImprovedMaterial { get; }
        bool HasCorrosionProtection { get; }
        EWaterArea WaterArea { get; }
        double L { get; }
        double V { get; }
        double Q { get; }

        double GetVolumeOfAllLine();
        void AcceptPropertiesFromParent();
    }

    public interface IMagistralGas : IMagistral, zennoren.Objects.IObjectWithSetSubstance, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
            zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
            ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, ISwitchableByExpence,
            ISwitchable, IPolylineObject
    {
        zennoren.Objects.IGas Gas { get; }
        zennoren.Objects.EGasState GasState { get; }
    }

    /// <summary>
    /// Placement for the 3D model lives in Location3DModel and Orientation3DModel; the base list
    /// includes polygon and polyline geometry but not IPointObject, so there is no Location or
    /// Orientation here.
    /// </summary>
    public interface IOutdoorInstallationSolid : zennoren.Objects.IOutdoorInstallation, zennoren.Objects.IObjectWithSetSubstance,
        zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
        ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, telrara.Objects.IOrderedObject, IPolygonObject, IPolylineObject, IImagedObject
    {
        public devDept.Geometry.Point3D Location3DModel { get; set; }
        public double Orientation3DModel { get; set; }
        public List<devDept.Eyeshot.Entities.Entity> Get3DModel();
    }

    /// <summary>
    /// IPipeline is a polyline object with a settable d and read-only L and V, and gets its
    /// switch-off data through ISwitchableByExpence.
    /// </summary>
    public interface IPipeline : zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
       zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
       ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, ISwitchableByExpence,
       ISwitchable, IPolylineObject, telrara.Objects.IOrderedObject
    {
        double d { get; set; }
        double L { get; }
        double V { get; }

        double GetVolumeOfAllLine();
        bool IsUnderGround { get; }
    }

    public interface IPipelineGas : IPipeline, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
       zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
       ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, ISwitchableByExpence,
       ISwitchable, IPolylineObject, telrara.Objects.IOrderedObject
    {
        zennoren.Objects.IGas Gas { get; }
        double P { get; }
    }

    /// <summary>
    /// The liquid variant adds Liquid, a settable SupplyMethod of the same enum that
    /// IFlexibleConnectionLiquid uses, and a read-only dP.
    /// </summary>
    public interface IPipelineLiquid : IPipeline, zennoren.Objects.IObjectWithSubstance,
       zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject,
       ICloneable, IGraphicObject, ISelectedEntityObject, telrara.Objects.IDeactivatableObject, ISwitchableByExpence,
       ISwitchable, IPolylineObject, telrara.Objects.IOrderedObject
    {
        zennoren.Objects.ILiquid Liquid { get; }
        zennoren.Objects.ESupplyMethod SupplyMethod { get; set; }
        double dP { get; }
    }

    public interface IPumper : zennoren.Objects.IOutdoorInstallation, zennoren.Objects.IObjectWithSetSubstance,
        zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, telrara.Objects.IOrderedObject, ISwitchableByExpence, ISwitchable, IPointObject
    {
        double Q { get; }
        double OutletDiameter { get; }

    }

    public interface IPumperLiquid : IPumper, zennoren.Objects.IOutdoorInstallation, zennoren.Objects.IObjectWithSetSubstance,
        zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject, zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, telrara.Objects.IOrderedObject, ISwitchableByExpence, ISwitchable, IPointObject
    {
        double dP { get; }
    }

    /// <summary>
    /// SwitchOffMethod and SwitchOffTime are read-only, so through this interface switch-off data
    /// can be read but not changed.
    /// </summary>
    public interface ISwitchable : telrara.Objects.IObject, ICloneable
    {
        ESwitchOffMethod SwitchOffMethod { get; }
        double SwitchOffTime { get; }
    }

    /// <summary>
    /// Adds SwitchOffTimeDict, a telrara CloneableDictionary from double to double.
    /// </summary>
    public interface ISwitchableByExpence : ISwitchable, telrara.Objects.IObject, ICloneable
    {
        telrara.Objects.CloneableDictionary<double, double> SwitchOffTimeDict { get; }
    }

    /// <summary>
    /// ITank's only own member is a settable D; ICistern, ITankFixedCover and ITankFloatCover build
    /// on it, each adding one read-only member.
    /// </summary>
    public interface ITank : zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, IPointObject, IPolygonObject, IPolylineObject
    {
        double D { get; set; }
    }

    /// <summary>
    /// ITankDust does not list ITank, so its D is a separate read-only member, and it is placed
    /// only as a point, without ITank's polygon and polyline bases.
    /// </summary>
    public interface ITankDust : ITechApparateDust, ITechApparate, zennoren.Objects.IObjectWithSetSubstance,
        zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, IPointObject
    {
        double D { get; }
        double H { get; }
    }

    public interface ITankFixedCover : ITank, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, IPointObject, IPolygonObject, IPolylineObject
    {
        double H { get; }
    }

    public interface ITankFloatCover : ITank, zennoren.Objects.IObjectWithSubstance, zennoren.BaseClasses.Calculation.IRiskObject,
        zennoren.BaseClasses.Calculation.ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject,
        ISelectedEntityObject, telrara.Objects.IDeactivatableObject, IPointObject, IPolygonObject, IPolylineObject
    {
        double H { get; }
    }
}

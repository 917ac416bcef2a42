/*
 * Declares calculation-task and danger contracts that expose tables of parametric results,
 * liquid-fire variants that keep data per wind state, and the risk-object base that holds risk
 * values for field points, plus the QfireStatDataInd enum. IWindDependentRiskObject widens the
 * single FieldPoints of IRiskObject to one CFieldPoints per EWindState.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.Graphic;

namespace zennoren.BaseClasses.Calculation
{
    /// <summary>
    /// Each value is the group number times 100 plus the item number minus one, e.g. _2_3 = 202 and
    /// _4_15 = 414, so value / 100 gives the group and value % 100 + 1 gives the item.
    /// </summary>
    public enum QfireStatDataInd
    {
        _1_1 = 100, _1_2 = 101, _1_3 = 102, _1_4 = 103, _1_5 = 104, _1_6 = 105, _1_7 = 106, _1_8 = 107, _1_9 = 108, _1_10 = 109,
        _2_1 = 200, _2_2 = 201, _2_3 = 202, _2_4 = 203, _2_5 = 204, _2_6 = 205, _2_7 = 206, _2_8 = 207,
        _3_1 = 300, _3_2 = 301, _3_3 = 302,
        _4_1 = 400, _4_2 = 401, _4_3 = 402, _4_4 = 403, _4_5 = 404, _4_6 = 405, _4_7 = 406, _4_8 = 407, _4_9 = 408, _4_10 = 409, _4_11 = 410, _4_12 = 411,
        _4_13 = 412, _4_14 = 413, _4_15 = 414,
    }

    public interface ICalcTask : IRiskObject, ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, IReportingObject, ILineChartObject, IChartObject
    {
        Dictionary<BaseClasses.Results.IParametricResult, string> TableContentForParametricResults { get; }
    }

    /// <summary>
    /// DangerValues pairs each Distance with a heatFlux; CiviliansDeadCount has no setter, and
    /// UpdateCiviliansDeadCount is this interface's only mutating member.
    /// </summary>
    public interface IDanger : IRiskObject, ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, IImagedObject, IReportingObject, ILineChartObject, IChartObject
    {
        (double Distance, double heatFlux)[] DangerValues { get; }
        Dictionary<BaseClasses.Results.IParametricResult, string> TableContentForParametricResults { get; }

        double CiviliansDeadCount { get; }
        void UpdateCiviliansDeadCount();
    }

    public interface ILiquidFireCalcTask : ICalcTask, IRiskObject, ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, IReportingObject, ILineChartObject, IChartObject,
        IWindDependentRiskObject
    {
        /// <summary>
        /// Unlike the other per-wind maps, this one is keyed by double rather than EWindState, and
        /// each value is an array of (X, Q) pairs.
        /// </summary>
        Dictionary<double, (double X, double Q)[]> HeatFluxValuesByWind { get; }

        EWindState ActiveWindState { get; set; }
        Dictionary<EWindState, double> ConditionalProbabilitiesByWind { get; }
    }

    public interface ILiquidFireDanger : IDanger, IRiskObject, ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject, IImagedObject, IReportingObject, ILineChartObject, IChartObject,
        IWindDependentRiskObject
    {
        /// <summary>
        /// ActiveWindState is declared both here and in ILiquidFireCalcTask, since neither
        /// interface inherits from the other.
        /// </summary>
        EWindState ActiveWindState { get; set; }
        Dictionary<EWindState, double> CiviliansDeadCountByWind { get; }
    }

    public interface IRiskObject : ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject
    {
        List<double> RiskValuesInPoints { get; }
        HashSet<int> PointsForEntity { get; }

        CFieldPoints FieldPoints { get; }
    }
    public interface IWindDependentRiskObject : IRiskObject, ICalculatingObject, telrara.Objects.IObject, ICloneable, IGraphicObject, ISelectedEntityObject
    {
        Dictionary<EWindState, CFieldPoints> FieldPointsByWind { get; }
    }
}

/*
 * Computes, for leaks from flexible connections, pipelines and mains, the outflow rate, the
 * released volume and mass, the spill area and the vapour mass, and writes every step into the
 * `_latex` report as it goes. Each `Calc_` method takes a hole diameter `d` in millimetres and
 * fills the shared protected fields in a fixed order: rate, switch-off time, volume, area, then
 * `CalcRiskPolygon`, mass and vapour. The helper methods `Calc_m_vapor`, `CalcDeltaIfOverheated`
 * and `CalcQmassLiquifiedGasByPressure` read and overwrite those same fields. `initialize`
 * registers properties over the fields, and the report strings are read from them, so each field
 * is set before it is formatted. `CalculateThis` then measures distances from the mesh points to
 * the resulting `RiskPolygon`, a translucent scene entity is kept in step with that polygon, and
 * `Clear` resets the cached flag, the entity, the polygon and the distance tables.
 */
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using telrara.Buses;
using telrara.Executors;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LaTeX;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    /// <summary>
    /// Инцидент. Сценарий риска - это несанкционированный выход РВ, вероятность реализации которого 1.
    /// </summary>
    abstract class CFlowingIncident : CIncident, IFlowingIncident
    {

        /// <summary>
        /// Расход, кг/с
        /// </summary>
        protected double _Qmass;

        /// <summary>
        /// Расход, куб.м/с
        /// </summary>
        protected double _Qvol;

        /// <summary>
        /// Объем вылившейся жидкости, куб.м
        /// </summary>
        protected double _FlowedOutVolume;

        /// <summary>
        /// Масса вылившейся жидкости, кг
        /// </summary>
        protected double _FlowedOutMass;

        /// <summary>
        /// Площадь пролива, кв.м
        /// </summary>
        protected double _FlowingSquare;

        /// <summary>
        /// Время испарения, с
        /// </summary>
        protected double _TimeOfVaporing;

        /// <summary>
        /// Признак того, нужно ли считать массу паров. Определяется по наличию событий взрыва
        /// или вспышки в дереве событий инцидента.
        /// </summary>
        private bool? _IsVaporCalculatingNeeded;

        /// <summary>
        /// Масса испарившейся жидкости, кг
        /// </summary>
        protected double _m_vapor;

        /// <summary>
        /// Масса мгновенно испарившейся жидкости, кг
        /// </summary>
        protected double _m_vaporInstantly;

        /// <summary>
        /// Сущность разлитой жидкости
        /// </summary>
        protected Entity _flowingEntity;

        /// <summary>
        /// Массовая скорость испарения, кг/м^2*с
        /// </summary>
        protected double _W;

        /// <summary>
        /// Вычислить многоугольник поверхности пролива.
        /// </summary>
        protected abstract void CalcRiskPolygon();

        /// <summary>
        /// Расчет выхода жидкости при разгерметизации гибкого соединения.
        /// </summary>
        protected void Calc_FlexibleConnectionLiquid(CFlexibleConnectionLiquid flexibleConnectionLiquid, double d)
        {
            // Only subcooled liquid is handled here: any temperature above the boiling point stops
            // the calculation with an exception, before anything is written to the report.
            double t = flexibleConnectionLiquid.t;
            if (t > flexibleConnectionLiquid.Liquid.Tkip)
                throw new ZennoRenNotSupportedException("Расчет испарения перегретой жидкости в данном типе оборудования (" + flexibleConnectionLiquid.Name + ") не предусмотрен.", flexibleConnectionLiquid);

            // Only the report uses this value. The incident frequency `_Q` is split into a
            // per-operation frequency, then shown multiplied back by `OperationsPerYear` so that
            // the product equals Q. For example, Q = 1e-3 with 100 operations prints 1e-5 · 100.
            double eventOccurrence = _Q / flexibleConnectionLiquid.OperationsPerYear;
            _latex.AddParagraph("Частота возникновения: $" + eventOccurrence.ToStringExToLatex("e3") + " \\cdot " + flexibleConnectionLiquid.Str("OperationsPerYear") + " = " + this.StrF("Q") + "$.");

            var dstr = d.ToStringExToLatex("0.#");
            _latex.AddParagraph("Объемный расход истечения жидкости:");

            // The supply method picks the outflow formula. Both branches use the same discharge
            // coefficient of 0.7 and the hole area `π·d²·1e-6/4` in m². Any other method throws
            // before a rate exists.
            switch (flexibleConnectionLiquid.SupplyMethod)
            {
                case ESupplyMethod.ByGravity:
                    // This is gravity outflow, 0.7·A·√(2gH), where 19.62 is the 2·9.81 shown in
                    // the report. For d = 50 mm and H = 2 m: A = 0.0019635 m² and √39.24 = 6.264,
                    // so Qvol = 0.7·0.0019635·6.264 ≈ 0.0086 m³/s.
                    _Qvol = 0.7 * (Math.PI * d * d * 1E-6 / 4) * Math.Sqrt(19.62 * flexibleConnectionLiquid.Hliquid);
                    _latex.AddEquation(String.Format(@"Q_\text{{ж}} = \mu \cdot \pi d^2 /4 \cdot \sqrt{{2gH_\text{{ж}}}} 
                            = {0} \cdot \pi \cdot {1}^2 \cdot 10^{{-6}} /4 \cdot \sqrt{{2 \cdot 9{{,}}81 \cdot {2}}} = {3}.", 0.7, dstr, flexibleConnectionLiquid.Str("Hliquid"), this.StrF("Qvol")));
                    break;
                case ESupplyMethod.ByPressure:
                    // Pressure-driven outflow, with `dP` multiplied by 1000 before it is divided
                    // by the liquid density. For d = 50 mm, dP = 100 and ρ = 1000: √200 = 14.14,
                    // so Qvol = 0.7·0.0019635·14.14 ≈ 0.0194 m³/s.
                    _Qvol = 0.7 * (Math.PI * d * d * 1E-6 / 4) * Math.Sqrt(2 * flexibleConnectionLiquid.dP * 1000 / flexibleConnectionLiquid.Liquid.Ro_liquid);
                    _latex.AddEquation(String.Format(@"Q_\text{{ж}} = \mu \cdot \pi d^2 /4 \cdot \sqrt{{2 \cdot \Delta P / \rho_\text{{ж}}}} 
                        = {0} \cdot \pi \cdot {1}^2 \cdot 10^{{-6}} /4 \cdot \sqrt{{2 \cdot {2} \cdot 10^{{3}} / {3}}} = {4}.",
                        0.7, dstr, flexibleConnectionLiquid.Str("dP"), flexibleConnectionLiquid.Liquid.Str("Ro_liquid"), this.StrF("Qvol")));
                    // The pressure-driven rate cannot exceed the connection's rated flow `Q`,
                    // which is given per hour and so is divided by 3600. With Q = 36 the cap is
                    // 0.01 m³/s, so the 0.0194 from the example above is replaced by 0.01.
                    if (_Qvol > flexibleConnectionLiquid.Q / 3600)
                    {
                        _Qvol = flexibleConnectionLiquid.Q / 3600;
                        _latex.AddParagraph("Объемный расход истечения жидкости принимается равным производительности насоса:");
                        _latex.AddEquation("Q_ж = " + flexibleConnectionLiquid.Str("Q") + " / 3600 = " + this.StrF("Qvol") + ".");
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The mass rate is derived from the final, possibly capped, volume rate. It must be
            // set before `GetSwitchOffTime`, because expense-based switch-off uses the mass rate.
            _Qmass = _Qvol * flexibleConnectionLiquid.Liquid.Ro_liquid;
            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot "
                + flexibleConnectionLiquid.Liquid.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");

            // The switch-off time is reported only for the expense-based method. For other methods
            // it comes from a fixed setting, or is 3600 s when the object cannot be switched off.
            double tswitchoff = GetSwitchOffTime(flexibleConnectionLiquid, _Qmass);
            if (flexibleConnectionLiquid.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

            _latex.AddParagraph("Объем вылившейся жидкости:");
            // The released volume is the rate multiplied by the time until switch-off. No line
            // volume is added for a flexible connection, unlike the pipeline methods.
            _FlowedOutVolume = _Qvol * tswitchoff;
            _latex.AddEquation(String.Format(@"V_\text{{ж}} = {0} \cdot {1} = {2}.",
                this.Str("Qvol"), tswitchoff, this.StrF("FlowedOutVolume")));

            // The released volume is capped at the connection's own volume `V`. For example, 0.01
            // m³/s over 3600 s gives 36 m³, which is cut to V when V is smaller.
            if (_FlowedOutVolume > flexibleConnectionLiquid.V)
            {
                _FlowedOutVolume = flexibleConnectionLiquid.V;
                _latex.AddParagraph("Объем вылившейся жидкости не может превышать объем автоцистерны, поэтому принимается:");
                _latex.AddEquation(@"V_\text{ж} = " + this.StrF("FlowedOutVolume") + ".");
            }

            // The spill area is the volume times the zone's flowing rate coefficient
            // `FlowingRate`. For 20 m³ and a rate of 5 the area is 100 m².
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation(String.Format(@"F_\text{{П}} = f_\text{{Р}} \cdot V_\text{{ж}} = {0} \cdot {1} = {2}.",
                IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));

            // `CalcRiskPolygon` is called only after `_FlowingSquare` is known and before the mass
            // and vapour steps, in every branch of this class that produces a spill.
            CalcRiskPolygon();

            // `_FlowedOutMass` must be set before the evaporation time is chosen and before
            // `Calc_m_vapor`, which caps the vapour mass at this value.
            _FlowedOutMass = _FlowedOutVolume * flexibleConnectionLiquid.Liquid.Ro_liquid;
            _latex.AddParagraph("Масса вылившейся жидкости:");
            _latex.AddEquation(@"m_\text{ж} = V_\text{ж} \cdot \rho_\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot "
                + flexibleConnectionLiquid.Liquid.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            // Vapour mass is computed only when the event tree below the incident contains an
            // explosion or a flash. Otherwise `_m_vapor` keeps whatever value it already had.
            if (IsVaporCalculatingNeeded)
            {
                // The evaporation time is 900 s for a spill under 20 kg and 3600 s otherwise. For
                // example, 19.9 kg gives 900 s and exactly 20 kg gives 3600 s.
                _TimeOfVaporing = _FlowedOutMass < 20 ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}~c$.", _TimeOfVaporing));
                // `t` is already known to be at or below the boiling point here, so `Calc_m_vapor`
                // uses it unchanged.
                Calc_m_vapor(flexibleConnectionLiquid.Liquid, t);
            }
        }

        /// <summary>
        /// Расчет выхода газа при разгерметизации магистрали.
        /// </summary>
        protected void Calc_MagistralGas(CMagistralGas magistral, double d)
        {
            // `p` holds `magistral.P` multiplied by 1000. The same value feeds the liquefied
            // branch, through `CalcQmassLiquifiedGasByPressure`, and the compressed-gas branch as
            // `P`.
            double p = magistral.P * 1000;
            IGas gas = magistral.Gas;
            EGasState gasLiquefied = magistral.GasState;
            double T = magistral.t;
            string t = magistral.Str("t");

            // A liquefied gas is treated as a two-phase release: a liquid-phase jet, an instant
            // flash fraction and a pool that evaporates. A compressed gas goes to the `else`
            // branch, which yields only a released gas mass in `_m_vapor`.
            if (gasLiquefied == EGasState.Liquified)
            {
                // This call sets `_Qmass` for the liquid phase and appends its derivation to the
                // report. The throughput check below may then overwrite it.
                CalcQmassLiquifiedGasByPressure(gas, p, d, T);

                // Расход сжиженного газа не может превышать пропускной способности трубопровода
                double _CheckQmass = magistral.Q / 3600 * gas.Ro_liquid;
                double _CheckQvol = magistral.Q;
                string _CheckQ = magistral.Str("Q");
                // When the computed liquid-phase rate exceeds the line throughput, both rates are
                // taken from the throughput. Otherwise the volume rate is derived from the mass
                // rate. Example: Q = 36 and ρ = 500 give a cap of 36/3600·500 = 5 kg/s.
                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовый расход истечения жидкой фазы принимается равным пропускной способности трубопровода:");
                    _latex.AddEquation(@"G_ж = " + _CheckQ + " \\cdot " + gas.Str("SUG_Ro_liquid") + " / 3600 = " + this.StrF("Qmass") + ".");

                    _Qvol = _CheckQvol / 3600;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = " + _CheckQ + " / 3600 = " + this.StrF("Qvol") + "$.");
                }
                else
                {
                    _Qvol = _Qmass / gas.Ro_liquid;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = G_ж / \\rho_ж = " + this.Str("Qmass") + " / " +
                        gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qvol") + "$.");
                }

                // The switch-off time is asked for with the capped mass rate, so an expense-based
                // switch-off sees the same rate that is reported.
                double tswitchoff = GetSwitchOffTime(magistral, _Qmass);
                string tswitchoff_ = tswitchoff.ToStringExToLatex("0.#");
                if (magistral.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                // The whole line volume is treated as released in addition to the flow until
                // switch-off. For 0.01 m³/s over 120 s plus a 3 m³ line, V = 1.2 + 3 = 4.2 m³.
                double _V_tech = magistral.GetVolumeOfAllLine();
                double flowedOutVolume = _Qvol * tswitchoff;
                string _V_tech_ = _V_tech.ToStringExToLatex("0.###");
                string strvol = _V_tech_ + "~" + telrara.Properties.Resources.muM3.ToLatexEquationString();
                _latex.AddParagraph("Объем трубопровода составляет $" + strvol + "$.");
                flowedOutVolume += _V_tech;
                string flowedOutVolume_ = flowedOutVolume.ToStringExToLatex("0.#");
                _latex.AddParagraph("Объем вышедшего сжиженного газа: $V_ж = " + this.Str("Qvol") + " \\cdot " + tswitchoff_ + " + " + _V_tech_ + " = " +
                    flowedOutVolume_ + "~\\text{" + telrara.Properties.Resources.muM3 + "}$.");

                // For a main, the outflow time equals the switch-off time. No apparatus volume
                // limit shortens it here, unlike the pipeline and flexible-connection methods.
                double outflowTime = tswitchoff;
                string outflowTime_ = outflowTime.ToStringExToLatex("0.#");

                // `mass` is the total liquid-phase mass before the flash split. Later it bounds
                // the surface evaporation through `(1 − delta)·mass`.
                double mass = flowedOutVolume * gas.Ro_liquid;
                string mass_ = mass.ToStringExToLatex("0.#");
                _latex.AddParagraph("Масса вышедшего газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж = " + flowedOutVolume_ + " \\cdot " +
                    gas.Str("SUG_Ro_liquid") + " = " + mass_ + "~\\text{" + telrara.Properties.Resources.muKg + "}$.");

                // Доля мгновенно испаряющейся жидкости при выбросе
                double Cp = gas.Cp_liquid;
                string Cp_ = gas.Str("Cp_liquid");
                double Ta = T;
                string Ta_ = t;
                double Tb = gas.Tkip;
                string Tb_ = gas.Str("SUG_Tkip");
                // A negative boiling temperature is wrapped in parentheses so that the report
                // prints "Ta − (Tb)" rather than a double minus.
                if (Tb < 0)
                    Tb_ = "(" + Tb_ + ")";

                double Lg = gas.L_Jperkg;
                string Lg_ = gas.Str("SUG_L_Jperkg");
                double delta;
                string delta_;

                // When the gas is not above its boiling point nothing flashes. `delta` stays 0, so
                // the whole volume forms the pool and the surface-evaporation branch runs.
                if (Ta <= Tb)
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    delta_ = "0";
                }
                else
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    // The flash fraction is 1 − exp(−Cp·(Ta − Tb)/Lg), capped at 0.95. For Cp =
                    // 2000, Ta − Tb = 50 and Lg = 400000, the exponent is −0.25, so delta = 1 −
                    // 0.7788 ≈ 0.22.
                    delta = Math.Min(1 - Math.Exp(-Cp * (Ta - Tb) / Lg), 0.95);
                    // Since Ta > Tb on this path, a negative `delta` can come only from a
                    // non-positive `Cp` or `Lg` in the gas data. The calculation then stops and
                    // names those two parameters.
                    if (delta < 0)
                    {
                        throw new ZennoRenNotSupportedException("Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"" + gas.SubstanceName + "\". Проверьте параметры: "
                            + zennoren.Properties.Resources.MolarHeatOfVaporization + " и "
                            + zennoren.Properties.Resources.CpLiquid + ".", gas);
                    }
                    delta_ = delta.ToStringExToLatex("0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + Cp_ + "(" + Ta_ +
                        " - " + Tb_ + ")}{" + Lg_ + "} \\right) = " + delta_ + ".");
                }

                // At `delta` ≥ 0.35 the whole released mass is taken as the cloud: the rate times
                // the outflow time. The surface-evaporation block below is skipped, so this
                // `_m_vapor` is the final value.
                if (delta >= 0.35)
                {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    // This uses the rate multiplied by time and does not include the line volume
                    // that `mass` contains.
                    _m_vapor = _Qmass * outflowTime;
                    _latex.AddEquation("m_п = " + this.Str("Qmass") + " \\cdot " + outflowTime_ + " = " + this.StrF("m_vapor") + ".");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // The pool volume excludes the flashed share. For 4.2 m³ with `delta` = 0.22, the
                // pool is 0.78·4.2 ≈ 3.28 m³. This reduced volume drives the area and the pool
                // mass.
                _FlowedOutVolume = (1 - delta) * flowedOutVolume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + delta_ + ") \\cdot " + flowedOutVolume_ + " = " + this.StrF("FlowedOutVolume") + ".");

                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                // The area comes from the pool volume after the flash, not from the full released
                // volume.
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation(String.Format(@"F_\text{{П}} = f_\text{{Р}} \cdot V_\text{{пр}} = {0} \cdot {1} = {2}.",
                    IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));

                // The risk polygon is rebuilt from the pool area before the pool mass and the
                // evaporation are computed, the same order as the other branches.
                CalcRiskPolygon();

                _latex.AddParagraph("Масса вылившейся жидкости:");
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation(@"m_\text{пр} = V_\text{пр} \cdot \rho_\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

                // The pool mass below 20 kg selects a 900 s evaporation window, otherwise 3600 s.
                // That window feeds the surface-evaporation integral.
                _TimeOfVaporing = _FlowedOutMass < 20 ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}$~c.", _TimeOfVaporing));
                // Below the 0.35 threshold the vapour is the flashed part plus what evaporates
                // from the pool by heat drawn from the ground surface.
                if (delta < 0.35)
                {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");
                    var lambda = IndustrialZone.PanLambda;
                    var lambda_ = lambda.ToStringExToLatex("0.#");
                    var cb = IndustrialZone.PanC;
                    var cb_ = cb.ToStringExToLatex("0.#");
                    var pan_ro = IndustrialZone.PanRo;
                    var pan_ro_ = pan_ro.ToStringExToLatex("0.#");
                    // The ground temperature `T0` is fixed at 20 in both the computation and the
                    // report text.
                    double temp_ze = 20;
                    var temp_ze_ = "20";
                    // `wtemp` is the time-independent factor √(λ·C·ρ)·(T0 − Tb)/(Lg·√π). The
                    // evaporation rate is `wtemp`/√t, so it falls as the ground cools.
                    var wtemp = (Math.Pow(lambda * cb * pan_ro, 0.5) * (temp_ze - Tb)) / Lg / Math.Pow(Math.PI, 0.5);
                    // This first value, the rate at t = 10 s, is kept only long enough to format
                    // the starting rate for the report. The next assignment replaces it.
                    _W = wtemp / Math.Pow(10, 0.5);
                    var str_w = this.StrF("W");
                    // `_W` keeps the rate at the end of the evaporation window. For t = 3600 s
                    // that is `wtemp`/60.
                    _W = wtemp / Math.Pow(_TimeOfVaporing, 0.5);
                    var str_w_ = this.StrF("W");
                    _latex.AddParagraph(String.Format("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от ${0}$ в начале процесса до ${1}$ (при $t_и = {2}$~с).", str_w, str_w_, _TimeOfVaporing));

                    // This integrates `wtemp`/√t from 10 s to the window end, giving 2·`wtemp`·(√t
                    // − √10), times the pool area. For t = 3600 that is 2·`wtemp`·(60 − 3.162) =
                    // 113.7·`wtemp` per m².
                    double m_vapor_surface = _FlowingSquare * 2 * wtemp * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10, 0.5));
                    _m_vapor = m_vapor_surface;
                    _latex.AddParagraph(String.Format("За {0}~с масса паров, образовавшихся с поверхности пролива, составит:", _TimeOfVaporing));
                    _latex.AddEquation(@"m_\text{п.пр} = F_П \cdot \int\limits_0^{" + _TimeOfVaporing + @"} \frac{\left( \lambda_s \cdot C_s \cdot \rho_s \right) ^{0{,}5} \cdot \left( T_0 - T_b \right)}{L_g \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и =");
                    _latex.AddEquation("= " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{" + _TimeOfVaporing + "} \\frac{\\left( " + lambda_ + " \\cdot " + cb_ +
                        " \\cdot " + pan_ro_ + " \\right) ^{0{,}5}" + @" \cdot \left( " + temp_ze_ + " - " + Tb_ + @" \right)}{" + Lg_ + @" \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и = " + this.StrF("m_vapor") + ".");

                    // The surface vapour cannot exceed the liquid left after the flash, `(1 −
                    // delta)·mass`. When the integral exceeds that, the integral's value is
                    // replaced by the cap.
                    double m_vol = (1 - delta) * mass;
                    if (m_vapor_surface > m_vol)
                    {
                        m_vapor_surface = m_vol;
                        _m_vapor = m_vapor_surface;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }

                    // The final vapour mass is the flashed share of the rate times the outflow
                    // time, plus the surface part. The earlier assignments to `_m_vapor` only
                    // served the intermediate report lines.
                    _m_vapor = delta * _Qmass * outflowTime + m_vapor_surface;
                    string m_vapor_surface_ = m_vapor_surface.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Общая масса паров составит:");
                    _latex.AddEquation(@"m_п = \delta \cdot G_ж \cdot t_\text{откл} + m_\text{п.пр} = " + delta_ + " \\cdot " +
                        this.Str("Qmass") + " \\cdot " + outflowTime_ + " + " + m_vapor_surface_ + " = " + this.StrF("m_vapor") + ".");
                    // Leaves the method once the full two-phase result is in `_m_vapor`.
                    return;
                }
            }
            else
            {
                // From here on is the compressed-gas branch. It has no pool, area or polygon, and
                // its result is only the released gas mass in `_m_vapor`.
                double diametrMm2 = Math.PI * d * d * 1E-6 / 4;
                string diametrMm2_ = diametrMm2.ToStringExToLatex("e3");

                double P = p;
                string P_ = P.ToString("0");

                // The gas density at this temperature and pressure comes with its own report
                // fragment and a formatted value. The fragment is appended before the outflow
                // equations that use it.
                double Ro = gas.getRo_gas(T, P, out var _Ro_, out var roLatex);
                _latex.Append(roLatex);
                // Соотношение Pa/Pv
                double PysP = 101300 / P / 1000;

                (getProperty("Qmass") as CDoubleProperty).Format = "e3";

                // `PysP` equals 101.3/P, the ambient-to-line pressure ratio printed in the report.
                // At or above 0.402 subcritical outflow is used; below it, supercritical. For
                // example, P = 200 gives 0.51, which is subcritical, and P = 500 gives 0.20, which
                // is supercritical.
                if (PysP >= 0.402)
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} \\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");
                    // This is subcritical outflow with a discharge coefficient of 0.8 and an
                    // exponent of 1.4, written as γ in the report. The pressure is multiplied by
                    // 1000 inside the root.
                    _Qmass = diametrMm2 * 0.8 * Math.Pow(P * 1000 * Ro * (2 * 1.4 / (1.4 - 1)) * Math.Pow(PysP, 2 / 1.4) * (1 - Math.Pow(PysP, (1.4 - 1) / 1.4)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \left( \frac{2 \cdot \gamma}{\gamma - 1} \right) \cdot {\left( \frac{P_a}{P_V} \right)}^{2 / \gamma} \cdot \left( 1 - {\left( \frac{P_a}{P_V} \right)}^{\gamma - 1 / \gamma} \right) \right]}^{1/2} = " + diametrMm2_ + @" \cdot 0{{,}}8 \times");
                    _latex.AddEquation(@"\times {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot \left( \frac{2 \cdot 1{{,}}4}{1{{,}}4 - 1} \right) \cdot {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{2/1{{,}}4} \cdot \left( 1 - {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{1{{,}}4 - 1 / 1{{,}}4} \right) \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }
                else
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} < {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                    // This is supercritical (choked) outflow. The rate no longer depends on
                    // `PysP`, only on P, ρ and the constant term (2/2.4)^(2.4/0.4).
                    _Qmass = diametrMm2 * 0.8 * Math.Pow(P * 1000 * Ro * 1.4 * Math.Pow((2 / (1.4 + 1)), (1.4 + 1) / (1.4 - 1)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \gamma {\left( \frac{2}{\gamma + 1} \right)}^{(\gamma + 1 )/(\gamma - 1)} \right]}^{1/2} = ");
                    _latex.AddEquation(@"= " + diametrMm2_ + @" \cdot 0{{,}}8 \cdot {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot 1{{,}}4 {\left( \frac{2}{1{{,}}4 + 1} \right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }

                // The gas rate is capped at the line throughput converted to a mass rate with the
                // same gas density. For example, Q = 3600 and ρ = 10 give 10 kg/s.
                double _CheckQmass = magistral.Q / 3600 * Ro;
                string _CheckQmass_ = magistral.Str("Q");
                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовая скорость истечения газа принимается равной пропускной способности трубопровода:");
                    _latex.AddEquation(@"G = " + _CheckQmass_ + " \\cdot " + _Ro_ + @" / 3600 = " + this.StrF("Qmass") + @".");
                }

                double tswitchoff = GetSwitchOffTime(magistral, _Qmass);
                string tswitchoff_ = tswitchoff.ToString();
                if (magistral.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                // The released gas is the rate multiplied by the switch-off time. No line contents
                // and no apparatus cap are added for a main, unlike `Calc_PipelineGas`.
                _m_vapor = _Qmass * tswitchoff;
                _latex.AddEquation("m_Г = G \\cdot " + tswitchoff_ + " = " + this.Str("Qmass") + " \\cdot " +
                    tswitchoff_ + " = " + this.StrF("m_vapor") + ".");
            }
        }

        /// <summary>
        /// Расчет выхода жидкости при разгерметизации трубопровода или магистрали.
        /// </summary>
        protected void Calc_PipelineLiquid(IObjectWithSubstance objectWithSubstance, double d)
        {
            // Without a substance no density is known, so the method stops with an exception that
            // names the object's inlet property.
            if (objectWithSubstance.Substance == null)
                throw new ZennoRenNotSupportedException(Resources.PropertyNotDefined + objectWithSubstance.getName() + "." + Resources.Inlet, objectWithSubstance);

            // Only the report is written here; `Q` itself is computed elsewhere. Depending on
            // which multipliers exist and differ from 1, the text shows Q alone, Qrate times one
            // factor, or Qrate times two factors.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1)
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} \\cdot {2:0.###} = {3}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, PropertyOnWhichDependsEx.Value, this.StrF("Q")));

            ILiquid substance_ = objectWithSubstance.Substance as ILiquid;
            double t;
            double iVolume;
            double dP;
            ESupplyMethod supplyMethod;
            // Supply method, pressure difference, temperature and line volume are gathered per
            // object kind. Any object that is neither a liquid pipeline nor a main throws.
            if (objectWithSubstance is zennoren.BaseClasses.Apparates.IPipelineLiquid)
            {
                var pipelineLiq = objectWithSubstance as zennoren.BaseClasses.Apparates.IPipelineLiquid;
                supplyMethod = pipelineLiq.SupplyMethod;
                dP = pipelineLiq.dP;
                t = pipelineLiq.getObjectCast<ITechApparateLiquid>().t;
                iVolume = pipelineLiq.GetVolumeOfAllLine();
            }
            else if (objectWithSubstance is zennoren.BaseClasses.Apparates.IMagistral)
            {
                // A main is always treated as pressure-fed, with `dP` set to `magistral.P`
                // multiplied by 1000.
                var magistral = objectWithSubstance as zennoren.BaseClasses.Apparates.IMagistral;
                supplyMethod = ESupplyMethod.ByPressure;
                dP = magistral.P * 1000;
                t = magistral.t;
                iVolume = magistral.GetVolumeOfAllLine();
            }
            else
                throw new NotImplementedException();

            string dP_ = dP.ToString("0.0");

            // Расчитываем объемный расход в зависимости от способа подачи жидкости
            string dstr = d.ToStringExToLatex("0.#");
            // Each supply method sets `_Qvol` and reports it, except vacuum, which ends the
            // calculation with no spill.
            switch (supplyMethod)
            {
                case ESupplyMethod.ByGravity:
                    // The liquid height for gravity flow is read from the apparatus at the inlet.
                    // Without an inlet apparatus there is no head, so an exception is thrown.
                    var piplineFluid_inlet = objectWithSubstance.Inlet.getObject<ITechApparateLiquid>();
                    if (piplineFluid_inlet != null)
                    {
                        _Qvol = 0.7 * (Math.PI * d * d * 1E-6 / 4) * Math.Sqrt(19.62 * piplineFluid_inlet.Hliquid);
                        _latex.AddParagraph("Объемный расход истечения жидкости:");
                        _latex.AddEquation(String.Format(@"Q_\text{{ж}} = \mu \cdot \pi d^2 /4 \cdot \sqrt{{2gH_\text{{ж}}}} 
                                = {0} \cdot \pi \cdot {1}^2 \cdot 10^{{-6}} /4 \cdot \sqrt{{2 \cdot 9{{,}}81 \cdot {2}}} = {3}.", 0.7, dstr, piplineFluid_inlet.Str("Hliquid"), this.StrF("Qvol")));
                    }
                    else
                        throw new ZennoRenNotSupportedException("pipelineLiquid.Inlet.Hliquid not defined", objectWithSubstance);
                    break;
                case ESupplyMethod.ByPressure:
                    // The same pressure-driven formula as for flexible connections, with the
                    // liquid density taken from the object's substance.
                    _Qvol = 0.7 * (Math.PI * d * d * 1E-6 / 4) * Math.Sqrt(2 * dP * 1000 / substance_.Ro_liquid);
                    _latex.AddParagraph("Объемный расход истечения жидкости:");
                    _latex.AddEquation(String.Format(@"Q_\text{{ж}} = \mu \cdot \pi d^2 /4 \cdot \sqrt{{2 \cdot \Delta P / \rho_\text{{ж}}}} 
                        = {0} \cdot \pi \cdot {1}^2 \cdot 10^{{-6}} /4 \cdot \sqrt{{2 \cdot {2} \cdot 10^{{3}} / {3}}} = {4}.",
                        0.7, dstr, dP_, substance_.Str("Ro_liquid"), this.StrF("Qvol")));
                    // Если объемный расход больше производительности насоса, расход принимается равным производительности насоса
                    if (objectWithSubstance is zennoren.BaseClasses.Apparates.IPipeline
                        && TryGetPipelinePumper(objectWithSubstance as zennoren.BaseClasses.Apparates.IPipeline, out var pipelinePumper)
                        && _Qvol > pipelinePumper.Q / 3600)
                    {
                        _Qvol = pipelinePumper.Q / 3600;
                        _latex.AddParagraph("Объемный расход истечения жидкости принимается равным производительности насоса:");
                        _latex.AddEquation(@"Q_ж = " + pipelinePumper.Str("Q") + " / 3600 = " + this.StrF("Qvol") + ".");
                    }
                    else
                    {
                        // Checked only when the pump cap did not apply: a pipeline without a pump,
                        // or one whose rate was already within the pump's capacity. For a pipeline
                        // the cast gives null, so only a main is capped here, by its throughput.
                        var magistral = objectWithSubstance as zennoren.BaseClasses.Apparates.IMagistral;
                        if (magistral != null && _Qvol > magistral.Q / 3600)
                        {
                            _Qvol = magistral.Q / 3600;
                            _latex.AddParagraph("Объемный расход истечения жидкости принимается равным пропускной способности трубопровода:");
                            _latex.AddEquation(@"Q_ж = " + magistral.Str("Q") + " / 3600 = " + this.StrF("Qvol") + ".");
                        }
                    }
                    break;
                case ESupplyMethod.ByVacuum:
                    {
                        // For a suction line no spill is computed. Every child object of this
                        // incident is deleted through the message bus first, and the method
                        // returns with the flow fields left as they were.
                        var childs = getChildsCast<IObject>();
                        if (childs.Any())
                        {
                            // One delete query is reused for every child; only its "Object"
                            // parameter is replaced before each send.
                            CQuery delQuery = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                            delQuery.setParameter("IsShowQueryDialog", false);
                            delQuery.setParameter("IsChangeCursorAfterDeleting", false);
                            delQuery.setParameter("IsLockUndo", true);
                            childs.ForEach(child =>
                            {
                                delQuery.setParameter("Object", child);
                                MessageBus.sendQuery(delQuery);
                            });
                        }
                        _latex.AddParagraph("Так как трубопровод всасывающий, при его разгерметизации разлив жидкости не происходит.");
                        return;
                    }
                default:
                    throw new NotImplementedException();

            }
            // The mass rate follows from the final, possibly capped, volume rate and the
            // substance's liquid density.
            _Qmass = _Qvol * substance_.Ro_liquid;

            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot "
                + substance_.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");

            // Определяем время отключения
            var switched = objectWithSubstance as zennoren.BaseClasses.Apparates.ISwitchable;
            // The object must be switchable: `switched` is read just below for the method check,
            // so any other object ends here with an exception.
            if (!(objectWithSubstance is zennoren.BaseClasses.Apparates.ISwitchable))
            {
                throw new NotImplementedException();
            }
            var tswitchoff = GetSwitchOffTime(objectWithSubstance, _Qmass);
            if (switched.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

            string vol_ = iVolume.ToStringExToLatex("0.###");

            string volstr = vol_ + "~" + telrara.Properties.Resources.muM3;
            _latex.AddParagraph("Объем трубопровода составляет $" + volstr + "$.");
            // Объем вылившейся жидкости
            _FlowedOutVolume = _Qvol * tswitchoff + iVolume;

            // `StrF` gives two formatted strings for the volume. The second is printed as the
            // result of the next equation and the first is used as the operand in the later mass
            // and area equations.
            this.StrF("FlowedOutVolume", out var vol_1_, out var vol_2_);
            _latex.AddParagraph("Объем вылившейся жидкости:");
            _latex.AddEquation(String.Format(@"V_ж = {0} \cdot {1} + {2} = {3}.",
                this.Str("Qvol"), tswitchoff, vol_, vol_2_));

            // For a pipeline the spill cannot exceed the liquid held in the inlet apparatus,
            // `V·FillRate`. For example, V = 50 and FillRate = 0.8 cap it at 40 m³.
            if (objectWithSubstance is zennoren.BaseClasses.Apparates.IPipeline)
            {
                var apparate = objectWithSubstance.Inlet.getObjectCast<ITechApparateLiquid>();
                var maxVol = apparate.V * apparate.FillRate;
                if (_FlowedOutVolume > maxVol)
                {
                    _FlowedOutVolume = maxVol;
                    _latex.AddParagraph("Объем вылившейся жидкости не может превышать объем жидкости в аппарате, поэтому: $V_ж = V_\\text{ж.а} = " + this.StrF("FlowedOutVolume") + "$.");
                }
            }

            _latex.AddParagraph("Масса вылившейся жидкости:");
            _FlowedOutMass = _FlowedOutVolume * substance_.Ro_liquid;
            _latex.AddEquation(@"m_\text{ж} = V_\text{ж} \cdot \rho_\text{ж} = " + vol_1_ + " \\cdot "
                + substance_.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            // When the liquid is overheated, this call reduces `_FlowedOutVolume` and
            // `_FlowedOutMass` by the flashed share and replaces `vol_1_`. It must run before the
            // area is computed so that the area and the report use the reduced volume.
            double deltaIfOverheated = CalcDeltaIfOverheated(substance_, t, ref vol_1_);

            // The area uses the volume after any flash reduction, and `vol_1_` carries the
            // matching text.
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation(String.Format(@"F_\text{{П}} = f_\text{{Р}} \cdot V_\text{{ж}} = {0} \cdot {1} = {2}.",
                IndustrialZone.FlowingRate, vol_1_, this.StrF("FlowingSquare")));

            // The polygon is built from the final area, after the overheated-liquid correction.
            CalcRiskPolygon();

            // At `delta` ≥ 0.35 `CalcDeltaIfOverheated` has already set the whole mass as vapour,
            // so surface evaporation is skipped. It also runs only when the event tree needs
            // vapour.
            if (deltaIfOverheated < 0.35 && IsVaporCalculatingNeeded)
            {
                _TimeOfVaporing = _FlowedOutMass < 20 ? 900 : 3600;
                _latex.AddParagraph(String.Format("Максимальное время испарения до появления источника зажигания: ${0}~c$.", _TimeOfVaporing));
                Calc_m_vapor(substance_, t);

                // `Calc_m_vapor` resets `_m_vapor`, so any flashed mass must be added back
                // afterwards. With no overheating `delta` is 0 and nothing is added.
                if (deltaIfOverheated > 0)
                {
                    // The surface-only value is captured before the sum overwrites `_m_vapor`, so
                    // the equation can show both addends.
                    string valbeforadd = this.Str("m_vapor");
                    _m_vapor = _m_vaporInstantly + _m_vapor;
                    _latex.AddParagraph("С учетом массы мгновенно испарившейся жидкости общая масса паров составит:");
                    _latex.AddEquation(@"m_п = " + this.Str("m_vaporInstantly") + @" + " + valbeforadd + @" = " + this.StrF("m_vapor") + ".");
                }
            }
        }

        /// <summary>
        /// Расчет выхода газа при разгерметизации трубопровода.
        /// </summary>
        protected void Calc_PipelineGas(zennoren.BaseClasses.Apparates.IPipelineGas pipeline, double d)
        {
            // The pressure is taken as stored on the pipeline, with no scaling, and is passed
            // as-is to the liquefied and compressed formulas.
            double p = pipeline.P;

            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1)
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} \\cdot {2:0.###} = {3}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, PropertyOnWhichDependsEx.Value, this.StrF("Q")));

            IGas gas = pipeline.Gas;
            // Gas state and temperature come from the apparatus found from the pipeline. Without
            // one the method throws before any report text about the gas.
            var pipeandzu = pipeline.getObjectCast<ITechApparateGas>() ?? throw new NotImplementedException();
            EGasState gasLiquefied = pipeandzu.GasState;
            double T = pipeandzu.t;
            string t = pipeandzu.Str("t");

            // The liquefied branch mirrors `Calc_MagistralGas`, but the cap comes from a pump
            // upstream rather than from line throughput, and the released volume is also limited
            // by the feeding apparatus.
            if (gasLiquefied == EGasState.Liquified)
            {
                CalcQmassLiquifiedGasByPressure(gas, p, d, T);

                // Расход сжиженного газа не может превышать производительности насоса на трубопроводе
                double _CheckQmass = double.MaxValue;
                double _CheckQvol = 0;
                string _CheckQ = string.Empty;
                // Without a pump upstream the cap stays at `double.MaxValue`, so the throughput
                // branch below can never be taken and the volume rate is derived from the mass
                // rate.
                if (TryGetPipelinePumper(pipeline, out var pumper))
                {
                    _CheckQmass = pumper.Q / 3600 * gas.Ro_liquid;
                    _CheckQvol = pumper.Q;
                    _CheckQ = pumper.Str("Q");
                }

                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовый расход истечения жидкой фазы принимается равным производительности насоса:");
                    _latex.AddEquation(@"G_ж = " + _CheckQ + " \\cdot " + gas.Str("SUG_Ro_liquid") + " / 3600 = " + this.StrF("Qmass") + ".");

                    _Qvol = _CheckQvol / 3600;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = " + _CheckQ + " / 3600 = " + this.StrF("Qvol") + "$.");
                }
                else
                {
                    _Qvol = _Qmass / gas.Ro_liquid;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = G_ж / \\rho_ж = " + this.Str("Qmass") + " / " +
                        gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qvol") + "$.");
                }

                double tswitchoff = GetSwitchOffTime(pipeline, _Qmass);
                string tswitchoff_ = tswitchoff.ToStringExToLatex("0.#");
                if (pipeline.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                // The whole line volume is added to the flow until switch-off to give the released
                // liquid volume.
                double _V_tech = pipeline.GetVolumeOfAllLine();
                double flowedOutVolume = _Qvol * tswitchoff;
                string _V_tech_ = _V_tech.ToStringExToLatex("0.###");

                string strvol = _V_tech_ + "~" + telrara.Properties.Resources.muM3.ToLatexEquationString();
                _latex.AddParagraph("Объем трубопровода составляет $" + strvol + "$.");
                flowedOutVolume += _V_tech;
                string vol_ffss = flowedOutVolume.ToStringExToLatex("0.#");
                _latex.AddParagraph("Объем вышедшего сжиженного газа: $V_ж = " + this.Str("Qvol") + " \\cdot " + tswitchoff_ + " + " + _V_tech_ + " = " +
                    vol_ffss + "~\\text{" + telrara.Properties.Resources.muM3 + "}$.");

                // `outflowTime_` stays null unless the apparatus limit below recomputes the time.
                // The null check afterwards then formats the switch-off time instead.
                double outflowTime = tswitchoff;
                string outflowTime_ = null;

                // Первый аппарат перед насосами
                while (pipeandzu is zennoren.BaseClasses.Apparates.IPumper)
                {
                    // Walks upstream through pumps to the first apparatus that is not a pump,
                    // stopping early when a pump has no gas apparatus at its inlet.
                    var inlet = ((IObjectWithSubstance)pipeandzu).Inlet?.getObjectCast<ITechApparateGas>();
                    if (inlet == null)
                        break;
                    pipeandzu = inlet;
                }

                // The liquid available in that apparatus, `V·FillRate`, limits the released
                // volume.
                var V_11 = pipeandzu.V * pipeandzu.FillRate;

                if (flowedOutVolume > V_11)
                {
                    flowedOutVolume = V_11;
                    vol_ffss = flowedOutVolume.ToStringExToLatex("0.##");
                    var fillrate_ = pipeandzu.Str("FillRate");
                    _latex.AddParagraph("Объем вышедшей жидкости не может превышать объем жидкости в аппарате, поэтому:");
                    _latex.AddEquation("V_ж = V_\\text{ж.а} = V_а \\cdot " + fillrate_ + " = " + pipeandzu.Str("V") + " \\cdot " + fillrate_ + " = " + vol_ffss + "~\\text{" + telrara.Properties.Resources.muM3 + "}.");

                    // When the volume is capped, the outflow time shrinks to the time the capped
                    // volume takes at the current rate. For example, 40 m³ at 0.02 m³/s gives 2000
                    // s. This shorter time is used in every later vapour formula.
                    outflowTime = flowedOutVolume / _Qvol;
                    outflowTime_ = outflowTime.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Время истечения: $t_и = " + vol_ffss + " / " + this.Str("Qvol") + " = " + outflowTime_ + "$~с.");
                }
                // Covers the uncapped case, where the outflow time is still the switch-off time
                // and no text was produced above.
                if (outflowTime_ == null)
                    outflowTime_ = outflowTime.ToStringExToLatex("0.#");

                double mass = flowedOutVolume * gas.Ro_liquid;
                string mass_ = mass.ToStringExToLatex("0.#");
                _latex.AddParagraph("Масса вышедшего газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж = " + vol_ffss + " \\cdot " +
                    gas.Str("SUG_Ro_liquid") + " = " + mass_ + "~\\text{" + telrara.Properties.Resources.muKg + "}$.");

                // Доля мгновенно испаряющейся жидкости при выбросе
                double Cp = gas.Cp_liquid;
                string Cp_ = gas.Str("Cp_liquid");
                double Ta = T;
                string Ta_ = t;
                double Tb = gas.Tkip;
                string Tb_ = gas.Str("SUG_Tkip");
                if (Tb < 0)
                    Tb_ = "(" + Tb_ + ")";

                double Lg = gas.L_Jperkg;
                string Lg_ = gas.Str("SUG_L_Jperkg");
                double delta;
                string delta_;

                if (Ta <= Tb)
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    delta_ = "0";
                }
                else
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    delta = Math.Min(1 - Math.Exp(-Cp * (Ta - Tb) / Lg), 0.95);
                    if (delta < 0)
                    {
                        throw new ZennoRenNotSupportedException("Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"" + gas.SubstanceName + "\". Проверьте параметры: "
                            + zennoren.Properties.Resources.MolarHeatOfVaporization + " и "
                            + zennoren.Properties.Resources.CpLiquid + ".", gas);
                    }
                    delta_ = delta.ToStringExToLatex("0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + Cp_ + "(" + Ta_ +
                        " - " + Tb_ + @")}{" + Lg_ + @"} \right) = " + delta_ + ".");
                }

                // At `delta` ≥ 0.35 the vapour is the rate times the possibly shortened outflow
                // time. The surface part below is skipped, so this stays the result.
                if (delta >= 0.35)
                {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    _m_vapor = _Qmass * outflowTime;
                    _latex.AddEquation("m_п = " + this.Str("Qmass") + " \\cdot " + outflowTime_ + " = " + this.StrF("m_vapor") + ".");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // The pool keeps `(1 − delta)` of the capped released volume. That volume sets the
                // area, the polygon and the pool mass.
                _FlowedOutVolume = (1 - delta) * flowedOutVolume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + delta_ + ") \\cdot " + vol_ffss + " = " + this.StrF("FlowedOutVolume") + ".");

                // Максимальная площадь пролива
                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation(String.Format(@"F_\text{{П}} = f_\text{{Р}} \cdot V_\text{{пр}} = {0} \cdot {1} = {2}.",
                    IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));

                CalcRiskPolygon();

                _latex.AddParagraph("Масса вылившейся жидкости:");
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation(@"m_\text{пр} = V_\text{пр} \cdot \rho_\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

                // Расчет массы паров, образовавшихся в результате испарения жидкости с поверхности пролива
                _TimeOfVaporing = _FlowedOutMass < 20 ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}$~c.", _TimeOfVaporing));
                // As in the main case, the vapour below the threshold combines the flash and the
                // surface-evaporation integral over 10 s to `_TimeOfVaporing`.
                if (delta < 0.35)
                {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");
                    var lambda = IndustrialZone.PanLambda;
                    var lambda_ = lambda.ToStringExToLatex("0.#");
                    var cb = IndustrialZone.PanC;
                    var cb_ = cb.ToStringExToLatex("0.#");
                    var pan_ro = IndustrialZone.PanRo;
                    var pan_ro_ = pan_ro.ToStringExToLatex("0.#");
                    double temp_ze = 20;
                    var temp_ze_ = "20";
                    var wtemp = (Math.Pow(lambda * cb * pan_ro, 0.5) * (temp_ze - Tb)) / Lg / Math.Pow(Math.PI, 0.5);
                    _W = wtemp / Math.Pow(10, 0.5);
                    var str_w = this.StrF("W");
                    _W = wtemp / Math.Pow(_TimeOfVaporing, 0.5);
                    var str_w_ = this.StrF("W");
                    _latex.AddParagraph(String.Format("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от ${0}$ в начале процесса до ${1}$ (при $t_и = {2}$~с).", str_w, str_w_, _TimeOfVaporing));

                    double m_vapor_surface = _FlowingSquare * 2 * wtemp * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10, 0.5));
                    _m_vapor = m_vapor_surface;
                    _latex.AddParagraph(String.Format("За {0}~с масса паров, образовавшихся с поверхности пролива, составит:", _TimeOfVaporing));
                    _latex.AddEquation(@"m_\text{п.пр} = F_П \cdot \int\limits_0^{" + _TimeOfVaporing + @"} \frac{\left( \lambda_s \cdot C_s \cdot \rho_s \right) ^{0{,}5} \cdot \left( T_0 - T_b \right)}{L_g \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и =");
                    _latex.AddEquation("= " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{" + _TimeOfVaporing + "} \\frac{\\left( " + lambda_ + " \\cdot " + cb_ +
                        " \\cdot " + pan_ro_ + " \\right) ^{0{,}5}" + @" \cdot \left( " + temp_ze_ + " - " + Tb_ + @" \right)}{" + Lg_ + @" \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и = " + this.StrF("m_vapor") + ".");

                    double m_vol = (1 - delta) * mass;
                    if (m_vapor_surface > m_vol)
                    {
                        m_vapor_surface = m_vol;
                        _m_vapor = m_vapor_surface;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }

                    // The flash part uses the outflow time after the apparatus limit. The surface
                    // part has already been capped at `(1 − delta)·mass`.
                    _m_vapor = delta * _Qmass * outflowTime + m_vapor_surface;
                    string m_vopor_pn_1 = m_vapor_surface.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Общая масса паров составит:");
                    _latex.AddEquation(@"m_п = \delta \cdot G_ж \cdot t_\text{откл} + m_\text{п.пр} = " + delta_ + " \\cdot " +
                        this.Str("Qmass") + " \\cdot " + outflowTime_ + " + " + m_vopor_pn_1 + " = " + this.StrF("m_vapor") + ".");
                    return;
                }
            }
            else
            {
                // The compressed-gas branch for pipelines. Compared with a main, it adds the gas
                // held in the line and caps the total by what the upstream apparatus can hold.
                double diametr_mm2 = Math.PI * d * d * 1E-6 / 4;
                string diamert2_ = diametr_mm2.ToStringExToLatex("e3");

                double P = p;
                string P_ = P.ToString("0");

                // The density at line temperature and pressure is used for the outflow, the
                // compressor cap and the line-contents mass.
                double Ro = gas.getRo_gas(T, P, out var _Ro_, out var laLatex);
                _latex.Append(laLatex);
                // Соотношение Pa/Pv
                double PysP = 101300 / P / 1000;

                (getProperty("Qmass") as CDoubleProperty).Format = "e3";

                // Расчет расхода газа
                if (PysP >= 0.402)
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} \\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");
                    _Qmass = diametr_mm2 * 0.8 * Math.Pow(P * 1000 * Ro * (2 * 1.4 / (1.4 - 1)) * Math.Pow(PysP, 2 / 1.4) * (1 - Math.Pow(PysP, (1.4 - 1) / 1.4)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \left( \frac{2 \cdot \gamma}{\gamma - 1} \right) \cdot {\left( \frac{P_a}{P_V} \right)}^{2 / \gamma} \cdot \left( 1 - {\left( \frac{P_a}{P_V} \right)}^{\gamma - 1 / \gamma} \right) \right]}^{1/2} = " + diamert2_ + @" \cdot 0{{,}}8 \times");
                    _latex.AddEquation(@"\times {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot \left( \frac{2 \cdot 1{{,}}4}{1{{,}}4 - 1} \right) \cdot {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{2/1{{,}}4} \cdot \left( 1 - {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{1{{,}}4 - 1 / 1{{,}}4} \right) \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }
                else
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} < {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                    _Qmass = diametr_mm2 * 0.8 * Math.Pow(P * 1000 * Ro * 1.4 * Math.Pow((2 / (1.4 + 1)), (1.4 + 1) / (1.4 - 1)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \gamma {\left( \frac{2}{\gamma + 1} \right)}^{(\gamma + 1 )/(\gamma - 1)} \right]}^{1/2} = ");
                    _latex.AddEquation(@"= " + diamert2_ + @" \cdot 0{{,}}8 \cdot {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot 1{{,}}4 {\left( \frac{2}{1{{,}}4 + 1} \right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }

                // Without a compressor upstream the cap stays at `double.MaxValue` and the
                // computed rate stands.
                double _CheckQmass = double.MaxValue;
                string _CheckQmass_ = string.Empty;

                // Смотрим, есть ли насос на трубопроводе
                if (TryGetPipelinePumper(pipeline, out var pumper))
                {
                    // Производительность компрессора
                    _CheckQmass = pumper.Q / 3600 * Ro;
                    _CheckQmass_ = pumper.Str("Q");
                }

                // A rate above compressor capacity is lowered to it. For example, Q = 3600 and ρ =
                // 10 give a cap of 10 kg/s.
                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовая скорость истечения газа принимается равной производительности компрессора:");
                    _latex.AddEquation(@"G = " + _CheckQmass_ + " \\cdot " + _Ro_ + @" / 3600 = " + this.StrF("Qmass") + @".");
                }

                // Время отключения
                double tswitchoff = GetSwitchOffTime(pipeline, _Qmass);
                string tswitchoff_ = tswitchoff.ToString();
                if (pipeline.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                // Масса газа в трубопроводе
                double lineVolume = pipeline.GetVolumeOfAllLine();
                string lineVolume_ = lineVolume.ToStringExToLatex("0.#");
                // The line contents are added to the flow until switch-off. For example, 2 m³ at ρ
                // = 10 gives 20 kg.
                double lineMass = lineVolume * Ro;
                string lineMass_ = lineMass.ToStringExToLatex("0.#");
                string lineMassStr = lineMass_ + "~кг";
                _latex.AddParagraph("Масса газа в трубопроводе: $m_{Г.т.} = V_{т.} \\cdot \\rho_V = " + lineVolume_ + " \\cdot " + _Ro_ + " = " + lineMassStr + "$.");

                _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                // The total released gas is the rate multiplied by the switch-off time, plus the
                // line contents.
                _m_vapor = _Qmass * tswitchoff + lineMass;
                _latex.AddEquation("m_Г = G \\cdot " + tswitchoff_ + " + m_{Г.т.} = " + this.Str("Qmass") + " \\cdot " +
                    tswitchoff_ + " + " + lineMass_ + " = " + this.StrF("m_vapor") + ".");

                // Масса вышедшего газа не может превышать массу газа в первом аппарате перед насосами
                while (pipeandzu is zennoren.BaseClasses.Apparates.IPumper)
                {
                    // The same upstream walk through pumps as in the liquefied branch. It starts
                    // over from the apparatus found at the top, because only one branch runs.
                    var inlet = ((IObjectWithSubstance)pipeandzu).Inlet?.getObjectCast<ITechApparateGas>();
                    if (inlet == null)
                        break;
                    pipeandzu = inlet;
                }

                // The volume of the first non-pump apparatus bounds the released mass.
                double apparatusVolume = pipeandzu.V;
                double roApparatus = gas.getRo_gas(T, out var roApparatus_, out var roApparatusLatex);
                // The bound is `(0.01·P·V − V)·ρ`, with ρ from `getRo_gas` at temperature only.
                // For P = 1000, V = 10 and ρ = 1.2: (100 − 10)·1.2 = 108 kg.
                double massavod2 = (0.01 * P * apparatusVolume - apparatusVolume) * roApparatus;

                // The report shows the bound and its density text only when the cap actually
                // applies.
                if (_m_vapor > massavod2)
                {
                    _m_vapor = massavod2;
                    _latex.AddParagraph("Масса вышедшего газа не может превышать массу газа в аппарате:");
                    string _V_ = pipeandzu.Str("V");
                    string _massavod2_ = massavod2.ToStringExToLatex("0.#");
                    _latex.AddEquation(@"m_Г^{max} = (0{,}01 \cdot P_V \cdot V_а - V_а) \cdot \rho_Г = (0{,}01 \cdot " + P_ + " \\cdot " + _V_ +
                        " - " + _V_ + @") \cdot " + roApparatus_ + @" = " + _massavod2_ + @"~\text{кг}.");
                    _latex.Append(roApparatusLatex);
                    _latex.AddParagraph("Таким образом, масса вышедшего газа принимается $m_Г = " + _massavod2_ + "$~кг.");
                }
            }
        }

        /// <summary>
        /// Расчет выхода газа при разгерметизации гибкого соединения.
        /// </summary>
        protected void Calc_FlexibleConnectionGas(zennoren.BaseClasses.Apparates.IFlexibleConnectionGas flexibleConnectionGas, double d)
        {
            double p = flexibleConnectionGas.P;

            // As for liquid connections, the report writes the frequency as a per-operation value
            // times `OperationsPerYear`.
            double eventOccurrence = _Q / flexibleConnectionGas.OperationsPerYear;
            string eventOccurr = eventOccurrence.ToStringExToLatex("e3");
            _latex.AddParagraph("Частота возникновения: $" + eventOccurr + " \\cdot " + flexibleConnectionGas.Str("OperationsPerYear") + " = " + this.StrF("Q") + "$.");

            IGas gas = flexibleConnectionGas.Gas;
            EGasState gasLiquefied = flexibleConnectionGas.GasState;
            double T = flexibleConnectionGas.t;
            string t = flexibleConnectionGas.Str("t");

            // The liquefied branch follows the pipeline version. The caps come from the
            // connection's own `Q` and from the apparatus behind it, and no line volume is added.
            if (gasLiquefied == EGasState.Liquified)
            {
                CalcQmassLiquifiedGasByPressure(gas, p, d, T);

                // Расход сжиженного газа не может превышать производительности насоса
                double _CheckQmass = flexibleConnectionGas.Q / 3600 * gas.Ro_liquid;
                double _CheckQvol = flexibleConnectionGas.Q;
                string _CheckQ = flexibleConnectionGas.Str("Q");
                // The connection's `Q` per hour, converted to a mass rate with the liquid density,
                // bounds the liquid-phase rate.
                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовый расход истечения жидкой фазы принимается равным производительности насоса:");
                    _latex.AddEquation(@"G_ж = " + _CheckQ + " \\cdot " + gas.Str("SUG_Ro_liquid") + " / 3600 = " + this.StrF("Qmass") + ".");

                    _Qvol = _CheckQvol / 3600;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = " + _CheckQ + " / 3600 = " + this.StrF("Qvol") + "$.");
                }
                else
                {
                    _Qvol = _Qmass / gas.Ro_liquid;
                    _latex.AddParagraph("Объемный расход истечения: $Q_ж = G_ж / \\rho_ж = " + this.Str("Qmass") + " / " +
                        gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qvol") + "$.");
                }

                // Время отключения
                double tswitchoff = GetSwitchOffTime(flexibleConnectionGas, _Qmass);
                if (flexibleConnectionGas.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                // Объем вышедшего сжиженного газа
                double flowedOutVolume = _Qvol * tswitchoff;
                string vol_ffss = flowedOutVolume.ToStringExToLatex("0.#");
                _latex.AddParagraph(string.Format("Объем вышедшего сжиженного газа: $V_ж = {0} \\cdot {1} = {2}~\\text{{{3}}}$.", this.Str("Qvol"), tswitchoff, vol_ffss, telrara.Properties.Resources.muM3));

                // `tswitchoff2` starts as the switch-off time and is replaced only when the
                // apparatus limit below shortens the outflow.
                double tswitchoff2 = tswitchoff;
                string tswitchoff2_ = null;

                // Первый аппарат перед насосами
                var innerApparat = flexibleConnectionGas.getObjectCast<ITechApparateGas>();
                // Finds the first apparatus that is not a pump behind the connection, stopping
                // when a pump has no gas apparatus at its inlet.
                while (innerApparat is zennoren.BaseClasses.Apparates.IPumper)
                {
                    var inlet = ((IObjectWithSubstance)innerApparat).Inlet?.getObjectCast<ITechApparateGas>();
                    if (inlet == null)
                        break;
                    innerApparat = inlet;
                }

                // The released liquid volume is capped at `V·FillRate` of that apparatus, and the
                // outflow time is then recomputed from the capped volume.
                var V1 = innerApparat.V * innerApparat.FillRate;
                if (flowedOutVolume > V1)
                {
                    flowedOutVolume = V1;
                    vol_ffss = flowedOutVolume.ToStringExToLatex("0.##");
                    string fillrate_ = innerApparat.Str("FillRate");
                    _latex.AddParagraph("Объем вышедшей жидкости не может превышать объем жидкости в аппарате, поэтому:");
                    _latex.AddEquation("V_ж = V_\\text{ж.а} = V_а \\cdot " + fillrate_ + " = " + innerApparat.Str("V") + " \\cdot " + fillrate_ + " = " + vol_ffss + "~\\text{" + telrara.Properties.Resources.muM3 + "}.");

                    // For example, 12 m³ at 0.01 m³/s gives 1200 s. This time replaces the
                    // switch-off time in the flash and aerosol formulas.
                    tswitchoff2 = flowedOutVolume / _Qvol;
                    tswitchoff2_ = tswitchoff2.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Время истечения: $t_и = " + vol_ffss + " / " + this.Str("Qvol") + " = " + tswitchoff2_ + "$~с.");
                }
                if (tswitchoff2_ == null)
                    tswitchoff2_ = tswitchoff2.ToStringExToLatex("0.#");

                // Масса вышедшего сжиженного газа
                double mass = flowedOutVolume * gas.Ro_liquid;
                string mass_ = mass.ToStringExToLatex("0.#");
                _latex.AddParagraph("Масса вышедшего газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж = " + vol_ffss + " \\cdot " +
                    gas.Str("SUG_Ro_liquid") + " = " + mass_ + "~\\text{" + telrara.Properties.Resources.muKg + "}$.");

                // Доля мгновенно испаряющейся жидкости при выбросе
                double Cp = gas.Cp_liquid;
                string Cp_ = gas.Str("Cp_liquid");
                double Ta = T;
                string Ta_ = t;
                double Tb = gas.Tkip;
                string Tb_ = gas.Str("SUG_Tkip");
                if (Tb < 0)
                    Tb_ = "(" + Tb_ + ")";

                double Lg = gas.L_Jperkg;
                string Lg_ = gas.Str("SUG_L_Jperkg");
                double delta;
                string delta_;

                if (Ta <= Tb)
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    delta_ = "0";
                }
                else
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    delta = Math.Min(1 - Math.Exp(-Cp * (Ta - Tb) / Lg), 0.95);
                    if (delta < 0)
                    {
                        throw new ZennoRenNotSupportedException("Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"" + gas.SubstanceName + "\". Проверьте параметры: "
                            + zennoren.Properties.Resources.MolarHeatOfVaporization + " и "
                            + zennoren.Properties.Resources.CpLiquid + ".", gas);
                    }
                    delta_ = delta.ToStringExToLatex("0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + Cp_ + "(" + Ta_ +
                        " - " + Tb_ + ")}{" + Lg_ + "} \\right) = " + delta_ + ".");
                }

                if (delta >= 0.35)
                {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    // At `delta` ≥ 0.35 the aerosol mass is the rate times the recomputed outflow
                    // time, and surface evaporation is skipped.
                    _m_vapor = _Qmass * tswitchoff2;
                    _latex.AddEquation(string.Format("m_п = {0} \\cdot {1} = {2}.", this.Str("Qmass"), tswitchoff2_, this.StrF("m_vapor")));
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                _FlowedOutVolume = (1 - delta) * flowedOutVolume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + delta_ + ") \\cdot " + vol_ffss + " = "
                    + this.StrF("FlowedOutVolume") + ".");

                // Максимальная площадь пролива
                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation(String.Format(@"F_\text{{П}} = f_\text{{Р}} \cdot V_\text{{пр}} = {0} \cdot {1} = {2}.",
                    IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));

                CalcRiskPolygon();

                _latex.AddParagraph("Масса вылившейся жидкости:");
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation(@"m_\text{пр} = V_\text{пр} \cdot \rho_\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot "
                    + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

                // Расчет массы паров, образовавшихся в результате испарения жидкости с поверхности пролива
                _TimeOfVaporing = _FlowedOutMass < 20 ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}$~c.", _TimeOfVaporing));
                if (delta < 0.35)
                {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");
                    var lambda = IndustrialZone.PanLambda;
                    var lambda_ = lambda.ToStringExToLatex("0.#");
                    var cb = IndustrialZone.PanC;
                    var cb_ = cb.ToStringExToLatex("0.#");
                    var pan_ro = IndustrialZone.PanRo;
                    var pan_ro_ = pan_ro.ToStringExToLatex("0.#");
                    double temp_ze = 20;
                    var temp_ze_ = "20";
                    var wtemp = (Math.Pow(lambda * cb * pan_ro, 0.5) * (temp_ze - Tb)) / Lg / Math.Pow(Math.PI, 0.5);
                    _W = wtemp / Math.Pow(10, 0.5);
                    var str_w = this.StrF("W");
                    _W = wtemp / Math.Pow(_TimeOfVaporing, 0.5);
                    var str_w_ = this.StrF("W");
                    _latex.AddParagraph(String.Format("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от ${0}$ в начале процесса до ${1}$ (при $t_и = {2}$~с).", str_w, str_w_, _TimeOfVaporing));

                    double m_vapor_surface = _FlowingSquare * 2 * wtemp * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10, 0.5));
                    _m_vapor = m_vapor_surface;
                    _latex.AddParagraph(String.Format("За {0}~с масса паров, образовавшихся с поверхности пролива, составит:", _TimeOfVaporing));
                    _latex.AddEquation(@"m_\text{п.пр} = F_П \cdot \int\limits_0^{" + _TimeOfVaporing + @"} \frac{\left( \lambda_s \cdot C_s \cdot \rho_s \right) ^{0{,}5} \cdot \left( T_0 - T_b \right)}{L_g \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и =");
                    _latex.AddEquation("= " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{" + _TimeOfVaporing + "} \\frac{\\left( " + lambda_ + " \\cdot " + cb_ +
                        " \\cdot " + pan_ro_ + " \\right) ^{0{,}5}" + @" \cdot \left( " + temp_ze_ + " - " + Tb_ + @" \right)}{" + Lg_ + @" \cdot \left( \pi \cdot t_и \right) ^{0{,}5}} \,dt_и = " + this.StrF("m_vapor") + ".");

                    double m_vol = (1 - delta) * mass;
                    if (m_vapor_surface > m_vol)
                    {
                        m_vapor_surface = m_vol;
                        _m_vapor = m_vapor_surface;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }

                    // Here the flash part uses tswitchoff2, the outflow time after the
                    // apparatus-volume limit, as does the branch for delta ≥ 0.35 above.
                    _m_vapor = delta * _Qmass * tswitchoff2 + m_vapor_surface;
                    string m_vopor_pn_1 = m_vapor_surface.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Общая масса паров составит:");
                    _latex.AddEquation(@"m_п = \delta \cdot G_ж \cdot t_\text{откл} + m_\text{п.пр} = " + delta_ + " \\cdot " +
                        this.Str("Qmass") + " \\cdot " + tswitchoff2_ + " + " + m_vopor_pn_1 + " = " + this.StrF("m_vapor") + ".");
                    return;
                }
            }
            else
            {
                // The compressed-gas branch, the same outflow formulas as for mains and pipelines,
                // with the pressure taken unscaled from the connection.
                double diametrMm2 = Math.PI * d * d * 1E-6 / 4;
                string diametrMm2_ = diametrMm2.ToStringExToLatex("e3");

                // Давление
                double P = p;
                string P_ = P.ToString("0");

                double Ro = gas.getRo_gas(T, P, out var _Ro_, out var LaTex);
                _latex.Append(LaTex);

                // Соотношение Pa/Pv
                double PysP = 101300 / P / 1000;

                (getProperty("Qmass") as CDoubleProperty).Format = "e3";

                // Если PysP >= 0,402 расчет ведем с использованием формулы (докритическое истечение)
                // Иначе с использованием формулы (сверхкритическое истечение)
                if (PysP >= 0.402)
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} \\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");
                    _Qmass = diametrMm2 * 0.8 * Math.Pow(P * 1000 * Ro * (2 * 1.4 / (1.4 - 1)) * Math.Pow(PysP, 2 / 1.4) * (1 - Math.Pow(PysP, (1.4 - 1) / 1.4)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \left( \frac{2 \cdot \gamma}{\gamma - 1} \right) \cdot {\left( \frac{P_a}{P_V} \right)}^{2 / \gamma} \cdot \left( 1 - {\left( \frac{P_a}{P_V} \right)}^{\gamma - 1 / \gamma} \right) \right]}^{1/2} = " + diametrMm2_ + @" \cdot 0{{,}}8 \times");
                    _latex.AddEquation(@"\times {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot \left( \frac{2 \cdot 1{{,}}4}{1{{,}}4 - 1} \right) \cdot {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{2/1{{,}}4} \cdot \left( 1 - {\left( \frac{101{,}3}{" + P_ + @"} \right)}^{1{{,}}4 - 1 / 1{{,}}4} \right) \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }
                else
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} < {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                    _Qmass = diametrMm2 * 0.8 * Math.Pow(P * 1000 * Ro * 1.4 * Math.Pow((2 / (1.4 + 1)), (1.4 + 1) / (1.4 - 1)), 0.5);
                    _latex.AddEquation(@"G = \frac{\pi \cdot d^2}{4} \cdot \mu \cdot {\left[ P_V \cdot \rho_V \cdot \gamma {\left( \frac{2}{\gamma + 1} \right)}^{(\gamma + 1 )/(\gamma - 1)} \right]}^{1/2} = ");
                    _latex.AddEquation(@"= " + diametrMm2_ + @" \cdot 0{{,}}8 \cdot {\left[ " + P_ + @" \cdot 10^3 \cdot " + _Ro_ + @" \cdot 1{{,}}4 {\left( \frac{2}{1{{,}}4 + 1} \right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \right]}^{1/2} = " + this.StrF("Qmass") + @".");
                }

                // Сравниваем вычисленный расход и производительность компрессора
                double _CheckQmass = flexibleConnectionGas.Q / 3600 * Ro;
                // The cap uses the connection's own rated `Q` at the line density. No upstream
                // pump search is made here.
                string _CheckQmass_ = flexibleConnectionGas.Str("Q");

                if (_Qmass > _CheckQmass)
                {
                    _Qmass = _CheckQmass;
                    _latex.AddParagraph("Массовая скорость истечения газа принимается равной производительности компрессора:");
                    _latex.AddEquation(@"G = " + _CheckQmass_ + " \\cdot " + _Ro_ + @" / 3600 = " + this.StrF("Qmass") + @".");
                }

                double tswitchoff = GetSwitchOffTime(flexibleConnectionGas, _Qmass);
                string tswitchoff_ = tswitchoff.ToString();
                if (flexibleConnectionGas.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph(string.Format("Время отключения: ${0}$ с.", tswitchoff));

                _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                // The released gas is the rate times the switch-off time, with no line contents
                // added.
                _m_vapor = _Qmass * tswitchoff;
                _latex.AddEquation(@"m_Г = G \cdot " + tswitchoff_ + @" = " + this.Str("Qmass") + " \\cdot " +
                    tswitchoff_ + " = " + this.StrF("m_vapor") + ".");

                // Масса вышедшего газа не может превышать массу газа в аппарате
                double apparatusVolume = flexibleConnectionGas.V;
                // The bound uses the connection's own `V`, not an upstream apparatus, with density
                // at temperature only.
                double roApparatus = gas.getRo_gas(T, out var roApparatus_, out var roApparatusLatex);
                // Same bound as in `Calc_PipelineGas`: `(0.01·P·V − V)·ρ`. For P = 500, V = 2 and
                // ρ = 1.5: (10 − 2)·1.5 = 12 kg.
                double massavod2 = (0.01 * P * apparatusVolume - apparatusVolume) * roApparatus;

                if (_m_vapor > massavod2)
                {
                    _m_vapor = massavod2;
                    _latex.AddParagraph("Масса вышедшего газа не может превышать массу газа в аппарате:");
                    string _V_ = flexibleConnectionGas.Str("V");
                    string _massavod2_ = massavod2.ToStringExToLatex("0.#");
                    _latex.AddEquation(@"m_Г^{max} = (0{,}01 \cdot P_V \cdot V_а - V_а) \cdot \rho_Г = (0{,}01 \cdot " + P_ + " \\cdot " + _V_ +
                        " - " + _V_ + @") \cdot " + roApparatus_ + @" = " + _massavod2_ + @"~\text{кг}.");
                    _latex.Append(roApparatusLatex);
                    _latex.AddParagraph("Таким образом, масса вышедшего газа принимается $m_Г = " + _massavod2_ + "$~кг.");
                }
            }
        }

        /// <summary>
        /// Вычисляет массовый расход истечения жидкой фазы сжиженного газа (_Qmass).
        /// P - давление, кПа; d - диаметр отверстия, мм; gasT - температура газа, °С.
        /// </summary>
        protected void CalcQmassLiquifiedGasByPressure(IGas gas, double P, double d, double gasT)
        {
            // The result is written only into `_Qmass`. Callers apply their own caps and derive
            // `_Qvol` afterwards.
            _latex.AddParagraph("Массовый расход истечения жидкой фазы:");
            // Reduced pressure: P (kPa) times 1000, divided by `Pc`·1e6. For P = 1600 and Pc =
            // 4.25 this gives 1.6e6/4.25e6 ≈ 0.376.
            double P_Ppr = P * 1000 / gas.Pc / 1E6;
            string P_Ppr_ = P_Ppr.ToStringExToLatex("0.#");
            // Reduced temperature: the Celsius temperature plus 273, divided by `Tc`. For 20 °C
            // and Tc = 370 this gives 293/370 ≈ 0.79.
            double T_Tpr = (gasT + 273) / gas.Tc;
            string T_Tpr_ = T_Tpr.ToStringExToLatex("0.#");

            double Fblin = Math.PI * d * d * 1E-6 / 4;
            string Fblin_ = Fblin.ToStringExToLatex("e3");

            // The vapour density at the gas temperature gives the liquid-to-vapour density ratio
            // under the second root.
            double Ro = gas.getRo_vapor(gasT);
            string Ro_ = Ro.ToStringExToLatex("0.###");

            // This implements the equation reported below: 0.8 times the area, times the root of
            // Pc·M/(R·Tc)·Pc times the P_R polynomial, times √(ρL/ρV·P_R), divided by
            // 1.22·T_R^1.5. Here M is scaled by 1e-3 and Pc by 1e6.
            _Qmass = 0.8 * Fblin * Math.Sqrt(gas.Pc * 1E6 * gas.M * 1E-3 / 8.31 / gas.Tc * gas.Pc * 1E6 *
                (0.167 * Math.Pow(P_Ppr, 5) + 0.534 * Math.Pow(P_Ppr, 1.95))) * Math.Sqrt(gas.Ro_liquid / Ro * P_Ppr) / 1.22 / Math.Pow(T_Tpr, 1.5);

            _latex.AddEquation(@"G_ж = \mu \cdot \frac{\pi \cdot d^2}{4} \cdot \sqrt{\frac{P_C \cdot M}{R \cdot T_C} \cdot P_C \cdot \left( 0{,}167 \cdot P_R^5 + 0{,}534 \cdot P_R^{1{,}95} \right)} \cdot \frac{\sqrt{\frac{\rho_L}{\rho_V} \cdot P_R}}{1{,}22 \cdot T_R^{3/2}} =");
            _latex.AddEquation(@"= 0{{,}}8 \cdot " + Fblin_ + @" \cdot \sqrt{\frac{" +
                                        gas.Str("Pc") + @" \cdot 10^6 \cdot " + gas.Str("Mmolar") + @" \cdot 10^{-3}}{8{,}31 \cdot " + gas.Str("Tc") + @"} \cdot " +
                                        gas.Str("Pc") + @" \cdot 10^6} \times");
            _latex.AddEquation(@"\times \sqrt{0{,}167 \cdot {" + P_Ppr_ + @"}^5 + 0{,}534 \cdot {" + P_Ppr_ + @"}^{1{,}95}} \cdot \frac{\sqrt{\frac{" +
                gas.Str("SUG_Ro_liquid") + @"}{" + Ro_ + @"} \cdot " + P_Ppr_ + @"}}{1{,}22 \cdot {" + T_Tpr_ + @"}^{3/2}} = " + this.StrF("Qmass") + @".");
        }

        /// <summary>
        /// Ищет насос среди родителей трубопровода (вложенные трубопроводы пропускаются).
        /// </summary>
        private bool TryGetPipelinePumper(zennoren.BaseClasses.Apparates.IPipeline pipeline, out zennoren.BaseClasses.Apparates.IPumper pumper)
        {
            // Starts at the pipeline's parent and climbs past any enclosing pipelines. The first
            // ancestor that is not a pipeline is the only candidate for a pump.
            var obj = pipeline.getParent();
            while (obj is zennoren.BaseClasses.Apparates.IPipeline)
            {
                obj = obj.getParent();
            }

            // Nested pipelines under a pump are found. A pipeline whose first non-pipeline
            // ancestor is something else, or which has no such ancestor, yields false with a null
            // pump.
            pumper = obj as zennoren.BaseClasses.Apparates.IPumper;

            return pumper != null;

        }

        /// <summary>
        /// Returns the switch-off time in seconds. A fuel-station section is resolved to its
        /// station first. Expense-based objects compute the time from `qmass`, other switchable
        /// objects return their fixed `SwitchOffTime`, and anything else gets 3600 s.
        /// </summary>
        public double GetSwitchOffTime(IObjectWithSubstance objectWithSubstance, double qmass)
        {
            IObject switchedObject = objectWithSubstance;
            var section = switchedObject as zennoren.BaseClasses.Apparates.IFuelStationSection;
            if (section != null)
                switchedObject = section.Station;

            var swithced = switchedObject as zennoren.BaseClasses.Apparates.ISwitchable;

            if (swithced != null)
            {
                // An expense-based method on an object without `ISwitchableByExpence` falls
                // through to the fixed `SwitchOffTime`.
                if (swithced.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                {
                    var by = swithced as zennoren.BaseClasses.Apparates.ISwitchableByExpence;
                    if (by != null)
                        return by.SwitchOffTimeByExpense(qmass);
                }

                return swithced.SwitchOffTime;
            }

            return 3600;
        }

        /// <summary>
        /// Rebuilds the scene entity in the only valid order: dispose the old one, build a new one
        /// from the current polygon, then add it to the model.
        /// </summary>
        private void RecreateEntity()
        {
            ClearEntity();

            CreateEntity();

            AddToScene();
        }

        /// <summary>
        /// Disposes and detaches the spill entity if one exists. The field is nulled either way, so
        /// repeated calls do nothing.
        /// </summary>
        public override void ClearEntity()
        {
            if (_flowingEntity != null)
                EyeShotEntityHelper.DisposeAndRemove(_flowingEntity);
            _flowingEntity = null;
        }

        /// <summary>
        /// The height the spill region is lifted from. Subclasses may place the pool elsewhere than
        /// the initial point.
        /// </summary>
        protected virtual double FlowingEntityZ => InitPoint.Z;

        /// <summary>
        /// Builds a flat region from the risk polygon's points. With no polygon, or when no region
        /// can be built, `_flowingEntity` stays null and `AddToScene` does nothing.
        /// </summary>
        protected virtual void CreateEntity()
        {
            if (RiskPolygon != null)
            {
                _flowingEntity = Utils.RegionFromPoints(RiskPolygon.Points);
                if (_flowingEntity != null)
                {
                    _flowingEntity.Selectable = false;
                    _flowingEntity.EntityData = this;
                    // The region is lifted 0.1 above the base height, so it is drawn over the
                    // surface it lies on.
                    _flowingEntity.Translate(0, 0, FlowingEntityZ + 0.1);
                }
            }
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Adds the entity only when both a polygon and an entity exist, in semi-transparent aqua
        /// (alpha 128 of 255).
        /// </summary>
        protected virtual void AddToScene()
        {
            if (RiskPolygon == null)
                return;
            Entity ent = _flowingEntity;
            if (ent == null)
                return;
            ent.AddToModel(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Aqua));
        }

        /// <summary>
        /// Selection shows either the field points or the flat region, never both; when the
        /// incident is not selected both are hidden.
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            // Field points show only for a selected incident when the config flag `IsRiskVisible`
            // is on; `true` is passed as its default.
            var visible = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);

            // Field points are created on first display and only when there are points to build
            // them from.
            if (visible && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }

            FieldPoints.Visible = visible;

            // The region is visible only when the incident is selected and the field points are
            // off, so it stands in for them.
            if (_flowingEntity != null)
                _flowingEntity.Visible = selected && !visible;
        }

        public override Entity GetEntity() => _flowingEntity;

        /// <summary>
        /// Keyed by the polygon centre. Each list holds the distance from that centre to every
        /// calculation-mesh point, in mesh order.
        /// </summary>
        public System.Collections.Generic.Dictionary<Point2D, System.Collections.Generic.List<double>> DistancesFromCenterOfRiskPolygon { get; protected set; } = new System.Collections.Generic.Dictionary<Point2D, System.Collections.Generic.List<double>>();
        /// <summary>
        /// Keyed by initial point. Each list holds, per mesh point, the distance to the spill edge
        /// and the nearest edge point, in mesh order.
        /// </summary>
        public System.Collections.Generic.Dictionary<Point2D, System.Collections.Generic.List<(double, Point2D)>> DistancesFromRiskPolygon { get; private set; } = new System.Collections.Generic.Dictionary<Point2D, System.Collections.Generic.List<(double, Point2D)>>();

        /// <summary>
        /// Fills both distance tables after the base calculation. Nothing is filled when there is
        /// no risk polygon. `Dictionary.Add` throws on a key already present, so `Clear` must empty
        /// the tables before a recalculation.
        /// </summary>
        protected override void CalculateThis()
        {

            base.CalculateThis();

            if (RiskPolygon == null)
                return;

            // The points come from the calculation mesh of the first factory object in the model,
            // and every list stays aligned with their order.
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points2D;
            // A linear incident replaces its polygon by a circle of equal area around each initial
            // point and measures from that circle's edge.
            if (this is zennoren.BaseClasses.Incidents.ILinearIncident)
            {
                // The circle radius gives the same area as `FlowingSquare`. For 314.16 m² the
                // radius is 10 m.
                double flowingRadius = Math.Sqrt(FlowingSquare / Math.PI);

                foreach (var initPnt in InitPoints)
                {
                    DistancesFromRiskPolygon.Add(initPnt, points.Select((cp) =>
                    {
                        var segment = new Segment2D(initPnt, cp);
                        double dl = segment.Length;
                        // A mesh point inside the circle gets distance 0, with the initial point
                        // standing as its nearest point.
                        if (dl <= flowingRadius)
                            return (0d, (Point2D)initPnt);

                        // The edge point lies along the segment at the fraction radius/length.
                        // With r = 10 and a mesh point 25 m away it sits 10 m out, and the
                        // remaining distance is 15 m.
                        Point2D point = segment.PointAt(flowingRadius / dl);

                        return (new Segment2D(point.X, point.Y, cp.X, cp.Y).Length, point);

                    }).ToList());

                }
            }
            else
            {
                // Other incidents measure to the polygon itself, keeping the nearest polygon point
                // for each mesh point.
                foreach (var initPnt in InitPoints)
                {
                    DistancesFromRiskPolygon.Add(initPnt, points.Select(cp =>
                    {
                        double distance = zennoren.Utils.GetDistance(RiskPolygon, cp, out Point2D nearest);
                        return (distance, nearest);
                    }).ToList());
                }

                // The centre table is filled only when a centre was set, by the subclass.
                if (CenterOfRiskPolygon != null)
                    DistancesFromCenterOfRiskPolygon.Add(CenterOfRiskPolygon, points.ConvertAll(cp => cp.DistanceTo(CenterOfRiskPolygon)));

            }
        }

        /// <summary>
        /// Returns the area of the overlap between the first polygon argument and a circle of the
        /// given radius around `InitPoint`. A radius of zero or less gives 0 without touching the
        /// polygon.
        /// </summary>
        protected double GetFlowingPolygonSquare(double radius, params object[] polygon2D)
        {

            if (radius <= 0)
                return 0;

            // The intersection may split into several pieces. Their areas are summed, so no
            // overlap gives 0.
            Polygon2D[] plgs = Utils.GetPolygonsIntersection((Polygon2D)polygon2D[0], Utils.GetCirclePolygon(InitPoint, radius));
            double square = 0;

            foreach (var plg in plgs)
            {
                List<Point3D> list = new List<Point3D>();
                foreach (var pnt in plg.Points)
                {
                    list.Add(new Point3D(pnt.X, pnt.Y));
                }
                // Each piece is closed by repeating its first point before its area is computed.
                list.Add(list[0]);
                square += new AreaProperties(list).Area;
            }

            return square;
        }

        /// <summary>
        /// Registers the calculated values as properties backed by the matching fields by name. The
        /// report strings (`Str`/`StrF`) appear to read through these, which is why every field is
        /// assigned before it is formatted.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            var Qvol = new CDoubleProperty("Qvol", this, "_Qvol");
            Qvol.Category = zennoren.Properties.Resources.propCategoryCalc;
            Qvol.MeasureUnit = zennoren.Properties.Resources.muM3PerS;
            Qvol.Format = "0.####";
            Qvol.IsVisible = false;
            // Every calculated property is hidden in the property grid and marked as required when
            // the incident is cloned.
            Qvol.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(Qvol);

            var Qmass = new CDoubleProperty("Qmass", this, "_Qmass");
            Qmass.Category = zennoren.Properties.Resources.propCategoryCalc;
            Qmass.MeasureUnit = zennoren.Properties.Resources.muKgPerS;
            Qmass.Format = "0.###";
            Qmass.IsVisible = false;
            Qmass.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(Qmass);

            var FlowedOutVolume = new CDoubleProperty("FlowedOutVolume", this, "_FlowedOutVolume");
            FlowedOutVolume.Category = zennoren.Properties.Resources.propCategoryCalc;
            FlowedOutVolume.MeasureUnit = zennoren.Properties.Resources.muM3;
            FlowedOutVolume.IsVisible = false;
            FlowedOutVolume.Format = "0.###";
            FlowedOutVolume.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(FlowedOutVolume);

            var FlowedOutMass = new CDoubleProperty("FlowedOutMass", this, "_FlowedOutMass");
            FlowedOutMass.Category = zennoren.Properties.Resources.propCategoryCalc;
            FlowedOutMass.MeasureUnit = zennoren.Properties.Resources.muKg;
            FlowedOutMass.IsVisible = false;
            FlowedOutMass.Format = "0.#";
            FlowedOutMass.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(FlowedOutMass);

            var FlowingSquare = new CDoubleProperty("FlowingSquare", this, "_FlowingSquare");
            FlowingSquare.Category = zennoren.Properties.Resources.propCategoryCalc;
            FlowingSquare.MeasureUnit = zennoren.Properties.Resources.muM2;
            FlowingSquare.IsVisible = false;
            FlowingSquare.Format = "0.#";
            FlowingSquare.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(FlowingSquare);

            // `W`, `TimeOfVaporing` and `m_vapor` are flagged for the report instead of being put
            // in the calculation category.
            var W = new CDoubleProperty("W", this, "_W");
            W.isInReport = true;
            W.Format = "e3";
            W.MeasureUnit = zennoren.Properties.Resources.muKgPerM2s;
            W.IsVisible = false;
            W.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(W);

            var TimeOfVaporing = new CDoubleProperty("TimeOfVaporing", this, "_TimeOfVaporing");
            TimeOfVaporing.isInReport = true;
            TimeOfVaporing.Format = "0";
            TimeOfVaporing.MeasureUnit = zennoren.Properties.Resources.muSeconds;
            TimeOfVaporing.IsVisible = false;
            TimeOfVaporing.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(TimeOfVaporing);

            var m_vapor = new CDoubleProperty("m_vapor", this, "_m_vapor");
            m_vapor.isInReport = true;
            m_vapor.Format = "0.#";
            m_vapor.MeasureUnit = zennoren.Properties.Resources.muKg;
            m_vapor.IsVisible = false;
            m_vapor.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(m_vapor);

            // `m_vaporInstantly` holds the flashed mass of an overheated liquid, which
            // `Calc_PipelineLiquid` adds to the surface vapour.
            var m_vaporInstantly = new CDoubleProperty("m_vaporInstantly", this, "_m_vaporInstantly");
            m_vaporInstantly.Category = zennoren.Properties.Resources.propCategoryCalc;
            m_vaporInstantly.Format = "0.#";
            m_vaporInstantly.MeasureUnit = zennoren.Properties.Resources.muKg;
            m_vaporInstantly.IsVisible = false;
            m_vaporInstantly.setParameter(CProperty.Parameters.isRequiredToClone, true);
            addProperty(m_vaporInstantly);

        }

        /// <summary>
        /// Destroys the base part first, then disposes the spill entity, so none stays in the
        /// scene.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (_flowingEntity != null)
                EyeShotEntityHelper.DisposeAndRemove(_flowingEntity);
            _flowingEntity = null;
        }

        /// <summary>
        /// Расход, кг/с
        /// </summary>
        public double Qmass
        {
            get { return this._Qmass; }
            set { this._Qmass = value; }
        }

        /// <summary>
        /// Расход, куб.м/с
        /// </summary>
        public double Qvol
        {
            get { return this._Qvol; }
            set { this._Qvol = value; }
        }

        /// <summary>
        /// Объем вылившейся жидкости, куб.м
        /// </summary>
        public virtual double FlowedOutVolume
        {
            get { return this._FlowedOutVolume; }
        }

        /// <summary>
        /// Масса вылившейся жидкости, кг
        /// </summary>
        public virtual double FlowedOutMass
        {
            get { return this._FlowedOutMass; }
        }

        /// <summary>
        /// Площадь пролива, кв.м
        /// </summary>
        public virtual double FlowingSquare
        {
            get { return this._FlowingSquare; }
        }


        /// <summary>
        /// Resets what depends on the last calculation: the vapour flag cache, the entity, the
        /// polygon and both distance tables. The numeric fields are left as they are until the next
        /// calculation overwrites them.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Forces the event tree to be re-read on the next access, since its children may have
            // changed.
            _IsVaporCalculatingNeeded = null;
            if (_flowingEntity != null)
                EyeShotEntityHelper.DisposeAndRemove(_flowingEntity);
            _flowingEntity = null;
            RiskPolygon = null;
            // The tables must be empty before `CalculateThis` adds keys again.
            DistancesFromRiskPolygon?.Clear();
            DistancesFromCenterOfRiskPolygon?.Clear();
        }

        /// <summary>
        /// Settable from outside; `Calc_m_vapor` may also shorten it when all the liquid evaporates
        /// early.
        /// </summary>
        public virtual double TimeOfVaporing
        {
            set { this._TimeOfVaporing = value; }
            get { return this._TimeOfVaporing; }
        }

        /// <summary>
        /// Set by subclasses in `CalcRiskPolygon`; null skips entity creation and the distance
        /// tables.
        /// </summary>
        public devDept.Geometry.Polygon2D RiskPolygon { get; protected set; }

        public devDept.Geometry.Point3D CenterOfRiskPolygon { get; protected set; }

        public override string ScreenshotCaption => "Поверхность пролива";

        /// <summary>
        /// Признак того, нужно ли считать массу паров: есть ли среди дочерних событий взрыв или вспышка.
        /// </summary>
        protected bool IsVaporCalculatingNeeded
        {
            get
            {
                // Computed on first use from all descendant danger events and cached until
                // `Clear`. True when any of them is an explosion or a flash event.
                if (!_IsVaporCalculatingNeeded.HasValue)
                {
                    var childs = GetAllChildsCast<zennoren.BaseClasses.TreeEvents.IDangerEvent>();
                    _IsVaporCalculatingNeeded = childs.Any(ct => ct is zennoren.Objects.TreeEvents.CExplosionEvent || ct is zennoren.Objects.TreeEvents.CFlashEvent);
                }
                return _IsVaporCalculatingNeeded.Value;
            }
        }

        /// <summary>
        /// Read-only outside. Set only by the calculation methods of this class.
        /// </summary>
        public double m_vapor => _m_vapor;

        public double m_vaporInstantly
        {
            get => _m_vaporInstantly;
            set { _m_vaporInstantly = value; }
        }

        /// <summary>
        /// Высчитывает массу паров, испарившихся с поверхности пролива.
        /// </summary>
        protected void Calc_m_vapor(ILiquid liquid, double Ta)
        {
            // Resets the vapour mass so the result never includes an earlier value. Callers that
            // need an earlier part add it back afterwards.
            _m_vapor = 0;

            // Above boiling, the saturated-vapour pressure is taken at the boiling point.
            if (Ta > liquid.Tkip)
            {
                Ta = liquid.Tkip;
            }

            // The saturated-vapour pressure, with its derivation written into the same report.
            double Pn_Pa = liquid.GetPn(Ta, _latex);

            // Evaporation rate `W` = 1e-6·√M·Pn, with the coefficient η shown as 1. For M = 100
            // and Pn = 10: 1e-6·10·10 = 1e-4.
            _W = 1E-6 * Math.Sqrt(liquid.M) * Pn_Pa;
            _latex.AddParagraph("Интенсивность испарения с поверхности пролива:");
            _latex.AddEquation(@"W = 10^{-6} \cdot \eta \cdot \sqrt{M} \cdot P_\text{Н} = 10^{-6} \cdot 1 \cdot \sqrt{"
                + liquid.Str("Mmolar") + "} \\cdot " + liquid.Str("Pn") + " = " + this.StrF("W") + ".");

            // The vapour mass is the rate times the area times the window. For W = 1e-4, F = 150
            // and t = 3600: 54 kg. This needs `_FlowingSquare` and `_TimeOfVaporing` already set.
            _m_vapor = _W * _FlowingSquare * _TimeOfVaporing;
            _latex.AddParagraph("Масса образовавшихся паров:");
            _latex.AddEquation(String.Format(@"m_\text{{п}} = W \cdot F_\text{{П}} \cdot {0} = {1} \cdot {2} \cdot {3} = {4}.",
                _TimeOfVaporing, this.Str("W"), this.Str("FlowingSquare"), _TimeOfVaporing, this.StrF("m_vapor")));

            // The vapour mass cannot exceed the spilled liquid. In the example, with 40 kg
            // spilled, the 54 kg is cut to 40.
            if (_m_vapor > _FlowedOutMass)
            {
                _latex.AppendLine("Масса образовавшихся паров не может превышать массу жидкости в проливе.");
                _m_vapor = _FlowedOutMass;
                _latex.AddParagraph("Таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                // The window is shortened to the time needed to evaporate all the liquid:
                // 40/1e-4/150 ≈ 2667 s.
                _TimeOfVaporing = _m_vapor / _W / _FlowingSquare;
                _latex.AddParagraph("Время испарения: $" + this.Str("m_vapor") + " / " + this.Str("W") + " / " + this.Str("FlowingSquare") + " = " + this.StrF("TimeOfVaporing") + "$");
            }
        }

        /// <summary>
        /// Рассчитывает долю мгновенно испаряющейся перегретой жидкости и уменьшает объем и массу жидкости в проливе.
        /// </summary>
        protected double CalcDeltaIfOverheated(ILiquid liquid, double Ta, ref string flowedOutVolume_)
        {

            // Returns 0 when the liquid is not overheated, and the volume, mass and volume string
            // are then left unchanged.
            double delta = 0;
            if (Ta > liquid.Tkip)
            {
                _latex.AddParagraph("При выбросе перегретой жидкости из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                double Cp = liquid.Cp;
                string Cp_ = liquid.Str("Cp");
                string Ta_ = Ta.ToStringExToLatex("0.#");
                double Tb = liquid.Tkip;
                string Tb_ = liquid.Str("Tkip");
                double Lg = liquid.L;
                string Lg_ = liquid.Str("L");
                // The same flash formula as for liquefied gas, using the liquid's `Cp`, `Tkip` and
                // `L`, capped at 0.95.
                delta = Math.Min(1 - Math.Exp(-Cp * (Ta - Tb) / Lg), 0.95);
                if (delta < 0)
                    throw new zennoren.BaseClasses.ZennoRenNotSupportedException("Ошибка при расчете испарения перегретой жидкости. Возможно, заданы некорректные параметры жидкости \"" + liquid.SubstanceName + "\". Проверьте параметры.", liquid);

                string delta_ = delta.ToStringExToLatex("0.###");
                _latex.AddEquation(@"\delta = 1 - \exp \left( -\frac{C_p(T_a - T_b)}{L_g} \right) = 1 - \exp \left( -\frac{" + Cp_ + "(" + Ta_ + " - " + Tb_ + @")}{" + Lg_ + @"} \right) = " + delta_ + ".");

                // At 0.35 or more the whole released mass becomes vapour at once. The caller then
                // skips surface evaporation and keeps this `_m_vapor`.
                if (delta >= 0.35)
                {
                    _latex.AddParagraph(@"При $\delta \geqslant 0{,}35$ принимается, что вся масса выходящей при аварии перегретой жидкости переходит в облако аэрозоля.");
                    _m_vaporInstantly = _FlowedOutMass;
                    _m_vapor = _m_vaporInstantly;
                    _latex.AddParagraph(@"Масса образовавшихся паров принимается равной $m_п = " + this.Str("m_vapor") + @"$~кг.");
                }
                else
                {
                    // Below 0.35 only the flashed share is stored. For `delta` = 0.2 and 500 kg
                    // that is 100 kg, which the caller adds to the surface vapour.
                    _m_vaporInstantly = delta * _FlowedOutMass;
                    _latex.AddParagraph(@"Масса мгновенно испарившейся жидкости:");
                    _latex.AddEquation(@"m_\text{п.мгн.} = \delta \cdot m_ж = " + delta_ + " \\cdot " + this.Str("FlowedOutMass") + " = "
                        + this.StrF("m_vaporInstantly") + ".");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // The old volume text is kept for the left side of the equation before the
                // reference is replaced with the reduced volume.
                string flowedOutVolume = flowedOutVolume_;
                // The volume is reduced in place, and the mass two lines below is reduced the same
                // way. For 10 m³ at `delta` = 0.2 the pool becomes 8 m³.
                _FlowedOutVolume = (1 - delta) * _FlowedOutVolume;
                flowedOutVolume_ = this.Str("FlowedOutVolume");
                _latex.AddEquation(@"V_\text{пр} = (1 - \delta) \cdot V_ж = (1 - " + delta_ + @") \cdot " + flowedOutVolume
                        + @" = " + flowedOutVolume_ + "~\\text{" + telrara.Properties.Resources.muM3 + "}.");
                _FlowedOutMass = (1 - delta) * _FlowedOutMass;
            }
            // The caller uses this value to choose between whole-mass flashing and surface
            // evaporation plus the flashed share.
            return delta;
        }

    }
}

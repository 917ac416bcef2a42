/*
 * Computes the effects of a full rupture of one piece of equipment and writes each step as LaTeX
 * text into _latex. Results go into fields shared with the base incident class, and the Str/StrF
 * calls read those fields back by property name. CalculateIncidentProperties chooses a branch by
 * the equipment's type. Each branch works out outflow volume or mass, then the spill area
 * _FlowingSquare, then the vapour mass _m_vapor, in that order. The area must be fixed before
 * CalcRiskPolygon draws the spill shape, because that call can clamp the area and the vapour steps
 * that follow multiply by the result. CalcOverflowRate and GetPolygonsSquare support the cases
 * where liquid overflows a dike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Zones;
using devDept.Geometry;
using LaTeX;
using TelraraResources = telrara.Properties.Resources;
using Resources = zennoren.Properties.Resources;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents {
    /// <summary>
    /// Adds two calculated properties to the base incident and overrides the risk polygon step to
    /// handle dikes and overflow. Every Calc_ method fills shared protected fields such as _Q,
    /// _Qvol, _Qmass, _FlowedOutVolume, _FlowingSquare and _m_vapor. Those fields are later printed
    /// by name through Str and StrF, so a field has to be set before it is printed.
    /// </summary>
    internal class CDestructionIncident : CFlowingIncident, IDestructionIncident {
        /// <summary>
        /// Fraction of the spilled liquid that goes over the dike. Only CalcOverflowRate sets it,
        /// from its seven-point table, and it keeps the default 0 until then.
        /// </summary>
        protected double _OverflowRate;
        /// <summary>
        /// Площадь пролива с учетом перелива через обвалование
        /// </summary>
        protected double _FlowingSquareOutBoundary;


        /// <summary>
        /// Handles a liquid dispenser section. The frequency comes from running hours and the
        /// outflow runs at the station's flow until switch-off. The spill area follows from the
        /// zone's spill rate, then the risk polygon is built, and evaporation runs only when
        /// IsVaporCalculatingNeeded. A liquid hotter than its boiling point is rejected first,
        /// because this path has no flash-evaporation step.
        /// </summary>
        private void Calc_StationSectionLiquidDestruction(CLiquidStationSection liquidStationSection) {
            double t = liquidStationSection.getObjectCast<ITechApparateLiquid>().t;
            if (t > liquidStationSection.Liquid.Tkip) {
                throw new ZennoRenNotSupportedException($"Расчет испарения перегретой жидкости в данном типе оборудования ({liquidStationSection.Name}) не предусмотрен.", liquidStationSection);
            }
            // The frequency is 1.7e-6 times HoursInYear. For 8760 hours this gives 1.7e-6 * 8760 =
            // 0.0149.
            _Q = 1.7E-06 * liquidStationSection.HoursInYear;
            string Str = liquidStationSection.Str("HoursInYear");
            _latex.AddParagraph("Частота возникновения [7{,} табл.~8.12]: $1{,}7 \\cdot 10^{-6} \\cdot " + Str + " = " + this.StrF("Q") + "$.");

            // The station flow Q is scaled by 0.001 / 60 to give the rate used per second. For
            // example, Q = 50 gives 50 * 0.001 / 60 = 8.33e-4.
            _Qvol = liquidStationSection.LiquidStation.Q * 0.001 / 60.0;
            _latex.AddParagraph("Объемный расход истечения жидкости:");
            _latex.AddEquation("Q_\\text{ж} = Q_\\text{ТРК} = " + liquidStationSection.Station.Str("Q") + " \\cdot 0{,}001 / 60 = " + this.StrF("Qvol") + ".");

            _Qmass = _Qvol * liquidStationSection.Fuel.Ro_liquid;
            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + liquidStationSection.Fuel.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");

            _latex.AddParagraph("Объем вылившейся жидкости:");
            // GetSwitchOffTime takes the mass rate, so _Qmass must be set before this call. The
            // volume is the rate times the returned time, for example 8.33e-4 * 120 = 0.1.
            double tSwitchOff = GetSwitchOffTime(liquidStationSection, _Qmass);
            _FlowedOutVolume = _Qvol * tSwitchOff;
            _latex.AddEquation($"V_\\text{{ж}} = {this.Str("Qvol")} \\cdot {tSwitchOff} = {this.Str("Qvol")} \\cdot {tSwitchOff} = {this.StrF("FlowedOutVolume")}.");

            // The spill area is the volume times the zone's FlowingRate, for example 150 * 0.1 =
            // 15. CalcRiskPolygon, which runs right after, may clamp this area to the dike area.
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {IndustrialZone.FlowingRate} \\cdot {this.Str("FlowedOutVolume")} = {this.StrF("FlowingSquare")}.");

            CalcRiskPolygon();

            _latex.AddParagraph("Масса вылившейся жидкости:");
            _FlowedOutMass = _FlowedOutVolume * liquidStationSection.Fuel.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + liquidStationSection.Fuel.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            if (IsVaporCalculatingNeeded) {
                // Evaporation window: a mass under 20 gets 900 s and any larger mass gets 3600 s,
                // so 85 gives 3600. It is set before Calc_m_vapor runs and is also printed in the
                // report.
                _TimeOfVaporing = _FlowedOutMass < 20.0 ? 900 : 3600;
                _latex.AddParagraph($"Максимальное время испарения до появления источника зажигания: ${_TimeOfVaporing}~c$.");
                Calc_m_vapor(liquidStationSection.Liquid, t);
            }
        }

        /// <summary>
        /// Handles a gas dispenser section, where D is the nozzle diameter. The apparatus's gas
        /// state chooses between two models. Liquefied gas is treated like a liquid release, with a
        /// flash fraction delta, a pool and surface evaporation. Any other state uses an orifice
        /// outflow equation built on D and the station pressure P, so D matters only in that
        /// branch.
        /// </summary>
        private void Calc_StationSectionGasDestruction(CGasStationSection gasStationSection, double D) {
            double P = gasStationSection.GasStation.P;
            _Q = 1.7E-06 * gasStationSection.HoursInYear;
            string Str = gasStationSection.Str("HoursInYear");
            _latex.AddParagraph("Частота возникновения [7{,} табл.~8.12]: $1{,}7 \\cdot 10^{-6} \\cdot " + Str + " = " + this.StrF("Q") + "$.");

            var gas = (gasStationSection.Substance as IGas);
            EGasState gasState;
            double t;
            string strt;
            var gasApparate = gasStationSection.getObject<ITechApparateGas>();
            // A section without an ITechApparateGas object has no temperature or gas state. The
            // method then stops with NotImplementedException, after only the frequency paragraph
            // has been written.
            if (gasApparate != null) {
                gasState = gasApparate.GasState;
                t = gasApparate.t;
                strt = gasApparate.Str("t");
            } else {
                throw new NotImplementedException();
            }

            if (gasState == EGasState.Liquified) {
                _Qvol = gasStationSection.Station.Q * 0.001 / 60.0;
                // This StrF overload returns the bare number and the number with its unit. The
                // bare number goes into the mass-rate equation and the version with the unit ends
                // the volume equation.
                this.StrF("Qvol", out var strQVol, out var strQVolAndUnit);
                _latex.AddParagraph("Объемный расход истечения жидкой фазы:");
                _latex.AddEquation("Q_\\text{ж} = Q_\\text{ТРК} = " + gasStationSection.Station.Str("Q") + " \\cdot 0{,}001 / 60 = " + strQVolAndUnit + ".");

                _Qmass = _Qvol * gas.Ro_liquid;
                _latex.AddParagraph("Массовый расход истечения:");
                _latex.AddEquation("G_ж = " + strQVol + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qmass") + ".");

                double tSwitchOff = GetSwitchOffTime(gasStationSection, _Qmass);
                var strSwitchOff = CLatexExtentions.ToStringExToLatex(tSwitchOff, "0.#");
                // The switch-off time is printed only when the station switches off by flow
                // (soByExpense). For any other method, no switch-off line is written here.
                if (((ISwitchable)gasStationSection.Station).SwitchOffMethod == ESwitchOffMethod.soByExpense) {
                    _latex.AddParagraph($"Время отключения: ${tSwitchOff}$ с.");
                }

                double flowedOutVolume = _Qvol * tSwitchOff;
                string strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(flowedOutVolume, "0.#");

                _latex.AddParagraph("Объем вышедшего сжиженного газа: $V_ж = " + this.Str("Qvol") + " \\cdot " + strSwitchOff + " = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}$.");

                // tAtmosphere starts as the switch-off time and is shortened only if the vessel
                // runs empty first. strTAtmosphere stays null until one of the two paths below
                // formats it, which is why a later null check fills it in.
                var tAtmosphere = tSwitchOff;
                string strTAtmosphere = null; // время нахождения жидкости в атмосфере

                // Ищем емкость
                ITechApparateGas lowerApparate = gasStationSection.getObjectCast<ITechApparateGas>();
                // Walks upstream through pumps, following each one's Inlet, until it reaches an
                // object that is not an IPumper or has no gas object at its inlet. The volume cap
                // below is then taken from the vessel that feeds the pump chain, not from the pump
                // itself.
                while (lowerApparate is IPumper) {
                    var nextApparate = (lowerApparate as IObjectWithSubstance).Inlet?.getObjectCast<ITechApparateGas>();
                    if (nextApparate == null) {
                        break;
                    } else {
                        lowerApparate = nextApparate;
                    }
                }

                // The object found is cast to ITechApparateVapor, and its V * FillRate caps the
                // liquid released. For example, V = 10 and FillRate = 0.85 give 8.5, so an outflow
                // estimate of 12 is cut to 8.5.
                var lowerApparateVapor = (lowerApparate as ITechApparateVapor);
                double FlowedOutMaxVolume = lowerApparateVapor.V * lowerApparateVapor.FillRate;
                if (flowedOutVolume > FlowedOutMaxVolume) {
                    flowedOutVolume = FlowedOutMaxVolume;
                    strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(flowedOutVolume, "0.##");
                    var strFillRate = lowerApparate.Str("FillRate");
                    _latex.AddParagraph($"Объем вышедшей жидкости не может превышать объем жидкости в аппарате, поэтому:");
                    _latex.AddEquation("V_ж = V_\\text{ж.а} = V_а \\cdot " + strFillRate + " = " + lowerApparate.Str("V") + " \\cdot " + strFillRate + " = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}.");
                    // When the volume is capped, the outflow time is recomputed from the capped
                    // volume, for example 8.5 / 0.002 = 4250. This time, not the switch-off time,
                    // feeds the aerosol and flash masses later.
                    tAtmosphere = flowedOutVolume / _Qvol;
                    strTAtmosphere = CLatexExtentions.ToStringExToLatex(tAtmosphere, "0.#");
                    _latex.AddParagraph("Время истечения: $t_и = " + strFlowedOutVolume + " / " + this.Str("Qvol") + " = " + strTAtmosphere + "$~с.");
                }
                if(strTAtmosphere == null) {
                    strTAtmosphere = CLatexExtentions.ToStringExToLatex(tAtmosphere, "0.#");
                }

                double flowedOutMass = flowedOutVolume * gas.Ro_liquid;

                var strFlowedOutMass = CLatexExtentions.ToStringExToLatex(flowedOutMass, "0.#");
                _latex.AddParagraph("Масса вышедшего газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж = " + strFlowedOutVolume + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + strFlowedOutMass + "~\\text{" + TelraraResources.muKg + "}$.");

                var Cp = gas.Cp_liquid;
                var strCp = gas.Str("Cp_liquid");

                var Tfl = t;
                var strTfl = strt;
                var Tb = gas.Tkip;
                var strTb = gas.Str("SUG_Tkip");
                // A negative boiling point is wrapped in parentheses so the printed subtraction
                // reads correctly, for example 20 - (-42).
                if (Tb < 0) {
                    strTb = "(" + strTb + ")";
                }
                var L = gas.L_Jperkg;
                var strL = gas.Str("SUG_L_Jperkg");

                double delta;
                string strDelta;
                // The flash fraction stays 0 unless the gas temperature is above its boiling
                // point.
                if (Tfl <= Tb) {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    strDelta = "0";
                } else {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    // delta = 1 - exp(-Cp (T - Tb) / L), capped at 0.95. For example, Cp = 2500, T
                    // - Tb = 62 and L = 400000 give exp(-0.3875) = 0.679, so delta = 0.321. In
                    // this branch T is above Tb, so a negative result can come only from Cp and L
                    // having opposite signs. That case is reported as bad substance data.
                    delta = Math.Min(1.0 - Math.Exp(-Cp * (Tfl - Tb) / L), 0.95);
                    if (delta < 0d) {
                        throw new ZennoRenNotSupportedException($"Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"{(gas as ISubstance).SubstanceName}\". Проверьте параметры: {Resources.MolarHeatOfVaporization} и {Resources.CpLiquid}.", gas);
                    }
                    strDelta = CLatexExtentions.ToStringExToLatex(delta, "0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + strCp + "(" + strTfl + " - " + strTb + ")}{" + strL + "} \\right) = " + strDelta + ".");
                }

                // When delta is 0.35 or more, the whole outflow counts as aerosol cloud: _m_vapor
                // = _Qmass * tAtmosphere, and the surface-evaporation block later is skipped. The
                // pool is still computed from the (1 - delta) share of the volume.
                if (delta >= 0.35) {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    _m_vapor = _Qmass * tAtmosphere;
                    _latex.AddEquation("m_п = " + this.Str("Qmass") + " \\cdot " + strTAtmosphere + " = " + this.StrF("m_vapor") + ".");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // Only the part that does not flash forms the pool. With delta = 0.321 and 8.5,
                // the pool holds 0.679 * 8.5 = 5.77. This value replaces _FlowedOutVolume, which
                // the area and pool-mass steps read next.
                _FlowedOutVolume = (1.0 - delta) * flowedOutVolume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + strDelta + ") \\cdot " + strFlowedOutVolume + " = " + this.StrF("FlowedOutVolume") + ".");

                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{пр}} = {IndustrialZone.FlowingRate} \\cdot {this.Str("FlowedOutVolume")} = {this.StrF("FlowingSquare")}.");

                // CalcRiskPolygon runs after the area is set and before evaporation. With a dike
                // it may clamp _FlowingSquare to the dike area, and the surface evaporation below
                // then multiplies by the clamped value.
                CalcRiskPolygon();

                _latex.AddParagraph("Масса вылившейся жидкости:");
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation("m_\\text{пр} = V_\\text{пр} \\cdot \\rho_\\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

                _TimeOfVaporing = _FlowedOutMass < 20.0 ? 900 : 3600;
                _latex.AddParagraph($"Максимальное время испарения до появления источника зажигания: ${_TimeOfVaporing}$~c.");
                if (delta < 0.35) {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");

                    var panLambda = IndustrialZone.PanLambda;
                    var strPanLambda = CLatexExtentions.ToStringExToLatex(panLambda, "0.#");
                    var panC = IndustrialZone.PanC;
                    var strPanC = CLatexExtentions.ToStringExToLatex(panC, "0.#");
                    var panRo = IndustrialZone.PanRo;
                    var strPanRo = CLatexExtentions.ToStringExToLatex(panRo, "0.#");

                    var t0 = 20.0;
                    var strT0 = "20";
                    // W0 = sqrt(lambda * C * rho) * (T0 - Tb) / (L * sqrt(pi)), so that the rate
                    // at time t is W0 / sqrt(t). _W is first set at t = 10 only to format strW0,
                    // then overwritten with the rate at the end of the window. After this step _W
                    // holds the end-of-window value.
                    var W0 = (Math.Pow(panLambda * panC * panRo, 0.5) * (t0 - Tb) / L) / Math.Pow(Math.PI, 0.5);
                    _W = W0 / Math.Pow(10.0, 0.5);
                    var strW0 = this.StrF("W");

                    _W = W0 / Math.Pow(_TimeOfVaporing, 0.5);
                    var strW1 = this.StrF("W");

                    _latex.AddParagraph($"По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от ${strW0}$ в начале процесса до ${strW1}$ (при $t_и = {_TimeOfVaporing}$~с).");


                    // Integrating W0 / sqrt(t) from 10 to T gives 2 * W0 * (sqrt(T) - sqrt(10)).
                    // For T = 3600 this is 2 * W0 * (60 - 3.162) = 113.7 * W0, which is then
                    // multiplied by the pool area.
                    var mvapor = _FlowingSquare * 2.0 * W0 * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10.0, 0.5));
                    _m_vapor = mvapor;
                    _latex.AddParagraph($"За {_TimeOfVaporing}~с масса паров, образовавшихся с поверхности пролива, составит:");
                    _latex.AddEquation($"m_\\text{{п.пр}} = F_П \\cdot \\int\\limits_0^{{{_TimeOfVaporing}}} \\frac{{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{{0{{,}}5}} \\cdot \\left( T_0 - T_b \\right)}}{{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{{0{{,}}5}}}} \\,dt_и =");
                    _latex.AddEquation($"= {this.Str("FlowingSquare")} \\cdot \\int\\limits_0^{{{_TimeOfVaporing}}} \\frac{{\\left( {strPanLambda} \\cdot {strPanC} \\cdot {strPanRo} \\right) ^{{0{{,}}5}} \\cdot \\left( {strT0} - {strTb} \\right)}}{{{strL} \\cdot \\left( \\pi \\cdot t_и \\right) ^{{0{{,}}5}}}} \\,dt_и = {this.StrF("m_vapor")}.");

                    // The pool vapour cannot exceed the pool mass (1 - delta) * flowedOutMass. For
                    // example, a total of 1000 with delta = 0.2 caps it at 800.
                    var Mvapor = (1.0 - delta) * flowedOutMass;
                    if (mvapor > Mvapor) {
                        mvapor = Mvapor;
                        _m_vapor = mvapor;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }

                    // The final vapour mass adds the flashed part, delta * _Qmass * tAtmosphere,
                    // to the capped pool part and replaces the value stored earlier. For example,
                    // 0.2 * 2 * 100 + 300 = 340.
                    _m_vapor = delta * _Qmass * tAtmosphere + mvapor;
                    var strMvapor_1 = CLatexExtentions.ToStringExToLatex(mvapor, "0.#");
                    _latex.AddParagraph($"Общая масса паров составит:");
                    _latex.AddEquation($"m_п = \\delta \\cdot G_ж \\cdot t_\\text{{откл}} + m_\\text{{п.пр}} = " + strDelta + " \\cdot " + this.Str("Qmass") + " \\cdot " + strTAtmosphere + " + " + strMvapor_1 + " = " + this.StrF("m_vapor") + ".");
                }
            } else { // gasState == EGasState.compressed
                // Время отключения ищем по формуле для сжатого газа в функции GetSwitchOffTime
                double F = Math.PI * D * D * 1E-06 / 4.0;
                // The orifice area is pi * D^2 / 4 scaled by 1e-6, so D = 10 gives 7.85e-5. It is
                // printed in exponent format.
                var strF = CLatexExtentions.ToStringExToLatex(F, "e3");
                var strP = P.ToString("0");
                // getRo_gas returns the density at t and P and also produces its own LaTeX
                // derivation. That derivation is appended before the outflow equations, so the
                // density step appears first in the report.
                double ro_gas = gas.getRo_gas(t, P, out var strRo_gas, out var strRo_gasAndUnit);
                _latex.Append(strRo_gasAndUnit);
                // pressureRatio works out to 101.3 / P. For P = 500 it is 0.2026, which is below
                // 0.402 and selects the second formula. The Qmass property is switched to the "e3"
                // format before it is printed.
                double pressureRatio = 101300.0 / P / 1000.0;
                (this.getProperty("Qmass") as CDoubleProperty).Format = "e3";
                if (pressureRatio >= 0.402) {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} \\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");
                    // First branch: G = F * 0.8 * sqrt(P * 1000 * rho * (2 * 1.4 / 0.4) * r^(2 /
                    // 1.4) * (1 - r^(0.4 / 1.4))). Here r is pressureRatio, and 1.4 and 0.8 are
                    // the gamma and mu substituted in the printed formula.
                    _Qmass = F * 0.8 * Math.Pow(P * 1000.0 * ro_gas * (2.0 * 1.4 / (1.4 - 1.0)) * Math.Pow(pressureRatio, 2.0 / 1.4) * (1.0 - Math.Pow(pressureRatio, (1.4 - 1.0) / 1.4)), 0.5);
                    _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\left( \\frac{2 \\cdot \\gamma}{\\gamma - 1} \\right) \\cdot {\\left( \\frac{P_a}{P_V} \\right)}^{2 / \\gamma} \\cdot \\left( 1 - {\\left( \\frac{P_a}{P_V} \\right)}^{\\gamma - 1 / \\gamma} \\right) \\right]}^{1/2} = " + strF + " \\cdot 0{{,}}8 \\times");
                    _latex.AddEquation("\\times {\\left[ " + strP + " \\cdot 10^3 \\cdot " + strRo_gas + " \\cdot \\left( \\frac{2 \\cdot 1{{,}}4}{1{{,}}4 - 1} \\right) \\cdot {\\left( \\frac{101{,}3}{" + strP + "} \\right)}^{2/1{{,}}4} \\cdot \\left( 1 - {\\left( \\frac{101{,}3}{" + strP + "} \\right)}^{1{{,}}4 - 1 / 1{{,}}4} \\right) \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
                } else {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} < {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                    // The second branch drops the pressure ratio. Since (2 / 2.4)^(2.4 / 0.4) =
                    // 0.335, G = F * 0.8 * sqrt(0.469 * P * 1000 * rho).
                    _Qmass = F * 0.8 * Math.Pow(P * 1000.0 * ro_gas * 1.4 * Math.Pow(2.0 / (1.4 + 1.0), (1.4 + 1.0) / (1.4 - 1.0)), 0.5);
                    _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\gamma {\\left( \\frac{2}{\\gamma + 1} \\right)}^{(\\gamma + 1 )/(\\gamma - 1)} \\right]}^{1/2} = ");
                    _latex.AddEquation("= " + strF + " \\cdot 0{{,}}8 \\cdot {\\left[ " + strP + " \\cdot 10^3 \\cdot " + strRo_gas + " \\cdot 1{{,}}4 {\\left( \\frac{2}{1{{,}}4 + 1} \\right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
                }
                // The switch-off time is requested only once _Qmass is known, because the mass
                // rate is its input.
                double tSwitchOff = GetSwitchOffTime(gasStationSection, _Qmass);
                string strSwitchOff = tSwitchOff.ToString();
                if (((ISwitchable)gasStationSection.Station).SwitchOffMethod == ESwitchOffMethod.soByExpense) {
                    _latex.AddParagraph($"Время отключения: ${tSwitchOff}$ с.");
                }
                _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                // The released gas is the rate times the switch-off time, for example 0.01 * 120 =
                // 1.2. It is capped below by the vessel's content.
                _m_vapor = _Qmass * tSwitchOff;
                _latex.AddEquation("m_Г = G \\cdot " + strSwitchOff + " = " + this.Str("Qmass") + " \\cdot " + strSwitchOff + " = " + this.StrF("m_vapor") + ".");

                // Интегральный расчет не выполняем, считаем, что мгновенно испарившегося за время истечения хватит для образования облака

                // Если газ выходит из сосуда, куда поступил с насоса, то требуется пересчитать массу газа
                ITechApparateGas lowerApparate = gasStationSection.getObjectCast<ITechApparateGas>();
                // Same upstream walk through pumps as in the liquefied branch. The vessel it
                // reaches supplies the volume for the mass cap.
                while (lowerApparate is IPumper) {
                    var nextApparate = (lowerApparate as IObjectWithSubstance).Inlet?.getObjectCast<ITechApparateGas>();
                    if (nextApparate == null) {
                        break;
                    } else {
                        lowerApparate = nextApparate;
                    }
                }
                var tankApparatePrev = lowerApparate as ITechApparateVapor;
                double FlowedOutMaxVolume = tankApparatePrev.V;
                double lowerApparateRo_gas = gas.getRo_gas(t, out var strLowerApparateRo_gas, out var strLowerApparateRo_gasAndUnit);
                // The cap is (0.01 * P * V - V) * rho. For P = 1000 and V = 10 that is (100 - 10)
                // * rho = 90 * rho. This density comes from the getRo_gas overload that takes only
                // the temperature, not the one with pressure used for the orifice.
                double FlowedOutMaxMass = (0.01 * P * FlowedOutMaxVolume - FlowedOutMaxVolume) * lowerApparateRo_gas;
                // Only when the computed mass exceeds the cap is _m_vapor replaced and the cap
                // derivation added to the report. Otherwise the rate-times-time mass stands.
                if (_m_vapor > FlowedOutMaxMass) {
                    _m_vapor = FlowedOutMaxMass;
                    _latex.AddParagraph("Масса вышедшего газа не может превышать массу газа в аппарате:");
                    var strV = lowerApparate.Str("V");
                    string strFlowedOutMaxMass = CLatexExtentions.ToStringExToLatex(FlowedOutMaxMass, "0.#");
                    _latex.AddEquation("m_Г^{max} = (0{,}01 \\cdot P_V \\cdot V_а - V_а) \\cdot \\rho_Г = (0{,}01 \\cdot " + strP + " \\cdot " + strV + " - " + strV + ") \\cdot " + strLowerApparateRo_gas + " = " + strFlowedOutMaxMass + "~\\text{кг}.");
                    _latex.Append(strLowerApparateRo_gasAndUnit);
                    _latex.AddParagraph($"Таким образом, масса вышедшего газа принимается $m_Г = {strFlowedOutMaxMass}$~кг.");
                }
            }
        }

        /// <summary>
        /// Rupture of a liquid pump. Liquid flows out at pump capacity until switch-off, plus the
        /// contents of the largest attached discharge line. Then come CalcDeltaIfOverheated, the
        /// spill area and the risk polygon. Pool evaporation follows only when delta stays below
        /// 0.35 and vapour is needed.
        /// </summary>
        private void Calc_PumperLiquidDestruction(CPumperLiquid pumperLiquid) {
            // _Q is already set; this only chooses how to print it. A missing dependency, or a
            // factor of exactly 1, prints _Q alone; otherwise the text shows Qrate times the
            // factor.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1.0) {
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            } else {
                _latex.AddParagraph($"Частота возникновения: ${this.Str("Qrate")} \\cdot {PropertyOnWhichDepends.Value:0.###} = {this.StrF("Q")}$.");
            }

            var liquid = pumperLiquid.Substance as ILiquid;
            double t = pumperLiquid.t;

            // The pump capacity Q is divided by 3600, so Q = 36 gives 0.01 per second.
            _Qvol = pumperLiquid.Q / 3600.0;
            _latex.AddParagraph("Объемный расход истечения жидкости принимается равным производительности насоса:");
            _latex.AddEquation($"Q_\\text{{ж}} = {pumperLiquid.StrF("Q")} = {this.StrF("Qvol")}.");

            _Qmass = _Qvol * liquid.Ro_liquid;
            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");

            double tSwitchOff = GetSwitchOffTime(pumperLiquid, _Qmass);
            if (pumperLiquid.SwitchOffMethod == ESwitchOffMethod.soByExpense) {
                _latex.AddParagraph($"Время отключения: ${tSwitchOff}$ с.");
            }
            // The extra volume is the largest GetVolumeOfAllLine among child pipelines.
            // DefaultIfEmpty(0.0) makes it 0 when there are none, instead of Max throwing on an
            // empty sequence. Example: 0.01 * 120 + 0.3 = 1.5.
            double extraVolume = pumperLiquid.getChildsCast<IPipeline>().Select(p => p.GetVolumeOfAllLine()).DefaultIfEmpty(0.0).Max();
            _FlowedOutVolume = _Qvol * tSwitchOff + extraVolume;
            // The volume strings are taken here, right after the volume is set, and reused in the
            // mass equation and the area equation.
            this.StrF("FlowedOutVolume", out var strFlowedOutVolume, out var strFlowedOutVolumeAndUnit);
            if (extraVolume > 0.0) {
                var strExtraVolume = CLatexExtentions.ToStringExToLatex(extraVolume, "0.###");
                var strExtraVolumeAndUnit = strExtraVolume + "~" + TelraraResources.muM3.ToLatexEquationString();
                _latex.AddParagraph($"Объем отводящего трубопровода составляет ${strExtraVolumeAndUnit}$.");
                _latex.AddParagraph("Объем вылившейся жидкости:");
                _latex.AddEquation($"V_\\text{{ж}} = {this.Str("Qvol")} \\cdot {tSwitchOff} + {strExtraVolume} = {strFlowedOutVolumeAndUnit}.");
            } else {
                _latex.AddParagraph("Объем вылившейся жидкости:");
                _latex.AddEquation($"V_\\text{{ж}} = {this.Str("Qvol")} \\cdot {tSwitchOff} = {strFlowedOutVolumeAndUnit}.");
            }

            _latex.AddParagraph("Масса вылившейся жидкости:");
            _FlowedOutMass = _FlowedOutVolume * liquid.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + strFlowedOutVolume + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            // расчет доли мгновенно испарившейся жидкости
            double delta = CalcDeltaIfOverheated(liquid, t, ref strFlowedOutVolume);

            // delta comes from CalcDeltaIfOverheated just above, which gets the volume string by
            // ref. The area uses _FlowedOutVolume as that call leaves it and prints whatever
            // string the call leaves in strFlowedOutVolume.
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {IndustrialZone.FlowingRate} \\cdot {strFlowedOutVolume} = {this.StrF("FlowingSquare")}.");

            CalcRiskPolygon();

            // Evaporation is skipped entirely when delta is 0.35 or more, or when
            // IsVaporCalculatingNeeded is false. In that case this method does not set _m_vapor.
            if (delta < 0.35 && IsVaporCalculatingNeeded) {
                _TimeOfVaporing = _FlowedOutMass < 20.0 ? 900 : 3600;
                _latex.AddParagraph($"Максимальное время испарения до появления источника зажигания: ${_TimeOfVaporing}~c$.");
                Calc_m_vapor(liquid, t);
                if (delta > 0.0) {
                    var strmVapor1 = this.Str("m_vapor");
                    // When delta > 0, _m_vaporInstantly is added to the pool result. strmVapor1 is
                    // captured first so the equation can show the pool part before the sum
                    // overwrites _m_vapor.
                    _m_vapor = _m_vaporInstantly + _m_vapor;
                    _latex.AddParagraph("С учетом массы мгновенно испарившейся жидкости общая масса паров составит:");
                    _latex.AddEquation("m_п = " + this.Str("m_vaporInstantly") + " + " + strmVapor1 + " = " + this.StrF("m_vapor") + ".");
                }
            }
        }

        /// <summary>
        /// Rupture of a gas pump or compressor. Liquefied gas follows the same flash, pool and
        /// evaporation steps as the dispenser, but pipeline contents are included in the released
        /// liquid. Compressed gas uses the compressor's volumetric capacity at the actual density
        /// as its mass rate and adds the gas held in the pipeline. Evaporation is not integrated in
        /// that branch.
        /// </summary>
        private void Calc_PumperGasDestruction(CPumperGas pumperGas) {
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1.0) {
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            } else {
                _latex.AddParagraph($"Частота возникновения: ${this.Str("Qrate")} \\cdot {PropertyOnWhichDepends.Value:0.###} = {this.StrF("Q")}$.");
            }

            double P = pumperGas.P;

            var gas = pumperGas.Substance as IGas;
            EGasState gasState = pumperGas.GasState;
            double t = pumperGas.t;

            if (gasState == EGasState.Liquified) {
                _Qvol = pumperGas.Q / 3600.0;
                _latex.AddParagraph("Объемный расход истечения принимается равным производительности насоса:");
                _latex.AddEquation("Q_ж = " + pumperGas.StrF("Q") + " = " + this.StrF("Qvol") + ".");

                _Qmass = _Qvol * gas.Ro_liquid;
                _latex.AddParagraph("Массовый расход истечения:");
                _latex.AddEquation("G_ж = " + this.Str("Qvol") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qmass") + ".");

                double tSwitchOff = GetSwitchOffTime(pumperGas, _Qmass);
                string strSwitchOff = tSwitchOff.ToString();
                if (pumperGas.SwitchOffMethod == ESwitchOffMethod.soByExpense) {
                    _latex.AddParagraph($"Время отключения: ${tSwitchOff}$ с.");
                }
                double flowedOutVolume = _Qvol * tSwitchOff;
                string strFlowedOutVolume;
                // The pipeline contents are added to the released liquid before its mass is
                // formed, so the flash, aerosol and pool steps all include them.
                double extraVolume = pumperGas.getChildsCast<IPipeline>().Select(p => p.GetVolumeOfAllLine()).DefaultIfEmpty(0.0).Max();
                if (extraVolume > 0.0) {
                    var strExtraVolume = CLatexExtentions.ToStringExToLatex(extraVolume, "0.###");
                    var strExtraVolumeAndUnit = strExtraVolume + "~" + TelraraResources.muM3.ToLatexEquationString();
                    flowedOutVolume += extraVolume;
                    strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(flowedOutVolume, "0.#");
                    _latex.AddParagraph($"Объем отводящего трубопровода составляет ${strExtraVolumeAndUnit}$.");
                    _latex.AddParagraph("Объем вышедшего сжиженного газа:");
                    _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + strSwitchOff + " + " + strExtraVolume + " = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}.");
                } else {
                    _latex.AddParagraph("Объем вышедшего сжиженного газа:");
                    strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(flowedOutVolume, "0.#");
                    _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + strSwitchOff + " = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}.");
                }

                double flowedOutMass = flowedOutVolume * gas.Ro_liquid;
                var strFlowedOutMass = CLatexExtentions.ToStringExToLatex(flowedOutMass, "0.#");
                _latex.AddParagraph("Масса вышедшего сжиженного газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж = " + strFlowedOutVolume + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + strFlowedOutMass + "~\\text{" + TelraraResources.muKg + "}$.");

                var Cp = gas.Cp_liquid;
                var strCp = gas.Str("Cp_liquid");

                var pumpT = pumperGas.t;
                var strPumpT = pumperGas.Str("t");
                var Tb = gas.Tkip;
                var strTb = gas.Str("SUG_Tkip");
                if (Tb < 0) {
                    strTb = "(" + strTb + ")";
                }
                var L = gas.L_Jperkg;
                var strL = gas.Str("SUG_L_Jperkg");

                double delta;
                string strDelta;
                // The flash fraction uses the pump temperature; at or below the boiling point
                // delta is 0 and the flash term later vanishes.
                if (pumpT <= Tb) {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    strDelta = "0";
                } else {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    // Same formula and 0.95 cap as the dispenser branch; a negative delta is
                    // treated as bad Cp or L data.
                    delta = Math.Min(1.0 - Math.Exp(-Cp * (pumpT - Tb) / L), 0.95);
                    if (delta < 0d) {
                        throw new ZennoRenNotSupportedException($"Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"{(gas as ISubstance).SubstanceName}\". Проверьте параметры: {Resources.MolarHeatOfVaporization} и {Resources.CpLiquid}.", gas);
                    }
                    strDelta = CLatexExtentions.ToStringExToLatex(delta, "0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + strCp + "(" + strPumpT + " - " + strTb + ")}{" + strL + "} \\right) = " + strDelta + ".");
                }

                if (delta >= 0.35) {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    // The cloud mass here is flowedOutMass, which already includes the pipeline
                    // contents, rather than a rate times a time.
                    _m_vapor = flowedOutMass;
                    _latex.AddEquation("m_п = " + strFlowedOutMass + "~\\text{" + TelraraResources.muKg + "}.");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // The pool volume is (1 - delta) of the released volume, for example 0.8 * 1.5 =
                // 1.2. The pool area and mass are then derived from it.
                _FlowedOutVolume = (1.0 - delta) * flowedOutVolume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + strDelta + ") \\cdot " + strFlowedOutVolume + " = " + this.StrF("FlowedOutVolume") + ".");

                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{пр}} = {IndustrialZone.FlowingRate} \\cdot {this.Str("FlowedOutVolume")} = {this.StrF("FlowingSquare")}.");

                // CalcRiskPolygon runs before evaporation because it may clamp _FlowingSquare to
                // the dike area.
                CalcRiskPolygon();

                _latex.AddParagraph("Масса вылившейся жидкости:");
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation("m_\\text{пр} = V_\\text{пр} \\cdot \\rho_\\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

                _TimeOfVaporing = _FlowedOutMass < 20.0 ? 900 : 3600;
                _latex.AddParagraph($"Максимальное время испарения до появления источника зажигания: ${_TimeOfVaporing}$~c.");

                if (delta < 0.35) {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");

                    var panLambda = IndustrialZone.PanLambda;
                    var strPanLambda = CLatexExtentions.ToStringExToLatex(panLambda, "0.#");
                    var panC = IndustrialZone.PanC;
                    var strPanC = CLatexExtentions.ToStringExToLatex(panC, "0.#");
                    var panRo = IndustrialZone.PanRo;
                    var strPanRo = CLatexExtentions.ToStringExToLatex(panRo, "0.#");

                    var t0 = 20.0;
                    var strT0 = "20";
                    // W0 is the rate coefficient with T0 fixed at 20. strW0 is formatted at t = 10
                    // and strW1 at the end of the window, and _W keeps the end value.
                    var W0 = (Math.Pow(panLambda * panC * panRo, 0.5) * (t0 - Tb) / L) / Math.Pow(Math.PI, 0.5);
                    _W = W0 / Math.Pow(10.0, 0.5);
                    var strW0 = this.StrF("W");

                    _W = W0 / Math.Pow(_TimeOfVaporing, 0.5);
                    var strW1 = this.StrF("W");

                    _latex.AddParagraph($"По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от ${strW0}$ в начале процесса до ${strW1}$ (при $t_и = {_TimeOfVaporing}$~с).");

                    // Surface vapour = area * 2 * W0 * (sqrt(T) - sqrt(10)). For T = 900 this is 2
                    // * W0 * (30 - 3.162) = 53.7 * W0 per unit of area.
                    var mvapor = _FlowingSquare * 2.0 * W0 * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10.0, 0.5));
                    _m_vapor = mvapor;
                    _latex.AddParagraph($"За {_TimeOfVaporing}~с масса паров, образовавшихся с поверхности пролива, составит:");
                    _latex.AddEquation($"m_\\text{{п.пр}} = F_П \\cdot \\int\\limits_0^{{{_TimeOfVaporing}}} \\frac{{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{{0{{,}}5}} \\cdot \\left( T_0 - T_b \\right)}}{{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{{0{{,}}5}}}} \\,dt_и =");
                    _latex.AddEquation($"= {this.Str("FlowingSquare")} \\cdot \\int\\limits_0^{{{_TimeOfVaporing}}} \\frac{{\\left( {strPanLambda} \\cdot {strPanC} \\cdot {strPanRo} \\right) ^{{0{{,}}5}} \\cdot \\left( {strT0} - {strTb} \\right)}}{{{strL} \\cdot \\left( \\pi \\cdot t_и \\right) ^{{0{{,}}5}}}} \\,dt_и = {this.StrF("m_vapor")}.");

                    // The pool vapour is capped at the pool mass (1 - delta) * flowedOutMass.
                    var Mvapor = (1.0 - delta) * flowedOutMass;
                    if (mvapor > Mvapor) {
                        mvapor = Mvapor;
                        _m_vapor = mvapor;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }

                    // The flash term multiplies delta by _Qmass * tSwitchOff, and the pool term is
                    // the capped surface mass. For example, 0.2 * 2 * 120 + 300 = 348.
                    _m_vapor = delta * _Qmass * tSwitchOff + mvapor;
                    var strMvapor_1 = CLatexExtentions.ToStringExToLatex(mvapor, "0.#");
                    _latex.AddParagraph($"Общая масса паров составит:");
                    _latex.AddEquation($"m_п = \\delta \\cdot G_ж \\cdot t_\\text{{откл}} + m_\\text{{п.пр}} = " + strDelta + " \\cdot " + this.Str("Qmass") + " \\cdot " + strSwitchOff + " + " + strMvapor_1 + " = " + this.StrF("m_vapor") + ".");
                }
            } else { // gasState == EGasState.compressed
                (this.getProperty("Qmass") as CDoubleProperty).Format = "e3";
                double ro_gas = gas.getRo_gas(t, P, out var strRo_gas, out var strRo_gasAndUnit);
                _latex.Append(strRo_gasAndUnit);
                _latex.AddParagraph("Массовый расход истечения принимается равным производительности компрессора:");
                // Compressor capacity times density divided by 3600. For example, Q = 360 and rho
                // = 20 give 2.
                _Qmass = pumperGas.Q * ro_gas / 3600.0;
                _latex.AddEquation("G_\\text{ж} = " + pumperGas.Str("Q") + " \\cdot " + strRo_gas + " / 3600 = " + this.StrF("Qmass") + ".");

                double tSwitchOff = GetSwitchOffTime(pumperGas, _Qmass);
                string strSwitchOff = tSwitchOff.ToString();
                if (pumperGas.SwitchOffMethod == ESwitchOffMethod.soByExpense) {
                    _latex.AddParagraph($"Время отключения: ${tSwitchOff}$ с.");
                }
                _m_vapor = _Qmass * tSwitchOff;
                double extraVolume = pumperGas.getChildsCast<IPipeline>().Select(p => p.GetVolumeOfAllLine()).DefaultIfEmpty(0.0).Max();
                if (extraVolume > 0.0) {
                    var strExtraVolume = CLatexExtentions.ToStringExToLatex(extraVolume, "0.###");
                    var strExtraVolumeAndUnit = strExtraVolume + "~" + TelraraResources.muM3.ToLatexEquationString();
                    _latex.AddParagraph($"Объем отводящего трубопровода составляет ${strExtraVolumeAndUnit}$.");
                    // The gas in the pipeline is its volume times the same density rho used for
                    // the mass rate. It is added to the released mass.
                    var extraMass = extraVolume * ro_gas;
                    var strExtraMass = CLatexExtentions.ToStringExToLatex(extraMass, "0.#");
                    var strExtraMassAndPointAndUnit = strExtraMass + "~кг";
                    _latex.AddParagraph($"Масса газа в трубопроводе: $m_{{Г.т.}} = V_{{т.}} \\cdot \\rho_V = {strExtraVolume} \\cdot {strRo_gas} = {strExtraMassAndPointAndUnit}$.");
                    _m_vapor += extraMass;
                    _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                    _latex.AddEquation("m_Г = G \\cdot " + strSwitchOff + " + m_{Г.т.} = " + this.Str("Qmass") + " \\cdot " + strSwitchOff + " + " + strExtraMass + " = " + this.StrF("m_vapor") + ".");
                } else {
                    _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                    _latex.AddEquation("m_Г = G \\cdot " + strSwitchOff + " = " + this.Str("Qmass") + " \\cdot " + strSwitchOff + " = " + this.StrF("m_vapor") + ".");
                }

                // Интегральный расчет не выполняем, считаем, что мгновенно испарившегося за время истечения хватит для образования облака
            }
        }

        /// <summary>
        /// Rupture of a liquid vessel. The whole vessel volume spills, plus the inflow from a
        /// feeding pump until switch-off when one is found upstream past any pipelines. A dike may
        /// limit or extend the spill area: an excluded overflow clamps the area to the dike,
        /// otherwise an overflow area outside the dike is added. Evaporation uses a fixed 3600 s
        /// window.
        /// </summary>
        private void Calc_TechApparateLiquidDestruction(ITechApparateLiquid techApparateLiquid) {
            // Frequency text with no factor, one factor or two, depending on which dependencies
            // exist and differ from 1. Only the wording changes; _Q is not modified.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1.0) {
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            } else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1.0) {
                _latex.AddParagraph($"Частота возникновения: ${this.Str("Qrate")} \\cdot {PropertyOnWhichDepends.Value:0.###} = {this.StrF("Q")}$.");
            } else {
                _latex.AddParagraph($"Частота возникновения: ${this.Str("Qrate")} \\cdot {PropertyOnWhichDepends.Value:0.###} \\cdot {PropertyOnWhichDependsEx.Value:0.###} = {this.StrF("Q")}$.");
            }

            var liquid = techApparateLiquid.Liquid;
            double t = techApparateLiquid.t;

            _FlowedOutVolume = techApparateLiquid.V;
            var strFlowedOutVolume = this.Str("FlowedOutVolume");

            // Определяем, подключен ли к сосуду трубопровод и насос. Насос имеется случае, если сосуд подключен к нефтеловушке
            var upstreamObject = techApparateLiquid.getParent();
            // Climbs the parent chain past any pipelines. If the object reached is a
            // CPumperLiquid, the vessel is fed by a pump.
            while (upstreamObject is IPipeline) {
                upstreamObject = upstreamObject.getParent();
            }
            if (upstreamObject is CPumperLiquid oilSeparatorPumper) {

                // double.MaxValue is passed in place of a mass rate. The returned time turns the
                // pump capacity into added volume, for example 50 + 36 * 120 / 3600 = 51.2.
                double tSwitchOff = GetSwitchOffTime(oilSeparatorPumper, double.MaxValue);
                _FlowedOutVolume += oilSeparatorPumper.Q * tSwitchOff / 3600.0; // объем сосуда + объем насоса
                strFlowedOutVolume = this.Str("FlowedOutVolume");
                _latex.AddParagraph("Объем вылившейся жидкости принимается равным сумме объема емкости и объема жидкости, поступающей за время отключения насоса:");
                _latex.AddEquation($"V_\\text{{ж}} = {techApparateLiquid.Str("V")} + {oilSeparatorPumper.Str("Q")} \\cdot {tSwitchOff} / 3600 = {strFlowedOutVolume}~\\text{{{TelraraResources.muM3}}}.");
            } else {
                _latex.AddParagraph("Объем вылившейся жидкости принимается равным объему емкости: $V_\\text{ж} = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}$.");
            }

            _latex.AddParagraph("Масса вылившейся жидкости:");
            _FlowedOutMass = _FlowedOutVolume * liquid.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + strFlowedOutVolume + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            // расчет доли мгновенно испарившейся жидкости
            double delta = CalcDeltaIfOverheated(liquid, t, ref strFlowedOutVolume);

            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;

            var boundaryZone = IndustrialZone as IBoundary;
            // The dike branch runs only when the zone is an IBoundary and the free spill area
            // exceeds the dike area. A smaller spill uses the plain formula, and CalcRiskPolygon
            // then fits it inside the dike.
            if (boundaryZone != null && _FlowingSquare > boundaryZone.Square) {
                if (boundaryZone.IsOverflowExcluded) {
                    _FlowingSquare = boundaryZone.Square;
                } else {
                    // a/h0 is the dike height divided by the liquid column height. For example, H
                    // = 1 and Hliquid = 5 give 0.2, a table point with an overflow fraction of
                    // 0.47.
                    CalcOverflowRate(boundaryZone.H, techApparateLiquid.Hliquid);
                    var strh0MaxH = CLatexExtentions.ToStringExToLatex(boundaryZone.H / techApparateLiquid.Hliquid, "0.##");
                    _latex.AddParagraph($"Имеется обвалование высотой ${boundaryZone.StrF("H")}$. При высоте столба жидкости ${techApparateLiquid.StrF("Hliquid")}$ и $a/h_0 = {strh0MaxH}$ согласно графику рис.~П3.3~[3] доля жидкости, перелившейся через обвалование, составит~${this.StrF("OverflowRate")}$.");

                    // The spill rate of the dike's parent zone is used for the overflow area, for
                    // example 50 * 0.47 * 150 = 3525. The total area is the dike area plus this.
                    var flowingRate = ((IIndustrialZone)boundaryZone.getParent()).FlowingRate;
                    _FlowingSquareOutBoundary = _FlowedOutVolume * _OverflowRate * flowingRate;
                    _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                    _latex.AddEquation(
                        $"F_\\text{{перелив.}} = V_\\text{{ж}} \\cdot {this.Str("OverflowRate")} \\cdot f_\\text{{Р}} \r\n" +
                        $"                            = {strFlowedOutVolume} \\cdot {this.StrF("OverflowRate")} \\cdot {flowingRate}\r\n" +
                        $"                            = {this.StrF("FlowingSquareOutBoundary")}.");

                    // This total exceeds the dike area. In CalcRiskPolygon a tank therefore takes
                    // the union branch, while any other apparatus takes the branch that resets
                    // _FlowingSquare to the dike area.
                    _FlowingSquare = boundaryZone.Square + _FlowingSquareOutBoundary;
                    _latex.AddParagraph("Площадь пролива составляет сумму площади обвалования и площади перелива:");
                    _latex.AddEquation("F_\\text{П} = F_\\text{обв.} + F_\\text{перелив.} = " + boundaryZone.Str("Square") + " + " + this.Str("FlowingSquareOutBoundary") + " = " + this.StrF("FlowingSquare") + ".");
                }
            } else {
                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {IndustrialZone.FlowingRate} \\cdot {strFlowedOutVolume} = {this.StrF("FlowingSquare")}.");
            }

            CalcRiskPolygon();

            // _TimeOfVaporing is fixed at 3600 whatever the mass, unlike the pump and dispenser
            // paths, which choose 900 below 20.
            if (delta < 0.35 && IsVaporCalculatingNeeded) {
                _TimeOfVaporing = 3600;
                _latex.AddParagraph("Максимальное время испарения до появления источника зажигания: $3600~c$.");
                Calc_m_vapor(liquid, t);
                if (delta > 0.0) {
                    var strmVapor1 = this.Str("m_vapor");
                    _m_vapor = _m_vaporInstantly + _m_vapor;
                    _latex.AddParagraph("С учетом массы мгновенно испарившейся жидкости общая масса паров составит:");
                    _latex.AddEquation("m_п = " + this.Str("m_vaporInstantly") + " + " + strmVapor1 + " = " + this.StrF("m_vapor") + ".");
                }
            }
        }

        /// <summary>
        /// Any gas state other than Liquified is handled by the compressed-gas calculation.
        /// </summary>
        private void Calc_TechApparateGasDestruction(ITechApparateGas techApparateGas) {
            if (techApparateGas.GasState == EGasState.Liquified) {
                CalcApparateGasLiquified(techApparateGas);
            } else { // (techApparateGas.GasState == EGasState.compressed)
                CalcApparateGasCompressed(techApparateGas);
            }
        }

        /// <summary>
        /// Liquefied gas vessel. The liquid content is V * FillRate, plus pump inflow when a pump
        /// feeds the vessel, and delta splits it into instant vapour and pool. A CTankGas gets a
        /// spill area with dike handling; any other apparatus only rebuilds the risk polygon.
        /// Surface evaporation over 3600 s is added when delta &lt; 0.35 and either M is at least
        /// 29 or the factory's IsCloudFormationIfVaporLighterThanAir flag is set; the total is
        /// capped at the liquid mass.
        /// </summary>
        private void CalcApparateGasLiquified(ITechApparateGas techApparateGas) {
            var liquid = techApparateGas.Gas;

            // FlowedOutMass holds a volume in this method: V * FillRate plus any pump inflow. It
            // is printed with the volume unit and turned into mass only at liquidMass.
            double FlowedOutMass;
            string strFlowedOutMass;
            var techApparateLiquidVapor = techApparateGas as ITechApparateVapor;
            var strFillRate = techApparateLiquidVapor.Str("FillRate");

            var upstreamObject = techApparateGas.getParent();
            while (upstreamObject is IPipeline) {
                upstreamObject = upstreamObject.getParent();
            }
            if (upstreamObject is CPumperGas gasSeparatorPumper) {

                // Время отключения ищем для жидкой фазы в функции GetSwitchOffTime
                double tSwitchOff = GetSwitchOffTime(gasSeparatorPumper, double.MaxValue);

                // Example: V = 20, FillRate = 0.8, Q = 36 and tSwitchOff = 120 give 16 + 1.2 =
                // 17.2.
                FlowedOutMass = techApparateLiquidVapor.V * techApparateLiquidVapor.FillRate + gasSeparatorPumper.Q * tSwitchOff / 3600.0; // объем сосуда + объем насоса
                strFlowedOutMass = CLatexExtentions.ToStringExToLatex(FlowedOutMass, "0.##");
                var strFlowedOutVolumeWithPointAndUnit = strFlowedOutMass + "~\\text{" + TelraraResources.muM3 + "}";
                _latex.AddParagraph("Объем вылившейся жидкости принимается равным сумме объема жидкости в емкости и объема жидкости, поступающей за время отключения насоса:");
                _latex.AddEquation($"V_\\text{{ж}} = {techApparateGas.Str("V")} \\cdot {strFillRate} + {gasSeparatorPumper.Str("Q")} \\cdot {tSwitchOff} / 3600 = {strFlowedOutVolumeWithPointAndUnit}.");
            } else {
                FlowedOutMass = techApparateLiquidVapor.V * techApparateLiquidVapor.FillRate;
                strFlowedOutMass = CLatexExtentions.ToStringExToLatex(FlowedOutMass, "0.##");
                var strFlowedOutVolumeWithPointAndUnit = strFlowedOutMass + "~\\text{" + TelraraResources.muM3 + "}";
                _latex.AddParagraph("Объем жидкости в аппарате: $V_\\text{ж} = V_а \\cdot " + strFillRate + " = " + techApparateGas.Str("V") + " \\cdot " + strFillRate + " = " + strFlowedOutVolumeWithPointAndUnit + "$.");
            }

            double liquidMass = FlowedOutMass * liquid.Ro_liquid;
            var strLiquidMass = CLatexExtentions.ToStringExToLatex(liquidMass, "0.#");
            var strFlowedOutMassWithPointAndUnit = strLiquidMass + "~\\text{" + TelraraResources.muKg + "}";
            _latex.AddParagraph("Масса жидкости: $m_ж = V_ж \\cdot \\rho_ж = " + strFlowedOutMass + " \\cdot " + liquid.Str("SUG_Ro_liquid") + " = " + strFlowedOutMassWithPointAndUnit + "$.");

            var Cp = liquid.Cp_liquid;
            var strCp = liquid.Str("Cp_liquid");

            var Tfl = techApparateLiquidVapor.t;
            var strTfl = techApparateLiquidVapor.Str("t");
            var Tb = liquid.Tkip;
            var strTb = liquid.Str("SUG_Tkip");
            if (Tb < 0) {
                strTb = "(" + strTb + ")";
            }
            var L = liquid.L_Jperkg;
            var strL = liquid.Str("SUG_L_Jperkg");

            double delta;
            string strDelta;
            if (Tfl <= Tb) {
                _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                delta = 0;
                strDelta = "0";
            } else {
                _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испарившейся жидкости:");
                // delta is capped at 0.95 and printed with three decimals here. A negative value
                // stops the calculation as bad substance data.
                delta = Math.Min(1.0 - Math.Exp(-Cp * (Tfl - Tb) / L), 0.95);
                if (delta < 0) {
                    throw new ZennoRenNotSupportedException($"Ошибка при расчете испарения сжиженного газа. Возможно, заданы некорректные параметры газа \"{(liquid as ISubstance).SubstanceName}\". Проверьте параметры: {Resources.MolarHeatOfVaporization} и {Resources.CpLiquid}.", liquid);
                }
                strDelta = CLatexExtentions.ToStringExToLatex(delta, "0.###");
                _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + strCp + "(" + strTfl + " - " + strTb + ")}{" + strL + "} \\right) = " + strDelta + ".");
            }

            // Here the instant mass is also stored in _m_vaporInstantly. At delta of 0.35 or more
            // it equals the whole liquid mass; below that it is delta * liquidMass, for example
            // 0.2 * 5000 = 1000.
            if (delta >= 0.35) {
                _m_vaporInstantly = liquidMass;
                _m_vapor = liquidMass;
                _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса сжиженного газа, находящаяся в оборудовании, переходит в облако аэрозоля: $m_\\text{п.мгн.} = " + this.StrF("m_vaporInstantly") + "$.");
            } else {
                _latex.AddParagraph("Масса мгновенно испарившегося вещества:");
                _m_vapor = _m_vaporInstantly = delta * liquidMass;
                _latex.AddEquation("m_\\text{п.мгн.} = \\delta \\cdot m_ж = " + strDelta + " \\cdot " + strLiquidMass + " = " + this.StrF("m_vapor"));
            }

            _latex.AddParagraph("Для расчета пожара пролива масса жидкости в проливе составляет:");
            // The pool keeps (1 - delta) of the mass, and its volume is derived back through
            // density. _FlowedOutVolume therefore holds the pool volume here, not the vessel
            // volume.
            _FlowedOutMass = (1.0 - delta) * liquidMass;
            _latex.AddEquation("m_\\text{пр} = (1 - \\delta) \\cdot m_ж = (1 - " + strDelta + ") \\cdot " + strLiquidMass + " = " + this.StrF("FlowedOutMass"));

            _latex.AddParagraph("Объем жидкости в проливе:");
            _FlowedOutVolume = _FlowedOutMass / liquid.Ro_liquid;
            _latex.AddEquation("V_\\text{пр} = m_\\text{пр} / \\rho_ж = " + this.Str("FlowedOutMass") + " / " + liquid.Str("SUG_Ro_liquid") + " = " + this.StrF("FlowedOutVolume") + ".");

            // Only a CTankGas gets an area calculation. For any other apparatus this method leaves
            // _FlowingSquare unchanged, and CalcRiskPolygon uses whatever value the field holds.
            var tankGas = techApparateGas as CTankGas;
            if (tankGas != null) {
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;

                // With a dike, an excluded overflow clamps the area to the dike. Otherwise the
                // overflow fraction and outside area are computed directly, and the total is the
                // dike area plus the overflow area.
                if (IndustrialZone is IBoundary boundaryZone) {
                    if (boundaryZone.IsOverflowExcluded) {
                        _FlowingSquare = boundaryZone.Square;
                    } else {
                        CalcOverflowRate(boundaryZone.H, tankGas.Hliquid);
                        var strh0MaxH = CLatexExtentions.ToStringExToLatex(boundaryZone.H / tankGas.Hliquid, "0.##");
                        _latex.AddParagraph($"Имеется обвалование высотой ${boundaryZone.StrF("H")}$. При высоте столба жидкости ${tankGas.StrF("Hliquid")}$ и $a/h_0 = {strh0MaxH}$ согласно графику рис.~П3.3~[3] доля жидкости, перелившейся через обвалование, составит~${this.StrF("OverflowRate")}$.");

                        // This overflow area uses the zone's own FlowingRate, for example 20 *
                        // 0.47 * 150 = 1410.
                        _FlowingSquareOutBoundary = _FlowedOutVolume * _OverflowRate * IndustrialZone.FlowingRate;
                        _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                        _latex.AddEquation(
                            $"F_\\text{{перелив.}} = V_\\text{{ж}} \\cdot {this.Str("OverflowRate")} \\cdot f_\\text{{Р}} \r\n" +
                            $"                                = {this.StrF("FlowedOutVolume")} \\cdot {this.StrF("OverflowRate")} \\cdot {IndustrialZone.FlowingRate} \r\n" +
                            $"                                = {this.StrF("FlowingSquareOutBoundary")}.");

                        _FlowingSquare = boundaryZone.Square + _FlowingSquareOutBoundary;
                        _latex.AddParagraph("Площадь пролива составляет сумму площади обвалования и площади перелива:");
                        _latex.AddEquation("F_\\text{П} = F_\\text{обв.} + F_\\text{перелив.} = " + boundaryZone.Str("Square") + " + " + this.Str("FlowingSquareOutBoundary") + " = " + this.StrF("FlowingSquare") + ".");
                    }
                } else {
                    _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                    _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                    _latex.AddEquation($"F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {IndustrialZone.FlowingRate} \\cdot {this.Str("FlowedOutVolume")} = {this.StrF("FlowingSquare")}.");
                }

                CalcRiskPolygon();
            } else {
                CalcRiskPolygon();
            }

            if (delta < 0.35) {
                // If this condition fails, _m_vapor stays at the instant mass set above and no
                // surface evaporation is added.
                if (liquid.M >= 29 || _model.getFirstObject<IFactory>().IsCloudFormationIfVaporLighterThanAir) {
                    _latex.AddParagraph("Испарение вещества с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");

                    var panLambda = IndustrialZone.PanLambda;
                    var strPanLambda = CLatexExtentions.ToStringExToLatex(panLambda, "0.#");
                    var panC = IndustrialZone.PanC;
                    var strPanC = CLatexExtentions.ToStringExToLatex(panC, "0.#");
                    var panRo = IndustrialZone.PanRo;
                    var strPanRo = CLatexExtentions.ToStringExToLatex(panRo, "0.#");

                    var t0 = 20.0;
                    var strT0 = "20";
                    var W0 = (Math.Pow(panLambda * panC * panRo, 0.5) * (t0 - Tb) / L) / Math.Pow(Math.PI, 0.5);
                    _W = W0 / Math.Pow(10.0, 0.5);
                    var strW0 = this.StrF("W");

                    // _TimeOfVaporing is set to 3600 only inside this block. When the block is
                    // skipped, the field keeps its earlier value.
                    _W = W0 / Math.Pow(3600.0, 0.5);
                    var strW1 = this.StrF("W");
                    _TimeOfVaporing = 3600;

                    _latex.AddParagraph("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от $" + strW0 + "$ в начале процесса до $" + strW1 + "$ (при $t_и = 3600$~с).");

                    // Same integral as the other paths, 113.7 * W0 * area for 3600 s, but added to
                    // _m_vaporInstantly before the cap.
                    var mvapor = _FlowingSquare * 2.0 * W0 * (Math.Pow(3600.0, 0.5) - Math.Pow(10.0, 0.5));
                    _m_vapor = _m_vaporInstantly + mvapor;
                    _latex.AddParagraph("За 3600~с масса образовавшихся паров составит:");
                    _latex.AddEquation("m_п = m_\\text{п.мгн.} + F_П \\cdot \\int\\limits_0^{3600} \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и =");
                    _latex.AddEquation("m_п = " + this.Str("m_vaporInstantly") + " + " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{3600} \\frac{\\left( " + strPanLambda + " \\cdot " + strPanC + " \\cdot " + strPanRo + " \\right) ^{0{,}5} \\cdot \\left( " + strT0 + " - " + strTb + " \\right)}{" + strL + " \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и = " + this.StrF("m_vapor") + ".");
                    // The total is capped at the liquid mass in the vessel. For example, 1000 +
                    // 4500 against a liquid mass of 5000 gives 5000.
                    if (_m_vapor > liquidMass) {
                        _m_vapor = liquidMass;
                        _latex.AddParagraph("Масса образовавшихся паров не может превышать массу жидкости в аппарате, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }
                }
            }
        }

        /// <summary>
        /// Compressed gas vessel. The released volume is 0.01 * P * V, plus 0.01 * P * Q * t / 3600
        /// for gas delivered by an upstream CPumperGas until switch-off. The mass is that volume
        /// times the density at the vessel temperature. Only _m_vapor is set; this method builds no
        /// spill area or risk polygon.
        /// </summary>
        private void CalcApparateGasCompressed(ITechApparateGas techApparateGas) {
            double P = techApparateGas.P;
            var strP = techApparateGas.Str("P");
            double V = (techApparateGas as ITechApparateVapor).V;
            var strV = techApparateGas.Str("V");
            double FlowedOutVolume;
            string strFlowedOutVolume;

            // Определяем, подключен ли к сосуду трубопровод и газопоршневая установка. Установка имеется случае, если сосуд подключен к сепаратору
            var upstreamObject = techApparateGas.getParent();
            while (upstreamObject is IPipeline) {
                upstreamObject = upstreamObject.getParent();
            }
            if (upstreamObject is CPumperGas tankSeparatorCompressor) {

                // Время отключения ищем для сжатого газа в функции GetSwitchOffTime
                double tSwitchOff = GetSwitchOffTime(tankSeparatorCompressor, double.MaxValue);

                // Example: P = 500, V = 2, compressor P = 500, Q = 360 and t = 60 give 0.01 *
                // (1000 + 500 * 360 * 60 / 3600) = 0.01 * (1000 + 3000) = 40.
                FlowedOutVolume = 0.01 * (P * V + tankSeparatorCompressor.P * tankSeparatorCompressor.Q * tSwitchOff / 3600.0);
                strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(FlowedOutVolume, "0.##");
                _latex.AddParagraph("Объем вышедшего газа принимается равным сумме объема газа в аппарате и объема газа, поступающего за время отключения копрессора:");
                _latex.AddEquation($"V_Г = 0{{,}}01 \\cdot ({strP} \\cdot {strV} + {tankSeparatorCompressor.Str("P")} \\cdot {tankSeparatorCompressor.Str("Q")} \\cdot {tSwitchOff} / 3600) = {strFlowedOutVolume}~\\text{{{TelraraResources.muM3}}}.");
            } else {
                FlowedOutVolume = 0.01 * P * V;
                strFlowedOutVolume = CLatexExtentions.ToStringExToLatex(FlowedOutVolume, "0.##");
                _latex.AddParagraph("Объем газа, вышедшего из аппарата:");
                _latex.AddEquation("V_Г = 0{,}01 \\cdot P_V \\cdot V_а = 0{,}01 \\cdot " + strP + " \\cdot " + strV + " = " + strFlowedOutVolume + "~\\text{" + TelraraResources.muM3 + "}.");
            }

            var gas = techApparateGas.Gas as IGas; // как газ
            // strTf receives a string from getRo_gas and is printed as the rho value in the mass
            // equation. strRo_gasAndUnit, with the derivation, is appended first.
            var Ro_gas = gas.getRo_gas(techApparateGas.t, out var strTf, out var strRo_gasAndUnit);

            _latex.Append(strRo_gasAndUnit);

            _latex.AddParagraph("Масса вышедшего газа:");
            _m_vapor = FlowedOutVolume * Ro_gas;
            _latex.AddEquation("m_Г = V_Г \\cdot \\rho_Г = " + strFlowedOutVolume + " \\cdot " + strTf + " = " + this.StrF("m_vapor") + ".");
        }

        /// <summary>
        /// Image file name for this incident, "DestructionIncident.png" by default. It is settable
        /// and can be overridden.
        /// </summary>
        public virtual string ImageName { get; set; } = "DestructionIncident.png";

        public CDestructionIncident() {
            IsNameIndexEnabled = false;
        }

        /// <summary>
        /// Registers the two extra fields by field name so Str and StrF can format them. Both are
        /// hidden and placed in the 02_Calc category; OverflowRate uses two decimals and the
        /// outside area uses the area unit with one decimal.
        /// </summary>
        public override void initialize() {
            base.initialize();
            addProperty(new CDoubleProperty("OverflowRate", this, nameof(_OverflowRate)) { Category = "02_Calc", Format = "0.##", IsVisible = false });
            addProperty(new CDoubleProperty("FlowingSquareOutBoundary", this, nameof(_FlowingSquareOutBoundary)) { Category = "02_Calc", MeasureUnit = TelraraResources.muM2, Format = "0.#", IsVisible = false });
        }

        public override string getDefaultName() {
            return Resources.Destruction;
        }

        public override string ScreenshotCaption => getName();

        /// <summary>
        /// Dispatches on the equipment's type in a fixed order. The first cast that succeeds runs
        /// and returns, so an object that matches several checks gets the earliest branch. Flexible
        /// connections and pipelines are passed on with their diameters, and gas sections with the
        /// station's d. Anything unmatched throws NotImplementedException.
        /// </summary>
        protected override void CalculateIncidentProperties() {

            var apparate = getObject<IObjectWithSubstance>();

            var flexibleConnectionLiquid = apparate as CFlexibleConnectionLiquid;
            if (flexibleConnectionLiquid != null) {
                Calc_FlexibleConnectionLiquid(flexibleConnectionLiquid, flexibleConnectionLiquid.D);
                return;
            }

            var pumperLiquid = apparate as CPumperLiquid;
            if (pumperLiquid != null) {
                Calc_PumperLiquidDestruction(pumperLiquid);
                return;
            }

            var techApparateLiquid = apparate as ITechApparateLiquid;
            if (techApparateLiquid != null) {
                Calc_TechApparateLiquidDestruction(techApparateLiquid);
                return;
            }

            var pipelineLiquid = apparate as CPipelineLiquid;
            if (pipelineLiquid != null) {
                Calc_PipelineLiquid(pipelineLiquid, pipelineLiquid.d);
                return;
            }

            var liquidStationSection = apparate as CLiquidStationSection;
            if (liquidStationSection != null) {
                Calc_StationSectionLiquidDestruction(liquidStationSection);
                return;
            }

            var flexibleConnectionGas = apparate as IFlexibleConnectionGas;
            if (flexibleConnectionGas != null) {
                Calc_FlexibleConnectionGas(flexibleConnectionGas, flexibleConnectionGas.D);
                return;
            }

            var pumperGas = apparate as CPumperGas;
            if (pumperGas != null) {
                Calc_PumperGasDestruction(pumperGas);
                return;
            }

            var techApparateGas = apparate as ITechApparateGas;
            if (techApparateGas != null) {
                Calc_TechApparateGasDestruction(techApparateGas);
                return;
            }

            var pipelineGas = apparate as CPipelineGas;
            if (pipelineGas != null) {
                Calc_PipelineGas(pipelineGas, pipelineGas.d);
                return;
            }

            var gasStationSection = apparate as CGasStationSection;
            if (gasStationSection != null) {
                Calc_StationSectionGasDestruction(gasStationSection, gasStationSection.GasStation.d);
                return;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Read-only view of the last overflow fraction. It is 0 until CalcOverflowRate runs.
        /// </summary>
        public double OverflowRate => _OverflowRate;

        /// <summary>
        /// Расчет доли жидкости, перелившейся через обвалование
        /// </summary>
        /// <param name="a">Высота обвалования</param>
        /// <param name="h0">Высота столба жидкости</param>
        protected void CalcOverflowRate(double a, double h0) {
            // Overflow fraction against a/h0: 0.6 at 0, falling to 0.04 at 1.1. A ratio on a table
            // point returns that point, so a = 0.8 and h0 = 1 give 0.12.
            var aToH0_x = new double[7] { 0.0, 0.2, 0.4, 0.6, 0.8, 1.0, 1.1 };
            var aToH0_y = new double[7] { 0.6, 0.47, 0.33, 0.2, 0.12, 0.05, 0.04 };
            // a / h0 divides by the liquid column height. The result is stored in _OverflowRate,
            // which the OverflowRate property exposes and StrF prints.
            _OverflowRate = Utils.Interpolate(aToH0_x, aToH0_y, a / h0);
        }

        /// <summary>
        /// Builds RiskPolygon and its centre from _FlowingSquare and InitPoint. Without a dike it
        /// is a circle of equal area. With a dike there are three cases. An overflowing tank gets
        /// the union of dike and circle, with the radius searched so the union area matches. A
        /// spill at least as large as the dike becomes the dike polygon and _FlowingSquare is
        /// clamped. A smaller spill becomes the intersection of dike and circle, with the radius
        /// searched so the intersection area matches.
        /// </summary>
        protected override void CalcRiskPolygon() {
            var boundaryZone = IndustrialZone as IBoundary;
            if (boundaryZone != null) {
                if (getObjectCast<IObjectWithSubstance>() is ITank && boundaryZone.IsOverflowExcluded == false && _FlowingSquare > boundaryZone.Square) {
                    //Есть перелив
                    var R = Math.Sqrt(_FlowingSquare / Math.PI);
                    // The search starts from the radius of a circle with the target area (an area
                    // of 314.16 gives 10), and Dichotomy updates R through ref. A false return
                    // means no radius was found, and an ArgumentException is thrown.
                    if (Utils.Dichotomy((radius, polygon2Ds) => GetPolygonsSquare(radius, (Polygon2D)polygon2Ds[0]), _FlowingSquare, 0.5, ref R, 100, (boundaryZone).Polygon)) {
                        RiskPolygon = Utils.GetPolygonsUnion(boundaryZone.Polygon, Utils.GetCirclePolygon(InitPoint, R))[0];
                        // For the centroid, the ring is closed by repeating its first point,
                        // lifted to 3D at z = 0 and passed to AreaProperties.
                        CenterOfRiskPolygon = new AreaProperties(RiskPolygon.Points.Concat(new Point2D[] { RiskPolygon.Points.First() }).Select(p => new Point3D(p.X, p.Y, 0)).ToList()).Centroid;
                    } else {
                        throw new ArgumentException("CalcFlowingPolygon exception");
                    }
                } else if (boundaryZone.Square <= _FlowingSquare) {
                    // если обвалование меньше или равно площади пролива, то вся красная зона внутри обвалования
                    RiskPolygon = boundaryZone.Polygon;
                    CenterOfRiskPolygon = new AreaProperties(RiskPolygon.Points.Concat(new Point2D[] { RiskPolygon.Points.First() }).Select(p => new Point3D(p.X, p.Y, 0)).ToList()).Centroid;
                    // The clamp also changes the area used by any evaporation step that runs later
                    // in the calling method.
                    _FlowingSquare = boundaryZone.Square;
                    _latex.AddParagraph("Площадь пролива ограничивается обвалованием и составляет $" + this.StrF("FlowingSquare") + "$.");
                } else {
                    // пересечение обвалования и окружности
                    var R = Math.Sqrt(_FlowingSquare / Math.PI);
                    // Same starting radius. The area matched is that of the dike-circle
                    // intersection, computed by GetFlowingPolygonSquare, and only the first
                    // polygon of the intersection is kept.
                    if (Utils.Dichotomy((radius, polygon2Ds) => GetFlowingPolygonSquare(radius, (Polygon2D)polygon2Ds[0]), _FlowingSquare, 0.5, ref R, 10, (boundaryZone).Polygon)) {
                        RiskPolygon = Utils.GetPolygonsIntersection(boundaryZone.Polygon, Utils.GetCirclePolygon(InitPoint, R))[0];
                        CenterOfRiskPolygon = new AreaProperties(RiskPolygon.Points.Concat(new Point2D[] { RiskPolygon.Points.First() }).Select(p => new Point3D(p.X, p.Y, 0)).ToList()).Centroid;
                    } else {
                        throw new ArgumentException("CalcFlowingPolygon exception");
                    }
                    _latex.AddParagraph("Поверхность пролива ограничивается обвалованием. Площадь пролива составляет $" + this.StrF("FlowingSquare") + "$.");
                }
            } else {
                // No dike: a circle of radius sqrt(F / pi) centred on InitPoint, so F = 78.54
                // gives a radius of 5.
                RiskPolygon = Utils.GetCirclePolygon(InitPoint, Math.Sqrt(_FlowingSquare / Math.PI));
                CenterOfRiskPolygon = InitPoint;
                _latex.AddParagraph("Обвалование отсутствует. Площадь пролива составляет $" + this.StrF("FlowingSquare") + "$.");
            }
            // Both calls run after every branch, once RiskPolygon has its final value.
            RiskPolygon.UpdateBoundingRect();
            UpdateEntities();
        }

        /// <summary>
        /// Возвращает площадь пролива (площадь обвалования + площадь перелива)
        /// </summary>
        /// <param name="radius"></param>
        /// <param name="polygon2D">Полигон обвалования</param>
        /// <returns></returns>
        private double GetPolygonsSquare(double radius, params object[] polygon2D) {
            // A non-positive radius returns 0, so the search never builds a circle with zero or
            // negative radius.
            if (radius <= 0) {
                return 0;
            }
            // The union may yield several polygons. Each ring is closed by appending its first
            // point and their areas are summed, so a circle lying apart from the dike still counts
            // in full.
            var resultPolygon = Utils.GetPolygonsUnion((Polygon2D)polygon2D[0], Utils.GetCirclePolygon(this.getObjectCast<IIncident>().InitPoint, radius));
            double square = 0;
            foreach (var polygon2D2 in resultPolygon) {
                List<Point3D> points = new List<Point3D>();
                foreach (var point in polygon2D2.Points) {
                    points.Add(new Point3D(point.X, point.Y));
                }
                points.Add(points[0]);
                square += new AreaProperties(points).Area;
            }
            return square;
        }
    }
}

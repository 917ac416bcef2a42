/*
 * Computes what escapes through a hole of diameter d in the equipment the incident is attached to,
 * and writes each step into the LaTeX report as it goes. CalculateIncidentProperties picks a
 * calculation routine from the type of that equipment. The pump and apparatus routines fill shared
 * fields such as _Qmass, _Qvol, _FlowedOutVolume, _FlowedOutMass, _FlowingSquare, _TimeOfVaporing
 * and _m_vapor, with each step reading the fields set before it. Where a spill forms,
 * CalcRiskPolygon runs right after the spill area is set; it may lower that area to an
 * embankment's, and the evaporation that follows uses the lowered value. The diameter is exposed
 * as the read-only property "d", and a change to it renames the incident.
 */
using System;
using System.Linq;
using LaTeX;
using devDept.Eyeshot;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Zones;
using telrara.Objects;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    /// <summary>
    /// Depressurization incident built on the flowing-incident base; the hole diameter lives in _d,
    /// in millimetres, and all release, spill and vapor quantities are derived from it together
    /// with the equipment's own data.
    /// </summary>
    class CDepressurizationIncident : CFlowingIncident, IDepressurizationIncident
    {
        /// <summary>
        /// Диаметр отверстия, мм
        /// </summary>
        protected double _d;

        #region Functions

        /// <summary>
        /// Расчет разгерметизации для насоса, выбрасывающего сжиженный газ
        /// </summary>
        /// <param name="pumperGas">Насос, выбрасывающий сжиженный газ</param>
        /// <param name="d">Диаметр отверстия, мм</param>
        private void Calc_PumperGasDepressurization(CPumperGas pumperGas, double d)
        {
            // Gas pump. The liquefied branch caps the leak rate at the pump's throughput and adds
            // the largest discharge-pipeline volume. It then splits the release by the flash
            // fraction delta into aerosol and spill, and computes spill evaporation. The
            // compressed branch computes critical or subcritical outflow and the mass released up
            // to switch-off. The frequency line prints Q alone when there is no dependency
            // property or its value is 1; otherwise it prints Qrate times that value.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));

            /* Данные о насосе */
            double P = pumperGas.P;      // Рабочее давление в насосе, Па
            // A substance that is not an IGas makes the as-cast yield null, and the member
            // accesses on gas below then throw NullReferenceException.
            IGas gas = pumperGas.Substance as IGas; // Служебное свойство
            // Only the Liquified state takes the liquid-release branch; every other state is
            // handled as compressed gas.
            EGasState gasState = pumperGas.GasState;   // Агрегатное состояние газа
            // Tw goes to the liquefied-gas flow routine and to the gas density; the flash step
            // below reads pumperGas.t again as T_0.
            double Tw = pumperGas.t;     // Температура стенки емкости, К            

            /* Для сжиженного газа */
            if (gasState == EGasState.Liquified)
            {
                /* Массовый расход */
                CalcQmassLiquifiedGasByPressure(gas, P, d, Tw);
                /* Ограничиваем производительностью насоса */
                double QmassLim = pumperGas.Q * gas.Ro_liquid / 3600;
                // _Qmass was set from pressure and hole size by CalcQmassLiquifiedGasByPressure.
                // Here it is capped at the pump throughput Q·ρ/3600; for example, Q = 36 and ρ =
                // 500 give a cap of 5. The cap must come before _Qvol, the switch-off time and the
                // volumes, because all of them are derived from _Qmass.
                if (_Qmass > QmassLim)
                {
                    // The field is assigned before StrF("Qmass") so that the printed equation
                    // shows the capped rate.
                    _Qmass = QmassLim;
                    _latex.AddParagraph("Массовый расход истечения принимается равным производительности насоса:");
                    _latex.AddEquation("G_\\text{ж} = " +
                                        pumperGas.StrF("Q") + " \\cdot " + gas.Str("SUG_Ro_liquid") + " / 3600 = " +
                                        this.StrF("Qmass") + ".");
                }

                /* Объемный расход */
                _Qvol = _Qmass / gas.Ro_liquid;
                // The volumetric rate follows from the possibly capped mass rate; for example, 5 /
                // 500 = 0.01.
                _latex.AddParagraph("Объемный расход истечения: $Q_ж = G_ж / \\rho_ж = " +
                    this.Str("Qmass") + " / " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qvol") + "$.");


                /* Время отключения */
                double t_switchOff = GetSwitchOffTime(pumperGas, _Qmass);
                // GetSwitchOffTime receives the final mass rate. Its string form is reused in the
                // volume and vapor equations, and the time line itself is printed only for
                // soByExpense.
                string t_switchOff_Str = t_switchOff.ToString();
                if (pumperGas.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph("Время отключения: $" + t_switchOff + "$ с.");
                /* Объем сжиженного газа */
                double volume = _Qvol * t_switchOff;
                // The released liquid volume is rate × switch-off time, for example 0.01 × 120 =
                // 1.2; the pipeline volume is added below when there is one.
                string volumeS;
                /* Объем отводящего трубопровода */
                var pipelinesVolume = pumperGas.getChildsCast<IPipeline>().Select((p) => p.GetVolumeOfAllLine()).DefaultIfEmpty(0).Max();
                // The pipeline volume is the largest GetVolumeOfAllLine among the pump's IPipeline
                // children, not their sum. DefaultIfEmpty(0) makes a pump without pipelines give 0
                // instead of Max throwing on an empty sequence. Only a positive value adds the
                // extra term to volume and to the printed equation.
                if (pipelinesVolume > 0)
                {
                    string pV = pipelinesVolume.ToStringExToLatex("0.###");
                    string pVandUnit = pV + "~" + telrara.Properties.Resources.muM3.ToLatexEquationString();
                    // volume now includes the line contents, for example 1.2 + 0.3 = 1.5. This
                    // total feeds the mass, the spill volume and the evaporation cap below.
                    volume += pipelinesVolume;
                    volumeS = volume.ToStringExToLatex("0.#");
                    _latex.AddParagraph("Объем отводящего трубопровода составляет $" + pVandUnit + "$.");
                    _latex.AddParagraph("Объем вышедшего сжиженного газа:");
                    _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + t_switchOff_Str +
                        " + " + pV + " = " + volumeS + "~\\text{" + telrara.Properties.Resources.muM3 + "}.");

                }
                else
                {
                    _latex.AddParagraph("Объем вышедшего сжиженного газа:");
                    volumeS = volume.ToStringExToLatex("0.#");
                    _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + t_switchOff_Str +
                        " = " + volumeS + "~\\text{" + telrara.Properties.Resources.muM3 + "}.");
                }

                /* Масса вышедшего сжиженного газа */
                double mass = volume * gas.Ro_liquid;
                // The mass of released liquid uses the total volume, pipeline included: 1.5 × 500
                // = 750. It becomes the whole vapor mass when delta ≥ 0.35, and it bounds the pool
                // evaporation otherwise.
                string massS = mass.ToStringExToLatex("0.###");
                _latex.AddParagraph("Масса вышедшего сжиженного газа: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_ж " +
                    "= " + volumeS + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + massS + "~\\text{" + telrara.Properties.Resources.muKg + "}$.");

                /* Доля мгновенно испаряющейся жидкости */
                /* c - теплоемкость, Дж/(кг⋅град) */
                double c = gas.Cp_liquid;
                // Each number in the flash formula is paired with its formatted report text, so
                // the printed substitution matches the values actually used.
                string cS = gas.Str("Cp_liquid");
                /* T_0 - температура стенки емкости, К */
                double T_0 = pumperGas.t;
                string t_0S = pumperGas.Str("t");
                /* T_b - температура кипения жидкости при атмосферном давлении , К */
                double T_b = gas.Tkip;
                string T_bS = gas.Str("SUG_Tkip");
                // A negative boiling temperature is wrapped in parentheses so the printed
                // difference reads T_0 − (T_b) rather than two adjacent minus signs.
                if (T_b < 0)
                    T_bS = "(" + T_bS + ")";
                /* Lg - удельная теплота испарения, Дж/кг */
                double L_g = gas.L_Jperkg;
                string L_gS = gas.Str("SUG_L_Jperkg");
                
                double delta;
                string deltaS;
                // There is no flash when the wall temperature does not exceed the boiling point:
                // delta is 0 and the whole release goes to the spill.
                if (T_0 <= T_b)
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                    delta = 0;
                    deltaS = "0";
                }
                else
                {
                    _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                    // delta = 1 − exp(−c·(T_0 − T_b)/L_g), capped at 0.95. For example, c = 2000,
                    // T_0 = 300, T_b = 250 and L_g = 400000 give an exponent of 2000·50/400000 =
                    // 0.25, so delta = 1 − e^−0.25 ≈ 0.22. Because T_0 > T_b here, delta is
                    // negative only when c/L_g is negative; the check below reports that case.
                    delta = Math.Min(1 - Math.Exp((-c * (T_0 - T_b) / L_g)), 0.95);
                    if (delta < 0)
                    {
                        // The exception carries the gas as its related object and names its heat
                        // of vaporization and liquid heat capacity in the message.
                        throw new ZennoRenNotSupportedException("Ошибка при расчете испарения сжиженного газа. " +
                            "Возможно, заданы некорректные параметры газа \"" + gas.SubstanceName + "\". Проверьте параметры: " +
                            zennoren.Properties.Resources.MolarHeatOfVaporization + " и " + zennoren.Properties.Resources.CpLiquid + ".", new IObject[] { gas });
                    }
                    deltaS = delta.ToStringExToLatex("0.##");
                    _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + cS + "(" + t_0S + " - " + T_bS + ")}{" + L_gS + "} \\right) = " + deltaS + ".");
                }

                // At delta ≥ 0.35 the whole released mass is taken as aerosol cloud. The spill is
                // still computed below with (1 − delta), but pool evaporation is skipped, so
                // _m_vapor stays equal to mass.
                if (delta >= 0.35)
                {
                    _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                    _m_vapor = mass;
                    _latex.AddEquation("m_п = " + massS + "~\\text{" + telrara.Properties.Resources.muKg + "}.");
                }

                _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
                // The spill volume keeps the part that does not flash, for example (1 − 0.22) ×
                // 1.5 ≈ 1.17.
                _FlowedOutVolume = (1 - delta) * volume;
                _latex.AddEquation("V_\\text{пр} = (1 - \\delta) \\cdot V_ж = (1 - " + deltaS + ") \\cdot " + volumeS + " = " + this.StrF("FlowedOutVolume") + ".");

                _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
                // The spill area is the spill volume times the zone's FlowingRate. CalcRiskPolygon
                // must run right after this, because it can lower _FlowingSquare to the embankment
                // area, and the evaporation below multiplies by the lowered value.
                _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
                _latex.AddEquation(string.Format("F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{пр}} = {0} \\cdot {1} = {2}.", IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));
                CalcRiskPolygon();

                /* Масса вылившейся жидкости */
                _latex.AddParagraph("Масса вылившейся жидкости:");
                // The mass comes from the spill volume, not the released volume, so the flashed
                // part is excluded.
                _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
                _latex.AddEquation("m_\\text{пр} = V_\\text{пр} \\cdot \\rho_\\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid")
                    + " = " + this.StrF("FlowedOutMass") + ".");

                // The evaporation window is 900 for a spilled mass under 20 and 3600 otherwise. It
                // bounds the evaporation integral and sets the end-of-window rate.
                _TimeOfVaporing = (_FlowedOutMass < 20.0) ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}$~c.", _TimeOfVaporing));


                // Pool evaporation is computed only when the flash fraction left a spill; the
                // delta ≥ 0.35 branch above has already fixed _m_vapor.
                if (delta < 0.35)
                {
                    _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                    _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");

                    double lambda = IndustrialZone.PanLambda;
                    string lambdaS = lambda.ToStringExToLatex("0.###");
                    double Cs = IndustrialZone.PanC;
                    string CsS = Cs.ToStringExToLatex("0.###");
                    double p = IndustrialZone.PanRo;
                    string pS = p.ToStringExToLatex("0.###");
                    // The evaporation factor uses the fixed temperature 20, printed as T_0tempS,
                    // not the equipment temperature T_0 that was used for delta.
                    double T_0temp = 20;
                    string T_0tempS = "20";
                    // Qtemp is the time-independent factor of W = Qtemp/√t, equal to √(λ·C·ρ)·(20
                    // − T_b)/(L_g·√π), built from the zone's pan properties.
                    double Qtemp = Math.Pow(lambda * Cs * p, 0.5) * (T_0temp - T_b) / L_g / Math.Pow(Math.PI, 0.5);
                    // _W is set twice, each time followed by StrF("W"), so W_10 holds the rate at
                    // t = 10 and W_EndTime the rate at the end of the window. The field keeps the
                    // end value.
                    _W = Qtemp / Math.Pow(10, 0.5);
                    string W_10 = this.StrF("W");
                    _W = Qtemp / Math.Pow(_TimeOfVaporing, 0.5);
                    string W_EndTime = this.StrF("W");
                    _latex.AddParagraph("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от $" + W_10 + "$ в начале процесса до $" + W_EndTime + "$ (при $t_и = " + _TimeOfVaporing + "$~с).");

                    // The pool vapor mass is the area times the integral of Qtemp/√t from 10 to
                    // the window end, which equals 2·Qtemp·(√T − √10). For example, area 10, Qtemp
                    // 0.01 and T = 900 give 10·2·0.01·(30 − 3.162) ≈ 5.37.
                    double m_vapor_p = _FlowingSquare * 2 * Qtemp * (Math.Pow(_TimeOfVaporing, 0.5) - Math.Pow(10, 0.5));
                    // The field is assigned before the equation so that StrF("m_vapor") prints the
                    // uncapped pool mass.
                    _m_vapor = m_vapor_p;
                    _latex.AddParagraph("За " + _TimeOfVaporing + "~с масса паров, образовавшихся с поверхности пролива, составит:");
                    _latex.AddEquation("m_\\text{п.пр} = F_П \\cdot \\int\\limits_0^{" + _TimeOfVaporing + "} \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и =");
                    _latex.AddEquation("= " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{" + _TimeOfVaporing + "} \\frac{\\left( " + lambdaS + " \\cdot " + CsS + " \\cdot " + pS + " \\right) ^{0{,}5} \\cdot \\left( " + T_0tempS + " - " + T_bS + " \\right)}{" + L_gS + " \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и = " + this.StrF("m_vapor") + ".");

                    // Pool evaporation cannot exceed the liquid that did not flash, (1 −
                    // delta)·mass; for example, 0.78·750 = 585.
                    double mass_p_MaxLimit = (1 - delta) * mass;
                    if (m_vapor_p > mass_p_MaxLimit)
                    {
                        m_vapor_p = mass_p_MaxLimit;
                        _m_vapor = m_vapor_p;
                        _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                    }
                    // The total vapor adds the flashed part of the outflow,
                    // delta·_Qmass·t_switchOff, to the pool mass. For example, 0.22·5·120 + 5.37 ≈
                    // 137.4.
                    _m_vapor = delta * _Qmass * t_switchOff + m_vapor_p;
                    string m_vapor_pS = m_vapor_p.ToStringExToLatex("0.###");
                    _latex.AddParagraph("Общая масса паров составит:");
                    _latex.AddEquation("m_п = \\delta \\cdot G_ж \\cdot t_\\text{откл} + m_\\text{п.пр} = " + deltaS + " \\cdot " + this.Str("Qmass") + " \\cdot " + t_switchOff_Str + " + " + m_vapor_pS + " = " + this.StrF("m_vapor") + ".");
                }
            }
            else /* Для сжатого газа */
            {
                // Compressed gas: the hole cross-section is S = π·d²·10⁻⁶/4 with d in mm; for
                // example, d = 10 gives 7.854e−5.
                double S = Math.PI * d * d * 1E-6 / 4;  // Площадь поперечного сечения отверстия, м2
                string SexpStr = S.ToStringExToLatex("e3");
                double P_Pa = P;
                string P_PaStr = P_Pa.ToString("0");
                double Ro_g;
                string TempStr, formulaGasDensity;
                // getRo_gas returns the density at Tw and P. It also supplies TempStr, the density
                // text used in the flow equations, and the derivation appended on the next line.
                Ro_g = gas.getRo_gas(Tw, P_Pa, out TempStr, out formulaGasDensity);
                _latex.Append(formulaGasDensity);
                // p_a equals 101.3/P, printed as 101,3/P in the equations, and the flow formulas
                // multiply P by 1000, so P is used on the same scale as 101.3. Qmass is switched
                // to exponent format before any StrF("Qmass") so that small gas rates print
                // legibly.
                double p_a = 101300 / P_Pa / 1000;   // Отношение атмосферного давления к давлению в насосе
                (getProperty("Qmass") as CDoubleProperty).Format = "e3";

                /* Массовый расход истечения сжатого газа */
                if (p_a >= 0.402)
                {
                    // A ratio at or above the code's threshold of 0.402 selects the subcritical
                    // formula; below it, the critical formula applies, whose rate no longer
                    // depends on p_a.
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} " + "\\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");
                    // With γ = 1.4 as printed, 7.0 is 2γ/(γ−1), 1.4286 is 2/γ and 0.2857 is
                    // (γ−1)/γ. The line therefore evaluates G = S·0.8·√(P·1000·ρ·7·p_a^(2/γ)·(1 −
                    // p_a^((γ−1)/γ))).
                    _Qmass = S * 0.8 * Math.Pow(P_Pa * 1000 * Ro_g * 7.000000000000001 * Math.Pow(p_a, 1.4285714285714286) * (1 - Math.Pow(p_a, 0.28571428571428564)), 0.5);
                    _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\left( \\frac{2 \\cdot \\gamma}{\\gamma - 1} \\right) \\cdot {\\left( \\frac{P_a}{P_V} \\right)}^{2 / \\gamma} \\cdot \\left( 1 - {\\left( \\frac{P_a}{P_V} \\right)}^{\\gamma - 1 / \\gamma} \\right) \\right]}^{1/2} = " + SexpStr + " \\cdot 0{{,}}8 \\times");
                    _latex.AddEquation("\\times {\\left[ " + P_PaStr + " \\cdot 10^3 \\cdot " + TempStr + " \\cdot \\left( \\frac{2 \\cdot 1{{,}}4}{1{{,}}4 - 1} \\right) \\cdot {\\left( \\frac{101{,}3}{" + P_PaStr + "} \\right)}^{2/1{{,}}4} \\cdot \\left( 1 - {\\left( \\frac{101{,}3}{" + P_PaStr + "} \\right)}^{1{{,}}4 - 1 / 1{{,}}4} \\right) \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
                }
                else
                {
                    _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} " + "< {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                    // For γ = 1.4, (2/2.4)^6 is (2/(γ+1))^((γ+1)/(γ−1)), matching the printed
                    // formula; μ is 0.8 in both branches.
                    _Qmass = S * 0.8 * Math.Pow(P_Pa * 1000 * Ro_g * 1.4 * Math.Pow((2 / 2.4), 6.000000000000001), 0.5);
                    _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\gamma {\\left( \\frac{2}{\\gamma + 1} \\right)}^{(\\gamma + 1 )/(\\gamma - 1)} \\right]}^{1/2} = ");
                    _latex.AddEquation("= " + SexpStr + " \\cdot 0{{,}}8 \\cdot {\\left[ " + P_PaStr + " \\cdot 10^3 \\cdot " + TempStr + " \\cdot 1{{,}}4 {\\left( \\frac{2}{1{{,}}4 + 1} \\right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
                }

                /* Ограничиваем производительностью компрессора */
                double QmassLim = pumperGas.Q * Ro_g / 3600;
                // The compressor cap converts capacity with the working density, Q·Ro_g/3600, and
                // replaces _Qmass when that is smaller.
                if (_Qmass > QmassLim)
                {
                    _Qmass = QmassLim;
                    _latex.AddParagraph("Массовый расход истечения принимается равным производительности компрессора:");
                    _latex.AddEquation("G_\\text{ж} = " + pumperGas.StrF("Q") + " \\cdot " + TempStr + " / 3600 = " + this.StrF("Qmass") + ".");
                }

                /* Время отключения */
                double t_switchOff = GetSwitchOffTime(pumperGas, _Qmass);
                // The switch-off time comes from the capped rate. The released mass is then set to
                // rate × time, for example 0.05 × 120 = 6.
                string t_switchOff_Str = t_switchOff.ToString();
                if (pumperGas.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                    _latex.AddParagraph("Время отключения: $" + t_switchOff + "$ с.");
                /* Масса вышедшего газа */
                _m_vapor = _Qmass * t_switchOff;
                /* Объем отводящего трубопровода */
                var pipelinesVolume = pumperGas.getChildsCast<IPipeline>().Select((p) => p.GetVolumeOfAllLine()).DefaultIfEmpty(0).Max();
                // The largest child-pipeline volume, filled at working density, is added to the
                // released mass. For example, 2 × 8 = 16 added to 6 gives 22.
                if (pipelinesVolume > 0)
                {
                    _latex.AddParagraph("Объем отводящего трубопровода составляет $" + pipelinesVolume.ToStringExToLatex("0.###") + "~" + telrara.Properties.Resources.muM3.ToLatexEquationString() + "$.");
                    double massInPipeline = pipelinesVolume * Ro_g;
                    _m_vapor += massInPipeline;
                    _latex.AddParagraph("Масса газа в трубопроводе: $m_{Г.т.} = V_{т.} \\cdot \\rho_V = " + pipelinesVolume.ToStringExToLatex("0.###") + " \\cdot " + TempStr
                        + " = " + massInPipeline.ToStringExToLatex("0.###") + "~кг$.");

                    _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                    _latex.AddEquation("m_Г = G \\cdot " + t_switchOff_Str +" + m_{Г.т.} = " + this.Str("Qmass") + " \\cdot " + t_switchOff_Str + " + " + massInPipeline.ToStringExToLatex("0.###") + " = " + this.StrF("m_vapor") + ".");
                }
                else
                {
                    _latex.AddParagraph("Масса газа, вышедшего за время отключения:");
                    _latex.AddEquation("m_Г = G \\cdot " + t_switchOff_Str + " = " + this.Str("Qmass") + " \\cdot " + t_switchOff_Str + " = " + this.StrF("m_vapor") + ".");
                }
            }
        }

        /// <summary>
        /// Расчет разгерметизации для насоса, выбрасывающего жидкость
        /// </summary>
        /// <param name="pumperLiquid">Насос, выбрасывающий жидкость</param>
        /// <param name="d">Диаметр отверстия, мм</param>
        private void Calc_PumperLiquidDepressurization(CPumperLiquid pumperLiquid, double d)
        {
            // Liquid pump. Outflow through the hole is driven by the pressure drop and capped by
            // pump throughput, then multiplied by the switch-off time and topped up with the
            // pipeline volume. The flash fraction, spill area and optional pool evaporation
            // follow. The frequency line uses the same one-factor rule as the gas pump.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));

            /* Данные о насосе */
            ILiquid liquid = pumperLiquid.Substance as ILiquid; // Служебное свойство
            // Tw feeds both the flash step and the pool evaporation. dP is multiplied by 1000 in
            // the rate formula, matching the printed 10^3.
            double Tw = pumperLiquid.t;         // Температура стенки емкости, К
            double dP = pumperLiquid.dP;        // Перепад давлений, кПа
            string dPs = dP.ToString("0.#");
            string ds = d.ToStringExToLatex("0.###");

            /* Объемный расход */
            _Qvol = 0.7 * (Math.PI * d * d * 1E-6 / 4) *   // Площадь отверстия
                Math.Sqrt(2 * dP * 1000 / liquid.Ro_liquid); // Разница скоростей

            // _Qvol = 0.7·πd²/4·10⁻⁶·√(2·dP·1000/ρ). For example, d = 10, dP = 100 and ρ = 1000
            // give 7.854e−5·0.7·√200 ≈ 7.78e−4.
            _latex.AddParagraph("Объемный расход истечения жидкости из отверстия:");
            _latex.AddEquation("Q_\\text{ж} = \\mu \\cdot \\pi d^2 /4 \\cdot \\sqrt{2 \\cdot \\Delta P / \\rho_\\text{ж}} \r\n                = " + 0.7 + " \\cdot \\pi \\cdot " + ds + "^2 \\cdot 10^{-6} /4 \\cdot \\sqrt{2 \\cdot " + dPs + " \\cdot 10^{3} / " + liquid.Str("Ro_liquid") + "} = " + this.StrF("Qvol") + ".");

            /* Ограничиваем производительностью насоса */
            double QvolMax = pumperLiquid.Q / 3600;
            // The pump throughput Q/3600 caps the hole rate. Q = 3.6 gives 0.001, which is above
            // 7.78e−4, so no cap applies in that case.
            if (_Qvol > QvolMax)
            {
                _Qvol = QvolMax;
                _latex.AddParagraph("Объемный расход истечения жидкости принимается равным производительности насоса:");
                _latex.AddEquation("Q_\\text{ж} = " + pumperLiquid.StrF("Q") + " = " + this.StrF("Qvol") + ".");
            }

            /* Массовый расход */
            _Qmass = _Qvol * liquid.Ro_liquid;
            // The mass rate is derived after the cap, so it stays within the throughput limit
            // times the density.
            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");

            /* Время отключения */
            double t_switchOff = GetSwitchOffTime(pumperLiquid, _Qmass);
            // GetSwitchOffTime takes the mass rate; the time line appears only for soByExpense.
            if (pumperLiquid.SwitchOffMethod == ESwitchOffMethod.soByExpense)
                _latex.AddParagraph("Время отключения: $" + t_switchOff + "$ с.");
            /* Объем отводящего трубопровода */
            var pipelinesVolume = pumperLiquid.getChildsCast<IPipeline>().Select((p) => p.GetVolumeOfAllLine()).DefaultIfEmpty(0).Max();
            /* Объем вылившейся жидкости */
            _FlowedOutVolume = _Qvol * t_switchOff + pipelinesVolume;
            // _FlowedOutVolume is rate × switch-off time plus the largest child-pipeline volume,
            // which is 0 when there are none; for example, 7.78e−4 × 120 + 0.2 ≈ 0.293. The branch
            // below changes only the printed equation.
            string V1_str, V2_str;
            // StrF fills two text forms of the volume: V1_str is reused as a factor in later
            // equations, and V2_str is printed as the result.
            this.StrF("FlowedOutVolume", out V1_str, out V2_str);
            if (pipelinesVolume > 0)
            {
                string pV = pipelinesVolume.ToStringExToLatex("0.###");
                string pVandUnit = pV + "~" + telrara.Properties.Resources.muM3.ToLatexEquationString();
                _latex.AddParagraph("Объем отводящего трубопровода составляет $" + pVandUnit + "$.");
                _latex.AddParagraph("Объем вылившейся жидкости:");
                _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + t_switchOff + " + " + pV + " = " + V2_str + ".");
            }
            else
            {
                _latex.AddParagraph("Объем вылившейся жидкости:");
                _latex.AddEquation("V_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + t_switchOff
                    + " = " + V2_str + ".");
            }
            /* Масса вылившейся жидкости */
            _latex.AddParagraph("Масса вылившейся жидкости:");
            // The spilled mass is volume × liquid density, for example 0.293 × 1000 = 293; it
            // later selects the evaporation window.
            _FlowedOutMass = _FlowedOutVolume * liquid.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + V1_str + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");
            /* Вычисление доли мгновенно испарившихся паров */
            double delta = CalcDeltaIfOverheated(liquid, Tw, ref V1_str);

            /* Площадь пролива */
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            // CalcDeltaIfOverheated returns delta for Tw and takes V1_str by ref. The area
            // equation prints whatever V1_str holds after that call, while the area itself is
            // computed from _FlowedOutVolume.
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation(string.Format("F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {0} \\cdot {1} = {2}.", IndustrialZone.FlowingRate, V1_str, this.StrF("FlowingSquare")));
            // This runs after _FlowingSquare is set and before Calc_m_vapor, which reads the
            // possibly embankment-limited area.
            CalcRiskPolygon();
            /* Вычисление массы паров с поверхности пролива */
            if ((delta < 0.35) && IsVaporCalculatingNeeded)
            {
                // Pool vapor is computed only when delta < 0.35 and IsVaporCalculatingNeeded is
                // set; otherwise this method sets no vapor mass. The window is 900 for a spilled
                // mass under 20 and 3600 otherwise, so 293 gives 3600.
                _TimeOfVaporing = (_FlowedOutMass < 20.0) ? 900 : 3600;
                _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}~c$.", _TimeOfVaporing));
                Calc_m_vapor(liquid, Tw);
                // When some liquid flashed, _m_vaporInstantly is added to the pool result. The
                // pool part is formatted before the sum so the equation shows it as the second
                // term.
                if (delta > 0)
                {
                    string m_vapor = this.Str("m_vapor");
                    _m_vapor = _m_vaporInstantly + _m_vapor;
                    _latex.AddParagraph("С учетом массы мгновенно испарившейся жидкости общая масса паров составит:");
                    _latex.AddEquation("m_п = " + this.Str("m_vaporInstantly") + " + " + m_vapor + " = " + this.StrF("m_vapor") + ".");
                }
            }
        }

        /// <summary>
        /// Расчет разгерметизации для технологического аппарата, содержащего газ
        /// </summary>
        /// <param name="techApparateGas">Технологический аппарат, содержащий газ</param>
        private void Calc_TechApparateGasDepressurization(ITechApparateGas techApparateGas)
        {
            // Liquified gas follows the liquid-release path with flashing and a spill; any other
            // state is computed as compressed-gas outflow from the apparatus volume.
            if (techApparateGas.GasState == EGasState.Liquified)
            {
                CalcApparateGasLiquified(techApparateGas);
            }
            else
            {
                CalcApparateGasCompressed(techApparateGas);
            }
        }

        /// <summary>
        /// Расчет разгерметизации для технологического аппарата, содержащего сжиженный газ
        /// </summary>
        /// <param name="techApparateGas">Технологический аппарат, содержащий сжиженный газ</param>
        private void CalcApparateGasLiquified(ITechApparateGas techApparateGas)
        {
            /* Данные об аппарате */
            IGas gas = techApparateGas.Gas; // Служебное свойство
            // Liquefied gas in an apparatus. The rate comes from pressure; the duration is limited
            // by the liquid inventory (V × FillRate) and by 3600. The flash fraction, spill area
            // and pool evaporation follow. The casts to ITechApparateVapor require the apparatus
            // to implement that interface too; otherwise they throw InvalidCastException.
            double P = techApparateGas.P;
            double Tw = ((ITechApparateVapor)techApparateGas).t;

            /* Массовый расход */
            CalcQmassLiquifiedGasByPressure(gas, P, _d, Tw);

            /* Объемный расход */
            _Qvol = _Qmass / gas.Ro_liquid;
            // CalcQmassLiquifiedGasByPressure has set _Qmass from P, _d and Tw; no throughput cap
            // applies to an apparatus.
            _latex.AddParagraph("Объемный расход истечения: $Q_ж = G_ж / \\rho_ж = " +
                this.Str("Qmass") + " / " + gas.Str("SUG_Ro_liquid") + " = " + this.StrF("Qvol") + "$.");

            /* Максимальная масса */
            double maxVolume = ((ITechApparateVapor)techApparateGas).V * ((ITechApparateVapor)techApparateGas).FillRate;
            // The liquid inventory is apparatus volume × fill rate, for example 10 × 0.8 = 8.
            string maxVolumeS = maxVolume.ToStringExToLatex("0.###");
            string maxVolumeAndUnitS = maxVolumeS + "~\\text{" + telrara.Properties.Resources.muM3 + "}";
            string apFillRateStr = techApparateGas.Str("FillRate");
            _latex.AddParagraph("Объем жидкости в аппарате: $V_\\text{ж.а} = V_а \\cdot " + apFillRateStr +
                " = " + techApparateGas.Str("V") + " \\cdot " + apFillRateStr + " = " + maxVolumeAndUnitS + "$.");

            /* Максимальное время истечения */
            _TimeOfVaporing = maxVolume / _Qvol;
            // The release duration is inventory over rate, for example 8/0.001 = 8000, clipped to
            // 3600 below. This value serves as both outflow time and evaporation time. A zero
            // _Qvol would make it infinite, and the clip then sets it to 3600.
            _latex.AddParagraph("Максимальное время истечения: $t_и = " + maxVolumeS + " / " + this.Str("Qvol") + " = " + this.StrF("TimeOfVaporing") + "$.");
            if (_TimeOfVaporing > 3600)
            {
                _TimeOfVaporing = 3600;
                _latex.AddParagraph("Длительность испарения жидкости с поверхности пролива принимается равной времени ее полного испарения, но не более 3600 с. Поэтому принимается $t_и = 3600$~с.");
            }
            // itemp holds the clipped time for the later equations.
            string itemp = this.Str("TimeOfVaporing");

            /* Масса жидкости в аппарате */
            double maxMass = maxVolume * gas.Ro_liquid;
            // The inventory mass bounds the pool evaporation later, through (1 − delta)·maxMass.
            string maxMassAndUnit = maxMass.ToStringExToLatex("0.###") + "~\\text{" + telrara.Properties.Resources.muKg + "}";
            _latex.AddParagraph("Масса жидкости в аппарате: $m_{ж.а} = V_{ж.а} \\cdot " +
                "\\rho_ж = " + maxVolumeS + " \\cdot " + gas.Str("SUG_Ro_liquid") + " = " + maxMassAndUnit + "$.");

            /* Доля мгновенно испаряющейся жидкости */
            /* Теплоемкость, Дж/(кг⋅град) */
            double c = gas.Cp_liquid;
            string cS = gas.Str("Cp_liquid");
            /* Температура стенки емкости, К */
            double T_0 = ((ITechApparateVapor)techApparateGas).t;
            // T_0 is the same apparatus temperature as Tw, read again through the cast.
            string t_0S = techApparateGas.Str("t");
            /*Температура кипения жидкости при атмосферном давлении , К */
            double T_b = gas.Tkip;
            string T_bS = gas.Str("SUG_Tkip");
            // A negative boiling point is parenthesized so the printed difference stays readable.
            if (T_b < 0)
                T_bS = "(" + T_bS + ")";
            /* Удельная теплота испарения, Дж/кг */
            double L_g = gas.L_Jperkg;
            string L_gS = gas.Str("SUG_L_Jperkg");

            double delta;
            string deltaS;
            if (T_0 <= T_b)
            {
                _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Но, поскольку температура сжиженного газа не превышает температуру кипения, доля мгновенно испаряющейся жидкости равна нулю: $\\delta = 0$.");
                delta = 0;
                deltaS = "0";
            }
            else
            {
                _latex.AddParagraph("При выбросе сжиженного газа из оборудования часть продукта за счет внутренней энергии мгновенно испаряется, образуя с капельками жидкости облако аэрозоля. Доля мгновенно испаряющейся жидкости:");
                // This uses the same capped flash-fraction formula and the same negative-result
                // check as the gas pump.
                delta = Math.Min(1 - Math.Exp((-c * (T_0 - T_b) / L_g)), 0.95);
                if (delta < 0)
                {
                    throw new ZennoRenNotSupportedException("Ошибка при расчете испарения сжиженного газа. " +
                        "Возможно, заданы некорректные параметры газа \"" + gas.SubstanceName + "\". Проверьте параметры: " +
                        zennoren.Properties.Resources.MolarHeatOfVaporization + " и " + zennoren.Properties.Resources.CpLiquid + ".", new IObject[] { gas });
                }
                deltaS = delta.ToStringExToLatex("0.##");
                _latex.AddEquation("\\delta = 1 - \\exp \\left( -\\frac{C_p(T_a - T_b)}{L_g} \\right) = 1 - \\exp \\left( -\\frac{" + cS + "(" + t_0S + " - " + T_bS + ")}{" + L_gS + "} \\right) = " + deltaS + ".");
            }

            // At delta ≥ 0.35 the vapor mass is the whole outflow over the duration,
            // _Qmass·_TimeOfVaporing; for example, 2·3600 = 7200.
            if (delta >= 0.35)
            {
                _latex.AddParagraph("При $\\delta \\geqslant 0{,}35$ принимается, что вся масса выходящего при аварии сжиженного газа переходит в облако аэрозоля:");
                _m_vapor = _Qmass * _TimeOfVaporing;
                _latex.AddEquation("m_п = G_ж \\cdot t_и = " + this.Str("Qmass") + " \\cdot " + itemp + " = " + this.StrF("m_vapor") + ".");
            }

            _latex.AddParagraph("Для расчета пожара пролива объем жидкости в проливе составляет:");
            // Spill volume = (1 − delta)·rate·time, for example 0.78·0.001·3600 ≈ 2.81. Because
            // time ≤ inventory/rate, this never exceeds (1 − delta)·inventory.
            _FlowedOutVolume = (1 - delta) * _Qvol * _TimeOfVaporing;
            _latex.AddEquation("V_\\text{ж} = (1 - \\delta) \\cdot Q_ж \\cdot t_и = (1 - " + deltaS + ") \\cdot " + this.Str("Qvol") + " \\cdot " + itemp + " = " + this.StrF("FlowedOutVolume") + ".");

            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            // As with the pumps, the area is set first and CalcRiskPolygon then runs before the
            // evaporation reads _FlowingSquare.
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            _latex.AddEquation(string.Format("F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {0} \\cdot {1} = {2}.", IndustrialZone.FlowingRate, this.Str("FlowedOutVolume"), this.StrF("FlowingSquare")));
            CalcRiskPolygon();

            /* Масса вылившейся жидкости */
            _latex.AddParagraph("Масса вылившейся жидкости:");
            _FlowedOutMass = _FlowedOutVolume * gas.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("FlowedOutVolume") + " \\cdot " + gas.Str("SUG_Ro_liquid")
                    + " = " + this.StrF("FlowedOutMass") + ".");

            // Pool evaporation is computed only when the flash fraction is below 0.35.
            if (delta < 0.35)
            {
                _latex.AddParagraph("Испарение жидкости с поверхности пролива происходит за счет потока тепла от подстилающей поверхности. Интенсивность испарения определяется по формуле:");
                _latex.AddEquation("W = \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}}.");

                double lambda = IndustrialZone.PanLambda;
                string lambdaS = lambda.ToStringExToLatex("0.###");
                double Cs = IndustrialZone.PanC;
                string CsS = Cs.ToStringExToLatex("0.###");
                double p = IndustrialZone.PanRo;
                string pS = p.ToStringExToLatex("0.###");
                // The evaporation factor uses the fixed temperature 20, printed as T_0tempS, in
                // place of the apparatus temperature.
                double T_0temp = 20;
                string T_0tempS = "20";
                double Qtemp = Math.Pow(lambda * Cs * p, 0.5) * (T_0temp - T_b) / L_g / Math.Pow(Math.PI, 0.5);
                // The end rate and the integral here use a fixed 3600, independent of the value
                // held in _TimeOfVaporing.
                _W = Qtemp / Math.Pow(10, 0.5);
                string W_10 = this.StrF("W");
                _W = Qtemp / Math.Pow(3600, 0.5);
                string W_3600 = this.StrF("W");

                _latex.AddParagraph("По мере охлаждения подстилающей поверхности интенсивность испарения уменьшается от $" + W_10 + "$ в начале процесса до $" + W_3600 + "$ (при $t_и = 3600$~с).");

                // Pool mass = area·2·Qtemp·(√3600 − √10) = area·2·Qtemp·56.84; for example, area
                // 10 and Qtemp 0.01 give ≈ 11.37.
                double m_vapor_p = _FlowingSquare * 2 * Qtemp * (Math.Pow(3600, 0.5) - Math.Pow(10, 0.5));
                _m_vapor = m_vapor_p;
                _latex.AddParagraph("За 3600~с масса паров, образовавшихся с поверхности пролива, составит:");
                _latex.AddEquation("m_\\text{п.пр} = F_П \\cdot \\int\\limits_0^{3600} \\frac{\\left( \\lambda_s \\cdot C_s \\cdot \\rho_s \\right) ^{0{,}5} \\cdot \\left( T_0 - T_b \\right)}{L_g \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и =");
                _latex.AddEquation("= " + this.Str("FlowingSquare") + " \\cdot \\int\\limits_0^{3600} \\frac{\\left( " + lambdaS + " \\cdot " + CsS + " \\cdot " + pS + " \\right) ^{0{,}5} \\cdot \\left( " + T_0tempS + " - " + T_bS + " \\right)}{" + L_gS + " \\cdot \\left( \\pi \\cdot t_и \\right) ^{0{,}5}} \\,dt_и = " + this.StrF("m_vapor") + ".");

                // Pool evaporation cannot exceed the non-flashed inventory, (1 − delta)·maxMass.
                double mass_p = (1 - delta) * maxMass;
                if (m_vapor_p > mass_p)
                {
                    m_vapor_p = mass_p;
                    _m_vapor = m_vapor_p;
                    _latex.AddParagraph("Масса паров, образовавшихся с поверхности пролива, не может превышать массу жидкости в проливе, таким образом, масса паров составит $" + this.StrF("m_vapor") + "$.");
                }
                // The total is the flashed part of the outflow, delta·_Qmass·_TimeOfVaporing, plus
                // the pool mass; for example, 0.22·0.5·3600 + 11.37 ≈ 407.4.
                _m_vapor = delta * _Qmass * _TimeOfVaporing + m_vapor_p;
                string m_vapor_pS = m_vapor_p.ToStringExToLatex("0.###");
                _latex.AddParagraph("Общая масса паров составит:");
                _latex.AddEquation("m_п = \\delta \\cdot G_ж \\cdot t_и + m_\\text{п.пр} = " + deltaS + " \\cdot " + this.Str("Qmass") + " \\cdot " + itemp + " + " + m_vapor_pS + " = " + this.StrF("m_vapor") + ".");
            }
        }

        /// <summary>
        /// Расчет разгерметизации для технологического аппарата, содержащего сжатый газ
        /// </summary>
        /// <param name="techApparateGas">Технологический аппарат, содержащий сжатый газ</param>
        private void CalcApparateGasCompressed(ITechApparateGas techApparateGas)
        {
            /* Данные об аппарате */
            IGas gas = techApparateGas.Gas; // Служебное свойство
            // Compressed gas in an apparatus. The outflow rate comes from the pressure ratio, and
            // the releasable mass from volume and pressure. The release is the whole releasable
            // mass if it leaves within 3600; otherwise it is rate × 3600. S is the hole area from
            // _d in mm.
            double S = Math.PI * _d * _d * 1E-6 / 4;  // Площадь поперечного сечения отверстия, м2
            string SexpStr = S.ToStringExToLatex("e3");
            double P = techApparateGas.P;
            // The printed pressure is the apparatus's own formatted P, so the equations show it as
            // the property displays it.
            string P_PaStr = techApparateGas.Str("P");

            double Ro_g;
            string TempStr, formulaGasDensity;
            // The density at working temperature and pressure drives the outflow rate; the
            // overload without pressure further down gives a second density for the releasable
            // mass.
            Ro_g = gas.getRo_gas(((ITechApparateVapor)techApparateGas).t, P, out TempStr, out formulaGasDensity);
            _latex.Append(formulaGasDensity);
            // As in the pump, p_a is 101.3/P and selects the subcritical or critical formula.
            double p_a = 101300 / P / 1000;   // Отношение атмосферного давления к давлению в аппарате
            (getProperty("Qmass") as CDoubleProperty).Format = "e3";

            /* Массовый расход истечения сжатого газа */
            if (p_a >= 0.402)
            {
                _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} " + "\\geqslant {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- докритическое истечение):");

                // With γ = 1.4: 7.0 = 2γ/(γ−1), 1.4286 = 2/γ and 0.2857 = (γ−1)/γ, with μ = 0.8.
                _Qmass = S * 0.8 * Math.Pow(P * 1000 * Ro_g * 7.000000000000001 * Math.Pow(p_a, 1.4285714285714286) * (1 - Math.Pow(p_a, 0.28571428571428564)), 0.5);

                _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\left( \\frac{2 \\cdot \\gamma}{\\gamma - 1} \\right) \\cdot {\\left( \\frac{P_a}{P_V} \\right)}^{2 / \\gamma} \\cdot \\left( 1 - {\\left( \\frac{P_a}{P_V} \\right)}^{\\gamma - 1 / \\gamma} \\right) \\right]}^{1/2} = " + SexpStr + " \\cdot 0{{,}}8 \\times");
                _latex.AddEquation("\\times {\\left[ " + P_PaStr + " \\cdot 10^3 \\cdot " + TempStr + " \\cdot \\left( \\frac{2 \\cdot 1{{,}}4}{1{{,}}4 - 1} \\right) \\cdot {\\left( \\frac{101{,}3}{" + P_PaStr + "} \\right)}^{2/1{{,}}4} \\cdot \\left( 1 - {\\left( \\frac{101{,}3}{" + P_PaStr + "} \\right)}^{1{{,}}4 - 1 / 1{{,}}4} \\right) \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
            }
            else
            {
                _latex.AddParagraph("Массовая скорость истечения сжатого газа (при $\\frac{P_a}{P_V} " + "< {\\left( \\frac{2}{\\gamma + 1} \\right)}^{\\gamma / (\\gamma - 1)}$ -- сверхкритическое истечение):");
                // Critical outflow: 1.4·(2/2.4)^6 is γ·(2/(γ+1))^((γ+1)/(γ−1)) for γ = 1.4.
                _Qmass = S * 0.8 * Math.Pow(P * 1000 * Ro_g * 1.4 * Math.Pow(2 / 2.4, 6.000000000000001), 0.5);
                _latex.AddEquation("G = \\frac{\\pi \\cdot d^2}{4} \\cdot \\mu \\cdot {\\left[ P_V \\cdot \\rho_V \\cdot \\gamma {\\left( \\frac{2}{\\gamma + 1} \\right)}^{(\\gamma + 1 )/(\\gamma - 1)} \\right]}^{1/2} = ");
                _latex.AddEquation("= " + SexpStr + " \\cdot 0{{,}}8 \\cdot {\\left[ " + P_PaStr + " \\cdot 10^3 \\cdot " + TempStr + " \\cdot 1{{,}}4 {\\left( \\frac{2}{1{{,}}4 + 1} \\right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \\right]}^{1/2} = " + this.StrF("Qmass") + ".");
            }

            /* Максимально возможный объем газа, который может выйти из аппарата */
            _latex.AddParagraph("Максимальный объем газа, который может выйти из аппарата:");
            double apVolume = ((ITechApparateVapor)techApparateGas).V;
            string apVStr = techApparateGas.Str("V");
            // V_gmax = 0.01·P·V − V; for example, P = 500 and V = 10 give 50 − 10 = 40. When
            // 0.01·P ≤ 1 it is zero or negative, and so are m_gmax and the time.
            double V_gmax = 0.01 * P * apVolume - apVolume;
            string V_gmaxStr = V_gmax.ToStringExToLatex("0.###");
            _latex.AddEquation("V_Г^{max} = 0{,}01 \\cdot P_V \\cdot V_а - V_а = 0{,}01 \\cdot " +
                P_PaStr + " \\cdot " + apVStr + " - " + apVStr + " = " + V_gmaxStr + "~\\text{" +
                telrara.Properties.Resources.muM3 + "}.");


            // This overload takes only the temperature, so the releasable volume is weighed with a
            // density that does not depend on P. Its derivation is appended, and TempStr is
            // overwritten for the mass equation.
            double ro = gas.getRo_gas(((ITechApparateVapor)techApparateGas).t, out TempStr, out formulaGasDensity);
            _latex.Append(formulaGasDensity);

            _latex.AddParagraph("Максимальная масса:");
            double m_gmax = V_gmax * ro;
            string m_gmaxS = m_gmax.ToStringExToLatex("0.###");
            _latex.AddEquation("m_Г^{max} = V_Г^{max} \\cdot \\rho_Г = " + V_gmaxStr + " \\cdot " + TempStr + " = " + m_gmaxS + "~\\text{" +
                telrara.Properties.Resources.muKg + "}.");

            // time = m_gmax/_Qmass. For example, 40·1.2 = 48 at a rate of 0.01 gives 4800, which
            // exceeds 3600, so the else branch releases 0.01·3600 = 36.
            double time = m_gmax / _Qmass;
            string timeStr = time.ToString("0.0").ToLatexEquationString();

            // Up to 3600 the whole releasable mass escapes; beyond that, only the first 3600 of
            // outflow at a constant rate counts.
            if (time <= 3600)
            {
                _latex.AddParagraph("Продолжительность выхода газа составляет $" + timeStr + "~с$.");
                _m_vapor = m_gmax;
            }
            else
            {
                _latex.AddParagraph("Масса газа, вышедшего за 3600~с:");
                _m_vapor = _Qmass * 3600;
                _latex.AddEquation("m_Г = G \\cdot 3600 = " + this.Str("Qmass") + " \\cdot 3600 = " + this.StrF("m_vapor") + ".");
            }

        }

        /// <summary>
        /// Расчет разгерметизации для технологического аппарата, содержащего жидкость
        /// </summary>
        /// <param name="techApparateLiquid">Технологический аппарат, содержащий жидкость</param>
        private void Calc_TechApparateLiquidDepressurization(ITechApparateLiquid techApparateLiquid)
        {
            // Liquid apparatus. Outflow is driven by the liquid head, the window is 900 or 3600,
            // and the spilled volume is capped by the vessel volume. The flash fraction, spill
            // area and optional pool evaporation follow. The frequency line prints Q alone, Qrate
            // times one factor, or Qrate times two factors, depending on which dependency
            // properties exist and differ from 1.
            if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1)
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} \\cdot {2:0.###} = {3}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, PropertyOnWhichDependsEx.Value, this.StrF("Q")));

            /* Данные об аппарате */
            ILiquid liquid = techApparateLiquid.Liquid; // Служебное свойство
            // The casts to ITechApparateVapor require the apparatus to implement that interface;
            // otherwise they throw InvalidCastException.
            double Tw = ((ITechApparateVapor)techApparateLiquid).t;// Температура стенки емкости, К

            /* Объемный расход */
            _Qvol = 0.7 * (Math.PI * _d * _d * 1E-6 / 4) *   // Площадь отверстия
                Math.Sqrt(2 * 9.81 * ((ITechApparateVapor)techApparateLiquid).Hliquid); // Разница скоростей
            // Torricelli outflow: 0.7·πd²/4·10⁻⁶·√(2·9.81·H). For example, d = 10 and H = 2 give
            // 7.854e−5·0.7·6.264 ≈ 3.44e−4.
            _latex.AddParagraph("Объемный расход истечения жидкости:");
            _latex.AddEquation("Q_\\text{ж} = \\mu \\cdot \\pi d^2 /4 \\cdot \\sqrt{2gH_\\text{ж}} \r\n                    = " + 0.7 + " \\cdot \\pi \\cdot " + this.Str("d") + "^2 \\cdot 10^{-6} /4 \\cdot \\sqrt{2 \\cdot 9{,}81 \\cdot " + techApparateLiquid.Str("Hliquid") + "} = " + this.StrF("Qvol") + ".");

            /* Массовый расход */
            _Qmass = _Qvol * techApparateLiquid.Liquid.Ro_liquid;
            // The mass rate is the volumetric rate times liquid density, for example 3.44e−4·1000
            // = 0.344.
            _latex.AddParagraph("Массовый расход истечения жидкости:");
            _latex.AddEquation("G_\\text{ж} = Q_\\text{ж} \\cdot \\rho_\\text{ж} = " + this.Str("Qvol") + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("Qmass") + ".");


            /* Время истечения */
            _TimeOfVaporing = (_Qmass * 900.0 < 20) ? 900 : 3600;
            // The window is chosen from the mass that would leave in 900: under 20 gives 900,
            // otherwise 3600. For example, 0.344·900 = 309.6, so the window is 3600.
            _latex.AddParagraph(string.Format("Максимальное время испарения до появления источника зажигания: ${0}$~c.", _TimeOfVaporing));

            /* Объем емкости */
            double maxVolume = ((ITechApparateVapor)techApparateLiquid).V;

            // The spilled volume is rate × window, for example 3.44e−4·3600 ≈ 1.24. It is then
            // capped by the full vessel volume V, with no fill rate applied.
            _latex.AddParagraph("Объем вылившейся жидкости:");
            _FlowedOutVolume = _Qvol * _TimeOfVaporing;
            string V1_str, V2_str;
            this.StrF("FlowedOutVolume", out V1_str, out V2_str);
            _latex.AddEquation(string.Format("V_\\text{{ж}} = {0} \\cdot {1} = {2} \\cdot {3} = {4}.",
                this.Str("Qvol"), _TimeOfVaporing, this.Str("Qvol"), _TimeOfVaporing, V2_str));
            // After the cap, StrF runs again so that V1_str and V2_str carry the capped volume
            // into the mass and area equations.
            if (_FlowedOutVolume > maxVolume)
            {
                _latex.AddParagraph("Объем вылившейся жидкости не может превышать объем емкости.");
                _FlowedOutVolume = maxVolume;
                this.StrF("FlowedOutVolume", out V1_str, out V2_str);
                _latex.AddParagraph("Таким образом, объем вылившейся жидкости составит $" + V2_str + "$.");
            }

            /* Масса вылившейся жидкости */
            _latex.AddParagraph("Масса вылившейся жидкости:");
            // The spilled mass is volume × density, for example 1.24·1000 = 1240.
            _FlowedOutMass = _FlowedOutVolume * liquid.Ro_liquid;
            _latex.AddEquation("m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + V1_str + " \\cdot " + liquid.Str("Ro_liquid") + " = " + this.StrF("FlowedOutMass") + ".");

            /* Вычисление доли мгновенно испарившихся паров */
            double delta = CalcDeltaIfOverheated(liquid, Tw, ref V1_str);


            /* Площадь пролива */
            _FlowingSquare = _FlowedOutVolume * IndustrialZone.FlowingRate;
            // delta comes from CalcDeltaIfOverheated, which may rewrite V1_str by ref; the area
            // follows, and then CalcRiskPolygon runs before any evaporation reads _FlowingSquare.
            _latex.AddParagraph("Максимальная площадь пролива для данного объема жидкости:");
            _latex.AddEquation(string.Format("F_\\text{{П}} = f_\\text{{Р}} \\cdot V_\\text{{ж}} = {0} \\cdot {1} = {2}.", IndustrialZone.FlowingRate, V1_str, this.StrF("FlowingSquare")));
            CalcRiskPolygon();

            /* Вычисление массы паров с поверхности пролива */
            if ((delta < 0.35) && IsVaporCalculatingNeeded)
            {
                // Calc_m_vapor runs with the window already fixed by the 900-based mass rule
                // above. As with the pump, flashed mass is added only when delta > 0.
                Calc_m_vapor(liquid, Tw);
                if (delta > 0)
                {
                    string m_vapor = this.Str("m_vapor");
                    _m_vapor = _m_vaporInstantly + _m_vapor;
                    _latex.AddParagraph("С учетом массы мгновенно испарившейся жидкости общая масса паров составит:");
                    _latex.AddEquation("m_п = " + this.Str("m_vaporInstantly") + " + " + m_vapor + " = " + this.StrF("m_vapor") + ".");
                }
            }

        }

        /// <summary>
        /// Расчет разгерметизации для технологического аппарата, содержащего пыль
        /// </summary>
        /// <param name="techApparateDust">Технологический аппарат, содержащий пыль</param>
        private void Calc_TechApparateDust(ITechApparateDust techApparateDust)
        {
            // Only the frequency line is written; no release quantities are computed. Here the
            // single-factor form is chosen only when PropertyOnWhichDepends is null, so a value of
            // 1 still prints as Qrate · 1.
            if (PropertyOnWhichDepends == null)
                _latex.AddParagraph("Частота возникновения: $" + this.StrF("Q") + "$.");
            else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1)
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} = {2}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, this.StrF("Q")));
            else
                _latex.AddParagraph(string.Format("Частота возникновения: ${0} \\cdot {1:0.###} \\cdot {2:0.###} = {3}$.", this.Str("Qrate"), PropertyOnWhichDepends.Value, PropertyOnWhichDependsEx.Value, this.StrF("Q")));
        }

        #endregion

        public CDepressurizationIncident()
        {
            IsNameIndexEnabled = false;
        }

        public override void initialize()
        {
            // The base properties are set up before the diameter property is added.
            base.initialize();
            // The property is bound to the field through the string "_d", so that string and the
            // field name have to stay in step.
            CDoubleProperty dProperty = new CDoubleProperty("d", this, "_d");
            dProperty.Category = "01_Params";
            dProperty.DisplayName = zennoren.Properties.Resources.DepressurizationIncidentDiameter;
            dProperty.MeasureUnit = telrara.Properties.Resources.muMM;
            dProperty.Format = "0.#";
            // The minimum is 1. With d = 0 the hole areas and rates would be zero, and the
            // liquefied-apparatus duration maxVolume/_Qvol would divide by zero.
            dProperty.MinValue = 1;
            dProperty.IsReadOnly = true;
            // Each change reported by the property renames the incident to include the new
            // diameter.
            dProperty.OnChange = (_) => SetCorrespondingName();
            addProperty(dProperty);
        }

        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.Depressurization;
        }

        /// <summary>
        /// Устанавливает имя аварии в соответствии с диаметром отверстия
        /// </summary>
        public void SetCorrespondingName()
        {
            // The name becomes the Depressurization resource text, a space and the diameter
            // formatted by the property. Nothing changes when no "d" property is registered, for
            // example before initialize.
            CDoubleProperty dProperty = getProperty("d") as CDoubleProperty;
            if (dProperty != null)
                _name = zennoren.Properties.Resources.Depressurization + " " + dProperty.ToFormattedString();
        }

        public string ImageName
        {
            get { return "DepressurizationIncident.png"; }
        }

        /// <summary>
        /// Диаметр отверстия, мм
        /// </summary>
        public double d
        {
            // The accessor reads and writes _d directly and calls no rename, so
            // SetCorrespondingName has to be called separately when the name should follow.
            get { return _d; }
            set { _d = value; }
        }

        public override string ScreenshotCaption
        {
            // The caption is the plain name from the base class, which includes the diameter once
            // SetCorrespondingName has run.
            get { return base.getName(); }
        }

        protected override void CalculateIncidentProperties()
        {
            // A null object fails every as-cast below and falls through without computing
            // anything.
            IObject obj = this.getObject<IObjectWithSubstance>();

            // The first matching test wins, so an object that matches several types takes the
            // earlier branch. The liquid tests come before the gas tests. The apparatus routines
            // read _d from the field instead of taking it as an argument.
            CFlexibleConnectionLiquid flexibleConnectionLiquid = obj as CFlexibleConnectionLiquid;
            if (flexibleConnectionLiquid != null)
            {
                Calc_FlexibleConnectionLiquid(flexibleConnectionLiquid, _d);
                return;
            }
            CPumperLiquid pumperLiquid = obj as CPumperLiquid;
            if (pumperLiquid != null)
            {
                Calc_PumperLiquidDepressurization(pumperLiquid, _d);
                return;
            }
            ITechApparateLiquid techApparateLiquid = obj as ITechApparateLiquid;
            if (techApparateLiquid != null)
            {
                Calc_TechApparateLiquidDepressurization(techApparateLiquid);
                return;
            }
            CPipelineLiquid pipelineLiquid = obj as CPipelineLiquid;
            if (pipelineLiquid != null)
            {
                Calc_PipelineLiquid(pipelineLiquid, _d);
                return;
            }
            IFlexibleConnectionGas flexibleConnectionGas = obj as IFlexibleConnectionGas;
            if (flexibleConnectionGas != null)
            {
                Calc_FlexibleConnectionGas(flexibleConnectionGas, _d);
                return;
            }
            CPumperGas pumperGas = obj as CPumperGas;
            if (pumperGas != null)
            {
                Calc_PumperGasDepressurization(pumperGas, _d);
                return;
            }
            ITechApparateGas techApparateGas = obj as ITechApparateGas;
            if (techApparateGas != null)
            {
                Calc_TechApparateGasDepressurization(techApparateGas);
                return;
            }
            CPipelineGas pipelineGas = obj as CPipelineGas;
            if (pipelineGas != null)
            {
                Calc_PipelineGas(pipelineGas, _d);
                return;
            }
        }

        /// <summary>
        /// Builds the spill outline. It uses the embankment polygon itself when the spill would
        /// cover it, or a circle clipped to the embankment whose radius is solved so that the
        /// clipped area matches. When the zone has no embankment, it uses a plain circle around
        /// InitPoint.
        /// </summary>
        protected override void CalcRiskPolygon()
        {
            IBoundary boundary = IndustrialZone as IBoundary;
            if (boundary != null)
            {
                Polygon2D boundaryPolygon = ((IPolygonObject)boundary).Polygon;
                // When the embankment area is not larger than the spill area, the spill fills it
                // entirely and _FlowingSquare is lowered to that area; for example, a spill of 500
                // inside an embankment of 300 becomes 300.
                if (((IPolygonObject)boundary).Square <= _FlowingSquare)
                {
                    RiskPolygon = boundaryPolygon;
                    // The centroid is computed from the outline closed by repeating its first
                    // point, lifted to z = 0 for AreaProperties.
                    CenterOfRiskPolygon = new AreaProperties(RiskPolygon.Points.Concat(new Point2D[] { RiskPolygon.Points.First() })
                        .Select(p => new Point3D(p.X, p.Y, 0)).ToList()).Centroid;
                    _FlowingSquare = ((IPolygonObject)boundary).Square;
                    _latex.AddParagraph("Площадь пролива ограничивается обвалованием и составляет $" + this.StrF("FlowingSquare") + "$.");
                }
                else
                {
                    // The starting radius is that of a free circle with the spill area, r =
                    // √(F/π); for example, F = 314 gives 10. Dichotomy then adjusts the radius
                    // until GetFlowingPolygonSquare for the clipped circle matches _FlowingSquare,
                    // with the arguments 0.5 and 10 passed as given.
                    double radius = Math.Sqrt(_FlowingSquare / Math.PI);
                    if (zennoren.Utils.Dichotomy(new Func<double, object[], double>(GetFlowingPolygonSquare), _FlowingSquare, 0.5, ref radius, 10, new object[] { boundaryPolygon }))
                    {
                        // Only the first polygon of the circle-embankment intersection is kept as
                        // the spill outline.
                        RiskPolygon = zennoren.Utils.GetPolygonsIntersection(boundaryPolygon, zennoren.Utils.GetCirclePolygon((Point2D)InitPoint, radius))[0];
                        CenterOfRiskPolygon = new AreaProperties(RiskPolygon.Points.Concat(new Point2D[] { RiskPolygon.Points.First() })
                            .Select(p => new Point3D(p.X, p.Y, 0)).ToList()).Centroid;
                    }
                    else
                    {
                        // If the search fails, the calculation stops with an exception and no
                        // outline is kept.
                        throw new ArgumentException("CalcFlowingPolygon exception");
                    }
                    // _FlowingSquare is unchanged in this branch, because the whole spill fits
                    // inside the embankment.
                    _latex.AddParagraph("Поверхность пролива ограничивается обвалованием. Площадь пролива составляет $" + this.StrF("FlowingSquare") + "$.");
                }
            }
            else
            {
                // Without an embankment, the spill is a circle of area _FlowingSquare centred at
                // InitPoint, and that point is also the polygon's centre.
                RiskPolygon = zennoren.Utils.GetCirclePolygon((Point2D)InitPoint, Math.Sqrt(_FlowingSquare / Math.PI));
                CenterOfRiskPolygon = InitPoint;
                _latex.AddParagraph("Обвалование отсутствует. Площадь пролива составляет $" + this.StrF("FlowingSquare") + "$.");
            }
            // Each branch that completes refreshes the bounding rectangle and then the displayed
            // entities.
            RiskPolygon.UpdateBoundingRect();
            UpdateEntities();
        }
    }
}

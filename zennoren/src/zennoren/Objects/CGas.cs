/*
 * Base class for gaseous burnable substances. It registers molar mass, lower flammability limit,
 * boiling point, densities, critical parameters, heat of vaporization, liquid heat capacity,
 * sensitivity class and a beta correction as properties, and it refills the flame-emission method
 * list with four choices. Most getters call UseProperty and then CheckProperty with a property
 * name before returning the stored field, so those names must match the ones registered in
 * initialize. psi and the heat of vaporization per kilogram are computed on read and written back
 * to their fields. GetEf and getRo_gas can also write Russian LaTeX text that explains each
 * calculation.
 */
using zennoren.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using telrara.Objects;
using zennoren.BaseClasses;

using static telrara.Properties.Resources;
using zennoren.BaseClasses.LaTeX;
using LaTeX;

namespace zennoren.Objects
{
    /// <summary>
    /// Abstract, so each concrete gas builds on it; GetEf uses the ISingleGas interface to decide
    /// whether a gas counts as hydrogen.
    /// </summary>
    abstract class CGas : CBurnableSubstance, IGas
    {
        /// <summary>
        /// Each physical input starts as NaN, so a value read before it is entered carries NaN
        /// through every formula that uses it.
        /// </summary>
        protected double _M = double.NaN;
        protected double _Clow = double.NaN;
        protected double _Tkip = double.NaN;

        protected double _Ro_gas = double.NaN;

        protected double _Ro_liquid = double.NaN;
        protected double _Ro_vapor = double.NaN;

        protected double _Pc = double.NaN;
        protected double _Tc = double.NaN;

        protected double _L_Jpermol = double.NaN;
        /// <summary>
        /// No setter writes this field; the L_Jperkg getter overwrites it on every read.
        /// </summary>
        protected double _L_Jperkg = double.NaN;

        protected double _Cp_liquid = double.NaN;

        /// <summary>
        /// Defaults to class 1; the property registered in initialize limits it to the range 1 to
        /// 4.
        /// </summary>
        protected int _SensitivityClass = 1;

        protected double _CorrectBeta = double.NaN;

        public override void initialize()
        {
            base.initialize();
            //
            CComboBoxProperty cbp = getProperty("CalcEfMethod") as CComboBoxProperty;
            // Requires the base initialize to have registered CalcEfMethod as a combo box; the
            // list is cleared and refilled with four methods, each stored under its enum's integer
            // value.
            cbp.Items.Clear();
            cbp.Items.Add(ECalcEfMethod.ceSPG.ToLocalizedString(), (int)ECalcEfMethod.ceSPG);
            cbp.Items.Add(ECalcEfMethod.ceSUG.ToLocalizedString(), (int)ECalcEfMethod.ceSUG);
            cbp.Items.Add(ECalcEfMethod.ceHydrogen.ToLocalizedString(), (int)ECalcEfMethod.ceHydrogen);
            cbp.Items.Add(ECalcEfMethod.ceManual.ToLocalizedString(), (int)ECalcEfMethod.ceManual);
            //
            CDoubleProperty p = getProperty("psi") as CDoubleProperty;
            if (p != null)
            {
                p.MinValue = 0;
                // Requires Ef to be registered, and places psi directly after Ef in the property
                // order.
                p.Order = getProperty("Ef").Order + 1;
            }
            //
            p = new CDoubleProperty("Mmolar", this, "_M");
            p.DisplayName = Resources.MolarMass;
            p.Category = "01_Substance";
            p.Format = "0.###";
            p.MinValue = 0.1d;
            p.MeasureUnit = muKgPerkmol;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Clow", this, "_Clow");
            p.DisplayName = Resources.NKPR;
            p.Category = "01_Substance";
            p.Format = "0.##";
            p.MinValue = 0.01d;
            p.MeasureUnit = muPercentOfVolume;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("SUG_Tkip", this, "_Tkip");
            p.DisplayName = Resources.BoilingPoint;
            p.Category = "01_Substance";
            p.isInReport = true;
            p.Format = "0.#";
            p.MinValue = -270;
            p.MeasureUnit = muDegree;
            addProperty(p);
            //
            p = new CDoubleProperty("SUG_Ro_liquid", this, "_Ro_liquid");
            p.DisplayName = Resources.DensityLiquefiedGas;
            p.Category = "01_Substance";
            p.Format = "0.#";
            p.MinValue = 0.1d;
            p.MeasureUnit = muKgPerM3;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Ro_vapor", this, "_Ro_vapor");
            p.DisplayName = Resources.DensityOfLiquefiedGasVapor;
            p.Category = "01_Substance";
            p.Format = "0.##";
            p.MinValue = 0.01d;
            p.MeasureUnit = muKgPerM3;
            addProperty(p);
            //
            p = new CDoubleProperty("Ro_gas", this, "_Ro_gas");
            // The gas density is shown nowhere in the editor, because it is computed by getRo_gas
            // from molar mass and temperature.
            p.Format = "0.###";
            p.MinValue = 0.001d;
            p.MeasureUnit = muKgPerM3;
            p.IsVisible = false;
            addProperty(p);
            //
            p = new CDoubleProperty("Pc", this, "_Pc");
            p.DisplayName = Resources.CriticalPressure;
            p.Category = "01_Substance";
            p.Format = "0.##";
            p.MinValue = 0.01d;
            p.MeasureUnit = muMPa;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Tc", this, "_Tc");
            p.DisplayName = Resources.CriticalTemperature;
            p.Category = "01_Substance";
            p.Format = "0.#";
            // Critical temperature is in kelvin, with a lower limit of 10 K, while the boiling
            // point above is in degrees and may go down to -270.
            p.MinValue = 10;
            p.MeasureUnit = muKelvin;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("SUG_L_Jpermol", this, "_L_Jpermol");
            p.DisplayName = Resources.MolarHeatOfVaporization;
            p.Category = "01_Substance";
            p.Format = "0";
            p.MinValue = 1;
            p.MeasureUnit = muJPerMol;
            p.isInReport = true;
            addProperty(p);
            //
            p = new CDoubleProperty("SUG_L_Jperkg", this, "_L_Jperkg");
            p.Category = "01_Substance";
            p.Format = "0";
            p.MinValue = 1;
            p.MeasureUnit = muJPerKg;
            p.IsVisible = false;
            addProperty(p);
            //
            p = new CDoubleProperty("Cp_liquid", this, "_Cp_liquid");
            p.DisplayName = Resources.CpLiquid;
            p.Category = "01_Substance";
            p.Format = "0";
            p.MinValue = 1;
            p.MeasureUnit = muJPerKgK;
            p.isInReport = true;
            addProperty(p);
            //
            CIntProperty ip = new CIntProperty("SensitivityClass", this, "_SensitivityClass");
            ip.DisplayName = Resources.SensitivityClass;
            ip.isInReport = true;
            ip.Category = "01_Substance";
            ip.MinValue = 1;
            ip.MaxValue = 4;
            addProperty(ip);
            //
            p = new CDoubleProperty("CorrectBeta", this, "_CorrectBeta");
            p.DisplayName = Resources.CorrectBeta;
            p.isInReport = true;
            p.Category = "01_Substance";
            p.Format = "0.##";
            p.MinValue = 0.01d;        
            addProperty(p);
        }

        public string ImageName
        {
            get { return "Gas.png"; }
        }

        public override double psi
        {
            [SuppressMessage("Microsoft.Reliability", "CA2003:ResetStaticsBeforeCallingUserMethods", Justification = "<Ожидание>")]
            get
            {
                // SPG, hydrogen and SUG each fix psi at a constant; any other method (manual, or
                // values not in the combo list) returns the stored _psi after the property checks.
                UseProperty("psi");
                double r;
                switch (CalcEfMethod)
                {
                    case ECalcEfMethod.ceSPG:
                        r = 0.08; break;
                    case ECalcEfMethod.ceHydrogen:
                        r = 0.17; break;
                    case ECalcEfMethod.ceSUG:
                        r = 0.1; break;
                    default:
                        CheckProperty("psi");
                        return _psi;
                }
                // Writes the chosen constant back to _psi in one atomic step, so the stored field
                // and the report show the value that was actually used.
                System.Threading.Interlocked.Exchange(ref _psi, r);
                return r;
            }
        }

        public double M
        {
            get
            {
                UseProperty("Mmolar");
                CheckProperty("Mmolar");
                return _M;
            }
            set
            {
                _M = value;
            }
        }

        public double Clow
        {
            get
            {
                UseProperty("Clow");
                CheckProperty("Clow");
                return _Clow;
            }
            set
            {
                _Clow = value;
            }
        }

        public double Tkip
        {
            get
            {
                UseProperty("SUG_Tkip");
                CheckProperty("SUG_Tkip");
                return _Tkip;
            }
            set
            {
                _Tkip = value;
            }
        }

        public double getRo_gas(double t, out string result_, out string log)
        {
            UseProperty("Ro_gas");
            // 22.413 is the molar volume in m³/kmol at 0 °C and 0.00367 is about 1/273, which
            // corrects for temperature; for M = 44 and t = 20 the divisor is 22.413 · 1.0734 ≈
            // 24.058, giving about 1.829 kg/m³.
            double r = M / (22.413 * (1 + 0.00367 * t));
            result_ = r.ToStringExToLatex("0.###");
            string substr = result_ + "~\\text{" + muKgPerM3 + "}";
            //
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AddParagraph(string.Format("Плотность газа при температуре {0}~{1} и атмосферном давлении составляет:", t, muDegree));
            // Inside string.Format the doubled braces produce {,} in the LaTeX, which prints a
            // decimal comma; single braces in the plain prefix already give {,}.
            sb.AddEquation("\\rho_Г = M / \\left(22{,}413 \\cdot \\left( 1 + 0{,}00367 \\cdot t \\right)\\right) = " + string.Format("{0} / \\left(22{{,}}413 \\cdot \\left( 1 + 0{{,}}00367 \\cdot {1} \\right)\\right) = {2}", this.Str("Mmolar"), t, substr));
            log = sb.ToString();
            return r;
        }

        public double getRo_gas(double t, double p, out string result_, out string log)
        {
            UseProperty("Ro_gas");
            // Same density at atmospheric pressure, scaled by p / 101.3 kPa; for example p = 202.6
            // kPa doubles the result.
            double r = M / (22.413 * (1 + 0.00367 * t)) * p / 101.3;
            result_ = r.ToStringExToLatex("0.###");
            string substr = result_ + "~\\text{" + muKgPerM3 + "}";
            //
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AddParagraph(string.Format("Плотность газа при температуре {0}~{1} и давлении {2}~{3} составляет:", t, muDegree, p, mukPa));
            sb.AddEquation("\\rho_V = M / \\left(22{,}413 \\cdot \\left( 1 + 0{,}00367 \\cdot t \\right)\\right) \\cdot P_V / P_a = " + string.Format("{0} / \\left(22{{,}}413 \\cdot \\left( 1 + 0{{,}}00367 \\cdot {1} \\right)\\right) \\cdot {2} / 101{{,}}3 = {3}", this.Str("Mmolar"), t, p, substr));
            log = sb.ToString();
            return r;
        }

        public double Ro_liquid
        {
            get
            {
                UseProperty("SUG_Ro_liquid");
                CheckProperty("SUG_Ro_liquid");
                return _Ro_liquid;
            }
            set
            {
                _Ro_liquid = value;
            }
        }

        /// <summary>
        /// Unlike gas density, vapor density is not computed from temperature; the entered value is
        /// returned after the property checks.
        /// </summary>
        public double getRo_vapor(double t)
        {
            UseProperty("Ro_vapor");
            CheckProperty("Ro_vapor");
            return _Ro_vapor;
        }

        public double Pc
        {
            get
            {
                UseProperty("Pc");
                CheckProperty("Pc");
                return _Pc;
            }
            set
            {
                _Pc = value;
            }
        }

        public double Tc
        {
            get
            {
                UseProperty("Tc");
                CheckProperty("Tc");
                return _Tc;
            }
            set
            {
                _Tc = value;
            }
        }

        public double L_Jpermol
        {
            get
            {
                UseProperty("SUG_L_Jpermol");
                CheckProperty("SUG_L_Jpermol");
                return _L_Jpermol;
            }
            set
            {
                _L_Jpermol = value;
            }
        }

        public double L_Jperkg
        {
            get
            {
                UseProperty("SUG_L_Jperkg");
                // Because M is in kg/kmol, J/mol ÷ M gives J/g, and × 1000 gives J/kg; for example
                // 16000 J/mol with M = 44 gives about 363636 J/kg. Reading L_Jpermol and M runs
                // their own property checks.
                double r = L_Jpermol / M * 1000;
                // Caches the derived value in the field so the hidden property and the report show
                // the last computed value.
                System.Threading.Interlocked.Exchange(ref _L_Jperkg, r);
                return r;
            }
        }

        public double Cp_liquid
        {
            get
            {
                UseProperty("Cp_liquid");
                CheckProperty("Cp_liquid");
                return _Cp_liquid;
            }
            set
            {
                _Cp_liquid = value;
            }
        }

        /// <summary>
        /// Returns the flame's mean surface emissive power in kW/m² for pool diameter d. A
        /// liquefied gas uses the method chosen in CalcEfMethod; any other state uses a fixed
        /// value. When log is null, no explanatory text is produced.
        /// </summary>
        public double GetEf(double d, EGasState gasState, System.Text.StringBuilder log = null)
        {
            double r;
            if (gasState == EGasState.Liquified)
            {
                switch (CalcEfMethod)
                {
                    case ECalcEfMethod.ceSPG:
                        // SPG values are tabulated at diameters of 10 to 50 m, falling from 220 to
                        // 120 kW/m² as the diameter grows.
                        r = Utils.Interpolate(new[] { 10.0, 20, 30, 40, 50 }, new[] { 220.0, 180, 150, 130, 120 }, d);
                        if (log != null)
                        {
                            string substr = d.ToStringExToLatex("0.#");
                            string substr2 = string.Format("{0:0.#}~\\text{{{1}}}", r, mukVattPerM2);
                            log.AddParagraph("Среднеповерхностная интенсивность теплового излучения пламени принимается по таблице П3.4 [3] и при $d = " + substr + "$~м составляет $" + substr2 + "$.");
                        }
                        break;
                    case ECalcEfMethod.ceSUG:
                        // The SUG and hydrogen branches use the same table, 80 down to 40 kW/m²,
                        // and produce identical log text.
                        r = Utils.Interpolate(new[] { 10.0, 20, 30, 40, 50 }, new[] { 80.0, 63, 50, 42, 40 }, d);
                        if (log != null)
                        {
                            string substr = d.ToStringExToLatex("0.#");
                            string substr2 = string.Format("{0:0.#}~\\text{{{1}}}", r, mukVattPerM2);
                            log.AddParagraph("Среднеповерхностная интенсивность теплового излучения пламени принимается по таблице П3.4 [3] и при $d = " + substr + "$~м составляет $" + substr2 + "$.");
                        }
                        break;
                    case ECalcEfMethod.ceHydrogen:
                        r = Utils.Interpolate(new[] { 10.0, 20, 30, 40, 50 }, new[] { 80.0, 63, 50, 42, 40 }, d);
                        if (log != null)
                        {
                            string substr = d.ToStringExToLatex("0.#");
                            string substr2 = string.Format("{0:0.#}~\\text{{{1}}}", r, mukVattPerM2);
                            log.AddParagraph("Среднеповерхностная интенсивность теплового излучения пламени принимается по таблице П3.4 [3] и при $d = " + substr + "$~м составляет $" + substr2 + "$.");
                        }
                        break;
                    case ECalcEfMethod.ceLiquid:
                        // Weighting between 140 and 20 by e^(-0.12 d): d = 0 gives 140, and d = 10
                        // gives g ≈ 0.301 and r ≈ 56.1; large diameters approach 20.
                        double g = Math.Exp(-0.12 * d);
                        r = 140 * g + 20 * (1 - g);
                        if (log != null)
                        {
                            string substr = d.ToStringExToLatex("0.#");
                            string substr2 = string.Format("{0:0.#}~\\text{{{1}}}", r, mukVattPerM2);
                            log.AddParagraph("Среднеповерхностная интенсивность теплового излучения пламени:");
                            log.AddEquation("E_f = 140 \\cdot e^{-0{,}12 \\cdot d} + 20 \\cdot \\left( 1 - e^{-0{,}12 \\cdot d} \\right) =");
                            log.AddEquation("= 140 \\cdot e^{-0{,}12 \\cdot " + substr + "} + 20 \\cdot \\left( 1 - e^{-0{,}12 \\cdot " + substr + "} \\right) = " + substr2 + ".");
                        }
                        break;
                    case ECalcEfMethod.ceManual:
                        // Manual mode takes the user-entered Ef and writes nothing to the log.
                        UseProperty("Ef");
                        CheckProperty("Ef");
                        r = _Ef;
                        break;
                    default:
                        // Any CalcEfMethod outside the five handled cases throws
                        // ArgumentException.
                        throw new ArgumentException();
                }
            }
            else
            {
                // A gas that is not liquefied gets 33 kW/m² if it is a single gas that reports
                // itself as hydrogen; every other gas gets 200 kW/m².
                r = this is ISingleGas && ((ISingleGas)this).IsHydrogen() ? 33 : 200;
                if (log != null)
                    log.AddParagraph(string.Format("Среднеповерхностная интенсивность теплового излучения пламени принимается равной ${0}$~{1} [3, прил.3].", r, mukVattPerM2));
            }
            return r;
        }

        public int SensitivityClass
        {
            get
            {
                // Unlike most getters, this one skips CheckProperty and returns the stored class
                // directly.
                UseProperty("SensitivityClass");
                return _SensitivityClass;
            }
            set
            {
                _SensitivityClass = value;
            }

        }

        public double CorrectBeta
        {
            get
            {
                UseProperty("CorrectBeta");
                CheckProperty("CorrectBeta");
                return _CorrectBeta;
            }
            set
            {
                _CorrectBeta = value;
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            var p = getProperty("psi");
            if (p != null)
            {
                // The chained assignment makes psi visible in the editor and in the report only
                // when Ef is entered manually; otherwise psi comes from the fixed constants in its
                // getter.
                p.IsVisible = p.isInReport = CalcEfMethod == ECalcEfMethod.ceManual;
            }
        }

    }
}

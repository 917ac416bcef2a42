/*
 * Extends the burnable-substance model with liquid data and the calculations built on it.
 * initialize adds molar mass, flammability limit, flash and boiling points, density, Antoine
 * constants, heat capacity, heat of vaporization, sensitivity class and a correction factor. It
 * also narrows the Ef method list and adds a selector for the vapor-pressure formula. GetPn
 * dispatches on that selector to Pn_Antoine, Pn_Suchkov or a user-entered value, and stores the
 * result in _Pn. GetEf dispatches on CalcEfMethod to table lookup, a closed-form formula or the
 * manual value. When a StringBuilder is passed, both write LaTeX explanation text into it.
 * UpdatePropertiesCondition hides the inputs that the current formula does not use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using telrara.Objects;
using LaTeX;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects
{
    internal abstract class CLiquid : CBurnableSubstance, ILiquid
    {
        /// <summary>
        /// Unlike the other fields it has no initializer, so it starts at 0 rather than NaN. It is
        /// the only value here that GetPn overwrites.
        /// </summary>
        protected double _Pn;
        public override void initialize()
        {
            // base.initialize must run first: the code further down fetches the "CalcEfMethod"
            // combobox that the base registered.
            base.initialize();
            CDoubleProperty dp;
  
            dp = new CDoubleProperty("Mmolar", this, "_M");
            dp.DisplayName = Properties.Resources.MolarMass; 
            dp.Category = "01_Substance";
            dp.isInReport = true; 
            dp.Format = "0.###";
            dp.MinValue = 0.001;
            dp.MeasureUnit = telrara.Properties.Resources.muKgPerkmol;
            addProperty(dp);

            dp = new CDoubleProperty("Clow", this, "_Clow");
            dp.DisplayName = Properties.Resources.NKPR;
            dp.Category = "01_Substance";
            dp.Format = "0.##";
            dp.MinValue = 0.01;
            dp.MeasureUnit = telrara.Properties.Resources.muPercentOfVolume;
            dp.isInReport = true; 
            addProperty(dp);

            dp = new CDoubleProperty("Tvsp", this, "_Tvsp");
            dp.DisplayName = Properties.Resources.FlashPoint;
            dp.Category = "01_Substance";
            dp.isInReport = true; 
            dp.Format = "0.#";
            // Flash and boiling points share a floor of -270 °C.
            dp.MinValue = -270;
            dp.MeasureUnit = telrara.Properties.Resources.muDegree;
            addProperty(dp);

            dp = new CDoubleProperty("Tkip", this, "_Tkip");
            dp.DisplayName = Properties.Resources.BoilingPoint;
            dp.Category = "01_Substance";
            dp.isInReport = true; 
            dp.Format = "0.#";
            dp.MinValue = -270;
            dp.MeasureUnit = telrara.Properties.Resources.muDegree;
            addProperty(dp);

            dp = new CDoubleProperty("Ro_liquid", this, "_Ro_liquid");
            dp.DisplayName = Properties.Resources.LiquidDensity;
            dp.Category = "01_Substance";
            dp.Format = "0.#";
            dp.MinValue = 0.1;
            dp.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
            dp.isInReport = true;
            addProperty(dp);

            dp = new CDoubleProperty("A", this, "_A");
            dp.DisplayName = Properties.Resources.ConstantAntoine_A;
            dp.Category = "01_Substance";
            dp.isInReport = true;
            dp.Format = "0.######";
            addProperty(dp);

            dp = new CDoubleProperty("B", this, "_B");
            dp.DisplayName = Properties.Resources.ConstantAntoine_B;
            dp.Category = "01_Substance";
            dp.isInReport = true;
            dp.Format = "0.######";
            addProperty(dp);

            dp = new CDoubleProperty("Ca", this, "_Ca");
            dp.DisplayName = Properties.Resources.ConstantAntoine_Ca;
            dp.isInReport = true;
            dp.Category = "01_Substance";
            dp.Format = "0.######";
            addProperty(dp);

            dp = new CDoubleProperty("Cp", this, "_Cp");
            dp.DisplayName = Properties.Resources.CtLiquid;
            dp.Category = "01_Substance";
            // The minimums of 100 for Cp and 10000 for L are enforced through the property editor
            // only. Values assigned through the setters bypass them.
            dp.MinValue = 100;
            dp.MeasureUnit = telrara.Properties.Resources.muJPerKgK;
            dp.isInReport = true;
            addProperty(dp);

            dp = new CDoubleProperty("L", this, "_L");
            dp.DisplayName = Properties.Resources.HeatOfVaporization;
            dp.Category = "01_Substance";
            dp.MinValue = 10000;
            dp.MeasureUnit = telrara.Properties.Resources.muJPerKg;
            dp.isInReport = true; 
            addProperty(dp);

            CIntProperty ip;
            ip = new CIntProperty("SensitivityClass", this, "_SensitivityClass");
            ip.DisplayName = Properties.Resources.SensitivityClass;
            ip.isInReport = true;
            ip.Category = "01_Substance";
            // The editor limits the class to 1 through 4. The field defaults to 1, so its getter
            // does no NaN check.
            ip.MinValue = 1;
            ip.MaxValue = 4;
            addProperty(ip);

            addProperty(new CDoubleProperty("CorrectBeta", this, "_CorrectBeta")
            {
                DisplayName = Properties.Resources.CorrectBeta,
                isInReport = true,
                Category = "01_Substance",
                Format = "0.##",
                MinValue = 0.01,
            });

            // The base list is cleared and refilled, so a liquid offers exactly these five
            // methods. Each item's value is the enum integer that CalcEfMethod casts back.
            var CalcEfMethodProperty = getProperty("CalcEfMethod") as CComboBoxProperty;
            CalcEfMethodProperty.Items.Clear();
 
            CalcEfMethodProperty.Items.Add(ECalcEfMethod.ceGasoline.ToLocalizedString(), (int)ECalcEfMethod.ceGasoline); 
            CalcEfMethodProperty.Items.Add(ECalcEfMethod.ceDiesel.ToLocalizedString(), (int)ECalcEfMethod.ceDiesel); 
            CalcEfMethodProperty.Items.Add(ECalcEfMethod.ceLiquid.ToLocalizedString(), (int)ECalcEfMethod.ceLiquid); 
            CalcEfMethodProperty.Items.Add(ECalcEfMethod.ceOil.ToLocalizedString(), (int)ECalcEfMethod.ceOil);
            CalcEfMethodProperty.Items.Add(ECalcEfMethod.ceManual.ToLocalizedString(), (int)ECalcEfMethod.ceManual);

            CComboBoxProperty VaporPressureFormulaTypeProperty;
            VaporPressureFormulaTypeProperty = new CComboBoxProperty("VaporPressureFormulaType", this, "_VaporPressureFormulaType");
            VaporPressureFormulaTypeProperty.DisplayName = Properties.Resources.VaporPressureFormulaType;
            VaporPressureFormulaTypeProperty.Category = "01_Substance";
            VaporPressureFormulaTypeProperty.Items.Add(EVaporPressureFormulaType.vpAntione.ToLocalizedString(), (int)EVaporPressureFormulaType.vpAntione);
            VaporPressureFormulaTypeProperty.Items.Add(EVaporPressureFormulaType.vpSuchkov.ToLocalizedString(), (int)EVaporPressureFormulaType.vpSuchkov);
            VaporPressureFormulaTypeProperty.Items.Add(EVaporPressureFormulaType.vpUser.ToLocalizedString(), (int)EVaporPressureFormulaType.vpUser);
            // Switching formulas re-runs UpdatePropertiesCondition, which toggles the A/B/Ca and
            // Pn inputs. A user switch is also broadcast.
            VaporPressureFormulaTypeProperty.OnChange = (object _) => { UpdatePropertiesCondition(); };
            VaporPressureFormulaTypeProperty.OnChangedByUser = (object _) => { telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this); };
            addProperty(VaporPressureFormulaTypeProperty);

            CDoubleProperty dPn;
            dPn = new CDoubleProperty("Pn", this, "_Pn");
            dPn.DisplayName = Properties.Resources.VaporPressure;
            dPn.ToolTip = Properties.Resources.VaporPressureToolTip;
            dPn.Category = "01_Substance";
            dPn.Format = "0.###";
            dPn.MinValue = 0;
            dPn.MeasureUnit = telrara.Properties.Resources.mukPa;
            // Starts hidden because the default formula is Antoine. UpdatePropertiesCondition
            // shows it only for vpUser.
            dPn.IsVisible = false;
            dPn.isInReport = true;
            addProperty(dPn);
        }
        public string ImageName
        {
            get
            {
                return "Liquid.png";
            }
        }
        #region Свойства
        /// <summary>
        /// Молярная масса, кг/кмоль
        /// </summary>
        protected double _M = Double.NaN;
        public double M
        {
            get
            {
                UseProperty("Mmolar"); CheckProperty("Mmolar");
                return _M;
            }
            set
            {
                _M = value;
            }
        }

        protected double _Clow = Double.NaN;
        public double Clow
        {
            get
            {
                UseProperty("Clow"); CheckProperty("Clow");
                return _Clow;
            }
            set
            {
                _Clow = value;
            }
        }

        /// <summary>
        /// Goes through the checked M getter, so this throws while molar mass is unset. For
        /// example, M = 100 at t = 0 gives 100 / 22.413 ≈ 4.46.
        /// </summary>
        public double getRo_vapor(double t)
        {
            return M / (22.413*(1 + 0.00367 * t));
        }

        protected double _Tvsp = Double.NaN;
        public double Tvsp
        {
            get
            {
                UseProperty("Tvsp"); CheckProperty("Tvsp");
                return _Tvsp;
            }
            set
            {
                _Tvsp = value;
            }
        }

        protected double _Tkip = Double.NaN;
        public double Tkip
        {
            get
            {
                UseProperty("Tkip"); CheckProperty("Tkip");
                return _Tkip;
            }
            set
            {
                _Tkip = value;
            }
        }

        protected double _Ro_liquid = Double.NaN;
        public double Ro_liquid
        {
            get
            {
                UseProperty("Ro_liquid"); CheckProperty("Ro_liquid");
                return _Ro_liquid;
            }
            set
            {
                _Ro_liquid = value;
            }
        }

        /// <summary>
        /// Постоянная уравнения Антуана, безразмерная
        /// </summary>
        protected double _A = Double.NaN;
        public double A
        {
            get
            {
                UseProperty("A"); CheckProperty("A");
                return _A;
            }
            set
            {
                _A = value;
            }
        }

        /// <summary>
        /// Постоянная уравнения Антуана, °С
        /// </summary>
        protected double _B = Double.NaN;
        public double B
        {
            get
            {
                UseProperty("B"); CheckProperty("B");
                return _B;
            }
            set
            {
                _B = value;
            }
        }

        /// <summary>
        /// Постоянная уравнения Антуана, °С
        /// </summary>
        protected double _Ca = Double.NaN;
        public double Ca
        {
            get
            {
                UseProperty("Ca"); CheckProperty("Ca");
                return _Ca;
            }
            set
            {
                _Ca = value;
            }
        }

        /// <summary>
        /// Удельная теплоемкость жидкости, Дж/кг·°C
        /// </summary>
        protected double _Cp = Double.NaN;
        public double Cp
        {
            get
            {
                UseProperty("Cp"); CheckProperty("Cp");
                return _Cp;
            }
            set
            {
                _Cp = value;
            }
        }

        protected double _L = Double.NaN;
        public double L
        {
            get
            {
                UseProperty("L"); CheckProperty("L");
                return _L;
            }
            set
            {
                _L = value;
            }
        }
        /// <summary>
        /// Класс чувствительности
        /// </summary>
        protected int _SensitivityClass = 1;
        public int SensitivityClass
        {
            get
            {
                UseProperty("SensitivityClass");
                return _SensitivityClass;
            }
            set { _SensitivityClass = value; }
        }

        /// <summary>
        /// Поправочный коэффициент для превышения давления насыщенных паров
        /// </summary>
        protected double _CorrectBeta = Double.NaN;
        public double CorrectBeta
        {
            get
            {
                UseProperty("CorrectBeta"); CheckProperty("CorrectBeta");
                return _CorrectBeta;
            }
            set { _CorrectBeta = value; }
        }
        /// <summary>
        /// Давление насыщеных паров по формуле Антуана
        /// </summary>
        /// <param name="t">Температура жидкости, ОС</param>
        /// <returns>Давление в кПа</returns>
        protected double Pn_Antoine(double t, StringBuilder log = null)
        {
            // Reads A, B and Ca through their checked getters, so any of them still NaN throws.
            // For example, A = 6, B = 1000, Ca = 200, t = 20 gives 10^(6 − 1000/220) = 10^1.4545 ≈
            // 28.5 kPa.
            double Pn = Math.Pow(10, A - B / (t + Ca));
            if (log != null)
            {
                // The log is only appended to. The caller owns the StringBuilder, and passing null
                // skips all text generation.
                var strPn = $"{CLatexExtentions.ToStringExToLatex(Pn, "0.###")}~\\text{{{telrara.Properties.Resources.mukPa}}}";

                LatexExtentions.AddParagraph(log, String.Format("Давление насыщенных паров при температуре ${0}~\\text{{{1}}}$ составляет:", t, telrara.Properties.Resources.muDegree));
                LatexExtentions.AddEquation(log, $"P_\\text{{Н}} = 10^{{\\left( A - \\frac{{B}}{{t + Ca}} \\right)}} = 10^{{\\left( {A} - \\frac{{{B}}}{{{t} + {Ca}}} \\right)}} = {strPn}.");
            }
            return Pn;
        }

        /// <summary>
        /// Давление насыщеных паров по формуле Сучкова (формула РД приводится в метанольном эквиваленте)
        /// </summary>
        /// <param name="t">Температура жидкости, ОС</param>
        /// <returns>Давление в кПа</returns>
        protected double Pn_Suchkov(double t, StringBuilder log = null)
        {
            // Depends only on flash point and t. For example, t = 20 and Tvsp = 30 give exp(6.908
            // + 0.0443·(20 − 27.72 + 2.055)) = exp(6.657) ≈ 778, divided by 1047 + 224.4 = 1271.4,
            // so about 0.612 kPa.
            double Pn = Math.Exp(6.908 + 0.0443 * (t - 0.924 * Tvsp + 2.055)) / (1047 + 7.48 * Tvsp);
            if (log != null)
            {
                string strPn = $"{CLatexExtentions.ToStringExToLatex(Pn, "0.###")}~\\text{{{telrara.Properties.Resources.mukPa}}}";
                // Negative flash points are wrapped in parentheses so the substituted formula
                // reads, for example, 0,924 · (−5) rather than 0,924 · −5.
                string strTvsp = (Tvsp < 0) ? $"({Tvsp})" : $"{Tvsp}";
                LatexExtentions.AddParagraph(log, String.Format("Давление насыщенных паров при температуре ${0}~\\text{{{1}}}$ составляет:", t, telrara.Properties.Resources.muDegree));
                LatexExtentions.AddEquation(log, $"P_\\text{{Н}} = \\frac{{\\exp \\left[ 6{{,}}908 + 0{{,}}0443 \\left( t - 0{{,}}924 \\cdot t_{{всп.}} + 2{{,}}055 \\right) \\right]}}{{1047 + 7{{,}}48 \\cdot t_{{всп.}}}} =");
                LatexExtentions.AddEquation(log, $"= \\frac{{\\exp \\left[ 6{{,}}908 + 0{{,}}0443 \\left( {t} - 0{{,}}924 \\cdot {strTvsp} + 2{{,}}055 \\right) \\right]}}{{1047 + 7{{,}}48 \\cdot {strTvsp}}} = {strPn}.");
            }
            return Pn;
        }

        /// <summary>
        /// Кинематическая вязкость нефтенных углеводородов
        /// </summary>
        /// <param name="v">Скорость истечения</param>
        /// <param name="t">Температура жидкости</param>
        public double getNu(double v, double t)
        {
            // tt and vv are ascending, so each loop ends on the last grid point not above the
            // input. For t = 25 that gives ti1 = 2 and ti2 = 3 (20 and 30 °C). Below 10 °C both
            // indices stay 0. From 35 °C upward both are 4.
            double[] tt = { 10, 15, 20, 30, 35 };
            int ti1 = 0, ti2 = 0;
            for (int i = 0; i < tt.Length; i++)
            {
                if (t >= tt[i])
                {
                    ti1 = i;
                    ti2 = i + 1 < tt.Length ? i + 1 : i;
                }
            }

            // Velocity is bracketed the same way. For v = 0.3 the bracket is vi1 = 2 and vi2 = 3
            // (0.2 and 0.5).
            double[] vv = { 0, 0.1, 0.2, 0.5, 1 };
            int vi1 = 0, vi2 = 0;
            for (int i = 0; i < vv.Length; i++)
            {
                if (v >= vv[i])
                {
                    vi1 = i;
                    vi2 = i + 1 < vv.Length ? i + 1 : i;
                }
            }

            // Rows follow the velocity grid vv and columns follow the temperature grid tt, so
            // nu[vi, ti] is read row by velocity, column by temperature.
            double[,] nu = {
                             { 1,   1,   1,   1,   1 },
                             { 3, 2.6, 2.4, 1.8, 1.6 },
                             { 4.6, 3.8, 3.5, 2.4, 2.3 },
                             { 6.6, 5.7, 5.4, 3.6, 3.2 },
                             { 10, 8.7, 7.7, 5.6, 4.6 }
                        };

            // First interpolates along velocity in both bracketing temperature columns. For v =
            // 0.3, t = 25 this passes 3.5→5.4 in column 20 °C and 2.4→3.6 in column 30 °C.
            double nui = Utils.Interpolate(v, vv[vi1], vv[vi2], nu[vi1, ti1], nu[vi2, ti1]);
            double nui1 = Utils.Interpolate(v, vv[vi1], vv[vi2], nu[vi1, ti2], nu[vi2, ti2]);

            // Outside the temperature grid the nearer column's velocity result is returned as is.
            // Otherwise the two column results are interpolated by t.
            if (t < tt[ti1]) return nui;
            if (t > tt[ti2]) return nui1;

            return Utils.Interpolate(t, tt[ti1], tt[ti2], nui, nui1);
        }
        /// <summary>
        /// Среднеповерхностная интенсивность теплового излучения пламени, кВт/м2
        /// </summary>
        /// <param name="d">Эффективный диаметр пролива, м</param>
        /// <param name="L">Высота пламени, м</param>
        public double GetEf(double d, double L, StringBuilder log = null)
        {
            double Ef;
            // The method comes from the combobox. The d and L arguments are used only by the
            // formulas that need them.
            switch (CalcEfMethod)
            {
                case ECalcEfMethod.ceGasoline:
                    // Gasoline and diesel pass the diameter into fixed five-point tables over d =
                    // 10 to 50 m. The log then states the table value.
                    Ef = Utils.Interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 60, 47, 35, 28, 25 }, d);
                    AddTableEfToLog(log, d, Ef);
                    break;
                case ECalcEfMethod.ceDiesel:
                    Ef = Utils.Interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 40, 32, 25, 21, 18 }, d);
                    AddTableEfToLog(log, d, Ef);
                    break;
                case ECalcEfMethod.ceLiquid:
                    {
                        // Tends toward 140 for small d and toward 20 for large d. For example, d =
                        // 10 gives e^−1.2 ≈ 0.301, so 140·0.301 + 20·0.699 ≈ 56.2 kW/m2.
                        double expD = Math.Exp(-0.12 * d);
                        Ef = 140 * expD + 20 * (1 - expD);
                        if (log != null)
                        {
                            string strD = CLatexExtentions.ToStringExToLatex(d, "0.#");
                            string strEf = FormatEf(Ef);
                            LatexExtentions.AddParagraph(log, "Среднеповерхностная интенсивность теплового излучения пламени:");
                            LatexExtentions.AddEquation(log, "E_f = 140 \\cdot e^{-0{,}12 \\cdot d} + 20 \\cdot \\left( 1 - e^{-0{,}12 \\cdot d} \\right) =");
                            LatexExtentions.AddEquation(log, $"= 140 \\cdot e^{{-0{{,}}12 \\cdot {strD}}} + 20 \\cdot \\left( 1 - e^{{-0{{,}}12 \\cdot {strD}}} \\right) = {strEf}.");
                        }
                    }
                    break;
                case ECalcEfMethod.ceOil:
                    // Here L is the flame-height parameter, which shadows the heat-of-vaporization
                    // property L. The factor 1000 turns H from MJ/kg into kJ/kg, so the result is
                    // in kW/m2. For example, psi = 0.04, H = 43, L = 20, d = 10 gives 688 / 9 ≈
                    // 76.4.
                    Ef = 0.4 * psi * H * 1000 / (1 + 4 * L / d);
                    if (log != null)
                    {
                        string strL = CLatexExtentions.ToStringExToLatex(L, "0.#");
                        string strD = CLatexExtentions.ToStringExToLatex(d, "0.#");
                        string strEf = FormatEf(Ef);
                        LatexExtentions.AddParagraph(log, "Среднеповерхностная интенсивность теплового излучения пламени:");
                        LatexExtentions.AddEquation(log, "E_f = \\frac{0{,}4 \\cdot m' \\cdot H_{СГ}}{\\left( 1 + 4 \\cdot \\frac{L}{d} \\right)} = \\frac{0{,}4 \\cdot "
                            + CLatexExtentions.Str(this, "psi") + " \\cdot " + CLatexExtentions.Str(this, "H")
                            + $" \\cdot 1000}}{{\\left( 1 + 4 \\cdot \\frac{{{strL}}}{{{strD}}} \\right)}} = {strEf}.");
                    }
                    break;
                case ECalcEfMethod.ceManual:
                    // Manual mode returns the entered Ef and throws while it is still NaN.
                    UseProperty("Ef"); CheckProperty("Ef");
                    Ef = _Ef;
                    break;
                default:
                    // Any method not listed above, including one outside the liquid list, ends in
                    // ArgumentException.
                    throw new ArgumentException();
            }
            return Ef;
        }
        /// <summary>
        /// Formats the value to one decimal place, followed by the localized kW/m2 unit, for use in
        /// the LaTeX text.
        /// </summary>
        private static string FormatEf(double Ef)
        {
            return String.Format("{0:0.#}~\\text{{{1}}}", Ef, telrara.Properties.Resources.mukVattPerM2);
        }
        private static void AddTableEfToLog(StringBuilder log, double d, double Ef)
        {
            // Returns at once when there is no log, so callers can invoke it unconditionally.
            if (log == null)
                return;
            string strD = CLatexExtentions.ToStringExToLatex(d, "0.#");
            LatexExtentions.AddParagraph(log, $"Среднеповерхностная интенсивность теплового излучения пламени принимается по таблице П3.4 [3] и при $d = {strD}$~м составляет ${FormatEf(Ef)}$.");
        }
        #region EvaporatedQuantityProperty
        public EVaporPressureFormulaType VaporPressureFormulaType
        {
            get => (EVaporPressureFormulaType)_VaporPressureFormulaType.Value;
            set => _VaporPressureFormulaType = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        }
        /// <summary>
        /// Давление насыщенных паров
        /// </summary>
        /// <param name="t">Температура жидкости, ОС</param>
        /// <returns>Давление в кПа</returns>
        public double GetPn(double t, StringBuilder log = null)
        {
            // Reads the raw integer, so the result matches the VaporPressureFormulaType getter.
            var EVaporPressureFormulaType = (EVaporPressureFormulaType)_VaporPressureFormulaType.Value;
            switch (EVaporPressureFormulaType)
            {
                case EVaporPressureFormulaType.vpAntione:
                    // The computed pressure is both stored in _Pn and returned. A later switch to
                    // the user formula therefore starts from the last computed value.
                    return _Pn = Pn_Antoine(t, log);
                case EVaporPressureFormulaType.vpSuchkov:
                    return _Pn = Pn_Suchkov(t, log);
                default:
                    // The user branch returns the stored _Pn without a NaN check. That is the
                    // entered value, the last computed one, or 0 on a fresh object.
                    UseProperty("Pn");
                    var strPn = CLatexExtentions.ToStringExToLatex(_Pn, "0.###") + "~\\text{" + telrara.Properties.Resources.mukPa + "}";
                    if (log != null)
                    {
                        LatexExtentions.AddParagraph(log, $"Давление насыщенных паров при температуре ${t}~\\text{{{telrara.Properties.Resources.muDegree}}}$ составляет ${strPn}$.");
                    }
                    return _Pn;
            }
        }
        #endregion
        /// <summary>
        /// Antoine is the default formula, matching the initially hidden Pn input and the visible
        /// A, B and Ca inputs.
        /// </summary>
        protected KeyValuePair<string, int> _VaporPressureFormulaType = new KeyValuePair<string, int>(EVaporPressureFormulaType.vpAntione.ToLocalizedString(), (int)EVaporPressureFormulaType.vpAntione);

        #endregion
        protected CLiquid() { }
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // getProperty results are used directly, so this must run only after initialize has
            // registered A, B, Ca and Pn. Base visibility for Ef is applied afterwards.
            getProperty("A").IsVisible    = VaporPressureFormulaType == EVaporPressureFormulaType.vpAntione;
            getProperty("B").IsVisible    = VaporPressureFormulaType == EVaporPressureFormulaType.vpAntione;
            getProperty("Ca").IsVisible   = VaporPressureFormulaType == EVaporPressureFormulaType.vpAntione;
            getProperty("Pn").IsVisible = VaporPressureFormulaType == EVaporPressureFormulaType.vpUser;

            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}

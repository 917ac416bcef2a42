/*
 * Computes jet-flame length and diameter for a flowing incident and draws a heat-flux curve.
 * CalculateIsolines picks a formula by substance. Hydrogen uses the mass flow and an outlet
 * diameter taken from the incident or from the object. Any other substance uses a coefficient K
 * that depends on whether the gas is compressed. Each result is also written as a LaTeX paragraph
 * to _latex. initialize exposes Lf and Df as read-only properties, and AddSeries scales its axes
 * from HeatFluxValues and plots ChartPoints, so both must hold data before a chart is built.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Calculation;
using zennoren.Objects.Incidents;
using System;
using System.Drawing;
using System.Text;
using zennoren.BaseClasses.LaTeX;


namespace zennoren.Objects.Calculation
{
    /// <summary>
    /// Abstract; its own code sets _Lf, _Df and _K and only reads HeatFluxValues and ChartPoints.
    /// </summary>
    abstract class CBurnerCalcTask : CCalcTask, IBurnerCalcTask
    {
        #region Variables
        /// <summary>
        /// Длина факела
        /// </summary>
        protected double _Lf;

        /// <summary>
        /// Coefficient of the non-hydrogen length formula: 12.5 when the gas is compressed,
        /// otherwise 15. It is left unchanged on the hydrogen path.
        /// </summary>
        protected double _K;

        /// <summary>
        /// Flame diameter, always a fixed fraction of _Lf: 0.17 for hydrogen, 0.15 otherwise.
        /// </summary>
        protected double _Df;

        protected StringBuilder _prReport;

        /// <summary>
        /// Distance/flux table of PointsCount pairs, allocated zeroed at construction. AddSeries
        /// takes the last x as the farthest distance and the first Q as the peak flux, so it
        /// assumes distances ascend.
        /// </summary>
        public (double x, double Q)[] HeatFluxValues { get; protected set; } = new (double, double)[PointsCount];
        #endregion

        #region Settings
        protected const int PointsCount = 16;
        #endregion

        #region Implementations of IObject
        public override void initialize()
        {
            base.initialize();

            // Lf
            CDoubleProperty prop = new CDoubleProperty("Lf", this, "_Lf");
            prop.DisplayName = Properties.Resources.BurnerLength;
            prop.MeasureUnit = telrara.Properties.Resources.muMeter;
            prop.Format = "0.#";
            // Read-only because the value is produced by CalculateIsolines, not entered by the
            // user.
            prop.IsReadOnly = true;
            addProperty(prop);

            // Df
            prop = new CDoubleProperty("Df", this, "_Df");
            prop.DisplayName = Properties.Resources.BurnerDiameter;
            prop.MeasureUnit = telrara.Properties.Resources.muMeter;
            prop.Format = "0.#";
            prop.IsReadOnly = true;
            addProperty(prop);
        }
        #endregion

        #region Implementations of IBurnerCalcTask
        /// <inheritdoc/>
        public double Lf => _Lf;

        /// <inheritdoc/>
        public double Df => _Df;
        #endregion

        #region Calculation and Visualizaion
        protected override void CalculateIsolines()
        {
            // The incident's Qmass is the mass flow G in both formulas, and the substance of its
            // object decides which branch runs.
            IFlowingIncident incident = getObjectCast<IFlowingIncident>();
            IObjectWithSubstance oow = incident.getObjectCast<IObjectWithSubstance>();

            if (oow.Substance is ISingleGas sl && sl.IsHydrogen())
            {
                #region Hydrogen

                double d;

                // The diameter comes from the incident itself for depressurization, and from the
                // object's own size member for destruction. Any other incident or object type
                // throws NotSupportedException.
                if (incident is CDepressurizationIncident di)
                    d = di.d;
                else if (incident is CDestructionIncident)
                {
                    if (oow is IFlexibleConnectionGas fcg)
                        d = fcg.D;
                    else if (oow is CPumperGas pg)
                        d = pg.OutletDiameter;
                    else if (oow is CPipelineGas pl)
                        d = pl.d;
                    else if (oow is CGasStationSection gss)
                        d = gss.GasStation.d;
                    else if (oow is CMagistralGas mg)
                        d = mg.D;
                    else
                        throw new NotSupportedException();
                }
                else
                    throw new NotSupportedException();

                // Example: d = 50 gives dm = 0.05; with Qmass = 2 the product is 0.1, 0.1^0.312 ≈
                // 0.488, so _Lf ≈ 26.3 and _Df = 0.17 · 26.3 ≈ 4.5.
                double dm = d / 1000;
                string dmStr = dm.ToStringExToLatex("0.####");

                _Lf = 54 * Math.Pow(incident.Qmass * dm, 0.312);

                // lfStrF closes the length equation, while lfStr is the Lf text substituted into
                // the diameter equation below.
                this.StrF("Lf", out string lfStr, out string lfStrF);

                _latex.AddParagraph($"Длина факела при струйном горении: $L_F = 54 \\cdot \\left( G \\cdot d_{{hol}} \\right) ^{{0{{,}}312}} = 54 \\cdot \\left( {incident.Str("Qmass")} \\cdot {dmStr} \\right) ^{{0{{,}}312}} = {lfStrF}$.");

                _Df = 0.17 * _Lf;

                _latex.AddParagraph($"Диаметр факела: $D_F = 0{{,}}17 \\cdot L_F = 0{{,}}17 \\cdot {lfStr} = {this.StrF("Df")}$.");

                #endregion
            }
            else
            {
                #region HC

                bool isMagPipe;

                {
                    // K = 12.5 is chosen when a technical apparatus found through oow is
                    // compressed, or when oow itself is an IMagistralGas in compressed state.
                    // getObject can yield null here, which is checked before GasState is read.
                    ITechApparateGas techApparate = oow.getObject<ITechApparateGas>();
                    if (techApparate != null && techApparate.GasState == EGasState.Compressed)
                        isMagPipe = true;
                    else
                        isMagPipe = oow is IMagistralGas magistral && magistral.GasState == EGasState.Compressed;
                }
                if (isMagPipe)
                    _K = 12.5;
                else
                    _K = 15;

                string kStr = _K.ToStringExToLatex("0.#");

                // Example: Qmass = 10 gives 10^0.4 ≈ 2.512, so _Lf ≈ 37.7 with K = 15 or ≈ 31.4
                // with K = 12.5; _Df is then 0.15 of that.
                _Lf = _K * Math.Pow(incident.Qmass, 2.0 / 5.0);

                this.StrF("Lf", out string lfStr, out string lfStrF);

                // The two report lines differ only in whether G is wrapped in parentheses.
                if (isMagPipe)
                    _latex.AddParagraph($"Длина факела при струйном горении: $L_F = K \\cdot G^{{0{{,}}4}} = {kStr} \\cdot \\left( {incident.Str("Qmass")} \\right) ^{{0{{,}}4}} = {lfStrF}$.");
                else
                    _latex.AddParagraph($"Длина факела при струйном горении: $L_F = K \\cdot G^{{0{{,}}4}} = {kStr} \\cdot {incident.Str("Qmass")}^{{0{{,}}4}} = {lfStrF}$.");

                _Df = 0.15 * _Lf;

                _latex.AddParagraph($"Диаметр факела: $D_F = 0{{,}}15 \\cdot L_F = 0{{,}}15 \\cdot {lfStr} = {this.StrF("Df")}$.");

                #endregion
            }
        }
        #endregion

        #region IGraphicEnitity
        /// <inheritdoc/>
        public override string ChartCaption => "Плотность теплового потока";
        /// <inheritdoc/>
        public override string ScreenshotCaption => "Поле величин теплового потока";
        #endregion

        #region ILineChartObject
        /// <inheritdoc/>
        public override void AddSeries(NChartControl nChartControl)
        {
            // Plots ChartPoints as a red line with no data labels and no legend.
            NChart chart = nChartControl.Charts[0];

            // Создание NLineSeries
            NLineSeries lineSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);

            lineSeries.UseXValues = true;

            ChartPoints.ForEach(p => lineSeries.AddDataPoint(new NDataPoint(p.x, p.y)));
            // Turn off data labels.
            lineSeries.DataLabelStyle.Visible = false;
            lineSeries.BorderStyle.Color = Color.Red;
            lineSeries.BorderStyle.Width = (NLength)(new NLength(2.0F, NGraphicsUnit.Point));

            // Настраиваем оси графика

            // Прячем легенду
            nChartControl.Legends[0].Visible = false;

            // Установка названия Назначение оси расстояния и названия основных и промежуточных меток
            var distAxisConfigurator = new NLinearScaleConfigurator();
            distAxisConfigurator.Title.Text = Properties.Resources.DistanceFromIncidentAxisTitle;
            // Установка конфигурации масштаба X оси
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = distAxisConfigurator;
            // The X range runs from 0 to 1.1 times the last tabulated distance, e.g. 44 when that
            // distance is 40. The Y range runs to 1.15 times the first flux value.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 1.1 * HeatFluxValues[PointsCount - 1].x), true, true);

            // Установка названия Назначение оси HeatFlux и названия основных и промежуточных меток
            var HeatFluxAxisConfigurator = chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;
            HeatFluxAxisConfigurator.Title.Text = Properties.Resources.HeatFluxValuesAxisTitle;
            // Установка конфигурации масштаба Y оси
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 1.15 * HeatFluxValues[0].Q), true, true);
        }
        #endregion

        #region Cloning
        public override object cloneSelf()
        {
            CBurnerCalcTask clone = base.cloneSelf() as CBurnerCalcTask;

            // _K and the HeatFluxValues reference are copied onto the clone. The array itself is
            // shared, so writes to its entries from either object show in both.
            clone._K = _K;
            clone.HeatFluxValues = HeatFluxValues;

            return clone;
        }
        #endregion
    }
}

/*
 * Computes the flash-fire hazard zone of a flowing incident as a radius R and a height Z, writes
 * each formula into the LaTeX report, and turns the result into mesh values, a chart profile and
 * report table rows. PrepareCalculationPoints runs CalculateIsolines first, so R is known before
 * it builds the ring of mesh points at R − 0.5 around the release. CalculateThis then gives every
 * distance supplied by the flash event the value Z inside R and 0 outside. CreateFieldPoints,
 * AddSeries and GenerateReport read the _R, _Z, ChartPoints and OFPValuesInPoints state left by
 * those two steps.
 */
using devDept.Geometry;
using LaTeX;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using zennoren;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.TreeEvents;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Calculation
{
	[telrara.Project.NotSerializingClass()]
	class CFlashCalcTask : CCalcTask, IFlashCalcTask
	{
		/// <summary>
		/// Zone radius in meters, or the flame length in the jet case; NaN until CalculateIsolines
		/// sets it.
		/// </summary>
		private double _R;
		/// <summary>
		/// Zone height in meters, or the flame diameter 0.15·R in the jet case; NaN until
		/// CalculateIsolines sets it.
		/// </summary>
		private double _Z;

		#region CObject Members

		public override void initialize()
		{
			base.initialize();

			// The property names R and Z match the nameof(R) and nameof(Z) strings passed to
			// CLatexExtentions.StrF in the report text; both properties are bound to the private
			// fields by name and kept hidden.
			telrara.Objects.CDoubleProperty pR = new telrara.Objects.CDoubleProperty("R", this, "_R");
			pR.MeasureUnit = telrara.Properties.Resources.muMeter;
			pR.Format = "0.#";
			pR.IsVisible = false;
			addProperty(pR);
			telrara.Objects.CDoubleProperty pZ = new telrara.Objects.CDoubleProperty("Z", this, "_Z");
			pZ.MeasureUnit = telrara.Properties.Resources.muMeter;
			pZ.Format = "0.##";
			pZ.IsVisible = false;
			addProperty(pZ);
		}

		#endregion CObject Members

		#region CCalcTask Members

		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
            // This has to run first, because the point rings below use _R, which is NaN before
            // this call.
            CalculateIsolines();

            if (telrara.Buses.ParameterBus.getParameter<bool>("CalculationFast", false))
            {
                //В режиме быстрого расчета вычисляем только в точках зоны свидетеля
                _model.getFirstObject<IFactory>().getDirectChildCast<IZonesManager>().GetAllChildsCast<IZone>().ForEach(z => PointsForEntity.UnionWith(z.CalcPoints));                                    
            }   
            else
            {
                var flashEvent = this.getObjectCast<CFlashEvent>();
                // Point incidents get a circle around the flash event's start point, and linear
                // incidents get an offset contour along the substance object's polyline vertices.
                // Both use R − 0.5, so R = 60.6 places the points 60.1 m out.
                if (!(flashEvent.getObject<IIncident>() is ILinearIncident oi))
                    Utils.GetCirclePolygon(flashEvent.InitPoint, _R - 0.5).Points.ToList()
                    .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                else
                    Utils.GetOffsetPolygonPoints((this.getObject<IObjectWithSubstance>() as IPolylineObject).Vertices, false, _R - 0.5).ToList()
                        .ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
            }

            // The danger child is created before PrepareCalculationPointsOfChilds runs over this
            // object's children.
            Utils.CreateObject("CFlashDanger", this);
            await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
		}

		protected override void CalculateThis()
		{
			// Step profile for the chart: height Z from the source out to R, a vertical drop to 0
			// at R, then zero out to 2R. For example, R = 60.6 and Z = 2.0 give (0,2), (60.6,2),
			// (60.6,0), (121.2,0).
			ChartPoints = new List<(double x, double y)>
			{
				(0.0, _Z),
				(_R, _Z),
                (_R, 0.0),
				(_R * 2, 0.0)
			};
            // For each initial point, every distance becomes Z when it is within R (inclusive) and
            // 0 otherwise, keeping list order. CreateFieldPoints later reads these lists by
            // mesh-point index.
            OFPValuesInPoints = this.getObjectCast<CFlashEvent>()
                                .DistancesFromInitPoint
                                .ToDictionary(
                                initpoint => initpoint.Key,
                                initpoint => initpoint.Value.ConvertAll(distance => distance <= _R ? _Z : 0.0));

            GenerateReport();
		}

		public override void CreateFieldPoints()
		{
			List<System.Drawing.Point> calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;

			// Each entity point becomes a 3D point whose height is the largest value over all
			// initial points, so a mesh point inside any one zone gets Z. Select is lazy, so the
			// lambda runs when AddRange enumerates it.
			IEnumerable<Point3D> points = PointsForEntity
				.Select(i =>
				{
					System.Drawing.Point cp = calcMeshPoints[i];
					double value = OFPValuesInPoints.Max(item =>  item.Value[i]);
					return new Point3D(cp.X, cp.Y, value);
				});

			// The legend prints Z for every level, because the field holds only Z and 0; it starts
			// hidden.
			ZennoRenLegend legend = new ZennoRenLegend
			{
				Title = Resources.FlashZTitle,
				Subtitle = telrara.Properties.Resources.muMeter,
				LegendRanges_key = "FlashLegendRanges",
				LevelToStringConverter = level => string.Format("{0:0.##}", this._Z),
				IsSmooth_key = "IsFlashLegendSmooth",
                Visible = false
			};

			FieldPoints.AddRange(points);
			FieldPoints.Legend = legend;
			FieldPoints.UpdateEntities();
		}

		#endregion CCalcTask Members

		#region CFlashCalcTask Members

		/// <summary>
		/// Calculates radius and height of the flammable zone in meters
		/// </summary>
		protected override void CalculateIsolines()
		{
			// Resetting to NaN means a substance that is an IVapor but neither ILiquid nor IGas
			// leaves both values NaN rather than keeping results from an earlier run.
			this._R = this._Z = double.NaN;
            CFlowingIncident incident = getObjectCast<CFlowingIncident>();

            IObjectWithSubstance os = incident.getObjectCast<IObjectWithSubstance>();
            CFactory factory = _model.getFirstObject<CFactory>();
			// Only vapor-forming substances are handled; any other substance throws
			// NotSupportedException.
			IVapor vapor = os.Substance as IVapor ?? throw new NotSupportedException();

			if (vapor is ILiquid liquid)
			{
				double rhoVapor = liquid.getRo_vapor(factory.T); // плотность паров               
                string rhoVaporStr = rhoVapor.ToStringExToLatex("0.###"); //плотность пара строкой
                string rhoVaporStrLong = rhoVaporStr + "~\\text{" + telrara.Properties.Resources.muKgPerM3 + "}";

				// R = 7.8·(m/(ρ·C))^0.33. For example, a ratio of 500 gives 500^0.33 ≈ 7.77, so R
				// ≈ 60.6 m.
				this._R = 7.8 * Math.Pow(incident.m_vapor / rhoVapor / liquid.Clow, 0.33);
                _latex.AddParagraph($"Плотность паров ЛВЖ при расчетной температуре ${CLatexExtentions.StrF(factory, "T")}$ составляет $\\rho_{{п}} = {rhoVaporStrLong}$.");
                _latex.AddParagraph("Радиус зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени (далее - НКПР), составляет:");
                _latex.AddEquation($@"R_{{НКПР}} = 7{{,}}8 \cdot {{\left( \frac{{m_{{п}}}}{{\rho_{{п}} \cdot C_{{НКПР}}}} \right)}}^{{0{{,}}33}} 
                    = 7{{,}}8 \cdot {{\left( \frac{{{CLatexExtentions.Str(incident, nameof(incident.m_vapor))}}}{{{rhoVaporStr} \cdot {CLatexExtentions.Str(liquid, nameof(liquid.Clow))}}} \right)}}^{{0{{,}}33}} 
                    = {CLatexExtentions.StrF(this, nameof(R))}.");

                //Если зона меньше пролива, принимаем ее радиус равным радиусу пролива
                double spilSize = Math.Sqrt(incident.FlowingSquare / Math.PI /*S*/);
				// R is raised to the effective spill radius √(S/π). For example, S = 314 m² gives
				// 10 m, so a computed 8 m zone becomes 10 m and the report text is reprinted with
				// the new value.
				if (this._R < spilSize)
				{
                    this._R = spilSize;
                    _latex.AddParagraph($"В случае, когда $R_{{НКПР}}$ меньше габаритных размеров пролива, – он принимается равным габаритному размеру (эффективному радиусу) пролива: $R_{{НКПР}} = {CLatexExtentions.StrF(this, nameof(R))}$.");
                }

                _latex.AddParagraph($"Высота зоны:");
				// Z comes from the mass term, as the equation prints it, also when R was raised
				// to the spill radius; e.g. X = 500 gives 0.26·500^0.33 ≈ 2.0 m.
				this._Z = 0.26 * Math.Pow(incident.m_vapor / rhoVapor / liquid.Clow, 0.33);
                _latex.AddEquation($@"Z_{{НКПР}} = 0{{,}}26 \cdot {{\left( \frac{{m_{{п}}}}{{\rho_{{п}} \cdot C_{{НКПР}}}} \right)}}^{{0{{,}}33}} 
                    = 0{{,}}26 \cdot {{\left( \frac{{{CLatexExtentions.Str(incident, nameof(incident.m_vapor))}}}{{{rhoVaporStr} \cdot {CLatexExtentions.Str(liquid, nameof(liquid.Clow))}}} \right)}}^{{0{{,}}33}} 
                    = {CLatexExtentions.StrF(this, nameof(Z))}.");
            }
            else if (vapor is IGas gas)
			{
                // Jet releases use the flame length in place of the concentration formula.
                if (IsItBurner())
                {
                    _latex.AddParagraph("Область возможного воздействия пожара-вспышки при струйном истечении совпадает с областью воздействия факела " +
                                        "(30° сектор, ограниченный радиусом, равным $L_F$).");

                    // K is 12.5 for liquefied gas and 15 for any other gas state.
                    double K = os.getObjectCast<ITechApparateGas>().GasState == EGasState.Liquified ? 12.5 : 15;
                    string KStr = K.ToStringExToLatex("0.#");

                    // R = K·G^0.4. For example, G = 10 kg/s with K = 15 gives 10^0.4 ≈ 2.51, so R
                    // ≈ 37.7 m.
                    this._R = K * Math.Pow(incident.Qmass, 0.4);
                    // strVal closes the flame-length sentence, and strAll is reused inside the
                    // diameter formula below.
                    CLatexExtentions.StrF(this, nameof(R), out string strAll, out string strVal);
                    if (os.getObjectCast<ITechApparateGas>().GasState == EGasState.Liquified)
                    {
                        _latex.AddParagraph($"Длина факела при струйном горении: " +
                            $"$L_F = K \\cdot G^{{0{{,}}4}} = {KStr} \\cdot \\left( {CLatexExtentions.Str(incident, nameof(incident.Qmass))} \\right) ^{{0{{,}}4}} = {strVal}$.");
                    }
                    else
                        _latex.AddParagraph($"Длина факела при струйном горении: $L_F = K \\cdot G^{{0{{,}}4}} = {KStr} \\cdot {CLatexExtentions.Str(incident, nameof(incident.Qmass))}^{{0{{,}}4}} = {strVal}$.");

                    // Here Z is the flame diameter, 0.15·R, so R = 37.7 gives about 5.7 m.
                    this._Z = 0.15 * this._R;
                    _latex.AddParagraph($"Диаметр факела: $D_F = 0{{,}}15 \\cdot L_F = 0{{,}}15 \\cdot {strAll} = {CLatexExtentions.StrF(this, nameof(Z))}$.");
                }
                else
                {
                    double t;
                    // Gas density uses the apparatus temperature when the substance object is a
                    // gas tech apparatus, and the factory temperature otherwise.
                    if (os.getObjectCast<ITechApparateGas>() is ITechApparateGas tag)
                        t = tag.t;
                    else
                        t = factory.T;

                    double rhoGas;
                    string temperatureStr;
                    string addLatex;

                    // getRo_gas also returns the temperature text that fills the equation
                    // denominator and extra LaTeX, which is appended before the radius text.
                    rhoGas = gas.getRo_gas(t, out temperatureStr, out addLatex);
                    _latex.Append(addLatex);

                    this._R = 7.8 * Math.Pow(incident.m_vapor / rhoGas / gas.Clow, 0.33);
                    _latex.AddParagraph("Радиус зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени (далее - НКПР), составляет:");
                    _latex.AddEquation($@"R_{{НКПР}} = 7{{,}}8 \cdot {{\left( \frac{{m_{{г}}}}{{\rho_{{г}} \cdot C_{{НКПР}}}} \right)}}^{{0{{,}}33}} 
                        = 7{{,}}8 \cdot {{\left( \frac{{{CLatexExtentions.Str(incident, nameof(incident.m_vapor))}}}{{{temperatureStr} \cdot {CLatexExtentions.Str(gas, nameof(gas.Clow))}}} \right)}}^{{0{{,}}33}} 
                        = {CLatexExtentions.StrF(this, nameof(R))}.");

                    //Если зона меньше пролива, принимаем ее радиус равным радиусу пролива
                    double spilSize = Math.Sqrt(incident.FlowingSquare / Math.PI /*S*/);
                    // This is the same spill-radius floor as in the liquid branch, so a zone
                    // smaller than the spill takes √(S/π).
                    if (_R < spilSize)
                    {
                        _R = spilSize;
                        _latex.AddParagraph($"В случае, когда $R_{{НКПР}}$ меньше габаритных размеров пролива, – он принимается равным габаритному размеру (эффективному радиусу) пролива: $R_{{НКПР}} = {CLatexExtentions.StrF(this, nameof(R))}$.");
                    }

                    _latex.AddParagraph($"Высота зоны:");
                    // From the mass term, as in the liquid branch.
                    this._Z = 0.26 * Math.Pow(incident.m_vapor / rhoGas / gas.Clow, 0.33);
                    _latex.AddEquation($@"Z_{{НКПР}} = 0{{,}}26 \cdot {{\left( \frac{{m_{{г}}}}{{\rho_{{г}} \cdot C_{{НКПР}}}} \right)}}^{{0{{,}}33}} 
                        = 0{{,}}26 \cdot {{\left( \frac{{{CLatexExtentions.Str(incident, nameof(incident.m_vapor))}}}{{{temperatureStr} \cdot {CLatexExtentions.Str(gas, nameof(gas.Clow))}}} \right)}}^{{0{{,}}33}} 
                        = {CLatexExtentions.StrF(this, nameof(Z))}.");
                }
			}
        }

        public bool IsItBurner()
        {
            IIncident ic = getObject<IIncident>();
            IObjectWithSubstance os = ic.getObject<IObjectWithSubstance>();
            // Jet cases are a gas tech apparatus with a depressurization incident, or any gas
            // pipeline, flexible gas connection or fuel station section regardless of incident
            // type. The result selects the flame-length branch and drops the 1.2·R figure from the
            // report.
            return (os is ITechApparateGas && ic is IDepressurizationIncident) || os is IPipelineGas || os is IFlexibleConnectionGas || os is IFuelStationSection;
        }

        #endregion CFlashCalcTask Members

        #region Generating Report

        /// <summary>
        /// Создать и сгенерировать отчет.
        /// </summary>
        protected override void GenerateReport()
        {
            // Nothing is reported unless the factory has a results manager with at least one
            // parametric result.
            if (_model.getFirstObject<CFactory>().getDirectChildCast<IResultsManager>() is IResultsManager rm)
            {
                var parResults = rm.getChildsCast<IParametricResult>();
                if (parResults.Any())
                {
                    IDangerEvent danger = getObjectCast<IDangerEvent>();
                    var incident = danger.getObjectCast<CFlowingIncident>();
                    // The apparatus is taken as the incident's parent, and its id selects which
                    // parametric results receive an entry.
                    IObjectWithSubstance apparate = incident.getParent() as IObjectWithSubstance;
                    foreach (var parResult in parResults)
                    {
                        // Only parametric results that list this apparatus id get a table entry
                        // and a section.
                        if (parResult.ApparatesToGenerateReports.ContainsKey(apparate.getId()))
                        {
                            var sb = new StringBuilder();

                            string caption = $"{apparate.Name.ToLatexValidString()}. {incident.Name.ToLatexValidString()}. {danger.Name.ToLatexValidString()}";

                            using (new CLatexSubSubSection(sb, caption))
                            {
                                // The table text is R rounded to 0.1 m, plus 1.2·R in parentheses
                                // for non-jet cases. For example, R = 60.6 gives "60.6~м
                                // (72.7~м)".
                                string report = $"{_R:0.#}~м";
                                if (!IsItBurner())
                                {
                                    report += $" ({1.2 * _R:0.#}~м)";
                                }
                                TableContentForParametricResults.Add(parResult, report);
                                // TryAdd keeps the first builder stored for this danger event in
                                // that result.
                                parResult.DangerEventsReports.TryAdd(danger, sb);
                            }
                        }
                    }
                }
            }
        }

        #endregion Generating Report

        #region Properties

        public double R => _R;
        public double Z => _Z;

        #endregion

        #region Results

        /// <summary>
        /// Chart and screenshot captions for the result views.
        /// </summary>
        public override string ChartCaption => "Размеры взрывоопасной зоны";

        public override string ScreenshotCaption => "Расположение взрывоопасной зоны";

        public override void AddSeries(NChartControl nChartControl)
        {
            NChart chart = nChartControl.Charts[0];

            NLineSeries flashSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            flashSeries.UseXValues = true;
            // The series plots the step profile built in CalculateThis, so ChartPoints must be set
            // before this call.
            ChartPoints.ForEach(p => flashSeries.AddDataPoint(new NDataPoint(p.x, p.y)));
            flashSeries.DataLabelStyle.Visible = false;
            flashSeries.BorderStyle.Color = Color.Red;
            flashSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);

            //Скрываем легенду
            nChartControl.Legends[0].Visible = false;


            //Устанавливаем заголовок и диапазон по оси X
            var linearX = new NLinearScaleConfigurator();
            linearX.Title.Text = Resources.DistanceFromIncidentAxisTitle;
            chart.Axis(StandardAxis.BottomX).ScaleConfigurator = linearX;
            // The X view is fixed at 0–100 m whatever R is.
            chart.Axis(StandardAxis.BottomX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            //Устанавливаем заголовок и диапазон по оси Y
            chart.Axis(StandardAxis.LeftY).ScaleConfigurator.Title.Text = Resources.FlashZAxisTitle;
            // Y spans 0 to Z rounded up, so Z = 2.02 gives 0–3.
            chart.Axis(StandardAxis.LeftY).View = new NRangeAxisView(new NRange1DD(0, Math.Ceiling(_Z)), true, true);
        }
        #endregion Results
    }
}

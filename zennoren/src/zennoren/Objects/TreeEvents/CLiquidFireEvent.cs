/*
 * Describes a liquid fire event in the event tree. It regenerates a single calculation task as its
 * child. After the children are calculated, it combines that task's per-wind danger values with
 * per-wind conditional probabilities and _Q into a risk value for each mesh point. It also fills a
 * chart control with either the task's heat-flux curves or the danger curves, chosen by
 * ActiveChart, which the user switches through a combo box. GenerateCalcTasks must have created
 * the CLiquidFireCalcTask child, holding a CLiquidFireDanger, before CalculateAfterChilds or the
 * chart methods run, since they expect both to exist.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Data;
using telrara.Executors;
using telrara.Objects;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.Dom;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects.Calculation;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace zennoren.Objects.TreeEvents
{
    public class CLiquidFireEvent : CTreeEvent, IDangerEvent
    {
        public override string getDefaultName()
        {
            return Resources.LiquidFire;
        }
        public override string ImageName => "LiquidFireEvent.png";

        /// <summary>
        /// Выбранный график
        /// </summary>
        protected KeyValuePair<string, int> _ActiveChart = new KeyValuePair<string, int>(EWindGeneralChartType.OFP.ToLocalizedString(), (int)EWindGeneralChartType.OFP);

        public override void initialize()
        {
            base.initialize();

            // The selector is bound to _ActiveChart by field name and offers exactly the two chart
            // kinds added below, starting on OFP.
            var currentChart = new CComboBoxProperty("ActiveChart", this, nameof(_ActiveChart))
            {
                DisplayName = Resources.WindGeneralChart,
                Category = "20_Calc",
                // Сделано, чтобы помешать Eyeshot раскрыть свойство с комбобоксом
                WidthEditField = 150
            };
            currentChart.Items.Add(EWindGeneralChartType.OFP.ToLocalizedString(), (int)EWindGeneralChartType.OFP);
            currentChart.Items.Add(EWindGeneralChartType.Danger.ToLocalizedString(), (int)EWindGeneralChartType.Danger);
            // Any change in the selection broadcasts ObjectPropertyChanged for this object on the
            // message bus.
            currentChart.setOnChange(obj => MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this));

            addProperty(currentChart);
        }

        public int ActiveChart
        {
            get => _ActiveChart.Value;
            // The setter rebuilds the pair from the int so the stored label always follows the
            // value.
            set => _ActiveChart = new KeyValuePair<string, int>(((EWindGeneralChartType)value).ToLocalizedString(), value);
        }

        /// <summary>
        /// Passed to Utils.CreateObject in GenerateCalcTasks; overriding it changes which child is
        /// created.
        /// </summary>
        protected virtual string AssociatedCalcTaskName => "CLiquidFireCalcTask";

        protected override void GenerateCalcTasks()
        {
            // Change notifications stay off while the old children are removed and the new task is
            // created, then are turned back on.
            IsChangeNotificationEnabled = false;

            // All current children go in one delete query whose parameters suppress the
            // confirmation dialog and cursor change and set IsLockUndo.
            if (getChildCount() > 0)
            {
                //удалим ОФП из дерева
                CQuery pForm = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                pForm.setParameter("IsShowQueryDialog", false);
                pForm.setParameter("IsChangeCursorAfterDeleting", false);
                pForm.setParameter("Objects", getChildsCast<IObject>());
                pForm.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(pForm);
            }

            Utils.CreateObject(AssociatedCalcTaskName, this, Resources.OFP);

            IsChangeNotificationEnabled = true;
        }

        protected override void CalculateAfterChilds()
        {
            var calcTask = getChildCast<CLiquidFireCalcTask>();
            var danger = calcTask.getChildCast<CLiquidFireDanger>();

            // Risk at point i is the sum over wind values w of danger[w][i] × conditional
            // probability of w × _Q. Example: two winds with probabilities 0.6 and 0.4, danger 0.1
            // and 0.05 at a point, _Q = 1e-4 gives (0.06 + 0.02) × 1e-4 = 8e-6. The point count
            // comes from the first wind's list, so at least one wind must exist, every list must
            // be that long, and every wind key of ConditionalProbabilitiesByWind must be present
            // in DangerValuesInPointsByWind.
            RiskValuesInPoints = Enumerable.Range(0, danger.DangerValuesInPointsByWind.First().Value.Count)
                .Select(point => calcTask.ConditionalProbabilitiesByWind.Sum(item =>
                    danger.DangerValuesInPointsByWind[item.Key][point] * item.Value * _Q
                    )).ToList();

            var p = _model.getFirstObject<CFactory>().CalcMesh.Points;

            // PointsForEntity is replaced by the union of the per-wind point sets, so a point
            // covered under any wind appears once.
            PointsForEntity = new HashSet<int>();
            foreach (var set in danger.PointsForEntityByWind.Values)
            {
                PointsForEntity.UnionWith(set);
            }
        }

        /// <summary>
        /// OFP draws the calculation task's curves; any other ActiveChart value draws the danger
        /// curves.
        /// </summary>
        public void AddSeries(NChartControl nChartControl)
        {
            if (ActiveChart == (int)EWindGeneralChartType.OFP)
            {
                AddCalcTasksSeries(nChartControl);
            }
            else
            {
                AddDangersSeries(nChartControl);
            }
        }

        /// <summary>
        /// Adds one line series per wind value of the task's ChartPointsByWind to the first chart,
        /// then sets the axes and a paint callback.
        /// </summary>
        public void AddCalcTasksSeries(NChartControl nChartControl)
        {
            var calcTask = getChildCast<CLiquidFireCalcTask>();
            var chart = nChartControl.Charts[0];
            var colors = new Color[]
            {
                Color.Orange,
                Color.Blue,
                Color.BlueViolet,
                Color.Aqua,
                Color.Green,
                Color.BurlyWood,
                Color.DarkRed,
                Color.Fuchsia,
                Color.Red,
            };
            var index = 0;
            // values is a deferred, ascending query, so wind 0 comes first when present, and the
            // query is enumerated again by Max further down.
            var values = calcTask.ChartPointsByWind.Select(item => item.Key).OrderBy(wv => wv);
            foreach (var wind in values)
            {
                // Wind 0 is the windless case: it gets the localized windless name, a custom line
                // pattern and a 3-point width instead of 2, and continue skips the regular series
                // code.
                if (wind == 0)
                {
                    var windlessSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
                    windlessSeries.Name = Resources.Windless;
                    windlessSeries.UseXValues = true;
                    calcTask.ChartPointsByWind[wind].ForEach(p => windlessSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
                    windlessSeries.DataLabelStyle.Visible = false;
                    windlessSeries.BorderStyle.Color = colors[index++];
                    // линия толще, чтобы контрастнее получалось
                    windlessSeries.BorderStyle.Pattern = (LinePattern)0xFF00;
                    windlessSeries.BorderStyle.Width = new NLength(3, NGraphicsUnit.Point);
                    continue;
                }

                var windSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
                // Other winds are labelled with their speed in m/s, for example "3 м/с".
                windSeries.Name = $"{wind} м/с";
                windSeries.UseXValues = true;
                calcTask.ChartPointsByWind[wind].ForEach(p => windSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
                windSeries.DataLabelStyle.Visible = false;
                // Colors are taken in order from the nine-entry array, one per series, shared with
                // the windless line.
                windSeries.BorderStyle.Color = colors[index++];
                windSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);
            }

            nChartControl.Legends[0].Visible = true;

            var rangeScaleConfigurator = new NLinearScaleConfigurator
            {
                Title = { Text = Resources.DistanceFromBorderAxisTitle }
            };
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = rangeScaleConfigurator;
            // Both axes get a 0 to 100 view range.
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.Title.Text = Resources.HeatFluxValuesAxisTitle;
            chart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            // The paint callback marks values on the curve of the highest wind, at the MaxLevel of
            // each FireLegendRanges entry from ConfigBus, with
            // LegendDefaultSettings.FireLegendRanges passed as the default.
            var maxWindOnChart = values.Max();
            nChartControl.Charts[0].PaintCallback = new ZennorenNevronPaintCallback(nChartControl, telrara.Properties.Resources.mukVattPerM2)
            {
                DrawingValues = Utils.GetValuesPointsOnSeries(calcTask.ChartPointsByWind[maxWindOnChart],
                ((List<LegendRange>)ConfigBus.getParameter("FireLegendRanges", LegendDefaultSettings.FireLegendRanges))
                .ConvertAll(range => range.MaxLevel))
            };
        }

        /// <summary>
        /// Uses the same series layout as AddCalcTasksSeries, but reads the CLiquidFireDanger under
        /// the calc task and puts death probability on a logarithmic Y axis instead of heat flux.
        /// </summary>
        public void AddDangersSeries(NChartControl nChartControl)
        {
            var chart = nChartControl.Charts[0];
            var colors = new Color[]
            {
                Color.Orange,
                Color.Blue,
                Color.BlueViolet,
                Color.Aqua,
                Color.Green,
                Color.BurlyWood,
                Color.DarkRed,
                Color.Fuchsia,
                Color.Red,
            };
            var index = 0;
            var dangers = getChild<CLiquidFireCalcTask>().getChildCast<CLiquidFireDanger>();
            var values = dangers.ChartPointsByWind.Select(item => item.Key).OrderBy(wv => wv);
            foreach (var wind in values)
            {
                if (wind == 0)
                {
                    var windlessSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
                    windlessSeries.Name = Resources.Windless;
                    windlessSeries.UseXValues = true;
                    dangers.ChartPointsByWind[wind].ForEach(p => windlessSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
                    windlessSeries.DataLabelStyle.Visible = false;
                    windlessSeries.BorderStyle.Color = colors[index++];
                    // линия толще, чтобы контрастнее получалось
                    windlessSeries.BorderStyle.Pattern = (LinePattern)0xFF00;
                    windlessSeries.BorderStyle.Width = new NLength(3, NGraphicsUnit.Point);
                    continue;
                }

                var windSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
                windSeries.Name = $"{wind} м/с";
                windSeries.UseXValues = true;
                dangers.ChartPointsByWind[wind].ForEach(p => windSeries.AddDataPoint(new NDataPoint(p.Item1, p.Item2)));
                windSeries.DataLabelStyle.Visible = false;
                windSeries.BorderStyle.Color = colors[index++];
                windSeries.BorderStyle.Width = new NLength(2, NGraphicsUnit.Point);
            }

            nChartControl.Legends[0].Visible = true;

            var rangeScaleConfigurator = new NLinearScaleConfigurator
            {
                Title = { Text = Resources.DistanceFromBorderAxisTitle }
            };
            chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = rangeScaleConfigurator;
            chart.Axis(StandardAxis.PrimaryX).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

            // Major ticks use a custom step of 1 with 8 minor ticks between them, both grids are
            // drawn on the back wall, and labels use the scientific formatter.
            var probabilityScaleConfigurator = new NLogarithmicScaleConfigurator
            {
                Title = { Text = Resources.DeathProbability },
                MajorTickMode = MajorTickMode.CustomStep,
                CustomStep = 1,
                MinorTickCount = 8,
                LabelValueFormatter = new ZennoRenNevronScientificValueFormatter()
            };
            probabilityScaleConfigurator.MajorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            probabilityScaleConfigurator.MinorGridStyle.LineStyle.Pattern = (LinePattern)0xFF00;
            probabilityScaleConfigurator.MinorGridStyle.SetShowAtWall(ChartWallType.Back, true);
            chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator = probabilityScaleConfigurator;
        }
        public int NumberInReport { get; set; }
        public List<(double X, double Y)> ChartPoints { get; set; }
        /// <summary>
        /// The caption follows ActiveChart: heat-flux wording for OFP,
        /// conditional-probability-of-harm wording otherwise.
        /// </summary>
        public string ChartCaption => ActiveChart == (int)EWindGeneralChartType.OFP ?
            "Значения теплового потока при штиле и при ветре" :
            "Значения условной вероятности поражения при штиле и при ветре";
    }
}

/*
 * Defines a result that builds a LaTeX table of hazard values and hazard probabilities at a set
 * distance from a fire or explosion centre. The table covers only the equipment the user picked in
 * ApparatesToGenerateReports. After loading, the stored equipment ids are resolved to model
 * objects, and ids that no longer resolve are dropped. Calculate walks the apparates manager's
 * enabled apparates, their incidents and their danger events. Each danger event's calc task, and
 * that task's danger, already hold text keyed by this result instance, so the table only collects
 * prepared strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using telrara.Objects;
using telrara.Buses;

using devDept.Geometry;
using Vector3D = devDept.Geometry.Vector3D;
using Point3D = devDept.Geometry.Point3D;

using zennoren.Objects.Zones;
using zennoren.BaseClasses;
using zennoren.Properties;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Apparates;
using zennoren.Objects.TreeEvents;

using LaTeX;
using telrara.Helpers;
using System.Drawing;
using Nevron.Chart.Wpf;
using Nevron.Chart;
using Point3DSDC = System.Drawing.Point;
using Nevron.GraphicsCore;
using Nevron.Dom;

namespace zennoren.Objects.Results
{
	public class CParametricResult : CResult, IParametricResult
	{
		/// <summary>Расстояние до контролируемой точки или точек.</summary>
		protected double _Distance = 10;
		/// <summary>Список оборудования, для которого формируется отчет.</summary>
		protected Dictionary<string, object> _ApparatesToGenerateReports = new Dictionary<string, object>();

		public override void initialize()
		{
			base.initialize();

			// Distance defaults to 10 m, and isAffectsTheResult marks changes to it as affecting
			// the calculation.
			new CDoubleProperty(nameof(Distance), this, nameof(_Distance))
			{
				DisplayName = Resources.DistanceFromCenter,
				Category = "10_Calc",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muMeter,
				isAffectsTheResult = true,
			}.AddTo(this);

			// The editor stores equipment ids as keys; afterLoad later fills the values with the
			// matching objects.
			new CComboBoxMultiProperty("ApparatesToGenerateReports", this, "_ApparatesToGenerateReports")
			{
				DisplayName = "Оборудование, относительно которого выполняются расчеты",
				Category = "10_Calc",
				EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.ApparatesToGenerateReportsPropertyEditor"
			}.AddTo(this);
		}

		/// <summary>Получить имя по умолчанию.</summary>
		/// <returns>Имя по умолчанию.</returns>
		public override string getDefaultName() => Resources.ParametricResult;

		public override string ImageName => "ParametricResult.png";

		public override void afterLoad()
		{
			base.afterLoad();

			// Each stored key is looked up in the model cache; found objects replace the value,
			// and missing ones are collected and removed after the loop. Iterating a ToList copy
			// lets values be reassigned without changing the collection being enumerated.
			if (_ApparatesToGenerateReports.Count > 0)
			{
				List<string> todel = new List<string>();

				foreach (string key in _ApparatesToGenerateReports.Keys.ToList())
				{
					IObject obj = _model.getObjectByIdCached(key);
					if (obj != null)
						_ApparatesToGenerateReports[key] = obj;
					else
						todel.Add(key);
				}

				foreach (var key in todel)
				{
					_ApparatesToGenerateReports.Remove(key);
				}
			}
		}

		#region Properties

		/// <summary>Расстояние до контролируемой точки или точек.</summary>
		public double Distance
		{
			get => _Distance;
			set => _Distance = value;
		}

		/// <summary>Список оборудования, для которого формируется отчет.</summary>
		public Dictionary<string, object> ApparatesToGenerateReports => _ApparatesToGenerateReports;

		#endregion
		
		/// <summary>Очистить.</summary>
		public override void Clear()
		{
			// The danger-event report builders are emptied before the base clearing runs.
			DangerEventsReports.Clear();

			base.Clear();
		}

		#region Calculation

		/// <summary>Подготовить точки для расчетов.</summary>
		/// <param name="calcMesh">Расчетная сетка.</param>
		/// <param name="cancellationToken">Токен, с помощью которого можно отменить выполнение задачи.</param>
		/// <returns>Выполняемая задача.</returns>
		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			// Needs no mesh points of its own, because its values come from text that the calc
			// tasks have already produced.
			await Task.CompletedTask;
		}

		/// <summary>Выполнить расчет.</summary>
		/// <param name="cancellationToken">Токен, с помощью которого можно отменить выполнение задачи.</param>
		/// <returns>Выполняемая задача.</returns>
		public override async Task Calculate(CancellationToken cancellationToken)
		{
			// Distance is written into the caption as is, so 10 gives "на расстоянии 10~м".
			var caption = $"Величины опасных факторов пожара и вероятности поражения \\textbf{{на расстоянии {Distance}~м}} от центра пожара/взрыва";
			// Four columns: incident, scenario, hazard text and probability, with widths 0.3, 0.3,
			// 0.3 and 0.1 of the line width.
			using (var table = _latex.NewTable(caption, "|p{0.3\\linewidth}|p{0.3\\linewidth}|p{0.3\\linewidth}|p{0.1\\linewidth}|"))
			{
				var apparatesManager = _model.getFirstObject<IFactory>().getDirectChildCast<IApparatesManager>();
				table.AddRow(new string[] { "Инициирующее событие", "Сценарий", "ОФП", "$Q_d$" });
				foreach (var item in apparatesManager.EnabledApparatesDangerEvents)
				{
					IObjectWithSubstance apparate = item.Item1;
					var inits = item.Item2;
					// Only equipment whose id was chosen by the user gets rows; all other
					// equipment is skipped entirely.
					if (ApparatesToGenerateReports.ContainsKey(apparate.getId()))
					{
						// A bold row spanning all 4 columns names the equipment ahead of its
						// incidents.
						var multicolumnApparateName = LaTeX.CLatexTable.Multicolumn(4, $"\\textbf{{{apparate.Name.ToLatexValidString()}}}");
						table.AddRow(new string[] { multicolumnApparateName });

						foreach (var init in inits)
						{
							IIncident incident = init.Item1;
							var events = init.Item2;
							// The incident cell spans one row per danger event. For example, 3
							// events give a 3-row multirow on the first row.
							string multirow = CLatexTable.Multirow(events.Count, incident.Name.ToLatexValidString());
							foreach (var e in events)
							{
								var calcTask = e.getChildCast<ICalcTask>();

								// The lookup key is this result, so each parametric result reads
								// only its own prepared text. A missing entry becomes a single
								// space so the cell still exists.
								if (!calcTask.TableContentForParametricResults.TryGetValue(this, out string dangerText))
									dangerText = " ";

								if (!calcTask.getChildCast<IDanger>().TableContentForParametricResults.TryGetValue(this, out string probabilityText))
									probabilityText = " ";

								table.AddRow(new string[] { multirow, e.Name.ToLatexValidString(), dangerText, probabilityText });
								// After the first event the incident cell is left empty, because
								// the multirow from the first row already covers it.
								multirow = "";
							}
						}
					}
				}
			}
		}
		#endregion Calculation

		#region Report

		/// <summary>Виды опасных факторов и их вероятности</summary>
		public ConcurrentDictionary<IDangerEvent, StringBuilder> DangerEventsReports { get; private set; } = new ConcurrentDictionary<IDangerEvent, StringBuilder>();
		#endregion
	}
}

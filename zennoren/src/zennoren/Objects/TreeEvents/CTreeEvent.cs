/*
 * Provides the shared calculation for events in an event tree. CalculateThis first computes the
 * conditional probability P and then the frequency Q, writing each step into a LaTeX buffer as it
 * goes. To get P, the code counts how many levels lie between the event and its incident, then
 * multiplies the branching probabilities or their complements along the path. Q is the incident's
 * frequency times P. After the children have run, the event's risk at each point is its danger's
 * values scaled by Q. Clear resets the children, the LaTeX text, Q and the report number.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using telrara.Executors;
using telrara.Buses;
using telrara.Objects;

using zennoren.Properties;
using zennoren.BaseClasses;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Calculation;

using LaTeX;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.TreeEvents
{
	/// <summary>Событие, основанное на дереве.</summary>
	public abstract class CTreeEvent : CTreeElement, ITreeEvent
	{
		/// <summary>Частота.</summary>
		protected double _Q;

		public override void initialize()
		{
			base.initialize();

			// Q is shown read-only, in per-year units with exponent format, because it is always
			// derived by CalcQ.
			new CDoubleProperty("Q", this, nameof(_Q))
			{
				Category = "01_Params",
				DisplayName = Resources.Periodicity,
				Format = "e3",
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				IsReadOnly = true,
			}.AddTo(this);
		}

		/// <summary>Рассчитать вероятность возникновения P.</summary>
		protected void CalcP()
		{
			// Starting from 1 means a direct child of the incident gets P = 1.
			double currentP = 1;

			IObject current = this;
			int parentLevel = 1;
			IIncident incident = current.getParent() as IIncident;
			// parentLevel counts steps up to the incident: 1 for a direct child, 2 when one
			// branching lies between the event and the incident.
			while (incident == null)
			{
				current = current.getParent();
				incident = current.getParent() as IIncident;
				parentLevel++;
			}
			CTreeElement treeEvent = this;
			CTreeBranching branching = _parent as CTreeBranching;
			if (parentLevel == 2) // Positive or negative branch
			{
				// With a single branching of P = 0.3, the positive branch gives P = 0.3 and the
				// negative branch gives 0.7. On the negative side the LaTeX shows the computed
				// complement instead of the stored property.
				currentP *= IsOnPositiveBranch ? branching.P : (1 - branching.P); //Ветка позитивная или негативная
				_latex.AddParagraph("Условная вероятность возникновения: $P = " + (IsOnPositiveBranch ? this.getParent().Str("ConditionalProbability") : (1 - branching.P).ToStringExToLatex((getProperty("ConditionalProbability") as CDoubleProperty).Format)) + "$.");
			}
			else if (parentLevel > 2) //more complicated
			{
				string variables = string.Empty;
				string format = (getProperty("ConditionalProbability") as CDoubleProperty).Format;
				// Walks up through nested branchings from the direct parent. Each step checks
				// whether the current child sits on that branching's positive side. For example,
				// positive at 0.3 under a parent and negative at 0.6 above it gives 0.3 × 0.4 =
				// 0.12.
				while (branching != null)
				{
					if (treeEvent.IsOnPositiveBranch)
					{
						currentP *= branching.P; //Ветка позитивная или негативная
						// Factors are inserted at the front, so the equation lists the outermost
						// branching first.
						variables = variables.Insert(0, "\\cdot " + branching.Str("ConditionalProbability"));
					}
					else
					{
						currentP *= 1 - branching.P; //Ветка позитивная или негативная
						var value = (1 - branching.P).ToStringExToLatex(format);
						variables = variables.Insert(0, "\\cdot " + value);
					}
					treeEvent = branching;
					branching = branching.getParent() as CTreeBranching;
				}
				// Strips the leading multiplication sign so the product begins with its first
				// factor.
				variables = variables.Remove(0, 5);
				variables = variables.Insert(0, "P = ");
				_P = currentP; // the equation ends with the P just computed
				variables += " = " + this.StrF("ConditionalProbability");
				_latex.AddParagraph("Условная вероятность возникновения:");
				_latex.AddEquation(variables + ".");
			}
			_P = currentP;
		}

		/// <summary>Частота.</summary>
		public double Q 
		{ 
			get => _Q; 
			set => _Q = value; 
		}
		/// <summary>Рассчитать частоту Q.</summary>
		protected void CalcQ()
		{
			_Q = 0;

			IIncident incident = this.getObjectCast<IIncident>();
			if (incident == null)
				return;

			// If no incident is found Q stays 0. Otherwise, for example, an incident Q of 1e-3 and
			// P = 0.12 give Q = 1.2e-4 per year.
			_Q = incident.Q * _P;
			_latex.AddParagraph("Частота возникновения: $Q = Q_{ав.с.} \\cdot P = " +
										incident.Str("Q") + " \\cdot " + this.StrF("ConditionalProbability") + " = " +
										this.StrF("Q") + "$.");
		}

		/// <summary>Сгенерировать задачи по расчету.</summary>
		protected virtual void GenerateCalcTasks()
		{
		}

		public override void Clear()
		{
			// Children are cleared before DELETE_OBJECT is sent with them as "Objects"; the query runs
			// without a dialog and with undo locked.
			this.ClearChilds(this);

			if (getChildCount() > 0)
			{
				var q = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
				q.setParameter("IsShowQueryDialog", false);
				q.setParameter("IsChangeCursorAfterDeleting", false);
				q.setParameter("Objects", getChildsCast<IObject>());
				q.setParameter("IsLockUndo", true);
				MessageBus.sendQuery(q);
			}

			// Empties the LaTeX text so the next CalcP and CalcQ do not append to the old text.
			_latex.Clear();
			
			_Q = 0;

			// Only danger events carry a report number, and it is reset to 0.
			if (this is IDangerEvent dangerEvent)
				dangerEvent.NumberInReport = 0;

			base.Clear();
		}

		/// <summary>Подготовить точки для расчетов.</summary>
		/// <param name="calcMesh">Расчетная сетка.</param>
		/// <param name="cancellationToken">Токен, с помощью которого можно отменить выполнение задачи.</param>
		/// <returns>Выполняемая задача.</returns>
		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			// Calc tasks are generated first so that PrepareCalculationPointsOfChilds includes
			// them.
			GenerateCalcTasks();
			await this.PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
		}

		/// <summary>Рассчитать.</summary>
		protected override void CalculateThis()
		{
			// P must be computed before Q, because CalcQ multiplies by _P.
			CalcP();
			CalcQ();
		}

		protected override void CalculateAfterChilds()
		{
			// Takes the danger under the first calc-task child and scales each point value by Q.
			// For example, 0.5 × 1e-4 = 5e-5. It also reuses that danger's display points.
			var dangers = getChild<CCalcTask>().getChildCast<CDanger>();
			RiskValuesInPoints = dangers.DangerValuesInPoints.ConvertAll(d => d * _Q);
			PointsForEntity = dangers.PointsForEntity;
		}

		/// <summary>Строка расчётного кода.</summary> 
		public string LatexCode => _latex.ToString();
		protected StringBuilder _latex = new StringBuilder();
	}
}

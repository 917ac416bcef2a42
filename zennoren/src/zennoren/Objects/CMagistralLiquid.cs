/*
 * Models a liquid-carrying pipeline section that builds a standard set of three depressurization
 * incidents, each a hole whose diameter squared is a fixed fraction (0.0072, 0.0448, 0.179) of D
 * squared. SetStandardEventsTree clears the events tree. For each hole it computes six cause
 * shares with StandardF1 to StandardF6, turns them into Qrate with GetQrate, links the incident to
 * the length property L, and attaches a LaTeX report before handing the incident to the
 * ADDINCIDENTEVENTSTREE query. IsIncidentsQrateModified recomputes the same three pairs to find
 * incidents whose Qrate no longer matches. initialize makes user edits of T_by_atm or t clear the
 * tree, and CreateDefaultSubstance picks or creates the liquid.
 */
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.Substance;
using zennoren.Properties;
using System;
using System.Linq;
using System.Text;
using zennoren.BaseClasses.LaTeX;
using telrara.Buses;

namespace zennoren.Objects
{
    class CMagistralLiquid : CMagistral, zennoren.BaseClasses.Apparates.IMagistralLiquid
    {
		/// <summary>
		/// Rows are the six causes and columns the three hole sizes, so f[i, k-1] is the base value
		/// the report prints as f_{(i+1)k}ср for hole k; for example f[3, 2] is 2.9, the base of
		/// f_{43}. Rows 2, 4 and 5 (0-based) have a zero base for the largest hole.
		/// </summary>
		protected override double[,] f { get; } = { { 16.8, 26.2, 6.5 }, { 11.3, 4.6, 0.6 }, { 15.2, 0.2, 0 }, { 2.2, 2.2, 2.9 }, { 3, 1.6, 0 }, { 6.5, 0.2, 0 } };
		/// <summary>
		/// Base rate that the report multiplies by the sum of the six shares divided by 100; it is
		/// formatted once per SetStandardEventsTree call with ToStringScientific.
		/// </summary>
		protected override double lambda { get; } = 0.0000000018;

		public override bool IsIncidentsQrateModified
		{
			get
			{
				var incidents = getChildsCast<CDepressurizationIncident>();
				// Rebuilds the three (diameter, Qrate) pairs with the same expressions
				// SetStandardEventsTree uses, so an incident created there has a d that compares
				// exactly equal. For D = 1 the diameters are about 0.0849, 0.2117 and 0.4231.
				var expected = new (double diameter, double qrate)[]
				{
					(Math.Sqrt(0.0072 * Math.Pow(D, 2)), GetQrate(StandardF1(1), StandardF2(1), StandardF3(1), StandardF4(1), StandardF5(1), StandardF6(1))),
					(Math.Sqrt(0.0448 * Math.Pow(D, 2)), GetQrate(StandardF1(2), StandardF2(2), StandardF3(2), StandardF4(2), StandardF5(2), StandardF6(2))),
					(Math.Sqrt(0.179 * Math.Pow(D, 2)), GetQrate(StandardF1(3), StandardF2(3), StandardF3(3), StandardF4(3), StandardF5(3), StandardF6(3)))
				};
				foreach (var (diameter, qrate) in expected)
				{
					// Lookup uses exact equality on d, so an incident with an edited diameter, or
					// a size with no incident, is skipped rather than reported as modified; only
					// the Qrate comparison is approximate.
					var incident = incidents.FirstOrDefault(i => i.d == diameter);
					if (incident != null && !CCommonFunctions.EqualsApproximately(incident.Qrate, qrate))
						return true;
				}
				// Also false when the section has no incidents at all.
				return false;
			}
		}

		public override void initialize()
		{
			base.initialize();
			// The property may be absent, so the tooltip and handler are attached only when it is
			// found.
			var tliquidProperty = getProperty("T_by_atm");
			if (tliquidProperty != null)
			{
				tliquidProperty.ToolTip = Resources.LiquidT_by_atm;
				// A user edit makes the generated incidents stale: the tree and its children are
				// cleared, then CALCULATION_FINISHED is broadcast so listeners refresh.
				tliquidProperty.OnChangedByUser = _ =>
				{
					this.ClearEventsTreeWithChilds();
					MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
				};
			}
			// Gets the same display name change and the same clear-and-notify handler on user
			// edits as T_by_atm.
			var property = getProperty("t");
			if (property != null)
			{
				property.DisplayName = Resources.LiquidTemperature;
				property.OnChangedByUser = _ =>
				{
					this.ClearEventsTreeWithChilds();
					MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
				};
			}
		}

		public override void CreateDefaultSubstance()
		{
			// Requires the model to hold an IFactory with a direct CSubstanceManager child.
			var substanceManager = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
			// Takes the alphabetically first liquid by SubstanceName, so the choice does not
			// depend on the order of the manager's children.
			CLiquid liquid = substanceManager.getChildsCast<CLiquid>().OrderBy(x => x.SubstanceName).FirstOrDefault();
			if (liquid == null)
			{
				// With no liquid available, a CMixtureLiquid is created through the message bus,
				// given oil properties and parented to the substance manager, so a later call
				// finds it instead of creating another.
				var q = new telrara.Executors.CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", nameof(CMixtureLiquid));
				MessageBus.sendQuery(q);
				liquid = q.getParameter<telrara.Objects.IObject>("Object") as CLiquid;
				(liquid as CMixtureLiquid).SetOilProperties();
				liquid.setParent(substanceManager);
			}
			Substance = liquid;
		}

		public override void SetStandardEventsTree()
		{
			// The tree is cleared before the check, so turning off the standard tree also removes
			// incidents generated earlier.
			this.ClearEventsTree();
			if (!IsUsingStandardEventsTree) return;
            //lambda = 0.0000000018м-1*c-1

			var lambda_ = lambda.ToStringScientific();
            // All three incidents share this length property as the value their Q depends on.
            CDoubleProperty property = getProperty("L") as CDoubleProperty;


            // Hole 1: d squared is 0.0072 of D squared, so its circular area is 0.72% of a circle
            // of diameter D; for D = 0.5, d = sqrt(0.0018) ≈ 0.0424.
            double d = Math.Sqrt(0.0072 * Math.Pow(D, 2));
            {
                // If the created object is not a linear incident, the whole block is skipped and
                // nothing is added for this hole.
                var incident = Utils.CreateObject(nameof(CLinearDepressurizationIncident), this) as CLinearDepressurizationIncident;
                if (incident != null)
                {
                    incident.d = d;
                    incident.setName("Разгерметизация 0,0072*Sо");

                    var latexHTML = new StringBuilder();

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                    // Each share is computed once and used in both the report text and GetQrate,
                    // so the printed numbers and the stored Qrate come from the same values;
                    // column 0 of f holds the bases printed for this hole.
                    var f_1 = StandardF1(1);
                    var f11 = f_1.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{11}} = f_{{11ср}} \cdot k_{{тс}} \cdot k_{{зт}} \cdot k_{{ннб}} \cdot k_{{пер1}} = {f[0, 0].ToString().ToLatexEquationString()} \cdot {Kтс_} \cdot {Kзт_} \cdot {Kннб_} \cdot {Kпер1_} = {f11}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                    var f_2 = StandardF2(1);
                    var f21 = f_2.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{21}} = f_{{21ср}} \cdot k_{{бд}} = {f[1, 0].ToString().ToLatexEquationString()} \cdot {Kбд_} = {f21}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                    var f_3 = StandardF3(1);
                    var f31 = f_3.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{31}} = f_{{31ср}} \cdot k_{{ктс}} \cdot k_{{кпз}} = {f[2, 0].ToString().ToLatexEquationString()} \cdot {Kктс_} \cdot {Kкпз_} = {f31}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, вызванного природными явлениями:");
                    var f_4 = StandardF4(1);
                    var f41 = f_4.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{41}} = f_{{41ср}} \cdot k_{{дгд}} \cdot k_{{пер2}} = {f[3, 0].ToString().ToLatexEquationString()} \cdot {Kдгд_} \cdot {Kпер2_} = {f41}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_5 = StandardF5(1);
                    var f51 = f_5.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{51}} = f_{{51ср}} \cdot k_{{оп}} = {f[4, 0].ToString().ToLatexEquationString()} \cdot {Kоп_} = {f51}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_6 = StandardF6(1);
                    // The sixth share has no correction factors in the report and is printed with
                    // one decimal.
                    var f61 = f_6.ToStringExToLatex("0.#");
                    latexHTML.AddEquation($@"f_{{61}} = f_{{61ср}} = {f61}.");

                    latexHTML.AddParagraph("Удельная частота разгерметизаций составляет:");
                    // Qrate and the linked length property are set before UpdateQ is called, and Q
                    // is read into the report only after that call.
                    incident.Qrate = GetQrate(f_1, f_2, f_3, f_4, f_5, f_6);
                    latexHTML.AddEquation($@"\lambda_1 = {lambda_} \cdot \sum_{{i=1}}^6 f_{{i1}} /100 = {incident.StrF(nameof(incident.Qrate))}.");

                    incident.PropertyOnWhichDepends = property;
                    incident.UpdateQ();

                    latexHTML.AddParagraph($@"При длине участка ${this.StrF(nameof(L))}$ частота разгерметизаций составляет ${incident.StrF(nameof(incident.Q))}$.");
                    // The finished report is stored on the incident before it is queued, so the
                    // receiver of ADDINCIDENTEVENTSTREE gets the incident with its report.
                    incident.LatexGeneratedByParent = latexHTML.ToString();

                    var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                    query.setParameter("Incident", incident);
                    telrara.Buses.MessageBus.sendQuery(query);
                }
            }


            // Hole 2 repeats the same steps with index 2 and column 1 of f; sqrt(0.0448) ≈ 0.2117,
            // so d ≈ 0.2117·D.
            d = Math.Sqrt(0.0448 * Math.Pow(D, 2));
            {
                var incident = Utils.CreateObject(nameof(CLinearDepressurizationIncident), this) as CLinearDepressurizationIncident;
                if (incident != null)
                {
                    incident.d = d;
                    incident.setName("Разгерметизация 0,0448*Sо");

                    var latexHTML = new StringBuilder();

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                    var f_1 = StandardF1(2);
                    var f11 = f_1.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{12}} = f_{{12ср}} \cdot k_{{тс}} \cdot k_{{зт}} \cdot k_{{ннб}} \cdot k_{{пер1}} = {(f[0, 1].ToString()).ToLatexEquationString()} \cdot {Kтс_} \cdot {Kзт_} \cdot {Kннб_} \cdot {Kпер1_} = {f11}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                    var f_2 = StandardF2(2);
                    var f21 = f_2.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{22}} = f_{{22ср}} \cdot k_{{бд}} = {f[1, 1].ToString().ToLatexEquationString()} \cdot {Kбд_} = {f21}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                    var f_3 = StandardF3(2);
                    var f31 = f_3.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{32}} = f_{{32ср}} \cdot k_{{ктс}} \cdot k_{{кпз}} = {f[2, 1].ToString().ToLatexEquationString()} \cdot {Kктс_} \cdot {Kкпз_} = {f31}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, вызванного природными явлениями:");
                    var f_4 = StandardF4(2);
                    var f41 = f_4.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{42}} = f_{{42ср}} \cdot k_{{дгд}} \cdot k_{{пер2}} = {f[3, 1].ToString().ToLatexEquationString()} \cdot {Kдгд_} \cdot {Kпер2_} = {f41}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_5 = StandardF5(2);
                    var f51 = f_5.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{52}} = f_{{52ср}} \cdot k_{{оп}} = {f[4, 1].ToString().ToLatexEquationString()} \cdot {Kоп_} = {f51}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_6 = StandardF6(2);
                    var f61 = f_6.ToStringExToLatex("0.#");
                    latexHTML.AddEquation($@"f_{{62}} = f_{{62ср}} = {f61}.");

                    latexHTML.AddParagraph("Удельная частота разгерметизаций составляет:");
                    incident.Qrate = GetQrate(f_1, f_2, f_3, f_4, f_5, f_6);
                    latexHTML.AddEquation($@"\lambda_2 = {lambda_} \cdot \sum_{{i=1}}^6 f_{{i2}} /100 = {incident.StrF(nameof(incident.Qrate))}.");

                    incident.PropertyOnWhichDepends = property;
                    incident.UpdateQ();

                    latexHTML.AddParagraph($@"При длине участка ${this.StrF(nameof(L))}$ частота разгерметизаций составляет ${incident.StrF(nameof(incident.Q))}$.");
                    incident.LatexGeneratedByParent = latexHTML.ToString();

                    var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                    query.setParameter("Incident", incident);
                    telrara.Buses.MessageBus.sendQuery(query);
                }
            }


            // Hole 3 uses index 3 and column 2 of f, with d ≈ 0.4231·D; its bases are printed with
            // the 0.# format, so the zero bases of rows 2, 4 and 5 appear as 0.
            d = Math.Sqrt(0.179 * Math.Pow(D, 2));
            {
                var incident = Utils.CreateObject(nameof(CLinearDepressurizationIncident), this) as CLinearDepressurizationIncident;
                if (incident != null)
                {
                    incident.d = d;
                    incident.setName("Разгерметизация 0,179*Sо");

                    var latexHTML = new StringBuilder();

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                    var f_1 = StandardF1(3);
                    var f11 = f_1.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{13}} = f_{{13ср}} \cdot k_{{тс}} \cdot k_{{зт}} \cdot k_{{ннб}} \cdot k_{{пер1}} = {f[0, 2].ToStringExToLatex("0.#")} \cdot {Kтс_} \cdot {Kзт_} \cdot {Kннб_} \cdot {Kпер1_} = {f11}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                    var f_2 = StandardF2(3);
                    var f21 = f_2.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{23}} = f_{{23ср}} \cdot k_{{бд}} = {f[1, 2].ToStringExToLatex("0.#")} \cdot {Kбд_} = {f21}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                    var f_3 = StandardF3(3);
                    var f31 = f_3.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{33}} = f_{{33ср}} \cdot k_{{ктс}} \cdot k_{{кпз}} = {f[2, 2].ToStringExToLatex("0.#")} \cdot {Kктс_} \cdot {Kкпз_} = {f31}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, вызванного природными явлениями:");
                    var f_4 = StandardF4(3);
                    var f41 = f_4.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{43}} = f_{{43ср}} \cdot k_{{дгд}} \cdot k_{{пер2}} = {f[3, 2].ToStringExToLatex("0.#")} \cdot {Kдгд_} \cdot {Kпер2_} = {f41}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_5 = StandardF5(3);
                    var f51 = f_5.ToStringExToLatex("0.###");
                    latexHTML.AddEquation($@"f_{{53}} = f_{{53ср}} \cdot k_{{оп}} = {f[4, 2].ToStringExToLatex("0.#")} \cdot {Kоп_} = {f51}.");

                    latexHTML.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                    var f_6 = StandardF6(3);
                    var f61 = f_6.ToStringExToLatex("0.#");
                    latexHTML.AddEquation($@"f_{{63}} = f_{{63ср}} = {f61}.");

                    latexHTML.AddParagraph("Удельная частота разгерметизаций составляет:");
                    incident.Qrate = GetQrate(f_1, f_2, f_3, f_4, f_5, f_6);
                    latexHTML.AddEquation($@"\lambda_3 = {lambda_} \cdot \sum_{{i=1}}^6 f_{{i3}} /100 = {incident.StrF(nameof(incident.Qrate))}.");

                    incident.PropertyOnWhichDepends = property;
                    incident.UpdateQ();

                    latexHTML.AddParagraph($@"При длине участка ${this.StrF(nameof(L))}$ частота разгерметизаций составляет ${incident.StrF(nameof(incident.Q))}$.");
                    incident.LatexGeneratedByParent = latexHTML.ToString();

                    var query = new telrara.Executors.CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                    query.setParameter("Incident", incident);
                    telrara.Buses.MessageBus.sendQuery(query);
                }
            }
		}
	}
}

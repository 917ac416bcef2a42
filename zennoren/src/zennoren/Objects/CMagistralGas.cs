/*
 * Models a gas pipeline section: it adds a gas-state choice, registers the standard set of
 * depressurization incidents and checks whether their rates have been edited. initialize adds the
 * gas-state combo box, whose OnChange pushes the state down to child objects with a substance, and
 * whose user-change handler clears the events tree and broadcasts a model change.
 * SetStandardEventsTree builds three incidents from the 6×3 table f and the rate lambda, attaches
 * a LaTeX derivation to each and posts each to the message bus. IsIncidentsQrateModified
 * recomputes the same three rates to detect manual edits. GasState prefers the state of a gas
 * pipeline on the inlet over this section's own field.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using LaTeX;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Incidents;
using zennoren.Objects.Substance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using zennoren.BaseClasses.LaTeX;
using zennoren.BaseClasses;

namespace zennoren.Objects
{
    /// <summary>
    /// Газопровод
    /// </summary>
    internal class CMagistralGas : CMagistral, IMagistralGas
    {
        /// <summary>
        /// Backing value for the "GasState" combo box, which is bound to this field by name. It
        /// pairs the localized label with the enum as an int, and defaults to Liquified.
        /// </summary>
        protected KeyValuePair<string, int> _GasState = new KeyValuePair<string, int>(EGasState.Liquified.ToLocalizedString(), (int)EGasState.Liquified);

        /// <summary>
        /// Adjusts properties inherited from the base class and adds the gas-state property. The
        /// base call must come first, because the lookups below expect the base properties to exist
        /// already.
        /// </summary>
        public override void initialize()
        {
            // Must run before the getProperty calls below. The Order lookup further down
            // dereferences "IsUsingStandardEventsTree" with no null check.
            base.initialize();

            // Only the tooltip text is swapped, and only if the base class defines this property.
            IProperty pressureAtmP = getProperty("T_by_atm");
            if (pressureAtmP != null)
                pressureAtmP.ToolTip = Properties.Resources.GasT_by_atm;

            // Only the display name and the user-change hook are replaced; the value and the rest
            // of the property's behaviour come from the base class.
            IProperty tP = getProperty("t");

            if (tP != null)
            {
                tP.DisplayName = Properties.Resources.GasTemperature;
                // When the user edits the temperature, the factions are recalculated by sending a
                // CALCULATE_FRACTIONS query with this pipeline as "Object".
                tP.OnChangedByUser = (object _) =>
                {
                    // Fire-and-forget: the query result is not read here.
                    MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.CALCULATE_FRACTIONS, "Object", this));
                };
            }

            // Состояние газа
            CComboBoxProperty gasStateP = new CComboBoxProperty("GasState", this, "_GasState")
            {
                DisplayName = Properties.Resources.GasState,
                Category = "20_Calc",
                isInReport = true,
                Order = getProperty("IsUsingStandardEventsTree").Order
            };
            // The two item values are the enum ints, so _GasState.Value can be cast straight back
            // to EGasState in the GasState getter.
            gasStateP.Items.Add(EGasState.Liquified.ToLocalizedString(), (int)EGasState.Liquified);
            gasStateP.Items.Add(EGasState.Compressed.ToLocalizedString(), (int)EGasState.Compressed);
            // Runs on any change of the value. It collects every descendant that implements
            // IObjectWithSubstance and copies the new pair into each one's own "GasState"
            // property, if it has one. Children without that property are skipped.
            gasStateP.OnChange = (object _) =>
                                 {
                                     // Обновляем properties в дочерних единичных выбросах
                                     List<IObjectWithSubstance> objectsWithSubstance = new List<IObjectWithSubstance>();
                                     // The list is filled by the call rather than returned.
                                     getAllChildsCast(objectsWithSubstance);
                                     foreach (var objectWithSubstance in objectsWithSubstance)
                                     {
                                         // The KeyValuePair is copied as a whole, so children get
                                         // both the label and the int.
                                         var gasStateProperty = objectWithSubstance.getProperty("GasState");
                                         if (gasStateProperty != null)
                                             gasStateProperty.setValue(_GasState);
                                     }
                                     // Runs after the children are updated, so dependent property
                                     // conditions see the new state.
                                     UpdatePropertiesCondition();
                                 };
            // Runs only for edits made in the UI. Changing the state invalidates the generated
            // incidents, so the events tree is emptied and the rest of the model is notified.
            gasStateP.OnChangedByUser = (object _) =>
                                        {
                                            // Очищаем дерево событий
                                            this.ClearEventsTree();

                                            // Broadcast with no payload; listeners only learn that
                                            // something changed.
                                            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
                                        };

            // Without this call the combo box would never appear on the object.
            addProperty(gasStateP);
        }

        public override string ImageName => @"MagistralGas.png";

        /// <summary>
        /// Inherits the gas state from a parent that is also a gas pipeline. For any other parent
        /// the current value stays.
        /// </summary>
        public override void AcceptPropertiesFromParent()
        {
            // The field is assigned directly, so the GasState OnChange propagation to children
            // does not run here.
            if (getParent() is CMagistralGas gas)
                _GasState = gas._GasState;

            // Runs after the gas state is copied, so base logic already sees the inherited value.
            base.AcceptPropertiesFromParent();
        }

        /// <summary>
        /// The base rate factor that SetStandardEventsTree prints as the multiplier in the λ
        /// formulas.
        /// </summary>
        protected override double lambda { get; } = 1.4e-7;

        /// <summary>
        /// Rows hold the six cause fractions (the LaTeX labels f[i,0] as f_{i1ср}); the columns
        /// hold the three incident kinds: 20 mm, 0.1D, full destruction. For example, column one
        /// sums to 13.2+10.6+15.2+1.8+3.0+6.5 = 50.3.
        /// </summary>
        protected override double[,] f { get; } = new double[,]
        {
            { 13.2, 26.6, 9.70 },
            { 10.6, 4.7, 1.20 },
            { 15.2, 0.20, 0 },
            { 1.8, 2.20, 3.30 },
            { 3.0, 1.60, 0 },
            { 6.5, 0.20, 0 }
        };

        /// <summary>
        /// Picks the gas with the alphabetically first SubstanceName under the factory's substance
        /// manager. If there is none, it asks the bus to create a CSingleGas and stores that under
        /// the manager.
        /// </summary>
        public override void CreateDefaultSubstance()
        {
            // Assumes the model contains a factory with a direct CSubstanceManager child; neither
            // lookup is null-checked.
            CSubstanceManager substanceManager = (_model.getFirstObject<IFactory>()).getDirectChildCast<CSubstanceManager>();
            // Sorting by name makes the choice deterministic when several gases exist.
            CGas defaultSubstance = substanceManager.getChildsCast<CGas>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (defaultSubstance == null)
            {
                // Object creation goes through the message bus; the created object comes back in
                // the same query's "Object" parameter.
                CQuery newDangerousSubstanceQ = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CSingleGas");
                MessageBus.sendQuery(newDangerousSubstanceQ);
                defaultSubstance = (newDangerousSubstanceQ.getParameter<IObject>("Object")) as CGas;

                // Defaults are set before parenting, so the object is fully set up when the
                // manager receives it.
                defaultSubstance.SetDefaultSubstanceProperties();
                defaultSubstance.setParent(substanceManager);
            }

            // Assigned in both branches, whether the gas was found or created.
            Substance = defaultSubstance;
        }

        /// <summary>
        /// Интерфейсное свойство приведения
        /// 
        /// Если свойство можно привести к нужному типу интерфейса, то вернет:
        /// 1) Подключённый вещество (если подключен)
        /// 2) Обычное вещество (если не подключен)
        /// 
        /// Если не приводится, то null
        /// </summary>
        public IGas Gas => Substance as IGas;

        /// <summary>
        /// The effective state is read from the inlet when the inlet is connected to a gas
        /// pipeline, so a chain of sections reports the state of its upstream end. Otherwise the
        /// local field is used.
        /// </summary>
        public EGasState GasState
        {
            get
            {
                // The inlet pipeline's own getter may in turn defer to its inlet.
                var inletGasState = Inlet?.getObjectCast<IMagistralGas>();
                if (inletGasState != null)
                    return inletGasState.GasState;

                // Cast back from the int stored in the combo-box pair.
                return (EGasState)_GasState.Value;
            }
            set
            {
                // The write goes through the "GasState" property rather than the field, so the
                // property's change handling applies. A value set on a section with a gas inlet is
                // still hidden by the getter.
                setPropertyValue("GasState",
                                 new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value));
            }
        }

        /// <summary>
        /// Rebuilds the standard incidents. The same steps run for 20 mm, 0.1D and full
        /// destruction: compute the six factors for that column, set Qrate, link to length L,
        /// update Q, attach the LaTeX and post ADDINCIDENTEVENTSTREE.
        /// </summary>
        public override void SetStandardEventsTree()
        {
            // Clears before the flag check, so turning the flag off leaves the tree empty instead
            // of stale.
            this.ClearEventsTree();

            // If the standard tree is not in use, nothing is regenerated.
            if (!IsUsingStandardEventsTree) return;

            // Formatted once and reused in all three λ equations.
            string lambdaStr = lambda.ToStringScientific();
            // Each incident's Q is tied to this property, so Q can follow the section length.
            var lengthProperty = getProperty("L") as CDoubleProperty;

            // Линейка: одна линейная разгерметизация, 20 мм
            CLinearDepressurizationIncident linear20 = Utils.CreateObject("CLinearDepressurizationIncident", this) as CLinearDepressurizationIncident;
            if (linear20 != null)
            {
                // A fixed 20 mm hole, independent of pipe diameter. It must be set before
                // SetCorrespondingName, which runs next.
                linear20.d = 20.0;
                linear20.SetCorrespondingName();

                StringBuilder latexBuilder = new StringBuilder();

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                // The argument selects the column: 1 is the 20 mm case, read against f[*,0] in the
                // printed equation.
                double f1_1 = StandardF1(1);
                var f1_1_str = f1_1.ToStringExToLatex("0.##");
                // The printed equation lists the table value and the coefficient strings next to
                // the computed result. Only f1_1 itself comes from StandardF1.
                latexBuilder.AddEquation(@"f_{11} = f_{11ср} \cdot k_{тс} \cdot k_{зт} \cdot k_{ннб} \cdot k_{пер1} = " +
                                         f[0, 0].ToString().ToLatexEquationString() + @" \cdot " +
                                         Kтс_ + @" \cdot " + Kзт_ + @" \cdot " + Kннб_ + @" \cdot " +
                                         Kпер1_ + @" = " + f1_1_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                double f2_1 = StandardF2(1);
                var f2_1_str = f2_1.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{21} = f_{21ср} \cdot k_{бд} = " + f[1, 0].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kбд_ + @" = " + f2_1_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                double f3_1 = StandardF3(1);
                var f3_1_str = f3_1.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{31} = f_{31ср} \cdot k_{ктс} \cdot k_{кпз} = " + f[2, 0].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kктс_ + @" \cdot " + Kкпз_ + @" = " + f3_1_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, " +
                                          "вызванного природными явлениями:");
                double f4_1 = StandardF4(1);
                var f4_1_str = f4_1.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{41} = f_{41ср} \cdot k_{дгд} \cdot k_{пер2} = " + f[3, 0].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kдгд_ + @" \cdot " + Kпер2_ + @" = " + f4_1_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f5_1 = StandardF5(1);
                var f5_1_str = f5_1.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{51} = f_{51ср} \cdot k_{оп} = " + f[4, 0].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kоп_ + @" = " + f5_1_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f6_1 = StandardF6(1);
                // The sixth factor uses one decimal place, unlike the others with two, and its
                // equation shows no coefficients.
                var f6_1_str = f6_1.ToStringExToLatex("0.#");
                latexBuilder.AddEquation(@"f_{61} = f_{61ср} = " + f6_1_str + @".");

                latexBuilder.AddParagraph("Удельная частота разгерметизаций составляет:");
                // The report prints this as λ = lambda·Σf/100. With factors equal to the
                // column-one table values, that gives 1.4e-7·50.3/100 = 7.042e-8.
                linear20.Qrate = GetQrate(f1_1, f2_1, f3_1, f4_1, f5_1, f6_1);
                // Qrate has to be assigned before this line, because StrF reads the incident's
                // current value.
                latexBuilder.AddEquation(@"\lambda_1 = " + lambdaStr + @" \cdot \sum_{i=1}^6 f_{i1} /100 = " + CLatexExtentions.StrF(linear20, "Qrate") + @".");

                // Links Q to the section length before UpdateQ recalculates it.
                linear20.PropertyOnWhichDepends = lengthProperty;
                // Must come before StrF(linear20, "Q") below, or the report would show the old Q.
                linear20.UpdateQ();
                latexBuilder.AddParagraph("При длине участка $" + CLatexExtentions.StrF(this, "L") + @"$ частота разгерметизаций составляет $" +
                                          CLatexExtentions.StrF(linear20, "Q") + "$.");
                // The finished text is stored on the incident for its own report section.
                linear20.LatexGeneratedByParent = latexBuilder.ToString();

                // Posting the incident through the bus is what puts it into the events tree;
                // creating it alone is not enough.
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", linear20);
                MessageBus.sendQuery(query);
            }

            // Линейка: одна линейная разгерметизация, 0.1D
            CLinearDepressurizationIncident linear01D = Utils.CreateObject("CLinearDepressurizationIncident", this) as CLinearDepressurizationIncident;
            if (linear01D != null)
            {
                // The hole scales with diameter, for example D = 500 gives d = 50.
                // IsIncidentsQrateModified later finds this incident by the same 0.1 * D product.
                linear01D.d = 0.1 * D;
                linear01D.SetCorrespondingName();

                StringBuilder latexBuilder = new StringBuilder();

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                // Column 2 (index 1 of f) belongs to the 0.1D incident.
                double f1_2 = StandardF1(2);
                var f1_2_str = f1_2.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{12} = f_{12ср} \cdot k_{тс} \cdot k_{зт} \cdot k_{ннб} \cdot k_{пер1} = " + f[0, 1].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kтс_ + @" \cdot " + Kзт_ + @" \cdot " + Kннб_ + @" \cdot " +
                                         Kпер1_ + @" = " + f1_2_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                double f2_2 = StandardF2(2);
                var f2_2_str = f2_2.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{22} = f_{22ср} \cdot k_{бд} = " + f[1, 1].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kбд_ + @" = " + f2_2_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                double f3_2 = StandardF3(2);
                var f3_2_str = f3_2.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{32} = f_{32ср} \cdot k_{ктс} \cdot k_{кпз} = " + f[2, 1].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kктс_ + @" \cdot " + Kкпз_ + @" = " + f3_2_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, " +
                                          "вызванного природными явлениями:");
                double f4_2 = StandardF4(2);
                var f4_2_str = f4_2.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{42} = f_{42ср} \cdot k_{дгд} \cdot k_{пер2} = " + f[3, 1].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kдгд_ + @" \cdot " + Kпер2_ + @" = " + f4_2_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f5_2 = StandardF5(2);
                var f5_2_str = f5_2.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{52} = f_{52ср} \cdot k_{оп} = " + f[4, 1].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kоп_ + @" = " + f5_2_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f6_2 = StandardF6(2);
                var f6_2_str = f6_2.ToStringExToLatex("0.#");
                latexBuilder.AddEquation(@"f_{62} = f_{62ср} = " + f6_2_str + @".");

                latexBuilder.AddParagraph("Удельная частота разгерметизаций составляет:");
                // Same formula as the 20 mm case, applied to the second column.
                linear01D.Qrate = GetQrate(f1_2, f2_2, f3_2, f4_2, f5_2, f6_2);
                latexBuilder.AddEquation(@"\lambda_2 = " + lambdaStr + @" \cdot \sum_{i=1}^6 f_{i2} /100 = " + CLatexExtentions.StrF(linear01D, "Qrate") + @".");

                linear01D.PropertyOnWhichDepends = lengthProperty;
                linear01D.UpdateQ();
                latexBuilder.AddParagraph("При длине участка $" + CLatexExtentions.StrF(this, "L") + @"$ частота разгерметизаций составляет $" +
                                          CLatexExtentions.StrF(linear01D, "Q") + "$.");
                linear01D.LatexGeneratedByParent = latexBuilder.ToString();

                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", linear01D);
                MessageBus.sendQuery(query);
            }

            // Полное разрушение
            CLinearDestructionIncident linearDestruction = Utils.CreateObject("CLinearDestructionIncident", this) as CLinearDestructionIncident;
            // Full destruction gets no d, unlike the two linear cases, and is built from column 3.
            if (linearDestruction != null)
            {
                StringBuilder latexBuilder = new StringBuilder();

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине внешнего воздействия:");
                // Column 3 (index 2 of f). Rows 3, 5 and 6 have 0 in this column.
                double f1_3 = StandardF1(3);
                var f1_3_str = f1_3.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{13} = f_{13ср} \cdot k_{тс} \cdot k_{зт} \cdot k_{ннб} \cdot k_{пер1} = " + f[0, 2].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kтс_ + @" \cdot " + Kзт_ + @" \cdot " + Kннб_ + @" \cdot " +
                                         Kпер1_ + @" = " + f1_3_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине брака строительства и дефекта материалов:");
                double f2_3 = StandardF2(3);
                var f2_3_str = f2_3.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{23} = f_{23ср} \cdot k_{бд} = " + f[1, 2].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kбд_ + @" = " + f2_3_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине коррозии:");
                double f3_3 = StandardF3(3);
                var f3_3_str = f3_3.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{33} = f_{33ср} \cdot k_{ктс} \cdot k_{кпз} = " + f[2, 2].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kктс_ + @" \cdot " + Kкпз_ + @" = " + f3_3_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине движения грунта, " +
                                          "вызванного природными явлениями:");
                double f4_3 = StandardF4(3);
                var f4_3_str = f4_3.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{43} = f_{43ср} \cdot k_{дгд} \cdot k_{пер2} = " + f[3, 2].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kдгд_ + @" \cdot " + Kпер2_ + @" = " + f4_3_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f5_3 = StandardF5(3);
                var f5_3_str = f5_3.ToStringExToLatex("0.##");
                latexBuilder.AddEquation(@"f_{53} = f_{53ср} \cdot k_{оп} = " + f[4, 2].ToString().ToLatexEquationString() +
                                         @" \cdot " + Kоп_ + @" = " + f5_3_str + @".");

                latexBuilder.AddParagraph("Относительная доля разгерметизаций по причине ошибок оператора:");
                double f6_3 = StandardF6(3);
                var f6_3_str = f6_3.ToStringExToLatex("0.#");
                latexBuilder.AddEquation(@"f_{63} = f_{63ср} = " + f6_3_str + @".");

                latexBuilder.AddParagraph("Удельная частота разгерметизаций составляет:");
                // Same flow as before, but the posted incident is a CLinearDestructionIncident.
                linearDestruction.Qrate = GetQrate(f1_3, f2_3, f3_3, f4_3, f5_3, f6_3);
                latexBuilder.AddEquation(@"\lambda_3 = " + lambdaStr + @" \cdot \sum_{i=1}^6 f_{i3} /100 = " + CLatexExtentions.StrF(linearDestruction, "Qrate") + @".");
                
                // Also linked to L, so its Q follows the section length like the others.
                linearDestruction.PropertyOnWhichDepends = lengthProperty;
                linearDestruction.UpdateQ();
                latexBuilder.AddParagraph("При длине участка $" + CLatexExtentions.StrF(this, "L") + @"$ частота разгерметизаций составляет $" +
                                          CLatexExtentions.StrF(linearDestruction, "Q") + @"$.");
                linearDestruction.LatexGeneratedByParent = latexBuilder.ToString();

                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", linearDestruction);
                MessageBus.sendQuery(query);
            }
        }

        /// <summary>
        /// True when any existing standard incident has a Qrate different from the value recomputed
        /// from the current coefficients. An incident that is missing counts as unmodified.
        /// </summary>
        public override bool IsIncidentsQrateModified
        {
            get
            {
                // The two linear incidents are told apart only by d.
                var incidents = getChildsCast<CDepressurizationIncident>();

                // Частота линейной разгерметизации диаметром 20 мм
                double f1 = StandardF1(1);
                double f2 = StandardF2(1);
                double f3 = StandardF3(1);
                double f4 = StandardF4(1);
                double f5 = StandardF5(1);
                double f6 = StandardF6(1);
                // Exact double comparison, so it matches only incidents whose d is exactly 20.0,
                // as set in SetStandardEventsTree.
                var linear20 = incidents.FirstOrDefault(i => i.d == 20.0);
                if (linear20 != null &&
                    !telrara.Common.CCommonFunctions.EqualsApproximately(linear20.Qrate, GetQrate(f1, f2, f3, f4, f5, f6)))
                    return true;

                // Частота линейной разгерметизации диаметром 0.1D
                double f1_2 = StandardF1(2);
                double f2_2 = StandardF2(2);
                double f3_2 = StandardF3(2);
                double f4_2 = StandardF4(2);
                double f5_2 = StandardF5(2);
                double f6_2 = StandardF6(2);
                // Matches only if d still equals the current 0.1 * D. After D changes, the old
                // incident is not found and is treated as unmodified.
                var linear01D = incidents.FirstOrDefault(i => i.d == 0.1 * D);
                if (linear01D != null &&
                    !telrara.Common.CCommonFunctions.EqualsApproximately(linear01D.Qrate, GetQrate(f1_2, f2_2, f3_2, f4_2, f5_2, f6_2)))
                    return true;
                
                // Частота полного разрушения
                double f1_3 = StandardF1(3);
                double f2_3 = StandardF2(3);
                double f3_3 = StandardF3(3);
                double f4_3 = StandardF4(3);
                double f5_3 = StandardF5(3);
                double f6_3 = StandardF6(3);
                // Looked up by type as a direct child, not by d, since destruction has no hole
                // size here.
                var linearDestruction = getDirectChildCast<CDestructionIncident>();
                if (linearDestruction != null &&
                    !telrara.Common.CCommonFunctions.EqualsApproximately(linearDestruction.Qrate, GetQrate(f1_3, f2_3, f3_3, f4_3, f5_3, f6_3)))
                    return true;

                // Reached when every incident found matches its recomputed rate or does not exist.
                return false;
            }
        }
    }
}

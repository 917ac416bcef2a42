/*
 * Combines the fire-risk results of the enabled people groups under a factory node into three
 * figures: individual risk on the site, individual risk for nearby civilians, and social risk. It
 * then writes a LaTeX conclusion that compares each figure with fixed thresholds. Calculate runs
 * the groups' own calculations concurrently and takes the maximum of their risks. When civilian
 * groups are present, it also builds an F-N table (FN) from the dangers under the apparatus
 * manager, and the table's entry for key 10 becomes the social risk. The results sit in
 * NaN-initialised fields exposed as read-only properties. Clear resets them along with FN and the
 * LaTeX buffer, and AddSeries draws FN as a bar chart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LaTeX;
using Nevron.Chart;
using Nevron.Dom;
using Nevron.GraphicsCore;
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.People;
using zennoren.Properties;
using zennoren.BaseClasses.LaTeX;
using zennoren.BaseClasses.TreeEvents;

namespace zennoren.Objects.People
{
    [Serializable]
    class CPeopleManager : CObject,
        IPeopleManager
    {
        #region Fields
        /// <summary>
        /// Integer edited through a custom property editor; nothing in this class reads it.
        /// </summary>
        protected int _PeopleDistribution;

        /// <summary>
        /// NaN marks a risk that has not been calculated yet; Clear puts NaN back, and tl treats
        /// NaN as not exceeding any norm.
        /// </summary>
        private double _PersonalRiskInIndustrialZone = double.NaN;
        private double _PersonalRiskInCivilianZone = double.NaN;
        private double _SocialRisk = double.NaN;

        /// <summary>
        /// Calculate only appends to this buffer and never empties it, so the text is reset only by
        /// Clear; LatexCode returns its current contents.
        /// </summary>
        protected StringBuilder _latex = new StringBuilder();
        #endregion

        #region Constructors
        public CPeopleManager() : base()
        {
            IsNameIndexEnabled = false;
        }
        #endregion

        #region CMapNode Members
        public override string getDefaultName()
        {
            return Resources.PeopleManager;
        }

        public override bool isCreatable()
        {
            return true;
        }

        public string ImageName
        {
            get { return "PeopleManager.png"; }
        }

        /// <summary>
        /// Returns the CFactory view of the given object as the parent; a null argument yields
        /// null.
        /// </summary>
        public override IObject castToParent(IObject obj)
        {
            if (obj == null) return null;
            return obj.getObject<CFactory>();
        }
        #endregion

        #region CMapNode Property
        public override void initialize()
        {
            base.initialize();
            // The manager cannot be removed by the user and its name is hidden, so the only
            // editable item it shows is PeopleDistribution.
            setCanBeDeletedByUser(false);
            getProperty("Name").IsVisible = false;

            // The third argument names the backing field as a string, so it has to stay in step
            // with the field declarations above.
            CIntProperty PeopleDistribution = new CIntProperty("PeopleDistribution", this, "_PeopleDistribution");
            PeopleDistribution.Category = "10_Calc";
            PeopleDistribution.EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.PeopleDistributionPropertyEditor";
            addProperty(PeopleDistribution);

            CDoubleProperty PersonalRiskInIndustrialZone = new CDoubleProperty("PersonalRiskInIndustrialZone", this, "_PersonalRiskInIndustrialZone");
            PersonalRiskInIndustrialZone.DisplayName = Resources.PersonalRiskInIndustrialZone;
            PersonalRiskInIndustrialZone.ToolTip = Resources.PersonalRiskInIndustrialZoneToolTip;
            PersonalRiskInIndustrialZone.Category = "10_Calc";
            PersonalRiskInIndustrialZone.Format = "e3";
            PersonalRiskInIndustrialZone.MeasureUnit = telrara.Properties.Resources.muPerYear;
            // Read-only because the value is produced by Calculate, not entered by the user.
            PersonalRiskInIndustrialZone.IsReadOnly = true;
            PersonalRiskInIndustrialZone.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PropertyEditorWithComment";
            PersonalRiskInIndustrialZone.Tag = 1000000;
            addProperty(PersonalRiskInIndustrialZone);

            CDoubleProperty PersonalRiskInCivilianZone = new CDoubleProperty("PersonalRiskInCivilianZone", this, "_PersonalRiskInCivilianZone");
            PersonalRiskInCivilianZone.DisplayName = Resources.PersonalRiskInCivilianZone;
            PersonalRiskInCivilianZone.ToolTip = Resources.PersonalRiskInCivilianZoneToolTip;
            PersonalRiskInCivilianZone.Category = "10_Calc";
            PersonalRiskInCivilianZone.Format = "e3";
            PersonalRiskInCivilianZone.MeasureUnit = telrara.Properties.Resources.muPerYear;
            PersonalRiskInCivilianZone.IsReadOnly = true;
            PersonalRiskInCivilianZone.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PropertyEditorWithComment";
            PersonalRiskInCivilianZone.Tag = 100000000;
            addProperty(PersonalRiskInCivilianZone);

            CDoubleProperty SocialRisk = new CDoubleProperty("SocialRisk", this, "_SocialRisk");
            SocialRisk.DisplayName = Resources.SocialRisk;
            SocialRisk.ToolTip = Resources.SocialRiskToolTip;
            SocialRisk.Category = "10_Calc";
            SocialRisk.Format = "e3";
            SocialRisk.MeasureUnit = telrara.Properties.Resources.muPerYear;
            SocialRisk.IsReadOnly = true;
            SocialRisk.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PropertyEditorWithComment";
            SocialRisk.Tag = 10000000;
            addProperty(SocialRisk);
        }
        #endregion

        #region IDeactivatableObject Members
        public bool IsEnabled
        {
            get
            {
                // Majority rule over the deactivatable children: the manager counts as enabled
                // when at least half of them are enabled. For example, 2 of 4 enabled gives 2 >=
                // 2, which is true, while 1 of 3 gives 1 >= 2, which is false. With no children, 0
                // >= 0 makes it enabled.
                var children = getChildsCast<IDeactivatableObject>();
                int enabled = children.Where(x => x.IsEnabled).Count();

                return enabled >= children.Count - enabled;
            }

            set
            {
                // Setting the flag pushes the same value to every deactivatable child, after which
                // the getter's majority check agrees with it.
                getChildsCast<IDeactivatableObject>().ForEach(o => o.IsEnabled = value);
            }
        }
        #endregion

        #region IPeopleManager Members
        public double PersonalRiskInIndustrialZone
        {
            get { return _PersonalRiskInIndustrialZone; }
        }

        public double PersonalRiskInCivilianZone
        {
            get { return _PersonalRiskInCivilianZone; }
        }

        public double SocialRisk
        {
            get { return _SocialRisk; }
        }

        public void Clear()
        {
            // Returns all three risks to NaN so a fresh Calculate starts from the not-calculated
            // state.
            _PersonalRiskInIndustrialZone = double.NaN;
            _PersonalRiskInCivilianZone = double.NaN;
            _SocialRisk = double.NaN;
            FN = null;
            _latex.Clear();
            // Also clears the child nodes through the inherited ClearChilds.
            this.ClearChilds(this);
        }

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
        }

        public async Task Calculate(CancellationToken cancellationToken)
        {
            // Отбираем включенные группы
            List<CPeopleGroup> peopleGroups = getChildsCast<CPeopleGroup>().Where(pg => pg.IsEnabled).ToList();
            // With no enabled groups, nothing below runs: the risk fields keep their previous
            // values and no conclusion is added to the LaTeX buffer.
            if (peopleGroups.Any())
            {
                // Рассчитываем их параллельно
                await Task.WhenAll(peopleGroups.Select(x => x.Calculate(cancellationToken)));

                // Пожарные риски на территории объекта
                _PersonalRiskInIndustrialZone = peopleGroups.Max(x => x.PersonalRiskInIndustrialZone);

                // Пожарные риски на территории прилегающей застройки
                _PersonalRiskInCivilianZone = 0;
                // Civilian-zone and social risk default to 0, not NaN, so the conclusion still
                // reports numbers when no civilian group is enabled.
                _SocialRisk = 0;
                var civilianGroups = peopleGroups.Where(x => x.PeopleCategory == EPeopleCategory.Civilians);
                if (civilianGroups.Any())
                {
                    _PersonalRiskInCivilianZone = civilianGroups.Max(x => x.PersonalRiskInCivilianZone);

                    // CalculateFN must run before CalculateSocialRisk, which reads FN; FN stays
                    // null when no civilian group exists.
                    CalculateFN();

                    _SocialRisk = CalculateSocialRisk();
                }

                // The chapter is appended to _latex without clearing it, so calling Calculate
                // twice without Clear produces two conclusion chapters.
                using (CLatexChapter lChapter = new CLatexChapter(_latex, "Вывод"))
                {
                    _latex.AddParagraph("В результате проведенных расчетов получены следующие значения пожарных рисков.");

                    // tl picks the verb by comparing the value with the norm; for example, 3e-6
                    // against 1e-6 gives the "exceeds" wording, and 1e-6 itself gives "does not
                    // exceed".
                    string s = "Индивидуальный пожарный риск в зданиях и на территориях объекта составляет $" +
                        CLatexExtentions.StrF(this, "PersonalRiskInIndustrialZone") +
                        "$, что \\textbf{" + tl(PersonalRiskInIndustrialZone, 1e-6) + "} нормативное значение $10^{-6}~\\text{год}^{-1}$, установленное п.~1 ст.~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1]";
                    // The relaxed-limit paragraph is added only inside the band above the
                    // normative value and up to the raised limit; for example, 5e-5 falls in
                    // (1e-6, 1e-4].
                    if ((PersonalRiskInIndustrialZone > 1e-6) && (PersonalRiskInIndustrialZone <= 1e-4))
                    {
                        s += ". Согласно п.~3 ст.~93 [1], для производственных объектов, на которых обеспечение величины индивидуального пожарного риска одной миллионной в год невозможно в связи со спецификой функционирования технологических процессов, допускается увеличение индивидуального пожарного риска до одной десятитысячной в год. При этом должны быть предусмотрены меры по обучению персонала действиям при пожаре и по социальной защите работников, компенсирующие их работу в условиях повышенного риска";
                    }
                    _latex.AddParagraph(s + ".");

                    s = "Индивидуальный пожарный риск в результате воздействия опасных факторов пожара на объекте для людей, находящихся в жилой, общественно-деловой зоне или зоне рекреационного назначения вблизи объекта, составляет $" +
                        CLatexExtentions.StrF(this, "PersonalRiskInCivilianZone") +
                        "$, что \\textbf{" + tl(PersonalRiskInCivilianZone, 1e-8) + "} нормативное значение $10^{-8}~\\text{год}^{-1}$, установленное п.~4 ст.~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1]";
                    // Same pattern for civilians, with the band (1e-8, 1e-6].
                    if ((PersonalRiskInCivilianZone > 1e-8) && (PersonalRiskInCivilianZone <= 1e-6))
                    {
                        s += ". Согласно п.~4.1 ст.~93 [1], для производственных объектов, на которых для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта, обеспечение величины индивидуального пожарного риска одной стомиллионной в год невозможно в связи со спецификой функционирования технологических процессов, допускается увеличение индивидуального пожарного риска до одной миллионной в год. При этом должны быть предусмотрены средства оповещения людей, находящихся в жилой зоне, общественно-деловой зоне или зоне рекреационного назначения, о пожаре на производственном объекте, а также дополнительные инженерно-технические и организационные мероприятия по обеспечению их пожарной безопасности и социальной защите";
                    }
                    _latex.AddParagraph(s + ".");

                    s = "Социальный пожарный риск воздействия опасных факторов пожара на объекте для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта, составляет $" +
                        CLatexExtentions.StrF(this, "SocialRisk") +
                        "$, что \\textbf{" + tl(SocialRisk, 1e-7) + "} нормативное значение $10^{-7}~\\text{год}^{-1}$, установленное п.~5 ст.~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1]";
                    // Same pattern for social risk, with the band (1e-7, 1e-5].
                    if ((SocialRisk > 1e-7) && (SocialRisk <= 1e-5))
                    {
                        s += ". Согласно п.~4.1 ст.~93 [1], для производственных объектов, на которых для людей, находящихся в жилой зоне, общественно-деловой зоне или зоне рекреационного назначения вблизи объекта, обеспечение величины социального пожарного риска одной десятимиллионной в год невозможно в связи со спецификой функционирования технологических процессов, допускается увеличение социального пожарного риска до одной стотысячной в год. При этом должны быть предусмотрены средства оповещения людей, находящихся в жилой, общественно-деловой или рекреационной зонах, о пожаре на производственном объекте, а также дополнительные инженерно-технические и организационные мероприятия по обеспечению их пожарной безопасности и социальной защите";
                    }
                    _latex.AddParagraph(s + ".");

                    // Three-way verdict. Any value above its raised limit means safety is not
                    // ensured. All values at or below their normative limits means it is ensured.
                    // Otherwise at least one value lies in its relaxed band, and the final branch
                    // applies.
                    if ((PersonalRiskInIndustrialZone > 1e-4) || (PersonalRiskInCivilianZone > 1e-6) ||
                        (SocialRisk > 1e-5))
                        _latex.AddParagraph("В соответствии со статьей~6 и статьей~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1] пожарная безопасность объекта защиты не обеспечивается.");
                    else if (((PersonalRiskInIndustrialZone <= 1e-6) &&
                            (PersonalRiskInCivilianZone <= 1e-8) && (SocialRisk <= 1e-7)))
                        _latex.AddParagraph("В соответствии со статьей~6 и статьей~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1] пожарная безопасность объекта защиты считается обеспеченной.");
                    else
                    {
                        string s1 = "В соответствии со статьей~6 и статьей~93 федерального закона №~123-ФЗ «Технический регламент о требованиях пожарной безопасности»~[1] пожарная безопасность объекта защиты считается обеспеченной";
                        // In the relaxed case the added requirement depends on which values lie in
                        // their band. Only the site risk needs the staff-training measures; only
                        // civilian or social risk needs civilian warning measures; both kinds need
                        // both sets.
                        if ((PersonalRiskInIndustrialZone > 1e-6) &&
                            (PersonalRiskInCivilianZone <= 1e-8) && (SocialRisk <= 1e-7))
                        {
                            s1 += "; при этом, согласно п.~3 статьи~93~[1], «должны быть предусмотрены меры по обучению персонала действиям при пожаре и по социальной защите работников, компенсирующие их работу в условиях повышенного риска».";
                        }
                        else if ((PersonalRiskInIndustrialZone <= 1e-6) &&
                                ((PersonalRiskInCivilianZone > 1e-8) || (SocialRisk > 1e-7)))
                        {
                            s1 += "; при этом, согласно п.~4.1 статьи~93~[1], «должны быть предусмотрены средства оповещения людей, находящихся в жилой зоне, общественно-деловой зоне или зоне рекреационного назначения, о пожаре на производственном объекте, а также дополнительные инженерно-технические и организационные мероприятия по обеспечению их пожарной безопасности и социальной защите».";
                        }
                        else
                        {
                            s1 += "; при этом, согласно п.~3 статьи~93~[1], «должны быть предусмотрены меры по обучению персонала действиям при пожаре и по социальной защите работников, компенсирующие их работу в условиях повышенного риска», и «должны быть предусмотрены средства оповещения людей, находящихся в жилой зоне, общественно-деловой зоне или зоне рекреационного назначения, о пожаре на производственном объекте, а также дополнительные инженерно-технические и организационные мероприятия по обеспечению их пожарной безопасности и социальной защите».";
                        }
                        _latex.AddParagraph(s1);
                    }
                }
            }
        }

        private double CalculateSocialRisk()
        {
            double returnValue;
            // Social risk is the cumulative frequency of events killing 10 or more people. The
            // axis always starts with 1, 5, 10, so after CalculateFN the key is present; the 0
            // fallback covers only a table without it.
            if (!FN.TryGetValue(10, out returnValue))
                return 0;

            return returnValue;
        }

        public Dictionary<int, double> FN
        {
            get;
            private set;
        }
        private void CalculateFN()
        {
            // Each entry pairs an event frequency q (per year) with the civilian death count u it
            // causes.
            var burningValues = new List<(double q, double u)>();
            // Dangers are gathered from the apparatus manager of the first factory in the model,
            // including nested ones.
            var dangers = _model.getFirstObject<IFactory>().getDirectChildCast<CApparatesManager>().GetAllChildsCast<IDanger>();
            double maxU = 0;
            foreach (var danger in dangers)
            {
                // Refreshes each danger's civilian death counts before they are read below.
                danger.UpdateCiviliansDeadCount();

                if (danger is ILiquidFireDanger fd)
                {
                    // Liquid-fire dangers are split by wind key. Each key contributes the
                    // tree-event frequency times that wind's conditional probability, paired with
                    // the death count for that wind.
                    foreach (var pair in fd.getObjectCast<ILiquidFireCalcTask>().ConditionalProbabilitiesByWind)
                    {
                        double U = fd.CiviliansDeadCountByWind[pair.Key];
                        // Wind cases with zero probability or fewer than one death are left out of
                        // the table.
                        if ((pair.Value > 0) && (U >= 1))
                        {
                            burningValues.Add((fd.getObjectCast<ITreeEvent>().Q * pair.Value, U));
                            maxU = Math.Max(maxU, U);
                        }
                    }
                }
                else if (danger.CiviliansDeadCount > 0)
                {
                    // Other dangers contribute their whole tree-event frequency with a single
                    // death count; counts between 0 and 1 pass this check but fall into no bin
                    // later.
                    burningValues.Add((danger.getObjectCast<ITreeEvent>().Q, danger.CiviliansDeadCount));
                    maxU = Math.Max(maxU, danger.CiviliansDeadCount);
                }
            }

            // The axis is sized so that its top value does not exceed the largest death count; for
            // example, maxU = 120 gives 1, 5, 10, 50, 100.
            var axisU = GetBarDiagramAxisNumbers(maxU);

            FN = axisU.ToDictionary(n => n, n => 0.0);

            // Walking the axis from the top means the first n with u >= n is the largest bin not
            // above u; for example, u = 12 lands in bin 10. A u below 1 matches no bin and is
            // dropped.
            var rAxisU = axisU.AsEnumerable().Reverse();
            foreach ((double q, double u) in burningValues)
            {
                foreach (int n in rAxisU)
                    if (u >= n)
                    {
                        FN[n] += q;
                        break;
                    }
            }

            // Turns per-bin frequencies into cumulative ones, so FN[n] is the frequency of events
            // with n or more deaths. For example, with (1e-6, 3) and (2e-7, 12), the bins are
            // FN[1] = 1e-6 and FN[10] = 2e-7, and the result is FN[1] = 1.2e-6, FN[5] = 2e-7,
            // FN[10] = 2e-7. Going in ascending order matters because each bin adds higher bins
            // that have not been summed yet, so nothing is counted twice.
            for (int i = 0; i < axisU.Count - 1; ++i)
            {
                int n1 = axisU[i];
                for (int j = i + 1; j < axisU.Count; ++j)
                {
                    int n2 = axisU[j];
                    FN[n1] += FN[n2];
                }
            }
        }
        /// <summary>
        /// Builds the F-N axis as 1, 5, 10, then 50, 100, 500, 1000, 5000 and so on, alternately
        /// multiplying by 2 and by 5. Values are added while they do not exceed maxValue, and 1, 5
        /// and 10 are always included.
        /// </summary>
        private List<int> GetBarDiagramAxisNumbers(double maxValue)
        {
            List<int> axisU = new List<int>
            {
                1, 5, 10
            };
            int n = 50;
            int c = 0;
            while (maxValue >= n)
            {
                axisU.Add(n);
                // The whole right side is evaluated first, so the multiplier is 2 when c is even
                // and 5 when c is odd, and c increments after each step.
                n *= 2 + 3 * (c++ % 2);
            }

            return axisU;
        }
        #endregion

        #region IChartObject Members
        public string ChartCaption
        {
            get { return "F-N диаграмма социального риска"; }
        }

        public void AddSeries(Nevron.Chart.Wpf.NChartControl nChartControl)
        {
            // Existing charts and legends are removed first, so each call rebuilds the diagram
            // from scratch.
            nChartControl.Charts.Clear();
            nChartControl.Legends.Clear();

            NCartesianChart chart = new NCartesianChart();
            nChartControl.Charts.Add(chart);
            chart.SetPredefinedChartStyle(PredefinedChartStyle.Default);

            chart.Size = new NSizeL(new NLength(80, NRelativeUnit.ParentPercentage),
                                        new NLength(95, NRelativeUnit.ParentPercentage));
            chart.Location = new NPointL(new NLength(10, NRelativeUnit.ParentPercentage),
                                        new NLength(2.5f, NRelativeUnit.ParentPercentage));
            chart.BoundsMode = BoundsMode.Fit;

            // Before any civilian calculation FN is null, and the chart is left empty with only
            // its layout set.
            if (FN == null)
                return;

            NStandardScaleConfigurator leftScale = chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator as NStandardScaleConfigurator;
            leftScale.InnerMajorTickStyle.Visible = false;
            leftScale.LabelValueFormatter = new ZennoRenNevronScientificValueFormatter();
            leftScale.Title.Text = "Частота, год⁻¹";

            NStandardScaleConfigurator bottomScale = chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator as NStandardScaleConfigurator;
            bottomScale.Title.Text = "Среднее количество погибших: N и более";
            bottomScale.InnerMajorTickStyle.Visible = false;
            bottomScale.MajorTickMode = MajorTickMode.AutoMinorCount;
            bottomScale.LabelFitModes = new LabelFitMode[] { LabelFitMode.Rotate };
            bottomScale.AutoLabels = false;
            // Automatic labels are turned off and the axis shows the FN keys, such as 1, 5, 10, as
            // the N values.
            bottomScale.Labels.AddRange(FN.Keys);

            NBarSeries barSeries = (NBarSeries)chart.Series.Add(SeriesType.Bar);
            foreach (var pair in FN)
            {
                // Each bar's height is the cumulative frequency, and its label is the same value
                // in scientific notation.
                barSeries.AddDataPoint(new NDataPoint(pair.Value, pair.Value.ToStringScientific()));
            }

            barSeries.DataLabelStyle.Format = "<label>";
            barSeries.DataLabelStyle.TextStyle.BackplaneStyle.Visible = true;
            barSeries.DataLabelStyle.TextStyle.BackplaneStyle.StandardFrameStyle.Visible = false;

            // Bar width grows with the bar count: 3 bars give 40%, 5 give 60%, and 7 or more are
            // capped at 80%. FN always holds at least 3 entries.
            float percent = 40 + (Math.Min(barSeries.Values.Count, 7) - 3) * 10;
            barSeries.WidthPercent = percent;
        }
        #endregion

        #region ILatexCode Members
        public string LatexCode
        {
            get { return _latex.ToString(); }
        }
        #endregion

        #region Statics
        /// <summary>
        /// Returns the "does not exceed" wording unless risk is strictly greater than norm. A value
        /// equal to the norm or a NaN risk therefore reads as within the norm.
        /// </summary>
        internal static string tl(double risk, double norm)
        {
            if (!(risk > norm)) return "не~превышает";
            return "превышает";
        }
        #endregion
    }
}

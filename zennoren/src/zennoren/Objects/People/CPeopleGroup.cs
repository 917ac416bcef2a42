/*
 * Represents a group of people, either staff or visitors, under a factory's people manager, and
 * combines the personal fire risk worked out by its CPeopleZoneDistribution children. initialize
 * registers properties whose getters and setters read and write the backing fields, and
 * UpdatePropertiesCondition then shows the fields that apply only to visitors. Calculate awaits
 * the children first; CalculateAfterChilds then sums their per-point risks and Rim values, writes
 * a LaTeX report into _latex and gathers the mesh point indices to draw. Changing the enabled
 * state, the category or the count calls Clear on the people manager and posts
 * ObjectPropertyChanged; Clear resets this group's results to NaN or empty.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using zennoren.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.People
{
    /// <summary>
    /// The risk members are filled from CPeopleZoneDistribution children, so they hold results only
    /// after Calculate has finished and before the next Clear.
    /// </summary>
    internal class CPeopleGroup : CObject, IPeopleGroup
    {
        protected string _Description = "";
        protected bool _IsEnabled = true;
        /// <summary>
        /// The default category is Staff. The pair stores the localized label together with the
        /// enum value, and the rest of the class compares only Value.
        /// </summary>
        protected KeyValuePair<string, int> _PeopleCategory =
            new KeyValuePair<string, int>(EPeopleCategory.Staff.ToLocalizedString(), (int)EPeopleCategory.Staff);
        /// <summary>
        /// The default is 10. The property editor enforces MinValue = 1, but the PeopleCount setter
        /// below assigns without that check.
        /// </summary>
        protected int _PeopleCount = 10;
        protected int _PeopleDistribution;
        /// <summary>
        /// NaN means no calculation yet. Clear sets these back to NaN, and CalculateAfterChilds
        /// overwrites them.
        /// </summary>
        private double _PersonalRiskInCivilianZone = double.NaN;
        private double _PersonalRiskInIndustrialZone = double.NaN;
        public override string getDefaultName() => Resources.PeopleGroup;
        public override bool isCreatable() => true;

        public string Description
        {
            get => _Description;
            set => setPropertyValue("Description", value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            // The value is stored through setPropertyValue so the registered property is updated.
            // Results held by the people manager are then cleared because the group's
            // participation changed; if the cast finds no manager, the clear is skipped.
            set
            {
                setPropertyValue("IsEnabled", value);
                getObjectCast<IPeopleManager>()?.Clear();
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            }
        }
        /// <summary>
        /// Staff gives "PeopleGroupStaff.png", and every other category value, Visitors included,
        /// gives "PeopleGroup.png".
        /// </summary>
        public string ImageName => _PeopleCategory.Value == (int)EPeopleCategory.Staff ? "PeopleGroupStaff.png" : "PeopleGroup.png";

        /// <summary>
        /// Goes from obj to its CFactory and then to that factory's direct IPeopleManager child. A
        /// null at either step yields null.
        /// </summary>
        public override IObject castToParent(IObject obj) =>
            (obj?.getObjectCast<CFactory>())?.getDirectChildCast<IPeopleManager>();

        public override void initialize()
        {
            base.initialize();

            // The property is hidden but still registered, so the IsEnabled setter's
            // setPropertyValue call has a target.
            CBoolProperty isEnabled = new CBoolProperty("IsEnabled", this, () => _IsEnabled, v => _IsEnabled = v) { IsVisible = false };
            addProperty(isEnabled);

            CStringProperty description = new CStringProperty("Description", this, () => _Description, v => _Description = v)
            {
                DisplayName = Resources.Description, Category = "00_Identification",
                MinWidthEditField = 200, AcceptsReturn = true
            };
            addProperty(description);

            // OnChange runs on any change while notifications are enabled: it recomputes
            // visibility, sends the IS_IDF_USED query and notifies listeners. OnChangedByUser also
            // clears the manager's results.
            CComboBoxProperty peopleCategory =
                new CComboBoxProperty("PeopleCategory", this, () => _PeopleCategory, v => _PeopleCategory = v)
                {DisplayName = Resources.PeopleCategory, MinWidthEditField = 150, Category = "10_Calc",
                OnChange = _ =>
                {
                    if (IsChangeNotificationEnabled)
                    {
                        UpdatePropertiesCondition();
                        MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.IS_IDF_USED);
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    }
                }, OnChangedByUser = _ =>
                {
                    getObjectCast<IPeopleManager>()?.Clear();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }};
            // The items use the same label/value pairs as _PeopleCategory, so the stored pair
            // matches an entry in the list.
            peopleCategory.Items.Add(EPeopleCategory.Staff.ToLocalizedString(), (int) EPeopleCategory.Staff);
            peopleCategory.Items.Add(EPeopleCategory.Visitors.ToLocalizedString(),  (int) EPeopleCategory.Visitors);
            addProperty(peopleCategory);

            // Hidden by default. UpdatePropertiesCondition makes it visible only when the category
            // is Visitors.
            CIntProperty peopleCount =
                new CIntProperty("PeopleCount", this, () => _PeopleCount, v => _PeopleCount = v)
                { DisplayName = Resources.PeopleCount, Category = "10_Calc", MinWidthEditField = 150, MinValue = 1, MeasureUnit = telrara.Properties.Resources.muMan, IsVisible = false,
                OnChangedByUser = _ =>
                {
                    getObjectCast<IPeopleManager>()?.Clear();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }};
            addProperty(peopleCount);

            // Has no display name and is edited through the custom editor named by EditorType.
            CIntProperty peopleDistribution = new CIntProperty("PeopleDistribution", this, () => _PeopleDistribution, v => _PeopleDistribution = v)
            {
                Category = "10_Calc",
                EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.PeopleDistributionPropertyEditor"
            };
            addProperty(peopleDistribution);

            // Read-only result written only by CalculateAfterChilds. Format "e3" shows it in
            // scientific notation with three decimals.
            CDoubleProperty personalRiskInIndustrialZone = new CDoubleProperty("PersonalRiskInIndustrialZone", this, () => _PersonalRiskInIndustrialZone,
                v => _PersonalRiskInIndustrialZone = v)
            { DisplayName = Resources.PersonalRiskInIndustrialZone, ToolTip = Resources.PersonalRiskInIndustrialZoneToolTip, Category = "20_Calc", Format = "e3", MeasureUnit = telrara.Properties.Resources.muPerYear,
            IsReadOnly = true, EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PropertyEditorWithComment", Tag = 1000000 };
            addProperty(personalRiskInIndustrialZone);

            // Hidden unless the category is Visitors, which is also the only case in which
            // CalculateAfterChilds gives it a summed value.
            CDoubleProperty personalRiskInCivilianZone = new CDoubleProperty("PersonalRiskInCivilianZone", this, () => _PersonalRiskInCivilianZone,
                v => _PersonalRiskInCivilianZone = v)
            { DisplayName = Resources.PersonalRiskInCivilianZone, ToolTip = Resources.PersonalRiskInCivilianZoneToolTip, Category = "20_Calc", Format = "e3", MeasureUnit = telrara.Properties.Resources.muPerYear,
                IsVisible = false, IsReadOnly = true, EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PropertyEditorWithComment", Tag = 100000000 };
            addProperty(personalRiskInCivilianZone);

            // Backs IOrderedObject.Order. -1 is the value before any order is assigned.
            CIntProperty order = new CIntProperty("Order", this, () => _order, v => _order = v) { Category = "Order", DisplayName = "Order", IsVisible = false };
            addProperty(order);
        }

        public override object Clone() => cloneSelf();
        public override object cloneSelf() => base.cloneSelf();
        /// <summary>
        /// Matches this group's distributions to src's by name; Find takes the first match, and
        /// source entries with no match are skipped. Every source distribution must expose all six
        /// named properties, because getProperty's result is used without a null check. Values are
        /// written through setPropertyValue rather than directly into fields.
        /// </summary>
        public void CopyPeopleZoneDistributionProperties(IPeopleGroup src)
        {
            string[] props = { "Qim", "myQim", "myPmin", "myPmax", "myRim", "Rim" };

            List<IPeopleZoneDistribution> thisDistributions = new List<IPeopleZoneDistribution>();
            getAllChildsCast<IPeopleZoneDistribution>(thisDistributions);

            List<IPeopleZoneDistribution> srcDistributions = new List<IPeopleZoneDistribution>();
            src.getAllChildsCast<IPeopleZoneDistribution>(srcDistributions);

            foreach (IPeopleZoneDistribution src_d in srcDistributions)
            {
                IPeopleZoneDistribution d = thisDistributions.Find(x => x.getName() == src_d.getName());
                if (d != null)
                {
                    foreach (string propName in props)
                        d.setPropertyValue(propName, src_d.getProperty(propName).getValueAsObject());
                }
            }
        }

        /// <summary>
        /// Property visibility is not restored by loading, so it is recomputed from the category
        /// that was loaded.
        /// </summary>
        public override void afterLoad()
        {
            base.afterLoad();
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// The setter replaces the pair directly. It sends no change notification and does not call
        /// UpdatePropertiesCondition, so callers must refresh visibility themselves.
        /// </summary>
        public EPeopleCategory PeopleCategory
        {
            get => (EPeopleCategory)_PeopleCategory.Value;
            set => _PeopleCategory = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); 
        }

        public int PeopleCount
        {
            get => _PeopleCount;
            set => _PeopleCount = value;
        }

        public double PersonalRiskInIndustrialZone => _PersonalRiskInIndustrialZone;
        public double PersonalRiskInCivilianZone => _PersonalRiskInCivilianZone;

        /// <summary>
        /// Both visitor-only properties follow the category. The null checks cover calls made
        /// before initialize has registered them.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);

            IProperty propPeopleCount = getProperty("PeopleCount");
            if (propPeopleCount != null)
                propPeopleCount.IsVisible = _PeopleCategory.Value == (int)EPeopleCategory.Visitors;

            IProperty propPersonalRiskInCivilianZone = getProperty("PersonalRiskInCivilianZone");
            if (propPersonalRiskInCivilianZone != null)
                propPersonalRiskInCivilianZone.IsVisible = _PeopleCategory.Value == (int)EPeopleCategory.Visitors;
        }

        /// <summary>
        /// ClearEntity (empty here) runs first, then base.Destroy, and then Clear discards the
        /// calculated results.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();
            base.Destroy();
            Clear();
        }

        /// <summary>
        /// RiskValuesInPoints is null before the first calculation, hence the null-conditional.
        /// After the local results are reset, ClearChilds passes the clear on to the children.
        /// </summary>
        public void Clear()
        {
            RiskValuesInPoints?.Clear();
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            _PersonalRiskInIndustrialZone = double.NaN;
            _PersonalRiskInCivilianZone = double.NaN;
            _latex?.Clear();
            this.ClearChilds(this);
        }

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            
        }

        /// <summary>
        /// The children must finish first, because CalculateAfterChilds reads their
        /// RiskValuesInPoints, Rim and PointsForEntity.
        /// </summary>
        public async Task Calculate(CancellationToken cancellationToken)
        {
            await this.CalculateChilds(this, cancellationToken);
            CalculateAfterChilds();
        }

        /// <summary>
        /// Sums the children's values point by point over the factory's mesh. Each child's
        /// RiskValuesInPoints needs at least as many entries as CalcMesh.Points. For example, two
        /// children with 1e-6 and 4e-6 at index 7 give 5e-6 at index 7.
        /// </summary>
        private void CalculateAfterChilds()
        {
            List<CPeopleZoneDistribution> childs = getChildsCast<CPeopleZoneDistribution>();

            RiskValuesInPoints = new List<double>(Enumerable.Range(0, _model.getFirstObject<CFactory>().CalcMesh.Points.Count).Select(i =>
                childs.Sum(ch => ch.RiskValuesInPoints[i])));

            // Only children linked to an industrial zone count here; industrial buildings are
            // industrial zones too, so this matches the report below. Example: child Rim values of
            // 2e-6 and 3e-6 give a total of 5e-6 per year.
            _PersonalRiskInIndustrialZone = childs.Where(ch => ch.LinkedZone is IIndustrialZone)
                .Sum(ch => ch.Rim);
            // Staff groups end up with 0 here, not NaN, after a calculation.
            _PersonalRiskInCivilianZone = 0;
            if (_PeopleCategory.Value == (int)EPeopleCategory.Visitors)
                _PersonalRiskInCivilianZone = childs.Where(ch => ch.LinkedZone is ICivilianZone)
                    .Sum(ch => ch.Rim);

            // The report is written after the sums because its total rows read the risk
            // properties. PointsForEntity only grows here; only Clear empties it.
            GenerateReport();
            childs.ForEach(ch =>
                PointsForEntity.UnionWith(ch.PointsForEntity));
        }

        /// <summary>
        /// Each collected index becomes a 3D point with the mesh X and Y and the summed risk as Z.
        /// The legend takes log10 of the values, so 1e-6 maps to level -6, and labels are built
        /// from the integer level by ToPowerOfTenString.
        /// </summary>
        private void CreateFieldPoints()
        {
            List<System.Drawing.Point> calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
            IEnumerable<Point3D> pts3d = PointsForEntity.Select(i =>
            {
                System.Drawing.Point pt = calcMeshPoints[i];
                double val = RiskValuesInPoints[i];
                return new Point3D(pt.X, pt.Y, val);
            });
            ZennoRenLegend riskLegend = new ZennoRenLegend() { Title = Resources.PersonalRisk, Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = v => Math.Log10(v),
                LegendRanges_key = "PersonalRiskLegendRanges",
                LevelToStringConverter = level => CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPersonalRiskLegendSmooth",
                Visible = false
            };
            FieldPoints.AddRange(pts3d);
            FieldPoints.Legend = riskLegend;
            FieldPoints.UpdateEntities();
        }

        /// <summary>
        /// Empty until Calculate has run, and emptied by Clear.
        /// </summary>
        public string LatexCode => _latex.ToString();

        /// <summary>
        /// Appends up to two LaTeX subsections to _latex. The first covers children linked to an
        /// industrial zone or industrial building, and the second children linked to a civilian
        /// zone. Only children with nonzero Qim count, and a subsection is written only if at least
        /// one such child exists.
        /// </summary>
        private void GenerateReport()
        {
            var industrialZoneDistributions = getChildsCast<IPeopleZoneDistribution>()
                .Where(d => (d.LinkedZone is IIndustrialZone || d.LinkedZone is IIndustrialBuilding) && d.Qim != 0);

            if (industrialZoneDistributions.Any())
                using (new CLatexSubSection(_latex, "Индивидуальный пожарный риск в зданиях и на территории объекта"))
                {
                    // Describes the formula R_m = Σ q_im·P(i) and its terms, then adds the results
                    // table.
                    _latex.AddParagraph("Индивидуальный пожарный риск в зданиях и на территории объекта для работника (посетителя)~$" +
                        "m" + "$ объекта определяется по формуле:");
                    _latex.AddEquation("R_m = \\sum_{i=1}^I q_{im} \\cdot P(i) \\text{,}");
                    _latex.AddParagraph("где $P(i)$ -- интегрированная по площади величина" +
                        " потенциального риска в $i$-ой области территории объекта, год⁻¹;");
                    _latex.AddParagraph("$q_{im}$ -- вероятность присутствия работника" +
                        " (посетителя) $m$ в $i$-ой области территории объекта.");
                    _latex.AddParagraph("Результаты расчетов приведены в таблице.");
                    AddIndividualRiskTable("Расчет индивидуального пожарного риска в зданиях и на территории объекта",
                        industrialZoneDistributions, "PersonalRiskInIndustrialZone");
                }

            var civilianZoneDistributions = getChildsCast<IPeopleZoneDistribution>()
                .Where(d => d.LinkedZone is ICivilianZone && d.Qim != 0);

            if (civilianZoneDistributions.Any())
                using (new CLatexSubSection(_latex, "Индивидуальный пожарный риск для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта"))
                {
                    // Describes the formula R_i = P_i·q_i and how q_i is chosen, then adds the
                    // results table.
                    _latex.AddParagraph("Для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта," +
                        " индивидуальный пожарный риск принимается на основе потенциального риска в этих зонах" +
                        " и доли времени присутствия людей в зданиях, прочих открытых территориях, расположенных в жилой, общественно-деловой" +
                        " или рекреационной зонах вблизи производственного объекта и вычисляется по формуле:"
                    );
                    _latex.AddEquation("R_i = P_i \\cdot q_i \\text{,}");
                    _latex.AddParagraph("где $P_i$ -- интегрированная по площади величина потенциального риска в месте расположения указанных зданий," +
                        " а также прочих открытых территорий в жилой, общественно-деловой или рекреационной зонах,~год⁻¹;");
                    _latex.AddParagraph("$q_i$ -- доля времени присутствия, принимаемая:" +
                        " для зданий класса функциональной пожарной опасности Ф1~–~1; для зданий классов функциональной пожарной опасности Ф2, Ф3, Ф4 и Ф5 – доля времени присутствия людей в соответствии" +
                        " с организационно-распорядительными документами для этих зданий; для прочих открытых территорий в общественно-деловой или рекреационных зонах определяется на основе времени нахождения в них людей," +
                        " а при отсутствии сведений ее следует принимать равной~1.");
                    _latex.AddParagraph("Результаты расчетов приведены в таблице.");
                    AddIndividualRiskTable("Расчет индивидуального пожарного риска вблизи объекта", civilianZoneDistributions, 
                        "PersonalRiskInCivilianZone");
                }

            // Builds a four-column table (widths 0.5, 0.1, 0.2, 0.2) holding name, q, P and R,
            // with one row per distribution.
            void AddIndividualRiskTable(string tableCaption, IEnumerable<IPeopleZoneDistribution> distrs, string riskName)
            {
                using (CLatexTable table = _latex.NewTable(tableCaption, new[] { 0.5, 0.1, 0.2, 0.2 }))
                {
                    table.AddRow(new[] { "Здание, область территории объекта", "$q$", "$P$, год⁻¹", "$R$, год⁻¹" });

                    List<(string, string, string, string)> rows = new List<(string, string, string, string)>();
                    void addToRows(string name, IPeopleZoneDistribution distr)
                    {
                        string q = "$" + distr.Str("myQim") + "$";
                        // P is recovered from the stored values. For example, myRim 2e-6 with
                        // myQim 0.5 gives P = 4e-6.
                        double p_inverse_val = distr.myRim / distr.myQim;
                        string p_inverse = "$" + p_inverse_val.ToStringExToLatex("e3") + "$";
                        string r = "$" + distr.Str("myRim") + "$";
                        rows.Add((name, q, p_inverse, r));
                    }
                    foreach (IPeopleZoneDistribution districtDistribution in distrs)
                    {
                        // A distribution that has child distributions is expanded: it lists each
                        // child with Qim > 0, plus a row for the rest of the territory when the
                        // parent's own myQim exceeds 1e-6. A distribution without children is
                        // listed as a single row.
                        List<IPeopleZoneDistribution> buildingDistributions = districtDistribution.getChildsCast<IPeopleZoneDistribution>();

                        if (buildingDistributions.Any())
                        {
                            foreach (IPeopleZoneDistribution buildingDistribution in buildingDistributions
                                .Where(s => s.Qim > 0))
                                addToRows(buildingDistribution.getName().ToLatexValidString(), buildingDistribution);

                            if (districtDistribution.myQim > 1e-6)
                                addToRows("ост. часть территории", districtDistribution);
                        }
                        else addToRows(districtDistribution.getName().ToLatexValidString(), districtDistribution);
                    }

                    foreach ((string name, string q, string p, string r) in rows)
                        table.AddRow(new[] { name, q, p, r });

                    // A total row is added only when there is more than one row. It spans the
                    // first three columns and shows this group's property named riskName,
                    // formatted by Str.
                    if (rows.Count > 1)
                        table.AddRow(new[] { CLatexTable.MulticolumnLeft(3, "Итого: $R_m =$"), "$" + this.Str(riskName) + "$" });   
                }
            }
        }

        #region *** IRiskObject ***

        /// <summary>
        /// Null until the first Calculate. Each calculation assigns a new list with one entry per
        /// mesh point.
        /// </summary>
        public List<double> RiskValuesInPoints { get; protected set; }

        #endregion *** IRiskObject ***

        #region *** IGraphicObject ***

        public void ClearEntity()
        {
        }

        public void UpdateEntities() { }

        #endregion *** IGraphicObject ***

        #region *** ISelectedEntityObject ***

        /// <summary>
        /// The field is shown only when the group is selected and the IsRiskVisible setting
        /// (default true) allows it. Points are built lazily, and only when FieldPoints is empty
        /// and there are collected indices.
        /// </summary>
        public void SetSelectedEntity(bool selected)
        {
            bool isVisible = selected && ConfigBus.getParameter("IsRiskVisible", true);
            if (isVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
                CreateFieldPoints();
            FieldPoints.Visible = isVisible;
        }

        #endregion *** ISelectedEntityObject ***

        public string ScreenshotCaption => getDefaultName();

        /// <summary>
        /// There is no single entity; the drawing goes through FieldPoints.
        /// </summary>
        public Entity GetEntity() => null;

        #region *** IOrderedObject ***

        public int Order { get => _order; set => _order = value; }

        #endregion *** IOrderedObject ***

        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();
        /// <summary>
        /// Holds indices into the factory's CalcMesh.Points for points that have risk values to
        /// draw; it is filled from the children in CalculateAfterChilds.
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        protected StringBuilder _latex = new StringBuilder();

        /// <summary>
        /// Initial order value shared with the Order property.
        /// </summary>
        protected int _order = -1;

        public void OnGeometryChange()
        {
            
        }

    }
}

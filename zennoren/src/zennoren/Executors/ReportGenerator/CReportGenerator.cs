/*
 * Builds a fire-risk calculation report as LaTeX source from the model's factory object and writes
 * it to a file. GenerateReport walks the factory's managers for apparatuses, zones, people and
 * results, and emits chapters in a fixed order into one CLatexDocument whose text collects in a
 * StringBuilder. The middle chapters come from ReportGroupingByMethodic or
 * ReportGroupingByApparates, chosen by a configuration option; both reuse the Add...CalcTask and
 * Add...Danger helpers. Those grouping methods store scenario numbers on the danger events, and
 * the social risk table reads them later, so the grouping step must run first. Screenshots and
 * charts are saved to temporary files that the LaTeX figures point to, and the progress dialog
 * advances per chapter toward the total given by GetReportProgressStepsCount.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Controls;
using telrara.Model;
using telrara.Objects;
using LaTeX;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Calculation;
using zennoren.Controls.Dialogs;
using zennoren.Executors.Properties;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.TextFormatting;
using static zennoren.BaseClasses.LaTeX.CLatexExtentions;
using PromApparates = zennoren.BaseClasses.Apparates;

namespace zennoren.Executors.ReportGenerator
{
    /// <summary>
    /// Keeps no per-report state in its fields. Scenario counters, result lists and temporary file
    /// names all live in locals of each call, and the fields only hold the model, the shared
    /// comparer and the options buffer.
    /// </summary>
    public class CReportGenerator
    {
        /// <summary>
        /// Source of the factory object. Every entry point asks it for the first IFactory and works
        /// only with that one.
        /// </summary>
        readonly IModel _model;
        /// <summary>
        /// Shared comparer used for every Sort and OrderBy in the report. Sibling zones,
        /// apparatuses, people groups and results therefore appear in the same relative order in
        /// every chapter and in the scenario numbering.
        /// </summary>
        readonly ZennoRenObjectComparer _zennoRenObjectComparer = new ZennoRenObjectComparer();
        /// <summary>
        /// Read for all report options: which grouping is used, full or short detail, which charts
        /// and screenshots are included, and which appendix sections are added.
        /// </summary>
        readonly ConfigBusBuffer _configBusBuffer = new ConfigBusBuffer();

        public CReportGenerator(IModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Returns the number of progress increments that a report will make. GenerateReport itself
        /// increments eight times, once per top-level step. Methodic grouping adds four more, one
        /// per chapter, giving 8 + 4 = 12. Apparatus grouping adds one per enabled apparatus
        /// chapter, which the second branch estimates by counting all enabled IObjectWithSubstance
        /// descendants of the factory. Example: apparatus grouping with five enabled apparatuses
        /// gives 8 + 5 = 13.
        /// </summary>
        public int GetReportProgressStepsCount()
        {
            if (_configBusBuffer.Report.IsReportGroupingByMethodic)
                return 12;
            else
                return 8 +
                    _model.getFirstObject<IFactory>().
                    GetAllChildsCast<IObjectWithSubstance>().
                    Count(app => app.IsEnabled);
        }

        /// <summary>
        /// Writes the complete report to reportFileName and then closes the progress dialog. If any
        /// step throws, for example on an unknown calculation reason, the exception leaves before
        /// File.WriteAllText, so no file is written and this method does not close the dialog.
        /// </summary>
        public void GenerateReport(string reportFileName)
        {
            // The four managers are looked up as direct children of the factory. Only
            // resultsManager is treated as optional below, where it is accessed with ?.; the
            // others are dereferenced without checks.
            IFactory factory = _model.getFirstObject<IFactory>();
            PromApparates.IApparatesManager apparatesManager = factory.getDirectChildCast<PromApparates.IApparatesManager>();
            IZonesManager zonesManager = factory.getDirectChildCast<IZonesManager>();
            IPeopleManager peopleManager = factory.getDirectChildCast<IPeopleManager>();
            IResultsManager resultsManager = factory.getDirectChildCast<IResultsManager>();

            StringBuilder LatexCodeSB;
            // The document hands out, through the out parameter, the StringBuilder it writes into.
            // That builder is read only after this using block has disposed the document, so the
            // file receives the text as it stands after disposal.
            using (CLatexDocument LatexDocument = new CLatexDocument(out LatexCodeSB))
            {
                // Emits one sub-subsection with a property table per zone and then recurses into
                // that zone's child zones. The output is depth-first in comparer order. The list
                // passed in is sorted in place, so callers must not rely on its previous order.
                void AddZonesProperties(List<IZone> zones)
                {
                    zones.Sort(_zennoRenObjectComparer);
                    foreach (IZone zone in zones)
                    {
                        using (LatexDocument.NewSubSubSection(
                            zone.getName().ToLatexValidString()))
                        {
                            // The table caption is the zone's Description text when that property
                            // exists as a CStringProperty; otherwise the caption stays empty.
                            string latexTableCaption = string.Empty;
                            if (zone.getProperty("Description") is CStringProperty zoneDescription)
                                latexTableCaption = zoneDescription.getValue().ToLatexValidString();
                            using (CLatexTable table = LatexDocument.NewTable(latexTableCaption, 0.7, 0.3))
                            {
                                table.AddRow("Параметр", "Значение");
                                // OrderBy is stable, so sorting first by Order and then by
                                // Category gives rows grouped by Category with Order kept inside
                                // each category. Example: (B,1), (A,2), (A,1) come out as A1, A2,
                                // B1.
                                foreach (IProperty prop in zone.getProperties().OrderBy(p => p.Order).OrderBy(p => p.Category))
                                {
                                    // Name is skipped because it already titles the
                                    // sub-subsection. Hidden properties and properties not flagged
                                    // for the report are dropped.
                                    if (prop.Name != "Name" && prop.IsVisible && prop.isInReport)
                                    {
                                        // The IsOverflowExcluded flag gets a row only when it is
                                        // true; a false value adds no row. Every other property
                                        // that passes the filter above gets a row.
                                        if (!(prop is CBoolProperty bProp && bProp.Name == "IsOverflowExcluded" && !bProp.getValue()))
                                            table.AddRow(prop.DisplayName, prop.ToFormattedString());
                                    }
                                }
                            }
                        }
                        // The recursion runs after the zone's sub-subsection has been closed.
                        // Child zones therefore become sibling sub-subsections that follow their
                        // parent, not sections nested inside it.
                        AddZonesProperties(zone.getChildsCast<IZone>());
                    }
                }

                // Everything below that changes the view or risk visibility runs inside these two
                // storage objects, and they are disposed when this block ends. Several steps
                // toggle IsRiskVisible and the viewport projection within that lifetime.
                using (new ConfigBus.ParameterStorage("IsRiskVisible"))
                using (new ViewportLayoutStateStorage())
                {
                    // A 2D report uses the top view and otherwise a trimetric view. The choice is
                    // also written to Is2DView and announced with a viewport update message, so
                    // that later screenshots are taken in the chosen projection.
                    bool isScreenShot2D = ConfigBus.getParameter("IsReportScreenShot2D", false);

                    if (isScreenShot2D)
                        ViewportLayoutHelper.SetView_Top();
                    else
                        ViewportLayoutHelper.SetView_Trimetric();

                    ConfigBus.setParameter("Is2DView", isScreenShot2D);
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_2D3D_VIEW, null);


                    // string.Format turns the doubled braces into literal LaTeX braces. Example:
                    // factory name Plant gives \title{Plant \\Расчет...}, where the two
                    // backslashes of the verbatim string form a LaTeX line break inside the title.
                    LatexDocument.AppendLine(string.Format(@"\title{{{0} \\Расчет пожарного риска}}",
                        factory.getName().ToLatexValidString()));
                    // The author line is the ProgramName parameter, or the empty default when that
                    // parameter is not set.
                    LatexDocument.AppendLine(string.Format(@"\author{{{0}}}", ParameterBus.getParameter("ProgramName", string.Empty)));
                    LatexDocument.AppendLine(@"\maketitle");

                    // The intro text comes from resources, with the placeholders <FactoryName/>
                    // and <FactoryAddress/> replaced by the escaped factory name and address.
                    // Every top-level chapter ends with one progress increment.
                    using (CLatexChapter chapter0 = LatexDocument.NewChapter("Наименование и адрес объекта защиты"))
                    {
                        string intro = Properties.Resources.Intro.Replace("<FactoryName/>", factory.Name.ToLatexValidString());
                        intro = intro.Replace("<FactoryAddress/>", factory.Address.ToLatexValidString());
                        LatexDocument.AppendLine(intro);
                        ZennoRenProgressDialog.IncProgress();
                    };

                    // Source-data chapter. It holds location, climate, territory, substances and
                    // equipment, and ends with fixed sentences about safety systems.
                    using (CLatexChapter chapter1 = LatexDocument.NewChapter("Исходные данные для проведения расчета"))
                    {
                        using (CLatexSection subChapter1 = LatexDocument.NewSection("Наименование и место расположения объекта защиты"))
                        {
                            LatexDocument.AddParagraph("Наименование объекта защиты: " + factory.Name.ToLatexValidString() + ".");
                            LatexDocument.AddParagraph("Объект расположен по адресу: " + factory.Address.ToLatexValidString() + ".");
                        }

                        using (CLatexSection subChapter2 = LatexDocument.NewSection("Данные о природно-климатических условиях"))
                        {
                            // The sentence citing the climate source is written only when a city
                            // is given. The region prefix is added only when the region is set and
                            // is not the all-regions value. Example: region R and city C give "(R,
                            // C)"; a city alone gives "(C)".
                            if (!string.IsNullOrWhiteSpace(factory.City))
                            {
                                string region = string.IsNullOrWhiteSpace(factory.Region) || factory.Region.Equals("Все регионы") ?
                                    string.Empty : factory.Region + ", ";
                                LatexDocument.AddParagraph("Характеристики климатической зоны приняты по [6] (" + region + factory.City + ").");
                            }

                            // Formatted values are wrapped in $ signs so that they render in LaTeX
                            // math mode; the same pattern is used for numeric cells throughout the
                            // report.
                            LatexDocument.AddParagraph("Максимальная температура воздуха в климатической зоне: $" + factory.StrF("T") + "$.");
                            LatexDocument.AddParagraph("Повторяемость ветра:");
                            // Nine columns: a 0.2-wide label column and eight 0.1-wide columns,
                            // one per wind direction, with widths summing to 1.0.
                            using (CLatexTable table = LatexDocument.NewTable(string.Empty,
                                0.2, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1))
                            {
                                List<string> rows1 = new List<string> { "направление" };
                                // \% escapes the percent sign. In LaTeX a bare % starts a comment
                                // and would drop the rest of the line.
                                List<string> rows2 = new List<string> { @"вероятность, \%" };
                                // The directions are listed in a fixed sequence, N, NW, W, SW, S,
                                // SE, E, NE, so the column order does not depend on how
                                // WindPercent stores its entries.
                                foreach (EWindDirection direction in new EWindDirection[] {
                                    EWindDirection.N, EWindDirection.NW, EWindDirection.W, EWindDirection.SW,
                                    EWindDirection.S, EWindDirection.SE, EWindDirection.E, EWindDirection.NE })
                                {
                                    rows1.Add(direction.ToLocalizedShort());
                                    rows2.Add($"${factory.WindPercent[direction]}$");
                                }
                                table.AddRow(rows1.ToArray());
                                table.AddRow(rows2.ToArray());
                            }
                            LatexDocument.AddParagraph($"Максимальная скорость ветра: ${factory.WindVelocity}$~м/с.");
                            LatexDocument.AddParagraph($@"Вероятность штиля: ${factory.WindlessPercent}$~\%.");
                        }

                        // Territory section. It covers the factory zone with its nested zones, the
                        // free-standing shields, and any civilian zones nearby.
                        using (CLatexSection subChapter3 = LatexDocument.NewSection("Характеристики территории"))
                        {
                            using (CLatexSubSection section = LatexDocument.NewSubSection("Территория объекта"))
                            {
                                // The factory territory zone is passed as a one-element list so
                                // that the same recursive helper also prints all the zones nested
                                // under it.
                                AddZonesProperties(new List<IZone> { zonesManager.getChildCast<IFactoryZone>() });

                                // Shields that are not buildings get their own property table, and
                                // buildings are excluded here. Unlike zones, shields have no
                                // IsOverflowExcluded special case and are not recursed into.
                                foreach (IShield shield in zonesManager.getChildsCast<IShield>().Where(s => !(s is IBuilding))
                                    .OrderBy(s => s, _zennoRenObjectComparer))
                                {
                                    using (LatexDocument.NewSubSubSection(shield.getName().ToLatexValidString()))
                                    {
                                        string latexTableCaption = string.Empty;
                                        if (shield.getProperty("Description") is CStringProperty shieldDescription)
                                            latexTableCaption = shieldDescription.getValue().ToLatexValidString();
                                        using (CLatexTable table = LatexDocument.NewTable(latexTableCaption, 0.7, 0.3))
                                        {
                                            table.AddRow("Параметр", "Значение");
                                            foreach (IProperty prop in shield.getProperties().OrderBy(p => p.Order).OrderBy(p => p.Category))
                                            {
                                                if (prop.Name != "Name" && prop.IsVisible && prop.isInReport)
                                                    table.AddRow(prop.DisplayName, prop.ToFormattedString());
                                            }
                                        }
                                    }
                                }
                            }

                            // Nearby civilian zones get a subsection only if at least one exists,
                            // so an empty list produces no empty heading.
                            List<IZone> civilianZones = zonesManager.getChildsCast<ICivilianZone>().ToList<IZone>();
                            if (civilianZones.Any())
                            {
                                using (CLatexSubSection subChapter32 = LatexDocument.NewSubSection("Жилые, общественно-деловые и рекреационные зоны вблизи объекта"))
                                {
                                    AddZonesProperties(civilianZones);
                                }
                            }
                        }

                        using (CLatexSection subChapter4 = LatexDocument.NewSection("Характеристики применяемых горючих веществ и материалов"))
                        {
                            // Each substance used by at least one enabled apparatus is reported
                            // once. The HashSet drops repeats when several apparatuses share the
                            // same substance object.
                            foreach (IBurnableSubstance substance in
                                new HashSet<IBurnableSubstance>(apparatesManager.getChildsCast<IObjectWithSubstance>()
                                .Where(app => app.IsEnabled).Select(app => app.Substance)
                                .OrderBy(s => s, _zennoRenObjectComparer)))
                            {
                                using (LatexDocument.NewSubSection(substance.SubstanceName.ToLatexValidString()))
                                {
                                    using (CLatexTable table = LatexDocument.NewTable(string.Empty, 0.7, 0.3))
                                    {
                                        table.AddRow("Параметр", "Значение");
                                        foreach (IProperty prop in substance.getProperties().OrderBy(p => p.Order).OrderBy(p => p.Category))
                                        {
                                            // Only properties tagged Main are listed. Unlike the
                                            // zone tables, IsVisible is not checked here, and both
                                            // the display name and the value are escaped for
                                            // LaTeX.
                                            if (prop.Name != "Name" && prop.isInReport && prop.Tag == (int)EAllPropertyParamsTags.Main) //Только main-свойства
                                                table.AddRow(prop.DisplayName.ToLatexValidString(), prop.ToFormattedString().ToLatexValidString());
                                        }
                                    }
                                }
                            }
                        }

                        using (CLatexSection subChapter5 = LatexDocument.NewSection("Характеристики технологического оборудования"))
                        {
                            // Equipment tables come from the local function
                            // AddApparatesProperties, declared further down in this method. C#
                            // local functions can be called anywhere in their enclosing block,
                            // even before their declaration.
                            AddApparatesProperties(
                                apparatesManager.getChildsCast<IObjectWithSubstance>());
                        }

                        using (CLatexSection subChapter6 = LatexDocument.NewSection("Характеристики применяемых систем безопасности"))
                        {
                            // The safety-systems section is fixed text and does not depend on the
                            // model.
                            LatexDocument.AddParagraph("Приводятся данные:");
                            LatexDocument.AddParagraph("о наличии и местах размещения запорной арматуры;");
                            LatexDocument.AddParagraph("о чувствительности и времени срабатывания систем контроля утечек, газоанализаторов;");
                            LatexDocument.AddParagraph("о наличии систем контроля и управления системами безопасности, их алгоритмах работы при развитии аварии и иное (при необходимости).");
                        }

                        ZennoRenProgressDialog.IncProgress();
                    };

                    // The methodology chapter is copied verbatim from resources, followed by one
                    // progress increment.
                    using (CLatexChapter chapter2 = LatexDocument.NewChapter("Наименование использованной методики расчета по оценке пожарного риска"))
                    {
                        LatexDocument.AppendLine(Properties.Resources.MethodDescription);
                        ZennoRenProgressDialog.IncProgress();
                    }

                    using (CLatexChapter chapter3 = LatexDocument.NewChapter("Анализ пожарной опасности объекта защиты"))
                    {
                        // Only the two known calculation reasons produce text. Any other value
                        // throws ArgumentException, which aborts the whole report before the file
                        // is written.
                        switch (factory.ReasonForCalculation)
                        {
                            case ReasonForCalculation.StandardViolation:
                                LatexDocument.AddParagraph("Расчет по оценке пожарного риска проводится с целью подтверждения условия соответствия объекта защиты требованиям пожарной безопасности при отступлении от требований нормативных документов по пожарной безопасности, а именно:");
                                // The numbered items are emitted literally as "..." entries in the
                                // report.
                                LatexDocument.AddParagraph("1) ...;");
                                LatexDocument.AddParagraph("2) ...;");
                                LatexDocument.AddParagraph("3) ...;");
                                break;
                            case ReasonForCalculation.StandardAbsence:
                                LatexDocument.AddParagraph(@"Расчет по оценке пожарного риска на объекте защиты проводится в связи с отсутствием требований пожарной безопасности, установленных нормативными правовыми актами Российской Федерации и нормативными документами по пожарной безопасности, в части ...");
                                break;
                            default:
                                throw new ArgumentException();
                        }

                        using (CLatexSection section = LatexDocument.NewSection("Описание места расположения объекта защиты"))
                        {
                            // The location description is a fixed placeholder paragraph.
                            LatexDocument.AddParagraph(@"(описание места расположения объекта защиты)");
                        }

                        // The presence-time table is produced only when the industrial-zone
                        // personal risk is a number. A NaN value also suppresses the individual
                        // and social risk sections further down.
                        if (!double.IsNaN(peopleManager.PersonalRiskInIndustrialZone))
                        {
                            using (CLatexSection section = LatexDocument.NewSection("Расчетные данные о времени пребывания людей на территории и вблизи объекта защиты"))
                            {
                                LatexDocument.AddParagraph(@"Продолжительность и вероятности нахождения людей на участках территории объекта и в зданиях приведены в таблице.");
                                // Three columns: the people group, the building or territory area,
                                // and the presence probability q_im.
                                using (CLatexTable table = LatexDocument.NewTable("Вероятность нахождения людей",
                                    0.4, 0.4, 0.2))
                                {
                                    table.AddRow("Группа людей", "Здание, область территории", "$q_{im}$");
                                    // Enabled groups are grouped by people category, with
                                    // categories in key order. Each category gets a full-width
                                    // italic header row, followed by its groups in manager order.
                                    foreach (var peopleCatRows in peopleManager.getChildsCast<IPeopleGroup>()
                                        .Where(pg => pg.IsEnabled).GroupBy(g => g.PeopleCategory).OrderBy(g => g.Key))
                                    {
                                        table.AddRow(CLatexTable.Multicolumn(3, $"\\textit{{{peopleCatRows.Key.ToLocalizedString()}}}"));
                                        foreach (IPeopleGroup group in peopleCatRows)
                                        {
                                            string specialTeamName = group.getName().ToLatexValidString();
                                            // For special team staff, the head count is appended
                                            // to the group name, e.g. "Team (5~чел.)".
                                            if (group.PeopleCategory == EPeopleCategory.SpecialTeamStuff)
                                                specialTeamName += $" ({group.PeopleCount}~чел.)";
                                            List<(string, string)> rows = new List<(string, string)>();
                                            // Only distributions with a positive presence
                                            // probability are listed, in comparer order. Each one
                                            // can add extra rows for its own sub-distributions.
                                            foreach (IPeopleZoneDistribution distr in group.getChildsCast<IPeopleZoneDistribution>()
                                                .Where(x => x.Qim > 0).OrderBy(d => d, _zennoRenObjectComparer))
                                            {
                                                string name = distr.getName().ToLatexValidString();
                                                // Road distributions show their speed and trips per
                                                // day. Other distributions show hours per day and
                                                // days per year, but only when hours per day is
                                                // positive.
                                                if (distr is IRoadDistribution roadDistribution)
                                                {
                                                    name += $" (${roadDistribution.Str("TrafficSpeed")}$~км/ч, ${roadDistribution.Str("CountPerDay")}$~раз(а) в день)";
                                                }
                                                else
                                                {
                                                    if (distr.getPropertyValue<double>("HoursInDay") > 0)
                                                    {
                                                        name += $" (${distr.Str("HoursInDay")}$~ч.~в~день, ${distr.Str("DaysInYear")}$~дн.~в~год)";
                                                    }
                                                    // A distribution linked to the factory zone gets ",
                                                    // в т.ч.:" appended to its name. It is then followed
                                                    // by its sub-areas and by a final remainder row.
                                                    if (distr.LinkedZone is IFactoryZone)
                                                        name += ", в т.ч.:";
                                                }
                                                // The main row shows the distribution's Qim, while
                                                // its sub-rows and the remainder row show myQim.
                                                rows.Add((name, $"${distr.Str("Qim")}$"));
                                                // Sub-distributions with a positive Qim are listed
                                                // under their parent with a leading dash, in
                                                // comparer order.
                                                foreach (IPeopleZoneDistribution subDistr in distr.getChildsCast<IPeopleZoneDistribution>()
                                                    .Where(s => s.Qim > 0).OrderBy(sd => sd, _zennoRenObjectComparer))
                                                {
                                                    string subName = $"- {subDistr.getName().ToLatexValidString()}";
                                                    subName += $" (${subDistr.Str("HoursInDay")}$~ч.~в~день, ${subDistr.Str("DaysInYear")}$~дн.~в~год)";
                                                    rows.Add((subName, $"${subDistr.Str("myQim")}$"));
                                                }
                                                // Every factory-zone distribution gets the
                                                // remainder-of-territory row after its sub-rows,
                                                // using the parent distribution's myQim.
                                                if (distr.LinkedZone is IFactoryZone)
                                                    rows.Add(("- ост. часть территории", $"${distr.Str("myQim")}$"));
                                            }

                                            // With several rows, the first row carries a Multirow
                                            // cell spanning them all and later rows leave that
                                            // cell empty. Example: three rows give Multirow(3,
                                            // name) | r0, then empty | r1 and empty | r2. A single
                                            // row carries the name directly. Zero rows add
                                            // nothing, so a group with no positive distribution is
                                            // left out of the table.
                                            if (rows.Count > 1)
                                            {
                                                table.AddRow(CLatexTable.Multirow(rows.Count, specialTeamName),
                                                    rows[0].Item1, rows[0].Item2);
                                                //Первая строка обрабатывается отдельно
                                                for (int i = 1; i < rows.Count; i++)
                                                    table.AddRow(string.Empty, rows[i].Item1, rows[i].Item2);
                                            }
                                            else if (rows.Count == 1)
                                                table.AddRow(specialTeamName, rows[0].Item1, rows[0].Item2);
                                        }
                                    }
                                }
                            }
                        }

                        using (CLatexSection section = LatexDocument.NewSection("Анализ пожарной опасности технологической среды и параметров технологических процессов"))
                        {
                            LatexDocument.AddParagraph(@"(анализ пожарной опасности технологической среды и параметров технологических процессов)");
                            // The figure is added with a fresh temporary path, and the screenshot
                            // is then saved to that same path with risk display switched off. The
                            // overview image therefore shows the model without the risk field.
                            string modelScrShotName = TempFilesBus.GetTempFileName();
                            LatexDocument.AddFigure("Общий вид модели объекта", modelScrShotName);
                            ConfigBus.setParameter("IsRiskVisible", false);
                            ViewportLayoutImageSaver.CreateScreenshot(factory, ImageFormat.Jpeg, modelScrShotName);
                        }

                        using (CLatexSection section = LatexDocument.NewSection("Определение инициирующих пожароопасные ситуации событий и построение сценариев возникновения и развития пожаров, влекущих за собой гибель людей"))
                        {
                            // The scenario-construction text is copied verbatim from resources.
                            LatexDocument.AppendLine(Properties.Resources.Incidents);
                        }

                        ZennoRenProgressDialog.IncProgress();
                    }

                    // Option 0 emits the methodic layout and option 1 emits per-apparatus
                    // chapters; any other value adds neither. Both methods assign the
                    // NumberInReport scenario numbers that the social risk table below reads, so
                    // this switch must stay before that table.
                    switch (_configBusBuffer.Report.ReportGroupingOption)
                    {
                        //Группировка по Методике
                        case 0:
                            ReportGroupingByMethodic(LatexDocument, apparatesManager);
                            break;
                        //Группировка по Оборудованию
                        case 1:
                            ReportGroupingByApparates(LatexDocument, apparatesManager);
                            break;
                    }

                    // Risk chapter. IsRiskVisible is switched back on so that every screenshot
                    // below includes the risk field.
                    using (CLatexChapter chapter4 = LatexDocument.NewChapter("Значения расчетных величин пожарного риска для объекта защиты"))
                    {
                        ConfigBus.setParameter("IsRiskVisible", true);

                        using (CLatexSection subChapter1 = LatexDocument.NewSection("Потенциальный пожарный риск"))
                        {
                            using (CLatexSubSection subSection = LatexDocument.NewSubSection("Потенциальный риск от оборудования объекта"))
                            {
                                LatexDocument.AddParagraph(@"Величина потенциального пожарного риска в определенной точке территории определяется по формуле:");
                                // Verbatim strings are used for LaTeX so that backslash commands
                                // such as \sum and \cdot reach the document unchanged.
                                LatexDocument.AddEquation(@"P(a) = \sum_{j=1}^J Q_{dj}(a) \cdot Q_j\text{,}");
                                LatexDocument.AddParagraph(@"где $J$ -- число сценариев развития пожароопасных ситуаций (пожаров, ветвей логического дерева событий);");
                                LatexDocument.AddParagraph(@"$Q_{dj}(a)$ -- условная вероятность поражения человека в определенной точке территории $(a)$ в результате реализации $j$-го сценария развития пожароопасных ситуаций, отвечающего определенному инициирующему аварию событию;");
                                LatexDocument.AddParagraph(@"$Q_j$ -- частота реализации в течение года $j$-го сценария развития пожароопасных ситуаций, $\text{год}^{-1}$.");

                                // Point results are gathered from all descendants of the results
                                // manager. With no results manager the list stays empty and every
                                // point table below is skipped.
                                List<IPointResult> pointResults = new List<IPointResult>();
                                resultsManager?.getAllChildsCast(pointResults);

                                // Walks the apparatus tree depth-first. Only an apparatus with
                                // per-point risk values gets a sub-subsection with its risk-field
                                // screenshot and, when point results exist, a table of its risk at
                                // each point. Children are visited whether or not the parent had
                                // values. The passed list is sorted in place.
                                void AddApparatesRiskImages(List<IObjectWithSubstance> apparates)
                                {
                                    apparates.Sort(_zennoRenObjectComparer);

                                    foreach (IObjectWithSubstance apparate in apparates)
                                    {
                                        if (apparate.RiskValuesInPoints != null && apparate.RiskValuesInPoints.Any())
                                        {
                                            string apparateName = apparate.getName().ToLatexValidString();
                                            using (LatexDocument.NewSubSubSection(apparateName))
                                            {
                                                string galleryImageName = TempFilesBus.GetTempFileName();
                                                ViewportLayoutImageSaver.CreateScreenshot(apparate, ImageFormat.Jpeg,
                                                    galleryImageName);
                                                LatexDocument.AddFigure($"Поле потенциального пожарного риска ({apparateName})",
                                                    galleryImageName);

                                                if (pointResults.Any())
                                                {
                                                    using (CLatexTable table = LatexDocument.NewTable("Потенциальный пожарный риск в точках", 0.7, 0.3))
                                                    {
                                                        table.AddRow("Наименование",
                                                            $@"$P$, {telrara.Properties.Resources.muPerYear}");
                                                        foreach (IPointResult result in pointResults)
                                                        {
                                                            table.AddRow(result.getName().ToLatexValidString(),
                                                                $"${apparate.RiskValuesInPoints[result.CalcPoint].ToStringExToLatex("e3")}$");
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        AddApparatesRiskImages(apparate.getChildsCast<IObjectWithSubstance>());
                                    }
                                }

                                // Per-apparatus risk fields are printed here only in methodic
                                // grouping with the per-apparatus screenshot option on. Apparatus
                                // grouping places the same material in each apparatus chapter
                                // instead.
                                if (_configBusBuffer.Report.IsReportGroupingByMethodic &&
                                    _configBusBuffer.Report.IsIncludeEveryApparateRiskScreenshots)
                                {
                                    LatexDocument.AddParagraph("Ниже приведены поля потенциального пожарного риска, обусловленного возникновением пожароопасных ситуаций в оборудовании объекта.");
                                    AddApparatesRiskImages(apparatesManager.getChildsCast<IObjectWithSubstance>());
                                }

                                //Суммарный риск объекта
                                string galleryImageName = TempFilesBus.GetTempFileName();
                                // The total field is a screenshot of the apparatus manager as a
                                // whole. Its table reads PotentialRisk from each point result, not
                                // a per-apparatus value.
                                LatexDocument.AddParagraph(@"Путем суммирования полученных полей потенциального риска в каждой точке объекта получено поле суммарного потенциального риска, обусловленного возникновением пожароопасных ситуаций на всем оборудовании объекта.");
                                ViewportLayoutImageSaver.CreateScreenshot(apparatesManager, ImageFormat.Jpeg, galleryImageName);
                                LatexDocument.AddFigure("Потенциальный пожарный риск от оборудования объекта", galleryImageName);

                                if (pointResults.Any())
                                {
                                    using (CLatexTable table = LatexDocument.NewTable("Потенциальный пожарный риск в точках", 0.7, 0.3))
                                    {
                                        table.AddRow("Наименование",
                                            $@"$P$, {telrara.Properties.Resources.muPerYear}");
                                        foreach (IPointResult result in pointResults)
                                        {
                                            table.AddRow(result.getName().ToLatexValidString(),
                                                $"${result.Str("PotentialRisk")}$");
                                        }
                                    }
                                }
                            }

                            // Buildings with a positive potential risk inside them are collected
                            // from the whole zone tree. If there are none, both the buildings
                            // subsection and the combined territory-and-buildings figure are
                            // omitted.
                            List<IIndustrialBuilding> apparatusesBuildings = new List<IIndustrialBuilding>();
                            zonesManager.getAllChildsCast<IIndustrialBuilding>(apparatusesBuildings, b => b.PotentialRiskInBuilding > 0);
                            //Риск на территории объекта
                            if (apparatusesBuildings.Any())
                            {
                                apparatusesBuildings.Sort(_zennoRenObjectComparer);
                                using (CLatexSubSection subSection = LatexDocument.NewSubSection("Потенциальный пожарный риск в зданиях объекта"))
                                {
                                    LatexDocument.AddParagraph(@"Потенциальный пожарный риск в зданиях объекта представлен в таблице.");
                                    using (CLatexTable table = LatexDocument.NewTable("Потенциальный пожарный риск в зданиях объекта", 0.7, 0.3))
                                    {
                                        table.AddRow("Здание", $@"$P$, {telrara.Properties.Resources.muPerYear}");
                                        foreach (IIndustrialBuilding building in apparatusesBuildings)
                                        {
                                            // The row is written as raw LaTeX: the name, an &
                                            // column separator, the value in math mode, then \\ to
                                            // end the row and \hline to draw a rule under it.
                                            table.AddCustomCode($"{building.getName().ToLatexValidString()} & ${building.Str("PotentialRiskInBuilding")}$ \\\\ \\hline");
                                        }
                                    }
                                }
                                LatexDocument.AddParagraph(@"Путем суммирования полученных полей потенциального риска на открытой территории и в зданиях объекта получено поле суммарного потенциального риска.");
                                string galleryImageName2 = TempFilesBus.GetTempFileName();
                                // The combined field is a screenshot of the whole factory, taken
                                // while risk display is on.
                                ViewportLayoutImageSaver.CreateScreenshot(factory, ImageFormat.Jpeg, galleryImageName2);
                                LatexDocument.AddFigure("Поле суммарного потенциального пожарного риска", galleryImageName2);
                            }
                        };

                        // Individual and social risk depend on the people results, so both
                        // sections use the same NaN check as the presence-time table.
                        if (!double.IsNaN(peopleManager.PersonalRiskInIndustrialZone))
                        {
                            //Индивидуальный риск
                            using (CLatexSection subChapter2 = LatexDocument.NewSection("Индивидуальный пожарный риск"))
                            {
                                // Distributions of the enabled groups, with groups in comparer
                                // order and each group's distributions in comparer order. The
                                // query is lazy and is evaluated again by each filter below.
                                IEnumerable<IPeopleZoneDistribution> distributions = peopleManager.getChildsCast<IPeopleGroup>()
                                        .Where(pg => pg.IsEnabled).OrderBy(p => p, _zennoRenObjectComparer)
                                        .SelectMany(pg => pg.getChildsCast<IPeopleZoneDistribution>().OrderBy(o => o, _zennoRenObjectComparer));

                                using (LatexDocument.NewSubSection("Индивидуальный пожарный риск в зданиях и на территории объекта"))
                                {
                                    LatexDocument.AddParagraph(@"Величина индивидуального пожарного риска $R_m$~(год⁻¹) для работника (посетителя)~$m$ объекта при его нахождении на территории объекта определяется по~формуле:");
                                    LatexDocument.AddEquation(@$"R_m = \sum_{{i=1}}^I q_{{im}} \cdot P(i) \text{{,}}");
                                    LatexDocument.AddParagraph($@"где $P(i)$ -- интегрированная по площади величина потенциального риска в $i$-ой области территории объекта, {telrara.Properties.Resources.muPerYear};");
                                    LatexDocument.AddParagraph(@"$q_{im}$ -- вероятность присутствия работника $m$ в $i$-ой области территории объекта.");

                                    LatexDocument.AddParagraph(@"Результаты расчетов приведены в таблице.");
                                    // Keeps distributions linked to an industrial zone with a
                                    // nonzero Qim and groups them by their parent. GroupBy keeps
                                    // the order in which keys are first met, so parents appear in
                                    // the comparer order established above.
                                    var groups = distributions.Where(d => d.LinkedZone is IIndustrialZone && d.Qim != 0).GroupBy(d => d.getParent());
                                    AddIndividualRiskTable(LatexDocument, "Расчет индивидуального пожарного риска в зданиях и на территории объекта",
                                        groups, "PersonalRiskInIndustrialZone");
                                }

                                using (LatexDocument.NewSubSection("Индивидуальный пожарный риск для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта"))
                                {
                                    LatexDocument.AddParagraph(@"Для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта, индивидуальный пожарный риск принимается на основе потенциального риска в этих зонах и доли времени присутствия людей в зданиях, прочих открытых территориях, расположенных в жилой, общественно-деловой или рекреационной зонах вблизи производственного объекта и вычисляется по формуле:");
                                    LatexDocument.AddEquation(@"R_i = P_i \cdot q_i \text{,}");
                                    LatexDocument.AddParagraph(@"где $P_i$ -- интегрированная по площади величина потенциального риска в месте расположения указанных зданий, а также прочих открытых территорий в жилой, общественно-деловой или рекреационной зонах,~год⁻¹;");
                                    LatexDocument.AddParagraph(@"$q_i$ -- доля времени присутствия, принимаемая: для зданий класса функциональной пожарной опасности Ф1~–~1; для зданий классов функциональной пожарной опасности Ф2, Ф3, Ф4 и Ф5 – доля времени присутствия людей в соответствии с организационно-распорядительными документами для этих зданий; для прочих открытых территорий в общественно-деловой или рекреационных зонах определяется на основе времени нахождения в них людей, а при отсутствии сведений ее следует принимать равной~1.");

                                    // Civilian rows use the same filter with civilian zones. When
                                    // none exist, a sentence stating that no such groups are
                                    // defined replaces the table.
                                    var civilianZoneDistributions = distributions.Where(d => (d.LinkedZone is ICivilianZone) && d.Qim != 0).GroupBy(d => d.getParent());
                                    if (civilianZoneDistributions.Any())
                                    {
                                        LatexDocument.AddParagraph(@"Результаты расчетов приведены в таблице.");
                                        AddIndividualRiskTable(LatexDocument, "Расчет индивидуального пожарного риска вблизи объекта",
                                            civilianZoneDistributions, "PersonalRiskInCivilianZone");
                                    }
                                    else
                                        LatexDocument.AddParagraph(@"Группы людей, находящиеся в жилой, общественно-деловой или рекреационной зонах вблизи объекта, не заданы.");
                                }
                            }

                            //Социальный риск
                            using (CLatexSection subChapter3 = LatexDocument.NewSection("Социальный пожарный риск"))
                            {
                                LatexDocument.AddParagraph(@"Для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта, социальный риск $S$~(год⁻¹) определяется по формуле:");
                                LatexDocument.AddEquation(@"S = \sum_{j=1}^L Q_j\text{,}");
                                LatexDocument.AddParagraph(@"где $L$ -- число сценариев развития пожароопасных ситуаций (пожаров), для которых среднее количество погибших людей в жилой, общественно-деловой или рекреационной зонах вблизи объекта в результате воздействия опасных факторов превышает 10~человек;");
                                LatexDocument.AddParagraph(@"$Q_j$ -- частота возникновения $j$-го сценария развития пожароопасной ситуации (пожара), год⁻¹.");

                                // A social risk of exactly zero prints the conclusion that no
                                // scenario kills ten or more civilians. Any other value lists the
                                // scenarios that do.
                                if (peopleManager.SocialRisk == 0)
                                {
                                    LatexDocument.AddParagraph(@"Проведенные расчеты показали, что на рассматриваемом объекте не возникают пожары и взрывы, влекущие к гибели 10 и более человек в жилой, общественно-деловой и рекреационной зонах. Следовательно, социальный пожарный риск для людей, находящихся в жилой, общественно-деловой или рекреационной зонах вблизи объекта равен нулю.");
                                }
                                else
                                {
                                    LatexDocument.AddParagraph("Ниже приведены сценарии, реализация которых ведет к гибели 10 и более человек, и частота их возникновения.");

                                    // Dangers anywhere under the apparatus manager are kept when
                                    // they kill at least ten civilians: a liquid fire qualifies if
                                    // any wind state reaches ten, any other danger by its single
                                    // count. They are grouped by danger event, sorted by scenario
                                    // number, then grouped by incident and by apparatus. Because
                                    // GroupBy keeps first-seen order, incidents and apparatuses
                                    // follow their lowest-numbered qualifying scenario.
                                    var dangerEvents =
                                        apparatesManager.GetAllChildsCast<IDanger>().Where(d => d switch
                                        {
                                            ILiquidFireDanger liquidFire =>
                                                liquidFire.CiviliansDeadCountByWind.
                                                Any(c => c.Value >= 10),
                                            IDanger _ => d.CiviliansDeadCount >= 10,
                                            _ => false
                                        })
                                        .GroupBy(d => d.getObjectCast<IDangerEvent>())
                                        .OrderBy(g => g.Key.NumberInReport)
                                        .GroupBy(de => de.Key.getObjectCast<IIncident>())
                                        .GroupBy(i => i.Key.getObjectCast<IObjectWithSubstance>());

                                    // Five equal columns: initiating event, scenario number,
                                    // scenario name, mean civilian deaths and frequency.
                                    using (CLatexTable table = LatexDocument.NewTable(string.Empty,
                                        0.2, 0.2, 0.2, 0.2, 0.2))
                                    {
                                        table.AddRow("Инициирующее событие", "Номер сценария",
                                            "Наименование сценария", "Среднее количество погибших, чел.",
                                            "Частота возникновения, год⁻¹");
                                        foreach (var apparateRows in dangerEvents)
                                        {
                                            // Each apparatus opens with a full-width header row
                                            // bearing its name.
                                            table.AddRow(CLatexTable.Multicolumn(5, apparateRows.Key.getName().ToLatexValidString()));
                                            foreach (var incidentRows in apparateRows)
                                            {
                                                List<(string, string, string, string)> outputRows = new List<(string, string, string, string)>();
                                                foreach (var dangerEventRows in incidentRows)
                                                {
                                                    foreach (var danger in dangerEventRows)
                                                    {
                                                        // A liquid fire adds one row per wind state whose
                                                        // conditional probability is positive and whose
                                                        // death count is at least ten, so one danger can
                                                        // produce several rows.
                                                        if (danger is ILiquidFireDanger liquidFire)
                                                        {
                                                            foreach (var condProb in liquidFire.getObjectCast<ILiquidFireCalcTask>().ConditionalProbabilitiesByWind)
                                                            {
                                                                EWindState windDirection = condProb.Key;
                                                                double conditionalProb = condProb.Value;
                                                                // The death count is looked up with the same wind
                                                                // key as the probability, so
                                                                // CiviliansDeadCountByWind must contain every wind
                                                                // state listed in ConditionalProbabilitiesByWind.
                                                                double deadCount = liquidFire.CiviliansDeadCountByWind[windDirection];
                                                                if (conditionalProb > 0 && deadCount >= 10)
                                                                {
                                                                    string windDirectionName = windDirection == EWindState.WINDLESSNESS
                                                                        ? "Пожар (Штиль)" : $"Пожар (ветер - {windDirection.ToLocalizedShort()})";
                                                                    // The row frequency is the event frequency times the
                                                                    // wind state's conditional probability. Example: Q =
                                                                    // 1e-5 and probability 0.12 give 1.2e-6.
                                                                    string q = (dangerEventRows.Key.Q * conditionalProb).ToStringScientific();
                                                                    outputRows.Add((dangerEventRows.Key.NumberInReport.ToString(), windDirectionName,
                                                                        $"${deadCount.ToStringExToLatex("0.##")}$", $"${q}$"));
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Dangers other than liquid fires use the danger
                                                            // event's own name and Q together with the danger's
                                                            // death count.
                                                            string dangerName = dangerEventRows.Key.getName().ToLatexValidString();
                                                            outputRows.Add((dangerEventRows.Key.NumberInReport.ToString(), dangerName,
                                                                $"${danger.Str("CiviliansDeadCount")}$", $"${dangerEventRows.Key.Str("Q")}$"));
                                                        }
                                                    }
                                                }
                                                if (outputRows.Count > 1)
                                                {
                                                    // The incident name spans all of its rows.
                                                    table.AddRow(CLatexTable.Multirow(outputRows.Count, incidentRows.Key.getName().ToLatexValidString()),
                                                        outputRows[0].Item1, outputRows[0].Item2, outputRows[0].Item3, outputRows[0].Item4);
                                                    //Первая строка обрабатывается отдельно
                                                    for (int i = 1; i < outputRows.Count; i++)
                                                        table.AddRow(string.Empty, outputRows[i].Item1, outputRows[i].Item2, outputRows[i].Item3, outputRows[i].Item4);
                                                }
                                                else if (outputRows.Count == 1)
                                                    table.AddRow(incidentRows.Key.getName().ToLatexValidString(), outputRows[0].Item1, outputRows[0].Item2, outputRows[0].Item3, outputRows[0].Item4);
                                            }
                                        }
                                    }
                                    // The total quoted here is peopleManager's stored SocialRisk,
                                    // not a sum taken from the table rows.
                                    LatexDocument.AddParagraph($"Таким образом, социальный пожарный риск (сумма частот возникновения вышеперечисленных событий, ведущих к гибели 10 и более человек) составляет ${peopleManager.StrF("SocialRisk")}$.");
                                }

                                // The people manager's chart is saved through the message bus and
                                // added only when its FN array exists and the element at index 1
                                // is positive.
                                if (peopleManager.FN != null && peopleManager.FN[1] > 0)
                                {
                                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, peopleManager);
                                    LatexDocument.AddFigure(peopleManager.ChartCaption, TempFilesBus.GetTempFileName(peopleManager.GetChartFileName()));
                                }
                            }
                        }

                        ZennoRenProgressDialog.IncProgress();
                    }

                    // The people manager contributes its own LaTeX block after the risk chapter.
                    // This is followed by one progress increment.
                    LatexDocument.AppendLine(peopleManager.LatexCode);
                    ZennoRenProgressDialog.IncProgress();

                    using (CLatexChapter chapter5 = LatexDocument.NewChapter("Перечень исходных данных и используемых источников информации"))
                    {
                        // The counter numbers the source list starting at 1. The text cites [3]
                        // and [6] by position, so those citations depend on this list keeping its
                        // order.
                        int counter = 0;
                        LatexDocument.AddParagraph($@"{++counter}.~Федеральный закон от 22.07.2008 №~123-ФЗ «Технический регламент о требованиях пожарной безопасности» (в ред. от~25.12.2023).");
                        LatexDocument.AddParagraph($@"{++counter}.~Постановление Правительства РФ от 22.07.2020 №~1084 «О порядке проведения расчетов по оценке пожарного риска».");
                        LatexDocument.AddParagraph($@"{++counter}.~Методика определения расчетных величин пожарного риска на производственных объектах (утв.~приказом МЧС России от 26.06.2024~г. №~533).");
                        LatexDocument.AddParagraph($@"{++counter}.~СП~505.1311500.2021 «Расчет пожарного риска. Требования к оформлению».");
                        LatexDocument.AddParagraph($@"{++counter}.~СП~131.13330.2025 «Строительная климатология» (утв.~Приказом Минстроя России от~08.08.2025 N~470/пр)");
                        LatexDocument.AddParagraph($@"{++counter}.~СНиП~2.01.01-82 «Строительная климатология и геофизика».");
                        LatexDocument.AddParagraph($@"{++counter}.~СТО~Газпром~2-2.3-400-2009 «Методика анализа риска для опасных производственных объектов газодобывающих предприятий ОАО ""Газпром""».");
                        LatexDocument.AddParagraph($@"{++counter}.~ГОСТ~12.1.004-91. Пожарная безопасность. Общие требования (с~изм.~№~1 от~01.10.1993).");
                        LatexDocument.AddParagraph($@"{++counter}.~ГОСТ~12.1.044-2018. Пожаровзрывоопасность веществ и материалов. Номенклатура показателей и методы их определения (в ред. от~13.08.2024).");
                        LatexDocument.AddParagraph($@"{++counter}.~Пожаровзрывоопасность веществ и материалов и средства их тушения. Справ.~изд.: в~2~книгах / А.Н.~Баратов, А.Я.~Корольченко, Г.Н.~Кравчук и др. − М.: Химия, 1990. – ISBN~5-7245-0408-1.");
                        LatexDocument.AddParagraph($@"{++counter}.~Пожаровзрывоопасность веществ и материалов и средства их тушения. Справочник: в~2-х~ч. – 2-е изд., перераб. и~доп. / А.Я.~Корольченко, Д.А.~Корольченко. − М.: Ассоциация «Пожнаука», 2004. − ISBN~5-901283-02-3.");
                        LatexDocument.AddParagraph($@"{++counter}.~Земский~Г.Т., Зуйков~А.В. Категорирование помещений с наличием летучих жидкостей // Пожарная безопасность. – 2013. – №~1. – С.~39-45.");
                        LatexDocument.AddParagraph($@"{++counter}.~Земский~Г.Т. Физико-химические и огнеопасные свойства органических химических соединений: справ.: в~2~кн. – М., 2009.");
                        LatexDocument.AddParagraph($@"{++counter}.~Земский~Г.Т. Огнеопасные свойства неорганических и органических материалов: справ. – М.: ВНИИПО, 2016.");
                        ZennoRenProgressDialog.IncProgress();
                    }

                    using (CLatexChapter chapter6 = LatexDocument.NewChapter("Приложения"))
                    {
                        // Appendix point results are taken only from the direct children of the
                        // results manager. The returned list is then sorted in place.
                        List<IPointResult> pointResults = resultsManager?.getChildsCast<IPointResult>();
                        if (pointResults != null && pointResults.Any())
                        {
                            using (CLatexSection subChapter1 = LatexDocument.NewSection("Расчетные значения ОФП и риска в точечных измерителях"))
                            {
                                pointResults.Sort(_zennoRenObjectComparer);

                                foreach (IPointResult result in pointResults)
                                {
                                    string resultName = result.getName().ToLatexValidString();
                                    using (LatexDocument.NewSubSection(resultName))
                                    {
                                        string galleryImageName = TempFilesBus.GetTempFileName();
                                        ViewportLayoutImageSaver.CreateScreenshot(result, ImageFormat.Jpeg, galleryImageName);
                                        LatexDocument.AddFigure("Расположение измерителя", galleryImageName);
                                        // Each point result gets a location screenshot followed by
                                        // its own LaTeX block.
                                        LatexDocument.AppendLine(result.LatexCode);
                                    }
                                }
                            }
                        }

                        List<IParametricResult> parametricResults = resultsManager?.getChildsCast<IParametricResult>();
                        if (parametricResults != null && parametricResults.Any())
                        {
                            using (CLatexSection subChapter1 = LatexDocument.NewSection("Расчетные значения параметрических измерителей"))
                            {
                                // Detailed mode adds a sentence referring to the hazard-fields
                                // chapter, and below, after each parametric result, appends that
                                // result's per-scenario reports.
                                if (_configBusBuffer.Report.IsDetailedParametricResults)
                                {
                                    LatexDocument.AddParagraph("Общие для всех параметрических измерителей расчетные величины определены в разделе «Построение полей опасных факторов пожара».");
                                }

                                parametricResults.Sort(_zennoRenObjectComparer);

                                foreach (IParametricResult result in parametricResults)
                                {
                                    using (LatexDocument.NewSubSection(result.getName().ToLatexValidString()))
                                    {
                                        LatexDocument.AppendLine(result.LatexCode);

                                        if (_configBusBuffer.Report.IsDetailedParametricResults)
                                        {
                                            var dangerEventsLatex = new StringBuilder();

                                            // Scenario reports follow the order of
                                            // EnabledApparatesDangerEvents, from apparatus to
                                            // incident to danger event. Events that have no entry
                                            // in the result's DangerEventsReports are skipped.
                                            foreach (var apparateDangerEvents in
                                                apparatesManager.EnabledApparatesDangerEvents)
                                            {
                                                foreach (var incidentDangerEvents in apparateDangerEvents.Item2)
                                                {
                                                    foreach (var dangerEvent in incidentDangerEvents.Item2)
                                                    {
                                                        if (result.DangerEventsReports.TryGetValue(dangerEvent, out var temp))
                                                            dangerEventsLatex.AppendLine(temp.ToString());
                                                    }
                                                }
                                            }

                                            LatexDocument.AppendLine(dangerEventsLatex.ToString());
                                        }
                                    }
                                }
                            }
                        }

                        // Polyline results are included only when the chart option is on and at
                        // least one such result exists.
                        if (_configBusBuffer.Report.IsIncludePolylineResultsCharts)
                        {
                            List<IPolylineResult> polylineResults = resultsManager?.getChildsCast<IPolylineResult>();
                            if (polylineResults != null && polylineResults.Any())
                            {
                                using (CLatexSection subChapter1 = LatexDocument.NewSection("Расчетные значения линейных измерителей"))
                                {
                                    polylineResults.Sort(_zennoRenObjectComparer);
                                    foreach (IPolylineResult result in polylineResults)
                                    {
                                        using (LatexDocument.NewSubSection(result.getName().ToLatexValidString()))
                                        {
                                            string galleryImageName = TempFilesBus.GetTempFileName();
                                            ViewportLayoutImageSaver.CreateScreenshot(result, ImageFormat.Jpeg, galleryImageName);
                                            LatexDocument.AddFigure("Расположение измерителя", galleryImageName);
                                            // SAVE_CHART is sent for the result, and the figure
                                            // refers to the temporary path built from that
                                            // result's chart file name.
                                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, result);
                                            LatexDocument.AddFigure(result.ChartCaption, TempFilesBus.GetTempFileName(result.GetChartFileName()));
                                        }
                                    }
                                }
                            }
                        }

                        // When the project-stored flags are set, the graphics section and the
                        // firefighting-documents section each appear with a "..." paragraph only.
                        if (_configBusBuffer.StoredInProject.ReportIsIncludeGraphics)
                        {
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeGraphics))
                            {
                                LatexDocument.AddParagraph("...");
                            }
                        }

                        if (_configBusBuffer.StoredInProject.ReportIsIncludeDocsOfFirefightingSystems)
                        {
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeDocsOfFirefightingSystems))
                            {
                                LatexDocument.AddParagraph("...");
                            }
                        }

                        //От 10^-8 до 10^6 - наличие эвакуационной сигнализации, коллективных средств защиты, спец. транспорта
                        if ((peopleManager.PersonalRiskInCivilianZone > 1e-8 && peopleManager.PersonalRiskInCivilianZone <= 1e-6) ||
                            (peopleManager.SocialRisk > 1e-7 && peopleManager.SocialRisk <= 1e-5))
                        {
                            // These two "..." sections appear when civilian personal risk is above
                            // 1e-8 and at most 1e-6, or when social risk is above 1e-7 and at most
                            // 1e-5. Example: a civilian risk of 5e-7 qualifies, while 2e-6 does
                            // not unless the social risk falls in its own range.
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeDocsOfAlarmSystemsForCivilian))
                            {
                                LatexDocument.AddParagraph("...");
                            }
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeDocsOfSocialSupportForCivilian))
                            {
                                LatexDocument.AddParagraph("...");
                            }
                        }

                        //Индивидуальный риск на объекте > 10^-6 - наличие УКРС, защита от излучений и отравляющих веществ
                        if (peopleManager.PersonalRiskInIndustrialZone > 1e-6 &&
                            peopleManager.PersonalRiskInIndustrialZone <= 1e-4)
                        {
                            // Industrial personal risk above 1e-6 and at most 1e-4 adds this "..."
                            // section. A NaN risk fails both comparisons and adds nothing.
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeDocsOfSocialSupportForStaff))
                            {
                                LatexDocument.AddParagraph("...");
                            }
                        }

                        // Software documents: two embedded images are saved as JPEG to named
                        // temporary files and inserted as figures, each followed by a blank
                        // paragraph.
                        if (_configBusBuffer.StoredInProject.ReportIsIncludeDocsOfSoftware)
                        {
                            using (LatexDocument.NewSection(zennoren.Properties.Resources.ReportIsIncludeDocsOfSoftware))
                            {
                                LatexDocument.AddParagraph("Сертификат соответствия:");

                                string fileName = TempFilesBus.GetTempFileName("FireCatCert.jpg");
                                Resources.FireCatCert.Save(fileName, ImageFormat.Jpeg);
                                LatexDocument.AddFigure(fileName);

                                LatexDocument.AddParagraph(" ");

                                LatexDocument.AddParagraph("Регистрационное свидетельство ФАП ПБ:");

                                fileName = TempFilesBus.GetTempFileName("Svid.jpg");
                                Resources.Svid.Save(fileName, ImageFormat.Jpeg);
                                LatexDocument.AddFigure(fileName);

                                LatexDocument.AddParagraph(" ");
                            }
                        }

                        // Each industrial building whose potential risk was calculated gets an
                        // appendix section holding its own LaTeX, in comparer order.
                        foreach (IIndustrialBuilding region in zonesManager.GetAllChildsCast<IIndustrialBuilding>()
                            .Where(x => x.IsPotentialRiskCalculated).OrderBy(x => x, _zennoRenObjectComparer))
                        {
                            using (LatexDocument.NewSection($"Расчет потенциального пожарного риска для здания «{region.Name.ToLatexValidString()}»"))
                            {
                                LatexDocument.AppendLine(region.LatexCode);
                            }
                        }

                        ZennoRenProgressDialog.IncProgress();
                    }
                }

                // Walks the apparatus tree depth-first. Enabled apparatuses get a subsection with
                // a property table; disabled ones are skipped, but their children are still
                // visited and may be printed. The passed list is sorted in place.
                void AddApparatesProperties(List<IObjectWithSubstance> apparates)
                {
                    apparates.Sort(_zennoRenObjectComparer);

                    foreach (IObjectWithSubstance apparate in apparates)
                    {
                        if (apparate.IsEnabled)
                        {
                            using (LatexDocument.NewSubSection(apparate.getName().ToLatexValidString()))
                            {
                                string latexTableCaption = string.Empty;
                                if (apparate.getProperty("Description") is CStringProperty apparateDescription)
                                    latexTableCaption = apparateDescription.getValue().ToLatexValidString();

                                using (CLatexTable table = LatexDocument.NewTable(latexTableCaption, 0.7, 0.3))
                                {
                                    table.AddRow("Параметр", "Значение");

                                    //Горючее вещество
                                    table.AddRow(zennoren.Properties.Resources.FireLoading, apparate.Substance.SubstanceName);

                                    // The first data row after the header is the burnable
                                    // substance name, and the apparatus's own properties follow,
                                    // sorted by category with order kept inside each category.
                                    foreach (IProperty prop in apparate.getProperties().OrderBy(p => p.Order).OrderBy(p => p.Category))
                                    {
                                        if (prop.Name != "Name" && prop.IsVisible && prop.isInReport)
                                        {
                                            // QLive is left out when its value is exactly 1. Any
                                            // other value, or a property with that name that is
                                            // not a CDoubleProperty, is listed.
                                            if (prop.Name == "QLive")
                                            {
                                                if (prop is CDoubleProperty dProp && dProp.Value == 1)
                                                    continue;
                                            }
                                            table.AddRow(prop.DisplayName, prop.ToFormattedString());
                                        }
                                    }

                                    // A fuel station section also lists its station's properties
                                    // in the same table, after its own.
                                    if (apparate is PromApparates.IFuelStationSection section)
                                    {
                                        foreach (IProperty prop in section.Station.getProperties().OrderBy(p => p.Order).OrderBy(p => p.Category))
                                        {
                                            if (prop.Name != "Name" && prop.IsVisible && prop.isInReport)
                                                table.AddRow(prop.DisplayName, prop.ToFormattedString());
                                        }
                                    }
                                }
                            }
                        }

                        // The recursion runs after the subsection has closed, so child apparatuses
                        // get sibling subsections that follow their parent.
                        AddApparatesProperties(apparate.getChildsCast<IObjectWithSubstance>());
                    }
                }
            }

            // File.WriteAllText replaces any existing file and writes UTF-8 by default, which
            // keeps the Cyrillic text intact.
            File.WriteAllText(reportFileName, LatexCodeSB.ToString());
            ZennoRenProgressDialog.CloseDialog();
        }

        /// <summary>
        /// Emits the liquid fire calc task's LaTeX. If the chart option is on, it also adds the
        /// event's heat-flux chart; if the screenshot option is on, it adds a screenshot for the
        /// wind state chosen in the options.
        /// </summary>
        void AddLiquidfireCalcTask(CLatexDocument LatexDocument, ILiquidFireCalcTask liquidFire,
            IMultiChartObject liqudFireEvent)
        {
            LatexDocument.AppendLine(liquidFire.LatexCode);
            if (_configBusBuffer.Report.IsIncludeCalcTaskCharts)
            {
                void AddMultiChart(IMultiChartObject multiChartEvent)
                {
                    LatexDocument.AddParagraph("На графике ниже представлены зависимости теплового потока от расстояния от края пролива (пожара) " +
                        "при штиле и ветре.");
                    // The event's active chart index is saved, switched to 0 for the export, and
                    // then restored, so the object's ActiveChart ends as it started.
                    int oldChartIndex = multiChartEvent.ActiveChart;
                    multiChartEvent.ActiveChart = 0;
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, multiChartEvent);
                    LatexDocument.AddFigure(multiChartEvent.ChartCaption, TempFilesBus.GetTempFileName(multiChartEvent.GetChartFileName()));
                    multiChartEvent.ActiveChart = oldChartIndex;
                }
                AddMultiChart(liqudFireEvent);
            }

            if (_configBusBuffer.Report.IsIncludeCalcTaskScreenshots)
            {
                // ActiveWindState is set from the configured wind option before the screenshot and
                // is left at that value afterwards.
                liquidFire.ActiveWindState = (EWindState)_configBusBuffer.Report.WindDirectionForLiquidFire;
                string liquidFireScrFilename = TempFilesBus.GetTempFileName();
                ViewportLayoutImageSaver.CreateScreenshot(liquidFire, ImageFormat.Jpeg, liquidFireScrFilename);
                LatexDocument.AddFigure(liquidFire.ScreenshotCaption, liquidFireScrFilename);
            }
        }

        /// <summary>
        /// For any calc task that is not a liquid fire: its LaTeX, then a single chart saved
        /// through the message bus, then a screenshot, each included only when its option is on.
        /// </summary>
        void AddNotLiquidfireCalcTask(CLatexDocument LatexDocument, ICalcTask task)
        {
            LatexDocument.AppendLine(task.LatexCode);
            if (_configBusBuffer.Report.IsIncludeCalcTaskCharts)
            {
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, task);
                LatexDocument.AddFigure(task.ChartCaption, TempFilesBus.GetTempFileName(task.GetChartFileName()));
            }

            if (_configBusBuffer.Report.IsIncludeCalcTaskScreenshots)
            {
                string screenshotName = TempFilesBus.GetTempFileName();
                ViewportLayoutImageSaver.CreateScreenshot(task, ImageFormat.Jpeg, screenshotName);
                LatexDocument.AddFigure(task.ScreenshotCaption, screenshotName);
            }
        }

        /// <summary>
        /// The danger counterpart of AddLiquidfireCalcTask. The multi-chart is switched to index 1
        /// for the probability plot, and the danger's own screenshot is used.
        /// </summary>
        void AddLiquidfireDanger(CLatexDocument LatexDocument, ILiquidFireDanger liquidFireDanger,
            IMultiChartObject liqudFireEvent)
        {
            LatexDocument.AppendLine(liquidFireDanger.LatexCode);
            if (_configBusBuffer.Report.IsIncludeDangerCharts)
            {
                void AddDangerMultiChart(IMultiChartObject multiChartEvent)
                {
                    LatexDocument.AddParagraph("На графике ниже представлены зависимости условной вероятности поражения человека от расстояния от края пролива (пожара) при штиле и при ветре.");
                    int oldChartIndex = multiChartEvent.ActiveChart;
                    // The same save, switch and restore sequence as for the calc task, using the
                    // second chart of the event.
                    multiChartEvent.ActiveChart = 1;
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, multiChartEvent);
                    LatexDocument.AddFigure(multiChartEvent.ChartCaption, TempFilesBus.GetTempFileName(multiChartEvent.GetChartFileName()));
                    multiChartEvent.ActiveChart = oldChartIndex;
                }
                AddDangerMultiChart(liqudFireEvent);
            }

            if (_configBusBuffer.Report.IsIncludeDangerScreenshots)
            {
                liquidFireDanger.ActiveWindState = (EWindState)_configBusBuffer.Report.WindDirectionForLiquidFire;
                string liquidFireScrFilename = TempFilesBus.GetTempFileName();
                ViewportLayoutImageSaver.CreateScreenshot(liquidFireDanger, ImageFormat.Jpeg, liquidFireScrFilename);
                LatexDocument.AddFigure(liquidFireDanger.ScreenshotCaption, liquidFireScrFilename);
            }
        }

        /// <summary>
        /// For any danger that is not a liquid fire: its LaTeX, then a chart and a screenshot,
        /// controlled by the danger-specific options.
        /// </summary>
        void AddNotLiquidfireDanger(CLatexDocument LatexDocument, IDanger danger)
        {
            LatexDocument.AppendLine(danger.LatexCode);
            if (_configBusBuffer.Report.IsIncludeDangerCharts)
            {
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_CHART, danger);
                LatexDocument.AddFigure(danger.ChartCaption, TempFilesBus.GetTempFileName(danger.GetChartFileName()));
            }

            if (_configBusBuffer.Report.IsIncludeDangerScreenshots)
            {
                string dangerScreenshotName = TempFilesBus.GetTempFileName();
                ViewportLayoutImageSaver.CreateScreenshot(danger, ImageFormat.Jpeg, dangerScreenshotName);
                LatexDocument.AddFigure(danger.ScreenshotCaption, dangerScreenshotName);
            }
        }

        /// <summary>
        /// Adds four chapters in order: scenario lists, which number every danger event; mass
        /// estimates; hazard fields; and consequences. Each chapter walks the apparatus tree with
        /// its own local function and ends with a progress increment, which accounts for the four
        /// extra steps counted in GetReportProgressStepsCount.
        /// </summary>
        void ReportGroupingByMethodic(CLatexDocument LatexDocument, PromApparates.IApparatesManager apparatesManager)
        {
            // Depth-first over apparatuses. Each enabled apparatus that has incidents gets a
            // section, with one subsection per incident holding its LaTeX and an optional
            // screenshot.
            void AddApparatesIncidents(List<IObjectWithSubstance> apparates)
            {
                apparates.Sort(_zennoRenObjectComparer);

                foreach (IObjectWithSubstance apparate in apparates)
                {
                    if (apparate.IsEnabled)
                    {
                        List<IIncident> incidents = apparate.getChildsCast<IIncident>();
                        if (incidents.Any())
                        {
                            using (LatexDocument.NewSection(apparate.getName().ToLatexValidString()))
                            {
                                foreach (IIncident incident in incidents)
                                {
                                    using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                    {
                                        LatexDocument.AppendLine(incident.LatexCode);

                                        if (_configBusBuffer.Report.IsIncludeIncidentScreenshots)
                                        {
                                            // For gas substances, the screenshot is allowed only
                                            // when the gas is compressed; any other substance
                                            // always allows it.
                                            bool mayInsertScreenshot = true;
                                            if(apparate.Substance is IGas)
                                            {
                                                // The gas state is read from the apparatus as
                                                // ITechApparateGas, or else as IMagistralGas. If it
                                                // is neither, InvalidOperationException aborts the
                                                // report.
                                                var gasState = apparate.getObjectCast<ITechApparateGas>()?.GasState ??
                                                (apparate.getObjectCast<IMagistralGas>()?.GasState ?? throw new InvalidOperationException());
                                                mayInsertScreenshot = gasState == EGasState.Compressed;
                                            }
                                            // A screenshot needs a non-empty caption. The figure
                                            // is added first, and the image is then written to the
                                            // same temporary path.
                                            if (mayInsertScreenshot && !string.IsNullOrEmpty(incident.ScreenshotCaption))
                                            {
                                                string incidentScreenshotName = TempFilesBus.GetTempFileName();
                                                LatexDocument.AddFigure(incident.ScreenshotCaption, incidentScreenshotName);
                                                ViewportLayoutImageSaver.CreateScreenshot(incident, ImageFormat.Jpeg, incidentScreenshotName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    AddApparatesIncidents(apparate.getChildsCast<IObjectWithSubstance>());
                }
            }

            // Depth-first over apparatuses for the hazard-fields chapter. A full report prints
            // every danger-event group of every incident; a short report prints one representative
            // calc task per kind across all incidents of the apparatus.
            void AddApparatesCalcTasks(List<IObjectWithSubstance> apparates)
            {
                apparates.Sort(_zennoRenObjectComparer);

                foreach (IObjectWithSubstance apparate in apparates)
                {
                    if (apparate.IsEnabled)
                    {
                        List<IIncident> incidents = apparate.getChildsCast<IIncident>();
                        if (incidents.Any())
                        {
                            using (LatexDocument.NewSection(apparate.getName().ToLatexValidString()))
                            {
                                if (_configBusBuffer.Report.IsReportFull)
                                {
                                    foreach (IIncident incident in incidents)
                                    {
                                        using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                        {
                                            // Duplicates are grouped with their source event, so
                                            // an event and its copies share one sub-subsection
                                            // titled with all their numbers, e.g. "Name (сценарий
                                            // 4, 9)".
                                            var dangerEventGroups = incident.GetAllChildsCast<IDangerEvent>()
                                                .GroupBy(e =>
                                                {
                                                    if (e is ITreeEventDuplicate duplicate)
                                                        return duplicate.SourceObject;
                                                    else
                                                        return (ITreeEvent)e;
                                                });
                                            foreach (var dangerEvents in dangerEventGroups)
                                            {
                                                //Для дубликатов будет выводить номера через запятую
                                                string eventNumbers = string.Join(", ", dangerEvents.Select(evnt => evnt.NumberInReport));
                                                string dangerEventName = dangerEvents.First().getName().ToLatexValidString() +
                                                    " (сценарий " + eventNumbers + ")";
                                                using (LatexDocument.NewSubSubSection(dangerEventName))
                                                {
                                                    // When a group holds several events, each event's
                                                    // LaTeX is prefixed with its own scenario number. A
                                                    // single event is printed without that prefix.
                                                    if (dangerEvents.Count() > 1)
                                                    {
                                                        foreach (var dangerEvent in dangerEvents)
                                                        {
                                                            LatexDocument.AddParagraph($"Сценарий {dangerEvent.NumberInReport}.");
                                                            LatexDocument.AppendLine(dangerEvent.LatexCode);
                                                        }
                                                    }
                                                    else
                                                        LatexDocument.AppendLine(dangerEvents.First().LatexCode);

                                                    // Only the first event's calc task is reported for
                                                    // the whole group. A liquid fire task gets the
                                                    // multi-chart handling, with the event as the chart
                                                    // owner.
                                                    var calcTask = dangerEvents.First().getChildCast<ICalcTask>();
                                                    if (calcTask is ILiquidFireCalcTask liquidFire)
                                                    {
                                                        AddLiquidfireCalcTask(LatexDocument, liquidFire,
                                                            dangerEvents.First() as IMultiChartObject);
                                                    }
                                                    else
                                                        AddNotLiquidfireCalcTask(LatexDocument, calcTask);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Разлив
                                    var liquidFires = incidents.SelectMany(i => i.GetAllChildsCast<ILiquidFireCalcTask>());
                                    // The largest spill is chosen by ordering the tasks by their
                                    // incident's FlowingSquare and taking the last. On ties the
                                    // later one in sequence wins, because OrderBy is stable.
                                    if (liquidFires.Any())
                                    {
                                        //Инициирующее событие с максимальной площадью
                                        var liquidFire = liquidFires.OrderBy(c => c.getObjectCast<IFlowingIncident>().FlowingSquare).Last();
                                        using (LatexDocument.NewSubSection(liquidFire.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + liquidFire.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddLiquidfireCalcTask(LatexDocument, liquidFire,
                                                liquidFire.getObjectCast<ITreeEvent>() as IMultiChartObject);
                                        }
                                    }
                                    //Взрыв
                                    var explosions = incidents.SelectMany(i => i.GetAllChildsCast<IExplosionCalcTask>());
                                    if (explosions.Any())
                                    {
                                        // The explosion is chosen by the largest first item of
                                        // DPValues[15], so every explosion task must have at least
                                        // 16 entries there.
                                        var explosion = explosions.OrderBy(e => e.DPValues[15].Item1).Last();
                                        using (LatexDocument.NewSubSection(explosion.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + explosion.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireCalcTask(LatexDocument, explosion);
                                        }
                                    }
                                    //Вспышка
                                    var flashes = incidents.SelectMany(i => i.GetAllChildsCast<IFlashCalcTask>());
                                    if (flashes.Any())
                                    {
                                        // The flash chosen is the one with the largest R.
                                        var flash = flashes.OrderBy(f => f.R).Last();
                                        using (LatexDocument.NewSubSection(flash.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + flash.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireCalcTask(LatexDocument, flash);
                                        }
                                    }
                                    //Пожар п. п.
                                    foreach (IGrouping<Type, IBurnerCalcTask> burners in incidents.SelectMany(i => i.GetAllChildsCast<IBurnerCalcTask>())
                                        .GroupBy(qq => qq.GetType()))
                                    {
                                        // Burner tasks are grouped by runtime type, so each kind
                                        // of burner contributes its own task with the largest Lf.
                                        var burner = burners.OrderBy(qq => qq.Lf).Last();
                                        using (LatexDocument.NewSubSection(burner.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + burner.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireCalcTask(LatexDocument, burner);
                                        }
                                    }
                                    //Шаровая молния
                                    var fireSpheres = incidents.SelectMany(i => i.GetAllChildsCast<IFireSphereCalcTask>());
                                    if (fireSpheres.Any())
                                    {
                                        // The fire sphere chosen is the one with the largest Ds.
                                        var fireSphere = fireSpheres.OrderBy(fs => fs.Ds).Last();
                                        using (LatexDocument.NewSubSection(fireSphere.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + fireSphere.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireCalcTask(LatexDocument, fireSphere);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    AddApparatesCalcTasks(apparate.getChildsCast<IObjectWithSubstance>());
                }
            }

            // Mirrors AddApparatesCalcTasks for the consequences chapter, reporting the danger
            // under each chosen calc task instead of the task itself.
            void AddApparatesDangers(List<IObjectWithSubstance> apparates)
            {
                apparates.Sort(_zennoRenObjectComparer);

                foreach (IObjectWithSubstance apparate in apparates)
                {
                    if (apparate.IsEnabled)
                    {
                        List<IIncident> incidents = apparate.getChildsCast<IIncident>();
                        if (incidents.Any())
                        {
                            using (LatexDocument.NewSection(apparate.getName().ToLatexValidString()))
                            {
                                if (_configBusBuffer.Report.IsReportFull)
                                {
                                    foreach (IIncident incident in incidents)
                                    {
                                        using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                        {
                                            var dangerEventGroups = incident.GetAllChildsCast<IDangerEvent>()
                                                .GroupBy(e =>
                                                {
                                                    if (e is ITreeEventDuplicate duplicate)
                                                        return duplicate.SourceObject;
                                                    else
                                                        return (ITreeEvent)e;
                                                });
                                            foreach (var dangerEvents in dangerEventGroups)
                                            {
                                                using (LatexDocument.NewSubSubSection(dangerEvents.First().getName().ToLatexValidString()))
                                                {
                                                    // The danger reported is the IDanger child of the
                                                    // first event's calc task. Other events of a
                                                    // duplicate group add nothing here.
                                                    IDanger danger = dangerEvents.First().getChild<ICalcTask>().getChildCast<IDanger>();
                                                    if (danger is ILiquidFireDanger liquidFireDanger)
                                                    {
                                                        AddLiquidfireDanger(LatexDocument, liquidFireDanger,
                                                            dangerEvents.First() as IMultiChartObject);
                                                    }
                                                    else
                                                        AddNotLiquidfireDanger(LatexDocument, danger);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Разлив
                                    var liquidFires = incidents.SelectMany(i => i.GetAllChildsCast<ILiquidFireCalcTask>());
                                    if (liquidFires.Any())
                                    {
                                        //Инициирующее событие с максимальной площадью
                                        var liquidFireDanger = liquidFires.OrderBy(c => c.getObjectCast<IFlowingIncident>().FlowingSquare)
                                            .Last().getChildCast<ILiquidFireDanger>();
                                        using (LatexDocument.NewSubSection(liquidFireDanger.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + liquidFireDanger.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddLiquidfireDanger(LatexDocument, liquidFireDanger,
                                                liquidFireDanger.getObjectCast<ITreeEvent>() as IMultiChartObject);
                                        }
                                    }
                                    //Взрыв
                                    var explosions = incidents.SelectMany(i => i.GetAllChildsCast<IExplosionCalcTask>());
                                    if (explosions.Any())
                                    {
                                        var explosion = explosions.OrderBy(e => e.DPValues[15].Item1).Last().getChildCast<IDanger>();
                                        using (LatexDocument.NewSubSection(explosion.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + explosion.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireDanger(LatexDocument, explosion);
                                        }
                                    }
                                    //Вспышка
                                    var flashes = incidents.SelectMany(i => i.GetAllChildsCast<IFlashCalcTask>());
                                    if (flashes.Any())
                                    {
                                        var flash = flashes.OrderBy(f => f.R).Last().getChildCast<IDanger>();
                                        using (LatexDocument.NewSubSection(flash.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + flash.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireDanger(LatexDocument, flash);
                                        }
                                    }
                                    //Пожар п. п.
                                    foreach (IGrouping<Type, IBurnerCalcTask> burners in incidents.SelectMany(i => i.GetAllChildsCast<IBurnerCalcTask>())
                                        .GroupBy(qq => qq.GetType()))
                                    {
                                        var burner = burners.OrderBy(qq => qq.Lf).Last().getChildCast<IDanger>();
                                        using (LatexDocument.NewSubSection(burner.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + burner.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireDanger(LatexDocument, burner);
                                        }
                                    }
                                    //Шаровая молния
                                    var fireSpheres = incidents.SelectMany(i => i.GetAllChildsCast<IFireSphereCalcTask>());
                                    if (fireSpheres.Any())
                                    {
                                        var fireSphere = fireSpheres.OrderBy(fs => fs.Ds).Last().getChildCast<IDanger>();
                                        using (LatexDocument.NewSubSection(fireSphere.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AddParagraph("Инициирующее событие: " + fireSphere.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                            AddNotLiquidfireDanger(LatexDocument, fireSphere);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    AddApparatesDangers(apparate.getChildsCast<IObjectWithSubstance>());
                }
            }

            IFactory factory = apparatesManager.getObjectCast<IFactory>();

            using (CLatexChapter chapter3 = LatexDocument.NewChapter("Определение перечня пожароопасных ситуаций и сценариев их развития"))
            {
                LatexDocument.AddParagraph("Частота реализации инициирующих пожароопасные ситуации событий на оборудовании, частоты утечек из технологических трубопроводов"
                    + " -- принимались в соответствии с приложением~1 методики~[3].");

                // Scenario counter shared by every recursive call, because the local function
                // captures it. Numbers therefore run continuously across all apparatuses.
                int dangerEventsCounter = 0;
                void AddApparatesEvents(List<IObjectWithSubstance> apparates)
                {
                    apparates.Sort(_zennoRenObjectComparer);

                    foreach(IObjectWithSubstance apparate in apparates)
                    {
                        if (apparate.IsEnabled)
                        {
                            var incidents = apparate.getChildsCast<IIncident>();
                            // A lazy sequence of all danger events under the apparatus's
                            // incidents. It is enumerated several times below: first to assign
                            // numbers, then for the table and the totals.
                            var dangerEvents = incidents.SelectMany(i => i.GetAllChildsCast<IDangerEvent>());
                            if (dangerEvents.Any())
                            {
                                using (LatexDocument.NewSection(apparate.getName().ToLatexValidString()))
                                {
                                    LatexDocument.AddParagraph("Сценарии развития пожароопасных ситуаций:");

                                    //Проставляем номера
                                    foreach(IDangerEvent dangerEvent in dangerEvents)
                                    {
                                        // Numbers follow apparatus order, then incident order,
                                        // then tree order within each incident. Example: two
                                        // apparatuses with 3 and 2 events get 1 to 3 and 4 to 5.
                                        dangerEvent.NumberInReport = ++dangerEventsCounter;
                                    }

                                    foreach(IIncident incident in incidents)
                                    {
                                        //Если их больше одного, тогда рисуем дерево
                                        if (incident.getChildsCast<IDangerEvent>().Count != 1)
                                        {
                                            // Incidents with zero or several direct danger events
                                            // get a tree diagram. The figure path is built from
                                            // the incident id, and SAVE_DIAGRAM is sent for the
                                            // same incident.
                                            string shreenshotPath = TempFilesBus.GetTempFileName($"{incident.getId()}-diagram.png");
                                            LatexDocument.AddFigure($"Дерево сценариев при возникновении инициирующего события «{incident.getName().ToLatexValidString()}»", shreenshotPath);

                                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_DIAGRAM, incident);
                                        }
                                    }

                                    // Rows are grouped by their owning incident, and each group is
                                    // introduced by a full-width row with the incident name.
                                    var groups = dangerEvents.GroupBy(e => e.getObjectCast<IIncident>());
                                    using (CLatexTable table = LatexDocument.NewTable("Перечень пожароопасных ситуаций и сценариев их развития",
                                        0.1, 0.7, 0.2))
                                    {
                                        table.AddRow("Номер сценария", "Сценарий развития пожароопасной ситуации",
                                            $@"Частота возникновения, {telrara.Properties.Resources.muPerYear}");
                                        foreach (var incidentGroup in groups)
                                        {
                                            table.AddRow(CLatexTable.Multicolumn(3, incidentGroup.Key.getName().ToLatexValidString()));
                                            foreach (IDangerEvent evnt in incidentGroup)
                                            {
                                                table.AddRow(
                                                    evnt.NumberInReport.ToString(),
                                                    evnt.getName().ToLatexValidString(),
                                                    $"${evnt.Str("Q")}$");
                                            }
                                        }

                                        //Итого
                                        var dangerEventsRows = dangerEvents.GroupBy(e => e.getDefaultName()).ToList();
                                        // Totals by scenario type, grouping events by default
                                        // name, appear only when there are at least two types.
                                        // Each type's share is its Q sum over the overall total.
                                        // Example: 3e-5 and 1e-5 give 75 % and 25 %, with a total
                                        // of 4e-5.
                                        if (dangerEventsRows.Count > 1)
                                        {
                                            table.AddRow(CLatexTable.MulticolumnLeft(3, "Итого по типам сценариев:"));
                                            double dangerEventTotal = dangerEvents.Sum(e => e.Q);
                                            foreach (var dangerEventRows in dangerEventsRows)
                                            {
                                                double total = dangerEventRows.Sum(e => e.Q);
                                                string totalStr = total.ToStringExToLatex("e3");
                                                // The 0.# format keeps at most one decimal digit, so
                                                // 33.333 prints as 33.3 and 50 prints as 50.
                                                string percentStr = $@"({100 * total / dangerEventTotal:0.#}~\%)";
                                                table.AddRow(CLatexTable.MulticolumnLeft(2, $"{dangerEventRows.Key} {percentStr}"), $"${totalStr}$");
                                            }
                                            table.AddRow(CLatexTable.MulticolumnLeft(2, "Всего"), $"${dangerEventTotal.ToStringExToLatex("e3")}$");
                                        }
                                    }
                                }
                            }
                        }

                        AddApparatesEvents(apparate.getChildsCast<IObjectWithSubstance>());
                    }
                }
                // Numbering starts from the top-level apparatuses, so each scenario's number is
                // fixed before the later chapters use it in titles.
                AddApparatesEvents(apparatesManager.getChildsCast<IObjectWithSubstance>());

                LatexDocument.AddParagraph("Подробный расчет частоты возникновения опасных факторов пожара приведен в главе «Построение полей опасных факторов пожара».");

                ZennoRenProgressDialog.IncProgress();
            }

            // Risk display is off for the incident screenshots in this chapter and is switched
            // back on before the hazard-fields chapter.
            using (CLatexChapter subChapter2 = LatexDocument.NewChapter("Количественная оценка массы горючих веществ, поступающих в окружающее пространство в результате возникновения пожароопасных ситуаций"))
            {
                ConfigBus.setParameter("IsRiskVisible", false);
                AddApparatesIncidents(apparatesManager.getChildsCast<IObjectWithSubstance>());
                ZennoRenProgressDialog.IncProgress();
            }

            ConfigBus.setParameter("IsRiskVisible", true);
            using (CLatexChapter subChapter3 = LatexDocument.NewChapter("Построение полей опасных факторов пожара"))
            {
                // IsReportShort only adds the explanatory sentence. Which detail gets printed is
                // decided by IsReportFull inside the local functions.
                if (_configBusBuffer.Report.IsReportShort)
                {
                    LatexDocument.AddParagraph("Для краткости отчета приводится расчет полей опасных факторов пожара только для инициирующего события, характеризуемого максимальной из всех зоной воздействия ОФП.");
                }
                if (_configBusBuffer.Report.IsIncludeCalcTaskCharts)
                {
                    LatexDocument.AddParagraph("Графики теплового потока приведены без учета защиты экранами и стенами зданий.");
                }
                AddApparatesCalcTasks(apparatesManager.getChildsCast<IObjectWithSubstance>());
                ZennoRenProgressDialog.IncProgress();
            }

            using (CLatexChapter subChapter4 = LatexDocument.NewChapter("Оценка последствий воздействия опасных факторов пожара на людей"))
            {
                if (_configBusBuffer.Report.IsReportShort)
                {
                    LatexDocument.AddParagraph("Для краткости отчета приводится расчет условной вероятности поражения человека только для инициирующего события, характеризуемого максимальной из всех зоной воздействия ОФП.");
                }
                if (_configBusBuffer.Report.IsIncludeDangerCharts)
                {
                    LatexDocument.AddParagraph("Условная вероятность поражения от теплового потока приведена без учета защиты экранами и стенами зданий.");
                }
                AddApparatesDangers(apparatesManager.getChildsCast<IObjectWithSubstance>());
                ZennoRenProgressDialog.IncProgress();
            }
        }

        /// <summary>
        /// One chapter per enabled apparatus, visited depth-first. Each chapter holds that
        /// apparatus's scenario list, masses, fields, consequences and its own risk field, and the
        /// numbering counter is shared across all apparatuses.
        /// </summary>
        void ReportGroupingByApparates(CLatexDocument LatexDocument, PromApparates.IApparatesManager apparatesManager)
        {
            IFactory factory = apparatesManager.getObjectCast<IFactory>();
            // Point results come from all descendants of the results manager, as in the risk
            // chapter. A missing manager leaves the list empty.
            List<IPointResult> pointResults = new List<IPointResult>();
            IResultsManager resultsManager = factory.getDirectChildCast<IResultsManager>();
            resultsManager?.getAllChildsCast(pointResults);

            int dangerEventsCounter = 0;
            void ReportApparates(List<IObjectWithSubstance> apparates)
            {
                apparates.Sort(_zennoRenObjectComparer);

                foreach (IObjectWithSubstance apparate in apparates)
                {
                    if (apparate.IsEnabled)
                    {
                        using (LatexDocument.NewChapter(apparate.getName().ToLatexValidString()))
                        {
                            List<IIncident> incidents = apparate.getChildsCast<IIncident>();
                            var dangerEvents = incidents.SelectMany(i => i.GetAllChildsCast<IDangerEvent>());

                            // If an apparatus has incidents but no danger events, the scenario
                            // section is skipped, while the mass, field and consequence sections
                            // still appear.
                            if (dangerEvents.Any())
                            {
                                using (LatexDocument.NewSection("Определение перечня пожароопасных ситуаций и сценариев их развития"))
                                {
                                    LatexDocument.AddParagraph("Сценарии развития пожароопасных ситуаций:");

                                    //Проставляем номера
                                    foreach (IDangerEvent dangerEvent in dangerEvents)
                                    {
                                        // The numbering continues from the previous apparatus
                                        // chapter, because the counter lives outside
                                        // ReportApparates.
                                        dangerEvent.NumberInReport = ++dangerEventsCounter;
                                    }

                                    foreach (IIncident incident in incidents)
                                    {
                                        //Если их больше одного, тогда рисуем дерево
                                        if (incident.getChildsCast<IDangerEvent>().Count != 1)
                                        {
                                            string shreenshotPath = TempFilesBus.GetTempFileName($"{incident.getId()}-diagram.png");
                                            LatexDocument.AddFigure($"Дерево сценариев при возникновении инициирующего события «{incident.getName().ToLatexValidString()}»", shreenshotPath);

                                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.SAVE_DIAGRAM, incident);
                                        }
                                    }

                                    var groups = dangerEvents.GroupBy(e => e.getObject<IIncident>());
                                    using (CLatexTable table = LatexDocument.NewTable("Перечень пожароопасных ситуаций и сценариев их развития",
                                        0.1, 0.7, 0.2))
                                    {
                                        table.AddRow("Номер сценария", "Сценарий развития пожароопасной ситуации",
                                            $@"Частота возникновения, {telrara.Properties.Resources.muPerYear}");
                                        foreach (var incidentGroup in groups)
                                        {
                                            table.AddRow(CLatexTable.Multicolumn(3, incidentGroup.Key.getName().ToLatexValidString()));
                                            foreach (IDangerEvent evnt in incidentGroup)
                                            {
                                                table.AddRow(
                                                    evnt.NumberInReport.ToString(),
                                                    evnt.getName().ToLatexValidString(),
                                                    $"${evnt.Str("Q")}$");
                                            }
                                        }

                                        //Итого
                                        var dangerEventsRows = dangerEvents.GroupBy(e => e.getDefaultName()).ToList();
                                        if (dangerEventsRows.Count > 1)
                                        {
                                            table.AddRow(CLatexTable.MulticolumnLeft(3, "Итого по типам сценариев:"));
                                            double dangerEventTotal = dangerEvents.Sum(e => e.Q);
                                            foreach (var dangerEventRows in dangerEventsRows)
                                            {
                                                double total = dangerEventRows.Sum(e => e.Q);
                                                string totalStr = total.ToStringExToLatex("e3");
                                                string percentStr = $@"({100 * total / dangerEventTotal:0.#}~\%)";
                                                table.AddRow(CLatexTable.MulticolumnLeft(2, $"{dangerEventRows.Key} {percentStr}"), $"${totalStr}$");
                                            }
                                            table.AddRow(CLatexTable.MulticolumnLeft(2, "Всего"), $"${dangerEventTotal.ToStringExToLatex("e3")}$");
                                        }
                                    }
                                }

                                LatexDocument.AddParagraph("Подробный расчет частоты возникновения опасных факторов пожара приведен в разделе «Построение полей опасных факторов пожара».");
                            }

                            // An apparatus with no incidents gets only a sentence saying that
                            // there are no initiating events.
                            if (incidents.Any())
                            {
                                using (CLatexSection subChapter1 = LatexDocument.NewSection("Количественная оценка массы горючих веществ, поступающих в окружающее пространство в результате возникновения пожароопасных ситуаций"))
                                {
                                    // Risk display is off for incident screenshots and is turned
                                    // back on before the hazard-fields section of the same
                                    // apparatus.
                                    ConfigBus.setParameter("IsRiskVisible", false);

                                    foreach (IIncident incident in incidents)
                                    {
                                        using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                        {
                                            LatexDocument.AppendLine(incident.LatexCode);

                                            if (_configBusBuffer.Report.IsIncludeIncidentScreenshots)
                                            {
                                                bool mayInsertScreenshot = true;
                                                if (apparate.Substance is IGas)
                                                {
                                                    var gasState = apparate.getObjectCast<ITechApparateGas>()?.GasState ??
                                                    (apparate.getObjectCast<IMagistralGas>()?.GasState ?? throw new InvalidOperationException());
                                                    mayInsertScreenshot = gasState == EGasState.Compressed;
                                                }
                                                if (mayInsertScreenshot && !string.IsNullOrEmpty(incident.ScreenshotCaption))
                                                {
                                                    string incidentScreenshotName = TempFilesBus.GetTempFileName();
                                                    LatexDocument.AddFigure(incident.ScreenshotCaption, incidentScreenshotName);
                                                    ViewportLayoutImageSaver.CreateScreenshot(incident, ImageFormat.Jpeg, incidentScreenshotName);
                                                }
                                            }
                                        }
                                    }
                                }

                                ConfigBus.setParameter("IsRiskVisible", true);
                                using (CLatexSection subChapter2 = LatexDocument.NewSection("Построение полей опасных факторов пожара"))
                                {
                                    // Full mode prints every danger-event group per incident.
                                    // Otherwise one representative task per kind is chosen, by the
                                    // same largest-value rules as in methodic grouping.
                                    if (_configBusBuffer.Report.IsReportFull)
                                    {
                                        LatexDocument.AddParagraph("Графики теплового потока приведены без учета защиты экранами и стенами зданий.");

                                        foreach (IIncident incident in incidents)
                                        {
                                            using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                            {
                                                var dangerEventGroups = incident.GetAllChildsCast<IDangerEvent>()
                                                    .GroupBy(e =>
                                                    {
                                                        if (e is ITreeEventDuplicate duplicate)
                                                            return duplicate.SourceObject;
                                                        else
                                                            return (ITreeEvent)e;
                                                    });
                                                foreach (var groupedEvents in dangerEventGroups)
                                                {
                                                    //Для дубликатов будет выводить номера через запятую
                                                    string eventNumbers = string.Join(", ", groupedEvents.Select(evnt => evnt.NumberInReport));
                                                    string dangerEventName = groupedEvents.First().getName().ToLatexValidString() +
                                                        " (сценарий " + eventNumbers + ")";
                                                    using (LatexDocument.NewSubSubSection(dangerEventName))
                                                    {
                                                        if (groupedEvents.Count() > 1)
                                                        {
                                                            foreach (var dangerEvent in groupedEvents)
                                                            {
                                                                LatexDocument.AddParagraph($"Сценарий {dangerEvent.NumberInReport}.");
                                                                LatexDocument.AppendLine(dangerEvent.LatexCode);
                                                            }
                                                        }
                                                        else
                                                            LatexDocument.AppendLine(groupedEvents.First().LatexCode);

                                                        // As in the methodic layout, only the first event of
                                                        // a duplicate group supplies the calc task.
                                                        var calcTask = groupedEvents.First().getChildCast<ICalcTask>();
                                                        if (calcTask is ILiquidFireCalcTask liquidFire)
                                                        {
                                                            AddLiquidfireCalcTask(LatexDocument, liquidFire,
                                                                groupedEvents.First() as IMultiChartObject);
                                                        }
                                                        else
                                                            AddNotLiquidfireCalcTask(LatexDocument, calcTask);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LatexDocument.AddParagraph("Для краткости отчета приводится расчет полей опасных факторов пожара " +
                                            "только для инициирующего события, характеризуемого максимальной из всех зоной воздействия ОФП.");
                                        LatexDocument.AddParagraph("Графики теплового потока приведены без учета защиты экранами и стенами зданий.");

                                        //Разлив
                                        var liquidFires = incidents.SelectMany(i => i.GetAllChildsCast<ILiquidFireCalcTask>());
                                        if (liquidFires.Any())
                                        {
                                            //Инициирующее событие с максимальной площадью
                                            var liquidFire = liquidFires.OrderBy(c => c.getObjectCast<IFlowingIncident>().FlowingSquare).Last();
                                            using (LatexDocument.NewSubSection(liquidFire.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + liquidFire.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddLiquidfireCalcTask(LatexDocument, liquidFire,
                                                    liquidFire.getObjectCast<ITreeEvent>() as IMultiChartObject);
                                            }
                                        }
                                        //Взрыв
                                        var explosions = incidents.SelectMany(i => i.GetAllChildsCast<IExplosionCalcTask>());
                                        if (explosions.Any())
                                        {
                                            var explosion = explosions.OrderBy(e => e.DPValues[15].Item1).Last();
                                            using (LatexDocument.NewSubSection(explosion.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + explosion.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireCalcTask(LatexDocument, explosion);
                                            }
                                        }
                                        //Вспышка
                                        var flashes = incidents.SelectMany(i => i.GetAllChildsCast<IFlashCalcTask>());
                                        if (flashes.Any())
                                        {
                                            var flash = flashes.OrderBy(f => f.R).Last();
                                            using (LatexDocument.NewSubSection(flash.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + flash.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireCalcTask(LatexDocument, flash);
                                            }
                                        }
                                        //Пожар п. п.
                                        foreach (IGrouping<Type, IBurnerCalcTask> burners in incidents.SelectMany(i => i.GetAllChildsCast<IBurnerCalcTask>())
                                            .GroupBy(qq => qq.GetType()))
                                        {
                                            var burner = burners.OrderBy(qq => qq.Lf).Last();
                                            using (LatexDocument.NewSubSection(burner.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + burner.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireCalcTask(LatexDocument, burner);
                                            }
                                        }
                                        //Шаровая молния
                                        var fireSpheres = incidents.SelectMany(i => i.GetAllChildsCast<IFireSphereCalcTask>());
                                        if (fireSpheres.Any())
                                        {
                                            var fireSphere = fireSpheres.OrderBy(fs => fs.Ds).Last();
                                            using (LatexDocument.NewSubSection(fireSphere.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + fireSphere.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireCalcTask(LatexDocument, fireSphere);
                                            }
                                        }
                                    }
                                }

                                using (CLatexSection subChapter3 = LatexDocument.NewSection("Оценка последствий воздействия опасных факторов пожара на людей"))
                                {
                                    // Same full or short choice as the fields section, reporting
                                    // the dangers under the calc tasks.
                                    if (_configBusBuffer.Report.IsReportFull)
                                    {
                                        LatexDocument.AddParagraph("Условная вероятность поражения от теплового потока приведена без учета защиты экранами и стенами зданий.");

                                        foreach (IIncident incident in incidents)
                                        {
                                            using (LatexDocument.NewSubSection(incident.getName().ToLatexValidString()))
                                            {
                                                var dangerEventGroups = incident.GetAllChildsCast<IDangerEvent>()
                                                    .GroupBy(e =>
                                                    {
                                                        if (e is ITreeEventDuplicate duplicate)
                                                            return duplicate.SourceObject;
                                                        else
                                                            return (ITreeEvent)e;
                                                    });
                                                foreach (var groupedEvents in dangerEventGroups)
                                                {
                                                    using (LatexDocument.NewSubSubSection(groupedEvents.First().getName().ToLatexValidString()))
                                                    {
                                                        IDanger danger = groupedEvents.First().getChild<ICalcTask>().getChildCast<IDanger>();
                                                        if (danger is ILiquidFireDanger liquidFireDanger)
                                                        {
                                                            AddLiquidfireDanger(LatexDocument, liquidFireDanger,
                                                                groupedEvents.First() as IMultiChartObject);
                                                        }
                                                        else
                                                            AddNotLiquidfireDanger(LatexDocument, danger);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LatexDocument.AddParagraph("Для краткости отчета приводится расчет условной вероятности поражения человека " +
                                            "только для инициирующего события, характеризуемого максимальной из всех зоной воздействия ОФП.");
                                        LatexDocument.AddParagraph("Условная вероятность поражения от теплового потока приведена без учета защиты экранами и стенами зданий.");

                                        //Разлив
                                        var liquidFires = incidents.SelectMany(i => i.GetAllChildsCast<ILiquidFireCalcTask>());
                                        if (liquidFires.Any())
                                        {
                                            //Инициирующее событие с максимальной площадью
                                            var liquidFireDanger = liquidFires.OrderBy(c => c.getObjectCast<IFlowingIncident>().FlowingSquare)
                                                .Last().getChildCast<ILiquidFireDanger>();
                                            using (LatexDocument.NewSubSection(liquidFireDanger.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + liquidFireDanger.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddLiquidfireDanger(LatexDocument, liquidFireDanger,
                                                    liquidFireDanger.getObjectCast<ITreeEvent>() as IMultiChartObject);
                                            }
                                        }
                                        //Взрыв
                                        var explosions = incidents.SelectMany(i => i.GetAllChildsCast<IExplosionCalcTask>());
                                        if (explosions.Any())
                                        {
                                            var explosion = explosions.OrderBy(e => e.DPValues[15].Item1).Last().getChildCast<IDanger>();
                                            using (LatexDocument.NewSubSection(explosion.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + explosion.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireDanger(LatexDocument, explosion);
                                            }
                                        }
                                        //Вспышка
                                        var flashes = incidents.SelectMany(i => i.GetAllChildsCast<IFlashCalcTask>());
                                        if (flashes.Any())
                                        {
                                            var flash = flashes.OrderBy(f => f.R).Last().getChildCast<IDanger>();
                                            using (LatexDocument.NewSubSection(flash.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + flash.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireDanger(LatexDocument, flash);
                                            }
                                        }
                                        //Пожар п. п.
                                        foreach (IGrouping<Type, IBurnerCalcTask> burners in incidents.SelectMany(i => i.GetAllChildsCast<IBurnerCalcTask>())
                                            .GroupBy(qq => qq.GetType()))
                                        {
                                            var burner = burners.OrderBy(qq => qq.Lf).Last().getChildCast<IDanger>();
                                            using (LatexDocument.NewSubSection(burner.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + burner.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireDanger(LatexDocument, burner);
                                            }
                                        }
                                        //Шаровая молния
                                        var fireSpheres = incidents.SelectMany(i => i.GetAllChildsCast<IFireSphereCalcTask>());
                                        if (fireSpheres.Any())
                                        {
                                            var fireSphere = fireSpheres.OrderBy(fs => fs.Ds).Last().getChildCast<IDanger>();
                                            using (LatexDocument.NewSubSection(fireSphere.getObject<ITreeEvent>().getName().ToLatexValidString()))
                                            {
                                                LatexDocument.AddParagraph("Инициирующее событие: " + fireSphere.getObjectCast<IIncident>().getName().ToLatexValidString() + ".");
                                                AddNotLiquidfireDanger(LatexDocument, fireSphere);
                                            }
                                        }
                                    }
                                }

                                // The per-apparatus risk section appears only when the apparatus
                                // has point risk values and either its screenshot option is on or
                                // point results exist, so the heading never stands alone.
                                if (apparate.RiskValuesInPoints != null && apparate.RiskValuesInPoints.Any() &&
                                    (_configBusBuffer.Report.IsIncludeEveryApparateRiskScreenshots || pointResults.Any()))
                                {
                                    using (LatexDocument.NewSection("Потенциальный риск от оборудования"))
                                    {
                                        if (_configBusBuffer.Report.IsIncludeEveryApparateRiskScreenshots)
                                        {
                                            string galleryImageName = TempFilesBus.GetTempFileName();
                                            ViewportLayoutImageSaver.CreateScreenshot(apparate, ImageFormat.Jpeg, galleryImageName);
                                            LatexDocument.AddFigure("Поле потенциального пожарного риска", galleryImageName);
                                        }

                                        if (pointResults.Any())
                                        {
                                            using (CLatexTable table = LatexDocument.NewTable("Потенциальный пожарный риск в точках", 0.7, 0.3))
                                            {
                                                table.AddRow("Наименование", $@"$P$, {telrara.Properties.Resources.muPerYear}");
                                                foreach (IPointResult result in pointResults)
                                                {
                                                    // The point risk is looked up in this apparatus's
                                                    // RiskValuesInPoints by each result's CalcPoint.
                                                    table.AddRow(result.getName().ToLatexValidString(),
                                                        $"${apparate.RiskValuesInPoints[result.CalcPoint].ToStringExToLatex("e3")}$");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                LatexDocument.AddParagraph("Инициирующие события отсутствуют.");
                            }
                        }

                        // One progress increment per enabled apparatus chapter, taken after that
                        // chapter closes.
                        ZennoRenProgressDialog.IncProgress();
                    }

                    // Children are visited even when the parent is disabled. They become chapters
                    // of their own after the parent's chapter.
                    ReportApparates(apparate.getChildsCast<IObjectWithSubstance>());
                }
            }

            ReportApparates(apparatesManager.getChildsCast<IObjectWithSubstance>());
        }

        /// <summary>
        /// Four-column table: area name, presence probability q, potential risk P and individual
        /// risk R. Each group key is the parent object returned by getParent for its distributions.
        /// It gets a full-width header, then its rows, then a total row read from the key's
        /// riskName property.
        /// </summary>
        void AddIndividualRiskTable(CLatexDocument doc, string caption, IEnumerable<IGrouping<IObject, IPeopleZoneDistribution>> groups, string riskName)
        {
            using (CLatexTable table = doc.NewTable(caption, 0.5, 0.1, 0.2, 0.2))
            {
                table.AddRow("Здание, область территории объекта", @"$q$", @"$P$, год⁻¹", @"$R$, год⁻¹");

                foreach (IGrouping<IObject, IPeopleZoneDistribution> regionRow in groups)
                {
                    string regionName = regionRow.Key.getName().ToLatexValidString();
                    table.AddRow(CLatexTable.Multicolumn(4, regionName));
                    List<(string, string, string, string)> rows = new List<(string, string, string, string)>();

                    // Builds one row from a distribution's own myQim and myRim values.
                    void addToRows(string name, IPeopleZoneDistribution distr)
                    {
                        string qim = $"${distr.Str("myQim")}$";
                        // P is derived by dividing the row's risk by its presence probability.
                        // Example: myRim 2e-7 and myQim 0.4 give P = 5e-7.
                        double rimVal = distr.myRim / distr.myQim;
                        string rimVal2 = $"${rimVal.ToStringExToLatex("e3")}$";
                        string rimVal3 = $"${distr.Str("myRim")}$";
                        rows.Add((name, qim, rimVal2, rimVal3));
                    }

                    foreach (var groupRow in regionRow)
                    {
                        var subzones = groupRow.getChildsCast<IPeopleZoneDistribution>()
                                                .OrderBy(sd => sd, _zennoRenObjectComparer).ToList();
                        // A distribution with sub-distributions is broken down: one row per sub
                        // with a positive Qim, then a remainder row if the parent's own myQim
                        // exceeds 1e-6. Without subs it is a single row.
                        if (subzones.Any())
                        {
                            foreach (IPeopleZoneDistribution sub in subzones.Where(s => s.Qim > 0))
                                addToRows(sub.getName().ToLatexValidString(), sub);
                            if (groupRow.myQim > 1e-06)
                                addToRows("ост. часть территории", groupRow);
                        }
                        else
                            addToRows(groupRow.getName().ToLatexValidString(), groupRow);
                    }

                    foreach (var row in rows)
                        table.AddRow(row.Item1, row.Item2, row.Item3, row.Item4);

                    // The total row is added only when the key has more than one row. Its value is
                    // the key's property named by riskName, e.g. PersonalRiskInIndustrialZone.
                    if (rows.Count > 1)
                        table.AddRow(CLatexTable.MulticolumnLeft(3, @"Итого: $R_m =$"), $"${regionRow.Key.Str(riskName)}$");
                }
            }
        }

        /// <summary>
        /// Returns an object's LaTeX prefixed with an empty \title command, for previewing a single
        /// reporting object on its own.
        /// </summary>
        public static string GenerateReportPreview(IReportingObject repObj)
        {
            return @"\title{ }" + repObj.LatexCode;
        }
    }
}

#if IncidentDiagnosticInfo
using System;
using System.Text;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using LaTeX;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    /// <summary>
    /// Взаимодействие с другими объектами.
    /// </summary>
    internal class CExternalIncident : CDestructionIncident,
                                       IExternalIncident
    {
        private void Calc_TechApparateLiquidExternalDestruction(ITechApparateLiquid techApparateLiquid)
        {
            var lc = techApparateLiquid.Liquid;

            _FlowedOutVolume = techApparateLiquid.V;
            var strVSd = CLatexExtentions.Str(this, "FlowedOutVolume");

            _latex.AddParagraph("Объем жидкости принимается равным объему емкости: " +
                "$V_\\text{ж} = " + strVSd + "~\\text{" + telrara.Properties.Resources.muM3 + "}$.");

            _FlowedOutMass = _FlowedOutVolume * lc.Ro_liquid;

            _latex.AddParagraph("Масса жидкости: $m_\\text{ж} = V_\\text{ж} \\cdot \\rho_\\text{ж} = " + strVSd +
                " \\cdot " + CLatexExtentions.Str(lc, "Ro_liquid") + " = " + CLatexExtentions.StrF(this, "FlowedOutMass") + "$.");

            _latex.AddParagraph("Принимается, что вся масса выходящей при аварии перегретой жидкости переходит в облако аэрозоля.");
            _m_vaporInstantly = _FlowedOutMass;
            _m_vapor = _m_vaporInstantly;
            _latex.AddParagraph("Масса мгновенно испарившейся жидкости: $m_\\text{п.мгн.} = " + CLatexExtentions.StrF(this, "m_vaporInstantly") + "$.");
        }

        private void Calc_TechApparateGasExternalDestruction(ITechApparateGas techApparateGas)
        {
            var FillRate = techApparateGas.FillRate;
            var V = techApparateGas.V * FillRate;
            var strV = V.ToStringExToLatex("0.##");
            var strVWithUnits = strV + "~\\text{" + telrara.Properties.Resources.muM3 + "}";

            var strFillRate = CLatexExtentions.Str(techApparateGas, "FillRate");
            _latex.AddParagraph("Объем сжиженного газа в аппарате: " + "$" +
                 "V_\\text{ж} = V_а \\cdot " + strFillRate + " = " + CLatexExtentions.Str(techApparateGas, "V") +
                 " \\cdot " + strFillRate + " = " + strVWithUnits + "$.");

            var lc = techApparateGas.Gas;
            var m = V * lc.Ro_liquid;
            string strM = m.ToStringExToLatex("0.#") + "~\\text{" + telrara.Properties.Resources.muKg + "}";
            _latex.AddParagraph("Масса сжиженного газа: $m_ж = V_ж \\cdot \\rho_ж = " + strV + " \\cdot " +
                CLatexExtentions.Str(lc, "SUG_Ro_liquid") + " = " + strM + "$.");

            _m_vaporInstantly = m;
            _m_vapor = m;
            _FlowedOutMass = _FlowedOutVolume = 0;
            _latex.AddParagraph("Принимается, что вся масса сжиженного газа, находящаяся в оборудовании, переходит в облако аэрозоля: " +
                "$m_\\text{п.мгн.} = " + CLatexExtentions.StrF(this, "m_vaporInstantly") + "$.");
        }

        public override void initialize()
        {
            base.initialize();

            if (getProperty("Qrate") is IProperty propQrate)
            {
                propQrate.IsReadOnly = true;
            }
        }

        public override string getDefaultName()
        {
            return "Внешнее воздействие пожара/взрыва";
        }

        public override string ScreenshotCaption
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ImageName
        {
            get
            {
                return "ExternalIncident.png";
            }
        }

        protected override void CalculateIncidentProperties()
        {
            var obj = getObject<IObjectWithSubstance>();

            if (obj is ITechApparateLiquid techApparateLiquid)
            {
                Calc_TechApparateLiquidExternalDestruction(techApparateLiquid);
            }
            else if (obj is ITechApparateGas techApparateGas)
            {
                Calc_TechApparateGasExternalDestruction(techApparateGas);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        protected override void CalculateThis()
        {
            base.CalculateThis();

            var sb = new StringBuilder();

            var factory = _model.getFirstObject<CFactory>();
            switch (factory.ExternalIncidentCalcRule)
            {
                case ExternalIncidentCalcRule.StandardQ:
                    _Qrate = 2.5e-05;
                    this.UpdateQ();
                    if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                    {
                        sb.AddParagraph("Частота внешнего воздействия пожара/взрыва, приводящего к реализации огненного шара, " +
                            "принимается равной 2,5·10⁻⁵~год⁻¹.");
                    }
                    else
                    {
                        sb.AddParagraph("Частота внешнего воздействия пожара/взрыва, приводящего к реализации огненного шара: " +
                            "$" + this.Str("Qrate") + " \\cdot " + PropertyOnWhichDepends.Value.ToString("0.###") +
                            " = " + this.StrF("Q") + "$.");
                    }
                    break;

                case ExternalIncidentCalcRule.QBySumFires:
                    _Qrate = factory.GetExternalDangerEventsQ(this.getObjectCast<IObjectWithSubstance>());

                    this.StrF("Qrate", out var str_QrateShort, out var str_Qrate);

                    sb.AddParagraph("Суммарная частота реализации сценариев пожаров, факельного горения и взрывов, " +
                        "возникающих на всех других аппаратах производственного объекта, составляет " +
                        "$" + str_Qrate + "$.");

                    this.UpdateQ();
                    if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                    {
                        sb.AddParagraph("Частота внешнего воздействия, приводящего к реализации огненного шара, " +
                            "принимается равной частоте всех этих событий.");
                    }
                    else
                    {
                        sb.AddParagraph("Частота внешнего воздействия, приводящего к реализации огненного шара: " +
                            "$" + str_QrateShort + " \\cdot " + PropertyOnWhichDepends.Value.ToString("0.###") +
                            " = " + this.StrF("Q") + "$.");
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }

            _latex.Insert(0, sb.ToString());
        }
    }
}
#endif

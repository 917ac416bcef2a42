/*
 * Returns a localized label for each EWindGeneralChartType: OFP gives the heat flux text and
 * Danger gives the death probability text. Any other value throws ArgumentException.
 */
using System;

namespace zennoren.BaseClasses
{
    public static class EWindGeneralChartTypeExt
    {
        public static string ToLocalizedString(this EWindGeneralChartType me)
        {
            switch (me)
            {
                case EWindGeneralChartType.OFP: return Properties.Resources.HeatFlux;
                case EWindGeneralChartType.Danger: return Properties.Resources.DeathProbability;
                default: throw new ArgumentException();
            }
        }
    }
}

/*
 * Computes the later-ignition branch probability from the incident kind, the mass rate Qmass and
 * whether the substance is a gas or a liquid with Tvsp below 28.0. Depressurization takes
 * precedence over destruction. With neither incident, or no object carrying a substance, _P
 * remains 0.0.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CLaterIgnitionBranching : CTreeBranching
    {
        public override string ImageName
        {
            get
            {
                return "LaterIgnition.png";
            }
        }

        protected void CalcP()
        {
            _P = 0.0;
            IObjectWithSubstance objs = this.getObjectCast<IObjectWithSubstance>();
            if (objs == null)
                return;
            // A non-gas substance counts only if it is a CLiquid; an unset or other type is
            // treated as not belonging to the more volatile group.
            bool isGasOrLiquidTvsp28 = (objs.Substance is CGas) || (objs.Substance as CLiquid)?.Tvsp < 28.0; // абсолютный

            var depr = this.getObjectCast<IDepressurizationIncident>();
            // Below 1.0 the value is 0.005 for any substance. From 1.0 to 50.0 inclusive it is
            // 0.036 or 0.015, and above 50.0 it is 0.176 or 0.042. For example, Qmass 10 with a
            // liquid of Tvsp 40 gives 0.015.
            if (depr != null)
                if (depr.Qmass < 1.0)
                    _P = 0.005;
                else if (depr.Qmass <= 50.0)
                    _P = isGasOrLiquidTvsp28 ? 0.036 : 0.015;
                else
                    _P = isGasOrLiquidTvsp28 ? 0.176 : 0.042;

            else
            {
                // Checked only when there is no depressurization incident; gives 0.24 for the more
                // volatile group, else 0.061.
                var dest = this.getObjectCast<IDestructionIncident>();
                if (dest != null)
                    _P = isGasOrLiquidTvsp28 ? 0.24 : 0.061;
            }
        }

        public override string getDefaultName()
        {
            return Resources.LaterIgnition;
        }

        protected override void CalculateThis()
        {
            CalcP();
        }
    }
}

/*
 * Computes the explosion branch probability from the incident kind, the mass rate Qmass and
 * whether the substance is a gas or a liquid with Tvsp below 28.0. A depressurization incident is
 * checked first, and a destruction incident only when there is none. With neither, or with no
 * object carrying a substance, _P stays 0.0.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CExplosionBranching : CTreeBranching
    {
        public override string ImageName
        {
            get
            {
                return "ExplosionEvent.png";
            }
        }

        protected void CalcP()
        {
            _P = 0.0;
            IObjectWithSubstance objs = this.getObjectCast<IObjectWithSubstance>();
            // Without a substance holder the probability keeps the 0.0 assigned above.
            if (objs == null)
                return;
            // A non-gas substance counts only if it is a CLiquid; an unset or other type is
            // treated as not belonging to the more volatile group.
            bool isGasOrLiquidTvsp28 = (objs.Substance is CGas) || (objs.Substance as CLiquid)?.Tvsp < 28.0; // абсолютный

            var depr = this.getObjectCast<IDepressurizationIncident>();
            // Qmass bands are below 1.0, from 1.0 to 50.0 inclusive, and above 50.0. For example,
            // Qmass 50.0 with a gas gives 0.24, while the other substance group gets 0.05 in every
            // band.
            if (depr != null)
                if (depr.Qmass < 1.0)
                    _P = isGasOrLiquidTvsp28 ? 0.08 : 0.05;
                else if (depr.Qmass <= 50.0)
                    _P=isGasOrLiquidTvsp28 ? 0.24 : 0.05;
                else
                    _P=isGasOrLiquidTvsp28 ? 0.60 : 0.05;

            else
            {
                // Reached only when no depressurization incident is found; a destruction incident
                // gives 0.60 or 0.1.
                var dest = this.getObjectCast<IDestructionIncident>();
                if (dest != null)
                    _P = isGasOrLiquidTvsp28 ? 0.60 : 0.1;
            }
        }

        public override string getDefaultName()
        {
            return Resources.ExplosionBranching;
        }

        protected override void CalculateThis()
        {
            CalcP();
        }
    }
}

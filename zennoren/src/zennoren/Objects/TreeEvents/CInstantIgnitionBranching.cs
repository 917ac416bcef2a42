/*
 * Sets the branch's conditional probability _P from the attached object's substance and incident
 * kind. A depressurization incident picks a value by its Qmass band, otherwise a destruction
 * incident gives a fixed value, and any other object leaves zero. The work runs through
 * CalculateThis.
 */
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.Calculation;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CInstantIgnitionBranching : CTreeBranching
    {
        public override string ImageName => "InstantIgnition.png";

        protected void CalcP()
        {
            // Reset first so that every early return leaves zero instead of the previous result.
            _P = 0;

            var obj = getObjectCast<IObjectWithSubstance>();
            if (obj == null)
                 return;
            // Gases, and liquids with Tvsp below 28, take the higher probabilities; an unset or
            // other substance takes the lower ones.
            var liquid = (obj.Substance is CGas) || (obj.Substance as CLiquid)?.Tvsp < 28;

            var depress = getObjectCast<IDepressurizationIncident>();
            if (depress != null)
            {
                // Worked bands: Qmass 0.5 gives 0.005 whatever the substance; Qmass 50 is still
                // the middle band (0.035 for the higher group, 0.015 otherwise); Qmass 51 takes
                // the top band.
                if (depress.Qmass < 1)
                    _P = 0.005;
                else if (depress.Qmass <= 50)
                    _P = liquid ? 0.035 : 0.015;
                else
                    _P = liquid ? 0.15 : 0.04;

                // Returning here makes a depressurization incident take precedence over a
                // destruction incident on the same object.
                return;
            }

            if (getObjectCast<IDestructionIncident>() != null)
                _P = liquid ? 0.2 : 0.05;
        }

        public override string getDefaultName()
        {
            return Resources.InstantIgnition;
        }

        protected override void CalculateThis()
        {
            CalcP();
        }
    }
}

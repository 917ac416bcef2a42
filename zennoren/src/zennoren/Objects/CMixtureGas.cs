/*
 * Gas-mixture substance that, after base initialization, selects the ceSUG Ef calculation method
 * and refreshes property conditions. Its SetDefaultSubstanceProperties has an empty body, so the
 * base defaults are never applied.
 */
using telrara.Objects;
using zennoren;
using System;
using System.Collections.Generic;

namespace zennoren.Objects
{
    [Serializable]
    class CMixtureGas : CGas, IMixtureGas
    {
        public override string getDefaultName()
        {
            return "CMixtureGas";
        }

        public override void initialize()
        {
            base.initialize();
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethod.ceSUG.ToLocalizedString(), (int)ECalcEfMethod.ceSUG);
            UpdatePropertiesCondition();
        }

        public override void SetDefaultSubstanceProperties()
        {
        }
    }
}

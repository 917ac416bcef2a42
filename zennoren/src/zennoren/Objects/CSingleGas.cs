/*
 * Single-gas substance built on CGas. Initialization selects the ceSUG efficiency calculation
 * method, sets _psi to 0.1 and refreshes property states. SetDefaultSubstanceProperties fills the
 * substance fields with fixed default values, and afterLoad reapplies the hydrogen-related
 * property update after loading.
 */
using telrara.Objects;
using System.Collections.Generic;

namespace zennoren.Objects
{
    /// <summary>
    /// Свойства для вещества
    /// </summary>
    [IsSerializable]
    internal class CSingleGas : CGas, ISingleGas
    {
        public override string getDefaultName()
        {
            return "CSingleGas";
        }

        public const string DefaultSingleGasName = "Пропан";

        public override void initialize()
        {
            base.initialize();
            // The key holds the localized method name and the value holds the enum as an int.
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethodExtensoins.ToLocalizedString(ECalcEfMethod.ceSUG), (int)ECalcEfMethod.ceSUG);
            _psi = 0.1;
            // Runs after _CalcEfMethod and _psi are set, so the property states reflect them.
            UpdatePropertiesCondition();
        }

        public override void SetDefaultSubstanceProperties()
        {
            // Gives the object name and the substance name the same constant.
            _name = _SubstanceName = DefaultSingleGasName;
            _Description = "С3Н8";
            _M = 44.1;
            _H = 46.35;
            _Ro_liquid = 499;
            _Ro_vapor = 17.74;
            _Pc = 4.27;
            _Tc = 370;
            _L_Jpermol = 21366.45;
            _Cp_liquid = 2851;
            _Tkip = -42;
            _Clow = 2;
            _SensitivityClass = 2;
            _CorrectBeta = 1;
        }

        public override void afterLoad()
        {
            base.afterLoad();
            // Runs after base loading, so the loaded field values are already in place.
            this.UpdatePropertiesIfHydrogen(true);
        }
    }
}

/*
 * Liquid-mixture substance that, after base initialization, switches the Ef method to ceSUG and
 * renumbers the display order of inherited properties. It offers two preset value sets: a default
 * mixture and a commercial-oil set. Both presets write fields directly. Only the oil preset
 * changes the vapor-pressure formula type and calls UpdatePropertiesCondition afterwards.
 */
using telrara.Objects;
using zennoren.Properties;
using System;
using System.Collections.Generic;

namespace zennoren.Objects
{
    [Serializable]
    class CMixtureLiquid : CLiquid
    {
        public override void initialize()
        {
            base.initialize();
            // Overrides whatever the base initialize chose. SetDefaultSubstanceProperties later
            // switches this to ceGasoline, and SetOilProperties switches it to ceOil.
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethod.ceSUG.ToLocalizedString(), (int)ECalcEfMethod.ceSUG);

            // The counter gives the listed properties consecutive orders, from H = 0 through
            // CorrectBeta = 17. Every name must already have been registered by base.initialize,
            // otherwise getProperty would return null and setting Order would throw.
            int n = 0;

            // Общие
            getProperty("H").Order = n++;
            getProperty("Mmolar").Order = n++;
            getProperty("Ro_liquid").Order = n++;
            getProperty("Tvsp").Order = n++;
            getProperty("Tkip").Order = n++;
            getProperty("Clow").Order = n++;
            getProperty("psi").Order = n++;
            getProperty("CalcEfMethod").Order = n++;
            getProperty("Ef").Order = n++;
            getProperty("VaporPressureFormulaType").Order = n++;

            // по формуле
            getProperty("A").Order = n++;
            getProperty("B").Order = n++;
            getProperty("Ca").Order = n++;
            getProperty("Pn").Order = n++;
            getProperty("Cp").Order = n++;
            getProperty("L").Order = n++;

            getProperty("SensitivityClass").Order = n++;
            getProperty("CorrectBeta").Order = n++;

            // Runs after the Ef method is set, so the condition update sees ceSUG.
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Дефолтное название смеси жидкостей
        /// </summary>
        public const string DefaultMixtureLiquidName = "Бензин АИ-93 (зимний) (ГОСТ 2084-67)";

        /// <summary>
        /// Название для товарной нефти
        /// </summary>
        public const string OilName = "Нефть";

        /// <summary>
        /// Leaves Pn, Cp, L and the vapor-pressure formula type unchanged. It also does not call
        /// UpdatePropertiesCondition, unlike SetOilProperties.
        /// </summary>
        public override void SetDefaultSubstanceProperties()
        {
            _name = _SubstanceName = DefaultMixtureLiquidName;
            _Description = "С6,911Н12,168";
            _M = 95.3;
            _H = 43.64;
            _Ro_liquid = 745;
            _Tvsp = -37;
            _Tkip = 68;
            _Clow = 1.1;
            _A = 4.26511;
            _B = 695.019;
            _Ca = 223.22;
            _psi = 0.059;
            _SensitivityClass = (int)EDustSensitivityClass.ST3;
            _CorrectBeta = 1;
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethod.ceGasoline.ToLocalizedString(), (int)ECalcEfMethod.ceGasoline);
        }

        /// <summary>
        /// Changes only _SubstanceName, not _name, so the object's own name is kept. It leaves _A,
        /// _B and _Ca as they were.
        /// </summary>
        public void SetOilProperties()
        {
            _SubstanceName = OilName;
            _Description = "";
            _M = 310;
            _H = 46;
            _Ro_liquid = 860;
            _Tvsp = -37;
            _Tkip = 68;
            _Clow = 1.1;
            _psi = 0.04;
            _SensitivityClass = (int)EDustSensitivityClass.ST1;
            _CorrectBeta = 1;
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethod.ceOil.ToLocalizedString(), (int)ECalcEfMethod.ceOil);
            _VaporPressureFormulaType = new KeyValuePair<string, int>(EVaporPressureFormulaType.vpSuchkov.ToLocalizedString(), (int)EVaporPressureFormulaType.vpSuchkov);
            // Called here because both the Ef method and the formula type have changed.
            UpdatePropertiesCondition();
        }

        public override string getDefaultName()
        {
            return "CMixtureLiquid";
        }
    }
}

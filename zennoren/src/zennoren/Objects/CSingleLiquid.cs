/*
 * Single-liquid substance built on CLiquid. Initialization selects the ceLiquid efficiency method,
 * assigns a display order to eighteen named properties, and refreshes property states.
 * SetDefaultSubstanceProperties assigns fixed default values to a subset of the fields, and
 * getDefaultName returns the type name.
 */
using telrara.Objects;
using System.Collections.Generic;

namespace zennoren.Objects
{
    /// <summary>
    /// Свойства для жидкости
    /// </summary>
    [IsSerializable]
    // ReSharper disable once UnusedMember.Global
    internal class CSingleLiquid : CLiquid
    {
        /// <summary>
        /// Вызывается при создании нового объекта
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            _CalcEfMethod = new KeyValuePair<string, int>(ECalcEfMethodExtensoins.ToLocalizedString(ECalcEfMethod.ceLiquid), (int)ECalcEfMethod.ceLiquid);
            // The post-increment gives consecutive orders: H gets 0, Mmolar gets 1, and so on up
            // to CorrectBeta at 17. To move or insert a property, place its line at the wanted
            // position and the later ones shift.
            int order = 0;

            // Each lookup is dereferenced without a null check, so every one of these names must
            // already be registered by the base initialization.
            this.getProperty("H").Order = order++;
            this.getProperty("Mmolar").Order = order++;
            this.getProperty("Ro_liquid").Order = order++;
            this.getProperty("Tvsp").Order = order++;
            this.getProperty("Tkip").Order = order++;
            this.getProperty("Clow").Order = order++;
            this.getProperty("psi").Order = order++;
            this.getProperty("CalcEfMethod").Order = order++;
            this.getProperty("Ef").Order = order++;
            this.getProperty("VaporPressureFormulaType").Order = order++;
            this.getProperty("A").Order = order++;
            this.getProperty("B").Order = order++;
            this.getProperty("Ca").Order = order++;
            this.getProperty("Pn").Order = order++;
            this.getProperty("Cp").Order = order++;
            this.getProperty("L").Order = order++;
            this.getProperty("SensitivityClass").Order = order++;
            this.getProperty("CorrectBeta").Order = order++;
            // Refreshes property states after the method and ordering are set.
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Default is n-hexane (Antoine coefficients for kPa and °C).
        /// </summary>
        public override void SetDefaultSubstanceProperties()
        {
            // Fields such as those behind Pn, Cp and L are not assigned here and keep their
            // existing values.
            _name = _SubstanceName = "н-Гексан";
            _Description = "С6Н14";
            _M = 86.18;
            _H = 45.1;
            _Ro_liquid = 655;
            _Tvsp = -23;
            _Tkip = 68.7;
            _Clow = 1.24;
            _A = 5.99517;
            _B = 1166.274;
            _Ca = 223.661;
        }

        public override string getDefaultName()
        {
            // Returns the type name, which is the same pattern CSingleGas uses.
            return "CSingleLiquid";
        }
    }
}

/*
 * Defines the shared property set for burnable substances: lower heating value H, mass burning
 * rate psi, flame emissive power Ef, and a combobox that chooses how Ef is obtained. initialize
 * registers each value as an editable, reportable property bound by name to a backing field.
 * Guarded getters call CheckProperty, which throws a ZennoRenNotSupportedException naming the
 * field while its value is still NaN. Changing the combobox re-runs the virtual
 * UpdatePropertiesCondition, which shows and reports Ef only in manual mode. A change made by the
 * user also posts ObjectPropertyChanged on the message bus.
 */
using telrara.Properties;
using telrara.Objects;
using System;
using System.Collections.Generic;
using zennoren.BaseClasses;


namespace zennoren.Objects
{
    /// <summary>
    /// Горючий продукт
    /// </summary>
    internal abstract class  CBurnableSubstance : CSubstance, IBurnableSubstance
    {
        public abstract void SetDefaultSubstanceProperties();
        public override bool isCreatable()
        {
            return true;
        }
        public override void initialize()
        {
            // Base properties are registered first. CLiquid later looks up "CalcEfMethod" by name
            // and replaces its items, so this registration must happen before that.
            base.initialize();

            CDoubleProperty dp;
            dp = new CDoubleProperty("H", this, "_H");
            dp.DisplayName = Properties.Resources.LowerHeatingValue;
            dp.Category = "01_Substance";
            dp.Format = "0.###";
            dp.MeasureUnit = telrara.Properties.Resources.muMJPerKg; 
            // H and psi both reject values below 0.001, and psi is also capped at 1.0 kg/(m2 s).
            dp.MinValue = 0.001;
            dp.isInReport = true;
            addProperty(dp);

            dp = new CDoubleProperty("psi", this, "_psi");
            dp.DisplayName = Properties.Resources.MassBurningRate;
            dp.Category = "01_Substance";
            dp.isInReport = true; 
            dp.Format = "0.###";
            dp.MinValue = 0.001;
            dp.MaxValue = 1.0;
            dp.MeasureUnit = telrara.Properties.Resources.muKgPerM2s;
            addProperty(dp);

            var cp = new CComboBoxProperty("CalcEfMethod", this, "_CalcEfMethod");
            cp.DisplayName = Properties.Resources.CalcEfMethodShort;
            cp.Category = "01_Substance";
            cp.ToolTip = Properties.Resources.CalcEfMethodToolTip;
            cp.isAffectsTheResult = true; 
            // Any change, including one set from code, re-applies visibility. Because the method
            // is virtual, a derived override such as CLiquid's runs here as well.
            cp.OnChange = _ => { UpdatePropertiesCondition(); };
            // Only edits made by the user are broadcast, so programmatic changes raise no
            // ObjectPropertyChanged message.
            cp.OnChangedByUser = _ => { telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this); };
            addProperty(cp);

            dp = new CDoubleProperty("Ef", this, "_Ef");
            dp.DisplayName = Properties.Resources.CalcEfMethodShort;
            dp.isInReport = true; 
            dp.Category = "01_Substance";
            dp.Format = "0.#";
            dp.MeasureUnit = telrara.Properties.Resources.mukVattPerM2;
            // Ef accepts 0 as its lower bound. It is read only when CalcEfMethod is ceManual.
            dp.MinValue = 0;
            addProperty(dp);
        }
        /// <summary>
        /// Теплота сгорания, МДж/кг
        /// </summary>
        protected double _H = Double.NaN;
        public double H
        {
            get
            {
                // The value starts as NaN. Until it is set, this getter throws from CheckProperty
                // instead of letting NaN flow into a calculation.
                UseProperty("H"); CheckProperty("H");
                return _H;
            }
            set
            {
                _H = value;
            }
        }

        /// <summary>
        /// Массовая скорость выгорания, кг/(м2 с)
        /// </summary>
        protected double _psi = Double.NaN;
        public virtual double psi
        {
            get
            {
                UseProperty("psi"); CheckProperty("psi");
                return _psi;
            }
            set { _psi = value; }
        }
        /// <summary>
        /// Интенсивность теплового излучения пламени, кВт/м2
        /// </summary>
        protected double _Ef = Double.NaN;

        #region CalcEfMethod
        /// <summary>
        /// Holds the localized label and the enum's integer together. The CalcEfMethod getter reads
        /// back only the integer.
        /// </summary>
        protected KeyValuePair<string, int> _CalcEfMethod;

        public ECalcEfMethod CalcEfMethod
        {
            get => (ECalcEfMethod)_CalcEfMethod.Value;
            set => _CalcEfMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        }
        #endregion
        /// <summary>
        /// Проверка свойств для проведения расчета
        /// </summary>
        public bool CheckProperties(ref List<string> checkLst)
        {
            // Walks the list in place: a name stays only if it resolves to a CDoubleProperty whose
            // value is NaN. For example, ["H","psi"] with H unset and psi = 0.05 becomes ["H"] and
            // the method returns false. An empty list returns true.
            var retVal = true;
            for (int i = 0; i < checkLst.Count;)
            {
                var prop = getProperty(checkLst[i]) as CDoubleProperty;
                if (prop != null && Double.IsNaN(prop.getValue()))
                {
                    retVal = false;
                    // The index advances only when an entry is kept. After RemoveAt the next name
                    // shifts into slot i.
                    i++;
                }
                else checkLst.RemoveAt(i);
            }
            return retVal;
        }
        protected void CheckProperty(string propName)
        {
            var prop = getProperty(propName) as CDoubleProperty;
            // Missing or non-double properties pass silently. Only a registered double that is
            // still NaN raises.
            if (prop != null && Double.IsNaN(prop.getValue()))
            {
                var proccesString = Properties.Resources.InvalidSubstancePropertyError + "\n" + Properties.Resources.InvalidSubstancePropertyErrorAddInfo + "\n" + SubstanceName + ":";
                // The error prefers the tooltip over the display name when the tooltip is
                // non-empty.
                var nameString = !String.IsNullOrEmpty(prop.ToolTip) ? prop.ToolTip : prop.DisplayName;
                throw new ZennoRenNotSupportedException(proccesString + "\n- "+ nameString, new IObject[] { this });
            }
        }
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            var EfProperty = getProperty("Ef");
            if (EfProperty != null)
                EfProperty.IsVisible = EfProperty.isInReport = (CalcEfMethod == ECalcEfMethod.ceManual);

            base.UpdatePropertiesCondition(bWithChilds);
        }
    }
}

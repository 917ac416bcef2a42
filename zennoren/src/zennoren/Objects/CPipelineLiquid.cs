/*
 * Liquid pipeline that adds a supply method choice and an overpressure value dP to the inherited
 * pipeline properties. The supply method controls whether dP is visible and whether the standard
 * events tree is built at all. Vacuum supply never gets a tree, and an underground pipe gets one
 * only with gravity supply. User changes to the method clear this pipeline's events tree and mark
 * the model changed.
 */
using System.Collections.Generic;
using telrara.Objects;
using zennoren.BaseClasses;

using zennoren.BaseClasses.Apparates;
using zennoren.Objects.Substance;
using zennoren.Properties;
using telrara.Buses;
namespace zennoren.Objects
{
    /// <summary>
    /// Трубопровод, по которому передается жидкость / продукт на жидкой стадии
    /// </summary>
    class CPipelineLiquid : CPipeline, IPipelineLiquid
    {
        public override void initialize()
        {
            base.initialize();

            #region Способ задания давления
            {
                CComboBoxProperty prop = new CComboBoxProperty("SupplyMethod",this,"_SupplyMethod")
                {
                    DisplayName = Resources.SupplyMethod,
                    Category = "10_Calc",
                    isAffectsTheResult = true,
                    isInReport = true,
                    Order = getProperty("V").Order + 10,
                };
                prop.Items.Add(ESupplyMethodExtensions.ToLocalizedString(ESupplyMethod.ByPressure), (int)ESupplyMethod.ByPressure);
                prop.Items.Add(ESupplyMethodExtensions.ToLocalizedString(ESupplyMethod.ByGravity), (int)ESupplyMethod.ByGravity);
                prop.Items.Add(ESupplyMethodExtensions.ToLocalizedString(ESupplyMethod.ByVacuum), (int)ESupplyMethod.ByVacuum);
                // Any change, not only a user edit, refreshes dP visibility.
                prop.OnChange = _ => { UpdatePropertiesCondition(); };
                prop.OnChangedByUser =_ =>
                {
                    IObjectWithSubstanceExtentions.ClearEventsTree(this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                };
                addProperty(prop);
            }
            #endregion

            #region Давление перед задвижкой
            {
                // dP sits directly after SupplyMethod, is limited to 10..10000 and defaults to
                // 100.
                CDoubleProperty prop = new CDoubleProperty("dP", this, "_dP")
                {
                    DisplayName = Resources.Overpressure,
                    Category = "10_Calc",
                    Format = "0",
                    MeasureUnit = telrara.Properties.Resources.mukPa,
                    MinValue = 10,
                    MaxValue = 10000,
                    isAffectsTheResult = true,
                    isInReport = true,
                    Order = getProperty("SupplyMethod").Order + 10,
                };
                addProperty(prop);
            }
            #endregion

            UpdatePropertiesCondition();
        }

        public string ImageName
        {
            get { return "InPipeline.png"; }
        }

        public ILiquid Liquid
        {
            get
            {
                return Substance as ILiquid;
            }
        }

        protected KeyValuePair<string, int> _SupplyMethod = new KeyValuePair<string, int>(ESupplyMethodExtensions.ToLocalizedString(ESupplyMethod.ByPressure), (int)ESupplyMethod.ByPressure);

        public ESupplyMethod SupplyMethod
        {
            get { return (ESupplyMethod)_SupplyMethod.Value; }
            // Writes the field directly, so unlike dP it does not pass through setPropertyValue.
            set { _SupplyMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
        }

        protected double _dP = 100;

        public double dP { get { return _dP; } set { setPropertyValue("dP", value); } }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            // dP is visible only for gravity supply; the default ByPressure hides it.
            getProperty("dP").IsVisible = SupplyMethod == ESupplyMethod.ByGravity;
            // Observers are told about the property change only while change notification is
            // enabled.
            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }


        public override void SetStandardEventsTree()
        {
            // The tree is cleared first, so an early return leaves the pipeline with no events
            // tree. For example, an underground pipe with ByPressure returns early, while the same
            // pipe with ByGravity builds the standard tree, provided IsUsingStandardEventsTree is
            // set.
            IObjectWithSubstanceExtentions.ClearEventsTree(this);
            if (!IsUsingStandardEventsTree || SupplyMethod == ESupplyMethod.ByVacuum || (_IsUnderGround && SupplyMethod != ESupplyMethod.ByGravity))
            {
                return;
            }
            base.SetStandardEventsTree();
        }
    }
}

/*
 * Gas pipeline that adds a pressure property to the inherited pipeline properties and removes its
 * 3D scene entity on destruction. The P setter goes through setPropertyValue, so assignments pass
 * through the property registered in initialize.
 */
using telrara.Objects;
using zennoren.BaseClasses;

using zennoren.BaseClasses.Apparates;
using zennoren.Objects.Substance;
using zennoren.Properties;
using telrara.Buses;
namespace zennoren.Objects
{
    /// <summary>
    /// Трубопровод, по которому передается газ / продукт на газовой стадии
    /// </summary>
    class CPipelineGas : CPipeline, IPipelineGas
    {
        public override void initialize()
        {
            base.initialize();

            #region Давление
            {
                // Placed 10 after V's order so that it follows V; this needs the inherited V
                // property to exist when initialize runs.
                CDoubleProperty prop = new CDoubleProperty("P", this, "_P")
                {
                    DisplayName = Resources.GasPressure,
                    ToolTip = Resources.GasPressureToolTip,
                    Category = "10_Calc",
                    Format = "0.#",
                    MeasureUnit = telrara.Properties.Resources.mukPa,
                    MinValue = 103,
                    MaxValue = 26000,
                    isAffectsTheResult = true,
                    isInReport = true,
                    Order = getProperty("V").Order + 10,
                };
                addProperty(prop);
            }
            #endregion

            UpdatePropertiesCondition();
        }

        public override void Destroy()
        {
            base.Destroy();
            // The entity is removed after base.Destroy, and the reference is then cleared so a
            // repeated call skips removal.
            if (_entity != null)
                EyeShotEntityHelper.DisposeAndRemove(_entity);
            _entity = null;
        }

        public string ImageName
        {
            get { return "InPipeline.png"; }
        }

        public IGas Gas
        {
            get
            {
                return Substance as IGas;
            }
        }

        /// <summary>
        /// Same default and 103..26000 limits as the outdoor gas installation's pressure.
        /// </summary>
        protected double _P = 2020;

        public double P { get { return _P; } set { setPropertyValue("P", value); } }
        
    }
}

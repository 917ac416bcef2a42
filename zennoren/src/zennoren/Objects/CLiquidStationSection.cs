/*
 * A station section on a pipeline that exposes its station and fuel as the liquid types.
 */
using zennoren.BaseClasses.Apparates;
using zennoren.Properties;

namespace zennoren.Objects
{
    class CLiquidStationSection : CFuelStationSection
    {
        public override string getDefaultName()
        {
            return Resources.LiquidStationSection;
        }

        public override string ImageName
        {
            get { return "LiquidStationSection.png"; }
        }

        /// <summary>
        /// Either property is null when the station or fuel is a different type.
        /// </summary>
        public CLiquidStation LiquidStation => Station as CLiquidStation;
        public CLiquid Liquid => Fuel as CLiquid;
    }
}

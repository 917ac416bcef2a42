/*
 * Holds four numeric settings for a fuel station section and exposes them as editable object
 * properties. Each field starts from a ConfigBus parameter with a built-in fallback. initialize()
 * calls the base set-up first and then registers one CDoubleProperty per field. Three of them are
 * hidden and range-checked; only HoursInYear is shown to the user and included in the report.
 */
using telrara.Objects;

namespace zennoren.BaseClasses
{
    internal class CFuelStationSection_FakeObject : CObject
    {
        /// <summary>
        /// Each field is read once, when the object is built, so a later change to the
        /// configuration value affects only objects created afterwards.
        /// </summary>
        public double Qim = telrara.Buses.ConfigBus.getParameter("Qim_FuelStationSection", 0.04167);
        public double HoursInDay = telrara.Buses.ConfigBus.getParameter("HoursInDay_FuelStationSection", 1d);
        public double DaysInYear = telrara.Buses.ConfigBus.getParameter("DaysInYear_FuelStationSection", 365d);
        public double HoursInYear = telrara.Buses.ConfigBus.getParameter("HoursInYear_FuelStationSection", 365d);

        public override void initialize()
        {
            // Base properties are registered first, so these four are added after whatever the
            // base class defines.
            base.initialize();
            {
                // The accessor lambda binds the property to the Qim field. The allowed range is 0
                // to 1, and up to five decimals are displayed.
                var p = new CDoubleProperty("Qim", this, x => x.Qim) { Format = "0.#####" };
                p.IsVisible = false;
                p.MinValue = 0;
                p.MaxValue = 1;
                addProperty(p);
            }
            {
                var p = new CDoubleProperty("HoursInDay", this, x => x.HoursInDay) { Format = "0.#" };
                p.IsVisible = false;
                p.MinValue = 0;
                p.MaxValue = 24;
                addProperty(p);
            }
            {
                var p = new CDoubleProperty("DaysInYear", this, x => x.DaysInYear) { Format = "0.#" };
                p.IsVisible = false;
                p.MinValue = 0;
                p.MaxValue = 365;
                addProperty(p);
            }
            {
                // This is the only visible property. It is grouped under "10_Calc", edited through
                // a custom editor type loaded by name, and capped at 365 * 24 = 8760 hours.
                var p = new CDoubleProperty("HoursInYear", this, x => x.HoursInYear)
                {
                    DisplayName = "Продолжительность работы ТРК",
                    Category = "10_Calc",
                    EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.HoursInYearPropertyEditor",
                    Format = "0.#",
                    MinValue = 0,
                    MaxValue = 365 * 24
                };
                p.isInReport = true;
                addProperty(p);
            }
        }
    }
}

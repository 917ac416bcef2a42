/*
 * Keeps a Qim fraction between 0 and 1 and, when a user edits it, derives hours per year, hours
 * per day and days per year from it. Each field is registered as a named property bound by field
 * name, and the three derived values ride along as hidden properties.
 */
using telrara.Objects;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using System;
using System.Windows.Controls;

namespace zennoren.Controls.Dialogs
{
    class CPeopleZoneDistributionBuffer : CObject
    {
        public TextBox MyQimTextBox;

        protected IZone _linkedZone;
        protected double _Qim;
        protected double _hoursInDay;
        protected double _daysInYear;
        protected double _hoursInYear;

        public override string getDefaultName() => "";
        public override bool isCreatable() => true;

        public CPeopleZoneDistributionBuffer() : base()
        {
            _linkedZone = null;
            _Qim = 0.0;
            _hoursInDay = 0.0;
            // Default day count; the Qim callback raises it when hours per day would exceed 24.
            _daysInYear = 247.0;
            _hoursInYear = 1976.0;


            initialize();

            addProperty(new CLinkProperty("LinkedZone", this, nameof(_linkedZone)));

            var qimP = new CDoubleProperty("Qim", this, nameof(_Qim))
            {
                DisplayName = "Qim",
                Category = "02_Calc",
                EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
                Format = "0.#####",
                MinValue = 0.0,
                MaxValue = 1.0,
                ToolTip = Resources.QimToolTip,
                IsMementoEnabled = false
            };
            // Example: Qim 0.5 gives 4380 hours a year and 4380/247 = 17.733 hours a day; Qim 1
            // gives 8760 hours, 35.466 per day exceeds 24, so days become ceil(8760/24) = 365 and
            // hours per day 24. Days are not reset, so a later smaller Qim divides by the raised
            // count.
            qimP.setOnChangedByUser((sender) =>
            {
                _hoursInYear = Math.Round(_Qim * 8760, 3, MidpointRounding.AwayFromZero);
                _hoursInDay = 0.0;

                // With zero or negative days, hours per day stays 0 instead of being divided out.
                if (_daysInYear > 0)
                {
                    _hoursInDay = Math.Round(_hoursInYear / _daysInYear, 3, MidpointRounding.AwayFromZero);

                    if (_hoursInDay > 24)
                    {
                        _daysInYear = Math.Ceiling(_hoursInYear / 24.0);
                        _hoursInDay = Math.Round(_hoursInYear / _daysInYear, 3, MidpointRounding.AwayFromZero);
                    }
                }
            });
            addProperty(qimP);

            var hoursInDayP = new CDoubleProperty("HoursInDay", this, nameof(_hoursInDay))
            {
                Format = "0.#####",
                IsVisible = false,
                IsMementoEnabled = false
            };
            addProperty(hoursInDayP);

            var daysInYearP = new CDoubleProperty("DaysInYear", this, nameof(_daysInYear))
            {
                IsVisible = false,
                IsMementoEnabled = false
            };
            addProperty(daysInYearP);

            var hoursInYearP = new CDoubleProperty("HoursInYear", this, nameof(_hoursInYear))
            {
                IsVisible = false,
                IsMementoEnabled = false
            };
            addProperty(hoursInYearP);
        }

        public BaseClasses.People.IPeopleGroup PeopleGroup { get; set; }

        public double Qim
        {
            get { return _Qim; }
            // Writes through the property system by name, which must match the name registered in
            // the constructor.
            set { setPropertyValue("Qim", value); }
        }
    }
}

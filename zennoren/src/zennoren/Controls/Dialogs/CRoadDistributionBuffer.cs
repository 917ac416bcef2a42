/*
 * Specialises the Qim buffer for roads: Qim gets a road probability editor, the three derived hour
 * and day properties are dropped, and traffic speed and a hidden per-day count are added.
 */
using telrara.Objects;
using telrara.Properties;

namespace zennoren.Controls.Dialogs
{
    class CRoadDistributionBuffer : CPeopleZoneDistributionBuffer
    {
        double _TrafficSpeed;
        double _CountPerDay;

        public CRoadDistributionBuffer() : base()
        {
            _TrafficSpeed = 40;
            _CountPerDay = 0.0;

            base.getProperty("Qim").EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.RoadProbabilityPropertyEditor";

            // Only the properties are removed; the inherited Qim callback still updates the
            // underlying fields.
            removeProperty("HoursInDay");
            removeProperty("DaysInYear");
            removeProperty("HoursInYear");

            // Speed starts at 40 and is bounded to 1 through 200.
            var trafficSpeedP = new CDoubleProperty("TrafficSpeed", this, nameof(_TrafficSpeed))
            {
                Format = "0",
                MeasureUnit = Resources.muKmPerHour,
                MinValue = 1,
                MaxValue = 200
            };
            addProperty(trafficSpeedP);


            var countPerDayP = new CDoubleProperty("CountPerDay", this, nameof(_CountPerDay))
            {
                Format = "0.###",
                MinValue = 0,
                IsVisible = false
            };
            addProperty(countPerDayP);
        }
    }
}

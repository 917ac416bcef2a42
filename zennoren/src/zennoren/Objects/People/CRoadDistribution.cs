/*
 * Configures a people distribution that is tied to a road. It swaps in a road-specific editor for
 * Qim, hides the base time properties, and adds hidden traffic speed and daily count properties.
 * Once the distribution is linked to a road, it recomputes Qim whenever the road's Length changes.
 * A user edit of Qim and a length change do the same follow-up: they clear the people manager and
 * send the same two update messages.
 */
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Zones;
using zennoren.Properties;

namespace zennoren.Objects.People {
    class CRoadDistribution : CPeopleZoneDistribution, IRoadDistribution {

        public CRoadDistribution() { }

        public override void initialize() {
            base.initialize();
            CDoubleProperty prop = getProperty("Qim") as CDoubleProperty;
            if(prop != null) {
                prop.EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.RoadProbabilityPropertyEditor";
                // When the user edits Qim, any generated people are cleared so they can be rebuilt
                // from the new value, and views are notified.
                prop.OnChangedByUser = _ => {
                    getObjectCast<IPeopleManager>()?.Clear();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, this);
                };
                prop.IsVisibleForGroupObject = false;
            }

            removeProperty("HoursInDay");
            removeProperty("DaysInYear");
            removeProperty("HoursInYear");

            // Both added properties share this running counter, so TrafficSpeed gets order 0 and
            // CountPerDay gets order 1.
            int order = 0;
            CDoubleProperty TrafficSpeedprop = new CDoubleProperty("TrafficSpeed", this, "_TrafficSpeed");
            TrafficSpeedprop.DisplayName = Resources.TrafficSpeed;
            TrafficSpeedprop.Category = "03_Calc";
            TrafficSpeedprop.Format = "0";
            TrafficSpeedprop.MeasureUnit = telrara.Properties.Resources.muKmPerHour;
            // Keeping the speed at 1 or more keeps the divisor in the Qim formula in the
            // LinkedZone setter above zero.
            TrafficSpeedprop.MinValue = 1;
            TrafficSpeedprop.MaxValue = 200;
            TrafficSpeedprop.IsVisible = false;
            TrafficSpeedprop.Order = order++;
            addProperty(TrafficSpeedprop);

            CDoubleProperty CountPerDayprop = new CDoubleProperty("CountPerDay", this, "_CountPerDay");
            CountPerDayprop.DisplayName = Resources.CountPerDay;
            CountPerDayprop.Category = "03_Calc";
            CountPerDayprop.Format = "0.###";
            CountPerDayprop.MinValue = 0;
            CountPerDayprop.IsVisible = false;
            CountPerDayprop.Order = order++;
            addProperty(CountPerDayprop);
        }

        public override IZone LinkedZone {
            get {
                return base.LinkedZone;
            }
            // After the base link is stored, the road's Length property gets a handler only when
            // the zone is a CRoad with a double Length. Any other zone gets no handler.
            set {
                base.LinkedZone = value;
                CRoad road = LinkedZone as CRoad;
                if(road != null) {
                    IProperty property = road.getProperty("Length");
                    CDoubleProperty lengthProp = property as CDoubleProperty;
                    if(lengthProp != null) {
                        lengthProp.OnChange += _ => {
                            // Converts km/h to m/s: the default 40 km/h becomes about 11.11.
                            double speed = _TrafficSpeed * 1000 / 3600;
                            double length = lengthProp.getValue();
                            // The travel time along the road is taken as a fraction of a day, then
                            // multiplied by the daily count. For example, a length of 1000 takes
                            // 90 at the default speed, which is about 0.00104 of a day; with 480
                            // per day this gives a Qim of 0.5.
                            _Qim = length / speed / 86400 * _CountPerDay;
                            getObjectCast<IPeopleManager>()?.Clear();
                            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, this);
                        };
                    }
                }
            }
        }

        #region Properties
        /// <summary>
        /// Default speed in km/h. It is read only when the road length changes.
        /// </summary>
        double _TrafficSpeed = 40;
        double _CountPerDay;
        #endregion
    }
}

/*
 * Concrete gas-station section that adds only a default name, an icon file and a typed view of the
 * linked station, which is null when that station is not a CGasStation.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using telrara.Objects.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.Objects.Incidents;

namespace zennoren.Objects
{
    class CGasStationSection: CFuelStationSection
    {
        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.GasStationSection;
        }

        public override string ImageName => @"GasStationSection.png";

        public CGasStation GasStation => Station as CGasStation;

        #region Setup
        public CGasStationSection()
            : base()
        {
        }
        #endregion
    }
}

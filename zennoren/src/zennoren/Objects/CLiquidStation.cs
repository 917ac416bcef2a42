/*
 * A liquid fuel station. initialize builds its 3D entities after base setup, and each pipeline it
 * accepts gets a liquid station section that points back to this station.
 */
using devDept.Eyeshot.Entities;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses;
using zennoren.Properties;

namespace zennoren.Objects
{
    class CLiquidStation : CFuelStation, ILiquidStation 
    {
        public override void initialize()
        {
            base.initialize();
          
            UpdateEntities();
        }

        public override string getDefaultName()
        {
            return Resources.LiquidStation;
        }

        public override string ImageName => "LiquidStation.png";

        public override void AcceptPipeline(IPipeline pipeline)
        {
            (Utils.CreateObject("CLiquidStationSection", pipeline) as IFuelStationSection)?.then(s => s.Station = this);
        }
    }
}

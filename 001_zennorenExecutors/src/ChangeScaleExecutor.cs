using zennoren.BaseClasses.Buildings;
using zennoren.BaseClasses.Buildings.Vegetations;
using system = System;
using telrara.Buses;
using zennoren.BaseClasses.Calculation;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Apparates.LinearApparates;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Terrain;
using zennoren.Calculation;
using zennoren.Constants;
using zennoren.Loggers;
using zennoren.Objects;
using zennoren.Objects.People;
using zennoren.Objects.Protections;
using zennoren.Objects.Risks;
using zennoren.Objects.Terrain;

namespace zennoren.Executors
{
    /// <summary>
    /// Steps the display scale index up or down for the kind of object under the cursor.
    /// </summary>
    public class ChangeScaleExecutor : CExecutor
    {
        
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)EOperationCodes.ChangeScale_Increase);
            addOperationCode((int)EOperationCodes.ChangeScale_Decrease);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            if (query == null)
                return;
            var obj = _model.Cursor.Object;
            if (obj == null)
                return;
            string scaleParam;
            // The order matters: more specific types are checked before ICalculatingObject, which
            // catches the remaining calculating objects under "RiskScale".
            if (obj is IDanger)
                scaleParam = "DangerScale";
            else if (obj is IExplosionCalcTask)
                scaleParam = "ExplosionScale";
            else if (obj is ILiquidFireCalcTask)
                scaleParam = "HeatFluxScale";
            else if (obj is IPeopleGroup || obj is IPeopleZoneDistribution)
                scaleParam = "PersonalRiskScale";
            else if (obj is ICalculatingObject calculatingObject)
                scaleParam = "RiskScale";
            else
                return;
            // The stored value is an integer step, starting from 0 when unset. It is not clamped
            // here, so it can go negative or past any limit.
            var scale = ConfigBus.getParameter<int>(scaleParam, 0);
            switch (query.OperationCode)
            {
                case (int)EOperationCodes.ChangeScale_Increase:
                    scale++;
                    break;
                case (int)EOperationCodes.ChangeScale_Decrease:
                    scale--;
                    break;
            }
            ConfigBus.setParameter(scaleParam, scale);
        }
    }
}

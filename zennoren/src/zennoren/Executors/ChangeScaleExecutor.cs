/*
 * Raises or lowers by one the integer scale setting stored in ConfigBus. The setting is chosen by
 * the kind of object under the cursor, and nothing happens when that object matches none of the
 * listed kinds.
 */
using system = System;
using telrara.Buses;
using zennoren.BaseClasses.Calculation;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.Calculation;
using zennoren.Objects;
using zennoren.Objects.People;

namespace zennoren.Executors
{
    public class ChangeScaleExecutor : CExecutor
    {
        
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.INCREASE_SCALE);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.DECREASE_SCALE);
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
            // The first matching test wins, so ICalculatingObject acts as the catch-all and is
            // checked last.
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
            // A missing setting starts at 0. No bounds are applied, so repeated decreases go below
            // zero.
            var scale = ConfigBus.getParameter<int>(scaleParam, 0);
            switch (query.OperationCode)
            {
                case (int)zennoren.Info.ZennoRenQueryCode.INCREASE_SCALE:
                    scale++;
                    break;
                case (int)zennoren.Info.ZennoRenQueryCode.DECREASE_SCALE:
                    scale--;
                    break;
            }
            ConfigBus.setParameter(scaleParam, scale);
        }
    }
}

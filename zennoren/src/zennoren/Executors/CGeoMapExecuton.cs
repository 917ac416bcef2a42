/*
 * Answers GET_MAP_COORDINATES queries with the longitude and latitude of the first map under the
 * model's map territory manager that has a non-zero coordinate.
 */
namespace zennoren.Executors
{
    using zennoren.BaseClasses;
    using telrara.Executors;
    using telrara.Objects;
    using System.Linq;
    using telrara.Info;
    using zennoren.Maps;

    public class CGeoMapExecuton : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.GET_MAP_COORDINATES);
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void execute(IQuery query)
        {
            if (query == null)
                return;

            if (query.OperationCode == (int)zennoren.Info.ZennoRenQueryCode.GET_MAP_COORDINATES)
                GetMapCoordinates(query);
        }
        private void GetMapCoordinates(IQuery query)
        {
            // The error code is set first and replaced by EXECUTE only when a map is found, so a
            // missing manager or no usable map leaves the error code and sets no parameters.
            query.ResultCode = ResultCode.OPERATION_ERROR;
            IMapTerritoryManager manager = _model.getFirstObject<IMapTerritoryManager>();
            if (manager != null)
            {
                // Only (0, 0) is skipped: a map at latitude 0, longitude 37 is accepted because
                // one coordinate is non-zero.
                IMapInterface result = manager.getChildsCast<IMapInterface>().FirstOrDefault(x => x.Latitude != 0 || x.Longitude != 0);
                if (result != null)
                {
                    query.ResultCode = ResultCode.EXECUTE;
                    query.setParameter("Longitude", result.Longitude);
                    query.setParameter("Latitude", result.Latitude);
                }
            }
        }
    }
}

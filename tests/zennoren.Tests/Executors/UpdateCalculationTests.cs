/*
 * Runs the calculation queries through sendAndWait, which returns true once the executor's closing
 * ModelChanged arrives within 20 seconds. On a plant holding only the factory and its managers, a
 * full calculation fails, leaving IsCalculated and IsRiskVisible false. A people-only
 * recalculation without an earlier full one also leaves the factory uncalculated.
 */
using System.Threading;
using telrara.Buses;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class UpdateCalculationTests
    {
        [Fact]
        public void AFailedFullCalculationLeavesThePlantUncalculatedAndTheRiskFieldsHidden()
        {
            var m = new ExecutorsModel();
            // Set false first; finding it still false afterwards shows the failed run did not turn
            // risk display on.
            ConfigBus.setParameter("IsRiskVisible", false);

            Assert.True(ExecutorsModel.sendAndWait(ZennoRenQueryCode.UPDATE_CALCULATION));

            Assert.False(m.Factory.IsCalculated);
            Assert.False(ConfigBus.getParameter("IsRiskVisible", true));
        }

        [Fact]
        public void APeopleOnlyRecalculationNeedsAFullCalculationFirst()
        {
            var m = new ExecutorsModel();

            Assert.True(ExecutorsModel.sendAndWait(ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY));

            Assert.False(m.Factory.IsCalculated);
        }
    }
}

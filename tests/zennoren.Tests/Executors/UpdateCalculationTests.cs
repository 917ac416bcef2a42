using System.Threading;
using telrara.Buses;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class UpdateCalculationTests
    {
        /// <summary> Until CFactory gets its CalcMesh, Calculate and Clear throw, and Clear's exception leaves the async executor and ends the test process. </summary>
        private const string Blocked = "CFactory.CalcMesh is never created (004)";

        /// <summary> Sends the query and waits for the executor's closing ModelChanged (it runs asynchronously). </summary>
        private static bool sendAndWait(ZennoRenQueryCode code)
        {
            using (var done = new ManualResetEventSlim())
            {
                var handler = MessageBus.subscribeToMessage(MessageDefinitions.ModelChanged, _ => done.Set());
                try
                {
                    // Off xunit's synchronization context, so the executor's await resumes on the pool.
                    System.Threading.Tasks.Task.Run(() => ExecutorsModel.send(ExecutorsModel.code(code))).Wait();
                    return done.Wait(60000);
                }
                finally
                {
                    MessageBus.unsubscribeFromMessage(MessageDefinitions.ModelChanged, handler);
                }
            }
        }

        [Fact(Skip = Blocked)]
        public void AFailedFullCalculationLeavesThePlantUncalculatedAndTheRiskFieldsHidden()
        {
            var m = new ExecutorsModel();
            ConfigBus.setParameter("IsRiskVisible", false);

            Assert.True(sendAndWait(ZennoRenQueryCode.UPDATE_CALCULATION));

            Assert.False(m.Factory.IsCalculated);
            Assert.False(ConfigBus.getParameter("IsRiskVisible", true));
        }

        [Fact(Skip = Blocked)]
        public void APeopleOnlyRecalculationNeedsAFullCalculationFirst()
        {
            var m = new ExecutorsModel();

            Assert.True(sendAndWait(ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY));

            Assert.False(m.Factory.IsCalculated);
        }
    }
}

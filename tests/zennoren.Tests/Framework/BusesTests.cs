/*
 * Tests the framework's buses. The ConfigBus tests reload a config file kept in a new random
 * temporary folder and check that values survive the reload, including a string with a tab and a
 * newline and a saved options buffer. EchoExecutor registers for code 0x7001 and writes double the
 * Value parameter into Answer. Registering this test assembly lets MessageBus.sendQuery route that
 * code to it, while a code with no executor comes back NOT_EXECUTED.
 */
using System.IO;
using telrara.Buses;
using telrara.Controllers;
using telrara.Executors;
using telrara.Info;
using Xunit;

namespace zennoren.Tests.Framework
{
    public class BusesTests
    {
        [Fact]
        public void ConfigBusKeepsASettingAcrossAReload()
        {
            // A random folder name gives each run its own empty location, so no earlier config is
            // read.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.cfg");
            ConfigBus.load(file);
            ConfigBus.setParameter("AutoSaveEveryIntervalMinutes", 7);
            // The tab and newline must come back unchanged after the reload below.
            ConfigBus.setParameter("ScreenshotFolder", "a\tb\nc");
            ConfigBus.load(file);
            Assert.Equal(7, ConfigBus.getParameter("AutoSaveEveryIntervalMinutes", 10));
            Assert.Equal("a\tb\nc", ConfigBus.getParameter<string>("ScreenshotFolder"));
            // A key that was never set returns the supplied default.
            Assert.True(ConfigBus.getParameter("Missing", true));
        }

        [Fact]
        public void TheSettingsBufferIsBuiltAgainAfterARestart()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.cfg");
            ConfigBus.load(file);
            new zennoren.BaseClasses.ConfigBusBuffers.CommonOptions { UIScale = 1.25 }.Save();

            ConfigBus.load(file);
            Assert.Equal(1.25, new zennoren.BaseClasses.ConfigBusBuffer().Common.UIScale);
        }

        public class EchoExecutor : CExecutor
        {
            public const int Code = 0x7001;

            public override bool isCreatable() => true;

            public override void initialize()
            {
                base.initialize();
                addOperationCode(Code);
            }

            public override void execute(IQuery query)
            {
                query.setParameter("Answer", query.getParameter("Value", 0) * 2);
                query.ResultCode = ResultCode.Okay;
            }
        }

        [Fact]
        public void AQueryReachesTheExecutorThatTheRegistrationCreatedForItsCode()
        {
            // Registration creates EchoExecutor from this assembly; its initialize adds Code, so
            // queries with that code reach execute.
            CComponentRegistry.register(new[] { typeof(BusesTests).Assembly }, null, null, null);
            var query = MessageBus.sendQuery(EchoExecutor.Code, "Value", 21);
            // execute doubles 21 to give 42.
            Assert.Equal(42, query.getParameter("Answer", 0));
            Assert.Equal(ResultCode.SUCCESS, query.ResultCode);
            // Code + 1 (0x7002) has no executor, so that query comes back NOT_EXECUTED.
            Assert.Equal(ResultCode.NOT_EXECUTED, MessageBus.sendQuery(EchoExecutor.Code + 1).ResultCode);
        }
    }
}

/*
 * Tests program objects made by class name through CREATE_OBJECT, which reaches the executor
 * because each test's constructor registers components for a fresh model. It checks a tank's
 * default liquid and a volume limit, limits on an evaporation surface, a map clone that copies its
 * bitmap, legend captions per band, and a colour table that drops a band with a repeated level.
 */
using System.Linq;
using telrara.Buses;
using telrara.Controllers;
using telrara.Data;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Objects;
using zennoren.Tests.Executors;
using Xunit;

namespace zennoren.Tests.Objects
{
    /// <summary>
    /// Model objects created as the program creates them: by class name through the
    /// CREATE_OBJECT query to the registered executor.
    /// </summary>
    public class ObjectsTests
    {
        private readonly zennoren.Model.CZennoRenTransactionModel _model = new zennoren.Model.CZennoRenTransactionModel();

        public ObjectsTests()
        {
            CComponentRegistry.register(new[] { typeof(zennoren.Model.CZennoRenTransactionModel).Assembly, typeof(CTransactionModel).Assembly }, _model, null, null);
        }

        [Fact]
        public void ATankCreatedThroughTheFactoryGetsItsPropertiesAndALiquidOfTheSubstanceManager()
        {
            // The 3D library is pointed at the temp folder before the tank is created.
            ParameterBus.setParameter("Library3DModelsFolder", System.IO.Path.GetTempPath());
            var m = new ExecutorsModel();
            var tank = m.add<IObjectWithSetSubstance>("CTankFixedCoverLiquid", m.manager<IApparatesManager>());

            // The default substance is a liquid placed under the substance manager. The tank has
            // an Hliquid property, and a negative V is refused.
            tank.CreateDefaultSubstance();

            var liquid = Assert.IsAssignableFrom<ILiquid>(tank.Substance);
            Assert.Same(m.manager<ISubstanceManager>(), ((IObject)liquid).getParent());
            Assert.NotNull(tank.getProperty("Hliquid"));
            Assert.False(tank.getProperty("V").setValue(-1.0));
        }

        [Fact]
        public void AnEditOutsideAPropertysLimitsIsRefusedAndKeepsTheValue()
        {
            var surface = Utils.CreateObject("CEvaporationSurface", null);
            var square = (CDoubleProperty)surface.getProperty("Square");
            // Square must be above 0, so 0 is refused and 2.5 kept. Mass allows 0 but not -1.
            Assert.True(square.setValue(2.5));

            Assert.False(square.setValue(0.0));
            Assert.Equal(2.5, square.getValue());
            var mass = (CDoubleProperty)surface.getProperty("Mass");
            Assert.True(mass.setValue(0.0));
            Assert.False(mass.setValue(-1.0));
        }

        [Fact]
        public void ADuplicatedTerritoryMapGetsItsOwnCopyOfTheMapPicture()
        {
            var manager = Utils.CreateObject("CMapTerritoryManager", null);
            var map = (zennoren.Maps.CMapBitmap)Utils.CreateObject("CMapTerritory", manager);
            // The clone stays under the same manager but holds its own 3×2 bitmap instead of
            // sharing the source's.
            map.SetMapBitmap(new System.Drawing.Bitmap(3, 2));

            var copy = (zennoren.Maps.CMapBitmap)((System.ICloneable)map).Clone();

            Assert.Same(manager, ((IObject)copy).getParent());
            Assert.NotSame(map.GetMapBitmap(), copy.GetMapBitmap());
            Assert.Equal(new System.Drawing.Size(3, 2), copy.GetMapBitmap().Size);
        }

        [Fact]
        public void TheLegendCaptionsNameEveryBandAndTheOverflowAboveTheLast()
        {
            // The captions come from consecutive maxima: 0–4, 4–7, then "> 7" past the last. 8
            // gets index 2 (Count), the overflow caption, and 7 stays in band 1 because bounds are
            // inclusive.
            var legend = new LegendRangesList(new[] { new LegendRange(0, 4), new LegendRange(0, 7) });

            var captions = legend.RangeCaptions.Value;

            Assert.Equal(new[] { "0 – 4", "4 – 7", "> 7" }, captions);
            Assert.Equal("> 7", captions[legend.getRangeIndex(8)]);
            Assert.Equal("4 – 7", captions[legend.getRangeIndex(7)]);
        }

        [Fact]
        public void ALegendBandRepeatingTheLevelBeforeItDrawsNothingAndTheOtherBandsKeepTheirColours()
        {
            // The middle band repeats level 10, so it is empty and dropped, leaving the first and
            // last colours. Smooth is off, and the legend reads both settings through its
            // ConfigBus keys.
            int blue = unchecked((int)0xFF0000FF), green = unchecked((int)0xFF00FF00), red = unchecked((int)0xFFFF0000);
            ConfigBus.setParameter("RepeatedLevelLegendRanges", new LegendRangesList(new[] { new LegendRange(blue, 10), new LegendRange(green, 10), new LegendRange(red, 20) }));
            ConfigBus.setParameter("IsRepeatedLevelLegendSmooth", false);
            var legend = new zennoren.BaseClasses.Graphic.ZennoRenLegend { LegendRanges_key = "RepeatedLevelLegendRanges", IsSmooth_key = "IsRepeatedLevelLegendSmooth" };

            Assert.Equal(new[] { blue, red }, legend.GetMediaColorTable());
        }
    }
}

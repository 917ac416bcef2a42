/*
 * Tests shared helpers. A legend of colour ranges maps a value to the first range whose maximum
 * level reaches it, clones deeply and survives a binary-serialisation round trip. Number parsing
 * accepts either decimal separator, and file paths are built under the common application-data
 * folder and the executable's folder. The path test sets ProgramName on the static ParameterBus
 * first, because the common-app path is built from it.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using telrara.Buses;
using telrara.Common;
using telrara.Data;
using Xunit;

namespace zennoren.Tests.Framework
{
    public class CommonTests
    {
        /// <summary>
        /// Three ranges with ascending maximum levels 4, 10 and 30. The ARGB literals exceed
        /// int.MaxValue, so they are cast unchecked to the int the ranges store.
        /// </summary>
        private static LegendRangesList fireLegend()
        {
            return new LegendRangesList(new[]
            {
                new LegendRange(unchecked((int)0xFF0000FF), 4), new LegendRange(unchecked((int)0xFF00FF00), 10),
                new LegendRange(unchecked((int)0xFFFF0000), 30),
            });
        }

        /// <summary>
        /// Range bounds are inclusive. 0 and 4 both land in range 0 (max 4), 4.5 passes 4 and lands
        /// in range 1 (max 10), and 30 lands exactly on the last range's maximum, range 2.
        /// </summary>
        [Theory]
        [InlineData(0.0, 0, 0xFF0000FF)]
        [InlineData(4.0, 0, 0xFF0000FF)]
        [InlineData(4.5, 1, 0xFF00FF00)]
        [InlineData(30.0, 2, 0xFFFF0000)]
        public void AValueFallsInTheFirstRangeThatReachesIt(double value, int index, uint argb)
        {
            var legend = fireLegend();
            Assert.Equal(index, legend.getRangeIndex(value));
            Assert.Equal(unchecked((int)argb), legend[legend.getRangeIndex(value)].Argb);
        }

        [Fact]
        public void AValueAboveTheLegendIsPastItsLastRangeAndACloneIsDeep()
        {
            var legend = fireLegend();
            // 31 is above the last maximum of 30, so the index returned is 3, equal to Count. It
            // is one past the last range, and indexing the list with it would fail.
            Assert.Equal(3, legend.getRangeIndex(31));
            // The copy's first range is changed, yet the original still reads 4, so Clone copies
            // the ranges themselves and not only the list.
            var copy = (LegendRangesList)legend.Clone();
            copy[0].MaxLevel = 5;
            Assert.Equal(4, legend[0].MaxLevel);
        }

        [Fact]
        public void ALegendSurvivesSerialisationAsTheSettingsStoreIt()
        {
            var stream = new MemoryStream();
            // Both LegendRangesList and CObjectColorList must round-trip through BinaryFormatter
            // with their counts, levels and colours intact.
            new BinaryFormatter().Serialize(stream, fireLegend());
            stream.Position = 0;
            var legend = (LegendRangesList)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(3, legend.Count);
            Assert.Equal(10, legend[1].MaxLevel);
            Assert.Equal(unchecked((int)0xFF00FF00), legend[1].Argb);
            stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new CObjectColorList { new ColorInfo("CRoad", 0x123456) });
            stream.Position = 0;
            var colors = (CObjectColorList)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(0x123456, colors.Find(c => c.ColorName == "CRoad").Argb);
        }

        /// <summary>
        /// Either ',' or '.' is taken as the decimal point, surrounding spaces are ignored,
        /// exponents work, and a space inside digits is skipped, so "1 000,5" reads as 1000.5.
        /// Results are compared to 9 decimal places.
        /// </summary>
        [Theory]
        [InlineData("1.5", 1.5)]
        [InlineData("1,5", 1.5)]
        [InlineData(" -2,25e3 ", -2250)]
        [InlineData("1 000,5", 1000.5)]
        public void NumbersReadWithEitherDecimalSeparator(string text, double expected)
        {
            Assert.True(CCommonFunctions.TryStrToDouble(text, out var value));
            Assert.Equal(expected, value, 9);
        }

        /// <summary>
        /// Empty, null, letters and a second separator ("1.2.3") all make TryStrToDouble return
        /// false.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("abc")]
        [InlineData("1.2.3")]
        public void BadNumbersAreRefused(string text)
        {
            Assert.False(CCommonFunctions.TryStrToDouble(text, out _));
        }

        [Fact]
        public void PathsLieUnderTheProgramFolders()
        {
            // With ProgramName "ZennoRen", the relative path @"db\ZennoRen.db" resolves to
            // CommonApplicationData\ZennoRen\db\ZennoRen.db. The exe-folder path is only checked
            // for being rooted and keeping the relative tail.
            ParameterBus.setParameter("ProgramName", "ZennoRen");
            var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Assert.Equal(Path.Combine(common, "ZennoRen", "db", "ZennoRen.db"), CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db"));
            var exe = CCommonFunctions.getFullFileNameFromExeApp(Path.Combine("data", "Library3DModels"));
            Assert.True(Path.IsPathRooted(exe));
            Assert.EndsWith(Path.Combine("data", "Library3DModels"), exe);
        }
    }
}

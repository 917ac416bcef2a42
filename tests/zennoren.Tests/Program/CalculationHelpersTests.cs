using System;
using System.Linq;
using devDept.Geometry;
using zennoren.BaseClasses.Calculation;
using Xunit;

namespace zennoren.Tests.Program
{
    public class CalculationHelpersTests
    {
        [Fact]
        public void TheMeshKeepsOneIndexForEachRoundedPoint()
        {
            var mesh = new CalculationMesh();
            Assert.Equal(0, mesh.AddPoint(new Point2D(1.4, 2.6)));
            Assert.Equal(1, mesh.AddPoint(new Point2D(2, 2)));
            Assert.Equal(0, mesh.AddPoint(new Point2D(0.6, 3.4)));
            Assert.Equal(new[] { 1.0, 3.0, 2.0, 2.0 }, mesh.Points2D.SelectMany(p => new[] { p.X, p.Y }));

            mesh.Clear();
            Assert.Empty(mesh.Points2D);
            Assert.Equal(0, mesh.AddPoint(new Point2D(5, 5)));
        }

        [Fact]
        public void TheRequiredShieldHeightFollowsTheApparatusHeight()
        {
            double tan15 = Math.Tan(Math.PI / 12);
            // high apparatus: the man's height plus the ray's rise over the distance to him
            Assert.Equal(1.7 + 3 * tan15, BurnerShieldProtection.GetRequiredShieldHeight(5, 2, 3), 9);
            // low apparatus: its height plus the rise over the distance to the fire
            Assert.Equal(0.2 + 2 * tan15, BurnerShieldProtection.GetRequiredShieldHeight(0.2, 2, 3), 9);
            // in between: weighted by the two distances
            Assert.Equal(2.0 * 3 / 5 + 1.7 * 2 / 5, BurnerShieldProtection.GetRequiredShieldHeight(2, 2, 3), 9);

            Assert.True(BurnerShieldProtection.IsShieldProtecting(2, 1.9, 2, 3));
            Assert.False(BurnerShieldProtection.IsShieldProtecting(2, 1.8, 2, 3));
            Assert.Throws<ArgumentException>(() => BurnerShieldProtection.IsShieldProtecting(2, 1.9, 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => BurnerShieldProtection.IsShieldProtecting(2, -1, 2, 3));
        }

        [Fact]
        public void TheShieldProtectsAtTheFiresHeightWhenItReachesTheClippedCone()
        {
            // cone from 1 m over 5 m clipped to 0..1.7: 1·3/5 + 1.7·2/5 = 1.28 m needed
            Assert.True(BurnerShieldProtection.IsShieldProtectingAtHeight(1, 1.3, 2, 3));
            Assert.False(BurnerShieldProtection.IsShieldProtectingAtHeight(1, 1.2, 2, 3));
            // a fire whose cone stays above a man needs no shield
            Assert.True(BurnerShieldProtection.IsShieldProtectingAtHeight(5, 0, 1, 1));
        }

        [Fact]
        public void EveryFireStatisticsRowHasItsCoefficients()
        {
            var tables = new[] { QfireStatistics.GetTable1(), QfireStatistics.GetTable2(), QfireStatistics.GetTable3(), QfireStatistics.GetTable4() };
            var all = Enum.GetValues(typeof(QfireStatDataInd)).Cast<QfireStatDataInd>();
            Assert.Equal(all.OrderBy(x => x), tables.SelectMany(t => t.Data).OrderBy(x => x));
            Assert.All(tables.SelectMany(t => t.Data), ind => Assert.True(QfireStatistics.Data[ind].Item1 > 0));
            // table 1 is linear in the area, table 3 a fixed frequency
            Assert.All(tables[0].Data, ind => Assert.Equal(1.0, QfireStatistics.Data[ind].Item2));
            Assert.All(tables[2].Data, ind => Assert.Equal(0.0, QfireStatistics.Data[ind].Item2));
            Assert.Equal((0.0011, 0.6), QfireStatistics.Data[QfireStatDataInd._2_1]);
        }
    }
}

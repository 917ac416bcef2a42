/*
 * Reads the climate database beside the test assembly through CZennoRenClimateDBSQLITE. Each test
 * opens it on the data/db folder, asks for a city's climate values by key and for its region name,
 * and disposes it when the using block ends. A real city checks known values, and an invented one
 * checks the empty answers.
 */
using System.IO;
using System.Linq;
using zennoren.DB_SQLITE;
using Xunit;

namespace zennoren.Tests.Program
{
    public class ClimateDbTests
    {
        // The build puts data/db/Climate.db beside the program and beside the tests.
        private static string DbFolder => Path.Combine(Path.GetDirectoryName(typeof(ClimateDbTests).Assembly.Location), "data", "db");

        [Fact]
        public void TheClimateOfACityIsReadFromTheShippedDatabase()
        {
            using (var db = new CZennoRenClimateDBSQLITE())
            {
                db.Open(DbFolder);
                var climate = db.GetClimate("Санкт-Петербург");

                var directions = new[] { "PWindN", "PWindNE", "PWindE", "PWindSE", "PWindS", "PWindSW", "PWindW", "PWindNW" };
                // The eight PWind keys hold the shares of the wind directions, so together they
                // must add up to 100.
                Assert.Equal(100, directions.Sum(d => climate[d]));
                Assert.Equal(5, climate["CWind"]);
                Assert.Equal(4.2, climate["WindVelocity"]);
                Assert.Equal(34, climate["Temperature"]);
                Assert.Equal(5.8, climate["Tmean"]);
                Assert.Equal("Ленинградская область", db.GetRegionName("Санкт-Петербург"));
            }
        }

        [Fact]
        public void AnUnknownCityHasNoClimateAndNoRegion()
        {
            using (var db = new CZennoRenClimateDBSQLITE())
            {
                db.Open(DbFolder);
                // An unknown city gives an empty climate collection and an empty region string,
                // not an exception.
                Assert.Empty(db.GetClimate("Атлантида"));
                Assert.Equal(string.Empty, db.GetRegionName("Атлантида"));
            }
        }
    }
}

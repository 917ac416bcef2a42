/*
 * Tests executors that carry settings onto the plant: class colours and default 3D models applied
 * to objects of a named class, map coordinates read from territories, and the legend scale step
 * for the current object's kind. Objects are made with ExecutorsModel.add under their managers,
 * and each query is sent with name/value parameters. Results are read back from the objects, from
 * the query, or from ConfigBus.
 */
using System.Collections.Generic;
using telrara.Buses;
using telrara.Data;
using telrara.Info;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class SettingsExecutorsTests
    {
        [Fact]
        public void AClassColourIsAppliedToEveryObjectOfThatClassOnly()
        {
            var m = new ExecutorsModel();
            var apparates = m.manager<IApparatesManager>();
            // Both liquid lines must take the colour, while the gas line, of another class, serves
            // as the control.
            var lines = new[] { line(m.add("CMagistralLiquid", apparates)), line(m.add("CMagistralLiquid", apparates)) };
            var gasLine = line(m.add("CMagistralGas", apparates));
            // Recorded before the query so the gas line can be shown unchanged afterwards.
            var gasColor = gasLine.getPropertyValue<int>("Color");

            // unchecked is needed because 0xFF102030 is above int.MaxValue; the cast keeps the bit
            // pattern as a negative int.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.APPLY_OBJECT_COLORS_TO_ALL_OBJECTS),
                "ObjectColors", new List<ColorInfo> { new ColorInfo("CMagistralLiquid", unchecked((int)0xFF102030)) });

            Assert.All(lines, l => Assert.Equal(unchecked((int)0xFF102030), l.getPropertyValue<int>("Color")));
            Assert.Equal(gasColor, gasLine.getPropertyValue<int>("Color"));
        }

        /// <summary> A line as its instrument leaves it: with its drawn vertices. </summary>
        private static telrara.Objects.IObject line(telrara.Objects.IObject line)
        {
            // Two points 10 apart on x give the line one drawn segment.
            line.setPropertyValue("Vertices", new List<devDept.Geometry.Point3D> { new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(10, 0, 0) });
            return line;
        }

        [Fact]
        public void AClassDefault3DModelOverridesTheModelOfItsObjects()
        {
            var m = new ExecutorsModel();
            var cistern = m.add("CCisternLiquid", m.manager<IApparatesManager>());

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.APPLY_3DMODELS_TO_ALL_OBJECTS),
                "3DModels", new Dictionary<string, string> { { "CCisternLiquid", @"Apparates\cistern.obj" } });

            Assert.Equal(@"Apparates\cistern.obj", cistern.getPropertyValue<string>("Override3DModel"));
        }

        [Fact]
        public void TheMapCoordinatesComeFromTheFirstPlacedTerritory()
        {
            var m = new ExecutorsModel();
            var empty = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.GET_MAP_COORDINATES));
            // With no territories the query fails with OPERATION_ERROR rather than returning
            // coordinates.
            Assert.Equal(ResultCode.OPERATION_ERROR, empty.ResultCode);

            // CHECK_DEFAULT_OBJECTS creates the map territory manager that the territories are
            // added under.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS));
            var territories = m.Factory.getDirectChildCast<IMapTerritoryManager>();
            // This first territory is left without coordinates and the second one is placed, so
            // the answer must come from the first placed territory, not simply the first child.
            m.add("CMapTerritory", territories);
            var placed = (zennoren.Maps.IMapInterface)m.add("CMapTerritory", territories);
            placed.Latitude = 55.75;
            placed.Longitude = 37.62;

            var query = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.GET_MAP_COORDINATES));
            Assert.Equal(ResultCode.QUERY_RESULT, query.ResultCode);
            Assert.Equal(55.75, query.getParameter<double>("Latitude"));
            Assert.Equal(37.62, query.getParameter<double>("Longitude"));
        }

        [Fact]
        public void TheLegendScaleStepOfTheCurrentObjectsKindGoesUpAndDown()
        {
            var m = new ExecutorsModel();
            // With a people group as the cursor object, the step that changes is
            // PersonalRiskScale.
            m.Model.Cursor.Object = m.add("CPeopleGroup", m.manager<IPeopleManager>());
            // Read with a default of 0 so the comparison holds whether or not the setting existed
            // before.
            var before = ConfigBus.getParameter("PersonalRiskScale", 0);

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.INCREASE_SCALE));
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.INCREASE_SCALE));
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.DECREASE_SCALE));

            // Two increases and one decrease leave a net change of one step, hence before + 1.
            Assert.Equal(before + 1, ConfigBus.getParameter("PersonalRiskScale", 0));
        }
    }
}

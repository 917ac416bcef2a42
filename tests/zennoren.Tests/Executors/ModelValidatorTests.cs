/*
 * Exercises the model-check queries on plants built through ExecutorsModel. square makes a
 * size-by-size plant zone at the origin. When a new object fits, CHECK_IS_NEW_OBJECT_CORRECT
 * leaves the cursor null; when it is refused, the cursor becomes a group holding the object and
 * what it conflicts with. Other tests cover the whole-model check, overfull nested people
 * distributions, creation of a distribution per zone for a people group, and the default-object
 * check adding the map territory manager only once when run twice.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class ModelValidatorTests
    {
        private static IPolygonZone square(ExecutorsModel m, double size)
        {
            var zone = m.add<IPolygonZone>("CFactoryZone", m.manager<IZonesManager>());
            // The vertices go counter-clockwise around a square from the origin; with size 100 it
            // spans 0..100 on both x and y.
            zone.Vertices = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(size, 0, 0), new Point3D(size, size, 0), new Point3D(0, size, 0) };
            // Run after Vertices is replaced so the zone is told its outline changed; the boundary
            // and sub-zone in a later test are set without this call.
            zone.OnGeometryChange();
            return zone;
        }

        [Fact]
        public void ANewApparatusOutsideThePlantZoneIsRefusedAndShownWithTheZone()
        {
            var m = new ExecutorsModel();
            var zone = square(m, 100);
            var pump = m.add<IPointObject>("CPumperLiquid", m.manager<IApparatesManager>());
            pump.Location = new Point3D(50, 50, 0);
            // Cleared first, so a null cursor after the query can only mean the check showed
            // nothing.
            m.Model.Cursor.Object = null;

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT), "Object", pump, "MainObject", zone);
            Assert.Null(m.Model.Cursor.Object);

            // At x = 150 the pump lies outside the 0..100 square, so this time the check refuses
            // it.
            pump.Location = new Point3D(150, 50, 0);
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT), "Object", pump, "MainObject", zone);
            var shown = Assert.IsType<CGroupObject>(m.Model.Cursor.Object).getObjects();
            // The group lists the refused object first, then the zone it was checked against.
            Assert.Equal(new IObject[] { pump, zone }, shown);
        }

        [Fact]
        public void ANewSubZoneOverlappingABoundaryIsRefused()
        {
            var m = new ExecutorsModel();
            var zone = square(m, 100);
            var boundary = m.add<IPolygonZone>("CBoundary", zone);
            // The boundary spans 10..40 and the sub-zone 30..60 on both axes, so they overlap in
            // the square 30..40, and that overlap gets the sub-zone refused.
            boundary.Vertices = new List<Point3D> { new Point3D(10, 10, 0), new Point3D(40, 10, 0), new Point3D(40, 40, 0), new Point3D(10, 40, 0) };
            var subZone = m.add<IPolygonZone>("CSubZone", zone);
            subZone.Vertices = new List<Point3D> { new Point3D(30, 30, 0), new Point3D(60, 30, 0), new Point3D(60, 60, 0), new Point3D(30, 60, 0) };
            m.Model.Cursor.Object = null;

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT), "Object", subZone, "MainObject", zone);

            Assert.Contains(subZone, Assert.IsType<CGroupObject>(m.Model.Cursor.Object).getObjects());
        }

        [Fact]
        public void AModelWithoutAPlantZoneIsNotCorrect()
        {
            var m = new ExecutorsModel();
            // A fresh model holds only the factory and its five managers and no plant zone, so the
            // check reports false.
            var query = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_IS_MODEL_CORRECT));
            Assert.False(query.getParameter("IsModelCorrect", false));
        }

        [Fact]
        public void AnOverfullNestedPeopleDistributionFailsThePeopleCheck()
        {
            var m = new ExecutorsModel();
            var group = m.add("CPeopleGroup", m.manager<IPeopleManager>());
            var plantShare = m.add<IPeopleZoneDistribution>("CPeopleZoneDistribution", group);
            plantShare.Qim = 1.0;
            var areaShare = m.add<IPeopleZoneDistribution>("CPeopleZoneDistribution", plantShare);
            areaShare.Qim = 0.5;
            // Under the 0.5 area share, two shares of 0.6 each add up to 1.2, more than a whole,
            // which makes the nesting overfull.
            foreach (var share in new[] { 0.6, 0.6 })
                m.add<IPeopleZoneDistribution>("CPeopleZoneDistribution", areaShare).Qim = share;

            var query = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_IS_PEOPLE_DISTRIBUTIONS_CORRECT));

            Assert.False(query.getParameter("IsPeopleDistributionsCorrect", false));
        }

        [Fact]
        public void EachPeopleGroupGetsADistributionForEachZone()
        {
            var m = new ExecutorsModel();
            var zone = square(m, 100);
            var group = m.add("CPeopleGroup", m.manager<IPeopleManager>());

            // Sent with no parameters, so the executor finds the groups and zones in the model by
            // itself.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS));

            var distribution = group.getChildsCast<IPeopleZoneDistribution>().Single();
            Assert.Same(zone, distribution.LinkedZone);
            // The distribution takes the zone's name as well as linking to the zone.
            Assert.Equal(zone.getName(), distribution.getName());
        }

        [Fact]
        public void TheDefaultObjectsCheckAddsTheMapTerritoryManagerOnce()
        {
            var m = new ExecutorsModel();
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS));
            // The second run finds the manager already present and adds none, so exactly one
            // remains.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS));
            Assert.Single(m.Factory.getChildsCast<IMapTerritoryManager>());
        }
    }
}

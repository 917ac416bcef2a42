/*
 * Checks geometric edits made through the executors model: a line stretched to a new length, a
 * pipeline whose start follows its moved apparatus after a correction query, and a model-wide
 * rescale. Each test builds its own ExecutorsModel and places objects under the apparatus manager.
 * It then edits a property or sends a query code and compares coordinates to six decimals.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class GeometryTests
    {
        [Fact]
        public void ALineEditedToANewLengthIsStretchedAndDragsTheEquipmentOnItsEnd()
        {
            var m = new ExecutorsModel();
            var apparates = m.manager<IApparatesManager>();
            var line = m.add<IMagistral>("CMagistralLiquid", apparates);
            line.Vertices = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(6, 8, 0) };
            var pump = m.add<IPointObject>("CPumperLiquid", apparates);
            pump.Location = new Point3D(6, 8, 0);

            // The line runs from (0,0) to (6,8), so its length is 10; L = 20 doubles it along the
            // same direction, which puts the end at (12,16). The stretch is checked only after
            // onValueChangedByUser is called on the property.
            var length = line.getProperty("L");
            length.setValue(20.0);
            length.onValueChangedByUser();

            Assert.Equal(12, line.Vertices.Last().X, 6);
            Assert.Equal(16, line.Vertices.Last().Y, 6);
            // The pump stood on the line's old end at (6,8) and is expected to move with it to
            // (12,16).
            Assert.Equal(12, pump.Location.X, 6);
            Assert.Equal(16, pump.Location.Y, 6);

            // A zero-length line gives no direction to stretch along, so after L = 30 both
            // vertices are expected to stay at (5,5).
            line.Vertices = new List<Point3D> { new Point3D(5, 5, 0), new Point3D(5, 5, 0) };
            length.setValue(30.0);
            length.onValueChangedByUser();

            Assert.All(line.Vertices, v => Assert.Equal((5.0, 5.0), (v.X, v.Y)));
        }

        [Fact]
        public void PipelinesStartingAtAMovedApparatusFollowIt()
        {
            var m = new ExecutorsModel();
            var pump = m.add<IPointObject>("CPumperLiquid", m.manager<IApparatesManager>());
            pump.Location = new Point3D(0, 0, 0);
            var pipeline = m.add<IPipeline>("CPipelineLiquid", pump);
            pipeline.Vertices = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(10, 0, 0) };

            // Only the pump is moved here; the CORRECT_PIPELINES query naming it is what should
            // bring the pipeline's first vertex to (3,4), while its far end keeps X = 10.
            pump.Location = new Point3D(3, 4, 0);
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CORRECT_PIPELINES), "Object", pump);

            Assert.Equal(3, pipeline.Vertices[0].X, 6);
            Assert.Equal(4, pipeline.Vertices[0].Y, 6);
            Assert.Equal(10, pipeline.Vertices[1].X, 6);
        }

        [Fact]
        public void TheModelRescaleMultipliesEveryCoordinate()
        {
            var m = new ExecutorsModel();
            var pump = m.add<IPointObject>("CPumperLiquid", m.manager<IApparatesManager>());
            pump.Location = new Point3D(2, 3, 0);

            // With scale 2 the pump's (2,3) becomes (4,6).
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.GEOMETRY_CHANGE), "scale", 2.0);

            Assert.Equal(4, pump.Location.X, 6);
            Assert.Equal(6, pump.Location.Y, 6);
        }
    }
}

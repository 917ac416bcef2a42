/*
 * Tests two query executors. FOCUS_OBJECT sets the model cursor to the single object of a list, or
 * to a CGroupObject holding several objects in list order. CLASS_OBJECT_NAME_TO_OBJECT_NAME
 * returns in ObjectName the default name for objects of a known class, and returns the class name
 * itself when the class is unknown.
 */
using System.Collections.Generic;
using telrara.Objects;
using zennoren.BaseClasses.Zones;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class FocusAndNamesTests
    {
        [Fact]
        public void FocusingOneObjectMakesItCurrentAndSeveralBecomeAGroup()
        {
            var m = new ExecutorsModel();
            var zones = m.manager<IZonesManager>();
            var a = m.add("CFactoryZone", zones);
            var b = m.add("CCivilianSubZone", zones);

            // The Object parameter is a list even for one object; with a single entry the cursor
            // holds that object itself, not a group.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.FOCUS_OBJECT), "Object", new List<IObject> { a });
            Assert.Same(a, m.Model.Cursor.Object);

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.FOCUS_OBJECT), "Object", new List<IObject> { a, b });
            var group = Assert.IsType<CGroupObject>(m.Model.Cursor.Object);
            Assert.Equal(new[] { a, b }, group.getObjects());
        }

        [Fact]
        public void AClassNameGivesTheDefaultNameOfItsObjectsAndAnUnknownOneItself()
        {
            var m = new ExecutorsModel();
            // An object of the class is created so that its getDefaultName supplies the expected
            // answer.
            var zone = m.add("CFactoryZone", m.manager<IZonesManager>());

            var known = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CLASS_OBJECT_NAME_TO_OBJECT_NAME), "ClassName", "CFactoryZone");
            var unknown = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CLASS_OBJECT_NAME_TO_OBJECT_NAME), "ClassName", "CNoSuchClass");

            Assert.Equal(zone.getDefaultName(), known.getParameter<string>("ObjectName"));
            Assert.Equal("CNoSuchClass", unknown.getParameter<string>("ObjectName"));
        }
    }
}

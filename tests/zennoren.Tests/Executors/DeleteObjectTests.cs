/*
 * Drives the DELETE_OBJECT query through ExecutorsModel.send against a model holding a tank with
 * an incident under it. One test checks that the tank and its child leave the model and the
 * manager's children, that the cursor moves to the manager, and that UNDO restores both with their
 * parents. The other checks that IsLockUndo leaves nothing to undo.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Objects;
using zennoren.BaseClasses.Apparates;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class DeleteObjectTests
    {
        [Fact]
        public void DeletedObjectsLeaveTheModelWithTheirChildrenAndUndoBringsThemBack()
        {
            var m = new ExecutorsModel();
            var apparates = m.manager<IApparatesManager>();
            var tank = m.add("CTankFixedCoverLiquid", apparates);
            var incident = m.add("CDepressurizationIncident", tank);

            // Parameters go as name/value pairs; this form passes a single Object, while the
            // second test passes an Objects list.
            ExecutorsModel.send((int)CQueryType.DELETE_OBJECT, "Object", tank, "IsShowQueryDialog", true, "IsChangeCursorAfterDeleting", true);

            Assert.False(m.Model.containsObject(tank));
            Assert.False(m.Model.containsObject(incident));
            Assert.DoesNotContain(tank, apparates.getChildsCast<IObject>());
            // After the deletion the cursor sits on the deleted object's parent, the apparatus
            // manager.
            Assert.Same(apparates, m.Model.Cursor.Object);

            MessageBus.sendQuery((int)CQueryType.UNDO);
            Assert.True(m.Model.containsObject(tank));
            Assert.True(m.Model.containsObject(incident));
            Assert.Same(apparates, tank.getParent());
            Assert.Same(tank, incident.getParent());
        }

        [Fact]
        public void ADeletionWithUndoLockedLeavesNoUndoRecord()
        {
            var m = new ExecutorsModel();
            var tank = m.add("CTankFixedCoverLiquid", m.manager<IApparatesManager>());

            ExecutorsModel.send((int)CQueryType.DELETE_OBJECT, "Objects", new System.Collections.Generic.List<IObject> { tank }, "IsLockUndo", true);

            Assert.False(m.Model.containsObject(tank));
            // With undo locked the model has nothing to undo, so Undo reports false.
            Assert.False(m.Model.Undo());
        }
    }
}

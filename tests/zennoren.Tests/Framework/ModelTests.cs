/*
 * Tests the transaction model's auto-save interval and pause, and undo and redo of an object
 * creation sent through the message bus. Auto-save reads the target file and the changed flag from
 * ParameterBus, so both are set before autoSave is called. The undo test registers the framework's
 * components so CREATE_OBJECT, UNDO and REDO queries reach this model.
 */
using System.IO;
using telrara.Buses;
using telrara.Controllers;
using telrara.Data;
using telrara.Model;
using telrara.Objects;
using Xunit;

namespace zennoren.Tests.Framework
{
    public class ModelTests
    {
        /// <summary>
        /// Smallest creatable node, so the create executor can build it from its class name.
        /// </summary>
        public class MtNode : CObject
        {
            public override bool isCreatable() => true;
        }

        [Fact]
        public void TheAutoSaveIntervalIsAppliedAndAChangedProjectIsSaved()
        {
            var model = new zennoren.Model.CZennoRenTransactionModel();
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zrp");
            // The interval is given in minutes and stored in milliseconds, so 7 becomes 420000 and
            // 0 becomes 0.
            model.SetTimeAutoSaveProject(7);
            Assert.Equal(7 * 60000, model.AutoSaveIntervalMilliseconds);
            ParameterBus.setParameter("ProjectFileName", file);
            ParameterBus.setParameter("IsModelChanged", true);

            // While paused, autoSave writes nothing even though the project is marked changed.
            model.PauseTimeAutoSaveProject();
            model.autoSave();
            Assert.False(File.Exists(file));

            // After resuming, autoSave writes the file and clears IsModelChanged.
            model.ResumeTimeAutoSaveProject();
            model.autoSave();
            Assert.True(File.Exists(file));
            Assert.False(ParameterBus.getParameter("IsModelChanged", true));
            model.SetTimeAutoSaveProject(0);
            Assert.Equal(0, model.AutoSaveIntervalMilliseconds);
        }

        [Fact]
        public void ACreationIsUndoneAndRedone()
        {
            var model = new CTransactionModel();
            CComponentRegistry.register(new[] { typeof(CTransactionModel).Assembly }, model, null, null);
            var parent = MessageBus.sendQuery((int)CQueryType.CREATE_OBJECT, "ClassName", nameof(MtNode)).getParameter<IObject>("Object");
            IObject child;
            // The transaction scope turns the child's creation, parenting and memento into one
            // undo step. Objects outside it, like the parent, are not undone.
            using (CStartTransactionModel.Transaction(model))
            {
                child = MessageBus.sendQuery((int)CQueryType.CREATE_OBJECT, "ClassName", nameof(MtNode)).getParameter<IObject>("Object");
                child.setParent(parent);
                model.SetMemento(new System.Collections.Generic.List<IObject> { child });
            }
            Assert.True(model.containsObject(child));

            // UNDO removes the child from the model and from its parent's children.
            Assert.True(MessageBus.sendQuery((int)CQueryType.UNDO).ResultCode == telrara.Info.ResultCode.SUCCESS);
            Assert.False(model.containsObject(child));
            Assert.Empty(parent.getChildsCast<IObject>());

            MessageBus.sendQuery((int)CQueryType.REDO);
            Assert.True(model.containsObject(child));
            Assert.Same(parent, child.getParent());
            // The one step has been redone, so nothing is left and Redo returns false.
            Assert.False(model.Redo());
        }
    }
}

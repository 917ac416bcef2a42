/*
 * Tests instruments as the component registry creates them from the program and framework
 * assemblies, driven by select() or setChecked. They cover undo, redo and duplicate, enabled
 * states after actions, and check-box toggles that write ConfigBus keys. Instruments are picked
 * from the registry's returned list by type name. The assembly attribute runs all test classes one
 * at a time because the buses are static.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Controllers;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using Xunit;

// The buses are static: test classes that use them must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zennoren.Tests.Instruments
{
    /// <summary>
    /// The instruments as the program registers them, driven by select() (no window: the
    /// instruments whose class loads without WPF).
    /// </summary>
    public class InstrumentsTests
    {
        /// <summary>
        /// Creatable node for building small trees.
        /// </summary>
        public class ItNode : CObject
        {
            public override bool isCreatable() => true;
        }

        /// <summary>
        /// Returns every component the registry created; no controllers are passed.
        /// </summary>
        private static List<object> register(ITransactionModel model)
            => CComponentRegistry.register(new[] { typeof(zennoren.Model.CZennoRenTransactionModel).Assembly, typeof(CTransactionModel).Assembly }, model, null, null);

        /// <summary>
        /// Single throws unless exactly one created component has that type name; `as T` gives null
        /// if it is not a T.
        /// </summary>
        private static T instrument<T>(List<object> created, string typeName) where T : class
            => created.Single(c => c.GetType().Name == typeName) as T;

        /// <summary> A root with one child, created as one undo step; the child is current. </summary>
        private static (IObject root, IObject child) tree(ITransactionModel model)
        {
            // The root is added directly, so it is not undoable. The child's creation is one undo
            // step, and the cursor is left on the child for instruments that act on the current
            // object.
            var root = new ItNode();
            model.addObject(root);
            var child = new ItNode();
            using (CStartTransactionModel.Transaction(model))
            {
                child.setParent(root);
                model.SetMemento(new List<IObject> { child });
            }
            model.Cursor.Object = child;
            return (root, child);
        }

        [Fact]
        public void UndoAndRedoInstrumentsUndoAndRedoACreation()
        {
            var model = new zennoren.Model.CZennoRenTransactionModel();
            var created = register(model);
            var (root, child) = tree(model);

            // Undo removes the child from the model and from the root.
            instrument<CInstrument>(created, "UndoInstrument").select();
            Assert.False(model.containsObject(child));
            Assert.Empty(root.getChildsCast<IObject>());

            instrument<CInstrument>(created, "RedoInstrument").select();
            Assert.True(model.containsObject(child));
            Assert.Same(root, child.getParent());
        }

        [Fact]
        public void DuplicateInstrumentAddsAnUndoableCopyBesideTheCurrentObject()
        {
            var model = new zennoren.Model.CZennoRenTransactionModel();
            var created = register(model);
            var (root, child) = tree(model);

            // The copy is added as the root's second child, after the original, and becomes
            // current. One UNDO removes it again.
            instrument<CInstrument>(created, "DuplicateObjectInstrument").select();
            var children = root.getChildsCast<IObject>();
            Assert.Equal(2, children.Count);
            Assert.NotSame(child, children[1]);
            Assert.IsType<ItNode>(children[1]);
            Assert.Same(children[1], model.Cursor.Object);

            MessageBus.sendQuery((int)telrara.Data.CQueryType.UNDO);
            Assert.Single(root.getChildsCast<IObject>());
        }

        [Fact]
        public void UndoRedoAndThePeopleCalculationEnableAfterTheStepsThatAllowThem()
        {
            var m = new zennoren.Tests.Executors.ExecutorsModel();
            zennoren.Tests.Objects.CalculationJobsTests.plant(m, "CTankFixedCoverLiquid");
            // Registered with CZennoRenInstrumentController, which refreshes the instruments'
            // enabled states. enabled reads each instrument's private _isEnabled field by
            // reflection.
            var created = CComponentRegistry.register(new[] { typeof(zennoren.Model.CZennoRenTransactionModel).Assembly, typeof(CTransactionModel).Assembly }, m.Model, new CZennoRenInstrumentController(), null);
            bool enabled(string typeName) => (bool)typeof(CInstrument).GetField("_isEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(instrument<CInstrument>(created, typeName));
            Assert.False(enabled("UndoInstrument"));
            Assert.False(enabled("UpdatePeopleCalculationInstrument"));

            // Adding a people group is an undoable step, so Undo turns on while Redo stays off.
            // After undoing it, Redo turns on.
            instrument<CInstrument>(created, "AddPeopleGroupInstrument").select();
            Assert.True(enabled("UndoInstrument"));
            Assert.False(enabled("RedoInstrument"));

            instrument<CInstrument>(created, "UndoInstrument").select();
            Assert.True(enabled("RedoInstrument"));

            // The people-calculation instrument turns on only after UPDATE_CALCULATION has been
            // sent and has finished.
            Assert.True(zennoren.Tests.Executors.ExecutorsModel.sendAndWait(zennoren.Info.ZennoRenQueryCode.UPDATE_CALCULATION));
            Assert.True(enabled("UpdatePeopleCalculationInstrument"));
        }

        /// <summary>
        /// Each row pairs a toggle's type name with the ConfigBus key it writes.
        /// </summary>
        [Theory]
        [InlineData("CGridShowInstrument", "GridShow")]
        [InlineData("CGridSnapInstrument", "GridSnap")]
        [InlineData("CGridAutoInstrument", "GridAuto")]
        [InlineData("CMapVisibleInstrument", "MapVisible")]
        [InlineData("IsHideUnderGroundApparatesInstrument", "IsHideUnderGroundApparates")]
        [InlineData("ShowHide3DModelPrimitiveInstrument", "ShowHide3DModelPrimitive")]
        [InlineData("CCreatePreviewInstrument", "GeneratePreview")]
        public void AToggleWritesItsConfigKey(string typeName, string key)
        {
            var created = register(new zennoren.Model.CZennoRenTransactionModel());
            var toggle = instrument<CCheckBoxInstrument>(created, typeName);
            foreach (var value in new[] { true, false })
            {
                toggle.setChecked(value);
                // The default passed is the opposite value, so the check passes only if setChecked
                // wrote the key.
                Assert.Equal(value, ConfigBus.getParameter(key, !value));
            }
        }
    }
}

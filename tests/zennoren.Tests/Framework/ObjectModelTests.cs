/*
 * Tests the object model's property system and project persistence. It covers property limits and
 * parse errors, a save, new and open round trip that restores ids, tree, values and links, a deep
 * clone with children, and undo and redo of a property edit. Objects are made by a private create
 * executor bound to each test's model rather than through the bus. edit repeats what an editor
 * does with typed text. Project state is read from the ParameterBus keys ProjectFileName,
 * ProjectName and IsModelChanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telrara.Buses;
using telrara.Data;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using telrara.Project;
using Xunit;

namespace zennoren.Tests.Framework
{
    public class ObjectModelTests
    {
        /// <summary> A model object with one property of each common kind. </summary>
        public class OmtNode : CObject
        {
            /// <summary>
            /// Backing fields that initialize binds to properties by field name; Length starts at 1
            /// and Note empty.
            /// </summary>
            protected double _length = 1;
            protected string _note = string.Empty;
            protected KeyValuePair<string, int> _kind;
            protected IObject _link;
            protected CloneableDictionary<double, double> _table = new CloneableDictionary<double, double>();
            /// <summary>
            /// Counters bumped by the Length property's OnChangedByUser and OnChange callbacks.
            /// </summary>
            public int ChangedByUser;
            public int Changed;

            public double Length => _length;
            public CloneableDictionary<double, double> Table => _table;

            /// <summary>
            /// Registers the properties, with Length limited to 0..10. getProperty and
            /// setPropertyValue need this first, which is why one test calls initialize itself.
            /// </summary>
            public override void initialize()
            {
                base.initialize();
                addProperty(new CDoubleProperty("Length", this, nameof(_length))
                {
                    MinValue = 0,
                    MaxValue = 10,
                    OnChange = _ => Changed++,
                    OnChangedByUser = _ => ChangedByUser++
                });
                addProperty(new CStringProperty("Note", this, nameof(_note)));
                // The combo maps captions to values, A to 1 and B to 2. Setting 2 shows as "B"
                // after reopening.
                var kind = new CComboBoxProperty("Kind", this, nameof(_kind));
                kind.Items.Add("A", 1);
                kind.Items.Add("B", 2);
                addProperty(kind);
                addProperty(new CLinkProperty("Link", this, nameof(_link)));
                addProperty(new CDictionaryDoublesProperty("Table", this, nameof(_table)));
            }

            public override bool isCreatable() => true;
        }

        /// <summary>
        /// The save test leaves this class out of its expected ids, because objects of it are not
        /// brought back by openProject.
        /// </summary>
        [NotSerializingClass]
        public class OmtResult : OmtNode
        {
        }

        /// <summary> Not registered on the bus (so other tests' queries do not reach it); its factory reads the classes on first use. </summary>
        private static readonly CCreateObjectExecutor Creator = new CCreateObjectExecutor();

        /// <summary>
        /// The shared executor's Model is reset on every call since each test uses its own model.
        /// The new object comes back in the query's Object parameter. A null parent makes a root,
        /// which the caller adds to the model itself.
        /// </summary>
        private static IObject create(ITransactionModel model, string className, IObject parent)
        {
            var query = new CQuery((int)CQueryType.CREATE_OBJECT, "ClassName", className);
            Creator.Model = model;
            Creator.execute(query);
            var obj = query.getParameter<IObject>("Object");
            obj.setParent(parent);
            return obj;
        }

        /// <summary> What an editor does with the text the user typed. </summary>
        private static bool edit(IProperty property, string text)
        {
            // Returns false on a parse error or a limit breach; only a value that was set is
            // reported as changed by the user.
            if (!property.parseWithCheckSetMemento(text))
                return false;
            property.onValueChangedByUser();
            return true;
        }

        [Fact]
        public void AnEditOutsideTheLimitsIsRefused()
        {
            var node = new OmtNode();
            node.initialize();
            var length = node.getProperty("Length");

            // 12 is above MaxValue 10, so it is refused and a parse error is left. -1 is below 0
            // through setPropertyValue too, and Length stays 1.
            Assert.False(edit(length, "12"));
            Assert.NotEmpty(length.GetParseError());
            Assert.False(node.setPropertyValue("Length", -1.0));
            Assert.Equal(1, node.Length);

            // Here "2,5" is accepted and "2.5" refused. Only the accepted edit counts, so each
            // counter ends at 1.
            Assert.True(edit(length, "2,5"));
            Assert.False(edit(length, "2.5"));
            Assert.Equal(2.5, node.Length);
            Assert.Equal(1, node.ChangedByUser);
            Assert.Equal(1, node.Changed);
        }

        [Fact]
        public void ASavedModelOpensAgainWithTheSameTreeAndValues()
        {
            // Tree root → child → grandchild, plus an OmtResult under root. The child holds values
            // of every property kind, including text with CRLF and markup characters.
            var model = new CTransactionModel();
            var root = create(model, nameof(OmtNode), null);
            model.addObject(root);
            var child = create(model, nameof(OmtNode), root);
            var grandchild = create(model, nameof(OmtNode), child);
            create(model, nameof(OmtResult), root);
            child.setPropertyValue("Length", 7.25);
            child.setPropertyValue("Note", "first line\r\nsecond <line> & more");
            child.setPropertyValue("Kind", 2);
            child.setPropertyValue("Link", grandchild);
            ((OmtNode)child).Table[0] = 300;
            ((OmtNode)child).Table[1.5] = 120;
            grandchild.setName("Grandchild");
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zrp");

            // Saving sets ProjectName to the file name without extension. "screenshot" is only a
            // default that shows when the key is absent.
            model.saveProject(file);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), ParameterBus.getParameter("ProjectName", "screenshot"));
            // Snapshot, per id, of each serializable property's text, skipping OmtResult, for
            // comparison after reopening.
            var saved = model.getAllObjects().Where(o => !(o is OmtResult)).ToDictionary(o => o.getId(),
                o => o.getProperties().Where(p => p.IsSerializable).Select(p => p.ToString()).ToList());
            // newProject empties the model and removes ProjectName, so the default comes back.
            model.newProject();
            Assert.Empty(model.getAllObjects());
            Assert.Equal("screenshot", ParameterBus.getParameter("ProjectName", "screenshot"));
            model.openProject(file);

            // The same ids come back, each with the same property texts.
            Assert.Equal(saved.Keys.OrderBy(k => k), model.getAllObjects().Select(o => o.getId()).OrderBy(k => k));
            foreach (var obj in model.getAllObjects())
                Assert.Equal(saved[obj.getId()], obj.getProperties().Where(p => p.IsSerializable).Select(p => p.ToString()).ToList());
            var newChild = (OmtNode)model.getObjectById(child.getId());
            var newGrandchild = model.getObjectById(grandchild.getId());
            // Reopened objects are new instances, and parent and Link point at the new instances,
            // not the old ones.
            Assert.NotSame(child, newChild);
            Assert.Same(model.getObjectById(root.getId()), newChild.getParent());
            Assert.Same(newChild, newGrandchild.getParent());
            Assert.Same(newGrandchild, newChild.getProperty("Link").getValueAsObject());
            Assert.Equal("first line\r\nsecond <line> & more", newChild.getPropertyValue<string>("Note"));
            Assert.Equal("B", newChild.getProperty("Kind").ToFormattedString());
            Assert.Equal(120, newChild.Table[1.5]);
            Assert.Equal(file, ParameterBus.getParameter("ProjectFileName", string.Empty));
            Assert.Equal(Path.GetFileNameWithoutExtension(file), ParameterBus.getParameter("ProjectName", "screenshot"));
            // Opening leaves the project marked unchanged.
            Assert.False(ParameterBus.getParameter("IsModelChanged", true));
        }

        [Fact]
        public void ACloneIsIndependentOfItsSource()
        {
            var model = new CTransactionModel();
            var source = (OmtNode)create(model, nameof(OmtNode), null);
            model.addObject(source);
            create(model, nameof(OmtNode), source).setPropertyValue("Length", 3.0);
            source.setPropertyValue("Length", 4.0);
            source.Table[2] = 20;

            // updateCopyObjectParameters gives the copy a fresh id and name and puts its copied
            // child in the model. The source's Changed stays 1, from its own 4.0 set only.
            var copy = (OmtNode)source.Clone();
            model.updateCopyObjectParameters(copy);
            copy.setPropertyValue("Length", 6.0);
            copy.Table[2] = 30;

            Assert.NotEqual(source.getId(), copy.getId());
            Assert.NotEqual(source.getName(), copy.getName());
            Assert.Equal(4, source.Length);
            Assert.Equal(20, source.Table[2]);
            Assert.Equal(1, source.Changed);
            Assert.Equal(6, copy.Length);
            var copyChild = copy.getChildsCast<OmtNode>().Single();
            Assert.NotSame(source.getChildsCast<OmtNode>().Single(), copyChild);
            Assert.Equal(3, copyChild.Length);
            Assert.True(model.containsObject(copyChild));
        }

        [Fact]
        public void AnEditIsUndoneAndRedoneThroughTheModel()
        {
            var model = new CTransactionModel();
            var node = (OmtNode)create(model, nameof(OmtNode), null);
            model.addObject(node);

            // The edit leaves a memento, so Undo restores the default 1 and Redo brings back 3.
            Assert.True(edit(node.getProperty("Length"), "3"));
            Assert.True(model.Undo());
            Assert.Equal(1, node.Length);
            Assert.True(model.Redo());
            Assert.Equal(3, node.Length);
        }
    }
}

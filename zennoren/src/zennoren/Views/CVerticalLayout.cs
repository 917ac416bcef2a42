/*
 * Lays out a tree of diagram objects from top to bottom and draws it as Nevron flowchart shapes.
 * The constructor runs two passes that must finish before Draw. FindLastChilds collects the leaves
 * in depth-first order and the deepest level. UpdateGridCell then gives each object a GridCell:
 * leaves get columns from their leaf index and all sit on the bottom row, while parents are
 * centred over their children on the row of their own level. Draw builds the shapes from those
 * cells, joins parents to children, highlights the path to the selected object and sizes the
 * document to fit the grid.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using Nevron.Diagram;
using Nevron.Diagram.Shapes;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace zennoren.Views
{
    /// <summary> Вертикальное расположение диаграммы BCRisks
    ///<para>
    /// Построение диаграммы запускается в методе CEventsTreeViewAdapter.UpdateDiagram
    /// И происходит в классе CVerticalLayout.Draw, дальше рекурсивно вызывается для каждого потомка (root, child, child...) AddShapes
    ///</para>
    /// </summary>
    class CVerticalLayout
    {
        private readonly NDrawingDocument _document;  // Создание фигур на диаграмме
        private readonly IDiagramObject _root;  // Корневая Аварийная Ситуация
        private readonly List<IDiagramObject> _lastChilds = new List<IDiagramObject>();  // Последние потомки (листья)
        /// <summary>
        /// Depth of the deepest leaf, counting the root as level 1. FindLastChilds sets it.
        /// </summary>
        private int _maxLevel;  // Сколько всего уровней в графе
        private readonly IObject _selectedChild; // выбранный потомком. Закраска фигур
        private const float defaultPadding = 10; // отступ
        private const AbilitiesMask AllAbilities = (AbilitiesMask)8388607;
        /// <summary>
        /// Cell size and spacing drive both the placement in UpdateGridCell and the document size
        /// in Draw.
        /// </summary>
        private SizeF defaultCellSize = new SizeF(140f, 80f);
        private SizeF defaultCellSpacing = new SizeF(10f, 15f);

        // Нырнуть в глубины, пока не дойдет до последнего потомка (child)
        private void FindLastChilds(IDiagramObject diagramObject, int level)
        {
            // The walk is depth-first in child order, so _lastChilds lists the leaves in visit
            // order. For a chain root→A→leaf, the leaf is found at level 3 and _maxLevel becomes
            // 3.
            List<IDiagramObject> childs = diagramObject.getChildsCast<IDiagramObject>();
            if (!childs.Any())
            {
                _lastChilds.Add(diagramObject);

                if (level > _maxLevel)
                    _maxLevel = level;
            }
            else
                foreach (IDiagramObject child in childs)
                {
                    FindLastChilds(child, level + 1);
                }
        }

        // Обновление координат Аварийной Ситуации. Вид/положение фигур
        private void UpdateGridCell(IDiagramObject diagramObject, int level)
        {
            RectangleF cellRect = new RectangleF();
            cellRect.Size = this.defaultCellSize;

            List<IDiagramObject> childs = diagramObject.getChildsCast<IDiagramObject>();
            if (!childs.Any()) // если нет child/вершины
            {
                // Просчитываем координаты фигур (выравнивание)
                int pos = this._lastChilds.IndexOf(diagramObject);    // Сохраняем индекс child
                int cells = this._lastChilds.Count;                 // Сохраняем количество child

                cellRect.X = (cells - pos - 1) * (this.defaultCellSize.Width + this.defaultCellSpacing.Width) + defaultPadding;
                cellRect.Y = (this._maxLevel - 1) * (this.defaultCellSize.Height + this.defaultCellSpacing.Height) + defaultPadding;
            }
            else // если есть child/вершина
            {
                // Children are placed first, because the parent's X is computed from their
                // finished GridCells.
                childs.ForEach((child) =>
                {
                    UpdateGridCell(child, level + 1);
                });

                // Averages the children's left edges, with NaN meaning nothing has been summed
                // yet. Children at X 10 and 310 give 160. All cells share one width, so this
                // centres the parent over them. The list is non-empty here, so the division is
                // safe.
                float left = float.NaN;
                childs.ForEach((child) =>
                {
                    if (float.IsNaN(left))
                        left = child.GridCell.X;
                    else
                        left += child.GridCell.X;
                });

                left /= childs.Count;

                cellRect.X = left;
                // A parent's row depends on its own level: level 1 gives Y = 10 and level 2 gives
                // 105.
                cellRect.Y = (level - 1) * (this.defaultCellSize.Height + this.defaultCellSpacing.Height) + defaultPadding;
            }

            // The stored cell is what AddShapes reads as the shape bounds.
            diagramObject.GridCell = new RectangleF(cellRect.X, cellRect.Y, cellRect.Width, cellRect.Height);
        }

        #region Constructor
        public CVerticalLayout(NDrawingDocument drawingDocument, IDiagramObject rootObject, IObject selectedChild)
        {
            _document = drawingDocument;
            _root = rootObject;
            _selectedChild = selectedChild;
            _maxLevel = 0;

            // The order matters: UpdateGridCell reads _lastChilds and _maxLevel, so FindLastChilds
            // must fill them first.
            FindLastChilds(_root, 1);
            UpdateGridCell(_root, 1);
        }
        #endregion

        //Вычисление координат и вызова отрисовки диаграммы с сохранением координат
        public void Draw()
        {
            AddShapes(_root);
            // Sized for the full grid plus 20 units of margin. Three leaves give 3*140+2*10+20 =
            // 460 wide, and _maxLevel 3 gives 3*80+2*15+20 = 290 high.
            _document.Width = _lastChilds.Count * defaultCellSize.Width + (_lastChilds.Count - 1) * defaultCellSpacing.Width + 20;
            _document.Height = _maxLevel * defaultCellSize.Height + (_maxLevel - 1) * defaultCellSpacing.Height + 20;
        }

        //recursively adds shapes and connectors
        NShape AddShapes(IDiagramObject shapeObject)
        {
            // Walks testObj up through getParent until it meets rootObj or runs out. It returns
            // true when rootObj is testObj itself or one of its ancestors, and false for a null
            // testObj. For a selected leaf L under A, (L, A) is true and (L, sibling B) is false.
            bool IsObjectChildOf(IObject testObj, IObject rootObj)
            {
                for (; testObj != null && testObj != rootObj; testObj = testObj.getParent())
                { }
                return testObj != null;
            }
            List<NShape> childShapes = new List<NShape>();
            // Child shapes are built first so connectors can target them. childShapes keeps child
            // order, and the two-branch case relies on it: index 0 is "Да" and index 1 is "Нет".
            shapeObject.getChildsCast<IDiagramObject>().ForEach((child) =>
            {
                childShapes.Add(AddShapes(child));
            });

            NShape root = null;

            // Branching objects become decision diamonds, and everything else becomes ProcessAlt
            // boxes.
            FlowChartingShapes shape = (shapeObject is ITreeBranching) ?
                FlowChartingShapes.Decision :
                FlowChartingShapes.ProcessAlt;
            string text;
            var incident = shapeObject as IIncident;
            if (incident != null)
            {
                text = shapeObject.getName();
                if (incident is IDepressurizationIncident)
                {
                    // For depressurization incidents the first space becomes a line break, so
                    // "Leak of gas" becomes "Leak\nof gas". A name with no space, or with a space
                    // only at index 0, is left whole.
                    int index = text.IndexOf(' ');

                    text = (index > 0) ? text.Substring(0, index) + "\n" + text.Substring(index + 1) : text;
                }
                text += $"\nQ = {incident.getProperty("Q").ToFormattedString()}";
            }
            else
            {
                var eventObject = shapeObject as ITreeEvent;
                // An event whose P is exactly 0 shows only its name. Otherwise a "№" line is added
                // first when NumberInReport > 0, then the conditional probability and Q lines
                // follow.
                if (eventObject != null && eventObject.P != 0.0)
                {
                    var dangerEvent = eventObject as IDangerEvent;
                    if (dangerEvent != null && dangerEvent.NumberInReport > 0)
                        text = $"№ {dangerEvent.NumberInReport}\n{shapeObject.getName()}";
                    else
                        text = shapeObject.getName();

                    text += $"\nP = {eventObject.getProperty("ConditionalProbability").ToFormattedString()}";
                    text += $"\nQ = {eventObject.getProperty("Q").ToFormattedString()}";
                }
                else
                    text = shapeObject.getName();
            }
            root = CreateFlowChartingShape(shape,
                new NRectangleF(shapeObject.GridCell), text, "");

            root.Tag = shapeObject;
            // The fill is highlighted when this object is the selected one or an ancestor of it.
            // When the root itself is selected, no shape is filled.
            if (_selectedChild != _root && IsObjectChildOf(_selectedChild, shapeObject) == true)
            {
                root.Style.FillStyle = new NColorFillStyle(Color.FromArgb(255, 128, 128));
            }

            root.Protection = new NAbilities(AllAbilities);
            _document.ActiveLayer.AddChild(root);

            if (childShapes.Any())
            {
                // Only a branching node with exactly two children gets the labelled step
                // connectors. Any other node with children, including a branching one with one or
                // three children, gets a single plain line to its first child only.
                if (shapeObject is ITreeBranching && childShapes.Count == 2) // Бифуркация
                {
                    var branching = shapeObject as ITreeBranching;
                    NStep2Connector conn = new NStep2Connector(false);
                    conn.StyleSheetName = NDR.NameConnectorsStyleSheet;
                    // P 0.25 puts 0.25 on the "Да" label and 1 − P, here 0.75, on "Нет". P 0 gives
                    // bare labels.
                    conn.Text = branching.P != 0.0 ? $"Да ({branching.P})" : "Да";

                    // The label is kept horizontal instead of following the connector, and sits at
                    // a 5 percent position.
                    if (conn.Labels.GetChildAt(0) is NLogicalLineLabel label)
                    {
                        label.UseLineOrientation = false;
                        label.PercentPosition = 5.0f;
                    }

                    conn.Style.TextStyle = new NTextStyle();
                    conn.Style.TextStyle.StringFormatStyle.VertAlign = VertAlign.Bottom;
                    conn.Style.TextStyle.StringFormatStyle.HorzAlign = HorzAlign.Center;
                    conn.Protection = new NAbilities(AllAbilities);
                    this._document.ActiveLayer.AddChild(conn);

                    conn.FromShape = root;
                    conn.ToShape = childShapes[0];

                    // Tag holds the diagram object set on each shape, so the highlight test runs
                    // on the child's subtree.
                    if (IsObjectChildOf(_selectedChild, childShapes[0].Tag as IObject) == true)
                    {
                        conn.Style.StrokeStyle = new NStrokeStyle(2, Color.FromArgb(255, 128, 128), LinePattern.Solid);
                    }

                    conn = new NStep2Connector(false);
                    conn.StyleSheetName = NDR.NameConnectorsStyleSheet;
                    conn.Text = branching.P != 0.0 ? $"Нет ({1 - branching.P})" : "Нет";

                    if (conn.Labels.GetChildAt(0) is NLogicalLineLabel label2)
                    {
                        label2.UseLineOrientation = false;
                        label2.PercentPosition = 5.0f;
                    }

                    // The "Нет" branch is dashed black. When it is highlighted, only the colour
                    // and width change, so the dash stays.
                    conn.Style.StrokeStyle = new NStrokeStyle(1, System.Drawing.Color.Black, LinePattern.Dash);

                    conn.Style.TextStyle = new NTextStyle();
                    conn.Style.TextStyle.StringFormatStyle.VertAlign = VertAlign.Bottom;
                    conn.Style.TextStyle.StringFormatStyle.HorzAlign = HorzAlign.Right;
                    conn.Protection = new NAbilities(AllAbilities);
                    this._document.ActiveLayer.AddChild(conn);

                    conn.FromShape = root;
                    conn.ToShape = childShapes[1];

                    if (IsObjectChildOf(_selectedChild, childShapes[1].Tag as IObject) == true)
                    {
                        conn.Style.StrokeStyle.Color = Color.FromArgb(255, 128, 128);
                        conn.Style.StrokeStyle.Width = new NLength(2);
                    }
                }
                else
                {
                    // Non-binary parents get one plain line shape to their first child.
                    NLineShape conn = new NLineShape();
                    conn.StyleSheetName = NDR.NameConnectorsStyleSheet;
                    conn.Protection = new NAbilities(AllAbilities);
                    this._document.ActiveLayer.AddChild(conn);

                    conn.FromShape = root;
                    conn.ToShape = childShapes[0];

                    if (IsObjectChildOf(_selectedChild, childShapes[0].Tag as IObject) == true)
                    {
                        conn.Style.StrokeStyle = new NStrokeStyle(2, Color.FromArgb(255, 128, 128), LinePattern.Solid);
                    }
                }
            }
            return root;
        }

        //Создаем фигуру, текст, локацию + стиль
        private NShape CreateFlowChartingShape(FlowChartingShapes flowChartShape, NRectangleF bounds, string text, string styleSheetName)
        {
            // A new factory bound to this document is made for each shape. The enum value is
            // passed as the factory's integer shape id.
            NFlowChartingShapesFactory factory = new NFlowChartingShapesFactory(this._document);
            NShape shape = factory.CreateShape((int)flowChartShape);

            shape.Bounds = bounds;

            shape.Text = text;
            shape.StyleSheetName = styleSheetName;

            return shape;
        }
    }
}

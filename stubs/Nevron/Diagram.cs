// Stand-in for Nevron.Diagram, Nevron.Diagram.Shapes and Nevron.Diagram.WinForm (Nevron
// diagramming). Written from the callers in this repository (the event-tree diagram): a drawing
// document whose active layer keeps the shapes and connectors added to it, with their text, bounds
// and styles. Nothing is laid out or drawn: NDrawingView is an empty Windows Forms control.
using System.Collections.Generic;
using Nevron.GraphicsCore;

namespace Nevron.Diagram
{
    public enum ShadowsZOrder { BehindDocument, BehindLayer }

    [System.Flags]
    public enum AbilitiesMask { None = 0 }

    /// <summary>The operations that a user may not do on a shape.</summary>
    public class NAbilities
    {
        public AbilitiesMask Mask { get; }
        public NAbilities(AbilitiesMask mask) { Mask = mask; }
    }

    /// <summary>Style sheet names used by the diagram code.</summary>
    public static class NDR
    {
        public const string NameConnectorsStyleSheet = "Connectors";
    }

    public class NShadowStyle
    {
        public ShadowType Type { get; set; }
        public NPointL Offset { get; set; }
    }

    public class NStyle
    {
        public NColorFillStyle FillStyle { get; set; }
        public NStrokeStyle StrokeStyle { get; set; }
        public NTextStyle TextStyle { get; set; }
        public NShadowStyle ShadowStyle { get; } = new NShadowStyle();
    }

    public class NShape
    {
        public object Tag { get; set; }
        public string Text { get; set; }
        public string StyleSheetName { get; set; }
        public NRectangleF Bounds { get; set; }
        public NAbilities Protection { get; set; }
        public NStyle Style { get; } = new NStyle();
    }

    public class NLayer
    {
        public List<NShape> Children { get; } = new List<NShape>();
        public void AddChild(NShape shape) => Children.Add(shape);
        public void RemoveAllChildren() => Children.Clear();
    }

    public class NDrawingDocument
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public NLayer ActiveLayer { get; } = new NLayer();
        public NBackgroundStyle BackgroundStyle { get; } = new NBackgroundStyle();
        public NStyle Style { get; } = new NStyle();
        public ShadowsZOrder ShadowsZOrder { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Nevron.Diagram.Shapes
{
    using Nevron.Diagram;

    public enum FlowChartingShapes { Decision, ProcessAlt }

    public class NLineShape : NShape
    {
        public NShape FromShape { get; set; }
        public NShape ToShape { get; set; }
    }

    public class NLogicalLineLabel
    {
        public bool UseLineOrientation { get; set; } = true;
        public float PercentPosition { get; set; }
    }

    public class NLabelCollection
    {
        readonly List<object> _labels = new List<object>();
        internal NLabelCollection(params object[] labels) { _labels.AddRange(labels); }
        public object GetChildAt(int index) => _labels[index];
    }

    /// <summary>A two-step connector; it has one line label that shows its text.</summary>
    public class NStep2Connector : NLineShape
    {
        public bool Vertical { get; }
        public NStep2Connector(bool vertical) { Vertical = vertical; }
        public NLabelCollection Labels { get; } = new NLabelCollection(new NLogicalLineLabel());
    }

    /// <summary>A flow-chart shape of the kind it was created as.</summary>
    public class NFlowChartingShape : NShape
    {
        public FlowChartingShapes Kind { get; }
        internal NFlowChartingShape(FlowChartingShapes kind) { Kind = kind; }
    }

    public class NFlowChartingShapesFactory
    {
        public NFlowChartingShapesFactory(NDrawingDocument document) { }
        public NShape CreateShape(int shape) => new NFlowChartingShape((FlowChartingShapes)shape);
    }
}

namespace Nevron.Diagram.WinForm
{
    using Nevron.Diagram;

    public class NVisibility
    {
        public bool ShowPorts { get; set; } = true;
    }

    public class NVisibleElement
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>The diagram view of the main window (hosted in a WindowsFormsHost): an empty
    /// Windows Forms control that holds its document and draws nothing.</summary>
    public class NDrawingView : System.Windows.Forms.Control
    {
        public NDrawingDocument Document { get; set; }
        public NVisibility GlobalVisibility { get; } = new NVisibility();
        public NVisibleElement Grid { get; } = new NVisibleElement();
        public NVisibleElement HorizontalRuler { get; } = new NVisibleElement();
        public NVisibleElement VerticalRuler { get; } = new NVisibleElement();
        public void BeginInit() { }
        public void EndInit() { }
    }
}

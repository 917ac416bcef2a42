/*
 * Clears a Nevron drawing view and redraws it for the selected object. UpdateDiagram wraps every
 * change in BeginInit/EndInit on both the view and its document. It hides ports, grid and rulers
 * and sets the document's fill and shadow style. Only when the selected object casts to an
 * incident is the document handed to CVerticalLayout, whose Draw adds the shapes.
 */
using telrara.Objects;
using Nevron.Diagram;
using Nevron.Diagram.Shapes;
using Nevron.Diagram.WinForm;
using Nevron.GraphicsCore;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using System.Drawing;

namespace zennoren.Views
{
    class CEventsTreeViewAdapter
    {
        private NDrawingView _view;
        public CEventsTreeViewAdapter(NDrawingView drawingView)
        {
            _view = drawingView;
        }

        public void UpdateDiagram(IObject selectedObject)
        {
            _view.BeginInit();
            _view.GlobalVisibility.ShowPorts = false;
            _view.Grid.Visible = false;
            _view.HorizontalRuler.Visible = false;
            _view.VerticalRuler.Visible = false;
            _view.Document.BeginInit();
            // Old shapes are removed on every call, so each update rebuilds the diagram from
            // scratch. When there is no incident, the view is left empty.
            _view.Document.ActiveLayer.RemoveAllChildren();

            _view.Document.BackgroundStyle.FrameStyle.Visible = false;
            _view.Document.Style.FillStyle = new NColorFillStyle(Color.FromArgb(251, 203, 156));
            _view.Document.Style.ShadowStyle.Type = ShadowType.GaussianBlur;
            _view.Document.Style.ShadowStyle.Offset = new NPointL(5L, 5L);
            _view.Document.ShadowsZOrder = ShadowsZOrder.BehindDocument;

            // The incident becomes the root of the layout. The original selection is passed
            // separately so that its path from the root can be highlighted.
            var incident = selectedObject.getObjectCast<IIncident>();
            if (incident != null)
            {
                var lay = new CVerticalLayout(_view.Document, incident, selectedObject);
                lay.Draw();
            }
            _view.Document.EndInit();
            _view.EndInit();
        }
    }
}

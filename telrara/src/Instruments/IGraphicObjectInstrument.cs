/*
 * Contract for instruments that receive key and mouse input with 3D locations, draw an overlay and
 * can be cancelled. Instruments report selection changes through OnSelectInstrument and ask their
 * host for the currently selected instrument through GetSelectedInstrumentEvent.
 */
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace telrara.Instruments
{
    /// <summary>
    /// The flag is true when the instrument is being selected and false when it is being released.
    /// </summary>
    public delegate void SelectInstrumentHandler(IGraphicObjectInstrument instrument, bool select);
    public delegate IGraphicObjectInstrument GetSelectedInstrumentHandler();
    public interface IGraphicObjectInstrument
    {
        event SelectInstrumentHandler OnSelectInstrument;
        event GetSelectedInstrumentHandler GetSelectedInstrumentEvent;
        void Cancel();

        void OnKeyUp(KeyEventArgs e);
        void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation);
        void OnDoubleClick(MouseButton button, Point3D mouseLocaton);
        void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation);
        void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation);
        void DrawOverlay(Point3D mouseLocation);
        bool IsDefaultInstrument { get; }
        bool IsClickSelectionAppend { get; set; }
    }
}

/*
 * Contract for interactive viewport tools. The host passes key and mouse events to the tool
 * together with the cursor's 3D location, asks it to draw an overlay, and can cancel it.
 */
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Geometry;

namespace zennoren.Instruments
{
  /// <summary>
  /// Signature for announcing that an instrument is selected (true) or deselected (false).
  /// </summary>
  public delegate void SelectInstrumentHandler(IGraphicObjectInstrument instrument, bool select);
  /// <summary>
  /// Lets a tool ask which instrument is currently selected.
  /// </summary>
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

/*
 * Base for object-creating instruments that take mouse input with 3D locations and tie their state
 * to a linked toggle button and to subscribers of OnSelectInstrument. select announces the
 * instrument to subscribers, then keeps it only if findParent returns a parent; otherwise it
 * announces deselection again. Activate checks the button, sets the IsRiskVisible setting to false
 * and asks for an object tree update. Escape cancels, which unchecks the button and notifies
 * subscribers, and then asks for a redraw. The mouse-down, move and double-click handlers do
 * nothing here, while OnMouseUp and DrawOverlay come from subclasses.
 */
using telrara.Buses;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace telrara.Instruments
{
    public abstract class CGraphicCreateObjectInstrument : CCreateObjectInstrument, IGraphicCreateObjectInstrument
    {
        public abstract void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation);

        public event SelectInstrumentHandler OnSelectInstrument;
        public event GetSelectedInstrumentHandler GetSelectedInstrumentEvent;
        public bool IsClickSelectionAppend { get; set; }

        public override void select()
        {
            if (OnSelectInstrument != null)
            {
                OnSelectInstrument.Invoke(this, true);
                // With a subscriber but no parent, the instrument is deselected at once and
                // Activate never runs. With no subscriber, the parent check is skipped entirely.
                if (this.findParent() == null)
                {

                    OnSelectInstrument.Invoke(this, false);
                    return;
                }

            }
            Activate();
        }

        protected virtual void Activate()
        {

            ToggleButton tbutton = _linkedButton as ToggleButton;
            if (tbutton != null)
                tbutton.IsChecked = true;
            ConfigBus.setParameter("IsRiskVisible", false);
            telrara.Buses.MessageBus.sendMessage(MessageType.UpdateObjectTree, null);
        }

        /// <summary>
        /// Raises OnSelectInstrument only when it has a subscriber, as select does.
        /// </summary>
        protected virtual void Deactivate()
        {
            ToggleButton tbutton = _linkedButton as ToggleButton;
            if (tbutton != null)
                tbutton.IsChecked = false;
            if (OnSelectInstrument != null)
                OnSelectInstrument(this , false);
        }

        public bool IsDefaultInstrument { get { return false; } }
        public virtual void Cancel()
        {
            Deactivate();
        }

        
        public virtual void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel();
                // Marked handled so that whoever routed the key event stops processing it.
                e.Handled = true;
                MessageBus.sendMessage(MessageType.Redraw, null);
            }
        }
        
        public virtual void OnDoubleClick(MouseButton button, Point3D mouseLocaton)
        {
        }
        
        public virtual void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
        {

        }

        public virtual void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
        {
        }

        public abstract void DrawOverlay(Point3D mouseLocation);

        protected IGraphicObjectInstrument GetSelectedGraphicInstrument()
        {

            // Without a subscriber there is no host to ask, so null is returned.
            if(GetSelectedInstrumentEvent!=null)
                return GetSelectedInstrumentEvent();
            return null;
        }

        protected CGraphicCreateObjectInstrument()
            : base()
        {
        }
    }
}

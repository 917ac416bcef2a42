/*
 * Routes viewport keyboard and mouse events to one graphic instrument at a time. After activation
 * it collects the instruments implementing IGraphicObjectInstrument, listens to their selection
 * requests and tracks the selected one. It falls back to the default instrument on deselection or
 * when progress ends. Each event finds its target through GetCurrentInstrument, where holding the
 * left button with Shift or Alt temporarily overrides the selection with the translation or
 * rotation instrument.
 */
using telrara.Buses;
using telrara.Helpers;
using telrara.Instruments;
using devDept.Geometry;
using zennoren.Instruments;
using System.Collections.Generic;
using System.Windows.Input;

namespace zennoren
{
    public class CZennoRenInstrumentController : telrara.Instruments.CInstrumentController
    {
        private IGraphicObjectInstrument _selected_instrument = null;
        private List<IGraphicObjectInstrument> _graphic_instruments = new List<IGraphicObjectInstrument>();
        private bool _lock_OnSelectInstrument = false;
        /// <summary>
        /// Static, so a default found once is shared by every controller instance and is never
        /// searched for again.
        /// </summary>
        private static IGraphicObjectInstrument instrument_DefaultInstrument = null;

        public override void initialize()
        {
            base.initialize();
            // Whenever a progress operation ends, the default instrument is reselected and the
            // others are cancelled.
            MessageBus.subscribeToMessage(MessageDefinitions.EndProgress,
                (obj) => GraphicInstrument_OnSelectInstrument(GetDefaultInstrument(), true));
        }

        private void SelectInstrument(IGraphicObjectInstrument instrument, bool select)
        {

        }


        private IGraphicObjectInstrument GetDefaultInstrument()
        {
            // When no instrument is marked default, null is returned and the search repeats on the
            // next call.
            if (instrument_DefaultInstrument == null)
            {
                foreach (IGraphicObjectInstrument instrument in _graphic_instruments)
                    if (instrument.IsDefaultInstrument)
                    {
                        instrument_DefaultInstrument = instrument;
                        return instrument;
                    }
            }
            return instrument_DefaultInstrument;

        }
        protected override void afteractivateInstruments()
        {
            int defaultinstrument = 0;
            base.afteractivateInstruments();
            foreach (var instrument in _instruments)
            {
                IGraphicObjectInstrument graphic_instrument = instrument as IGraphicObjectInstrument;
                if (graphic_instrument != null)
                {
                    _graphic_instruments.Add(graphic_instrument);
                    if (graphic_instrument.IsDefaultInstrument)
                        defaultinstrument++;
                    // Instruments request selection changes through this event and read the
                    // current selection back through GetSelectedInstrumentEvent.
                    graphic_instrument.OnSelectInstrument += new SelectInstrumentHandler(GraphicInstrument_OnSelectInstrument);
                    graphic_instrument.GetSelectedInstrumentEvent += () => _selected_instrument;
                }
            }
            // Set before the first refresh, whose castToParent calls read the selected instrument.
            _selected_instrument = GetDefaultInstrument();
        }

        private void GraphicInstrument_OnSelectInstrument(IGraphicObjectInstrument instrument, bool select)
        {
            // Nested calls, such as any raised while other instruments are being cancelled, return
            // at once while the flag is set.
            if (_lock_OnSelectInstrument)
                return;
            _lock_OnSelectInstrument = true;
            // Selecting one instrument cancels every other one; a deselection makes the default
            // instrument selected again.
            if (select)
            {
                foreach (IGraphicObjectInstrument graphic_instrument in _graphic_instruments)
                {
                    if (select && instrument == graphic_instrument)
                        continue;
                    else
                    {
                        graphic_instrument.Cancel();
                    }
                }
                _selected_instrument = instrument;
            }
            else
                _selected_instrument = GetDefaultInstrument();

            _lock_OnSelectInstrument = false;
            // Cursors are refreshed after the lock is released, on every collected instrument that
            // is also an IInstrument.
            foreach (IGraphicObjectInstrument instr in _graphic_instruments)
            {
                var ins = instr as IInstrument;
                if (ins == null)
                    continue;
                ins.onCursorChanged();
            }
        }

        public void OnKeyUp(KeyEventArgs e)
        {
            // Only Ctrl or none is passed as the released key, while GetCurrentInstrument matches
            // only Shift and Alt, so the hot-key choice here rests on the live modifier state.
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument(System.Windows.Forms.Control.MouseButtons, (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) ? System.Windows.Forms.Keys.Control : System.Windows.Forms.Keys.None);

            if (current_intrument != null)
                current_intrument.OnKeyUp(e);
        }

        public void OnMouseUp(MouseEventArgs mouseEvent, MouseButton ChangedButton, Point3D mouseLocaton)
        {
            // The changed button is passed explicitly because, after release, it is no longer
            // reported as held. For example, a released left button with Shift resolves to the
            // translation instrument.
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument((ChangedButton == MouseButton.Left) ? System.Windows.Forms.MouseButtons.Left : System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Control.ModifierKeys);

            if (current_intrument != null)
                current_intrument.OnMouseUp(mouseEvent, ChangedButton, mouseLocaton);
        }

        public void OnDoubleClick(MouseButton button, Point3D mouseLocaton)
        {
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument(System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Keys.None);
            if (current_intrument != null)
                current_intrument.OnDoubleClick(button, mouseLocaton);
        }

        public void OnMouseDown(MouseEventArgs mouseEvent, MouseButton ChangedButton, Point3D mouseLocaton)
        {
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument(System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Keys.None);

            // When a hot-key instrument overrides a selected non-default tool, that tool is
            // cancelled and the default restored before the event is passed on. For example, this
            // happens on a Shift+left press while another tool is selected.
            if (_selected_instrument != current_intrument && !IsDefaultInstrumentSelected())
            {
                _selected_instrument.Cancel();
                GraphicInstrument_OnSelectInstrument(_selected_instrument, false);
            }

            if (current_intrument != null)
                current_intrument.OnMouseDown(mouseEvent, ChangedButton, mouseLocaton);
        }

        public void OnMouseMove(MouseEventArgs mouseEvent, Point3D mouseLocaton)
        {
            if (!ThreadHelper.IsMainThread())
            {
                // Calls from other threads are marshalled to the main thread and wait for it to
                // finish.
                ThreadHelper.RunInMainThreadWait(() => OnMouseMove(mouseEvent, mouseLocaton));
                return;
            }
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument(System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Keys.None);
            if (current_intrument != null)
            {
                current_intrument.OnMouseMove(mouseEvent, mouseLocaton);
            }
        }

        public void OnDrawOverlay(Point3D mouseLocaton)
        {
            IGraphicObjectInstrument current_intrument = GetCurrentInstrument(System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Keys.None);
            if (current_intrument != null)
                current_intrument.DrawOverlay(mouseLocaton);
        }

        public bool IsDefaultInstrumentSelected()
        {
            bool value = false;
            if (_selected_instrument != null)
                value = _selected_instrument.IsDefaultInstrument;
            return value;
        }

        private Dictionary<string, IGraphicObjectInstrument> _cache_hot_key_instruments = new Dictionary<string, IGraphicObjectInstrument>();
        /// <summary>
        /// Resolves the instrument for the current input. With the left button held or given in
        /// upMouse, exactly Shift picks the type named CTranslationInstrument and exactly Alt the
        /// one named CRotationInstrument; any other combination returns the selected instrument.
        /// </summary>
        private IGraphicObjectInstrument GetCurrentInstrument(System.Windows.Forms.MouseButtons upMouse = System.Windows.Forms.MouseButtons.None, System.Windows.Forms.Keys upKey = System.Windows.Forms.Keys.None)
        {
            bool is_click_append = false;
            IGraphicObjectInstrument currentInstrument = _selected_instrument;
            if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Left || upMouse == System.Windows.Forms.MouseButtons.Left)
            {
                // The cache key becomes "Left+Shift" or "Left+Alt"; with no modifier it stays
                // "Left+" and is never cached, because no name is set.
                string key = System.Windows.Forms.MouseButtons.Left.ToString()+"+";
                string name = null;
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift || upKey == System.Windows.Forms.Keys.Shift)
                {
                    key += System.Windows.Forms.Keys.Shift.ToString();
                    name = "CTranslationInstrument";
                }
                else if(System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Alt || upKey == System.Windows.Forms.Keys.Alt)
                {
                    key += System.Windows.Forms.Keys.Alt.ToString();
                    name = "CRotationInstrument";
                    is_click_append = true;
                }
                // A cache hit clears name, so the type search below is skipped.
                if (_cache_hot_key_instruments.ContainsKey(key))
                {
                    currentInstrument = _cache_hot_key_instruments[key];
                    name = null;
                }
                if (!string.IsNullOrEmpty(name))
                {
                    foreach (IGraphicObjectInstrument instrument in _graphic_instruments)
                    {
                        // Matching is by type name alone; if no instrument has that name, nothing
                        // is cached and the search repeats on the next call.
                        if (instrument.GetType().Name == name)
                        {
                            _cache_hot_key_instruments.Add(key, instrument);
                            currentInstrument = instrument;
                            break;
                        }
                    }
                }
            }
            // Click-append is set true only for the Alt combination and is reset to false on the
            // returned instrument in every other case.
            if (currentInstrument != null)
                currentInstrument.IsClickSelectionAppend = is_click_append;
            return currentInstrument;
        }
    }
}

/*
 * Binds a slider and a text box to the "SparseArrayTransparency" configuration parameter.
 * linkWithControl keeps the controls it receives by their type and hooks their events. Slider
 * moves and Enter in the text box both go through SetTransparency. That method clamps the value to
 * a whole number from 0 to 100 and shows it in both controls. Only when the value differs from the
 * stored one does it write the parameter and send a message to regenerate the field points.
 * update, which also runs on cursor change, re-applies the stored value on the slider's UI thread.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Views;
using devDept.Eyeshot;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace zennoren.Views
{
    public class CTransparencySparseArrayView : CCursorView
    {
        protected Border _transparency_block;
        protected Slider _slider;
        protected TextBox _text_box;
        protected devDept.Eyeshot.Model _viewport;
        private bool _bTransparencyStart;
        //Ограничение частоты отсылки сообщения, чтобы дальше программа работала без тормозов, а перерисовка была. С одной отправкой сообщений при движении
        //слайдера всегда будут тормоза либо вообще ничего не будет перерисовываться.
        private DateTime _lastDataTime_SetTransparency = DateTime.Now;

        public override void initialize()
        {
            base.initialize();
            addComponentName("borderTransparency");
            addComponentName("sliderTransparency");
            addComponentName("tbTransparencyValue");
            addComponentName("viewportLayout1");
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// Border, Slider and TextBox are matched in one else-if chain. The Eyeshot Model check is
        /// separate.
        /// </summary>
        public override void linkWithControl(object control)
        {
            if (control is Border)
                _transparency_block = control as Border;
            else
                if (control is Slider)
            {
                _slider = control as Slider;
                _slider.ValueChanged += SliderValueChanged;
                // The drag events of the slider's inner Thumb are routed, so AddHandler catches
                // them. They set and clear the flag that throttles ValueChanged.
                _slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(SliderDragStarted));
                _slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(SliderDragCompleted));
            }
            else
                    if (control is TextBox)
            {
                _text_box = control as TextBox;
                _text_box.KeyDown += TextBoxKeyDown;
            }
            if (control is devDept.Eyeshot.Model)
            {
                _viewport = control as devDept.Eyeshot.Model;
            }

        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return acts. The text before the first '%' (or the whole text when there is
            // none) is trimmed and parsed, so "45 %" gives 45. If parsing fails, update() restores
            // the stored value, which discards the entry.
            if (e.Key == Key.Return)
            {
                int index = _text_box.Text.IndexOf('%');
                if (index < 0)
                    index = _text_box.Text.Length;
                double newValue;
                if (CCommonFunctions.TryStrToDouble(_text_box.Text.Substring(0, index).Trim(), out newValue))
                    SetTransparency(newValue);
                else
                    update();
            }
        }

        private void SetTransparency(double v)
        {
            // Truncates first and then clamps: 57.8 becomes 57, -3 becomes 0 and 140 becomes 100.
            v = Math.Min(Math.Max(Math.Truncate(v), 0.0d), 100.0d);
            // A value within 0.01 of the stored one counts as unchanged. The controls are still
            // refreshed, but nothing is stored or sent, so update() feeding the stored value back
            // here sends no message. Setting _slider.Value below can raise SliderValueChanged,
            // which may re-enter this method.
            bool oldRecoloringAll = (Math.Abs(GetSparseArrayTransparency() -
                                              v) < 0.01);
            _text_box.Text = v.ToString() + "%";
            _slider.Value = v;
            if (oldRecoloringAll == false)
            {
                ConfigBus.setParameter("SparseArrayTransparency", v);
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_REGEN_FIELDPOINTS, null);
            }
        }

        private void SliderDragStarted(object sender, DragStartedEventArgs e)
        {
            _bTransparencyStart = true;
        }

        private void SliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _bTransparencyStart = false;
            // Applying the slider value on release stores the final position even if the throttle
            // skipped the last change during the drag.
            SetTransparency(_slider.Value);
        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _text_box.Text = Math.Truncate(e.NewValue).ToString() + "%";
            // The text box always follows the slider. Outside a drag every change is applied.
            // During a drag, a change is applied only when more than 200 ms have passed since the
            // last applied one. For changes at 0, 120 and 250 ms after an idle period, the ones at
            // 0 and 250 are applied.
            if ((!_bTransparencyStart) || ((DateTime.Now - _lastDataTime_SetTransparency).TotalMilliseconds > 200))
            {
                SetTransparency(e.NewValue);
                _lastDataTime_SetTransparency = DateTime.Now;
            }
        }

        private double
            GetSparseArrayTransparency()
        {
            return ConfigBus.getParameter("SparseArrayTransparency", 90.0d);
        }

        public override void onCursorChanged()
        {
            update();
        }

        /// <summary> Shows the stored transparency on the slider and in the text box. </summary>
        public override void update()
        {
            // Does nothing until both the slider and the text box are linked.
            if (_slider == null || _text_box == null)
                return;
            // WPF controls may only be touched from their own thread, so a call from another
            // thread is re-queued on the slider's dispatcher.
            if (!_slider.Dispatcher.CheckAccess())
            {
                _slider.Dispatcher.BeginInvoke(new Action(update));
                return;
            }
            SetTransparency(GetSparseArrayTransparency());
        }
    }
}

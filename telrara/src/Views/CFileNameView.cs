/*
 * Puts the project file name from ParameterBus into whichever text block or content control is
 * linked. It rewrites the name when the control is linked and after each project load or save
 * message, and always writes on the control's own dispatcher thread.
 */
using System;
using System.Windows.Controls;
using telrara.Buses;

namespace telrara.Views
{
    /// <summary>
    /// Shows the project's file name (ParameterBus "ProjectFileName") in the linked text block or
    /// content control "tbProjectFileName"; refreshed when a project is opened, started or saved.
    /// </summary>
    public class CFileNameView : CCursorView
    {
        protected TextBlock _textBlock;
        protected ContentControl _contentControl;

        public override void initialize()
        {
            base.initialize();
            addComponentName("tbProjectFileName");
            MessageBus.subscribeToMessage(MessageDefinitions.ProjectLoaded, _ => update());
            MessageBus.subscribeToMessage(MessageDefinitions.ProjectSaved, _ => update());
        }

        public override void linkWithControl(object control)
        {
            // A text block takes priority. A control of any other type leaves both fields
            // unchanged, and update still runs.
            if (control is TextBlock textBlock)
                _textBlock = textBlock;
            else if (control is ContentControl contentControl)
                _contentControl = contentControl;
            update();
        }

        public override void onCursorChanged()
        {
        }

        public override void update()
        {
            // The text block is preferred for the thread check. With neither control linked there
            // is nothing to write.
            var target = (System.Windows.Threading.DispatcherObject)_textBlock ?? _contentControl;
            if (target == null)
                return;
            // Bus messages can arrive on another thread, so the call re-queues itself on the UI
            // dispatcher and returns.
            if (!target.Dispatcher.CheckAccess())
            {
                target.Dispatcher.BeginInvoke(new Action(update));
                return;
            }
            // With no parameter set, the controls show an empty string.
            var fileName = ParameterBus.getParameter("ProjectFileName", string.Empty);
            if (_textBlock != null)
                _textBlock.Text = fileName;
            if (_contentControl != null)
                _contentControl.Content = fileName;
        }
    }
}

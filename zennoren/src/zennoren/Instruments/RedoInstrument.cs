/*
 * Redo command: select sends a REDO query and then refreshes the enabled state. That state comes
 * from asking for the redo command names; an empty list, which is also used when none is returned,
 * disables the button and makes castToParent give null.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using System.Collections.Generic;
using telrara.Executors;
using System.Windows;
using telrara.Properties;
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class RedoInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnRedo");
            addComponentName("mnuRedo");
            setToolTip("Redo");
            setHotKeyToolTip("Ctrl+R");
            setCheckCursor(true);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            MessageBus.sendQuery(new CQuery((int)telrara.Data.CQueryType.REDO));
            // Refreshing right after the redo disables the button once the last redoable step has
            // been used.
            UpdateState();
        }
        protected override IObject castToParent(IObject obj)
        {
            return GetIsEnabled()
                ? obj
                : null;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            setEnabled(GetIsEnabled());
        }

        private bool GetIsEnabled()
        {
            bool isEnabled = true;
            CQuery query = new CQuery((int)telrara.Data.CQueryType.GET_REDO_COMMAND_NAMES);
            MessageBus.sendQuery(query);
            // A missing List parameter falls back to an empty list, which counts as nothing to
            // redo.
            var tmp = query.getParameter("List", new List<string>());
            if (tmp.Count == 0)
                isEnabled = false;
            return isEnabled;
        }
    }
}

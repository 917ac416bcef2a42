/*
 * Undo command: select sends an UNDO query, then UpdateState enables or disables the button based
 * on the undo command names the bus reports. An empty list disables it and makes castToParent
 * return null instead of the passed object.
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
    public class UndoInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnUndo");
            addComponentName("mnuUndo");
            setToolTip("Undo");
            setHotKeyToolTip("Ctrl+Z");
            setCheckCursor(true);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            MessageBus.sendQuery(new CQuery((int)telrara.Data.CQueryType.UNDO));
			// Updating here greys out the button as soon as the undo history runs empty.
			UpdateState();
		}
        protected override IObject castToParent(IObject obj)
        {
            return GetIsEnabled()
                ? obj
                : null;
        }

        private bool GetIsEnabled()
        {
            bool isEnabled = true;
            CQuery query = new CQuery((int)telrara.Data.CQueryType.GET_UNDO_COMMAND_NAMES);
            MessageBus.sendQuery(query);
            // A missing List parameter falls back to an empty list, which counts as nothing to
            // undo.
            var list = query.getParameter("List", new List<string>());
            if (list.Count == 0)
                isEnabled = false;
            return isEnabled;
        }

        public override void UpdateState()
        {
            base.UpdateState();
            setEnabled(GetIsEnabled());
        }
    }
}

/*
 * Starts a new project after the user has dealt with unsaved changes. select sends
 * CHECK_AND_SAVE_CHANGES first: a cancel stops, a pending save sets _isSelectAfterProjectSave and
 * defers the work to the ProjectSaved handler, and otherwise the new-project sequence runs at
 * once.
 */
using zennoren.BaseClasses;
using telrara.Buses;

namespace zennoren.Instruments
{
    public class NewProjectInstrument : telrara.Instruments.CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnNewProject");
            addComponentName("mnuNewProject");
            setToolTip("New");
            setHotKeyToolTip("Ctrl+N");

            // The subscription stays for the instrument's life; the flag limits it to saves
            // requested here.
            MessageBus.subscribeToMessage(MessageDefinitions.ProjectSaved, onProjectSaveFinished);
        }
        
        private bool _isSelectAfterProjectSave = false;
        
        public override bool isCreatable() 
        {
            return true;
        }        
        
        public override void select()
        {
            base.select();

            var switchQuery = new telrara.Executors.CQuery((int)telrara.Data.CQueryType.CHECK_AND_SAVE_CHANGES);
            MessageBus.sendQuery(switchQuery);

            if (switchQuery.getParameter<bool>("IsOperationCancelled", false))
            {
                return;
            }

            // The save is still running, so the new project waits for the ProjectSaved message.
            if (switchQuery.getParameter<bool>("WaitSaveFinished", false))
            {
                _isSelectAfterProjectSave = true;
                
                return;
            }

            // The same steps run in onProjectSaveFinished, so changes belong in both: the
            // NEW_PROJECT query, UPDATE_LAYERS and NEW_PROJECT messages, grid on, map shown, model
            // marked changed.
            MessageBus.sendQuery((int)telrara.Data.CQueryType.NEW_PROJECT);

            MessageBus.sendMessage((int)telrara.Data.CQueryType.UPDATE_LAYERS);

            MessageBus.sendMessage((int)telrara.Data.CQueryType.NEW_PROJECT);

            ConfigBus.setParameter("GridShow", true);

            MessageBus.sendMessage((int)telrara.Data.CQueryType.SHOW_MAP);

            MessageBus.sendMessage(MessageDefinitions.ModelChanged);
        }

        private void onProjectSaveFinished(object arg)
        {
            if (_isSelectAfterProjectSave)
            {
                // Cleared first so later saves do not start another project; this path sends
                // NEW_PROJECT through sendQueryInMainThread.
                _isSelectAfterProjectSave = false;

                MessageBus.sendQueryInMainThread(new telrara.Executors.CQuery((int)telrara.Data.CQueryType.NEW_PROJECT));

                MessageBus.sendMessage((int)telrara.Data.CQueryType.UPDATE_LAYERS);

                MessageBus.sendMessage((int)telrara.Data.CQueryType.NEW_PROJECT);

                ConfigBus.setParameter("GridShow", true);

                MessageBus.sendMessage((int)telrara.Data.CQueryType.SHOW_MAP);

                MessageBus.sendMessage(MessageDefinitions.ModelChanged);
            }
        }
    }
}

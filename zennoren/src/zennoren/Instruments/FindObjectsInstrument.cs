/*
 * Opens a modal search dialog over the current model, limited to substance objects, fuel stations,
 * zones, results and people groups. Choosing an object in the dialog sends a FOCUS_OBJECT query
 * over the message bus.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Controls.Dialogs;
using System.Windows;
using zennoren.Objects;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.People;

namespace zennoren.Instruments
{
    /// <summary>
    /// Поиск и выбор компонентов объекта
    /// </summary>
    public class FindObjectsInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();

            addComponentName("btnFindObjects");

            addComponentName("mnuFindObjects");

            setToolTip("Find");

            setHotKeyToolTip("Ctrl+F");

            setCheckCursor(false);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();

            ShowFindObjectsDialog();
        }

        protected void ShowFindObjectsDialog()
        {
            // The dialog is owned by the main window taken from ParameterBus, so it stays on top
            // of that window.
            var _findObjectsWindow = new FindObjectsDialog(_model)
            {
                Owner = ParameterBus.getParameter<Window>("MainWindow"),
                Filter = obj => obj is IObjectWithSubstance || obj is IFuelStation || obj is IZone || obj is IResult || obj is IPeopleGroup,
                SelectObjectAction = obj => MessageBus.sendQuery(
                    (int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", obj)
            };

            // ShowDialog blocks until the search window closes.
            _findObjectsWindow.ShowDialog();
        }
    }
}

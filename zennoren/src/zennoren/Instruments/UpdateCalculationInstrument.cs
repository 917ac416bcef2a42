/*
 * Full recalculation command; it follows the same flow as the fast one but sets CalculationFast to
 * false. Under a locked cursor the first factory is cleared and, when it auto-updates event trees,
 * its enabled substance objects get standard event trees behind a progress dialog, with an option
 * to spare those whose initiating-event frequencies were changed. A not-supported error shows a
 * message, focuses the offending objects and ends the run; otherwise UPDATE_CALCULATION is queried
 * only after the model check passes.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Executors;
using zennoren.BaseClasses;
using System.Windows;
using zennoren.Controls;
using zennoren.Objects;
using System.Linq;
using System;
using zennoren.Controls.Dialogs;
using telrara.Properties;

namespace zennoren.Instruments
{
    public class UpdateCalculationInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUpdateCalculation");
			addComponentName("btnUpdateCalculation");
            setToolTip("UpdateCalculation");
            setHotKeyToolTip("F6");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.HIDE_ALL_OBJECTS_DESCRIPTIONS);

            // The cursor lock is released at the end of this using block, before the model check.
            using (var cursorLock = telrara.Helpers.CLockCursor.Lock(_model.Cursor))
            {
                IFactory position = _model.getFirstObject<IFactory>();
                if (position != null)
                {
                    position.Clear();
                    if (position.IsAutoUpdateEventsTree)
                    {
                        Exception exc = null;

                        // Deferred query: Any, Count and foreach each re-run it over the factory's
                        // children.
                        var apparates = _model.getFirstObject<IFactory>()?
                            .GetAllChildsCast<IObjectWithSubstance>()
                            .Where(a => a.IsEnabled);

                        if(apparates != null && apparates.Any())
                        { 
                            var apparatesWithEventsFrequenciesCorrected = apparates.Where(a => a.IsIncidentsQrateModified);
                            if(apparatesWithEventsFrequenciesCorrected.Any())
                            {
                                // Answering No drops the listed objects with non-standard
                                // initiating-event frequencies from the rebuild; Yes keeps them in
                                // it.
                                if(MessageBox.Show("У приведенных ниже аппаратов установлены нетиповые частоты инициирующих событий.\n" +
                                                   "Установить типовые?\n\n" +
                                                   string.Join(", ", apparatesWithEventsFrequenciesCorrected.Select(a => a.getName())),
                                                   "Проверка модели", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    apparates = apparates.Except(apparatesWithEventsFrequenciesCorrected);
                            }

                            try
                            {
                                exc = null;
                                // Count is taken before the callback runs and sets the progress
                                // total; each processed object advances it by one.
                                ZennoRenProgressDialog.StartProgress("ZennoRen", Resources.AddingStandardEventsTree, apparates.Count(), false, false, _model, () =>
                                {
                                    try
                                    {
                                        foreach (var apparate in apparates)
                                        {
                                            apparate.SetStandardEventsTree();
                                            ZennoRenProgressDialog.IncProgress(1);
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        // Exceptions are captured because they arise inside the
                                        // callback and must reach the catch below through the
                                        // rethrow.
                                        exc = exception;
                                    }
                                    finally
                                    {
                                        ZennoRenProgressDialog.CloseDialog();
                                    }
                                });
                                if (exc != null)
                                    throw exc;

                                // Sent only when every tree was rebuilt without an exception.
                                MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                            }
                            catch (BaseClasses.ZennoRenNotSupportedException ex)
                            {
                                MessageBox.Show(ex.Message, "ZennoRen", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                                // Posted asynchronously so that the focus query runs after the
                                // message box and this handler have finished.
                                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", ex.FaultObjects);
                                });
                                return;
                            }
                        }
                    }
                }
            }

            CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_MODEL_CORRECT);
            MessageBus.sendQuery(query);
            // No IsModelCorrect answer reads as false, so nothing is calculated.
            if (!query.getParameter("IsModelCorrect", false))
                return;

            using (var cursorLock = telrara.Helpers.CLockCursor.Lock(_model.Cursor))
            {
                // False selects the full calculation for the UPDATE_CALCULATION query that
                // follows.
                ParameterBus.setParameter("CalculationFast", false);
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.UPDATE_CALCULATION);
            }
        }
    }
}

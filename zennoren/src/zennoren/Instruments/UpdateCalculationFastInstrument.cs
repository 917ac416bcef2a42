/*
 * Fast recalculation command. Under a locked cursor it clears the first factory and, when that
 * factory auto-updates event trees, rebuilds standard event trees for its enabled substance
 * objects behind a progress dialog, optionally leaving out those with modified initiating-event
 * frequencies. A not-supported error during that step shows a message, focuses the faulty objects
 * and stops. Otherwise the model check must pass before UPDATE_CALCULATION is queried with
 * CalculationFast set to true.
 */
using System;
using System.Linq;
using System.Windows;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Model;
using telrara.Properties;
using zennoren.BaseClasses;
using zennoren.Controls;
using zennoren.Objects;
using zennoren.Controls.Dialogs;

namespace zennoren.Instruments
{
    public class UpdateCalculationFastInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUpdateCalculationFast");
			addComponentName("btnUpdateCalculationFast");
            setToolTip("UpdateCalculationFastToolTip");
            setHotKeyToolTip("F5");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();
            // Descriptions are hidden before any work, even if the run stops early.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.HIDE_ALL_OBJECTS_DESCRIPTIONS);

            using (var cursorLock = telrara.Helpers.CLockCursor.Lock(_model.Cursor))
            {
                var position = _model.getFirstObject<IFactory>();
                if (position != null)
                {
                    // Clear runs whenever a factory exists, whether or not event trees are
                    // rebuilt.
                    position.Clear();
                    if (position.IsAutoUpdateEventsTree)
                    {
                        Exception exc = null;

                        // apparates is a deferred query that Any, Count and foreach below each
                        // re-evaluate, so the IsEnabled filter applies at each enumeration.
                        var apparates = _model.getFirstObject<IFactory>()?
                            .GetAllChildsCast<IObjectWithSubstance>()
                            .Where(a => a.IsEnabled);

                        if(apparates != null && apparates.Any())
                        { 
                            var apparatesWithEventsFrequenciesCorrected = apparates.Where(a => a.IsIncidentsQrateModified);
                            if(apparatesWithEventsFrequenciesCorrected.Any())
                            {
                                // The box lists objects with non-standard initiating-event
                                // frequencies and asks whether to set standard ones; No removes
                                // them, so for example enabled A, B and C with B modified leaves A
                                // and C and a progress total of 2.
                                if(MessageBox.Show("У приведенных ниже аппаратов установлены нетиповые частоты инициирующих событий.\n" +
                                                   "Установить типовые?\n\n" +
                                                   string.Join(", ", apparatesWithEventsFrequenciesCorrected.Select(a => a.getName())),
                                                   "Проверка модели", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    apparates = apparates.Except(apparatesWithEventsFrequenciesCorrected);
                            }

                            try
                            {
                                exc = null;
                                // The work runs inside the progress callback, so an exception is
                                // stored in exc there, and the dialog is closed in finally either
                                // way.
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
                                        exc = exception;
                                    }
                                    finally
                                    {
                                        ZennoRenProgressDialog.CloseDialog();
                                    }
                                });
                                // Rethrowing on this side lets the ZennoRenNotSupportedException
                                // handler below catch it; other exception types leave select.
                                if (exc != null)
                                    throw exc;

                                // Sent only after every selected object got its tree without an
                                // exception.
                                MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
                            }
                            catch (BaseClasses.ZennoRenNotSupportedException ex)
                            {
                                MessageBox.Show(ex.Message, "ZennoRen", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                                // Focusing the faulty objects is posted to the dispatcher, so it
                                // runs after this handler unwinds.
                                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", ex.FaultObjects);
                                });
                                // Returning here skips the model check and the calculation.
                                return;
                            }
                        }
                    }
                }
            }

            CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_MODEL_CORRECT);
            MessageBus.sendQuery(query);
            // A missing IsModelCorrect parameter counts as false and stops the run.
            if (!query.getParameter("IsModelCorrect", false))
                return;

            using (var cursorLock = telrara.Helpers.CLockCursor.Lock(_model.Cursor))
            {
                // The flag is set before the query; the full calculation instrument sets it to
                // false instead.
                ParameterBus.setParameter("CalculationFast", true);
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.UPDATE_CALCULATION);
            }
        }
    }
}

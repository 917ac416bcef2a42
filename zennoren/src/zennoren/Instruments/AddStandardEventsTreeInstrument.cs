/*
 * Push-button command that applies the standard event tree to every enabled object with a
 * substance in the first factory. It first offers to leave out objects whose initiating-event
 * frequencies were edited by hand, then runs the update under a progress dialog. Unsupported
 * objects are reported and focused. At the end the cursor is restored, the factory is cleared and
 * CALCULATION_FINISHED is sent.
 */
using telrara.Instruments;
using telrara.Model;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Controls.Dialogs;
using zennoren.Objects;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using telrara.Buses;

namespace zennoren.Instruments
{
    internal class AddStandardEventsTreeInstrument : CPushButtonInstrument
    {
        public override bool isCreatable()
        {
            return true;
        }

        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuAddStandardEventsTree");
            addComponentName("btnAddStandardEventsTree");
            setToolTip("AddStandardEventsTree");
            setCheckCursor(false);
        }

        public override void select()
        {
            base.select();
            // When the current object is not itself an object with substance, the one that
            // getObjectCast yields for it is remembered, so the finally block can put the cursor
            // back on it.
            var current_object = getCurrentObject() as IObjectWithSubstance;
            telrara.Objects.IObject last_selected_object = null;
            if (current_object == null)
            {
                var obj = getCurrentObject();
                var obj_with_subst = obj != null ? obj.getObjectCast<IObjectWithSubstance>() : null;
                if (obj_with_subst != null)
                    last_selected_object = obj_with_subst;
            }

            try
            {
                // A deferred query, evaluated again by Any, Count and the foreach, so IsEnabled is
                // read on each pass.
                var apparates = _model.getFirstObject<IFactory>()?.GetAllChildsCast<IObjectWithSubstance>().Where(a => a.IsEnabled);
                if (apparates != null && apparates.Any())
                {
                    var changed_qrate_objects = apparates.Where(a => a.IsIncidentsQrateModified);
                    if (changed_qrate_objects.Any())
                    {
                        // Answering No removes the hand-edited objects from the set; answering Yes
                        // keeps them, so their frequencies are reset as well.
                        if (MessageBox.Show("У приведенных ниже аппаратов установлены нетиповые частоты инициирующих событий." + "\n" +
                                            "Установить типовые?" + "\n\n" + string.Join(", ", changed_qrate_objects.Select(a => a.getName())), "Проверка модели",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            apparates = apparates.Except(changed_qrate_objects);
                    }
                    try
                    {
                        Exception exception = null;
                        // Count gives the progress dialog its total, and the callback closes the
                        // dialog in finally even when it fails.
                        ZennoRenProgressDialog.StartProgress("ZennoRen", telrara.Properties.Resources.AddingStandardEventsTree, apparates.Count(), false, false, _model,
                                                             () =>
                                                             {
                                                                 try
                                                                 {
                                                                     foreach (var apparate in apparates)
                                                                     {
                                                                         apparate.SetStandardEventsTree();
                                                                         ZennoRenProgressDialog.IncProgress(1);
                                                                     }
                                                                 }
                                                                 catch (Exception e)
                                                                 {
                                                                     // The exception is stored instead of escaping the
                                                                     // progress callback, and is rethrown after
                                                                     // StartProgress returns so the catch below can
                                                                     // handle it.
                                                                     exception = e;
                                                                 }
                                                                 finally
                                                                 {
                                                                     ZennoRenProgressDialog.CloseDialog();
                                                                 }
                                                             });
                        if (exception != null)
                            throw exception;
                    }
                    catch (ZennoRenNotSupportedException e)
                    {
                        MessageBox.Show(e.Message, "ZennoRen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Focusing the objects named by the exception is queued on the dispatcher;
                        // exceptions of any other type leave select after the finally block.
                        Application.Current.Dispatcher.InvokeAsync(() => MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", e.FaultObjects));
                    }
                }
            }
            finally
            {
                // This block runs on failure and also when no objects are found.
                if (last_selected_object != null)
                    _model.Cursor.Object = last_selected_object;

                _model?.getFirstObject<IFactory>()?.Clear();
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
            }
        }
    }
}

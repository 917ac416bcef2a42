/*
 * Runs either the full factory calculation or the people-only one on a worker thread behind a
 * cancellable progress dialog, with autosave suppressed while it runs. The cancellation source
 * doubles as a failure flag: a user cancel and every error branch cancel it. A canceled source
 * makes the factory clear its results, while a clean run turns risk display on and redraws the
 * scene. Errors are reported through dialogs and fault objects are focused through a query, and
 * selection-update and model-changed messages follow in every path past the early returns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using telrara.Buses;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using zennoren.Objects.Calculation;
using System.Windows.Forms;
using telrara.Controls.Dialogs;
using telrara.Controls.Dialogs.ParallelProgressDialog;

namespace zennoren.Executors
{
  public class UpdateCalculationExecutor : CExecutor
  {
    public override void initialize()
    {
      base.initialize ();
      
      addOperationCode ( (int)zennoren.Info.ZennoRenQueryCode.UPDATE_CALCULATION );
      addOperationCode ( (int)zennoren.Info.ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY );
    }
    
    public override bool isCreatable()
    {
      return true;
    }
    
    public override async void execute(IQuery query)
    {
      if ( query == null )
        return ;

      IFactory factory = _model.getFirstObject<IFactory> ();
      if ( factory == null )
        return ;
      
      using ( var cts = new CancellationTokenSource () )
      {
        try
        {
          // The autosave disabler is disposed when the switch finishes or throws, so autosave is
          // back in effect before any catch block runs.
          using ( new AutoSaveDisabler ( _model ) )
          {
            switch ( query.OperationCode )
            {
              case (int)zennoren.Info.ZennoRenQueryCode.UPDATE_CALCULATION :
                // Cancel in the dialog cancels the token handed to the calculation, and the dialog
                // is disposed once the awaited task ends, whether it succeeds or throws.
                using ( ParallelProgressDialog.ShowDialog ( Properties.Resources.CalculatingProgress, 
                                                            () => cts.Cancel () ) )
                  await Task.Run ( () => factory.Calculate ( cts.Token ) );
                break;
              case (int)zennoren.Info.ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY :
                // If the factory was never calculated nothing runs and the token stays uncanceled,
                // so the success branch below still runs.
                if ( factory.IsCalculated )
                  using ( ParallelProgressDialog.ShowDialog ( Properties.Resources.CalculatingProgress, 
                                                            () => cts.Cancel () ) )
                    await Task.Run ( () => factory.RecalculatePeople ( cts.Token ) );
                break;
              default :
                // An unregistered code lands in the general catch, which cancels the source and so
                // clears the factory.
                throw new ArgumentException ();
            }
          }
        }
        catch ( ZennoRenNotSupportedException nse )
        {
          cts.Cancel ();

          CDialogRunner.show ( () => System.Windows.Application.Current.Dispatcher.Invoke ( () => { System.Windows.MessageBox.Show ( nse.Message,
                                                                          Resources.CalculationError,
                                                                          MessageBoxButton.OK, 
                                                                          MessageBoxImage.Hand ); } ) );

          MessageBus.sendQuery ( (int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT,
                                 "Object",
                                 nse.FaultObjects );
        }
        catch ( OperationCanceledException ) { /* canceled so noop */ }
        catch ( AggregateException ae ) // when exception generated in called methods
        {
          // Await rethrows a faulted task's own exception, so this branch is reached when the
          // calculation itself throws an AggregateException.
          cts.Cancel ();

          var messages = new HashSet<string> ();
          var faultObjects = new HashSet<IObject> ();
          
          // Nested aggregates are flattened and task cancellations dropped; a message already seen
          // is skipped entirely, and a new one either collects its fault objects or opens a
          // stack-trace dialog.
          ae.Flatten ().InnerExceptions.Where ( e => !(e is TaskCanceledException) ).ToList ().ForEach ( e =>
          {
            if ( messages.Add ( e.Message ) )
              if ( e is ZennoRenNotSupportedException nse )
                foreach ( var o in nse.FaultObjects )
                  faultObjects.Add ( o );
              else
                ErrorMessageDialog.ShowErrorMessageWithStackTrace ( e, Resources.CalculationError );
          } );

          // Numbered headers appear only with two or more distinct messages, and i += 1 makes the
          // first number 1: messages X and Y give header 1, X, a blank line, header 2, Y, while a
          // single message is shown alone.
          var hasMessages = messages.Count > 1;
          var sb = new System.Text.StringBuilder ();
          var i = 0;
          foreach ( var s in messages )
          {
            if ( hasMessages )
              sb.Append ( $"Ошибка №{i += 1}{Environment.NewLine}{s}{Environment.NewLine}{Environment.NewLine}" );
            else
              sb.Append ( s );
          }
          // Empty text means every inner exception was a task cancellation, so neither the dialog
          // nor the focus query follows.
          if ( sb.Length > 0 )
          {
            CDialogRunner.show ( () => {
            var cd = new CCustomScrollingDialog ()
            {
              Message = sb.ToString ()
            };
            cd.addButton ( DialogResult.OK, false , DialogResult.OK.ToString () );
            new Window
            {
              Title = telrara.Properties.Resources.CalculationError ,
              Content = cd ,
              WindowStartupLocation = WindowStartupLocation.CenterScreen ,    
              Owner = ParameterBus.getParameter<Window>("MainWindow"),
              ShowInTaskbar = false,
              Width = 650,
              Height = 500
            }.ShowDialog ();
            } );

            MessageBus.sendQuery ( (int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT,
                                   "Object",
                                   faultObjects );
          }
        }
        catch ( Exception e )
        {
          cts.Cancel ();

          ErrorMessageDialog.ShowErrorMessageWithStackTrace ( e, Resources.CalculationError );
        }
      
        // clear calculation results if calculation was canceled or failed
        if ( cts.IsCancellationRequested )
          factory.Clear ();
        else
        {
          ConfigBus.setParameter ( "IsRiskVisible",
                                   true );
          MessageBus.sendMessage ( MessageDefinitions.RedrawScene );
        }
      }
      
      MessageBus.sendMessage ( (int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY );
      MessageBus.sendMessage ( MessageDefinitions.ModelChanged );
    }
  }
}

/*
 * Detects hydrogen by a case-insensitive match on the gas name and switches it to the ceHydrogen
 * method with psi 0.17. When asked to confirm, it first shows a Yes/No question on the UI thread
 * and changes nothing on No.
 */
using System;
using System.Windows.Threading;
using System.Windows;

namespace zennoren.Objects
{
  public static class ISingleGasExtentions
  {
    public static bool IsHydrogen(
      this ISingleGas singleGas
      )
    {
      return singleGas.Name.ToLower().Contains("водород");
    }

    public static void UpdatePropertiesIfHydrogen(
      this ISingleGas singleGas,
      bool withConfirmDialog
      )
    {
      if (singleGas.IsHydrogen())
      {
        if (singleGas.CalcEfMethod != ECalcEfMethod.ceHydrogen)
        {
          if (withConfirmDialog)
          {
            // MessageBox must run on the UI thread; from another thread the call re-posts itself
            // with BeginInvoke and returns at once, so the change happens later, after the caller
            // has moved on.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
              Application.Current.Dispatcher.BeginInvoke(new Action<ISingleGas, bool>(UpdatePropertiesIfHydrogen), singleGas, withConfirmDialog);
              return;
            }
            var queryCapt =
              $"Установить для вещества \"{singleGas.SubstanceName}\" характеристики по таблице П3.4 как для водорода?";

            var queryResult = MessageBox.Show(
              queryCapt,
              "Изменения в Методике",
              MessageBoxButton.YesNo,
              MessageBoxImage.Question
              );

            // Answering No leaves the substance as it is, and the question is asked again on the
            // next call.
            if (queryResult == MessageBoxResult.No)
              return;
          }

          singleGas.CalcEfMethod = ECalcEfMethod.ceHydrogen;
          singleGas.psi = 0.17;
        }
      }
    }

  }
}

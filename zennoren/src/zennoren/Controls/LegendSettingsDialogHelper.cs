/*
 * Opens a modal dialog to edit one of five legends (fire, explosion, danger, potential risk,
 * personal risk) held in a ConfigBusBuffer, and writes the edited ranges and smoothing flag back
 * only when the user confirms. Each public method passes a private helper the buffer's current
 * ranges, the matching LegendDefaultSettings defaults, the current smoothing flag, whether the
 * smoothing checkbox is shown, and a title. Fire, explosion and danger use LegendSettings, which
 * shows LegendSettingsDialog. Both risk legends use LegendLogSettings, which shows
 * LegendLogSettingsDialog. The helpers return results through out parameters, and the public
 * method returns true only after it has copied them into the buffer.
 */
using zennoren.BaseClasses;
using zennoren.Controls.Dialogs;
using zennoren.Properties;
using System.Windows;

namespace zennoren.Controls
{
    /// <summary>
    /// Помошник для вывода окна настройки легенды
    /// </summary>
    public static class LegendSettingsDialogHelper
    {
        /// <summary>
        /// Обработчик диалога настроки легенды 
        /// </summary>
        /// <param name="legendRanges">Легенда</param>
        /// <param name="legendRangesResult">Отдать легенду</param>
        static private bool LegendSettings(
            telrara.Data.LegendRangesList legendRanges,
            telrara.Data.LegendRangesList legendRangesDefault,
            bool IsLegendSmooth,
            Visibility smoothVisibility,
            string title,
            Window dialog_owner,
            out telrara.Data.LegendRangesList legendRangesResult,
            out bool isSmoothResult )
        {
            // Out parameters must be assigned on every path, so a cancelled dialog leaves the
            // caller with null ranges and false.
            legendRangesResult = null;
            isSmoothResult = false;

            // The current ranges, smoothing flag and defaults go to the dialog constructor. Owner
            // makes the dialog modal to, and centred relative to, the calling window.
            LegendSettingsDialog legendDialog = new LegendSettingsDialog(legendRanges,IsLegendSmooth, legendRangesDefault)
            {
                Title = title,
                Owner = dialog_owner
            };
            // The checkbox visibility is chosen by the caller: Collapsed for fire and explosion,
            // Visible for danger.
            legendDialog.CbIsSmooth.Visibility = smoothVisibility;
            // ShowDialog blocks until the window closes and yields a nullable bool.
            bool? dialogResult = legendDialog.ShowDialog();

            // Null and false both count as cancel, because GetValueOrDefault turns null into
            // false. The dialog's properties are read only after a confirmed close.
            if (dialogResult.GetValueOrDefault())
            {
                legendRangesResult = legendDialog.LegendRanges;
                isSmoothResult = legendDialog.IsSmooth;
            }

            // The same test as above is returned, so a true result always means both out values
            // were filled from the dialog.
            return dialogResult.GetValueOrDefault();
        }

        /// <summary>
        /// Обработчик диалога настроки легенды логорифмической
        /// </summary>
        /// <param name="legendRanges">Легенда</param>
        /// <param name="legendRangesResult">Отдать легенду</param>
        static private bool LegendLogSettings(
            telrara.Data.LegendRangesList legendRanges,
            telrara.Data.LegendRangesList legendRangesDefault,
            bool IsLegendSmooth,
            Visibility smoothVisibility,
            string title,
            Window dialog_owner,
            out telrara.Data.LegendRangesList legendRangesResult,
            out bool isSmoothResult)
        {
            legendRangesResult = null;
            isSmoothResult = false;

            // This is the logarithmic variant. Apart from the dialog type, it follows the same
            // steps as LegendSettings, so changes to one usually belong in both.
            LegendLogSettingsDialog legendDialog = new LegendLogSettingsDialog(legendRanges, IsLegendSmooth, legendRangesDefault)
            {
                Title = title,
                Owner = dialog_owner
            };
            // Both callers of this helper pass Visible, so the smoothing checkbox always shows for
            // risk legends.
            legendDialog.CbIsSmooth.Visibility = smoothVisibility;

            // A null or false result is treated as cancel, as in LegendSettings.
            bool? dialogResult = legendDialog.ShowDialog();

            if (dialogResult.GetValueOrDefault())
            {
                legendRangesResult = legendDialog.LegendRanges;
                isSmoothResult = legendDialog.IsSmooth;
            }

            return dialogResult.GetValueOrDefault();
        }

        /// <summary>
        /// Настройка легенды теплового поражения
        /// </summary>
        static public bool FireLegendSettings( ConfigBusBuffer configBusBuffer, Window dialog_owner )
        {
            telrara.Data.LegendRangesList legendRangesResult;
            bool isSmoothResult;
            // The checkbox is collapsed here, yet on confirmation IsFireLegendSmooth is still
            // overwritten with whatever the dialog's IsSmooth holds.
            if (LegendSettings(configBusBuffer.FireLegendRanges, zennoren.BaseClasses.LegendDefaultSettings.FireLegendRanges, configBusBuffer.IsFireLegendSmooth, Visibility.Collapsed, "Тепловой поток", dialog_owner, out legendRangesResult, out isSmoothResult))
            {
                // The buffer is changed only inside this branch, so a cancelled dialog leaves both
                // fire fields untouched.
                configBusBuffer.FireLegendRanges = legendRangesResult;
                configBusBuffer.IsFireLegendSmooth = isSmoothResult;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Настройка легенды зоны взрыва
        /// </summary>
        static public bool ExplosionLegendSettings(ConfigBusBuffer configBusBuffer, Window dialog_owner)
        {
            telrara.Data.LegendRangesList legendRangesResult;
            bool isSmoothResult;
            // The explosion legend also collapses the checkbox and still writes back IsSmooth on
            // confirmation.
            if (LegendSettings(configBusBuffer.ExplosionLegendRanges, zennoren.BaseClasses.LegendDefaultSettings.ExplosionLegendRanges, configBusBuffer.IsExplosionLegendSmooth, Visibility.Collapsed, "Давление взрыва", dialog_owner, out legendRangesResult, out isSmoothResult))
            {
                configBusBuffer.ExplosionLegendRanges = legendRangesResult;
                configBusBuffer.IsExplosionLegendSmooth = isSmoothResult;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Настройка легенды зоны поражения
        /// </summary>
        static public bool DangerLegendSettings(ConfigBusBuffer configBusBuffer, Window dialog_owner)
        {
            telrara.Data.LegendRangesList legendRangesResult;
            bool isSmoothResult;
            // This is the only linear legend that shows the checkbox. Its title comes from the
            // localized Resources.DeathProbability instead of a literal.
            if (LegendSettings(configBusBuffer.DangerLegendRanges, zennoren.BaseClasses.LegendDefaultSettings.DangerLegendRanges, configBusBuffer.IsDangerLegendSmooth, Visibility.Visible, Resources.DeathProbability, dialog_owner, out legendRangesResult, out isSmoothResult))
            {
                configBusBuffer.DangerLegendRanges = legendRangesResult;
                configBusBuffer.IsDangerLegendSmooth = isSmoothResult;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Настройка легенды потенциального риска
        /// </summary>
        static public bool PotentialLegendSettings(ConfigBusBuffer configBusBuffer, Window dialog_owner)
        {
            telrara.Data.LegendRangesList legendRangesResult;
            bool isSmoothResult;
            // The potential-risk ranges go through the logarithmic dialog. The result is stored
            // only when the helper returns true.
            if (LegendLogSettings(configBusBuffer.PotentialRiskLegendRanges, zennoren.BaseClasses.LegendDefaultSettings.PotentialRiskLegendRanges, configBusBuffer.IsPotentialRiskLegendSmooth, Visibility.Visible, "Потенциальный риск", dialog_owner, out legendRangesResult, out isSmoothResult))
            {
                configBusBuffer.PotentialRiskLegendRanges = legendRangesResult;
                configBusBuffer.IsPotentialRiskLegendSmooth = isSmoothResult;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Настройка индивидуального риска
        /// </summary>
        static public bool PersonalLegendSettings(ConfigBusBuffer configBusBuffer, Window dialog_owner)
        {
            telrara.Data.LegendRangesList legendRangesResult;
            bool isSmoothResult;
            // Personal risk mirrors potential risk, with its own ranges, defaults and smoothing
            // flag.
            if (LegendLogSettings(configBusBuffer.PersonalRiskLegendRanges, zennoren.BaseClasses.LegendDefaultSettings.PersonalRiskLegendRanges, configBusBuffer.IsPersonalRiskLegendSmooth, Visibility.Visible, "Индивидуальный риск", dialog_owner, out legendRangesResult, out isSmoothResult))
            {
                configBusBuffer.PersonalRiskLegendRanges = legendRangesResult;
                configBusBuffer.IsPersonalRiskLegendSmooth = isSmoothResult;
                return true;
            }
            return false;
        }
    }
}

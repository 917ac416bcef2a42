/*
 * Report command: while enabled, select runs a license check. If the check fails or no days
 * remain, it shows the expiry error and closes the main window stored in ParameterBus, when one is
 * stored. Otherwise it hides all object descriptions and then asks for the report settings dialog.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using telrara.Executors;
using telrara.Properties;
using zennoren.BaseClasses;
using System.Windows;
using zennoren.Properties;
using System.Windows.Controls;

namespace zennoren.Instruments
{
    public class ReportCreateInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuCreateReport");
            addComponentName("btnReportCreate");
            setToolTip("CreateReport");
            setHotKeyToolTip("Ctrl+P");
        }

        public override bool isCreatable()
        {
            return true;
        }

		public override void select()
		{
			if (!_isEnabled)
			{
				return;
			}

			base.select();

			// A days-left value of zero already counts as expired.
			if (!Enigma_IDE64.EP_CheckupIsEnigmaOk() || Enigma_IDE64.EP_RegKeyDaysLeft() <= 0)
			{
				MessageBox.Show(telrara.Properties.Resources.LicenseHasExpiredError, zennoren.Properties.Resources.AboutZennoRen,
					MessageBoxButton.OK, MessageBoxImage.Hand);
				var window = ParameterBus.getParameter("MainWindow", (Window)null);
				// Without a stored main window, the method just returns after the message.
				if (window == null)
					return;
				window.Close();
				return;
			}

			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.HIDE_ALL_OBJECTS_DESCRIPTIONS);
			telrara.Buses.MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.SHOW_REPORT_SETTINGS_DIALOG));
		}

	}
}

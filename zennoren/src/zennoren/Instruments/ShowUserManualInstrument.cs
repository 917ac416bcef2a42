using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using System.IO;
using telrara.Executors;
using telrara.Properties;
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Diagnostics;

namespace zennoren.Instruments
{
    /// <summary>
    /// Opens the manual PDF from the Docs folder next to the entry assembly. The culture setting
    /// picks the Russian or English file, and ZennoRen.pdf is used when that file is missing.
    /// </summary>
    public class ShowUserManualInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUserManual");
            setHotKeyToolTip("F1");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();

            string fileName = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string culture_name = ConfigBus.getParameter("CultureName", "ru-RU");
            string currDocName = fileName + "\\Docs\\ZennoRen.pdf";
            // Any culture name containing "ru" selects the Russian manual. The default culture is
            // "ru-RU".
            if (culture_name.Contains("ru"))
                currDocName = fileName + "\\Docs\\ZennoRen_RU.pdf";
            else
                currDocName = fileName + "\\Docs\\ZennoRen_EN.pdf";

            if (!System.IO.File.Exists(currDocName))
                currDocName = fileName + "\\Docs\\ZennoRen.pdf";
            // The PDF is opened through the shell. Failures, such as no PDF viewer or no file, are
            // shown as a message instead of being thrown.
            try
            {
                System.Diagnostics.Process.Start(currDocName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}

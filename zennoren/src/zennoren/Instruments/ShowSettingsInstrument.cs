/*
 * Shows the settings dialog modally and, when the legend settings changed, marks the field points
 * of every risk object to rebuild their texture coordinates on the next draw.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Objects;
using System.Linq;
using telrara.Controls;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.Properties;
using zennoren.Controls;

namespace zennoren.Instruments
{
    public class ShowSettingsInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuSettings");
            setToolTip("Settings");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();
            
            SettingsDialog dialog = new SettingsDialog();

            dialog.ShowDialog();
            // ShowDialog blocks, so the flag is read only after the dialog closes.
            if (dialog.IsLegendSettingsChanged)
            {
                foreach (IRiskObject riskObject in _model.getObjectsCast<IRiskObject>())
                {
                    // Wind-dependent objects hold one field point set per wind entry; each set is
                    // marked, and continue skips the plain FieldPoints path.
                    IWindDependentRiskObject windDependentRiskObject = riskObject as IWindDependentRiskObject;
                    if (windDependentRiskObject != null)
                    {
                        windDependentRiskObject.FieldPointsByWind.Select(item => item.Value)
                                        .ToList()
                                        .ForEach(fp => fp.UpdateTextureCoordsBeforeNextDraw());                        
                        continue;
                    }

                    // Objects without field points are passed over by the null-conditional call.
                    riskObject.FieldPoints?.UpdateTextureCoordsBeforeNextDraw();
                }
            }
        }
    }
}

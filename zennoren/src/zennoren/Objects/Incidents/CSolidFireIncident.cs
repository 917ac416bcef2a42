#if IncidentDiagnosticInfo
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Properties;
using LaTeX;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects.Incidents
{
    internal class CSolidFireIncident : CAllSquareFireIncident
    {
        public static double StandardQrate => 9E-5;

        public override string ImageName => "SolidFire.png";

        protected override void CalculateIncidentProperties()
        {
            _FlowingSquare = 0;

            var solid = getObjectCast<IOutdoorInstallationSolid>();
            if (solid is not null)
            {
                _FlowingSquare = solid.Square;
                this.RiskPolygon = solid.Polygon;
                this.UpdateEntities();

                if (PropertyOnWhichDepends == null || PropertyOnWhichDepends.Value == 1)
                {
                    _latex.AddParagraph("Частота возникновения: " + "$" + this.StrF("Q") + "$.");
                }
                else if (PropertyOnWhichDependsEx == null || PropertyOnWhichDependsEx.Value == 1)
                {
                    _latex.AddParagraph("Частота возникновения: " +
                        "$" + this.Str("Qrate") + " \\cdot " + PropertyOnWhichDepends.Value.ToString("0.###") + 
                        " = " + this.StrF("Q") + "$.");
                }
                else
                {
                    _latex.AddParagraph("Частота возникновения: " +
                        "$" + this.Str("Qrate") + " \\cdot " + PropertyOnWhichDepends.Value.ToString("0.###") + 
                        " \\cdot " + PropertyOnWhichDependsEx.Value.ToString("0.###") +
                        " = " + this.StrF("Q") + "$.");
                }

                _latex.AddParagraph("Площадь пожара принимается равной площади хранения ТГМ и составляет " +
                    "$" + this.StrF("FlowingSquare") + "$.");
            }
        }

        public override void CalculateInitPoints()
        {
            InitPoint = new Point3D(0, 0, 0);
        }
    }
}
#endif

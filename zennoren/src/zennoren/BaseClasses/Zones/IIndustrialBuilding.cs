using telrara.Objects;
using zennoren.BaseClasses.People;
using zennoren.Objects;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using zennoren.Info;

namespace zennoren.BaseClasses.Zones
{
  /// <summary>
  /// Building that is both a zone and a shield, and keeps its own potential risk.
  /// </summary>
  public interface IIndustrialBuilding : IIndustrialPolygonZone, IBuilding, IShield
  {
    double PotentialRiskInBuilding {get;set;}
		/// <summary>
		/// Before this is true, PotentialRiskInBuilding should not be read as a valid result.
		/// </summary>
		bool IsPotentialRiskCalculated {get;}
		/// <summary> LaTeX of the building's potential risk calculation (report appendix). </summary>
		string LatexCode {get;}
  }
 }

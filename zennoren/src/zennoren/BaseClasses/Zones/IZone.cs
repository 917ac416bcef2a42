using System.Collections.Generic;
using telrara.Objects;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using zennoren.Info;

namespace zennoren.BaseClasses.Zones
{
  /// <summary> описание интерфейса для любых зон территории </summary>
  public interface IZone : IImagedObject, IRiskObject, IOrderedObject
  {
    /// <summary>
    /// Free text for display and reports.
    /// </summary>
    string Description { get; set; }
		/// <summary> имя шаблонного класса для создания группы обслуживающего персонала или гражданских лиц в зоне </summary>
		string PeopleZoneDistributionClassName {get;}
		/// <summary> набор расчетных точек для дальнейшего расчета зоны</summary>
		HashSet<int> CalcPoints { get; }
		/// <summary>
		/// Indices of the points that form the outer contour, taken from the same index space as
		/// CalcPoints.
		/// </summary>
		HashSet<int> OuterLoop { get; }
		/// <summary>
		/// Builds new Eyeshot entities for this zone's 3D model; placement comes from
		/// Location3DModel and Orientation3DModel.
		/// </summary>
		List<Entity> Get3DModel();
		Point3D Location3DModel { get; set; }
		double Orientation3DModel { get; set; }
  }
}

using telrara.Objects;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.TreeEvents;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using zennoren.BaseClasses.Incidents;
using devDept.Eyeshot.Entities;
using zennoren.Info;
using zennoren.Objects;

namespace zennoren.BaseClasses.Zones
{
  /// <summary> интерфейс элементов предприятия </summary>
  public interface IIndustrialZone : IZone
  {
    /// <summary> класс загроможденности территории</summary>
    EClutterClass ClutterClass { get; set; }
		/// <summary> тип подстилающей поверхности </summary>
		EGroundType GroundType {get;set;}
		/// <summary> скорость перемещения газа/пара, м/с </summary>
		double FlowingRate {get; set;}
		/// <summary> длина волны </summary>
		double PanLambda {get; set;}
		/// <summary> скорость звука </summary>
		double PanC {get; set;}
		/// <summary> плотность атмосферы </summary>
		double PanRo {get; set;}
  }
}

using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using devDept.Geometry;

namespace zennoren.BaseClasses.People
{
  /// <summary> базовый интерфейс для распределения людей по зоне риска </summary>
  public interface IPeopleZoneDistribution : IRiskObject
  {
		/// <summary> слой распределения групп обслуживающего персонала или гражданских лиц в зоне риска </summary>
		IZone LinkedZone {get; set;}
		/// <summary> коэффициент распределения численности в среднем в зоне риска </summary>
    double Qim {get; set;}
    /// <summary> коэффициент распределения численности например в помещении, если распределение идет по помещениям </summary>
    double myQim {get;}
		/// <summary> индивидуальный риск в выделенной зоне (помещении) </summary>
    double myRim {get;}
		/// <summary> индивидуальный риск в зоне для группы (являются свойством группы, присваиваеются всем) </summary>
    double Rim {get; set;}
		/// <summary>
		/// Shows or hides this distribution in the views; call it after LinkedZone changes.
		/// </summary>
		void UpdateVisibility();
	}
}

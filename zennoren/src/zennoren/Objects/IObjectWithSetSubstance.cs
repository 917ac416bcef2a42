using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using devDept.Graphics;
using devDept.Eyeshot;

namespace zennoren.Objects
{
  /// <summary> интерфейс для всех объектов, содержащих в себе/связанных с вещецтвом, и которым можно задать это вещество, например, трубопровод</summary>
  public interface IObjectWithSetSubstance : IObjectWithSubstance 
  {
		/// <summary> установить вещество для выбранного объекта</summary>
		new IBurnableSubstance Substance { get; set; }
		/// <summary>
		/// Creates and sets a default substance, for example when none has been chosen yet.
		/// </summary>
		void CreateDefaultSubstance();
	}
}

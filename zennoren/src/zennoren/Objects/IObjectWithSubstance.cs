using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using devDept.Graphics;
using devDept.Eyeshot;

namespace zennoren.Objects
{
  public interface IObjectWithSubstance : IRiskObject, IDeactivatableObject
  {
		/// <summary> используется для расчета деревьев событий </summary>
		IBurnableSubstance Substance { get;}
		/// <summary> флаг, указывающий на то, что на входе агрегата вещество, сыходящего из предыдущего извысшей очердности, указывая тем самым на использование стандартного дерева событий</summary>
		bool IsUsingStandardEventsTree {get;}
		/// <summary>
		/// Switches this object back to the standard event tree.
		/// </summary>
		void SetStandardEventsTree();
		bool IsIncidentsQrateModified {get;}
		/// <summary>
		/// Object upstream of this one that supplies its substance.
		/// </summary>
		IObjectWithSubstance Inlet { get; }
	}
}

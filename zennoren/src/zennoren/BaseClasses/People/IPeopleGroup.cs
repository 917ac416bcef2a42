using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using zennoren.Info;
using devDept.Eyeshot.Entities;

namespace zennoren.BaseClasses.People
{
	/// <summary> отдельное множество людей (группа) </summary>
  public interface IPeopleGroup : IRiskObject, IReportingObject, IDeactivatableObject
  {
		/// <summary> категория группы: обслуживающий персонал, гражданские </summary>
		EPeopleCategory PeopleCategory {get; }
		/// <summary> численность группы </summary>
    int PeopleCount { get; set; }
		/// <summary> индивидуальный риск группы в ПЗ </summary>
		double PersonalRiskInIndustrialZone {get;}
		/// <summary> индивидуальный риск группы в ГЗ </summary>
		double PersonalRiskInCivilianZone {get;}
    /// <summary> скопировать параметры размещения группы людей, присвоить другой группе </summary>
    /// <param name="src">группа, с которой скопируем параметры размещения</param>
    void CopyPeopleZoneDistributionProperties(IPeopleGroup src);
  }
}

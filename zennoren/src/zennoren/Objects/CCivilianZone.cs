namespace zennoren.Objects
{
    using BaseClasses;
    using telrara;
    using telrara.Objects;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using static devDept.Geometry.Utility;
    /// <summary>
    /// Гражданская зона ЧС.
    /// </summary>
    abstract public class CCivilianZone : zennoren.Objects.Zones.CZone, zennoren.BaseClasses.Zones.ICivilianZone
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        protected CCivilianZone()
        {
        }
    }
}

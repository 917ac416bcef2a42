/*
 * Groups map territory layers under the factory. It gives each newly added ordered child the next
 * Order and keeps itself ahead of its parent's other children. Its IsEnabled reports the majority
 * state of its deactivatable children and sets all of them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Properties;

namespace zennoren.Objects
{
    public class CMapTerritoryManager : CObject, IMapTerritoryManager
    {
        public string ImageName => "globus.png";

        public override void initialize()
        {
            base.initialize();
            setCanBeDeletedByUser(false);
            getProperty("Name").IsVisible = false;
            IsNameIndexEnabled = false;
        }

        public bool IsEnabled
        {
            get
            {
                List<IDeactivatableObject> list = getChildsCast<IDeactivatableObject>();
                int turnedOnCount = list.Where(x => x.IsEnabled).Count();
                // Ties count as enabled: 2 of 4 on gives true, 1 of 3 gives false, and no children
                // gives true.
                return turnedOnCount >= list.Count - turnedOnCount;
            }
            set
            {
                getChildsCast<IDeactivatableObject>().ForEach(o => o.IsEnabled = value);
            }
        }

        public int Order
        {
            get => -2;//никогда НЕ РАВЕН -1, это приводит к нарушениям
			set { }
        }

        protected override void afterAddChild(IObject child)
        {
            base.afterAddChild(child);
            // Starting at -1 makes the first child 0; with existing orders 0, 1 and 4 the new
            // child gets 5. A child still at -1 does not raise the maximum.
            int maxOrder = -1;
            foreach (var order in GetAllChildsCast<IOrderedObject>())
                maxOrder = Math.Max(maxOrder, order.Order);
            if (child is IOrderedObject ordered && ordered.Order == -1)
                ordered.Order = maxOrder + 1;
        }

        public override void afterSetParent()
        {
            base.afterSetParent();
            // The comparison puts map territory managers before all other siblings and treats two
            // objects of the same kind as equal.
            getParent().sortChild((IObject x, IObject y) => (x is IMapTerritoryManager) == (y is IMapTerritoryManager) ? 0 : x is IMapTerritoryManager ? -1 : 1);
        }

        public void UpdateMapTerritoryZ()
        {
            GetAllChildsCast<IGraphicObject>().ForEach(o => o.UpdateEntities());
        }

        public override string getDefaultName()
        {
            return Resources.MapTerritory;
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override IObject castToParent(IObject obj)
        {
            if (obj == null)
                return null;
            return obj.getObject<CFactory>();
        }
    }
}

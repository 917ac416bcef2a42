/*
 * Toggles whether a selected object, or every member of a selected group, is active, from a
 * context menu item. castToParent decides availability: it returns null when an ancestor is
 * already disabled, and it also relabels the menu item to Activate or Deactivate. For groups, one
 * representative member, chosen by majority state, drives both the label and the new state applied
 * to all members.
 */
using System.Linq;
using telrara.Instruments;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.Controls;

namespace zennoren.Instruments
{
    public class DeactivateObjectInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuDeactivateObject");
            setCheckCursor(true);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);

            // Only a MenuItem is kept, since SetControlsHeader writes its Header.
            if (control is MenuItem menuItem)
                this.menuItem = menuItem;
        }

        /// <summary>
        /// The header names the action that would be taken: an enabled object shows Deactivate, a
        /// disabled one shows Activate.
        /// </summary>
        private void SetControlsHeader(IDeactivatableObject deactivatable) =>
            menuItem.Header = deactivatable.IsEnabled ? telrara.Properties.Resources.DeactivateObject : telrara.Properties.Resources.ActivateObject;

        // Игнорирование выбора не только родителя, но и всех дочерних объектов. Так задумано.
        protected override IObject castToParent(IObject obj)
        {
            if (obj is IDeactivatableObject deactivatable)
            {
                SetControlsHeader(deactivatable);
                // An object under a disabled ancestor cannot be toggled, so null disables the
                // item.
                return IsHaveDeactivatedParent(deactivatable) ? null : deactivatable;
            }

            if (obj is CGroupObject groupObject)
            {
                // Получение (любого) сущестующего объекта из состава групповой зоны
                var selectedObj = GetOneDeactivatableFromGroup(groupObject);
                if (selectedObj == null)
                    return null;

                SetControlsHeader(selectedObj);
            
                // The whole group is blocked if any member, deactivatable or not, has a disabled
                // ancestor.
                return groupObject.getObjects().Any(o => IsHaveDeactivatedParent(o)) ? null : selectedObj;
            }

            return null;
        }

        // Получить один (любой) объект из элментов составной зоны
        private IDeactivatableObject GetOneDeactivatableFromGroup(CGroupObject groupObject)
        {
            var objs = groupObject.getObjects()
                .Where(o => (o is IDeactivatableObject)).Cast<IDeactivatableObject>();

            // A group with no deactivatable members yields null, which makes castToParent and
            // select do nothing.
            if (!objs.Any()) return null;

            // Разбиваем объекты на активные и неактивные
            var enabledObjs = objs.Where(o => o.IsEnabled);
            int enabledCount = enabledObjs.Count();

            // Сначала проверяем неактивные объекты
            var disabledObjs = objs.Where(o => !o.IsEnabled);
            int disabledCount = disabledObjs.Count();

            // Majority decides the representative: with 3 enabled and 2 disabled an enabled one is
            // returned, so toggling disables all; a 2–2 tie returns a disabled one, so toggling
            // enables all.
            return enabledCount > disabledCount
                ? enabledObjs.First()
                : disabledObjs.First();
        }

        private bool IsHaveDeactivatedParent(IObject obj)
        {
            var parent = obj.getParent();
            // The walk goes up only through deactivatable parents and stops at the first that is
            // not one; a disabled IManager in the chain does not count as blocking.
            while (parent is IDeactivatableObject currentParent)
            {
                if (!currentParent.IsEnabled && !(parent is IManager))
                    return true;

                parent = parent.getParent();
            }

            return false;
        }

        public override void select()
        {
            // Для активации необходимо вернуть
            if (!_isEnabled)
                return;

            base.select();
            var obj = getCurrentObject();

            if (obj is IDeactivatableObject selectedObject)
            {
                // A single object simply flips, and the header is refreshed to the opposite
                // action.
                selectedObject.IsEnabled = !selectedObject.IsEnabled;
                SetControlsHeader(selectedObject);
            }
            else if (obj is CGroupObject groupObject)
            {
                // Получение (любого) существующего объекта из состава групповой зоны
                var selectedObj = GetOneDeactivatableFromGroup(groupObject);
                if (selectedObj == null)
                    return;

                // The whole group is set to the opposite of the representative's state, so mixed
                // groups become uniform.
                bool setAllEnabled = !selectedObj.IsEnabled;
                var objs = groupObject.getObjects().Where(o => (o is IDeactivatableObject)).Cast<IDeactivatableObject>();
                foreach (var grObj in objs)
                {
                    grObj.IsEnabled = setAllEnabled;
                }

                SetControlsHeader(selectedObj);
            }
        }

        private MenuItem menuItem;
    }
}

/*
 * Fills the object tree's context menu with copies of the main window's model menu, so both offer
 * the same commands. initialize uses reflection to pick six read-write MenuItem properties.
 * createObjectTreeContextMenu clears the menu passed in the query and recursively copies items
 * from the "mnuModel" menu through those properties. It then scales the result by the configured
 * UI scale. Each copy forwards its Click to the original item, so handlers stay attached to the
 * main menu only.
 */
using telrara.Executors;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zennoren.Executors
{
    public static class MenuItemExtension
    {
        /// <summary>
        /// Returns the first MenuItem whose Header is a string equal to header, compared
        /// case-sensitively. A null or empty header gives null, and items with non-string headers
        /// never match.
        /// </summary>
        public static MenuItem FindByHeader(this ItemCollection items, string header)
        {
            if (!string.IsNullOrEmpty(header))
            {
                foreach (var item in items)
                {
                    if (item is MenuItem menuItem && menuItem.Header is string str && str == header)
                        return menuItem;
                }
            }
            return null;
        }
    }

    public class ObjectTreeContextMenuExecutor : CExecutor
    {
        private IEnumerable<PropertyInfo> _enum_PropertyInfos = null;
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CREATE_OBJECT_TREE_CONTEXT_MENU);

            // Only these properties are copied to new items. The filter is deferred LINQ over an
            // array fetched once, so it runs again each time CopyItems enumerates it.
            string[] properties = { "Header", "IsEnabled", "Tag", "Icon", "InputGestureText", "Visibility" };

            // Получить все свойства, которые соответствуют типу MenuItem
            // с доступом чтение и запись
            _enum_PropertyInfos = typeof(MenuItem).GetProperties()
                     .Where(p => p.CanRead && p.CanWrite && !string.IsNullOrEmpty(Array.Find(properties, name => name == p.Name)));
        }

        public override bool isCreatable() { return true; }
        public override void execute(telrara.Executors.IQuery query)
        {
            if (query == null)
                return;

            // Other operation codes routed here are ignored.
            if (query.OperationCode == (int)zennoren.Info.ZennoRenQueryCode.CREATE_OBJECT_TREE_CONTEXT_MENU)
                createObjectTreeContextMenu(query);
        }

        private void createObjectTreeContextMenu(telrara.Executors.IQuery query)
        {
            var cursor = _model.Cursor.Object;
            // Without a cursor object or a menu parameter nothing is built, and the menu keeps its
            // old items.
            if (cursor == null)
                return;

            var menu = query.getParameter<ContextMenu>("Menu", null);
            if (menu == null)
                return;

            menu.Items.Clear();

            // Read after Clear, so it reflects the cleared menu. It decides whether separators are
            // copied and whether existing items are searched by header.
            bool isEmptyMenu = menu.Items.IsEmpty;

            void CopyItems(ItemCollection sourceItems, ItemCollection destItems)
            {
                //Пробегаемся по всем элементам в указанном main_menu_items
                foreach (var obj in sourceItems)
                {
                    // A separator gets a fresh instance because a WPF element can have only one
                    // parent.
                    if (obj is Separator)
                    {
                        if (isEmptyMenu)
                            destItems.Add(new Separator());
                    }
                    else
                    {
                        //Получаем текущий элемент
                        MenuItem mainmenu_item = obj as MenuItem;
                        //Если в editableMenu_Item_O_Items уже существует последний элемент mainmenu_editableMenu_Item_O_Items, 
                        //то обновляем для него только некоторые свойства
                        MenuItem editableMenu_Item_O = null;
                        if (!isEmptyMenu)
                            editableMenu_Item_O = destItems.FindByHeader(mainmenu_item.Header.ToString());
                        if (editableMenu_Item_O != null)
                        {
                            //Свойство, соответств. состоянию активности меню (true или false), 
                            //необходимо установить в соответств. состояние временного объекта mainmenu_editableMenu_Item
                            PropertyInfo tempProperty = _enum_PropertyInfos.FirstOrDefault(item => item.Name == "IsEnabled");
                            if (tempProperty != null)
                            {
                                var isEnabled = tempProperty.GetValue(mainmenu_item, null);
                                tempProperty.SetValue(editableMenu_Item_O, isEnabled, null);
                            }
                        }
                        else
                        {
                            //Если в editableMenu_Item_O_Items нет последнего mainmenu_editableMenu_Item_O, 
                            //то создаем новый editableMenu_Item
                            editableMenu_Item_O = new MenuItem();
                            //Связываем созданный объект editableMenu_Item с существующим mainmenu_item, тем самым определяя 
                            //обновляемые свойства editableMenu_Item
                            foreach (var prop in _enum_PropertyInfos)
                            {
                                var val = prop.GetValue(mainmenu_item, null);

                                // Cloning stops the two menus from sharing objects. An Image icon
                                // is a visual element with a single parent, so a new Image with a
                                // cloned Source is made instead of reusing it.
                                if (val is ICloneable cc)
                                    val = cc.Clone();
                                else if (val is Image vv)
                                    val = new Image() { Source = (ImageSource)vv.Source.Clone() };

                                prop.SetValue(editableMenu_Item_O, val, null);
                            }

                            editableMenu_Item_O.Click += (sender, e) =>
                            {
                                //По событию нажатия кнопки editableMenu_Item_O вызываем исходное событие nmainmenu_item.Click
                                mainmenu_item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                            };

                            //Добавляем созданный редактируемый объект editableMenu_Item в требуемый editableMenu_Item_O_Items
                            destItems.Add(editableMenu_Item_O);
                        }

                        //Рекурсивно добавляем дочерние объекты
                        CopyItems(mainmenu_item.Items, editableMenu_Item_O.Items);
                    }
                }
            }

            // The main window and its mnuModel item are used without null checks, so both must
            // exist when the menu is built.
            Window mainWindow = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow");

            // запись в контекстное меню тех же элементов, что и в mnuModel
            MenuItem mnuModel = mainWindow.FindName("mnuModel") as MenuItem;
            CopyItems(mnuModel.Items, menu.Items);
            // The scale applies to the menu's layout in both directions; a UIScale of 1.25 makes
            // it a quarter larger.
            double uiScale = telrara.Buses.ConfigBus.UIScale;
            menu.LayoutTransform = new ScaleTransform(uiScale, uiScale);
        }
    }
}

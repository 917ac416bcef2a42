using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using telrara.Buses;
using telrara.Controls;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using telrara.Objects.Properties;

namespace telrara.Views
{
    /// <summary>
    /// The property bar view: the current object's visible properties, grouped by Category (in key
    /// order) into category panels of the linked PropertyBar, each property with its editor (the
    /// type its EditorType names, else the editor of its kind), ordered by Order. A change of the
    /// object's properties refreshes the editors, or rebuilds the bar when the set of visible
    /// properties changed.
    /// </summary>
    public class CPropertyView : CCursorView
    {
        protected PropertyBar _propertyBar;
        /// <summary> An extra panel shown after the categories, when a subclass sets one. </summary>
        protected FrameworkElement _additionalPanel;
        private IProperty[] _shown = new IProperty[0];
        private bool _isRefreshQueued;

        public override void initialize()
        {
            base.initialize();
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectPropertyChanged, onObjectChanged);
            MessageBus.subscribeToMessage(MessageDefinitions.ObjectPropertyReloaded, onObjectChanged);
            MessageBus.subscribeToMessage(MessageDefinitions.ProjectLoaded, _ => update());
        }

        public override void linkWithControl(object control)
        {
            if (control is PropertyBar bar)
                _propertyBar = bar;
        }

        public override void onCursorChanged()
        {
            rebuild();
        }

        public override void update()
        {
            rebuild();
        }

        /// <summary> Rebuilds the bar for the properties visible now. </summary>
        private void rebuild()
        {
            _shown = visibleProperties();
            updateProperties();
        }

        protected virtual UIElement getCategoryPanel()
        {
            return new CategoryPanel();
        }

        /// <summary> The properties the bar shows now: the current object's visible ones. </summary>
        private IProperty[] visibleProperties()
        {
            return getCurrentObject()?.getProperties().Where(p => p.IsVisible).ToArray() ?? new IProperty[0];
        }

        protected virtual void updateProperties()
        {
            if (_propertyBar == null)
                return;
            if (!_propertyBar.Dispatcher.CheckAccess())
            {
                _propertyBar.Dispatcher.BeginInvoke(new Action(updateProperties));
                return;
            }
            _propertyBar.clear();
            var groups = visibleProperties().GroupBy(p => p.Category ?? string.Empty).OrderBy(g => g.Key, StringComparer.Ordinal).ToList();
            foreach (var group in groups)
            {
                if (group != groups[0])
                    _propertyBar.AddVerticalLine();
                var panel = getCategoryPanel();
                _propertyBar.addCategoryPanel(panel);
                foreach (var property in group.OrderBy(p => p.Order))
                {
                    var editor = getPropertyEditor(property);
                    if (editor is IPropertyEditor propertyEditor)
                        propertyEditor.LinkedProperty = property;
                    (panel as ICategoryPanel)?.addPropertyEditor(editor);
                }
            }
            if (_additionalPanel != null)
            {
                (_additionalPanel.Parent as Panel)?.Children.Remove(_additionalPanel);
                _propertyBar.addCategoryPanel(_additionalPanel);
            }
        }

        /// <summary> A change of the current object (or a member of the current group): the editors show the new values. </summary>
        private void onObjectChanged(object arg)
        {
            var obj = (arg as IProperty)?.LinkedObject ?? arg as IObject;
            var current = getCurrentObject();
            if (_propertyBar == null || current == null || (obj != current && !(current is CGroupObject group && group.getObjects().Contains(obj))))
                return;
            lock (this)
            {
                if (_isRefreshQueued)
                    return;
                _isRefreshQueued = true;
            }
            _propertyBar.Dispatcher.BeginInvoke(new Action(refreshProperties));
        }

        private void refreshProperties()
        {
            lock (this)
                _isRefreshQueued = false;
            if (!visibleProperties().SequenceEqual(_shown))
            {
                rebuild();
                return;
            }
            // The editor being typed in keeps its text; it shows the value itself when it commits.
            foreach (var editor in editors().Where(e => !(e is UIElement element && element.IsKeyboardFocusWithin)))
                editor.LinkedProperty = editor.LinkedProperty;
        }

        private System.Collections.Generic.IEnumerable<IPropertyEditor> editors()
        {
            var stack = new System.Collections.Generic.Stack<DependencyObject>();
            stack.Push(_propertyBar);
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                if (element is IPropertyEditor editor && editor.LinkedProperty != null)
                {
                    yield return editor;
                    continue;
                }
                foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                    stack.Push(child);
            }
        }

        /// <summary> The editor of the property: the type its EditorType names, else the editor of its kind. </summary>
        protected virtual UIElement getPropertyEditor(IProperty property)
        {
            if (!string.IsNullOrWhiteSpace(property.EditorType))
            {
                var type = resolveEditorType(property.EditorType);
                if (type != null && typeof(UIElement).IsAssignableFrom(type))
                    return (UIElement)Activator.CreateInstance(type);
            }
            if (property.ValueType == typeof(bool) || property.ValueType == typeof(bool?))
                return new BoolPropertyEditor();
            switch (property)
            {
                case CFilePathProperty _:
                    return new FilePathPropertyEditor();
                case CListSelectProperty _:
                case CComboBoxProperty _:
                    return new ComboBoxPropertyEditor();
                case CComboBoxMultiProperty _:
                    return new ComboBoxMultiSelectPropertyEditor();
                case CComboBoxFileListProperty _:
                    return new ComboBoxFileListPropertyEditor();
                case CStringListProperty _:
                    return new StringListPropertyEditor();
                case CComboBoxLinkProperty _:
                    return new ComboBoxLinkPropertyEditor();
                case CDictionaryDoublesProperty _:
                    return new DictionaryDoublesPropertyEditor();
                case CColorProperty _:
                    return new CColorPropertyEditor();
                case CDoublePropertyWithCalc _:
                    return new CDoublePropertyWithCalcEditor();
                default:
                    return new PropertyEditor();
            }
        }

        /// <summary>
        /// The type that an "assembly, namespace.Type" text names (spaces trimmed; the assembly may
        /// be empty): from that assembly when it is loaded, else the first loaded assembly that
        /// holds a type of that full name (this build folds the program's assemblies into one).
        /// </summary>
        public static Type resolveEditorType(string editorType)
        {
            if (string.IsNullOrWhiteSpace(editorType))
                return null;
            var comma = editorType.IndexOf(',');
            var assemblyName = comma < 0 ? string.Empty : editorType.Substring(0, comma).Trim();
            var typeName = (comma < 0 ? editorType : editorType.Substring(comma + 1)).Trim();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var named = assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName)?.GetType(typeName);
            if (named != null)
                return named;
            foreach (var assembly in assemblies)
            {
                var type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}

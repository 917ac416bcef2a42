/*
 * Wraps one value of a model object so that editors, reports and the project file can read, write,
 * parse and undo it. The value is cached in _value, and synchronizeField refreshes it before most
 * reads from the first group member, a compiled getter or the owner's member found by reflection.
 * Every write goes through applyValue. For a group it sets each member inside one model
 * transaction; otherwise it stores the value, writes it back, counts the change, runs the
 * callbacks and sends bus messages. parseWithCheckSetMemento takes an undo snapshot beforehand,
 * and applyValue registers it only when the value really changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MementoPattern;
using MementoPattern.Commands;
using telrara.Buses;
using telrara.Helpers;

namespace telrara.Objects
{
    /// <summary>
    /// A property of an object: it reads and writes the owner's field (or C# property) named by the
    /// constructor argument, by reflection, or goes through a getter/setter pair. A value change
    /// calls OnChange and, while the owner's change notification is on, announces
    /// MessageDefinitions.ObjectPropertyChanged and PropertyValueChanged with itself. A user edit
    /// (parseWithCheckSetMemento) records an undo step on the owner's model.
    /// A property without an owner field (a clone, a group's property) keeps its value itself.
    /// </summary>
    public class CProperty<T> : IProperty
    {
        /// <summary>
        /// The cached value; for a bound property it is stale until synchronizeField reads the
        /// owner again.
        /// </summary>
        protected T _value;
        /// <summary>
        /// Resolved by findMember or by the expression constructor; null when the property keeps
        /// its value itself or reads through _getter.
        /// </summary>
        private MemberInfo _member;
        /// <summary>
        /// When set, it takes priority over _member in synchronizeField; bind clears it whenever a
        /// member was found.
        /// </summary>
        private Func<T> _getter;
        /// <summary>
        /// writeField tries it before _member; a getter-bound property without it changes only
        /// _value.
        /// </summary>
        private Action<T> _setter;
        private string _displayName;
        private string _parseError = string.Empty;
        /// <summary>
        /// Non-null only on a property made by createGroupProperty; it switches synchronizeField,
        /// applyValue, onValueChangedByUser and SetMemento to work through the members.
        /// </summary>
        private List<IProperty> _groupMembers;
        /// <summary>
        /// True only while parseWithCheckSetMemento runs; applyValue then skips OnChangedByModel
        /// and has group members record undo steps.
        /// </summary>
        private bool _isUserEdit;
        /// <summary>
        /// The value from before a user edit; it becomes an undo step only if applyValue really
        /// changes the value, so retyping the same value leaves no undo entry.
        /// </summary>
        private object _pendingMemento;
        private bool _hasPendingMemento;
        /// <summary>
        /// Raised on every applied change; parseWithCheckSetMemento compares it before and after to
        /// tell whether the edit changed anything.
        /// </summary>
        private int _changeCount;
        /// <summary>
        /// Set on clones; it blocks bus messages and undo registration.
        /// </summary>
        private bool _isDetached;
        /// <summary>
        /// Clone copies only this reference, so a copy and its source share one dictionary and a
        /// setParameter on either shows in both.
        /// </summary>
        private readonly Dictionary<object, object> _parameters = new Dictionary<object, object>();

        public CProperty()
        {
        }

        /// <summary> A property that keeps its value itself. </summary>
        public CProperty(string name, IObject linkedObject)
        {
            Name = name;
            LinkedObject = linkedObject;
        }

        /// <summary>
        /// bind gets no fallback getter, so if the owner has no such member the property keeps its
        /// value itself.
        /// </summary>
        public CProperty(string name, IObject linkedObject, string fieldName) : this(name, linkedObject)
        {
            bind(fieldName, null);
        }

        /// <summary> Bound through a getter: `() => _field` binds the field itself; any other getter needs the setter. </summary>
        public CProperty(string name, IObject linkedObject, Expression<Func<T>> getter, Action<T> setter = null)
        {
            Name = name;
            LinkedObject = linkedObject;
            // A direct member read inside the owner, such as `() => _width`, captures the owner as
            // a constant and binds the member itself; any other body, or any call that passes a
            // setter, is compiled and used with the setter.
            if (setter == null && getter.Body is MemberExpression member && (member.Member is FieldInfo || member.Member is PropertyInfo)
                && member.Expression is ConstantExpression target && ReferenceEquals(target.Value, linkedObject))
                _member = member.Member;
            else
            {
                // Compiled once here; every synchronizeField then calls the delegate.
                _getter = getter.Compile();
                _setter = setter;
            }
            // Loads the starting value so _value is right before the first read.
            synchronizeField();
        }

        /// <summary> Binds the owner's field or C# property of that name; without one, reads through the getter. </summary>
        protected void bind(string memberName, Func<T> getter)
        {
            // Without an owner the type is null, findMember returns null, and the fallback getter
            // is used.
            _member = findMember(LinkedObject?.GetType(), memberName);
            _getter = _member == null ? getter : null;
            synchronizeField();
        }

        private static MemberInfo findMember(Type type, string name)
        {
            // DeclaredOnly together with the BaseType walk finds private members of base classes,
            // which a single lookup on the derived type would miss.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (string.IsNullOrEmpty(name))
                return null;
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, flags);
                if (field != null)
                    return field;
            }
            // Fields take precedence: the whole hierarchy is searched for a field before any
            // property is tried.
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, flags);
                // Only readable, writable, non-indexed properties qualify, because
                // synchronizeField and writeField use both directions without index arguments.
                if (property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        #region Description
        public string Name { get; set; }
        public IObject LinkedObject { get; set; }

        public string DisplayName
        {
            // An empty display name counts as unset, the same as null.
            get => string.IsNullOrEmpty(_displayName) ? Name : _displayName;
            set => _displayName = value;
        }

        public string Category { get; set; } = string.Empty;
        public string Format { get; set; }
        public string MeasureUnit { get; set; }
        public string ToolTip { get; set; }
        public string EditorType { get; set; }
        public bool IsVisible { get; set; } = true;
        public virtual bool IsReadOnly { get; set; }
        public bool isInReport { get; set; }
        public bool isAffectsTheResult { get; set; }
        public bool IsSerializable { get; set; } = true;
        public virtual bool IsVisibleForGroupObject { get; set; } = true;
        /// <summary> Whether user edits record undo steps. </summary>
        public bool IsMementoEnabled { get; set; } = true;
        public int Order { get; set; }
        public int Tag { get; set; }
        public double WidthEditField { get; set; } = -1;
        public double MinWidthEditField { get; set; } = -1;
        public Type ValueType => typeof(T);

        public Action<object> OnChange { get; set; }
        public Action<object> OnChangedByUser { get; set; }
        public Action<object> OnChangedByModel { get; set; }

        public void setOnChange(Action<object> onChange)
        {
            OnChange = onChange;
        }

        public void setOnChangedByUser(Action<object> onChangedByUser)
        {
            OnChangedByUser = onChangedByUser;
        }

        /// <summary> Adds the property to the object; returns the property. </summary>
        public CProperty<T> AddTo(IObject obj)
        {
            // Returns this, so construction, settings and registration can be chained in one
            // expression.
            obj.addProperty(this);
            return this;
        }

        /// <summary> Keeps a named setting of the property (e.g. CProperty.Parameters.isRequiredToClone). </summary>
        public void setParameter(object key, object value)
        {
            _parameters[key] = value;
        }

        public object getParameter(object key)
        {
            // A missing key gives null, so an absent parameter looks the same as one stored as
            // null.
            return _parameters.TryGetValue(key, out var value) ? value : null;
        }
        #endregion

        #region Value
        /// <summary> Takes the value from the owner's field. </summary>
        public void synchronizeField()
        {
            // A group shows the first member's value only, and IsUndefinedState reports when
            // members differ. A failed conversion keeps the old _value.
            if (_groupMembers != null && _groupMembers.Count > 0)
            {
                if (tryConvert(_groupMembers[0].getValueAsObject(), out var first))
                    _value = first;
                return;
            }
            if (_getter != null)
                _value = _getter();
            else if (_member != null && LinkedObject != null)
            {
                var raw = _member is FieldInfo field ? field.GetValue(LinkedObject) : ((PropertyInfo)_member).GetValue(LinkedObject);
                // Example: an int field of 3 under CProperty<double> is not a double, so
                // tryConvert turns it into 3.0. If conversion fails, _value stays unchanged.
                if (raw is T typed)
                    _value = typed;
                else if (raw == null)
                    _value = default(T);
                else if (tryConvert(raw, out var converted))
                    _value = converted;
            }
        }

        private void writeField(T value)
        {
            // With neither a setter nor a member, for example on a clone, nothing is written back.
            if (_setter != null)
                _setter(value);
            else if (_member is FieldInfo field && LinkedObject != null)
                field.SetValue(LinkedObject, convertForMember(field.FieldType, value));
            else if (_member is PropertyInfo property && LinkedObject != null)
                property.SetValue(LinkedObject, convertForMember(property.PropertyType, value));
        }

        private static object convertForMember(Type memberType, T value)
        {
            // Values already of the member's type pass through. Nullable member types are
            // unwrapped because Convert.ChangeType cannot target Nullable<>. For example, a double
            // 2.0 bound to an int field is stored as 2.
            if (value == null || memberType.IsInstanceOfType(value))
                return value;
            var type = Nullable.GetUnderlyingType(memberType) ?? memberType;
            return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public virtual T getValue()
        {
            // Re-reads the owner each time, so a field changed directly in code is seen.
            synchronizeField();
            return _value;
        }

        public object getValueAsObject()
        {
            return getValue();
        }

        public virtual object getCopyValueAsObject()
        {
            synchronizeField();
            // SetMemento and parseWithCheckSetMemento keep this as the old value of an undo step,
            // so it goes through CPropertyHelper.copyValue instead of handing out _value.
            return CPropertyHelper.copyValue(_value);
        }

        /// <summary> Whether the value may be set (the limits); sets the parse error when not. </summary>
        public virtual bool checkValue(T value)
        {
            // Accepts every value here; overrides refuse values and report the reason through
            // setParseError.
            return true;
        }

        /// <summary> Sets the value; false when it is refused (outside the limits). An equal value changes nothing. </summary>
        public virtual bool setValue(T value)
        {
            // Cleared first, so after a refusal the only message is the one checkValue set.
            _parseError = string.Empty;
            if (!checkValue(value))
                return false;
            // applyValue ignores an equal value, yet setValue still returns true for it.
            applyValue(value);
            return true;
        }

        public bool setValue(object value)
        {
            if (!tryConvert(value, out var typed))
            {
                _parseError = string.Format("Значение «{0}» не подходит для свойства «{1}».", value, DisplayName);
                return false;
            }
            return setValue(typed);
        }

        /// <summary>
        /// Bypasses checkValue and leaves the parse error as it was; a value that cannot be
        /// converted is dropped without notice.
        /// </summary>
        public void restoreValue(object value)
        {
            if (tryConvert(value, out var typed))
                applyValue(typed);
        }

        private void applyValue(T value)
        {
            // Refreshing first makes the equality test below compare against the owner's current
            // value, not a stale cache.
            synchronizeField();
            if (_groupMembers != null)
            {
                // One transaction is opened on the first non-null model among the members.
                var model = _groupMembers.Select(m => m.LinkedObject?.Model).FirstOrDefault(m => m != null);
                model?.beginTransaction();
                try
                {
                    // Only members whose value differs are set, and in a user edit each records
                    // its own undo step first. The group stores the value and counts a change
                    // whatever each member's setValue returns.
                    foreach (var member in _groupMembers)
                        if (!Equals(member.getValueAsObject(), value))
                        {
                            if (_isUserEdit)
                                member.SetMemento();
                            member.setValue(value);
                        }
                }
                finally
                {
                    model?.endTransaction();
                }
                // The group runs no callbacks and sends no messages itself; its members do.
                _value = value;
                _changeCount++;
                return;
            }
            // EqualityComparer uses Equals, so for a reference type without value equality a new
            // instance with the same contents still counts as a change.
            if (EqualityComparer<T>.Default.Equals(_value, value))
                return;
            // The snapshot is registered once, and only now that a real change is certain.
            if (_hasPendingMemento)
            {
                _hasPendingMemento = false;
                registerMemento(_pendingMemento);
            }
            _value = value;
            writeField(value);
            _changeCount++;
            OnChange?.Invoke(this);
            // OnChange fires for every change, OnChangedByModel only for changes not made through
            // parseWithCheckSetMemento.
            if (!_isUserEdit)
                OnChangedByModel?.Invoke(this);
            // Detached copies, and owners with notification off, change silently; otherwise both
            // messages go out in this order.
            if (!_isDetached && LinkedObject != null && LinkedObject.IsChangeNotificationEnabled)
            {
                MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, this);
                MessageBus.sendMessage(MessageDefinitions.PropertyValueChanged, this);
            }
        }

        /// <summary> Turns a value of another type (a number, an enum, text) into the property's type. </summary>
        protected virtual bool tryConvert(object value, out T result)
        {
            if (value is T typed)
            {
                result = typed;
                return true;
            }
            result = default(T);
            // Null succeeds only for reference or Nullable types; for CProperty<int> it fails, and
            // setValue(object) then reports a parse error.
            if (value == null)
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            // Text is read with the same rules as parse.
            if (value is string text)
                return tryParse(text, out result);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                // Example: an int 3 for CProperty<double> becomes 3.0 through ChangeType. An int
                // for an enum type becomes the member with that underlying value, even if the enum
                // defines no such member.
                if (type.IsEnum)
                    result = (T)Enum.ToObject(type, value);
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    result = (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
        #endregion

        #region Text
        /// <summary> Reads a value from its text form. </summary>
        protected virtual bool tryParse(string str, out T value)
        {
            // The result counts only if it is a T or null; any other type returned by fromText is
            // a failure.
            if (CPropertyHelper.fromText(str, typeof(T), LinkedObject, out var parsed) && (parsed is T || parsed == null))
            {
                value = parsed == null ? default(T) : (T)parsed;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary> The display text: a number in its Format and the culture's decimal separator (the report shows it); other values in their text form. </summary>
        public override string ToString()
        {
            synchronizeField();
            // Enums are IFormattable but are sent to toText. Numbers use Format and the current
            // culture, so this text may not parse back, which is why toText exists.
            return (object)_value is IFormattable formattable && !(_value is Enum) ? formattable.ToString(Format, CultureInfo.CurrentCulture) : CPropertyHelper.toText(_value);
        }

        /// <summary> The text form that parse reads back exactly (the project file keeps it): a number round-trip, other values as ToString(). </summary>
        public string toText()
        {
            synchronizeField();
            // Only numbers differ from ToString: they skip Format and culture.
            return (object)_value is IFormattable && !(_value is Enum) ? CPropertyHelper.toText(_value) : ToString();
        }

        public virtual bool parse(string str)
        {
            _parseError = string.Empty;
            if (!tryParse(str, out var value))
            {
                _parseError = string.Format("Значение «{0}» не подходит для свойства «{1}».", str, DisplayName);
                return false;
            }
            // Text that cannot be read fails here; limit refusals come from checkValue inside
            // setValue.
            return setValue(value);
        }

        public bool parseWithCheckSetMemento(string str)
        {
            synchronizeField();
            // Entering the current value leaves the counter unchanged, so the result is false and
            // no undo step is kept.
            int changes = _changeCount;
            _pendingMemento = getCopyValueAsObject();
            // A group takes no snapshot of its own, because each changed member records one in
            // applyValue.
            _hasPendingMemento = _groupMembers == null;
            _isUserEdit = true;
            try
            {
                return parse(str) && _changeCount != changes;
            }
            finally
            {
                // Runs even if parse throws, so later model-driven changes are not treated as user
                // edits and cannot register this snapshot.
                _isUserEdit = false;
                _hasPendingMemento = false;
                _pendingMemento = null;
            }
        }

        public string GetParseError()
        {
            return _parseError;
        }

        protected void setParseError(string error)
        {
            _parseError = error ?? string.Empty;
        }

        public virtual string ToFormattedString()
        {
            synchronizeField();
            // IObject is checked before IFormattable; Format applies only when one is set.
            switch ((object)_value)
            {
                case null:
                    return string.Empty;
                case IObject obj:
                    return obj.getName();
                case IFormattable formattable when !string.IsNullOrEmpty(Format):
                    return formattable.ToString(Format, CultureInfo.CurrentCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.CurrentCulture);
                default:
                    return _value.ToString();
            }
        }
        #endregion

        #region User edits and undo
        public void onValueChangedByUser()
        {
            // A group passes the notification to its members, because createGroupProperty cleared
            // the group's own callbacks.
            if (_groupMembers != null)
                foreach (var member in _groupMembers)
                    member.onValueChangedByUser();
            else
                OnChangedByUser?.Invoke(this);
        }

        public void SetMemento()
        {
            if (_groupMembers != null)
                foreach (var member in _groupMembers)
                    member.SetMemento();
            else
                registerMemento(getCopyValueAsObject());
        }

        private void registerMemento(object oldValue)
        {
            var model = LinkedObject?.Model;
            // No undo step is recorded without an owner model, on a detached copy, or when undo is
            // disabled.
            if (model == null || _isDetached || !IsMementoEnabled)
                return;
            model.SetMemento(new CCaretaker { Memento = new CMemento(new CPropertyValueCommand(this, oldValue)) });
        }
        #endregion

        #region Copies
        /// <summary> A copy that keeps the value and the description but no longer writes the owner's field. </summary>
        public virtual object Clone()
        {
            // MemberwiseClone keeps the description settings and callbacks; clearing the binding
            // fields afterwards stops the copy from touching the owner.
            var copy = (CProperty<T>)MemberwiseClone();
            // getValue reads the owner's current value before it is copied.
            copy._value = (T)CPropertyHelper.copyValue(getValue());
            copy._member = null;
            copy._getter = null;
            copy._setter = null;
            copy._groupMembers = null;
            copy._isDetached = true;
            copy._hasPendingMemento = false;
            copy._pendingMemento = null;
            return copy;
        }

        public bool IsUndefinedState =>
            _groupMembers != null && _groupMembers.Select(m => m.ToString()).Distinct().Count() > 1;

        public IProperty createGroupProperty(IObject group, List<IProperty> members)
        {
            var copy = (CProperty<T>)Clone();
            copy.LinkedObject = group;
            copy._groupMembers = members;
            copy.OnChange = copy.OnChangedByUser = copy.OnChangedByModel = null;
            // The group is read-only if any member is, and visible only if every member is.
            copy.IsReadOnly = members.Any(m => m.IsReadOnly);
            copy.IsVisible = members.All(m => m.IsVisible);
            return copy;
        }
        #endregion
    }
}

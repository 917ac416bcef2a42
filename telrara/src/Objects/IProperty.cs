using System;
using System.Collections.Generic;

namespace telrara.Objects
{
    /// <summary>
    /// An untyped view of an object's property: its name and look in the property grid and the
    /// report, its value as object or text, and the edit paths (plain, by the user with an undo record).
    /// </summary>
    public interface IProperty : ICloneable
    {
        string Name { get; set; }
        IObject LinkedObject { get; set; }
        string DisplayName { get; set; }
        string Category { get; set; }
        string Format { get; set; }
        string MeasureUnit { get; set; }
        string ToolTip { get; set; }
        string EditorType { get; set; }
        bool IsVisible { get; set; }
        bool IsReadOnly { get; set; }
        bool isInReport { get; set; }
        bool isAffectsTheResult { get; set; }
        /// <summary> Whether the property is written to the project file. </summary>
        bool IsSerializable { get; set; }
        bool IsVisibleForGroupObject { get; set; }
        /// <summary> For a group's property: the members hold different values. </summary>
        bool IsUndefinedState { get; }
        int Order { get; set; }
        int Tag { get; set; }
        double WidthEditField { get; set; }
        double MinWidthEditField { get; set; }
        Type ValueType { get; }

        /// <summary> Called with the property after every change of the value. </summary>
        Action<object> OnChange { get; set; }
        /// <summary> Called with the property after an edit by the user (onValueChangedByUser). </summary>
        Action<object> OnChangedByUser { get; set; }
        /// <summary> Called with the property after a change that did not come from a user edit. </summary>
        Action<object> OnChangedByModel { get; set; }
        void setOnChange(Action<object> onChange);
        void setOnChangedByUser(Action<object> onChangedByUser);

        void synchronizeField();
        object getValueAsObject();
        /// <summary> The value, copied where it is a list, a dictionary or a cloneable object. </summary>
        object getCopyValueAsObject();
        /// <summary> Sets the value (converted to the property's type); false when it cannot be converted or is outside the limits. </summary>
        bool setValue(object value);
        /// <summary> Puts back a value kept for undo, bypassing the limits. </summary>
        void restoreValue(object value);
        /// <summary> Reads the value from its text form (toText() or ToString()). </summary>
        bool parse(string str);
        /// <summary> A user edit: parses, checks the limits and records an undo step; true when the value changed. </summary>
        bool parseWithCheckSetMemento(string str);
        string GetParseError();
        string ToFormattedString();
        /// <summary> The text form that parse reads back exactly (the project file keeps it). </summary>
        string toText();
        /// <summary> Runs OnChangedByUser (the editors call it after a user edit). </summary>
        void onValueChangedByUser();
        /// <summary> Records the current value as an undo step before a change made in place. </summary>
        void SetMemento();
        /// <summary> A copy for a group object, whose edits go to every member's property. </summary>
        IProperty createGroupProperty(IObject group, List<IProperty> members);
    }
}

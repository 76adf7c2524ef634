// Stand-in for Sirenix.OdinInspector (Odin Inspector): inspector-only attributes and the self-validation types; nothing runs them.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HorizontalGroupAttribute : Attribute
    {
        public string GroupID { get; }
        public HorizontalGroupAttribute(string group) { GroupID = group; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        public string GroupID { get; }
        public bool ShowLabel { get; }
        public BoxGroupAttribute(string group, bool showLabel = true) { GroupID = group; ShowLabel = showLabel; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public string GroupID { get; }
        public bool Expanded { get; }
        public FoldoutGroupAttribute(string groupName) { GroupID = groupName; }
        public FoldoutGroupAttribute(string groupName, bool expanded) { GroupID = groupName; Expanded = expanded; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition { get; }
        public ShowIfAttribute(string condition) { Condition = condition; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public string Message { get; }
        public InfoBoxAttribute(string message) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool ShowFoldout { get; set; }
        /// <summary>
        /// Defaults to false here, whereas Odin's attribute defaults DraggableItems to true.
        /// </summary>
        public bool DraggableItems { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredListLengthAttribute : Attribute
    {
        public int MinLength { get; set; }
    }

    /// <summary>
    /// Only one member, while Odin's Units enum lists many more.
    /// </summary>
    public enum Units
    {
        RoundsPerSecond,
    }

    [AttributeUsage(AttributeTargets.All)]
    public class UnitAttribute : Attribute
    {
        public Units Base { get; }
        public UnitAttribute(Units unit) { Base = unit; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IncludeMyAttributesAttribute : Attribute { }

    /// <summary>
    /// Nothing here calls Validate; Odin's validation system calls it on implementing objects and
    /// shows the errors and warnings they add.
    /// </summary>
    public interface ISelfValidator
    {
        void Validate(SelfValidationResult result);
    }

    // Keeps what validators add, so a caller may read it back.
    public class SelfValidationResult
    {
        public enum ResultType { Error, Warning }

        public class ResultItem
        {
            public ResultType ResultType { get; internal set; }
            public string Message { get; internal set; }
            public UnityEngine.Object SelectionObject { get; private set; }

            public ResultItem SetSelectionObject(UnityEngine.Object obj) { SelectionObject = obj; return this; }
        }

        private readonly List<ResultItem> _items = new List<ResultItem>();

        public ResultItem AddError(string error) => Add(ResultType.Error, error);
        public ResultItem AddWarning(string warning) => Add(ResultType.Warning, warning);

        private ResultItem Add(ResultType type, string message)
        {
            var item = new ResultItem { ResultType = type, Message = message };
            _items.Add(item);
            return item;
        }
    }
}

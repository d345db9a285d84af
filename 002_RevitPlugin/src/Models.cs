/*
 * Plain data classes for the plugin's WPF views: category choices, parameter descriptions with
 * display helpers, selectable schedules, and named export presets that store category and
 * parameter names as strings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using bo;

namespace RevitPlugin
{
    public class CategoryOption
    {
        public string Name { get; set; } = string.Empty;
        public string OriginalName { get; set; } = string.Empty;
        public Category Category { get; set; }
        public bool IsFromLinkOnly { get; set; }
    }

    public class ParameterInfo
    {
        public string Name { get; set; } = string.Empty;
        public string ParameterType { get; set; } = string.Empty;
        public bool IsReadOnly { get; set; }
        public bool IsMandatory { get; set; } = false;
        /// <summary>
        /// Names of the categories this parameter belongs to; starts empty.
        /// </summary>
        public HashSet<string> BelongsToCategories { get; set; } = new HashSet<string>();

        /// <summary>
        /// Computed on every read; no class here raises change notifications, so bindings will not
        /// see later changes to IsMandatory or ParameterType.
        /// </summary>
        public Visibility IsMandatoryVisibility => IsMandatory ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Teal only when ParameterType equals the cf.Ba() value, otherwise OrangeRed, including
        /// for the empty default.
        /// </summary>
        public Brush TypeColorBrush => ParameterType == cf.Ba() ? Brushes.Teal : Brushes.OrangeRed;
    }

    public class ScheduleInfo
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; } = string.Empty;
        public ElementId Id { get; set; }
    }

    public class ExportPreset
    {
        public string Name { get; set; } = string.Empty;
        public List<string> Categories { get; set; } = new List<string>();
        public List<string> Parameters { get; set; } = new List<string>();
    }
}

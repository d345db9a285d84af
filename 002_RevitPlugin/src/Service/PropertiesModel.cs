/*
 * Holds one property's description, units, visibility, English and other-language labels, and
 * Revit parameter settings, with a value that accumulates across assignments.
 */
using System.Collections.Generic;

namespace RevitPlugin.Service
{
    class PropertiesModel
    {

        public PropertiesModel()
        {
            valueItems = new List<string>();
        }

        public string description { get; set; }
        /// <summary>
        /// Setting value appends to valueItems instead of replacing it, and reading joins the
        /// pieces with spaces: assigning "12" then "mm" makes value return "12 mm".
        /// </summary>
        public string value {
            get
            {
                return string.Join(" ", valueItems);
            }
            set
            {
                valueItems.Add(value);
            }
        }

        public List<string> valueItems { get; set; }
        public string Units { get; set; }
        public bool Visible { get; set; }
        public string engtext { get; set; }
        public string svText { get; set; }
        public string parameterName { get; set; }
        public string parameterType { get; set; }
        public string parameterGroup { get; set; }
        public bool isInstanceParameter { get; set; }
    }
}

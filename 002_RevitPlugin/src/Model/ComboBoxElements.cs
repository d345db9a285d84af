/*
 * Holds text and value pairs for combo box entries, plus a list type of them that can start empty
 * or be seeded from any sequence.
 */
using System.Collections.Generic;
using RevitPlugin.Base;

namespace RevitPlugin.Model
{
    class ComboBoxElements
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }

    class ComboBoxElementsList : List<ComboBoxElements>
    {
        public ComboBoxElementsList() : base() { }
        public ComboBoxElementsList(IEnumerable<ComboBoxElements> pItems) : base(pItems) { }
    }
}

/*
 * Represents a parsed XML element as a tree node with its name, text value, attribute name and
 * value pairs, parent link and children, plus a list type of such nodes. The constructor gives
 * each new node empty attribute and child lists and no parent, so those lists can be read without
 * null checks.
 */
using System;
using System.Collections.Generic;

namespace RevitPlugin.Model
{
    public class XMLModel
    {
        public XMLModel()
        {
            listXMLAttribute = new System.Collections.Generic.List<XMLAttributeModel>();
            ChildClasses = new System.Collections.Generic.List<XMLModel>();
            ParentClass = null;
        }
        public int id { get; set; }
        public string node { get; set; }
        public List<XMLAttributeModel> listXMLAttribute { get; set; }
        public string Value { get; set; }
        public int ParentId { get; set; }
        public XMLModel ParentClass { get; set; }
        public List<XMLModel> ChildClasses { get; set; }
    }

    public class XMLAttributeModel
    {
        public string attributeName
        {
            get;set;
        }
        public string attributeValue
        {
            get; set;
        }
       
    }

    public class XMLModelList : List<XMLModel>
    {
        public XMLModelList() : base()
        { }

        public XMLModelList(List<XMLModel> pItems) : base(pItems)
        { }

        /// <summary>
        /// Defers to the base object equality, so two lists holding the same nodes are equal only
        /// if they are the same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }
}

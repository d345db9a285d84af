/*
 * Loads XML files with LINQ to XML and mirrors them as XMLModel nodes. It builds either a flat
 * XMLModelList joined by ParentId, or a tree joined by ParentClass and ChildClasses. Both builders
 * number nodes from the shared Id counter in document pre-order, so a parent always gets a smaller
 * id than its descendants. getXElement reports a missing or unreadable file as null. Callers pass
 * its result to the tree builder and then search the tree with getXMLModelbyNodeName.
 */
using RevitPlugin.Base;
using RevitPlugin.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace RevitPlugin.Service
{
    internal class XMLService : BaseClass
    {
        /// <summary>
        /// Starts at 1 and is never reset, so ids stay unique across every read made by one
        /// instance. The flat list uses 0 as the root's ParentId, an id no node gets.
        /// </summary>
        private int Id = 1;
        /// <summary>
        /// readXML(string) appends to this list without clearing it, so repeated calls return the
        /// nodes of every file read so far.
        /// </summary>
        private XMLModelList xmlModelList;

        public XMLService()
        {
            xmlModelList = new XMLModelList();
        }

        public XElement getXElement(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    return XElement.Load(filePath);
                }
                else
                {
                    // A missing file is recorded as an IO broken rule instead of being thrown.
                    addBrokenRule("File not found", Base.ErrorTypeEnums.IO);
                    return null;
                }
            }
            catch
            {
                // Any load failure, such as malformed XML, is reported through CatchError and
                // turned into null.
                ExtensionMethodsBase.CatchError("Unable to read XML File.");
                return null;
            }
        }

        public override void CheckBrokenRules()
        {
        }

        public XMLModelList readXML(string xMLPath)
        {
            XElement loadedXdocument = XElement.Load(xMLPath);
            readXML(loadedXdocument, 0);

            return xmlModelList;
        }

        /// <summary>
        /// Pre-order walk: the node takes the current Id and is added before its children, which
        /// receive that id as their ParentId. Example, starting from Id 1:
        /// &lt;a&gt;&lt;b/&gt;&lt;c/&gt;&lt;/a&gt; gives a=1 with parent 0, b=2 with parent 1, c=3
        /// with parent 1.
        /// </summary>
        private void readXML(XElement element, int parentId)
        {
            XMLModel xMLModel = new XMLModel();

            xMLModel.node = element.Name.LocalName;
            // Only leaf elements keep text; an element with child elements gets an empty Value. So
            // <a><b>5</b></a> stores "" for a and "5" for b.
            xMLModel.Value = element.HasElements ? "" : element.Value;
            xMLModel.ParentId = parentId;
            xMLModel.id = Id;

            foreach (XAttribute xAttribute in element.Attributes())
            {
                xMLModel.listXMLAttribute.Add(new XMLAttributeModel()
                {
                    attributeValue = xAttribute.Value,
                    attributeName = xAttribute.Name.LocalName

                });
            }

            xmlModelList.Add(xMLModel);

            Id++;

            foreach (var child in element.Elements())
            {
                readXML(child, xMLModel.id);
            }
        }

        /// <summary>
        /// Reads the selected xml file from its element
        /// </summary>
        /// <param name="element">target element</param>
        /// <param name="parent">if given, will get added as its child</param>
        /// <returns></returns>
        public XMLModel readXML(XElement element, XMLModel parent = null)
        {
            XMLModel xMLModel = new XMLModel();

            xMLModel.node = element.Name.LocalName;
            xMLModel.Value = element.HasElements ? "" : element.Value;
            xMLModel.id = Id;
            xMLModel.ParentClass = parent;
            // Attaching each node here means the whole tree is complete once the root call returns
            // the root node.
            if (parent != null) { parent.ChildClasses.Add(xMLModel); }

            foreach (XAttribute xAttribute in element.Attributes())
            {
                xMLModel.listXMLAttribute.Add(new XMLAttributeModel()
                {
                    attributeValue = xAttribute.Value,
                    attributeName = xAttribute.Name.LocalName
                });
            }

            Id++;

            foreach (var child in element.Elements())
            {
                readXML(child, xMLModel);
            }

            return xMLModel;
        }

        /// <summary>
        /// Depth-first search that includes the start node and also looks below matches, returning
        /// hits in document order. Names compare exactly, including case. The optional list is the
        /// accumulator passed down through the recursion.
        /// </summary>
        public List<XMLModel> getXMLModelbyNodeName(XMLModel xMLModel, string NodeName, List<XMLModel> xMLModelList = null)
        {
            if (xMLModelList == null) { xMLModelList = new XMLModelList(); }
            if (xMLModel.node == NodeName)
            {
                xMLModelList.Add(xMLModel);
            }
            foreach (var item in xMLModel.ChildClasses)
            {
                getXMLModelbyNodeName(item, NodeName, xMLModelList);
            }
            return xMLModelList;
        }

        internal string getFamilyName(string xMLPath)
        {
            // Takes the first "generalinfo" node and turns commas into spaces in its
            // "air-handler-unit-term"; a missing node or attribute throws, and a file that is
            // missing or cannot be parsed gives null after getXElement recorded the problem.
            XElement xElement = getXElement(xMLPath);
            if (xElement == null) return null;
            XMLModel xMLModel = readXML(xElement);
            List<XMLModel> xMLmodels = getXMLModelbyNodeName(xMLModel, "generalinfo");
            string familyName = xMLmodels[0].listXMLAttribute.Find(m => m.attributeName == "air-handler-unit-term").attributeValue.Replace(",", " ");
            return familyName;
        }
    }
}

/*
 * Wraps a module's parsed XML tree and turns each connection node inside it into a connection
 * object whose sizes, vectors and classification come from XML attributes. Setting
 * ModuleModel.xMLModel runs the node search through XMLService and appends one connection per
 * match to con. Setting connection.connectionXML caches four child node lists and parses the enum
 * attributes; the geometry getters then re-read those cached lists on every call. Sizes and the
 * insertion point are parsed with the invariant culture and passed through MmToFoot, while
 * directional and rotational vectors are used as stored.
 */
using RevitPlugin.Base;
using RevitPlugin.Service;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RevitPlugin.Model
{
   public class ModuleModel
    {
        XMLService xmlService;
        public ModuleModel()
        {
            Selected = true;
            xmlService = new XMLService();
            con = new List<connection>();
            
        }

        public string ModuleType { get; set; }
        public string Module { get; set; }
        public bool Selected { get; set; }
        public List<connection> con { get; set; }

        /// <summary>
        /// This backing property is public with its own setter, so assigning it directly skips the
        /// connection parsing done by xMLModel.
        /// </summary>
        public XMLModel _xMLModel { get; set; }
        public XMLModel xMLModel
        {
            get { return _xMLModel; }
            set
            {
                // Connections are appended, not replaced: assigning xMLModel twice leaves the
                // first tree's connections in con alongside the second's.
                xmlService.getXMLModelbyNodeName(value, "connection").ForEach(m => { con.Add(new connection(m)); });
                _xMLModel = value;
            }
        }
    }

    public class connection
    {
        XMLService xmlService;

        public connection(XMLModel xmlModel)
        {
            xmlService = new XMLService();
            // connectionXML has only a setter, so all node lookup and attribute parsing for a
            // connection happens here at construction.
            connectionXML = xmlModel;

        }

        public double Height
        {
            get
            {
                List<string> attributeValue = new List<string>();
                // For a rectangle the value is the height attribute of the first child of the
                // first sizeattributes node, e.g. height="300" yields 300 passed through MmToFoot;
                // any other shape uses that child's text, so a circle returns the same number for
                // Height and width.
                if (ConnectorGeometryType == EnumConnectorGeometryType.Rectangle)
                {
                    attributeValue = xmlArea.FirstOrDefault().ChildClasses.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "height").Select(m => m.attributeValue).ToList();
                }
                else
                {
                    attributeValue.Add(xmlArea.FirstOrDefault().ChildClasses.FirstOrDefault().Value);
                }
                // First throws when no matching attribute or value was collected, and a missing
                // sizeattributes node makes the FirstOrDefault member access above throw.
                return Convert.ToDouble(attributeValue.First(), CultureInfo.InvariantCulture).MmToFoot();

            }
        }

        public double width
        {
            get
            {
                List<string> attributeValue = new List<string>();
                if (ConnectorGeometryType == EnumConnectorGeometryType.Rectangle)
                {
                    // Mirrors Height but reads the width attribute for rectangles; circles take
                    // the same child text value.
                    attributeValue = xmlArea.FirstOrDefault().ChildClasses.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "width").Select(m => m.attributeValue).ToList();
                }
                else
                {
                    attributeValue.Add(xmlArea.FirstOrDefault().ChildClasses.FirstOrDefault().Value);
                }
                return Convert.ToDouble(attributeValue.First(), CultureInfo.InvariantCulture).MmToFoot();
            }
        }

        public Autodesk.Revit.DB.XYZ directionalVector
        {
            get
            {

                // Each axis comes from the x, y or z attribute of the first directional-vector
                // node, parsed with the invariant culture so "0.5" reads the same under any
                // locale.
                var x = xmlDirectionalVector.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "x").Select(m => m.attributeValue);
                var y = xmlDirectionalVector.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "y").Select(m => m.attributeValue);
                var z = xmlDirectionalVector.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "z").Select(m => m.attributeValue);
                return new Autodesk.Revit.DB.XYZ(Convert.ToDouble(x.First(), CultureInfo.InvariantCulture), Convert.ToDouble(y.First(), CultureInfo.InvariantCulture), Convert.ToDouble(z.First(), CultureInfo.InvariantCulture));
            }
        }

        public Autodesk.Revit.DB.XYZ rotationalVector
        {
            get
            {

                // Rotation values are returned unconverted, like the directional vector.
                var x = xmlRotation.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "x").Select(m => m.attributeValue);
                var y = xmlRotation.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "y").Select(m => m.attributeValue);
                var z = xmlRotation.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "z").Select(m => m.attributeValue);
                return new Autodesk.Revit.DB.XYZ(Convert.ToDouble(x.First(), CultureInfo.InvariantCulture), Convert.ToDouble(y.First(), CultureInfo.InvariantCulture), Convert.ToDouble(z.First(), CultureInfo.InvariantCulture));
            }
        }

        public Autodesk.Revit.DB.XYZ insertionPointVector
        {
            get
            {
                var x = insertionPoint.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "x").Select(m => m.attributeValue);
                var y = insertionPoint.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "y").Select(m => m.attributeValue);
                var z = insertionPoint.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "z").Select(m => m.attributeValue);
                // Unlike the two direction vectors, each insertion-point coordinate is passed
                // through MmToFoot.
                return new Autodesk.Revit.DB.XYZ(Convert.ToDouble(x.First(), CultureInfo.InvariantCulture).MmToFoot(), Convert.ToDouble(y.First(), CultureInfo.InvariantCulture).MmToFoot(), Convert.ToDouble(z.First(), CultureInfo.InvariantCulture).MmToFoot());
            }
        }

        /// <summary>
        /// Filled only by the connectionXML setter; each getter queries these lists again on every
        /// access.
        /// </summary>
        List<XMLModel> xmlArea;
        List<XMLModel> xmlDirectionalVector;
        List<XMLModel> xmlRotation;
        List<XMLModel> insertionPoint;
        public XMLModel connectionXML
        {
            set
            {
                xmlArea = xmlService.getXMLModelbyNodeName(value, "sizeattributes");
                xmlDirectionalVector = xmlService.getXMLModelbyNodeName(value, "directional-vector");
                xmlRotation = xmlService.getXMLModelbyNodeName(value, "rotational-vector");
                insertionPoint = xmlService.getXMLModelbyNodeName(value, "insertion-point");
                // Any connectiontype other than "c" becomes Rectangle; a missing attribute gives
                // the enum's zero value through FirstOrDefault.
                ConnectorGeometryType = value.listXMLAttribute.Where(m => m.attributeName == "connectiontype").Select(m => m.attributeValue == "c" ? EnumConnectorGeometryType.Circle : EnumConnectorGeometryType.Rectangle).FirstOrDefault();
                // Enum.Parse is case-sensitive and throws on an unknown name; since this sits
                // outside the try block, that exception leaves the constructor.
                connectorsType = value.listXMLAttribute.Where(m => m.attributeName == "systemtype").Select(m => (EnumConnectorsSystemType)Enum.Parse(typeof(EnumConnectorsSystemType),m.attributeValue)).FirstOrDefault();
                // Find returns null when no id attribute exists, so this line then throws.
                ConnectionId = value.listXMLAttribute.Find(m => m.attributeName == "id").attributeValue;
                // Ducts is set first so it remains if the next line throws; a missing connectors
                // attribute still overwrites it with the enum's zero value.
                connectors = EnumConnectors.Ducts;
                try
                {
                    // Only "p" selects Pipes; every other value selects Ducts.
                    connectors = value.listXMLAttribute.Where(m => m.attributeName == "connectors").Select(m => m.attributeValue == "p" ? EnumConnectors.Pipes : EnumConnectors.Ducts).FirstOrDefault();
                    // An exception here, such as an unknown pipesystemtype name, is swallowed,
                    // leaving PipeConnectorsType at its default while connectors keeps the value
                    // just parsed.
                    PipeConnectorsType = value.listXMLAttribute.Where(m => m.attributeName == "pipesystemtype").Select(m => (EnumPipeConnectorsSystemType)Enum.Parse(typeof(EnumPipeConnectorsSystemType), m.attributeValue)).FirstOrDefault();
                }
                catch { }

            }
        }
        public EnumConnectorGeometryType ConnectorGeometryType { get; private set; }
        public EnumConnectorsSystemType connectorsType { get; private set; }
        public EnumPipeConnectorsSystemType PipeConnectorsType { get; private set; }
        public EnumConnectors connectors { get; private set; }
        public string ConnectionId { get; set; }
    }
}

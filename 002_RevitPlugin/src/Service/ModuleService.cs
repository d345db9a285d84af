using System;
using System.Collections.Generic;
using System.Linq;
using RevitPlugin.Base;
using RevitPlugin.Model;

namespace RevitPlugin.Service
{
    /// <summary>
    /// گرفتن مدول ها
    /// </summary>
    class ModuleService : BaseClass
    {
        XMLService xmlService;
        XMLModelList xmlModelList;
        public ModuleService()
        {
            xmlService = new XMLService();
            xmlModelList = new XMLModelList();
        }

        public override void CheckBrokenRules()
        {
        }

        /// <summary>
        /// چک کردن ورژن فایل اکسی مل
        /// </summary>
        internal bool checkForXMLVersion(string xMLpath)
        {
            // Null is passed as the second argument to readXML throughout this class. A file that
            // is missing or cannot be parsed gives no element.
            var xElement = xmlService.getXElement(xMLpath);
            if (xElement == null)
                return false;
            var baseXML = xmlService.readXML(xElement, null);

            var versionInXML = xmlService.getXMLModelbyNodeName(baseXML, "revit-xml");
            if (versionInXML == null)
                return false;

            if (versionInXML.Count() == 0)
                return false;

            // Only the first revit-xml node is checked, and its version attribute must equal "1.1"
            // exactly as a string.
            if (versionInXML.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "version").Count() == 0)
                return false;

            if (versionInXML.FirstOrDefault().listXMLAttribute.Where(m => m.attributeName == "version").FirstOrDefault().attributeValue != "1.1")
                return false;


            return true;
        }

        /// <summary>
        /// گرفتن لیست مدول ها از فایل اکسی مل
        /// </summary>
        internal List<ModuleModel> GetModuleList(string xMLpath)
        {
            // xmlModelList is a field, so it is emptied first and modules from earlier files do not
            // appear again in the result.
            xmlModelList.Clear();
            var baseXML = xmlService.readXML(xmlService.getXElement(xMLpath), null);

            var modules = xmlService.getXMLModelbyNodeName(baseXML, "module");

            foreach (var itemXML in modules)
                xmlModelList.Add(itemXML);

            // Type 0 maps to Unit and every other integer to Component; a module missing the type
            // or refdxf attribute makes Find return null and throws.
            var result = xmlModelList.Where(m => m.node == "module").Select(m => new ModuleModel()
            {
                ModuleType = Convert.ToInt32(m.listXMLAttribute.Find(m2 => m2.attributeName == "type").attributeValue) == 0 ? EnumModuleType.Unit.ToString() : EnumModuleType.Component.ToString(),
                Module = m.listXMLAttribute.Find(m1 => m1.attributeName == "refdxf").attributeValue,
                xMLModel = m
            }).ToList();

            return result;

        }

    }
}

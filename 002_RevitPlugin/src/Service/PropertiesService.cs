/*
 * Turns an XML description of modules into flat lists of PropertiesModel. Each public method loads
 * the file through XMLService into a tree of XMLModel nodes and collects nodes by name with
 * getXMLModelbyNodeName. It then copies child values and attributes into new PropertiesModel
 * objects. Module-specific lookups use the "module" whose "refdxf" attribute equals the selected
 * module's Module string. Every call starts a fresh list in propertyModelList, so a list returned
 * earlier is left untouched and the field holds only the latest call's list.
 */
using RevitPlugin.Base;
using RevitPlugin.Language;
using RevitPlugin.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitPlugin.Service
{
    internal class PropertiesService
    {
        /// <summary>
        /// One XMLService per instance, so its running node id keeps increasing over every file
        /// this service reads.
        /// </summary>
        private XMLService xmlService;
        private XMLModelList xmlModelList;
        private List<PropertiesModel> propertyModelList;

        public PropertiesService()
        {
            xmlService = new XMLService();
            xmlModelList = new XMLModelList();
        }

        /// <summary>
        /// Reads simple table rows: every "row" node anywhere in the tree becomes one property,
        /// built from its children by their position.
        /// </summary>
        public List<PropertiesModel> getProperties(string xMLPath)
        {
            propertyModelList = new List<PropertiesModel>();

            // The null second argument selects the overload that builds a linked XMLModel tree. A
            // missing or unreadable file makes getXElement return null, and reading that null
            // element then throws.
            XMLModel xMLModel = xmlService.readXML(xmlService.getXElement(xMLPath), null);
            List<XMLModel> modelParameters = xmlService.getXMLModelbyNodeName(xMLModel, "row");

            foreach (XMLModel item in modelParameters)
            {
                var property = new PropertiesModel();

                foreach (XMLModel child in item.ChildClasses)
                {
                    // Position decides the field: the first child is the description, the last
                    // child is Units and any child in between is value. Example: children A, B, C
                    // give description A, value B, Units C. A single child gives only a
                    // description. With four children, value holds the third, because later middle
                    // children overwrite earlier ones.
                    if (child == item.ChildClasses.First())
                    {
                        property.description = child.Value;
                    }
                    else if (child == item.ChildClasses.Last() && child != item.ChildClasses.First())
                    {
                        property.Units = child.Value;
                    }
                    else
                    {
                        property.value = child.Value;
                    }
                }
                // Rows without children are dropped rather than added as empty properties.
                if (item.ChildClasses.Count() != 0) { propertyModelList.Add(property); }
            }

            return propertyModelList;
        }

        /// <summary>
        /// Reads the "module-parameters" of the selected module. Parameters whose "visible"
        /// attribute is not "1" are skipped unless getAll is true.
        /// </summary>
        public List<PropertiesModel> getProperties(string xMLPath, ModuleModel SelectedModuleModel, bool getAll = false)
        {
            propertyModelList = new List<PropertiesModel>();

            XMLModel xMLModel = xmlService.readXML(xmlService.getXElement(xMLPath), null);
            List<XMLModel> xMLmodules = xmlService.getXMLModelbyNodeName(xMLModel, "module");

            // Every module with a matching refdxf contributes, so duplicate modules add their
            // parameters in document order.
            foreach (var xmlItem in xMLmodules)
            {
                // A module without a refdxf attribute throws here, since Find returns nothing and
                // attributeValue is then read from it.
                if (SelectedModuleModel.Module == xmlItem.listXMLAttribute.Find(m => m.attributeName == "refdxf").attributeValue)
                {
                    var moduleParameters = xmlItem.ChildClasses.Find(m => m.node == "module-parameters");
                    // A matching module without "module-parameters" ends the whole search and
                    // returns whatever earlier matching modules added.
                    if (moduleParameters == null) return propertyModelList;

                    foreach (var parameter in moduleParameters.ChildClasses)
                    {
                        var property = new PropertiesModel();
                        if (parameter.node == "parameter")
                        {
                            // The element text is stored before the visibility check, but the
                            // property is kept only if it is added below.
                            property.value = parameter.Value;
                            try
                            {
                                // An absent "visible" attribute throws and is handled like any
                                // other missing attribute in the catch below.
                                property.Visible = parameter.listXMLAttribute.Find(m => m.attributeName == "visible").attributeValue == "1" ? true : false;
                                if (property.Visible || getAll)
                                {
                                    // The description attribute follows the current language:
                                    // "svtext" for Swedish, "engtext" otherwise.
                                    string descriptionText = Helper.CurrentLanguage.Name == Language.EnumLanguage.Swedish ? "svtext" : "engtext";
                                    property.description = parameter.listXMLAttribute.Find(m => m.attributeName == descriptionText).attributeValue;
                                    // The unit, parameter-name, parameter-type, parameter-group
                                    // and is-instance attributes must all be present. An
                                    // is-instance of "1" sets isInstanceParameter to true, and any
                                    // other value sets it to false.
                                    property.Units = parameter.listXMLAttribute.Find(m => m.attributeName == "unit").attributeValue;
                                    property.parameterName = parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue;
                                    property.parameterType = parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-type").attributeValue;
                                    property.parameterGroup = parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-group").attributeValue;
                                    property.isInstanceParameter = (parameter.listXMLAttribute.Find(m => m.attributeName == "is-instance").attributeValue == "1" ? true : false);
                                    propertyModelList.Add(property);
                                }
                            }
                            catch
                            {
                                // The log message tries to name the failing parameter; if
                                // parameter-name is itself missing, the second log call is used
                                // instead.
                                try
                                {
                                    ErrorLog.logError("There was an error in parameter of " + xmlItem.node + "on parameter" + parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue, ErrorTypeEnums.File);
                                }
                                catch
                                {
                                    ErrorLog.logError("There was an error in parameter of " + xmlItem.node + ". unable to get parameter name", ErrorTypeEnums.File);
                                }
                                // Rethrowing means one bad parameter aborts the whole call, and
                                // the caller receives no partial list.
                                throw;
                            }
                        }
                    };
                }
            }

            return propertyModelList;
        }

        /// <summary>
        /// Collects unit and parameter-name for each "parameter" child of the duct connection whose
        /// id equals connectorId in the selected module.
        /// </summary>
        public List<PropertiesModel> getConnectionProperties(string xMLPath, ModuleModel SelectedModuleModel, string connectorId)
        {
            propertyModelList = new List<PropertiesModel>();

            XMLModel xMLModel = xmlService.readXML(xmlService.getXElement(xMLPath), null);
            List<XMLModel> xMLmodules = xmlService.getXMLModelbyNodeName(xMLModel, "module");

            foreach (var xmlItem in xMLmodules)
            {
                if (SelectedModuleModel.Module == xmlItem.listXMLAttribute.Find(m => m.attributeName == "refdxf").attributeValue)
                {
                    // The "connection" under "connection-data" with the connector's id is examined; a
                    // module lacking "connection-data" throws here.
                    var connectionData = xmlItem.ChildClasses.Find(m => m.node == "connection-data").ChildClasses.Find(m => m.node == "connection" && m.listXMLAttribute.Find(a => a.attributeName == "id")?.attributeValue == connectorId);

                    // A module without a connection of that id moves on to the next module.
                    if (connectionData?.listXMLAttribute.Find(m => m.attributeName == "id").attributeValue != connectorId) continue;

                    // Only direct "parameter" children of the connection are read; description,
                    // visibility and the other fields stay unset.
                    var connectorParameters = connectionData.ChildClasses.Where(m => m.node == "parameter").ToList();
                    if (connectorParameters == null)
                    {
                        ErrorLog.logError("Connectors parameter not found in module" + SelectedModuleModel.Module + " with connection id " + connectorId, ErrorTypeEnums.File);
                        continue;
                    }

                    foreach (var parameter in connectorParameters)
                    {
                        var property = new PropertiesModel();
                        if (parameter.node == "parameter")
                        {
                            property.value = parameter.Value;
                            try
                            {
                                // A missing unit or parameter-name attribute is logged and
                                // rethrown, which ends the call.
                                property.Units = parameter.listXMLAttribute.Find(m => m.attributeName == "unit").attributeValue;
                                property.parameterName = parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue;
                                propertyModelList.Add(property);
                            }
                            catch
                            {
                                try
                                {
                                    ErrorLog.logError("There was an error in parameter of " + xmlItem.node + "on parameter" + parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue, ErrorTypeEnums.File);
                                }
                                catch
                                {
                                    ErrorLog.logError("There was an error in parameter of " + xmlItem.node + ". unable to get parameter name", ErrorTypeEnums.File);
                                }
                                throw;
                            }
                        }
                    };
                }
            }

            return propertyModelList;
        }

        /// <summary>
        /// Pipe counterpart of getConnectionProperties that reads "pipe-connection-data" instead.
        /// Unlike the other methods, it catches every exception at the end, logs it and returns the
        /// properties gathered so far.
        /// </summary>
        public List<PropertiesModel> getPipeConnectionProperties(string xMLPath, ModuleModel SelectedModuleModel, string connectorId)
        {
            propertyModelList = new List<PropertiesModel>();

            try
            {

                XMLModel xMLModel = xmlService.readXML(xmlService.getXElement(xMLPath), null);
                List<XMLModel> xMLmodules = xmlService.getXMLModelbyNodeName(xMLModel, "module");

                foreach (var xmlItem in xMLmodules)
                {
                    if (SelectedModuleModel.Module == xmlItem.listXMLAttribute.Find(m => m.attributeName == "refdxf").attributeValue)
                    {
                        // A matching module without "pipe-connection-data" throws here. The outer
                        // catch turns that into a log entry and a possibly partial result.
                        var connectionData = xmlItem.ChildClasses.Find(m => m.node == "pipe-connection-data").ChildClasses.Find(m => m.node == "connection" && m.listXMLAttribute.Find(a => a.attributeName == "id")?.attributeValue == connectorId);
                        // Modules with no connection of this id are passed over without logging.
                        if (connectionData != null)
                        {
                            if (connectionData.listXMLAttribute.Find(m => m.attributeName == "id").attributeValue != connectorId) continue;

                            var connectorParameters = connectionData.ChildClasses.Where(m => m.node == "parameter").ToList();
                            if (connectorParameters == null)
                            {
                                ErrorLog.logError("Connectors parameter not found in module" + SelectedModuleModel.Module + " with connection id " + connectorId, ErrorTypeEnums.File);
                                continue;
                            }

                            foreach (var parameter in connectorParameters)
                            {
                                var property = new PropertiesModel();
                                if (parameter.node == "parameter")
                                {
                                    property.value = parameter.Value;
                                    try
                                    {
                                        property.Units = parameter.listXMLAttribute.Find(m => m.attributeName == "unit").attributeValue;
                                        property.parameterName = parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue;
                                        propertyModelList.Add(property);
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            ErrorLog.logError("There was an error in parameter of " + xmlItem.node + "on parameter" + parameter.listXMLAttribute.Find(m => m.attributeName == "parameter-name").attributeValue, ErrorTypeEnums.File);
                                        }
                                        catch
                                        {
                                            ErrorLog.logError("There was an error in parameter of " + xmlItem.node + ". unable to get parameter name", ErrorTypeEnums.File);
                                        }
                                        // The outer handler catches this rethrow, so the error is
                                        // logged twice and the method still returns normally.
                                        throw;
                                    }
                                }
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is recorded; the caller receives the partial list
                // returned below.
                ErrorLog.logError("Exception generated : " + e.Message, ErrorTypeEnums.File);
            }

            return propertyModelList;
        }
    }
}

/*
 * Creates an HVAC duct between two connectors chosen from the current selection in the active
 * Revit document. A first pass over the selected family instances looks on mechanical equipment
 * for a supply-air outlet and records that equipment's level. A second pass looks on the other
 * selected instances for an HVAC connector lying at the same Y coordinate. The duct is then drawn
 * with the first duct type whose name contains "Mitered Elbows". No transaction is started here,
 * so the caller must have one open before Duct.Create modifies the document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace RevitPlugin.Service
{
    [Transaction(TransactionMode.Manual)]
    public class CreateDuctService
    {
        /// <summary>
        /// Returns null when no equipment outlet, no matching second connector, no level or no
        /// mitered duct type is found.
        /// </summary>
        public Autodesk.Revit.DB.Mechanical.Duct CreateDuctBetweenConnectors(UIDocument uiDocument)
        {
            ElementId levelId = ElementId.InvalidElementId;
            Connector connector1 = null;
            Connector connector2 = null;
            ConnectorSetIterator connectorSetIterator;

            ICollection<ElementId> selectedElements = uiDocument.Selection.GetElementIds();
            var doc = uiDocument.Document;
            foreach (ElementId elementId in selectedElements)
            {
                Autodesk.Revit.DB.Element e = doc.GetElement(elementId);
                if (e is FamilyInstance)
                {
                    var familyInstance = e as FamilyInstance;
                    Family family = familyInstance.Symbol.Family;
                    if (family.FamilyCategory.Name == "Mechanical Equipment" && familyInstance.MEPModel?.ConnectorManager != null)
                    {
                        connectorSetIterator = familyInstance.MEPModel.ConnectorManager.Connectors.ForwardIterator();
                        while (connectorSetIterator.MoveNext())
                        {
                            Connector connector = connectorSetIterator.Current as Connector;
                            if (connector.Domain == Domain.DomainHvac
                                && connector.Direction == FlowDirectionType.Out
                                && connector.DuctSystemType == DuctSystemType.SupplyAir)
                            {
                                connector1 = connector;
                                levelId = familyInstance.LevelId;
                                // This break only leaves the connector loop, and the outer loop
                                // keeps scanning. When several selected equipment items have such
                                // an outlet, the last one in selection order sets connector1 and
                                // levelId.
                                break;
                            }
                        }
                    }
                }
            }


            // This pass can only pick something once connector1 is known, because the second
            // connector is matched against connector1's position.
            foreach (ElementId elementId in selectedElements)
            {
                Autodesk.Revit.DB.Element e = doc.GetElement(elementId);
                if (e is FamilyInstance)
                {
                    var familyInstance = e as FamilyInstance;
                    Family family = familyInstance.Symbol.Family;
                    if (family.FamilyCategory.Name != "Mechanical Equipment" && familyInstance.MEPModel?.ConnectorManager != null)
                    {
                        connectorSetIterator = familyInstance.MEPModel.ConnectorManager.Connectors.ForwardIterator();
                        while (connectorSetIterator.MoveNext())
                        {
                            // Once connector2 is set, the rest of the iteration does nothing, so
                            // the first match in selection order is kept.
                            if (connector2 == null && connector1 != null)
                            {
                                Connector connector = connectorSetIterator.Current as Connector;
                                // Only the Y coordinates are compared, in Revit internal units
                                // (feet). With connector1 at Y = 10.0, a connector at Y = 10.0005
                                // differs by 0.0005 and is taken, while one at Y = 10.002 is not.
                                if (connector.Domain == Domain.DomainHvac && Math.Abs(connector.Origin.Y - connector1.Origin.Y) < 0.001)
                                {
                                    connector2 = connector;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            Duct duct = null;
            {
                {
                    if (connector1 != null && connector2 != null && levelId != ElementId.InvalidElementId)
                    {
                        FilteredElementCollector ductTypeCollector = new FilteredElementCollector(uiDocument.Document);
                        ductTypeCollector.OfClass(typeof(DuctType));

                        // Names are matched by substring, and FirstOrDefault keeps whichever
                        // matching type the collector yields first.
                        IEnumerable<Element> miteredTypes = ductTypeCollector.Where(element => element.Name.Contains("Mitered Elbows"));
                        DuctType ductType = miteredTypes.Cast<DuctType>().FirstOrDefault();
                        if (ductType != null)
                        {
                            // The level comes from the equipment element, not from the second
                            // instance.
                            duct = Duct.Create(doc, ductType.Id, levelId, connector1, connector2);
                        }

                    }
                    return duct;
                }
            }
        }
    }
}

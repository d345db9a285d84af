// Stand-in for the host's (Revit's) API: MEP connectors (the connector elements of a family and
// the connectors of its placed instances), ducts and pipes, and their types and system types.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Revit.DB
{
    public enum ConnectorProfileType { Round, Rectangular }

    public enum Domain { DomainUndefined, DomainHvac, DomainPiping }

    public enum FlowDirectionType { Bidirectional, In, Out }

    public enum MEPSystemClassification { UndefinedSystemClassification, DomesticHotWater, DomesticColdWater }

    /// <summary>A connector of a family, on a planar face of one of its forms: it sits at the face's
    /// origin and points along the face's normal. Its size and system type are parameters.</summary>
    public partial class ConnectorElement : Element
    {
        [JsonProperty("domain")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal Domain domain;

        [JsonProperty("systemType")]
        internal string systemType;

        [JsonProperty("shape")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal ConnectorProfileType shape;

        [JsonProperty("origin")]
        internal XYZ origin;

        [JsonProperty("direction")]
        internal XYZ direction;

        [JsonProperty("hostId")]
        internal ElementId hostId;

        public XYZ Origin => origin;
        public DuctSystemType DuctSystemType => domain == Domain.DomainHvac ? (DuctSystemType)Enum.Parse(typeof(DuctSystemType), systemType) : DuctSystemType.UndefinedSystemType;

        public static ConnectorElement CreateDuctConnector(Document document, DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace)
        {
            ConnectorElement connector = Create(document, Domain.DomainHvac, ductSystemType.ToString(), profileShape, planarFace);
            connector.AddSizes();
            connector.AddParameter(nameof(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM), StorageType.Integer, (int)ductSystemType, BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
            connector.AddParameter(nameof(BuiltInParameter.RBS_COEFFICIENT_DUCT_FLOW_CONDITION), StorageType.Double, null, BuiltInParameter.RBS_COEFFICIENT_DUCT_FLOW_CONDITION);
            return connector;
        }

        /// <summary>A pipe connector is round.</summary>
        public static ConnectorElement CreatePipeConnector(Document document, PipeSystemType pipeSystemType, Reference planarFace)
        {
            ConnectorElement connector = Create(document, Domain.DomainPiping, pipeSystemType.ToString(), ConnectorProfileType.Round, planarFace);
            connector.AddSizes();
            connector.AddParameter(nameof(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM), StorageType.Integer, (int)pipeSystemType, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
            return connector;
        }

        private static ConnectorElement Create(Document document, Domain domain, string systemType, ConnectorProfileType shape, Reference planarFace)
        {
            if (!document.IsFamilyDocument) throw new ArgumentException("Connectors are made in a family document.", nameof(document));
            Element host = document.GetElement(planarFace?.ElementId) ?? throw new ArgumentException("The reference is to no element.", nameof(planarFace));
            var face = host.get_Geometry(new Options { ComputeReferences = true })?.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>())
                .ElementAtOrDefault(planarFace.FaceIndex) as PlanarFace ?? throw new ArgumentException("The reference is not to a planar face.", nameof(planarFace));
            return document.AddElement(new ConnectorElement { domain = domain, systemType = systemType, shape = shape, origin = face.Origin, direction = face.FaceNormal, hostId = host.Id });
        }

        private void AddSizes()
        {
            if (shape == ConnectorProfileType.Round)
                AddParameter(nameof(BuiltInParameter.CONNECTOR_DIAMETER), StorageType.Double, null, BuiltInParameter.CONNECTOR_DIAMETER);
            else
            {
                AddParameter(nameof(BuiltInParameter.CONNECTOR_HEIGHT), StorageType.Double, null, BuiltInParameter.CONNECTOR_HEIGHT);
                AddParameter(nameof(BuiltInParameter.CONNECTOR_WIDTH), StorageType.Double, null, BuiltInParameter.CONNECTOR_WIDTH);
            }
        }
    }

    /// <summary>A connector of a placed instance: its family's connector moved to the instance.
    /// Supply (air or water) flows out of the equipment, return and exhaust into it. Only a
    /// connector of the HVAC domain has a duct system type.</summary>
    public partial class Connector
    {
        private readonly DuctSystemType ductSystemType;

        internal Connector(ConnectorElement element, XYZ location)
        {
            // Revit applies the instance's whole transform, rotation included, but this stub only
            // adds the instance location to the family connector's origin.
            Origin = element.Origin + location;
            Domain = element.domain;
            ductSystemType = element.DuctSystemType;
            string system = element.systemType ?? "";
            // Revit takes the direction from the family connector's flow direction setting, but
            // this stub derives it from the system type's name.
            Direction = system.StartsWith("Supply") ? FlowDirectionType.Out
                : system.StartsWith("Return") || system == nameof(DuctSystemType.ExhaustAir) ? FlowDirectionType.In : FlowDirectionType.Bidirectional;
        }

        public XYZ Origin { get; }
        public Domain Domain { get; }
        public DuctSystemType DuctSystemType => Domain == Domain.DomainHvac ? ductSystemType : throw new InvalidOperationException("The connector is not of the HVAC domain.");
        public FlowDirectionType Direction { get; }
    }

    public partial class ConnectorSet
    {
        private readonly List<Connector> items;
        internal ConnectorSet(IEnumerable<Connector> connectors) { items = connectors.ToList(); }
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items);
    }

    public partial class ConnectorSetIterator
    {
        private readonly List<Connector> items;
        private int index = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items; }
        public object Current => items[index];
        public bool MoveNext() => ++index < items.Count;
    }

    public partial class ConnectorManager
    {
        internal ConnectorManager(IEnumerable<Connector> connectors) { Connectors = new ConnectorSet(connectors); }
        public ConnectorSet Connectors { get; }
    }

    public partial class MEPModel
    {
        internal MEPModel(FamilyInstance instance)
        {
            XYZ location = instance.location ?? XYZ.Zero;
            List<ConnectorElement> connectors = instance.Symbol?.Family?.connectors ?? new List<ConnectorElement>();
            // An instance of a family without connectors (a door, furniture) has no connector manager.
            ConnectorManager = connectors.Count == 0 ? null : new ConnectorManager(connectors.Select(c => new Connector(c, location)));
        }

        public ConnectorManager ConnectorManager { get; }
    }

    public partial class FamilyInstance
    {
        public MEPModel MEPModel => new MEPModel(this);
    }

    public partial class ViewPlan : View
    {
    }

    /// <summary>A duct or pipe: a straight run from start to end on a level.</summary>
    public partial class MEPCurve : Element
    {
        [JsonProperty("start")]
        internal XYZ start;

        [JsonProperty("end")]
        internal XYZ end;

        internal static T Create<T>(Document document, T curve, ElementId typeId, ElementId levelId, XYZ start, XYZ end) where T : MEPCurve
        {
            if (!(document.GetElement(typeId) is ElementType)) throw new ArgumentException("No such type: " + typeId, nameof(typeId));
            if (!(document.GetElement(levelId) is Level)) throw new ArgumentException("No such level: " + levelId, nameof(levelId));
            if ((end - start).GetLength() == 0) throw new ArgumentException("The run has no length.");
            curve.typeId = typeId;
            curve.levelId = levelId;
            curve.start = start;
            curve.end = end;
            return document.AddElement(curve);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, Fitting }

    public partial class DuctType : ElementType
    {
    }

    public partial class Duct : MEPCurve
    {
        /// <summary>A duct of the type from one connector to the other.</summary>
        public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
            => Create(document, new Duct { categoryName = "Ducts" }, ductTypeId, levelId, startConnector.Origin, endConnector.Origin);
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>Numbered as the add-in's own list of pipe system types.</summary>
    public enum PipeSystemType
    {
        UndefinedSystemType = 0, SupplyHydronic = 7, ReturnHydronic = 8, Sanitary = 16, Vent = 17,
        DomesticHotWater = 19, DomesticColdWater = 20, OtherPipe = 22, FireProtectWet = 23, FireProtectDry = 24,
        FireProtectPreaction = 25, FireProtectOther = 26, Fitting = 28, Global = 29,
    }

    public partial class PipeType : ElementType
    {
    }

    public partial class PipingSystemType : ElementType
    {
        [JsonProperty("systemClassification")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal MEPSystemClassification systemClassification;

        public MEPSystemClassification SystemClassification => systemClassification;
    }

    public partial class Pipe : MEPCurve
    {
        [JsonProperty("systemTypeId")]
        internal ElementId systemTypeId;

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (!(document.GetElement(systemTypeId) is PipingSystemType)) throw new ArgumentException("No such piping system type: " + systemTypeId, nameof(systemTypeId));
            return Create(document, new Pipe { categoryName = "Pipes", systemTypeId = systemTypeId }, pipeTypeId, levelId, startPoint, endPoint);
        }
    }
}

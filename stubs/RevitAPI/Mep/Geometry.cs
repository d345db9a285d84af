// Stand-in for the host's (Revit's) API: points and vectors, planes, arcs and curve arrays,
// bounding boxes, and element geometry (solids and their faces with references), in feet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or vector; saved as [x, y, z].</summary>
    [JsonConverter(typeof(XYZConverter))]
    public partial class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? this : this / l; }
        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
    }

    internal class XYZConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(XYZ);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            double[] v = JArray.Load(reader).ToObject<double[]>();
            return new XYZ(v[0], v[1], v[2]);
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var p = (XYZ)value;
            serializer.Serialize(writer, new[] { p.X, p.Y, p.Z });
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class BoundingBoxXYZ
    {
        [JsonProperty("min")]
        public XYZ Min { get; set; }
        [JsonProperty("max")]
        public XYZ Max { get; set; }
    }

    /// <summary>A plane through Origin with the unit Normal.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Plane
    {
        [JsonProperty("origin")]
        public XYZ Origin { get; private set; }
        [JsonProperty("normal")]
        public XYZ Normal { get; private set; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal.GetLength() == 0) throw new ArgumentException("The normal is a zero vector.", nameof(normal));
            return new Plane { Normal = normal.Normalize(), Origin = origin };
        }
    }

    public abstract partial class Curve : GeometryObject
    {
    }

    /// <summary>An arc of a circle: Center, Radius, Normal and its angles.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Arc : Curve
    {
        [JsonProperty("center")]
        public XYZ Center { get; private set; }
        [JsonProperty("normal")]
        public XYZ Normal { get; private set; }
        [JsonProperty("radius")]
        public double Radius { get; private set; }
        [JsonProperty("startAngle")]
        internal double startAngle;
        [JsonProperty("endAngle")]
        internal double endAngle;

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            if (radius <= 0) throw new ArgumentException("The radius must be positive.", nameof(radius));
            return new Arc { Center = plane.Origin, Normal = plane.Normal, Radius = radius, startAngle = startAngle, endAngle = endAngle };
        }
    }

    public partial class CurveArray
    {
        internal List<Arc> items = new List<Arc>();
        public bool IsEmpty => items.Count == 0;
        /// <summary>
        /// Only arcs can be stored: appending any other curve throws InvalidCastException here,
        /// while Revit's CurveArray accepts any Curve.
        /// </summary>
        public void Append(Curve curve) => items.Add((Arc)curve);
    }

    public partial class CurveArrArray
    {
        internal List<CurveArray> items = new List<CurveArray>();
        public bool IsEmpty => items.Count == 0;
        public void Append(CurveArray curveArray) => items.Add(curveArray);
    }

    public partial class Options
    {
        public View View { get; set; }
        public bool ComputeReferences { get; set; }
    }

    public abstract partial class GeometryObject
    {
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> items;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { items = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }
        public FaceArray Faces { get; }
    }

    public partial class FaceArray : IEnumerable
    {
        private readonly List<Face> items;
        internal FaceArray(IEnumerable<Face> faces) { items = faces.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        /// <summary>Set only when the geometry was asked for with ComputeReferences.</summary>
        public Reference Reference { get; internal set; }
    }

    /// <summary>A flat face: Origin lies on it and FaceNormal points out of the solid.</summary>
    public partial class PlanarFace : Face
    {
        internal PlanarFace(XYZ origin, XYZ normal) { Origin = origin; FaceNormal = normal; }
        public XYZ Origin { get; }
        public XYZ FaceNormal { get; }
    }

    public partial class CylindricalFace : Face
    {
    }

    /// <summary>A reference to a face of an element's geometry (by its index among the faces).</summary>
    public partial class Reference
    {
        internal Reference(ElementId elementId, int faceIndex) { ElementId = elementId; FaceIndex = faceIndex; }
        public ElementId ElementId { get; }
        internal int FaceIndex { get; }
    }

    public partial class Element
    {
        /// <summary>The element's box (null for an element without geometry).</summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => GetBoundingBox();

        public GeometryElement get_Geometry(Options options) => GetGeometry(options);

        internal virtual BoundingBoxXYZ GetBoundingBox() => null;

        internal virtual GeometryElement GetGeometry(Options options) => null;

        internal virtual void Move(XYZ translation) => throw new ArgumentException("The element cannot be moved: " + Id);
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            Element element = document.GetElement(elementToMove) ?? throw new ArgumentException("No element " + elementToMove, nameof(elementToMove));
            document.CheckModifiable();
            element.Move(translation);
        }
    }
}

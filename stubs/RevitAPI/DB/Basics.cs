// Stand-in for Revit's API (RevitAPI.dll): ids, type ids, units and geometry values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class APIObject : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, unlike Revit, where it releases the native object
        /// behind the wrapper; objects here stay usable after it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        public static ElementId InvalidElementId { get; } = new ElementId(-1L);

        public ElementId(long id)
        {
            Value = id;
        }

        public ElementId(BuiltInParameter parameterId)
        {
            Value = (long)parameterId;
        }

        public long Value { get; }

        public int CompareTo(ElementId other) => other is null ? 1 : Value.CompareTo(other.Value);

        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public static bool operator <(ElementId a, ElementId b) => a.CompareTo(b) < 0;

        public static bool operator >(ElementId a, ElementId b) => a.CompareTo(b) > 0;
    }

    public class ForgeTypeId : IEquatable<ForgeTypeId>, IDisposable
    {
        public ForgeTypeId()
        {
            TypeId = "";
        }

        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? "";
        }

        public string TypeId { get; }

        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId.GetHashCode();

        public override string ToString() => TypeId;

        public void Dispose()
        {
        }

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("autodesk.spec.aec:volume-2.0.0");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:spec.double-2.0.0");
        public static ForgeTypeId Int { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");

        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId General { get; } = new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId CubicFeet { get; } = new ForgeTypeId("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1");
    }

    public static class UnitUtils
    {
        // Internal units are feet, square feet and cubic feet; the factor turns one internal unit into the unit.
        private static readonly Dictionary<ForgeTypeId, double> factors = new Dictionary<ForgeTypeId, double>
        {
            { UnitTypeId.General, 1.0 },
            { UnitTypeId.Feet, 1.0 },
            { UnitTypeId.Meters, 0.3048 },
            { UnitTypeId.Millimeters, 304.8 },
            { UnitTypeId.SquareFeet, 1.0 },
            { UnitTypeId.SquareMeters, 0.3048 * 0.3048 },
            { UnitTypeId.CubicFeet, 1.0 },
            { UnitTypeId.CubicMeters, 0.3048 * 0.3048 * 0.3048 },
        };

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            if (unitTypeId is null || !factors.TryGetValue(unitTypeId, out double factor))
            {
                throw new ArgumentException("Unknown unit type id: " + unitTypeId);
            }
            return value * factor;
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            return value / ConvertFromInternalUnits(1.0, unitTypeId);
        }
    }

    public class FormatOptions : APIObject
    {
        private readonly ForgeTypeId unitTypeId;

        public FormatOptions(ForgeTypeId unitTypeId)
        {
            this.unitTypeId = unitTypeId;
        }

        public ForgeTypeId GetUnitTypeId() => unitTypeId;
    }

    public class Units : APIObject
    {
        private readonly bool metric;

        internal Units(bool metric)
        {
            this.metric = metric;
        }

        /// <summary>
        /// Lengths, areas and volumes get fixed units picked only by the metric flag (millimeters,
        /// square meters and cubic meters, or the foot units), and every other spec gets General.
        /// This is unlike Revit, where the document's own unit settings decide the format options.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (specTypeId == SpecTypeId.Length)
            {
                return new FormatOptions(metric ? UnitTypeId.Millimeters : UnitTypeId.Feet);
            }
            if (specTypeId == SpecTypeId.Area)
            {
                return new FormatOptions(metric ? UnitTypeId.SquareMeters : UnitTypeId.SquareFeet);
            }
            if (specTypeId == SpecTypeId.Volume)
            {
                return new FormatOptions(metric ? UnitTypeId.CubicMeters : UnitTypeId.CubicFeet);
            }
            return new FormatOptions(UnitTypeId.General);
        }
    }

    public class XYZ
    {
        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public XYZ Normalize()
        {
            double length = GetLength();
            return length == 0 ? new XYZ(0, 0, 0) : new XYZ(X / length, Y / length, Z / length);
        }

        public double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;

        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public double DistanceTo(XYZ p) => (this - p).GetLength();

        public double AngleTo(XYZ v)
        {
            double cos = DotProduct(v) / (GetLength() * v.GetLength());
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);

        public static XYZ operator *(double s, XYZ a) => new XYZ(s * a.X, s * a.Y, s * a.Z);

        public static XYZ operator *(XYZ a, double s) => s * a;
    }

    public class UV
    {
        public UV()
        {
        }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxXYZ : APIObject
    {
        public XYZ Min { get; set; } = new XYZ();
        public XYZ Max { get; set; } = new XYZ();
    }

    public class BoundingBoxUV : APIObject
    {
        public BoundingBoxUV()
        {
        }

        public BoundingBoxUV(double minU, double minV, double maxU, double maxV)
        {
            Min = new UV(minU, minV);
            Max = new UV(maxU, maxV);
        }

        public UV Min { get; set; } = new UV();
        public UV Max { get; set; } = new UV();
    }

    public class Outline : APIObject
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        internal bool Intersects(BoundingBoxXYZ box)
        {
            return box.Min.X <= MaximumPoint.X && MinimumPoint.X <= box.Max.X
                && box.Min.Y <= MaximumPoint.Y && MinimumPoint.Y <= box.Max.Y
                && box.Min.Z <= MaximumPoint.Z && MinimumPoint.Z <= box.Max.Z;
        }
    }

    public class Transform : APIObject
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    }

    public class Color : APIObject
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class GeometryObject : APIObject
    {
    }

    public class Curve : GeometryObject
    {
        // A polyline through the given points; a line has two.
        private readonly List<XYZ> points;

        internal Curve(IList<XYZ> points)
        {
            this.points = new List<XYZ>(points);
        }

        public double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < points.Count; i++)
                {
                    length += points[i].DistanceTo(points[i - 1]);
                }
                return length;
            }
        }

        /// <summary>
        /// Any index other than 0 gives the last point here, unlike Revit, which throws for an
        /// index other than 0 or 1.
        /// </summary>
        public XYZ GetEndPoint(int index) => index == 0 ? points[0] : points[points.Count - 1];

        public IList<XYZ> Tessellate() => new List<XYZ>(points);

        /// <summary>
        /// Only the first segment is used, and BasisY and BasisZ keep the unit Y and Z axes, unlike
        /// Revit, where BasisY holds the curve's second derivative (zero for a line). With
        /// normalized false, the parameter is read as a distance from the start: for a 10-foot
        /// line, 2.5 gives the point a quarter of the way along.
        /// </summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            XYZ start = points[0];
            XYZ direction = points[1] - points[0];
            XYZ origin = start + (normalized ? parameter : parameter / direction.GetLength()) * direction;
            return new Transform { Origin = origin, BasisX = direction };
        }
    }

    public class Line : Curve
    {
        internal Line(XYZ start, XYZ end) : base(new[] { start, end })
        {
        }

        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);

        public XYZ Direction => (GetEndPoint(1) - GetEndPoint(0)).Normalize();
    }

    public class Face : GeometryObject
    {
        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;

        public Reference Reference { get; internal set; }

        internal BoundingBoxUV Box { get; set; } = new BoundingBoxUV();

        public BoundingBoxUV GetBoundingBox() => Box;
    }

    public class Location : APIObject
    {
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; set; }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; set; }
    }

    public class Reference : APIObject
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        internal Reference(ElementId elementId)
        {
            ElementId = elementId;
        }

        public ElementId ElementId { get; }
    }

    public class ReferenceArray : APIObject, IEnumerable
    {
        private readonly List<Reference> items = new List<Reference>();

        public int Size => items.Count;

        public void Append(Reference reference) => items.Add(reference);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class DimensionSegment : APIObject
    {
        public bool IsLocked { get; set; }
    }

    public class DimensionSegmentArray : APIObject, IEnumerable
    {
        private readonly List<DimensionSegment> items = new List<DimensionSegment>();

        public int Size => items.Count;

        public void Append(DimensionSegment segment) => items.Add(segment);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class FillPattern : APIObject
    {
        public bool IsSolidFill { get; internal set; }
    }

    public class OverrideGraphicSettings : APIObject
    {
        public Color ProjectionLineColor { get; private set; }
        public int ProjectionLineWeight { get; private set; } = -1;
        public ElementId SurfaceBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetProjectionLineWeight(int weight)
        {
            ProjectionLineWeight = weight;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId patternId)
        {
            SurfaceBackgroundPatternId = patternId;
            return this;
        }
    }

    public class ElementSet : APIObject, IEnumerable
    {
        private readonly List<Element> items = new List<Element>();

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public bool Insert(Element element)
        {
            if (items.Contains(element))
            {
                return false;
            }
            items.Add(element);
            return true;
        }

        public ElementSetIterator ForwardIterator() => new ElementSetIterator(items);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ElementSetIterator : APIObject, IEnumerator
    {
        private readonly List<Element> items;
        private int index = -1;

        internal ElementSetIterator(List<Element> items)
        {
            this.items = items;
        }

        public object Current => items[index];

        public bool MoveNext() => ++index < items.Count;

        public void Reset() => index = -1;
    }
}

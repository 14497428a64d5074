// Stand-in for the Revit API (Revit is a CAD host program, not rebuilt here), written for this
// project's callers: points, transforms and element geometry. Units are feet and radians.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Immutable point/vector; equality is by reference, as in Revit.</summary>
    public class XYZ
    {
        const double Tol = 1e-9;
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ();
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator *(double f, XYZ a) => a * f;
        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => GetLength() < Tol;
        public XYZ Normalize() { var l = GetLength(); return l < Tol ? new XYZ() : this / l; }
        public double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;
        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double DistanceTo(XYZ p) => (this - p).GetLength();
        public bool IsAlmostEqualTo(XYZ p) => IsAlmostEqualTo(p, Tol);
        public bool IsAlmostEqualTo(XYZ p, double tolerance) => DistanceTo(p) <= tolerance;

        /// <summary>Angle between the vectors, 0..π.</summary>
        public double AngleTo(XYZ v)
        {
            var l = GetLength() * v.GetLength();
            return l < Tol ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }

        /// <summary>Angle from this vector to <paramref name="right"/> in the plane of
        /// <paramref name="normal"/>, counter-clockwise about the normal, in [0, 2π).</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            var n = normal.Normalize();
            XYZ a = this - n * DotProduct(n), b = right - n * right.DotProduct(n);
            var angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            if (angle < 0) angle += 2 * Math.PI;
            return angle >= 2 * Math.PI ? 0 : angle;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);
    }

    /// <summary>Maps p to Origin + BasisX·p.X + BasisY·p.Y + BasisZ·p.Z.</summary>
    public class Transform
    {
        Transform(XYZ o, XYZ x, XYZ y, XYZ z) { Origin = o; BasisX = x; BasisY = y; BasisZ = z; }
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform Identity => CreateTranslation(XYZ.Zero);
        public static Transform CreateTranslation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        /// <summary>Rotation about an axis through the origin, right-hand rule.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            var k = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Func<XYZ, XYZ> r = v => v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
            return new Transform(XYZ.Zero, r(XYZ.BasisX), r(XYZ.BasisY), r(XYZ.BasisZ));
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        /// <summary>This transform applied after <paramref name="right"/>.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    /// <summary>List with Revit's Size/IsEmpty/get_Item; base of the stand-in's arrays and sets.</summary>
    public class ItemArray<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public T get_Item(int index) => Items[index];
        public virtual bool Contains(T item) => Items.Contains(item);
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FaceArray : ItemArray<Face> { }
    public class EdgeArray : ItemArray<Edge> { }

    public abstract class GeometryObject
    {
        internal abstract GeometryObject Transformed(Transform t);
    }

    /// <summary>What Element.get_Geometry returns; the stand-in builds it from its objects.</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> items;
        public GeometryElement(params GeometryObject[] objects) : this((IEnumerable<GeometryObject>)objects) { }
        public GeometryElement(IEnumerable<GeometryObject> objects) { items = objects.ToList(); }
        public GeometryElement GetTransformed(Transform t) => new GeometryElement(items.Select(o => o.Transformed(t)));
        internal override GeometryObject Transformed(Transform t) => GetTransformed(t);
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Symbol geometry placed by a transform, as family instances report it.</summary>
    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement symbol;
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform) { symbol = symbolGeometry; Transform = transform; }
        public Transform Transform { get; }
        /// <summary>
        /// Only the first overload applies the instance's Transform. The next overload maps the
        /// symbol geometry by the given transform alone and ignores Transform. Revit's
        /// GetInstanceGeometry(Transform) instead applies the given transform on top of geometry
        /// already placed by the instance transform.
        /// </summary>
        public GeometryElement GetInstanceGeometry() => symbol.GetTransformed(Transform);
        /// <summary>The symbol geometry with every point mapped by <paramref name="transform"/>.</summary>
        public GeometryElement GetInstanceGeometry(Transform transform) => symbol.GetTransformed(transform);
        internal override GeometryObject Transformed(Transform t) => new GeometryInstance(symbol, t.Multiply(Transform));
    }

    public abstract class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public abstract IList<XYZ> Tessellate();
    }

    public class Line : Curve
    {
        readonly XYZ a, b;
        Line(XYZ p, XYZ q) { a = p; b = q; }
        /// <summary>Throws, as Revit does, for points closer than the short-curve tolerance.</summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => endpoint1.DistanceTo(endpoint2) < 0.00256
            ? throw new Exceptions.ArgumentException("Curve length is too small.") : new Line(endpoint1, endpoint2);
        public override bool IsBound => true;
        /// <summary>
        /// An index other than 0 or 1 throws this stub's ArgumentException, whereas Revit throws
        /// its ArgumentOutOfRangeException.
        /// </summary>
        public override XYZ GetEndPoint(int index) =>
            index == 0 ? a : index == 1 ? b : throw new Exceptions.ArgumentException("index must be 0 or 1");
        public override double Length => a.DistanceTo(b);
        public XYZ Direction => (b - a).Normalize();
        public override IList<XYZ> Tessellate() => new List<XYZ> { a, b };
        internal override GeometryObject Transformed(Transform t) => new Line(t.OfPoint(a), t.OfPoint(b));
    }

    /// <summary>Straight edge between two points.</summary>
    public class Edge : GeometryObject
    {
        readonly XYZ a, b;
        public Edge(XYZ start, XYZ end) { a = start; b = end; }
        public IList<XYZ> Tessellate() => new List<XYZ> { a, b };
        internal override GeometryObject Transformed(Transform t) => new Edge(t.OfPoint(a), t.OfPoint(b));
    }

    public class Mesh : GeometryObject
    {
        internal Mesh(IList<XYZ> vertices) { Vertices = vertices; }
        public IList<XYZ> Vertices { get; }
        internal override GeometryObject Transformed(Transform t) => new Mesh(Vertices.Select(t.OfPoint).ToList());
    }

    public abstract class Face : GeometryObject
    {
        public abstract Mesh Triangulate();
    }

    /// <summary>Flat face bounded by a closed convex polygon; triangulated as a fan over its corners.</summary>
    public class PlanarFace : Face
    {
        readonly List<XYZ> pts;
        public PlanarFace(IEnumerable<XYZ> polygon)
        {
            pts = polygon.ToList();
            if (pts.Count < 3) throw new Exceptions.ArgumentException("A face needs three points or more.");
        }
        /// <summary>
        /// The returned mesh holds only the polygon's corners as Vertices and has no triangle list,
        /// unlike Revit's Mesh, which also exposes the triangles through NumTriangles and
        /// get_Triangle.
        /// </summary>
        public override Mesh Triangulate() => new Mesh(pts.ToList());
        internal override GeometryObject Transformed(Transform t) => new PlanarFace(pts.Select(t.OfPoint));
    }

    public class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces, IEnumerable<Edge> edges)
        {
            Faces.Items.AddRange(faces);
            Edges.Items.AddRange(edges);
        }
        public FaceArray Faces { get; } = new FaceArray();
        public EdgeArray Edges { get; } = new EdgeArray();
        internal override GeometryObject Transformed(Transform t) =>
            new Solid(Faces.Select(f => (Face)f.Transformed(t)), Edges.Select(e => (Edge)e.Transformed(t)));

        /// <summary>Stand-in: prism swept from a closed polygon by <paramref name="offset"/>.</summary>
        public static Solid CreateExtrusion(IList<XYZ> polygon, XYZ offset)
        {
            var bottom = polygon.ToList();
            var top = bottom.Select(p => p + offset).ToList();
            var faces = new List<Face> { new PlanarFace(Enumerable.Reverse(bottom)), new PlanarFace(top) };
            var edges = new List<Edge>();
            for (int i = 0, n = bottom.Count; i < n; i++)
            {
                int j = (i + 1) % n;
                faces.Add(new PlanarFace(new[] { bottom[i], bottom[j], top[j], top[i] }));
                edges.AddRange(new[] { new Edge(bottom[i], bottom[j]), new Edge(top[i], top[j]), new Edge(bottom[i], top[i]) });
            }
            return new Solid(faces, edges);
        }

        /// <summary>Stand-in: axis-aligned box between two corners.</summary>
        public static Solid CreateBox(XYZ min, XYZ max) => CreateExtrusion(new[]
        {
            min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z)
        }, new XYZ(0, 0, max.Z - min.Z));
    }
}

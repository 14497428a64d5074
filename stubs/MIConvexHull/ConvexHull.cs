// Stands in for the MIConvexHull library (not served by NuGet): a small incremental 3D convex hull, own code
// written from its one caller, CalculateArea's WindowArea.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    /// <summary>A triangle of the hull; Normal is the unit normal pointing out of the hull.</summary>
    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
        public double[] Normal { get; set; }
    }

    public class ConvexHullResult<TVertex, TFace>
    {
        public ConvexHull<TVertex, TFace> Result { get; internal set; }
    }

    public class ConvexHull<TVertex, TFace>
    {
        /// <summary>The hull's corners, each once, in input order; points on a face or an edge are left out.</summary>
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public static class ConvexHull
    {
        /// <summary>
        /// Builds the 3D hull of the vertices. Points within tolerance of a face's plane count as on it. When no four
        /// points span a volume there is no hull, and Result is null.
        /// </summary>
        public static ConvexHullResult<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> vertices, double tolerance)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            List<HullBuilder.Face> faces;
            try { faces = new HullBuilder(vertices.Select(v => v.Position).ToList(), tolerance).Faces; }
            catch (ArgumentException) { return new ConvexHullResult<TVertex, TFace>(); }
            return new ConvexHullResult<TVertex, TFace>
            {
                Result = new ConvexHull<TVertex, TFace>
                {
                    Points = faces.SelectMany(f => f.Corners).Distinct().OrderBy(i => i).Select(i => vertices[i]).ToList(),
                    Faces = faces.Select(f => new TFace { Vertices = f.Corners.Select(i => vertices[i]).ToArray(), Normal = f.Normal }).ToList()
                }
            };
        }
    }

    /// <summary>
    /// Starts from a tetrahedron and, while some face has points beyond it, adds the point farthest beyond it: the
    /// faces that point sees are replaced by triangles from their rim to the point. Every point added is picked as
    /// the greatest in a direction, ties broken by x, then y, then z, so it is a corner of the hull; points lying on
    /// a face or an edge are never added.
    /// </summary>
    class HullBuilder
    {
        internal class Face
        {
            public int[] Corners;
            public double[] Normal;
            public double Offset; // Normal · point for points in the face's plane
            public int Beyond;    // the point farthest beyond the face, or -1
        }

        public readonly List<Face> Faces = new List<Face>();
        readonly List<double[]> p;
        readonly double tol;
        readonly double[] inside;

        public HullBuilder(List<double[]> points, double tolerance)
        {
            p = points;
            tol = tolerance;
            const string flat = "A 3D convex hull needs four points that are not in one plane.";
            if (p.Count < 4) throw new ArgumentException(flat);

            int a = Extreme(new[] { 1.0, 0, 0 });
            var far = Farthest(i => Sub(p[i], p[a]));
            if (!(far.length > tol)) throw new ArgumentException(flat);
            int b = Extreme(far.direction);

            var edge = Unit(Sub(p[b], p[a]));
            far = Farthest(i => { var w = Sub(p[i], p[a]); return Sub(w, Scale(edge, Dot(w, edge))); });
            if (!(far.length > tol)) throw new ArgumentException(flat);
            int c = Extreme(far.direction);

            var normal = Unit(Cross(Sub(p[b], p[a]), Sub(p[c], p[a])));
            far = Farthest(i => Scale(normal, Dot(Sub(p[i], p[a]), normal)));
            if (!(far.length > tol)) throw new ArgumentException(flat);
            int d = Extreme(far.direction);

            inside = Scale(new[] { a, b, c, d }.Aggregate(new double[3], (s, i) => Add(s, p[i])), 0.25);
            AddFace(a, b, c);
            AddFace(a, b, d);
            AddFace(a, c, d);
            AddFace(b, c, d);

            for (var face = Faces.Find(f => f.Beyond >= 0); face != null; face = Faces.Find(f => f.Beyond >= 0))
                AddPoint(face.Beyond);
        }

        void AddPoint(int q)
        {
            var seen = new HashSet<Face>(Faces.Where(f => Dot(f.Normal, p[q]) - f.Offset > tol));
            var edges = new HashSet<(int, int)>(seen.SelectMany(f =>
                new[] { (f.Corners[0], f.Corners[1]), (f.Corners[1], f.Corners[2]), (f.Corners[2], f.Corners[0]) }));
            Faces.RemoveAll(seen.Contains);
            // An edge of the seen faces whose reverse is not also one is on their rim.
            foreach (var (i, j) in edges)
                if (!edges.Contains((j, i))) AddFace(i, j, q);
        }

        /// <summary>Adds the triangle turned so that its normal points away from the inside point.</summary>
        void AddFace(int i, int j, int k)
        {
            var n = Unit(Cross(Sub(p[j], p[i]), Sub(p[k], p[i])));
            if (Dot(n, inside) > Dot(n, p[i])) { (j, k) = (k, j); n = Scale(n, -1); }
            var face = new Face { Corners = new[] { i, j, k }, Normal = n, Offset = Dot(n, p[i]) };
            int top = Extreme(n);
            face.Beyond = Dot(n, p[top]) - face.Offset > tol ? top : -1;
            Faces.Add(face);
        }

        /// <summary>The index of the point greatest along dir, ties (within tolerance) broken by x, then y, then z.</summary>
        int Extreme(double[] dir)
        {
            int best = 0;
            for (int i = 1; i < p.Count; i++)
            {
                var keys = new[] { Dot(dir, p[i]) - Dot(dir, p[best]), p[i][0] - p[best][0], p[i][1] - p[best][1], p[i][2] - p[best][2] };
                var first = keys.FirstOrDefault(k => Math.Abs(k) > tol);
                if (first > 0) best = i;
            }
            return best;
        }

        /// <summary>The longest of the vectors offset(i), as its length and unit direction.</summary>
        (double length, double[] direction) Farthest(Func<int, double[]> offset)
        {
            var v = Enumerable.Range(0, p.Count).Select(offset).OrderByDescending(w => Dot(w, w)).First();
            var length = Math.Sqrt(Dot(v, v));
            return (length, length > 0 ? Scale(v, 1 / length) : v);
        }

        static double Dot(double[] u, double[] v) => u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
        static double[] Add(double[] u, double[] v) => new[] { u[0] + v[0], u[1] + v[1], u[2] + v[2] };
        static double[] Sub(double[] u, double[] v) => new[] { u[0] - v[0], u[1] - v[1], u[2] - v[2] };
        static double[] Scale(double[] u, double s) => new[] { u[0] * s, u[1] * s, u[2] * s };
        static double[] Unit(double[] u) => Scale(u, 1 / Math.Sqrt(Dot(u, u)));
        static double[] Cross(double[] u, double[] v) =>
            new[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
    }
}

/*
 * Measures the area of an element's outline. CalcArea collects points from the element's curves,
 * solids and nested instances and merges near-duplicates. It moves the points to their centroid,
 * fits a plane with GetNormal, and rotates that plane onto XY with RotMat. The flattened points
 * are doubled into a unit-height prism so MIConvexHull can build a 3D hull, whose corners are
 * projected back to z = 0 and merged again. AreaOf2DPolygon orders those points by angle and sums
 * the shoelace terms. Translation and rotation keep distances, so the result is the convex
 * outline's area in squared model units.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using LogCrap;

namespace CalculateArea
{
    /// <summary>
    /// Holds a hull's corner points and face normals as XYZ; CalcArea reads only Vertices.
    /// </summary>
    class MyConvexHull
    {
        public List<XYZ> Vertices { get; set; }
        public List<XYZ> Normals { get; set; }
    }

    /// <summary>
    /// Point type handed to MIConvexHull; Position carries X, Y, Z in that order.
    /// </summary>
    public class Vertex : MIConvexHull.IVertex
    {
        public double[] Position { get; set; }
    }

    /// <summary>
    /// Face type MIConvexHull needs in order to report hull faces; it adds nothing to the base
    /// class.
    /// </summary>
    public class Face : MIConvexHull.ConvexFace<Vertex, Face> { }

    /// <summary>
    /// Treats two points as the same when IsAlmostEqualTo holds within the given tolerance;
    /// GetUniqXYZ uses it as its dictionary comparer.
    /// </summary>
    class XyzEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ p, XYZ q)
        {
            return p.IsAlmostEqualTo(q, 0.03126); //0.03126 = 1/64 rounded up - NOTE wall thickess precision is only 1/32
        }

        public int GetHashCode(XYZ p)
        {
            // Hashes the text of the three coordinates, each rounded to two decimals.
            return (p.X.ToString("0.##") + "," + p.Y.ToString("0.##") + "," + p.Z.ToString("0.##")).GetHashCode();
        }
    }

    /// <summary>
    /// Rotation that carries a given normal onto +Z, built with Rodrigues' formula from the cross
    /// product v = n × z and the cosine s = n · z.
    /// </summary>
    class RotMat
    {
        public Matrix<double> R;

        public RotMat(XYZ norm)
        {
            var e = new XYZ(0, 0, 1);
            // Starts as the identity, which stays the result when the normal already lies along ±Z
            // and the cross product is zero.
            R = Matrix<double>.Build.DenseDiagonal(3, 1);

            norm = norm.Normalize();

            var v = norm.CrossProduct(e);

            if (!v.IsZeroLength())
            {
                var s = norm.DotProduct(e);

                var vl = v.GetLength();

                var vx = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfArray(new double[,] { { 0, -v.Z, v.Y }, { v.Z, 0, -v.X }, { -v.Y, v.X, 0 } });

                // R = I + [v]× + [v]×²·(1 − s)/|v|². Example: norm (1,0,0) gives v = (0,−1,0), s =
                // 0, |v| = 1 and R = [[0,0,−1],[0,1,0],[1,0,0]], which maps (1,0,0) to (0,0,1).
                R = R + vx + vx * vx * (1 - s) / (vl * vl);
            }
        }

        public XYZ Multiply(XYZ coord)
        {
            Vector<double> v = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfArray(new double[] { coord.X, coord.Y, coord.Z });
            v = R * v;
            return new XYZ(v[0], v[1], v[2]);
        }

        /// <summary>
        /// Returns a new list of rotated points; the input list is not changed.
        /// </summary>
        public List<XYZ> Multiply(List<XYZ> coords)
        {
            var new_coords = new List<XYZ>();

            foreach (var c in coords)
            {
                new_coords.Add(this.Multiply(c));
            }

            return new_coords;
        }
    }

    public static class WindowArea
    {
        /// <summary>
        /// Returns 0.0 and logs when the element yields no points, or points that span no area;
        /// otherwise each step below builds a fresh list, so geo is only read.
        /// </summary>
        public static double CalcArea(GeometryElement geo, Document doc)
        {
            var vertices = new List<XYZ>();

            GetVertices(geo, vertices);
            vertices = GetUniqXYZ(vertices);

            if (vertices.Count == 0)
            {
                LogFront.Log.Information("Element contained 0 verticies!");
                return 0.0;
            }

            //Translate to centroid
            XYZ center = new XYZ(
                    vertices.Sum(coord => coord.X) / vertices.Count,
                    vertices.Sum(coord => coord.Y) / vertices.Count,
                    vertices.Sum(coord => coord.Z) / vertices.Count);
            // Centring must come before GetNormal, whose plane fits have no constant term and so
            // pass through the origin.
            vertices = translate(vertices, -center);

            //Rotate so normal = (0,0,1)
            var norm = GetNormal(vertices);
            var rot = new RotMat(norm);
            // Rotation keeps lengths, so afterwards the points lie near the XY plane and their X
            // and Y carry the outline's true shape; the leftover Z is dropped below.
            vertices = rot.Multiply(vertices);

            //Set up 3d convex hull
            var extrudedvert = new List<XYZ>();
            // Each flattened point is copied at z = 0 and z = 1, giving a prism with volume, so
            // the 3D hull is built from points that are not all in one plane and its corners sit
            // above and below the 2D outline.
            foreach (var v in vertices)
            {
                extrudedvert.Add(new XYZ(v.X, v.Y, 0.0));
                extrudedvert.Add(new XYZ(v.X, v.Y, 1.0));
            }
            extrudedvert = GetUniqXYZ(extrudedvert);
            var hull = GetConvexHull(extrudedvert);
            if (hull.Vertices.Count == 0)
            {
                LogFront.Log.Information("Element's points span no area!");
                return 0.0;
            }

            //Get 2d convex hull
            extrudedvert.Clear();
            // Projecting the hull corners back to z = 0 pairs each top corner with its bottom
            // twin; GetUniqXYZ then keeps one point per outline corner.
            foreach (var v in hull.Vertices)
            {
                extrudedvert.Add(new XYZ(v.X, v.Y, 0.0));
            }
            extrudedvert = GetUniqXYZ(extrudedvert);

            //Compute area of polygon
            var window_area = AreaOf2DPolygon(extrudedvert);

            return window_area;
        }

        /// <summary>
        /// Expects convex outline points in the XY plane. Sorting them by angle around their
        /// centroid puts a convex polygon's corners in boundary order, which the shoelace sum
        /// needs.
        /// </summary>
        static double AreaOf2DPolygon(List<XYZ> Points2d)
        {
            Dictionary<XYZ, double> _AngleByPoint = new Dictionary<XYZ, double>();

            // Center of 2D points
            XYZ center = new XYZ(
                Points2d.Sum(coord => coord.X) / Points2d.Count,
                Points2d.Sum(coord => coord.Y) / Points2d.Count,
                Points2d.Sum(coord => coord.Z) / Points2d.Count
                );

            // Get angle by point and sorting all points
            foreach (XYZ xyz in Points2d)
            {
                // We translate the center to the origin
                XYZ point = xyz - center;
                // We measure the angle to the point origin
                Double angle = point.AngleOnPlaneTo(new XYZ(1, 0, 0), new XYZ(0, 0, 1));
                // AngleOnPlaneTo measures about +Z and returns a value from 0 up to 2π, so the
                // sort covers one full turn starting at the +X direction.
                _AngleByPoint.Add(xyz, angle);
            }
            // List of clockwise sorted points within 2D Space
            List<XYZ> _Points2d = _AngleByPoint.OrderBy(kv => kv.Value).Select(kv => kv.Key).ToList();

            // We use the shoelace formula to calculate surface area
            // https://en.wikipedia.org/wiki/Shoelace_formula
            // Get the first point
            XYZ V = _Points2d.Last();
            // Trapezoid form of the shoelace sum, starting with the edge from the last point back
            // to the first. Example: square (0,0),(1,0),(1,1),(0,1) gives terms 0, 0, −2, 0, so
            // gauss = −2 and the area is |−2/2| = 1; Math.Abs makes the turning direction
            // irrelevant.
            Double gauss = 0.0;
            foreach (XYZ U in _Points2d)
            {
                gauss += (V.X + U.X) * (V.Y - U.Y);

                // Get next point
                V = U;
            }
            // Divide by 2
            var area = Math.Abs(gauss / 2);
            return area;
        }

        /// <summary>
        /// Adds the vertices of each face's triangulated mesh, so curved faces contribute their
        /// mesh points.
        /// </summary>
        private static void GetVertices(List<XYZ> vertices, Solid s)
        {
            foreach (Autodesk.Revit.DB.Face f in s.Faces)
            {
                var mesh = f.Triangulate();
                vertices.AddRange(mesh.Vertices);
            }
        }

        private static void GetVertices(List<XYZ> vertices, Edge edge)
        {
            foreach (XYZ point in edge.Tessellate())
            {
                vertices.Add(point);
            }
        }

        /// <summary>
        /// Walks the geometry recursively: bound curves give their two end points, solids give face
        /// mesh points and edge tessellation points, and nested instances are walked again. Appends
        /// to and returns the same list it was given.
        /// </summary>
        private static List<XYZ> GetVertices(GeometryElement elem, List<XYZ> vertices)
        {
            foreach (GeometryObject obj in elem)
            {
                var curve = obj as Curve;
                if (curve != null)
                {
                    // Unbound curves have no end points to read, so they add nothing.
                    if (curve.IsBound)
                    {
                        vertices.Add(curve.GetEndPoint(0));
                        vertices.Add(curve.GetEndPoint(1));
                    }
                }

                var s = obj as Solid;
                if (s != null)
                {
                    if (0 < s.Faces.Size)
                    {
                        GetVertices(vertices, s);
                    }
                    if (0 < s.Edges.Size)
                    {
                        foreach (Edge edge in s.Edges)
                        {
                           GetVertices(vertices, edge);
                        }
                    }
                }

                var instance = obj as GeometryInstance;
                if (instance != null)
                {
                    // The instance geometry is taken with the instance's own Transform and then
                    // walked like the top level.
                    var inst_elem = instance.GetInstanceGeometry(instance.Transform);
                    GetVertices(inst_elem, vertices);
                }
            }
            return vertices;
        }


        /// <summary>
        /// Returns one point per group that XyzEqualityComparer treats as equal, namely the first
        /// one added; an empty input gives an empty list.
        /// </summary>
        private static List<XYZ> GetUniqXYZ(IList<XYZ> vertices)
        {
            var xyzCounts = new Dictionary<XYZ, int>(new XyzEqualityComparer());
            foreach (XYZ p in vertices)
            {
                if (!xyzCounts.ContainsKey(p))
                {
                    xyzCounts.Add(p, 1);
                }
                else
                {
                    xyzCounts[p] += 1;
                }
            }
            return new List<XYZ>(xyzCounts.Keys);
        }

        /// <summary>
        /// Returns a new list with trans added to every point.
        /// </summary>
        private static List<XYZ> translate(List<XYZ> coords, XYZ trans)
        {
            var new_coords = new List<XYZ>();

            foreach (var c in coords)
            {
                new_coords.Add(c + trans);
            }

            return new_coords;
        }

        /// <summary>
        /// Fits three least-squares planes through the origin, each solving for one coordinate from
        /// the other two. Returns the unit normal of the fit whose 2×2 normal matrix has the
        /// largest determinant, that is, the fit whose two free coordinates spread the most. An
        /// empty list gives the zero vector.
        /// </summary>
        private static XYZ GetNormal (List<XYZ> points)
        {
            if (points.Count == 0) return new XYZ(0, 0, 0);

            var A = Matrix<double>.Build.Dense(2, 2, 0.0);
            var B = Vector<double>.Build.Dense(2, 0.0);

            for (int p = 0; p < points.Count; p++)
            {
                // Sums for z = c0·x + c1·y; the normal equations are A·c = [Σxz, Σyz].
                A.At(0, 0, A.At(0, 0) + (points[p].X)*(points[p].X));
                A.At(1, 0, A.At(1, 0) + (points[p].X)*(points[p].Y));
                A.At(0, 1, A.At(0, 1) + (points[p].X)*(points[p].Y));
                A.At(1, 1, A.At(1, 1) + (points[p].Y)*(points[p].Y));
                B.At(0, B.At(0) + (points[p].X)*(points[p].Z));
                B.At(1, B.At(1) + (points[p].Y)*(points[p].Z));
            }

            // B is negated, so sol = −c and (sol0, sol1, 1) is proportional to the normal (c0, c1,
            // −1) of the plane z = c0·x + c1·y.
            B = B.Negate();

            var detA = A.Determinant();

            //https://stackoverflow.com/questions/3860137/solving-equation-in-2-variables-of-degree-2-numerically-c-sharp
            var sol = A.QR(QRMethod.Thin).Solve(B);

            var normA = new XYZ(sol.At(0), sol.At(1), 1.0);

            A = Matrix<double>.Build.Dense(2, 2, 0.0);
            B = Vector<double>.Build.Dense(2, 0.0);

            for (int p = 0; p < points.Count; p++)
            {
                A.At(0, 0, A.At(0, 0) + (points[p].X) * (points[p].X));
                A.At(1, 0, A.At(1, 0) + (points[p].X) * (points[p].Z));
                A.At(0, 1, A.At(0, 1) + (points[p].X) * (points[p].Z));
                A.At(1, 1, A.At(1, 1) + (points[p].Z) * (points[p].Z));
                B.At(0, B.At(0) + (points[p].X)*(points[p].Y));
                B.At(1, B.At(1) + (points[p].Z)*(points[p].Y));
            }

            B = B.Negate();

            var detB = A.Determinant();

            var solq = A.QR(QRMethod.Thin).Solve(B);

            // Same fit, solving for y from x and z, with the normal's Y component fixed at 1.
            var normB = new XYZ(solq.At(0), 1.0, solq.At(1));

            A = Matrix<double>.Build.Dense(2, 2, 0.0);
            B = Vector<double>.Build.Dense(2, 0.0);

            for (int p = 0; p < points.Count; p++)
            {
                A.At(0, 0, A.At(0, 0) + (points[p].Z) * (points[p].Z));
                A.At(1, 0, A.At(1, 0) + (points[p].Z) * (points[p].Y));
                A.At(0, 1, A.At(0, 1) + (points[p].Z) * (points[p].Y));
                A.At(1, 1, A.At(1, 1) + (points[p].Y) * (points[p].Y));
                B.At(0, B.At(0) + (points[p].Z)*(points[p].X));
                B.At(1, B.At(1) + (points[p].Y)*(points[p].X));
            }

            B = B.Negate();

            var detC = A.Determinant();

            var solr = A.QR(QRMethod.Thin).Solve(B);

            // Here A is ordered (z, y), so solr holds the z coefficient first, and that value goes
            // into the normal's Z slot.
            var normC = new XYZ(1.0, solr.At(1), solr.At(0));

            // Example: window points in a plane x ≈ 0 spread only in y and z, so detA and detB are
            // near 0 while detC is large, and normC, close to (1,0,0), is returned. On a tie C
            // wins, then B.
            var mx = new List<double>() { detC, detB, detA }.Max();

            if (detC == mx) return normC.Normalize();
            if (detB == mx) return normB.Normalize();
            return normA.Normalize();
        }

        /// <summary>
        /// Wraps each point as a Vertex and has MIConvexHull build the 3D hull with a tolerance of
        /// 1e-10; the hull's points and face normals are copied back as XYZ, and none when no
        /// hull is built.
        /// </summary>
        private static MyConvexHull GetConvexHull(List<XYZ> xyz)
        {
            var vertices = new List<Vertex>();

            foreach (var v in xyz)
            {
                vertices.Add(new Vertex()
                {
                    Position = new[] { v.X, v.Y, v.Z }
                });
            }

            var hull = new MyConvexHull()
            {
                Normals = new List<XYZ>(),
                Vertices = new List<XYZ>()
            };
            var result = MIConvexHull.ConvexHull.Create<Vertex, Face>(vertices, 1e-10);
            // Result is null when the points span no volume, as for a single line or too few
            // points; the hull then stays empty.
            if (result.Result == null)
            {
                return hull;
            }

            // result.Result holds the hull; its Points are the corner vertices that CalcArea
            // projects.
            vertices = result.Result.Points.ToList();
            var faces = result.Result.Faces.ToList();
            foreach (var f in faces)
            {
                hull.Normals.Add(new XYZ(f.Normal[0], f.Normal[1], f.Normal[2]));
            }
            
            foreach (var v in vertices)
            {
                hull.Vertices.Add(new XYZ(v.Position[0], v.Position[1], v.Position[2]));
            }

            return hull;
        }
    }
}

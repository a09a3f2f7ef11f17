// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Surfaces are spheres
// (Sphere.ToNurbsSurface); a brep wraps its faces' surfaces; meshes are triangles. Bodies are
// written here from MitaRex's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// A surface with (u, v) parameters.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Surface;

        /// <summary>Parameter interval in a direction (0 = u, 1 = v).</summary>
        public abstract Interval Domain(int direction);

        /// <summary>Point at parameters.</summary>
        public abstract Point3d PointAt(double u, double v);

        /// <summary>Unit normal at parameters.</summary>
        public abstract Vector3d NormalAt(double u, double v);

        /// <summary>Parameters of the closest point.</summary>
        public abstract bool ClosestPoint(Point3d testPoint, out double u, out double v);

        /// <summary>True: every surface here has a brep form.</summary>
        public bool HasBrepForm => true;

        /// <summary>The surface as a single face brep.</summary>
        public Brep ToBrep()
        {
            return new Brep(this);
        }

        // The boundary curves of the surface that are not collapsed to a point or repeated.
        internal virtual IEnumerable<Curve> EdgeCurves()
        {
            Interval u = Domain(0), v = Domain(1);
            var edges = new[]
            {
                IsoCurve(t => PointAt(u.T0 + (u.T1 - u.T0) * t, v.T0)),
                IsoCurve(t => PointAt(u.T1, v.T0 + (v.T1 - v.T0) * t)),
                IsoCurve(t => PointAt(u.T1 - (u.T1 - u.T0) * t, v.T1)),
                IsoCurve(t => PointAt(u.T0, v.T1 - (v.T1 - v.T0) * t))
            };
            var kept = new List<Curve>();
            foreach (Curve edge in edges.Where(e => e.GetLength() > RhinoMath.SqrtEpsilon))
            {
                if (!kept.Any(k => k.PointAtStart.DistanceTo(edge.PointAtEnd) < 1e-9 && k.PointAtEnd.DistanceTo(edge.PointAtStart) < 1e-9 && k.PointAt(k.Domain.ParameterAt(0.5)).DistanceTo(edge.PointAt(edge.Domain.ParameterAt(0.5))) < 1e-6))
                {
                    kept.Add(edge);
                }
            }
            return kept;
        }

        private static Curve IsoCurve(Func<double, Point3d> at)
        {
            return new PolylineCurve(Enumerable.Range(0, 33).Select(i => at(i / 32.0)));
        }
    }

    /// <summary>
    /// A NURBS surface; here the surface of a sphere.
    /// </summary>
    public class NurbsSurface : Surface
    {
        internal NurbsSurface(Sphere sphere)
        {
            Sphere = sphere;
        }

        internal Sphere Sphere { get; }

        /// <inheritdoc/>
        public override Interval Domain(int direction)
        {
            return direction == 0 ? new Interval(0, 2 * Math.PI) : new Interval(-Math.PI / 2, Math.PI / 2);
        }

        /// <inheritdoc/>
        public override Point3d PointAt(double u, double v)
        {
            return Sphere.Center + new Vector3d(Math.Cos(v) * Math.Cos(u), Math.Cos(v) * Math.Sin(u), Math.Sin(v)) * Sphere.Radius;
        }

        /// <inheritdoc/>
        public override Vector3d NormalAt(double u, double v)
        {
            return new Vector3d(Math.Cos(v) * Math.Cos(u), Math.Cos(v) * Math.Sin(u), Math.Sin(v));
        }

        /// <inheritdoc/>
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Vector3d d = testPoint - Sphere.Center;
            u = 0;
            v = 0;
            if (d.Length == 0)
            {
                return true;
            }
            u = Math.Atan2(d.Y, d.X);
            if (u < 0)
            {
                u += 2 * Math.PI;
            }
            v = Math.Asin(Math.Max(-1, Math.Min(1, d.Z / d.Length)));
            return true;
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var r = new Vector3d(Sphere.Radius, Sphere.Radius, Sphere.Radius);
            return new BoundingBox(Sphere.Center - r, Sphere.Center + r);
        }
    }

    /// <summary>
    /// An extrusion; nothing here makes one.
    /// </summary>
    public abstract class Extrusion : Surface
    {
    }

    /// <summary>
    /// A boundary representation: faces over surfaces, and their edges.
    /// </summary>
    public class Brep : GeometryBase
    {
        internal Brep(Surface surface)
        {
            Faces = new BrepFaceList();
            Edges = new BrepEdgeList();
            Surfaces = new BrepSurfaceList();
            Surfaces.Items.Add(surface);
            Faces.Items.Add(new BrepFace(surface));
            foreach (Curve edge in surface.EdgeCurves())
            {
                Edges.Items.Add(new BrepEdge(edge));
            }
        }

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Brep;

        /// <summary>The faces.</summary>
        public BrepFaceList Faces { get; private set; }
        /// <summary>The edges.</summary>
        public BrepEdgeList Edges { get; private set; }
        /// <summary>The surfaces under the faces.</summary>
        public BrepSurfaceList Surfaces { get; private set; }

        /// <summary>Copies the brep.</summary>
        public Brep DuplicateBrep()
        {
            return new Brep(Surfaces[0]);
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate()
        {
            return DuplicateBrep();
        }

        /// <summary>The closest point on the brep.</summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            ClosestPoint(testPoint, out Point3d closest, out ComponentIndex _, out double _, out double _, 0, out Vector3d _);
            return closest;
        }

        /// <summary>The closest point with its face, parameters and normal; false when farther than maximumDistance (0: any).</summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            BrepFace face = Faces[0];
            face.ClosestPoint(testPoint, out s, out t);
            closestPoint = face.PointAt(s, t);
            normal = face.NormalAt(s, t);
            ci = new ComponentIndex(ComponentIndexType.BrepFace, 0);
            return maximumDistance <= 0 || closestPoint.DistanceTo(testPoint) <= maximumDistance;
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return Surfaces[0].GetBoundingBox(accurate);
        }
    }

    /// <summary>
    /// A face of a brep.
    /// </summary>
    public class BrepFace : Surface
    {
        private readonly Surface surface;

        internal BrepFace(Surface surface)
        {
            this.surface = surface;
        }

        /// <inheritdoc/>
        public override Interval Domain(int direction) => surface.Domain(direction);
        /// <inheritdoc/>
        public override Point3d PointAt(double u, double v) => surface.PointAt(u, v);
        /// <inheritdoc/>
        public override Vector3d NormalAt(double u, double v) => surface.NormalAt(u, v);
        /// <inheritdoc/>
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v) => surface.ClosestPoint(testPoint, out u, out v);
    }

    /// <summary>
    /// An edge of a brep.
    /// </summary>
    public class BrepEdge : Curve
    {
        internal BrepEdge(Curve curve) : base(curve.P)
        {
        }

        /// <summary>Indices of the faces using the edge.</summary>
        public int[] AdjacentFaces()
        {
            return new[] { 0 };
        }
    }

    /// <summary>
    /// The faces of a brep.
    /// </summary>
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        internal readonly List<BrepFace> Items = new List<BrepFace>();

        /// <summary>Face at an index.</summary>
        public BrepFace this[int index] => Items[index];
        /// <summary>Number of faces.</summary>
        public int Count => Items.Count;
        /// <inheritdoc/>
        public IEnumerator<BrepFace> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The edges of a brep.
    /// </summary>
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        internal readonly List<BrepEdge> Items = new List<BrepEdge>();

        /// <summary>Edge at an index.</summary>
        public BrepEdge this[int index] => Items[index];
        /// <summary>Number of edges.</summary>
        public int Count => Items.Count;
        /// <inheritdoc/>
        public IEnumerator<BrepEdge> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The surfaces of a brep.
    /// </summary>
    public class BrepSurfaceList : IEnumerable<Surface>
    {
        internal readonly List<Surface> Items = new List<Surface>();

        /// <summary>Surface at an index.</summary>
        public Surface this[int index] => Items[index];
        /// <inheritdoc/>
        public IEnumerator<Surface> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A subdivision surface; nothing here makes one.
    /// </summary>
    public abstract class SubD : GeometryBase
    {
        /// <summary>The SubD as a brep.</summary>
        public abstract Brep ToBrep();
    }

    /// <summary>
    /// Settings of meshing.
    /// </summary>
    public class MeshingParameters
    {
        /// <summary>Default meshing.</summary>
        public static MeshingParameters Default => new MeshingParameters();
        /// <summary>Render quality meshing.</summary>
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
    }

    /// <summary>
    /// A point on a mesh.
    /// </summary>
    public class MeshPoint
    {
        /// <summary>The point.</summary>
        public Point3d Point { get; internal set; }
        /// <summary>Index of the face.</summary>
        public int FaceIndex { get; internal set; }
    }

    /// <summary>
    /// A mesh of triangles.
    /// </summary>
    public class Mesh : GeometryBase
    {
        internal List<Point3d> V = new List<Point3d>();
        internal List<int[]> F = new List<int[]>();

        /// <summary>Creates an empty mesh.</summary>
        public Mesh()
        {
            FaceNormals = new MeshFaceNormalList(this);
        }

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Mesh;

        /// <summary>The face normals.</summary>
        public MeshFaceNormalList FaceNormals { get; private set; }

        /// <summary>Tessellates a surface.</summary>
        public static Mesh CreateFromSurface(Surface surface, MeshingParameters parameters)
        {
            const int nu = 48, nv = 24;
            Interval u = surface.Domain(0), v = surface.Domain(1);
            var mesh = new Mesh();
            for (int j = 0; j <= nv; j++)
            {
                for (int i = 0; i <= nu; i++)
                {
                    mesh.V.Add(surface.PointAt(u.ParameterAt((double)i / nu), v.ParameterAt((double)j / nv)));
                }
            }
            for (int j = 0; j < nv; j++)
            {
                for (int i = 0; i < nu; i++)
                {
                    int a = j * (nu + 1) + i, b = a + 1, c = a + nu + 1, d = c + 1;
                    mesh.AddTriangle(a, b, d);
                    mesh.AddTriangle(a, d, c);
                }
            }
            return mesh;
        }

        private void AddTriangle(int a, int b, int c)
        {
            if (V[a].DistanceTo(V[b]) > 0 && V[b].DistanceTo(V[c]) > 0 && V[c].DistanceTo(V[a]) > 0)
            {
                F.Add(new[] { a, b, c });
            }
        }

        /// <summary>Copies the mesh.</summary>
        public Mesh DuplicateMesh()
        {
            return (Mesh)Duplicate();
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate()
        {
            var copy = new Mesh();
            copy.V.AddRange(V);
            copy.F.AddRange(F);
            return copy;
        }

        /// <summary>Removes unused vertices.</summary>
        public bool Compact()
        {
            var used = F.SelectMany(f => f).Distinct().OrderBy(i => i).ToList();
            var map = new Dictionary<int, int>();
            var vertices = new List<Point3d>();
            foreach (int i in used)
            {
                map[i] = vertices.Count;
                vertices.Add(V[i]);
            }
            V = vertices;
            F = F.Select(f => f.Select(i => map[i]).ToArray()).ToList();
            return true;
        }

        internal Vector3d Normal(int face)
        {
            int[] f = F[face];
            Vector3d n = Vector3d.CrossProduct(V[f[1]] - V[f[0]], V[f[2]] - V[f[0]]);
            n.Unitize();
            return n;
        }

        /// <summary>The closest point and its face; null when farther than maximumDistance (0: any).</summary>
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            MeshPoint best = null;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < F.Count; i++)
            {
                Point3d p = ClosestOnTriangle(testPoint, V[F[i][0]], V[F[i][1]], V[F[i][2]]);
                double d = p.DistanceTo(testPoint);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = new MeshPoint { Point = p, FaceIndex = i };
                }
            }
            return maximumDistance > 0 && bestDistance > maximumDistance ? null : best;
        }

        /// <summary>The closest point.</summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            return ClosestMeshPoint(testPoint, 0)?.Point ?? Point3d.Unset;
        }

        private static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab * ap, d2 = ac * ap;
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3d bp = p - b;
            double d3 = ab * bp, d4 = ac * bp;
            if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3d cp = p - c;
            double d5 = ab * cp, d6 = ac * cp;
            if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double denom = 1 / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(V);
        }

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            V = V.Select(p => xform * p).ToList();
            return true;
        }
    }

    /// <summary>
    /// The face normals of a mesh.
    /// </summary>
    public class MeshFaceNormalList
    {
        private readonly Mesh mesh;
        private List<Vector3f> normals = new List<Vector3f>();

        internal MeshFaceNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>Normal of a face.</summary>
        public Vector3f this[int index] => normals[index];

        /// <summary>Computes a unit normal for every face.</summary>
        public bool ComputeFaceNormals()
        {
            normals = Enumerable.Range(0, mesh.F.Count).Select(i => mesh.Normal(i)).Select(n => new Vector3f((float)n.X, (float)n.Y, (float)n.Z)).ToList();
            return true;
        }
    }

    /// <summary>
    /// A point as a geometry.
    /// </summary>
    public class Point : GeometryBase
    {
        /// <summary>Creates a point geometry.</summary>
        public Point(Point3d location)
        {
            Location = location;
        }

        /// <summary>The location.</summary>
        public Point3d Location { get; set; }
        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Point;

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            Location = xform * Location;
            return true;
        }
    }

    /// <summary>
    /// An item of a point cloud.
    /// </summary>
    public class PointCloudItem
    {
        /// <summary>The location.</summary>
        public Point3d Location { get; internal set; }
    }

    /// <summary>
    /// A set of points.
    /// </summary>
    public class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
    {
        private readonly List<Point3d> points = new List<Point3d>();

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.PointSet;

        /// <summary>Adds a point.</summary>
        public void Add(Point3d point)
        {
            points.Add(point);
        }

        /// <summary>Adds points.</summary>
        public void AddRange(IEnumerable<Point3d> range)
        {
            points.AddRange(range);
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(points);
        }

        /// <inheritdoc/>
        public IEnumerator<PointCloudItem> GetEnumerator()
        {
            return points.Select(p => new PointCloudItem { Location = p }).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Settings of squishing.
    /// </summary>
    public class SquishParameters
    {
        /// <summary>Default settings.</summary>
        public static SquishParameters Default => new SquishParameters();
    }

    /// <summary>
    /// Flattening of meshes with marks on them; a plain stand-in that lays everything flat on the world XY plane.
    /// </summary>
    public class Squisher : IDisposable
    {
        /// <summary>Flattens a mesh; the flattened marks go to squished_marks_out.</summary>
        public Mesh SquishMesh(SquishParameters sp, Mesh mesh3d, IEnumerable<GeometryBase> marks, List<GeometryBase> squished_marks_out)
        {
            if (mesh3d == null)
            {
                return null;
            }
            Transform flat = Geometry.Transform.PlanarProjection(Plane.WorldXY);
            squished_marks_out?.Clear();
            foreach (GeometryBase mark in marks ?? Enumerable.Empty<GeometryBase>())
            {
                GeometryBase copy = mark is Curve curve ? new PolylineCurve(curve.P) : mark.Duplicate();
                squished_marks_out?.Add(copy.Transform(flat) ? copy : null);
            }
            Mesh mesh = mesh3d.DuplicateMesh();
            mesh.Transform(flat);
            return mesh;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }
}

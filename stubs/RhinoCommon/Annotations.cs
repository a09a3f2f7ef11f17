// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Hatches keep their
// boundary, texts and dots their text; the renderer is not rebuilt. Bodies are written here from
// MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// A filled region bounded by a closed planar curve.
    /// </summary>
    public class Hatch : GeometryBase
    {
        private Curve boundary;

        /// <summary>Hatches a closed planar curve; none for an open curve.</summary>
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (curve == null || !curve.IsClosed || !curve.IsPlanar(tolerance))
            {
                return new Hatch[0];
            }
            return new[] { new Hatch { boundary = curve.DuplicateCurve() } };
        }

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Hatch;

        /// <summary>The boundary curves (outer, or inner ones: none here).</summary>
        public Curve[] Get3dCurves(bool outer)
        {
            return outer ? new[] { boundary.DuplicateCurve() } : new Curve[0];
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate()
        {
            return new Hatch { boundary = boundary.DuplicateCurve() };
        }

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            return boundary.Transform(xform);
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return boundary.GetBoundingBox(accurate);
        }
    }

    /// <summary>
    /// A text in a plane.
    /// </summary>
    public class TextEntity : GeometryBase
    {
        /// <summary>Plane of the text.</summary>
        public Plane Plane { get; set; }
        /// <summary>The text without formatting.</summary>
        public string PlainText { get; set; }
        /// <summary>Height of the text.</summary>
        public double TextHeight { get; set; }
        /// <summary>Font of the text.</summary>
        public Font Font { get; set; }
        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Annotation;

        /// <summary>Sets the text bold or not (text is not drawn here).</summary>
        public bool SetBold(bool set_on)
        {
            return true;
        }

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            Plane plane = Plane;
            plane.Transform(xform);
            Plane = plane;
            return true;
        }
    }

    /// <summary>
    /// A text at a point, drawn as a dot.
    /// </summary>
    public class TextDot : GeometryBase
    {
        /// <summary>Creates a dot.</summary>
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        /// <summary>The text.</summary>
        public string Text { get; set; }
        /// <summary>The location.</summary>
        public Point3d Point { get; set; }
        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.TextDot;

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }
    }

    /// <summary>
    /// Geometry of a detail view on a page.
    /// </summary>
    public class DetailView : GeometryBase
    {
        /// <summary>True when the projection of the detail can't change.</summary>
        public bool IsProjectionLocked { get; set; }
        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Detail;
    }
}

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// One intersection of a curve with another geometry.
    /// </summary>
    public class IntersectionEvent
    {
        /// <summary>The point on the first geometry.</summary>
        public Point3d PointA { get; internal set; }
        /// <summary>The parameter on the curve.</summary>
        public double ParameterA { get; internal set; }
    }

    /// <summary>
    /// The intersections of a curve, in curve order.
    /// </summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            this.events = events;
        }

        /// <summary>Number of intersections.</summary>
        public int Count => events.Count;
        /// <summary>Intersection at an index.</summary>
        public IntersectionEvent this[int index] => events[index];
        /// <inheritdoc/>
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Intersections of geometries.
    /// </summary>
    public static class Intersection
    {
        /// <summary>Intersects a curve with a sphere's surface.</summary>
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            if (!(surface is NurbsSurface sphereSurface))
            {
                return new CurveIntersections(events);
            }
            Sphere sphere = sphereSurface.Sphere;
            for (int i = 0; i + 1 < curve.P.Count; i++)
            {
                Vector3d d = curve.P[i + 1] - curve.P[i];
                Vector3d f = curve.P[i] - sphere.Center;
                double a = d * d, b = 2 * (f * d), c = f * f - sphere.Radius * sphere.Radius;
                double disc = b * b - 4 * a * c;
                if (a == 0 || disc < 0)
                {
                    continue;
                }
                foreach (double s in new[] { (-b - Math.Sqrt(disc)) / (2 * a), (-b + Math.Sqrt(disc)) / (2 * a) }.Distinct())
                {
                    if (s < 0 || s > 1)
                    {
                        continue;
                    }
                    double t = curve.T[i] + s * (curve.T[i + 1] - curve.T[i]);
                    if (events.Any(e => Math.Abs(e.ParameterA - t) <= RhinoMath.SqrtEpsilon))
                    {
                        continue;
                    }
                    Point3d p = curve.P[i] + d * s;
                    events.Add(new IntersectionEvent { PointA = p, ParameterA = t });
                }
            }
            return new CurveIntersections(events.OrderBy(e => e.ParameterA).ToList());
        }

        /// <summary>Intersects a mesh with planes: the polylines of the cuts, null when none.</summary>
        public static Polyline[] MeshPlane(Mesh mesh, IEnumerable<Plane> planes)
        {
            var result = new List<Polyline>();
            foreach (Plane plane in planes)
            {
                double[] side = mesh.V.Select(v => (v - plane.Origin) * plane.ZAxis).ToArray();
                // each cut edge (by its vertex pair) links the two triangles that share it
                var links = new Dictionary<long, List<long>>();
                var points = new Dictionary<long, Point3d>();
                foreach (int[] f in mesh.F)
                {
                    var cut = new List<long>();
                    for (int k = 0; k < 3; k++)
                    {
                        int a = f[k], b = f[(k + 1) % 3];
                        if ((side[a] >= 0) != (side[b] >= 0))
                        {
                            long key = Math.Min(a, b) * (long)int.MaxValue + Math.Max(a, b);
                            points[key] = mesh.V[a] + (mesh.V[b] - mesh.V[a]) * (side[a] / (side[a] - side[b]));
                            cut.Add(key);
                        }
                    }
                    if (cut.Count == 2)
                    {
                        Link(links, cut[0], cut[1]);
                        Link(links, cut[1], cut[0]);
                    }
                }
                var visited = new HashSet<long>();
                foreach (long start in links.Keys.OrderBy(k => links[k].Count == 1 ? 0 : 1).ToList())
                {
                    if (visited.Contains(start))
                    {
                        continue;
                    }
                    var polyline = new Polyline();
                    long current = start, last = start;
                    while (current != -1 && visited.Add(current))
                    {
                        polyline.Add(points[current]);
                        last = current;
                        current = links[current].Where(n => !visited.Contains(n)).DefaultIfEmpty(-1).First();
                    }
                    if (polyline.Count > 2 && links[last].Contains(start))
                    {
                        polyline.Add(polyline[0]);
                    }
                    result.Add(polyline);
                }
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        private static void Link(Dictionary<long, List<long>> links, long from, long to)
        {
            if (!links.TryGetValue(from, out List<long> list))
            {
                links[from] = list = new List<long>();
            }
            list.Add(to);
        }
    }
}

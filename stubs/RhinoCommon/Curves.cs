// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. Curves are polylines
// with a parameter; a circle's curve keeps its circle. Evaluating past the domain extends the end
// segments. Bodies are written here from MitaRex's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Base of every geometry.
    /// </summary>
    public abstract class GeometryBase
    {
        /// <summary>Kind of object.</summary>
        public abstract ObjectType ObjectType { get; }

        /// <summary>Bounding box.</summary>
        public virtual BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.Empty;
        }

        /// <summary>Copies the geometry.</summary>
        public virtual GeometryBase Duplicate()
        {
            return (GeometryBase)MemberwiseClone();
        }

        /// <summary>Transforms the geometry.</summary>
        public virtual bool Transform(Transform xform)
        {
            return false;
        }
    }

    /// <summary>
    /// A curve: here, a polyline with a parameter at each vertex.
    /// </summary>
    public class Curve : GeometryBase
    {
        internal List<Point3d> P = new List<Point3d>();
        internal List<double> T = new List<double>();
        internal Circle? KeptCircle;

        internal Curve()
        {
        }

        internal Curve(IEnumerable<Point3d> points)
        {
            foreach (Point3d p in points)
            {
                if (P.Count > 0 && P[P.Count - 1].DistanceTo(p) <= RhinoMath.ZeroTolerance)
                {
                    continue;
                }
                T.Add(P.Count == 0 ? 0 : T[T.Count - 1] + P[P.Count - 1].DistanceTo(p));
                P.Add(p);
            }
        }

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.Curve;

        /// <summary>Parameter interval.</summary>
        public Interval Domain => new Interval(T[0], T[T.Count - 1]);
        /// <summary>Start point.</summary>
        public Point3d PointAtStart => P[0];
        /// <summary>End point.</summary>
        public Point3d PointAtEnd => P[P.Count - 1];
        /// <summary>True when the curve ends where it starts.</summary>
        public bool IsClosed => P.Count > 2 && P[0].DistanceTo(P[P.Count - 1]) <= RhinoMath.ZeroTolerance;

        private int Segment(double t)
        {
            int i = T.BinarySearch(t);
            if (i < 0)
            {
                i = ~i - 1;
            }
            return Math.Max(0, Math.Min(P.Count - 2, i));
        }

        /// <summary>Point at a parameter; past the domain the end segments go on.</summary>
        public Point3d PointAt(double t)
        {
            if (P.Count == 1)
            {
                return P[0];
            }
            int i = Segment(t);
            double s = (t - T[i]) / (T[i + 1] - T[i]);
            return P[i] + (P[i + 1] - P[i]) * s;
        }

        /// <summary>Unit tangent at a parameter.</summary>
        public Vector3d TangentAt(double t)
        {
            if (P.Count < 2)
            {
                return Vector3d.Zero;
            }
            int i = Segment(t);
            Vector3d d = P[i + 1] - P[i];
            d.Unitize();
            return d;
        }

        /// <summary>Length of the curve.</summary>
        public double GetLength()
        {
            double length = 0;
            for (int i = 1; i < P.Count; i++)
            {
                length += P[i].DistanceTo(P[i - 1]);
            }
            return length;
        }

        /// <summary>Parameter of the closest point.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = T[0];
            double best = double.MaxValue;
            for (int i = 0; i + 1 < P.Count; i++)
            {
                Vector3d d = P[i + 1] - P[i];
                double s = Math.Max(0, Math.Min(1, ((testPoint - P[i]) * d) / (d * d)));
                double dist = (P[i] + d * s).DistanceTo(testPoint);
                if (dist < best)
                {
                    best = dist;
                    t = T[i] + s * (T[i + 1] - T[i]);
                }
            }
            return P.Count > 0;
        }

        private double ParameterAtLength(double length)
        {
            double walked = 0;
            for (int i = 0; i + 1 < P.Count; i++)
            {
                double segment = P[i].DistanceTo(P[i + 1]);
                if (walked + segment >= length || i + 2 == P.Count)
                {
                    return T[i] + (T[i + 1] - T[i]) * Math.Min(1, (length - walked) / segment);
                }
                walked += segment;
            }
            return T[T.Count - 1];
        }

        /// <summary>Divides the curve into segments of equal length; includeEnds keeps the start and end points (a closed curve's end is its start).</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1)
            {
                return null;
            }
            double length = GetLength();
            var parameters = new List<double>();
            int last = IsClosed || !includeEnds ? segmentCount - 1 : segmentCount;
            for (int i = includeEnds ? 0 : 1; i <= last; i++)
            {
                parameters.Add(ParameterAtLength(length * i / segmentCount));
            }
            points = parameters.Select(PointAt).ToArray();
            return parameters.ToArray();
        }

        /// <summary>Points along the curve, each at the given straight distance from the one before.</summary>
        public Point3d[] DivideEquidistant(double distance)
        {
            if (distance <= 0)
            {
                return null;
            }
            var points = new List<Point3d> { P[0] };
            Point3d center = P[0];
            Point3d from = P[0];
            int i = 0;
            while (i + 1 < P.Count && points.Count < 100000)
            {
                if (P[i + 1].DistanceTo(center) < distance)
                {
                    i++;
                    from = P[i];
                    continue;
                }
                // the curve leaves the sphere around center on this segment: solve |from + s*d - center| = distance
                Vector3d d = P[i + 1] - from;
                Vector3d f = from - center;
                double qa = d * d, qb = 2 * (f * d), qc = f * f - distance * distance;
                double s = (-qb + Math.Sqrt(Math.Max(0, qb * qb - 4 * qa * qc))) / (2 * qa);
                center = from + d * Math.Max(0, Math.Min(1, s));
                from = center;
                points.Add(center);
            }
            return points.ToArray();
        }

        /// <summary>Splits the curve at a parameter.</summary>
        public Curve[] Split(double t)
        {
            return Split(new[] { t });
        }

        /// <summary>Splits the curve at parameters; the pieces keep their part of the domain.</summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            var cuts = t.Where(x => x > T[0] + RhinoMath.SqrtEpsilon && x < T[T.Count - 1] - RhinoMath.SqrtEpsilon).Distinct().OrderBy(x => x).ToList();
            if (cuts.Count == 0)
            {
                return null;
            }
            cuts.Insert(0, T[0]);
            cuts.Add(T[T.Count - 1]);
            var pieces = new List<Curve>();
            for (int k = 0; k + 1 < cuts.Count; k++)
            {
                pieces.Add(Trim(cuts[k], cuts[k + 1]));
            }
            return pieces.ToArray();
        }

        internal Curve Trim(double t0, double t1)
        {
            var piece = new PolylineCurve();
            piece.P.Add(PointAt(t0));
            piece.T.Add(t0);
            for (int i = 0; i < P.Count; i++)
            {
                if (T[i] > t0 && T[i] < t1)
                {
                    piece.P.Add(P[i]);
                    piece.T.Add(T[i]);
                }
            }
            piece.P.Add(PointAt(t1));
            piece.T.Add(t1);
            return piece;
        }

        /// <summary>Reverses the direction; the domain becomes its negative.</summary>
        public bool Reverse()
        {
            P.Reverse();
            T = T.Select(x => -x).Reverse().ToList();
            return true;
        }

        /// <summary>Copies the curve.</summary>
        public Curve DuplicateCurve()
        {
            return (Curve)Duplicate();
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate()
        {
            var copy = (Curve)MemberwiseClone();
            copy.P = new List<Point3d>(P);
            copy.T = new List<double>(T);
            return copy;
        }

        /// <summary>Closes the curve when its ends are within the tolerance.</summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed)
            {
                return true;
            }
            if (P.Count > 2 && P[0].DistanceTo(P[P.Count - 1]) <= tolerance)
            {
                P[P.Count - 1] = P[0];
                return true;
            }
            return false;
        }

        /// <summary>True when the curve lies in a plane.</summary>
        public bool IsPlanar(double tolerance)
        {
            return TryGetPlane(out Plane _, tolerance);
        }

        /// <summary>The plane of a planar curve.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            if (KeptCircle.HasValue)
            {
                plane = KeptCircle.Value.Plane;
                return true;
            }
            for (int i = 1; i < P.Count; i++)
            {
                for (int j = i + 1; j < P.Count; j++)
                {
                    Vector3d n = Vector3d.CrossProduct(P[i] - P[0], P[j] - P[0]);
                    if (n.Length > 1e-9)
                    {
                        plane = new Plane(P[0], n);
                        Plane found = plane;
                        return P.All(p => Math.Abs((p - found.Origin) * found.ZAxis) <= Math.Max(tolerance, 1e-9));
                    }
                }
            }
            return true;
        }

        /// <summary>The circle of a circle's curve.</summary>
        public bool TryGetCircle(out Circle circle)
        {
            circle = KeptCircle ?? new Circle();
            return KeptCircle.HasValue;
        }

        /// <summary>Pulls the curve onto a mesh.</summary>
        public PolylineCurve PullToMesh(Mesh mesh, double tolerance)
        {
            int count = Math.Max(P.Count - 1, Math.Min(2000, (int)(GetLength() / 0.05)));
            DivideByCount(Math.Max(1, count), true, out Point3d[] points);
            if (IsClosed)
            {
                points = points.Concat(new[] { points[0] }).ToArray();
            }
            return new PolylineCurve(points.Select(p => mesh.ClosestPoint(p)));
        }

        /// <inheritdoc/>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(P);
        }

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            P = P.Select(p => xform * p).ToList();
            KeptCircle = null;
            return true;
        }

        /// <summary>A curve through the points.</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            var curve = new NurbsCurve(points);
            return curve.P.Count < 2 ? null : curve;
        }

        /// <summary>A closed copy of the curve.</summary>
        public static Curve CreatePeriodicCurve(Curve curve, bool smooth)
        {
            if (curve == null || curve.P.Count < 2)
            {
                return null;
            }
            var closed = new NurbsCurve(curve.P);
            if (!closed.IsClosed)
            {
                closed.T.Add(closed.T[closed.T.Count - 1] + closed.PointAtEnd.DistanceTo(closed.PointAtStart));
                closed.P.Add(closed.P[0]);
            }
            return closed;
        }
    }

    /// <summary>
    /// A polyline curve.
    /// </summary>
    public class PolylineCurve : Curve
    {
        /// <summary>Creates an empty polyline curve.</summary>
        public PolylineCurve()
        {
        }

        /// <summary>Creates a polyline curve through points.</summary>
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }
    }

    /// <summary>
    /// A NURBS curve; here the polyline through its points, or a circle's curve.
    /// </summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        internal NurbsCurve(Circle circle)
        {
            const int segments = 128;
            for (int i = 0; i <= segments; i++)
            {
                double angle = 2 * Math.PI * i / segments;
                P.Add(i == segments ? P[0] : circle.PointAt(angle));
                T.Add(angle);
            }
            KeptCircle = circle;
        }
    }

    /// <summary>
    /// A curve made of curves joined end to end.
    /// </summary>
    public class PolyCurve : Curve
    {
        /// <summary>Creates an empty polycurve.</summary>
        public PolyCurve()
        {
        }

        /// <summary>Appends a curve, its start moved to the end of this one; its domain follows. Fails when this is closed, or the curve is and this is not empty.</summary>
        public bool Append(Curve curve)
        {
            if (curve == null || curve.P.Count < 2 || IsClosed || (P.Count > 0 && curve.IsClosed))
            {
                return false;
            }
            double offset = T.Count == 0 ? curve.T[0] : T[T.Count - 1];
            if (P.Count == 0)
            {
                P.Add(curve.P[0]);
                T.Add(offset);
            }
            for (int i = 1; i < curve.P.Count; i++)
            {
                offset += curve.T[i] - curve.T[i - 1];
                P.Add(curve.P[i]);
                T.Add(offset);
            }
            return true;
        }
    }

    /// <summary>
    /// A list of points joined by lines.
    /// </summary>
    public class Polyline : List<Point3d>
    {
        /// <summary>Creates an empty polyline.</summary>
        public Polyline()
        {
        }

        /// <summary>True when the last point is the first.</summary>
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
    }
}

// Stand-in of RhinoCommon (Rhino 7's API) for MitaRex: Rhino can't run here. This file holds the
// exact value types (points, vectors, planes, transforms, intervals, boxes, circles, spheres) with
// RhinoCommon's own names; bodies are written here from MitaRex's callers.
using System;
using System.Collections.Generic;

namespace Rhino
{
    /// <summary>
    /// Numeric constants and helpers.
    /// </summary>
    public static class RhinoMath
    {
        /// <summary>Tolerance used for zero checks.</summary>
        public const double ZeroTolerance = 2.3283064365386963e-10;
        /// <summary>The value of unset doubles.</summary>
        public const double UnsetValue = -1.23432101234321e+308;
        /// <summary>Square root of the double epsilon.</summary>
        public const double SqrtEpsilon = 1.490116119385000000e-8;
    }

    /// <summary>
    /// Units of a model or a page.
    /// </summary>
    public enum UnitSystem
    {
        Millimeters = 2
    }
}

namespace Rhino.Geometry
{
    /// <summary>
    /// A point in 3D.
    /// </summary>
    public struct Point3d : IEquatable<Point3d>
    {
        /// <summary>Creates a point.</summary>
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Copies a point.</summary>
        public Point3d(Point3d point) : this(point.X, point.Y, point.Z)
        {
        }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }
        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }
        /// <summary>Z coordinate.</summary>
        public double Z { get; set; }

        /// <summary>The origin.</summary>
        public static Point3d Origin => new Point3d(0, 0, 0);
        /// <summary>The unset point.</summary>
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>Distance to another point.</summary>
        public double DistanceTo(Point3d other)
        {
            return (this - other).Length;
        }

        /// <summary>The point moved by a vector.</summary>
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        /// <summary>The sum of the coordinates.</summary>
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
        /// <summary>The point moved back by a vector.</summary>
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        /// <summary>The vector from q to p.</summary>
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
        /// <summary>The coordinates divided by a number.</summary>
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.X / t, p.Y / t, p.Z / t);
        /// <summary>True for the same coordinates.</summary>
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        /// <summary>True for other coordinates.</summary>
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        /// <inheritdoc/>
        public bool Equals(Point3d other) => this == other;
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        /// <inheritdoc/>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        /// <inheritdoc/>
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>
    /// A point in 2D.
    /// </summary>
    public struct Point2d
    {
        /// <summary>Creates a point.</summary>
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }
        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }
    }

    /// <summary>
    /// A vector in 3D.
    /// </summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        /// <summary>Creates a vector.</summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Creates a vector from a point.</summary>
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z)
        {
        }

        /// <summary>X component.</summary>
        public double X { get; set; }
        /// <summary>Y component.</summary>
        public double Y { get; set; }
        /// <summary>Z component.</summary>
        public double Z { get; set; }

        /// <summary>World X axis.</summary>
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        /// <summary>World Y axis.</summary>
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        /// <summary>World Z axis.</summary>
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        /// <summary>The zero vector.</summary>
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        /// <summary>The unset vector.</summary>
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>Length of the vector.</summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Makes the vector one long; false for a zero vector.</summary>
        public bool Unitize()
        {
            double length = Length;
            if (length <= 0 || double.IsNaN(length) || X == RhinoMath.UnsetValue)
            {
                return false;
            }
            this = this / length;
            return true;
        }

        /// <summary>Transforms the vector (translations do not apply).</summary>
        public void Transform(Transform xform)
        {
            this = xform * this;
        }

        /// <summary>Cross product.</summary>
        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Angle between two vectors in radians, unset for a zero vector.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize())
            {
                return RhinoMath.UnsetValue;
            }
            double dot = Math.Max(-1.0, Math.Min(1.0, a * b));
            return Math.Acos(dot);
        }

        /// <summary>The difference of two vectors.</summary>
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>The opposite vector.</summary>
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        /// <summary>The vector scaled by a number.</summary>
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        /// <summary>The vector divided by a number.</summary>
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        /// <summary>The dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <inheritdoc/>
        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        /// <inheritdoc/>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        /// <inheritdoc/>
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>
    /// A single precision vector, as mesh normals are kept.
    /// </summary>
    public struct Vector3f
    {
        /// <summary>Creates a vector.</summary>
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X component.</summary>
        public float X { get; set; }
        /// <summary>Y component.</summary>
        public float Y { get; set; }
        /// <summary>Z component.</summary>
        public float Z { get; set; }

        /// <summary>The vector in double precision.</summary>
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// A plane: an origin and three orthonormal axes.
    /// </summary>
    public struct Plane : IEquatable<Plane>
    {
        /// <summary>Copies a plane.</summary>
        public Plane(Plane other)
        {
            this = other;
        }

        /// <summary>Creates a plane through a point with a normal.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal;
            z.Unitize();
            Vector3d x = Math.Abs(z.X) < 1e-12 && Math.Abs(z.Y) < 1e-12 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, z);
            x.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        /// <summary>Creates a plane from an origin and two directions.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection;
            x.Unitize();
            Vector3d z = Vector3d.CrossProduct(x, yDirection);
            z.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        /// <summary>Origin of the plane.</summary>
        public Point3d Origin { get; set; }
        /// <summary>X axis.</summary>
        public Vector3d XAxis { get; set; }
        /// <summary>Y axis.</summary>
        public Vector3d YAxis { get; set; }
        /// <summary>Z axis, the normal.</summary>
        public Vector3d ZAxis { get; set; }

        /// <summary>X coordinate of the origin.</summary>
        public double OriginX { get => Origin.X; set => Origin = new Point3d(value, Origin.Y, Origin.Z); }
        /// <summary>Y coordinate of the origin.</summary>
        public double OriginY { get => Origin.Y; set => Origin = new Point3d(Origin.X, value, Origin.Z); }

        /// <summary>The world XY plane.</summary>
        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };

        /// <summary>True when the axes are set.</summary>
        public bool IsValid => Math.Abs(ZAxis.Length - 1) < 1e-6 && Origin.X != RhinoMath.UnsetValue;

        /// <summary>Point at plane coordinates.</summary>
        public Point3d PointAt(double u, double v)
        {
            return Origin + XAxis * u + YAxis * v;
        }

        /// <summary>Rotates the plane about an axis through its origin.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            Transform rotation = Geometry.Transform.Rotation(angle, axis, Origin);
            XAxis = rotation * XAxis;
            YAxis = rotation * YAxis;
            ZAxis = rotation * ZAxis;
            return true;
        }

        /// <summary>Transforms the plane.</summary>
        public bool Transform(Transform xform)
        {
            Point3d origin = xform * Origin;
            Vector3d x = xform * XAxis;
            Vector3d y = xform * YAxis;
            this = new Plane(origin, x, y);
            return true;
        }

        /// <summary>True for the same origin and axes.</summary>
        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis.Equals(b.XAxis) && a.YAxis.Equals(b.YAxis) && a.ZAxis.Equals(b.ZAxis);
        /// <summary>True for another origin or other axes (C# asks for it beside ==).</summary>
        public static bool operator !=(Plane a, Plane b) => !(a == b);

        /// <inheritdoc/>
        public bool Equals(Plane other) => this == other;
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Plane p && this == p;
        /// <inheritdoc/>
        public override int GetHashCode() => Origin.GetHashCode() ^ ZAxis.GetHashCode();
    }

    /// <summary>
    /// A 4x4 transformation matrix.
    /// </summary>
    public struct Transform
    {
        private double[,] m;

        private double this[int row, int column]
        {
            get => m == null ? (row == column ? 1 : 0) : m[row, column];
            set
            {
                if (m == null)
                {
                    m = new double[4, 4] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
                }
                m[row, column] = value;
            }
        }

        /// <summary>A rotation about an axis through a center.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d a = rotationAxis;
            a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            Transform t = new Transform();
            t[0, 0] = c + a.X * a.X * k;
            t[0, 1] = a.X * a.Y * k - a.Z * s;
            t[0, 2] = a.X * a.Z * k + a.Y * s;
            t[1, 0] = a.Y * a.X * k + a.Z * s;
            t[1, 1] = c + a.Y * a.Y * k;
            t[1, 2] = a.Y * a.Z * k - a.X * s;
            t[2, 0] = a.Z * a.X * k - a.Y * s;
            t[2, 1] = a.Z * a.Y * k + a.X * s;
            t[2, 2] = c + a.Z * a.Z * k;
            Vector3d moved = t * new Vector3d(rotationCenter);
            t[0, 3] = rotationCenter.X - moved.X;
            t[1, 3] = rotationCenter.Y - moved.Y;
            t[2, 3] = rotationCenter.Z - moved.Z;
            return t;
        }

        /// <summary>The projection onto a plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.ZAxis;
            Transform t = new Transform();
            double[] nv = { n.X, n.Y, n.Z };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    t[i, j] = (i == j ? 1 : 0) - nv[i] * nv[j];
                }
            }
            double d = new Vector3d(plane.Origin) * n;
            t[0, 3] = d * n.X;
            t[1, 3] = d * n.Y;
            t[2, 3] = d * n.Z;
            return t;
        }

        /// <summary>The transformed point.</summary>
        public static Point3d operator *(Transform t, Point3d p)
        {
            return new Point3d(
                t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3],
                t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3],
                t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]);
        }

        /// <summary>The transformed vector (translations do not apply).</summary>
        public static Vector3d operator *(Transform t, Vector3d v)
        {
            return new Vector3d(
                t[0, 0] * v.X + t[0, 1] * v.Y + t[0, 2] * v.Z,
                t[1, 0] * v.X + t[1, 1] * v.Y + t[1, 2] * v.Z,
                t[2, 0] * v.X + t[2, 1] * v.Y + t[2, 2] * v.Z);
        }
    }

    /// <summary>
    /// An interval of numbers.
    /// </summary>
    public struct Interval
    {
        /// <summary>Creates an interval.</summary>
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        /// <summary>Start.</summary>
        public double T0 { get; set; }
        /// <summary>End.</summary>
        public double T1 { get; set; }
        /// <summary>Smaller end.</summary>
        public double Min => Math.Min(T0, T1);
        /// <summary>Larger end.</summary>
        public double Max => Math.Max(T0, T1);

        /// <summary>Value at a normalized parameter.</summary>
        public double ParameterAt(double normalizedParameter)
        {
            return T0 + normalizedParameter * (T1 - T0);
        }
    }

    /// <summary>
    /// An axis aligned box.
    /// </summary>
    public struct BoundingBox
    {
        /// <summary>Creates a box from two corners.</summary>
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Creates the box of points.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            Min = Point3d.Unset;
            Max = Point3d.Unset;
            bool first = true;
            foreach (Point3d p in points)
            {
                if (first)
                {
                    Min = p;
                    Max = p;
                    first = false;
                }
                Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
                Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
            }
        }

        /// <summary>Minimum corner.</summary>
        public Point3d Min { get; set; }
        /// <summary>Maximum corner.</summary>
        public Point3d Max { get; set; }
        /// <summary>Center of the box.</summary>
        public Point3d Center => (Min + Max) / 2;
        /// <summary>The empty box.</summary>
        public static BoundingBox Empty => new BoundingBox(Point3d.Unset, Point3d.Unset);

        /// <summary>The eight corners, bottom face first.</summary>
        public Point3d[] GetCorners()
        {
            return new[]
            {
                new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
                new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z)
            };
        }
    }

    /// <summary>
    /// A circle: a plane and a radius.
    /// </summary>
    public struct Circle
    {
        /// <summary>Circle in a plane, centered at its origin.</summary>
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>Circle in a plane parallel to the given one, centered at a point.</summary>
        public Circle(Plane plane, Point3d center, double radius)
        {
            plane.Origin = center;
            Plane = plane;
            Radius = radius;
        }

        /// <summary>Plane of the circle.</summary>
        public Plane Plane { get; set; }
        /// <summary>Radius.</summary>
        public double Radius { get; set; }
        /// <summary>Diameter.</summary>
        public double Diameter => 2 * Radius;
        /// <summary>Center.</summary>
        public Point3d Center => Plane.Origin;
        /// <summary>Normal of the circle's plane.</summary>
        public Vector3d Normal => Plane.ZAxis;
        /// <summary>True for a positive radius in a valid plane.</summary>
        public bool IsValid => Radius > 0 && Plane.IsValid;

        /// <summary>Point at an angle.</summary>
        public Point3d PointAt(double t)
        {
            return Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        }

        /// <summary>The circle as a curve.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            return new NurbsCurve(this);
        }
    }

    /// <summary>
    /// A sphere: a center and a radius.
    /// </summary>
    public struct Sphere
    {
        /// <summary>Creates a sphere.</summary>
        public Sphere(Point3d center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>Center.</summary>
        public Point3d Center { get; set; }
        /// <summary>Radius.</summary>
        public double Radius { get; set; }
        /// <summary>True for a positive radius.</summary>
        public bool IsValid => Radius > 0 && Center.X != RhinoMath.UnsetValue;

        /// <summary>The sphere as a surface.</summary>
        public NurbsSurface ToNurbsSurface()
        {
            return IsValid ? new NurbsSurface(this) : null;
        }
    }

    /// <summary>
    /// Kind of a component.
    /// </summary>
    public enum ComponentIndexType
    {
        BrepEdge = 2,
        BrepFace = 3
    }

    /// <summary>
    /// The index of a component of a geometry.
    /// </summary>
    public struct ComponentIndex
    {
        /// <summary>Creates an index.</summary>
        public ComponentIndex(ComponentIndexType type, int index)
        {
            ComponentIndexType = type;
            Index = index;
        }

        /// <summary>Kind of the component.</summary>
        public ComponentIndexType ComponentIndexType { get; }
        /// <summary>Index of the component.</summary>
        public int Index { get; }
    }
}

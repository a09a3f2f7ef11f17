/*
 * Checks drawing on surfaces, the circle array, mesh contours and the skin helpers against one
 * ball of radius 10 centred at (0,0,10), given as a NURBS surface, a Brep or a mesh. At places
 * points on the ball, Click turns them into typed coordinate text, and the interactive commands
 * are driven by lines queued with TestHost.Type before they start. Added then finds what a run
 * left in the document by comparing object ids before and after. Mesh checks use looser tolerances
 * because the facets only approximate the sphere.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MitaRex.Geometry;
using MitaRex.Helpers;
using MitaRex.Meshes;
using MitaRex.StoneSetting.CirclesArray;
using MitaRex.StoneSetting.Sieve;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace MitaRex.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// The centre height equals the radius, so the ball's bottom pole touches the origin.
        /// </summary>
        private static readonly Sphere Ball = new Sphere(new Point3d(0, 0, 10), 10);
        /// <summary>
        /// Four picks at rising longitude with latitude alternating below and above the equator;
        /// the angles are radians.
        /// </summary>
        private static readonly Point3d[] Picks = { At(0.2, -0.3), At(0.6, 0.1), At(1.0, -0.2), At(1.4, 0.2) };
        private readonly NurbsSurface surface = Ball.ToNurbsSurface();

        public GeometryTests()
        {
            NorvirenBase.Init52();
        }

        private static Point3d At(double longitude, double latitude)
        {
            // Spherical coordinates scaled by the radius; for example At(0, 0) gives (10, 0, 10)
            // and At(0, π/2) the top pole (0, 0, 20).
            return Ball.Center + new Vector3d(Math.Cos(latitude) * Math.Cos(longitude), Math.Cos(latitude) * Math.Sin(longitude), Math.Sin(latitude)) * Ball.Radius;
        }

        private static string Click(Point3d p)
        {
            // Invariant culture keeps the decimal mark a dot on every locale, so the commas only
            // ever separate x, y and z.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.X, p.Y, p.Z);
        }

        private Mesh BallMesh()
        {
            // A fresh mesh on each call, so tests never share or change one mesh.
            return Mesh.CreateFromSurface(surface, MeshingParameters.Default);
        }

        private static void OnBall(Curve curve, double tolerance)
        {
            // About ten segments per unit of length; an arc of 12.6 gives 126 segments, with the
            // ends included in the points.
            curve.DivideByCount((int)(curve.GetLength() * 10), true, out Point3d[] points);
            // Each sample must lie within tolerance of the radius from the centre, that is, on the
            // ball.
            Assert.All(points, p => Assert.InRange(p.DistanceTo(Ball.Center), Ball.Radius - tolerance, Ball.Radius + tolerance));
        }

        private static void Near(IList<Point3d> expected, IList<Point3d> actual, double tolerance)
        {
            Assert.Equal(expected.Count, actual.Count);
            // Zip pairs the points by index, so order matters as well as position.
            Assert.All(expected.Zip(actual, (a, b) => a.DistanceTo(b)), d => Assert.True(d < tolerance));
        }

        // The objects a run adds to the document and leaves there.
        private static List<RhinoObject> Added(Action run)
        {
            // Ids taken before the run; only objects whose ids are new and still present
            // afterwards are returned.
            var before = new HashSet<Guid>(RhinoDoc.ActiveDoc.Objects.Select(o => o.Id));
            run();
            return RhinoDoc.ActiveDoc.Objects.Where(o => !before.Contains(o.Id)).ToList();
        }

        [Theory]
        [InlineData("surface", 0.001)]
        [InlineData("brep", 0.001)]
        [InlineData("mesh", 0.05)]
        public void CurveOnSurfaceRunsOnTheSphereFromTheFirstPointOpenOrClosed(string kind, double tolerance)
        {
            var geometry = new S3DGeometry(NorvirenFeatures.RhinoDiamondR7);
            // The same three picks are tried on a surface, a Brep and a mesh; the mesh case gets
            // 0.05 because facets lie inside the true sphere.
            GeometryBase form = kind == "mesh" ? BallMesh() : kind == "brep" ? (GeometryBase)surface.ToBrep() : surface;
            Point3d[] points = Picks.Take(3).ToArray();

            foreach (Curve open in new[] { geometry.CurveOnSurface(form, points), geometry.PolyCurveOnSurface(form, points) })
            {
                OnBall(open, tolerance);
                Assert.False(open.IsClosed);
                // Open curves must start at the first pick and end at the last.
                Near(new[] { points[0], points[2] }, new[] { open.PointAtStart, open.PointAtEnd }, tolerance);
            }
            // The third argument, true, asks for closed curves from the same picks.
            foreach (Curve closed in new[] { geometry.CurveOnSurface(form, points, true), geometry.PolyCurveOnSurface(form, points, true) })
            {
                OnBall(closed, tolerance);
                Assert.True(closed.IsClosed);
            }
        }

        // Draws on the object: the options, the four picks, the keys, then Enter and Enter; returns the one object added.
        private static RhinoObject Draw(Guid id, string keys, params string[] options)
        {
            List<RhinoObject> added = Added(() =>
            {
                // The Where drops a null keys argument, so a test without keys types only the two
                // empty lines.
                TestHost.Type(new[] { id.ToString() }.Concat(options).Concat(Picks.Select(Click)).Concat(new[] { keys, "", "" }).Where(l => l != null).ToArray());
                new CurveInterpolationOnSurface(NorvirenFeatures.RhinoDiamondR7).Start();
            });
            // Assert.Single fails if the command left none or several objects in the document.
            return Assert.Single(added);
        }

        [Fact]
        public void DrawingACurveStoresItsPointsAndType()
        {
            RhinoObject drawn = Draw(RhinoDoc.ActiveDoc.Objects.AddSurface(surface), null);

            var curve = (Curve)drawn.Geometry;
            // Default options store type "C", an open curve and the four picks as given.
            Assert.Equal("C", drawn.Id.GetUserString(CurveInterpolationOnSurface._TYPE_));
            // The default passed is true, so reading false proves the flag was actually written.
            Assert.False(drawn.Id.GetBoolean(CurveInterpolationOnSurface._CLOSED_, true));
            Near(Picks, drawn.Id.LoadPointsList(CurveInterpolationOnSurface._POINTS_), 1e-6);
            Assert.False(curve.IsClosed);
            Assert.True(curve.PointAtEnd.DistanceTo(Picks[3]) < 0.001);
            OnBall(curve, 0.001);
        }

        [Fact]
        public void DrawingOptionsMakeAClosedPolylineThroughThePicks()
        {
            RhinoObject drawn = Draw(RhinoDoc.ActiveDoc.Objects.AddSurface(surface), null, "LineType", "Polyline", "CurveType", "Close");

            var curve = (Curve)drawn.Geometry;
            Assert.Equal("P", drawn.Id.GetUserString(CurveInterpolationOnSurface._TYPE_));
            // Here the default is false, so reading true proves the closed flag was stored.
            Assert.True(drawn.Id.GetBoolean(CurveInterpolationOnSurface._CLOSED_, false));
            Near(Picks, drawn.Id.LoadPointsList(CurveInterpolationOnSurface._POINTS_), 1e-6);
            Assert.True(curve.IsClosed);
            OnBall(curve, 0.001);
        }

        [Fact]
        public void CtrlZDropsTheLastPointOnAMesh()
        {
            RhinoObject drawn = Draw(RhinoDoc.ActiveDoc.Objects.AddMesh(BallMesh()), "\u001a");

            Assert.Equal(3, drawn.Id.LoadPointsList(CurveInterpolationOnSurface._POINTS_).Count);
            Assert.True(((Curve)drawn.Geometry).PointAtEnd.DistanceTo(Picks[2]) < 0.05);

            var curves = new List<Curve>();
            // The handler sees every object added while subscribed, including the mesh passed to
            // Draw, whose Geometry as Curve gives null.
            EventHandler<RhinoObjectEventArgs> record = (s, e) => curves.Add(e.TheObject.Geometry as Curve);
            RhinoDoc.AddRhinoObject += record;
            try
            {
                Draw(RhinoDoc.ActiveDoc.Objects.AddMesh(BallMesh()), "\u001a", "LineType", "Polyline");
            }
            finally
            {
                // Unsubscribed in finally so a failing Draw cannot leave the handler recording
                // later tests.
                RhinoDoc.AddRhinoObject -= record;
            }
            // After the first two entries, which start with that mesh, every curve the polyline
            // run adds must be a PolyCurve.
            Assert.All(curves.Skip(2), c => Assert.IsType<PolyCurve>(c));
        }

        // A meridian arc of 18 mm rising from near the bottom of the ball.
        private static Curve Meridian()
        {
            // 181 points at longitude 0.3 from latitude -1.2 to 0.6 in steps of 0.01; 1.8 radians
            // on a radius of 10 gives the 18 mm arc.
            return Curve.CreateInterpolatedCurve(Enumerable.Range(0, 181).Select(i => At(0.3, -1.2 + i * 0.01)), 3);
        }

        /// <summary>
        /// Diameters graded from 1 to 2 with a gap of 0.2; the field is per test instance, so a
        /// test changing it does not affect the others.
        /// </summary>
        private readonly CircleArrayParameters parameters = new CircleArrayParameters { StartDiameter = 1, EndDiam = 2, Distance = 0.2, StpDistance = 0.1 };

        private Circle[] RunArray(CirclesArrayCommand command, Curve curve, Brep brep, Mesh mesh, params string[] lines)
        {
            List<RhinoObject> added = Added(() =>
            {
                TestHost.Type(lines);
                command.Run(parameters, curve, brep, mesh);
            });
            // Any object that is not a circle maps to a default Circle, so the array length still
            // counts every added object.
            return added.Select(o => ((Curve)o.Geometry).TryGetCircle(out Circle c) ? c : new Circle()).ToArray();
        }

        [Theory]
        [InlineData(false, 0.999)]
        [InlineData(true, 0.99)]
        public void CirclesArrayAddsGradedCirclesNormalToTheSurface(bool onMesh, double cosine)
        {
            var command = new CirclesArrayCommand(NorvirenFeatures.RhinoDiamondR7);
            Curve curve = Meridian();
            Point3d pick = At(0.3, 0.2);

            // Exactly one of Brep and mesh is passed; the other is null.
            Circle[] circles = RunArray(command, curve, onMesh ? null : surface.ToBrep(), onMesh ? BallMesh() : null, Click(pick));

            Assert.True(circles.Length > 3);
            Assert.Equal(circles.Length, command.Parameters.StonesNumber);
            // The first centre lies about half the start diameter, 0.5, along the curve, so the
            // first circle touches the start.
            Assert.InRange(circles[0].Center.DistanceTo(curve.PointAtStart), 0.49, 0.52);
            // The last circle is centred on the picked point.
            Assert.True(circles.Last().Center.DistanceTo(pick) < 1e-3);
            // Centre distance minus both radii: 0.5 for the first circle and half the second's
            // diameter.
            double firstGap = circles[1].Center.DistanceTo(circles[0].Center) - 1.0 / 2 - circles[1].Radius;
            for (int i = 0; i < circles.Length; i++)
            {
                // Linear grading between the two diameters; with five circles they are 1, 1.25,
                // 1.5, 1.75 and 2.
                Assert.Equal(1 + i * (2.0 - 1.0) / (circles.Length - 1), circles[i].Diameter, 6);
                Vector3d radial = circles[i].Center - Ball.Center;
                radial.Unitize();
                // Each circle's normal must run along the ball's radius there: the cosine must be
                // above 0.999 on the Brep and 0.99 on the mesh.
                Assert.True(Math.Abs(radial * circles[i].Normal) > cosine);
                if (i > 0)
                {
                    double gap = circles[i].Center.DistanceTo(circles[i - 1].Center) - circles[i].Radius - circles[i - 1].Radius;
                    // Every gap is at least Distance and within 0.03 of the first, so the spacing
                    // stays even.
                    Assert.True(gap >= 0.2 && Math.Abs(gap - firstGap) < 0.03);
                }
            }
        }

        [Fact]
        public void CirclesArrayKeysChangeTheParametersAndFlipReversesTheCurve()
        {
            var command = new CirclesArrayCommand(NorvirenFeatures.RhinoDiamondR7);
            Curve curve = Meridian();
            Point3d end = curve.PointAtEnd;
            var raised = new List<ICirclesArrayParameters>();
            command.OnParametersChanged += (s, e) =>
            {
                raised.Add(e.Parameters);
                // Flip is called from inside the third ParametersChanged handler, that is, while
                // the command is still running.
                if (raised.Count == 3)
                {
                    command.Flip();
                }
            };

            // "WSX" is one typed line, read before the pick that ends the array.
            Circle[] circles = RunArray(command, curve, surface.ToBrep(), null, "WSX", Click(At(0.3, -0.6)));

            Assert.Equal(3, raised.Count);
            Assert.Same(command.Parameters, raised.Last());
            // Distance rises by 0.1, the value of StpDistance, and both diameters by 0.05.
            Assert.Equal(0.3, command.Parameters.Distance, 9);
            Assert.Equal(1.05, command.Parameters.StartDiameter, 9);
            Assert.Equal(2.05, command.Parameters.EndDiam, 9);
            Assert.Equal(1.05, circles[0].Diameter, 6);
            Assert.Equal(2.05, circles.Last().Diameter, 6);
            Assert.All(circles.Zip(circles.Skip(1), (a, b) => a.Center.DistanceTo(b.Center) - a.Radius - b.Radius), gap => Assert.True(gap >= 0.3));
            // Flip reversed the caller's curve in place, so its start is now the old end.
            Assert.Equal(end, curve.PointAtStart);
            // The first circle now starts from the old end, about half of 1.05, that is 0.525,
            // away from it.
            Assert.InRange(circles[0].Center.DistanceTo(end), 0.52, 0.55);
        }

        [Fact]
        public void CirclesArrayGradedDownOrPickedAtTheCurvesEndIsLaidOut()
        {
            // Start larger than end grades the circles down from 2 to 1.
            parameters.StartDiameter = 2;
            parameters.EndDiam = 1;
            Circle[] down = RunArray(new CirclesArrayCommand(NorvirenFeatures.RhinoDiamondR7), Meridian(), surface.ToBrep(), null, Click(At(0.3, -0.75)));
            Assert.Equal(2, down[0].Diameter, 6);
            Assert.Equal(1, down.Last().Diameter, 6);

            parameters.StartDiameter = 1;
            parameters.EndDiam = 2;
            Curve curve = Meridian();
            // A pick exactly at the curve's end must still give a full array ending there.
            Circle[] toEnd = RunArray(new CirclesArrayCommand(NorvirenFeatures.RhinoDiamondR7), curve, surface.ToBrep(), null, Click(curve.PointAtEnd));
            Assert.True(toEnd.Length > 3);
            Assert.True(toEnd.Last().Center.DistanceTo(curve.PointAtEnd) < 1e-3);
        }

        [Fact]
        public void MeshContourCutsOneClosedPolylineAtEachLayerFromTheBase()
        {
            const double bottom = 5;
            var standing = new Sphere(new Point3d(0, 0, bottom + 10), 10);
            Mesh mesh = Mesh.CreateFromSurface(standing.ToNurbsSurface(), MeshingParameters.Default);

            // From z 5 to 25 with step 2, the planes at 7 through 23 give the nine contours
            // checked below; the planes at 5 and 25 only touch a pole.
            Polyline[] contours = new MeshUtils(NorvirenFeatures.RhinoDiamondR7).MeshContour(mesh, new Point3d(0, 0, bottom), new Point3d(0, 0, bottom + 20), 2);

            // the plane at the base only touches the bottom pole
            Assert.Equal(Enumerable.Range(1, 9).Select(k => bottom + 2 * k), contours.Select(c => Math.Round(c[0].Z, 6)).OrderBy(z => z));
            // Each contour is closed and flat, with every point at its first point's height to
            // within 1e-9.
            Assert.All(contours, c => Assert.True(c.IsClosed && c.All(p => Math.Abs(p.Z - c[0].Z) < 1e-9)));
        }

        [Fact]
        public void SkinFlattensTheElementsWithTheBrepsEdges()
        {
            Brep brep = surface.ToBrep();
            Curve ring = new Circle(new Plane(new Point3d(0, 0, 16), Vector3d.ZAxis), 8).ToNurbsCurve();

            // Both the Brep variant and the surface variant get the same check, each with a fresh
            // one-ring list.
            foreach (Func<List<GeometryBase>, List<GeometryBase>> skin in new Func<List<GeometryBase>, List<GeometryBase>>[] { e => SieveHelper.SkinBrep(brep, e), e => SieveHelper.SkinSurface(surface, e) })
            {
                var elements = new List<GeometryBase> { ring };

                List<GeometryBase> flat = skin(elements);

                // The given list is changed in place: the ring stays first and one BrepEdge is
                // appended for each edge of the Brep.
                Assert.Same(ring, elements[0]);
                Assert.Equal(1 + brep.Edges.Count, elements.Count);
                Assert.All(elements.Skip(1), e => Assert.IsType<BrepEdge>(e));
                // The returned list holds one item for each element then in the given list.
                Assert.Equal(elements.Count, flat.Count);
            }
            // A null Brep throws an Exception whose message starts "SieveHelper.".
            Assert.StartsWith("SieveHelper.", Assert.Throws<Exception>(() => SieveHelper.SkinBrep(null, new List<GeometryBase>())).Message);
        }
    }
}

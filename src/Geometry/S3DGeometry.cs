/*
 * Builds curves that follow a surface, Brep or mesh through given points, and also provides a
 * midpoint helper. A curve is either one interpolated curve or a polycurve of per-pair segments.
 * PolyCurveOnSurface calls CurveOnSurface once per segment. CurveOnSurface fits a degree-3
 * interpolation, then either pulls it onto a mesh or resamples it, snaps the samples onto a
 * surface or Brep and refits them.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.Geometry
{
    /// <summary>
    /// S3DGeometry class will implement some functions for center and offset pts / crv on surface
    /// </summary>
    public class S3DGeometry : NorvirenBase
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="featureId">NorvirenFeatures enum type</param>
        public S3DGeometry(NorvirenFeatures featureId) : base(featureId)
        {
        }
        /// <summary>
        /// Component-wise average: (0,0,0) and (2,4,6) give (1,2,3).
        /// </summary>
        public Point3d GetMidPoint(Point3d p0, Point3d p1)
        {
            return new Point3d((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, (p0.Z + p1.Z) / 2);
        }
        /// <summary>
        /// Returns null for fewer than two points. Otherwise it appends, in order, one segment per
        /// consecutive pair, each built by CurveOnSurface from just those two points, plus a
        /// last-to-first segment when closed. Four points give three segments, or four when closed.
        /// Exceptions are rethrown wrapped, with the original as inner exception.
        /// </summary>
        public PolyCurve PolyCurveOnSurface(GeometryBase surface, IEnumerable<Point3d> points, bool closed = false)
        {
            try
            {
                Check();
                CheckFeature = false;
                if (points != null && points.Count() > 1)
                {
                    Point3d p0 = new Point3d();
                    Point3d p1 = new Point3d();
                    PolyCurve pcurve = new PolyCurve();
                    for (int i = 1; i < points.Count(); i++)
                    {
                        p0 = points.ElementAt(i - 1);
                        p1 = points.ElementAt(i);
                        var pts = new Point3d[] { p0, p1 };
                        Curve curve = CurveOnSurface(surface, pts);

                        pcurve.Append(curve);
                    }
                    if (closed)
                    {
                        var pts = new Point3d[] { points.Last(), points.First() };
                        Curve curve = CurveOnSurface(surface, pts);
                        pcurve.Append(curve);
                    }
                    return pcurve;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("CurveOnSurface(): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns null for a null surface or for fewer than two points. Fits a degree-3
        /// interpolated curve; when closed, it first tries MakeClosed with tolerance 0.01, and if
        /// that fails and isPolyline is false, it uses a periodic version instead. A mesh gets the
        /// curve pulled onto it, and that result is returned directly.
        /// </summary>
        public Curve CurveOnSurface(GeometryBase surface, IEnumerable<Point3d> points, bool closed = false, bool isPolyline = false)
        {
            try
            {
                if (surface == null) return null;
                Check();
                if (points != null && points.Count() > 1)
                {
                    Curve curve = Curve.CreateInterpolatedCurve(points, 3);
                    if (closed)
                    {
                        if (!curve.MakeClosed(0.01))
                        {
                            Curve crv_closed = null;
                            if (!isPolyline)
                            {
                                crv_closed = Curve.CreatePeriodicCurve(curve, true);
                            }
                            if (crv_closed != null)
                                curve = crv_closed;
                        }
                    }
                    if (surface is Mesh)
                    {
                        return curve.PullToMesh(surface as Mesh, RhinoMath.ZeroTolerance);
                    }

                    // Samples every 0.020 units along the curve, so a length of 10 gives 500
                    // divisions. A curve shorter than 0.020 gives zero divisions, and a null
                    // result from DivideByCount makes the method return null.
                    int divisions =(int)(curve.GetLength() / 0.020);
                    PointCloud points_cloud = new PointCloud();
                    Point3d[] pts;
                    if (curve.DivideByCount(divisions, true, out pts) == null) return null;
                    points_cloud.AddRange(pts);
                    // For a closed curve the end point is added so the samples come back to the
                    // start.
                    if (curve.IsClosed) points_cloud.Add(curve.PointAtEnd);
                    var temp_points = new List<Point3d>();
                    // Each sample is snapped to the nearest surface point through its (u,v), and
                    // samples with no closest point are dropped. A Brep uses its own ClosestPoint,
                    // and any other geometry leaves the list empty, which returns null. The
                    // snapped points are refitted with a degree-3 interpolation.
                    if (surface is Surface)
                    {
                        var srf = surface as Surface;
                        foreach (var item in points_cloud)
                        {
                            if (srf.ClosestPoint(item.Location, out var u, out var v))
                            {
                                var temp_point=srf.PointAt(u, v);
                                temp_points.Add(temp_point);
                            }
                        }

                    }
                    if (surface is Brep)
                    {
                        var brep = surface as Brep;
                        foreach (var item in points_cloud)
                        {
                            var temp_point = brep.ClosestPoint(item.Location);
                            temp_points.Add(temp_point);
                        }
                    }
                    if(temp_points.Count==0 ) return null;
                    return Curve.CreateInterpolatedCurve(temp_points, 3);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("CurveOnSurface(): " + ex.Message, ex);
            }
        }

    }
}

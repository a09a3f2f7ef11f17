/*
 * Lets the user pick a point on a curve and previews a row of circles along the curve, from its
 * start to that point. Diameters change from a start value toward an end value, and each circle
 * lies in the plane normal to a brep or mesh at its centre. Run copies the incoming parameters,
 * subscribes to global key presses and runs a CirclesArrayGetPoint constrained to the curve. Each
 * mouse move trims the curve into a chord (CalculateArray) and fits circles along it
 * (CreateArrayCircles) into a list that OnDynamicDraw paints with diameter labels. Key presses
 * edit one shared parameter object, recompute the circles and report through OnParametersChanged;
 * accepted circles go into the active document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static Gma.System.MouseKeyHook.Hook;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino;

namespace MitaRex.StoneSetting.CirclesArray
{
    /// <summary>
    /// Run hands the command's instance of this class to the picker, so key-press edits made
    /// through the picker also change the command's object.
    /// </summary>
    public class CircleArrayParameters : ICirclesArrayParameters
    {
        public CircleArrayParameters()
        {
        }

        public CircleArrayParameters(ICirclesArrayParameters other)
        {
            SetParameters(other);
        }
        public double StpDistance { get; set; }
        public double StartDiameter { get; set; }
        public double EndDiam { get; set; }
        public int StonesNumber { get; set; }
        public bool FlipCurve { get; set; }
        public double Distance { get; set; }
        public double MinDistance { get; set; }
        public bool StartEnd { get; set; }
        public double IncDistance { get; set; }

        /// <summary>
        /// Copies, by name, every property declared on ICirclesArrayParameters that this class can
        /// write, reading each value through the interface. For example, a
        /// DefaultCirclesArrayParameters source sets Distance and StartDiameter to 1.
        /// </summary>
        public void SetParameters(ICirclesArrayParameters data)
        {
            var targetProperties = typeof(ICirclesArrayParameters).GetProperties();
            foreach (var property in targetProperties)
            {
                var myProperty = typeof(CircleArrayParameters).GetProperty(property.Name);
                if (myProperty != null && myProperty.CanWrite)
                    myProperty.SetValue(this, property.GetValue(data));
            }
        }
    }

    public class CirclesArrayCommand : NorvirenBase
    {
        private CirclesArrayGetPoint _Gp;
        public ICirclesArrayParameters Parameters { get; private set; }

        /// <summary>
        /// Every assignment to Parameters in this file stores a CircleArrayParameters, so this cast
        /// yields that same instance, not a copy.
        /// </summary>
        private CircleArrayParameters CirclesParameters => Parameters as CircleArrayParameters;

        public CirclesArrayCommand(NorvirenFeatures feature) : base(feature)
        {
            Parameters = new CircleArrayParameters();
        }

        public IEnumerable<Circle> Circles => _Gp.Circles;

        public event EventHandler<CirclesArrayParametersChangedArgs> OnParametersChanged;

        public void Flip()
        {
            // Does nothing before Run has created the picker.
            _Gp?.Flip();
        }

        public void SetParameters(ICirclesArrayParameters parameters)
        {
            // Replaces the command's own object with a copy, then copies the values into the
            // picker's existing object so the picker keeps its reference. The two objects stay
            // separate until the next key press makes the command adopt the picker's instance
            // again.
            Parameters = new CircleArrayParameters(parameters);
            _Gp?.SetParameters(Parameters);
        }

        public Result Run(ICirclesArrayParameters parameters,
            Curve crv, Brep brep, Mesh mesh)
        {
            try
            {
                Check();
                Parameters.SetParameters(parameters);
                // The key handler must be attached before Get, which waits until a point is picked
                // or the command ends. The finally block detaches it on every exit path.
                GlobalHook = AppEvents();
                GlobalHook.KeyPress += GlobalHook_KeyPress;
                // The picker receives the command's parameter object itself, and the constraint
                // snaps mouse positions onto the curve.
                _Gp = new CirclesArrayGetPoint(crv, brep, mesh, CirclesParameters);
                _Gp.Constrain(crv, false);
                _Gp.SetCommandPrompt("Pick point on curve");
                _Gp.OnEnd = parameters.StartEnd;
                _Gp.Get();
                // Cancelling, or any other non-success result, still returns Success but adds no
                // circles.
                if (_Gp.CommandResult() != Result.Success)
                {
                    _Gp.Dispose();
                    return Result.Success;
                }

                // Adds whatever the last mouse move or key press left in the picker's list, each
                // as a separate circle object.
                if (_Gp.Circles.Count > 0)
                {
                    for (int i = 0; i < _Gp.Circles.Count; i++)
                    {
                        RhinoDoc.ActiveDoc.Objects.AddCircle(_Gp.Circles[i]);
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
                _Gp.Dispose();

                return Result.Success;
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(e.Message);
                return Result.Failure;
            }
            finally
            {
                GlobalHook.KeyPress -= GlobalHook_KeyPress;
            }
        }

        private void GlobalHook_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Forwards the key to the picker, then adopts the picker's parameter object as the
            // command's own and publishes it with a null sender. Setting Handled stops the key
            // from being processed further.
            _Gp.OnKeyPress(e);
            Parameters = _Gp.Parameters;

            OnParametersChanged?.Invoke(null, new CirclesArrayParametersChangedArgs() { Parameters = _Gp.Parameters });
            e.Handled = true;
        }
    }
    /// <summary>
    /// GetPoint whose mouse-move and key handlers rebuild lst_circle. The dynamic draw paints that
    /// list, and the command reads it through Circles.
    /// </summary>
    class CirclesArrayGetPoint : GetPoint
    {
        /// <summary>
        /// Shared result list: Circles returns this same list, and every recomputation clears and
        /// refills it.
        /// </summary>
        List<Circle> lst_circle = new List<Circle>();

        private Brep m_brep;
        private Curve m_curve;
        private double length;
        private double stp;
        private double maxdom;
        private double incdist;

        private Point3d m_point;
        private Point3d m_ptstart;

        private double m_parstart;
        private bool vedidiam;
        private bool ismesh;
        private Mesh msh;
        public readonly CircleArrayParameters Parameters;
        /// <summary>
        /// Sub-curve from the curve start toward the picked point, trimmed at both ends by
        /// GetSegment. CalculateArray and FixCircles set it, OnDynamicDraw reads it for label
        /// tangents, and it is null when GetSegment cannot split.
        /// </summary>
        private Curve chord;

        public bool OnEnd { get; set; }

        public void OnKeyPress(KeyPressEventArgs e)
        {
            // Keys are compared case-sensitively, so only the upper-case letters act. W and Q move
            // Distance by StpDistance with a floor of 0. S and A move StartDiameter by 0.05, and X
            // and Z do the same for EndDiam, each with a floor of 0.1. Example: StartDiameter 0.12
            // with A gives 0.07, clamped to 0.1.
            if (e.KeyChar == 'W')
            {
                Parameters.Distance += Parameters.StpDistance;
            }
            if (e.KeyChar == 'Q')
            {
                Parameters.Distance -= Parameters.StpDistance;
                if (Parameters.Distance < 0)
                {
                    Parameters.Distance = 0;
                }
            }
            if (e.KeyChar == 'A')
            {
                Parameters.StartDiameter -= 0.05;
                if (Parameters.StartDiameter < 0.1)
                {
                    Parameters.StartDiameter = 0.1;
                }
            }
            if (e.KeyChar == 'S')
            {
                Parameters.StartDiameter += 0.05;
            }
            if (e.KeyChar == 'Z')
            {
                Parameters.EndDiam -= 0.05;
                if (Parameters.EndDiam < 0.1)
                {
                    Parameters.EndDiam = 0.1;
                }
            }

            if (e.KeyChar == 'X')
            {
                Parameters.EndDiam += 0.05;
            }
            if (e.KeyChar == '1')
            {
                vedidiam = !vedidiam;
            }

            // Recomputes at the last mouse position for any key, including one that changed
            // nothing. The next mouse move replaces this result with the CreateArrayCircles
            // layout.
            FixCircles(m_point);
        }

        public void SetParameters(ICirclesArrayParameters parameters)
        {
            // Copies into the existing object instead of replacing it, so the reference shared
            // with the command stays intact. Circles are not recomputed until the next mouse move
            // or key press.
            Parameters.SetParameters(parameters);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        public void Flip()
        {
            // Reverse changes the curve object in place, and that object is the instance given to
            // the constructor. The cached start point, start parameter, length and step are then
            // refreshed from the reversed curve.
            m_curve.Reverse();
            m_ptstart = m_curve.PointAtStart;
            m_parstart = m_curve.Domain.Min;
            this.length = m_curve.GetLength();
            // Parameter step for roughly a hundredth of a length unit. Example: domain 0 to 10
            // over length 5 gives 10 / 500 = 0.02.
            this.stp = (m_curve.Domain.Max - m_curve.Domain.Min) / (length * 100);
            this.maxdom = m_curve.Domain.Max;
        }

        public Point3d PtStart
        {
            set { m_ptstart = value; }
        }

        public List<Circle> Circles
        {
            get
            {
                return lst_circle;
            }
        }
        public Curve Curve
        {
            set
            {
                m_curve = value;

                this.length = m_curve.GetLength();
                // Uses a factor of 20 instead of the 100 used by the constructor and Flip, so the
                // step here is five times larger.
                this.stp = (m_curve.Domain.Max - m_curve.Domain.Min) / (length * 20);
                this.maxdom = m_curve.Domain.Max;
            }
        }

        public CirclesArrayGetPoint(Curve crv, Brep brep, Mesh mesh, CircleArrayParameters parameters)
        {
            Parameters = parameters;

            // A non-null mesh takes precedence over the brep. The mesh copy gets face normals
            // computed up front because CircleNormalToSurface reads them by face index.
            if (mesh != null)
            {
                ismesh = true;
                msh = mesh.DuplicateMesh();
                msh.FaceNormals.ComputeFaceNormals();
                msh.Compact();
            }
            else
            {
                m_brep = brep.DuplicateBrep();
            }

            this.m_curve = crv;
            m_ptstart = m_curve.PointAtStart;

            m_parstart = m_curve.Domain.Min;
            length = m_curve.GetLength();
            this.stp = (m_curve.Domain.Max - m_curve.Domain.Min) / (length * 100);
            this.maxdom = m_curve.Domain.Max;

            this.incdist = Parameters.MinDistance;
        }

        /// <summary>
        /// Return circle with normal on surface, if possible
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="diam"></param>
        /// <returns></returns>
        private Circle CircleNormalToSurface(Point3d pt, double diam)
        {
            Vector3d normal = Vector3d.Unset;

            if (ismesh)
            {
                // When no mesh point lies within 1.0 of pt, the normal stays Unset.
                MeshPoint mpt = msh.ClosestMeshPoint(pt, 1.0);

                if (mpt != null)
                {
                    normal = msh.FaceNormals[mpt.FaceIndex];
                }
            }
            else
            {
                double u = 0;
                double v = 0;
                ComponentIndex ci = new ComponentIndex();
                Point3d spt; // closest point on srf
                double maximumDistance = 0.0; // maximum distance, undefined case
                Vector3d ptNormal;

                m_brep.ClosestPoint(pt, out spt, out ci, out u, out v, maximumDistance, out ptNormal);
                int faceIndex = ci.Index;
                // A closest point on an edge reports an edge index, not a face index. The first
                // adjacent face is therefore used, and u, v are recomputed on it before the normal
                // is evaluated.
                if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
                {
                    faceIndex = m_brep.Edges[ci.Index].AdjacentFaces()[0];
                    m_brep.Faces[faceIndex].ClosestPoint(pt, out u, out v);
                }
                normal = m_brep.Faces[faceIndex].NormalAt(u, v);
            }

            return new Circle(new Plane(pt, normal), diam / 2);
        }

        private Point3d GetNextPt(Curve curve, double radius, Point3d CurPoint)
        {
            // Intersects the curve with a sphere of the given radius around CurPoint. No hits give
            // Unset, one hit gives that point, and more hits give the second event; an invalid
            // sphere, such as one with zero radius, also gives Unset.
            Sphere sp = new Sphere(CurPoint, radius);
            if (sp.IsValid)
            {
                CurveIntersections intersections = Intersection.CurveSurface(curve, sp.ToNurbsSurface(), RhinoMath.ZeroTolerance, RhinoMath.ZeroTolerance);

                if (intersections != null)
                {
                    switch (intersections.Count)
                    {
                        case 0:
                            return Point3d.Unset;
                        case 1:
                            return intersections[0].PointA;
                        default:
                            return intersections[1].PointA;
                    }
                }
            }
            return Point3d.Unset;
        }

        /// <summary>
        /// Walks from the curve parameter closest to ptest in steps of psx, a parameter increment
        /// rather than a length, until the straight distance from ptest reaches distance. It
        /// returns the last point still short of that distance, with its distance and parameter in
        /// the out values. Example: with psx 0.005 and distance 0.5 the result lies just under 0.5
        /// from ptest. A negative psx walks backward.
        /// </summary>
        private Point3d NextPt(Curve crv, Point3d ptest, double distance, double psx, out double realdistance, out double realpar)
        {
            realdistance = 0;
            double min = crv.Domain.Min;
            double max = crv.Domain.Max;

            double par = 0;
            crv.ClosestPoint(ptest, out par);
            Point3d app = new Point3d();
            Point3d ret = new Point3d(ptest);
            double cur_dist = 0.0;
            realpar = par;
            if (psx > 0)
            {
                while (true)
                {
                    par += psx;
                    app = crv.PointAt(par);
                    cur_dist = Dist(app, ptest);
                    if (cur_dist >= distance)
                    {
                        // If the step that reached the distance lies past the domain maximum, the
                        // result is replaced by the point at that maximum.
                        if (par > max)
                        {
                            ret = m_curve.PointAt(max);
                            realpar = max;
                        }

                        break;
                    }
                    ret = new Point3d(app);
                    realdistance = cur_dist;
                    realpar = par;
                }
                return ret;
            }
            else
            {
                while (true)
                {
                    par += psx;
                    app = crv.PointAt(par);
                    cur_dist = Dist(app, ptest);
                    if (cur_dist >= distance)
                    {
                        if (par < min)
                        {
                            ret = m_curve.PointAt(min);
                            realpar = min;
                        }

                        break;
                    }
                    ret = new Point3d(app);
                    realdistance = cur_dist;
                    realpar = par;
                }
                return ret;
            }
        }
        private void CreateArrayCircles(Point3d pt0, Curve crv, Brep brep, Mesh mesh)
        {
            // Working diameters include the Distance gap, so neighbouring centres are spaced by
            // stone plus gap. Example: StartDiameter 1, EndDiam 2 and Distance 0.2 give working
            // diameters 1.2 and 2.2.
            double startDiameter = Parameters.StartDiameter + Parameters.Distance;
            double endDiameter = Parameters.EndDiam + Parameters.Distance;
            if (crv != null)
            {
                Point3d curpt = crv.PointAtStart;
                double avg_diameter = (startDiameter + endDiameter) / 2;
                // First estimate of the stone count: the number of points from dividing the chord
                // at the average working diameter.
                int numdiv = crv.DivideEquidistant(avg_diameter).Length;
                double currentDiameter = startDiameter;

                double decay = 0;
                // Example: going from 1.2 to 2.2 over 5 divisions changes the diameter by 0.2 per
                // stone.
                double diameterStep = (endDiameter - startDiameter) / numdiv; // per pochissime pietre si può ottenere niente!
                List<Point3d> lstpt = new List<Point3d>();
                List<double> diam = new List<double>();
                // delta_passo is the largest leftover allowed at the chord end. delta_decay serves
                // both as the parameter step for NextPt and as the extra spacing added on each
                // retry.
                double delta_passo = 0.03;
                double real_delta_passo = 0;
                double delta_decay = 0.005;
                double real_dist_i = 0;

                double real_dist_py = 0;
                Vector3d ptnormal;
                while (true)
                {
                    int stoneCount = 0;
                    do
                    {
                        stoneCount++;
                        if (stoneCount == 1)
                        {
                            // The first centre sits half the bare stone diameter (gap removed)
                            // from the chord start. Later centres sit half the working diameter
                            // past the previous stone's far edge.
                            curpt = NextPt(crv, curpt, (currentDiameter - Parameters.Distance) / 2, delta_decay, out real_dist_i, out real_dist_py);
                        }
                        else
                        {
                            curpt = NextPt(crv, curpt, (currentDiameter / 2), delta_decay, out real_dist_i, out real_dist_py);
                        }

                        lstpt.Add(curpt);
                        diam.Add(currentDiameter);

                        // Moves to the far edge of the stone just placed, half its working
                        // diameter plus decay away from its centre.
                        curpt = NextPt(crv, curpt, (currentDiameter + decay) / 2, delta_decay, out real_dist_i, out real_dist_py);

                        // A shrinking diameter is clamped so it never goes past endDiameter; a
                        // growing one is not clamped.
                        currentDiameter = diameterStep < 0 ? Math.Max(currentDiameter + diameterStep, endDiameter) : currentDiameter + diameterStep;

                        // real_dist_py is reused for the straight distance to the chord end, and a
                        // pass stops once less than one current diameter remains.
                        real_dist_py = crv.PointAtEnd.DistanceTo(curpt);
                    }
                    while (!(real_dist_py < currentDiameter));

                    // A leftover under 0.03 ends fitting. Otherwise the pass restarts from the
                    // chord start, with the count just found setting a new step and 0.005 more
                    // spacing per stone.
                    if (real_dist_py < delta_passo)
                    {
                        break;
                    }
                    else
                    {
                        if (stoneCount < 1)
                        {
                            stoneCount = 1;
                        }
                        numdiv = stoneCount;
                        diameterStep = (endDiameter - startDiameter) / numdiv;
                        decay = decay + delta_decay;
                        lstpt.Clear();
                        diam.Clear();
                        currentDiameter = startDiameter;
                        curpt = crv.PointAtStart;
                    }
                }
                // pt0, the mouse point, is always the last centre and uses the end working
                // diameter.
                lstpt.Add(pt0);
                diam.Add(endDiameter);

                Parameters.StonesNumber = diam.Count;
                lst_circle.Clear();
                double distmin;
                double distmax;
                maxdistance(lstpt, diam, out distmin, out distmax);

                for (int i = 0; i < lstpt.Count; i++)
                {
                    //**** calcolo vettore normale***      
                    ptnormal = ismesh ? CircleNormalToSurface(lstpt[i], 1).Normal : FindNormal(brep, lstpt[i], crv);

                    //*** fine calcolo vettore normale***
                    Plane pn = new Plane(lstpt[i], ptnormal);
                    // The radius drops the Distance gap, so each circle shows the bare stone. On a
                    // mesh, the diameter of 1 given to CircleNormalToSurface only sizes the circle
                    // whose normal is kept.
                    Circle c = new Circle(pn, (diam[i] - Parameters.Distance) / 2);
                    lst_circle.Add(c);
                }
            }
        }

        /// <summary>
        /// For each neighbouring pair, takes the centre distance minus both halved working
        /// diameters (which removes one Distance) and adds Distance back, giving the gap between
        /// bare stones. Fewer than two points leave distmax at 0 and distmin at double.MaxValue. A
        /// negative new minimum is floored at 0.
        /// </summary>
        private void maxdistance(List<Point3d> lstpts, List<double> lstdiams, out double distmin, out double distmax)
        {
            distmax = 0;
            distmin = double.MaxValue;
            for (int i = 0; i < lstpts.Count - 1; i++)
            {
                double localdist = lstpts[i].DistanceTo(lstpts[i + 1]) - lstdiams[i] / 2 - lstdiams[i + 1] / 2 + Parameters.Distance;
                if (localdist > distmax)
                {
                    distmax = localdist;
                }
                if (localdist < distmin)
                {
                    distmin = localdist;

                    if (distmin < 0)
                    {
                        distmin = 0;
                    }
                }
            }
        }

        private Vector3d FindNormal(Brep brep, Point3d ptest, Curve crv)
        {
            ComponentIndex ci = new ComponentIndex();
            double u = 0;
            double v = 0;
            Point3d spt; // closest point on srf
            double maximumDistance = 0.2; // maximum distance
            Vector3d ptnormal;

            // Only searches within 0.2 of ptest. For an edge hit the normal is re-evaluated on the
            // first adjacent face; otherwise the normal reported by ClosestPoint is returned.
            brep.ClosestPoint(ptest, out spt, out ci, out u, out v, maximumDistance, out ptnormal);

            if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
            {
                BrepEdge t_edge = brep.Edges[ci.Index];
                if (t_edge != null)
                {
                    int[] edgefaces = t_edge.AdjacentFaces();

                    if (edgefaces != null)
                    {
                        BrepFace t_brpf = brep.Faces[edgefaces[0]];
                        if (t_brpf != null)
                        {
                            t_brpf.ClosestPoint(ptest, out u, out v);
                            ptnormal = t_brpf.NormalAt(u, v);
                        }
                    }
                }
            }

            return ptnormal;
        }

        /// <summary>
        /// Genera un cerchio con vettore normale dalla superficie c.
        /// </summary>
        private Circle GeneraCerchio(Brep brep, Point3d pt, double diam)
        {
            Vector3d normal;
            ComponentIndex ci = new ComponentIndex();
            double u = 0;
            double v = 0;
            Point3d spt; // closest point on srf
            // A maximum distance of 0 makes the search unlimited, and the normal from ClosestPoint
            // is used directly, with no edge handling.
            brep.ClosestPoint(pt, out spt, out ci, out u, out v, 0, out normal);

            return new Circle(new Plane(pt, normal), diam / 2);
        }

        /// <summary>
        /// Plain Euclidean distance, equivalent to Point3d.DistanceTo.
        /// </summary>
        private double Dist(Point3d p0, Point3d p1)
        {
            double x = p0.X - p1.X;
            double y = p0.Y - p1.Y;
            double z = p0.Z - p1.Z;

            return Math.Sqrt(x * x + y * y + z * z);
        }

        private Point3d GetCircleCenter(Curve curve, double diameter, out Point3d NextPt)
        {
            // The centre is the first point from dividing the curve at half the diameter. NextPt
            // receives the second crossing of a sphere of that radius with the curve, or Unset
            // with fewer than two crossings, and the method returns Unset if the division gives
            // nothing.
            Point3d[] pts = curve.DivideEquidistant(diameter / 2);
            NextPt = Point3d.Unset;

            if (pts != null && pts.Length > 0)
            {
                Point3d pt = pts[0];

                Sphere sp = new Sphere(pt, diameter / 2);

                CurveIntersections intersections = Intersection.CurveSurface(curve, sp.ToNurbsSurface(), RhinoMath.ZeroTolerance, RhinoMath.ZeroTolerance);

                if (intersections != null)
                {
                    if (intersections.Count > 1)
                    {
                        NextPt = intersections[1].PointA;
                    }
                }
                return pt;
            }
            return Point3d.Unset;
        }

        private Point3d GetCircleCenter(Curve curve, double diameter, Point3d CurPoint)
        {
            // Same sphere test as GetNextPt with radius diameter/2, but without the validity
            // check: no hits give Unset, one hit gives that point, more give the second event.
            Sphere sp = new Sphere(CurPoint, diameter / 2);

            CurveIntersections intersections = Intersection.CurveSurface(curve, sp.ToNurbsSurface(), RhinoMath.ZeroTolerance, RhinoMath.ZeroTolerance);

            if (intersections != null)
            {
                switch (intersections.Count)
                {
                    case 0:
                        return Point3d.Unset;
                    case 1:
                        return intersections[0].PointA;
                    default:
                        return intersections[1].PointA;
                }
            }

            return Point3d.Unset;
        }

        private Point3d NextPt(Curve subcrv, double diameter, out double parameter, bool PointAtEnd = false, double? StartParameter = null)
        {
            // Returns the first crossing of a sphere of radius diameter/2 with the curve. The
            // sphere is centred at the curve start, at StartParameter if one is given, or at the
            // curve end when PointAtEnd is set, which overrides StartParameter. parameter stays -1
            // when nothing is found.
            parameter = -1;
            Point3d startPoint = subcrv.PointAtStart;
            if (StartParameter != null)
            {
                startPoint = subcrv.PointAt(StartParameter.Value);
            }
            Sphere sp = new Sphere(startPoint, diameter / 2);
            if (PointAtEnd)
            {
                sp = new Sphere(subcrv.PointAtEnd, diameter / 2);
            }
            CurveIntersections intersections = Intersection.CurveSurface(subcrv, sp.ToNurbsSurface(), RhinoMath.ZeroTolerance, RhinoMath.ZeroTolerance);
            if (intersections != null)
            {
                if (intersections.Count > 0)
                {
                    IntersectionEvent ie = intersections[0];
                    parameter = ie.ParameterA;
                    return ie.PointA;
                }
            }

            return Point3d.Unset;
        }

        private Curve GetSegment(Curve curve, double diamA, double diamB)
        {
            double p_0;
            // Cuts the curve where it is first diamA/2 from its start point and where it first
            // crosses diamB/2 from its end point, keeping the middle piece. Example: a straight
            // 10-unit curve with diamA 1 and diamB 2 keeps 0.5 to 9. A split into fewer than three
            // pieces gives null.
            NextPt(curve, diamA, out p_0, false);

            double p_1;
            NextPt(curve, diamB, out p_1, true);

            double[] tempar = new double[] { p_0, p_1 };

            Curve[] childcurves = curve.Split(tempar);

            if (childcurves.Length > 2)
            {
                return childcurves[1];
            }
            return null;
        }

        private void CalculateArray(Point3d CurrentPoint)
        {
            if (CurrentPoint != Point3d.Unset)
            {
                double D_stone = 0.001;
                double D_stone2 = Parameters.EndDiam + Parameters.Distance;

                double parameter;
                m_curve.ClosestPoint(CurrentPoint, out parameter);

                // Keeps the part from the curve start to the mouse point, using the whole curve
                // when the point is at or past the domain end, where splitting yields no start
                // piece.
                Curve[] splitcurves = parameter >= m_curve.Domain.Max ? new[] { m_curve } : m_curve.Split(parameter);

                if (splitcurves != null && splitcurves.Length > 0)
                {
                    lst_circle.Clear();

                    Curve child0 = splitcurves[0];

                    // The chord loses half of 0.001 at its start and half of EndDiam plus Distance
                    // at its end, leaving room for the last stone centred at the mouse point.
                    chord = GetSegment(child0, D_stone, D_stone2);
                }
            }
        }

        private void FixCircles(Point3d CurrentPoint)
        {
            if (CurrentPoint != Point3d.Unset)
            {
                // Layout used after key presses. The first circle sits at the curve start with
                // StartDiameter, then centres are stepped along the chord by sphere crossings
                // while the diameter grows by ps. Unlike the mouse path, the chord here is trimmed
                // by the bare diameters, without Distance.
                double D_stone = Parameters.StartDiameter;
                double D_stone2 = Parameters.EndDiam;

                double parameter;
                m_curve.ClosestPoint(CurrentPoint, out parameter);

                Curve[] splitcurves = parameter >= m_curve.Domain.Max ? new[] { m_curve } : m_curve.Split(parameter);

                if (splitcurves != null && splitcurves.Length > 0)
                {
                    lst_circle.Clear();

                    Curve child0 = splitcurves[0];
                    chord = GetSegment(child0, D_stone, D_stone2);
                    if (chord == null)
                    {
                        return;
                    }

                    double average_diam = (D_stone + D_stone2) / 2;
                    int numdiv = chord.DivideEquidistant(average_diam).Length - 1;

                    if (numdiv < 1)
                    {
                        numdiv = 1;
                    }

                    // Example: diameters 1 and 2 average 1.5; if the chord divides into 5 points,
                    // numdiv is 4 and ps = 1.5 / 6 = 0.25. The diameter grows by ps even when
                    // EndDiam is smaller.
                    double ps = average_diam / (numdiv + 2);
                    lst_circle.Add(CircleNormalToSurface(child0.PointAtStart, D_stone));

                    double diamtemp = D_stone + ps;

                    Curve thechord = chord.DuplicateCurve();
                    Point3d newpt = GetCircleCenter(thechord, diamtemp, thechord.PointAtStart);

                    if (newpt == Point3d.Unset)
                    {
                        return;
                    }
                    lst_circle.Add(CircleNormalToSurface(newpt, diamtemp));

                    // Each iteration steps twice, once at the current diameter and once at the
                    // increased one, and only the second point gets a circle. A failed crossing
                    // skips the rest of that iteration.
                    for (int i = 0; i < numdiv - 1; i++)
                    {
                        newpt = GetCircleCenter(thechord, diamtemp, newpt);
                        if (newpt == Point3d.Unset) continue;

                        diamtemp = diamtemp + ps;

                        newpt = GetCircleCenter(thechord, diamtemp, newpt);
                        if (newpt == Point3d.Unset) continue;
                        lst_circle.Add(CircleNormalToSurface(newpt, diamtemp));
                    }
                    diamtemp = diamtemp + ps;
                }
            }
        }

        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            // m_point keeps the last position so key presses can recompute there. The chord must
            // be rebuilt before CreateArrayCircles reads it.
            m_point = new Point3d(e.Point);
            CalculateArray(e.Point);
            CreateArrayCircles(e.Point, chord, m_brep, msh);

            base.OnMouseMove(e);
        }

        protected override void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            // The first circle is drawn blue, the last red and the others black. Each gets its
            // diameter, rounded to two decimals, as a label.
            for (int i = 0; i < lst_circle.Count; i++)
            {
                if (lst_circle[i].IsValid)
                {
                    double diam = Math.Round(this.lst_circle[i].Radius * 2, 2);

                    double chordParameter = 0;
                    Rhino.Display.Text3d text = new Rhino.Display.Text3d(diam.ToString());
                    chord.ClosestPoint(lst_circle[i].Center, out chordParameter);
                    Vector3d tangent = chord.TangentAt(chordParameter);
                    // The label plane's Y axis follows the chord tangent at the circle's closest
                    // chord point, and its X axis is the circle normal crossed with the reversed
                    // tangent.
                    Vector3d textXAxis = Vector3d.CrossProduct(lst_circle[i].Plane.ZAxis, -tangent);

                    double radius = lst_circle[i].Diameter / 2;

                    Plane textPlane = new Plane(text.BoundingBox.Center, textXAxis, tangent);

                    // The origin is replaced by the circle centre shifted one radius along world
                    // Y, not along the circle's plane.
                    textPlane.Origin = new Point3d(lst_circle[i].Center.X, lst_circle[i].Center.Y + radius, lst_circle[i].Center.Z);

                    if (i == 0)
                    {
                        e.Display.DrawCircle(lst_circle[i], Color.Blue);

                        // End labels are a quarter of the circle diameter high; inner labels are a
                        // fifth.
                        e.Display.Draw3dText(diam.ToString(), Color.Black, textPlane, lst_circle[i].Diameter / 4, "Arial");
                    }
                    else if (i == lst_circle.Count - 1)
                    {
                        e.Display.DrawCircle(lst_circle[i], Color.Red);

                        e.Display.Draw3dText(diam.ToString(), Color.Black, textPlane, lst_circle[i].Diameter / 4, "Arial");
                    }
                    else
                    {
                        e.Display.DrawCircle(lst_circle[i], Color.Black);

                        e.Display.Draw3dText(diam.ToString(), Color.Black, textPlane, lst_circle[i].Diameter / 5, "Arial");
                    }
                }
            }

            base.OnDynamicDraw(e);
        }
    }

    public class CirclesArrayParametersChangedArgs : EventArgs
    {
        /// <summary>
        /// Holds the picker's parameter object itself, not a copy.
        /// </summary>
        public ICirclesArrayParameters Parameters{ get; set; }
    }

    /// <summary>
    /// Read-only defaults that can serve as a source for CircleArrayParameters.SetParameters. Its
    /// own SetParameters does nothing, so these values never change.
    /// </summary>
    public class DefaultCirclesArrayParameters : ICirclesArrayParameters
    {
        public double StpDistance => 0.01;
        public double StartDiameter => 1;
        public double EndDiam => 1;
        public int StonesNumber => 1;
        public bool FlipCurve => false;
        public double Distance => 1;
        public bool StartEnd => false;
        public double MinDistance => 0;
        public double IncDistance => 0;
        void ICirclesArrayParameters.SetParameters(ICirclesArrayParameters data)
        {
        }
    }
}

/*
 * Lets the user pick a surface, Brep or mesh and then build interpolated or polyline curves on it
 * point by point. Picking shows a live preview, option lists for line type and closure, and a key
 * that drops the last point. Start loops over surface picks and, for each surface, keeps calling
 * CreateCurve until it reports Exit. Each change rebuilds the curve through S3DGeometry, adds it
 * to the document and deletes the object it replaces, so one object, tracked by _CurrentId, shows
 * the work in progress. Finished curves carry their points, type and closed flag as user data,
 * which the edit path reads back to find editable curves and show their points as numbered dots.
 */
using Gma.System.MouseKeyHook;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using S3D.Translations.Lib.Resources;
using MitaRex.Geometry;
using MitaRex.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MitaRex.Geometry
{
    /// <summary>
    /// CurveInterpolationOnSurface class creates and edits interpolated curves on a surface
    /// </summary>
    public class CurveInterpolationOnSurface : NorvirenBase
    {
        /// <summary>
        /// Used to identify a control point of an edge in DocObject data.
        /// </summary>
        public const string _POINTS_ = "_POINTS_";
        /// <summary>
        /// Used to identify the type of curve, C for curve or P for polyline.
        /// </summary>
        public const string _TYPE_ = "_TYPE_";
        /// <summary>
        /// Closed is used to identify if an edge is closed or not
        /// </summary>
        public const string _CLOSED_ = "_CLOSED_";

        /// <summary>
        /// Entries of the LineType option list. CreateCurve maps list index 0 to a curve and 1 to a
        /// polyline, so this order must stay in step with that switch.
        /// </summary>
        private readonly LocalizeStringPair[] lineTypes = new LocalizeStringPair[] {
            new LocalizeStringPair("Curve", Translation.Curve),
            new LocalizeStringPair("Polyline", Translation.Polyline)
        };
        /// <summary>
        /// Entries of the CurveType option list. Index 0 leaves the curve open and 1 sets
        /// CloseOnExit, matched by position in CreateCurve.
        /// </summary>
        private readonly LocalizeStringPair[] curveTypes = new LocalizeStringPair[] {
            new LocalizeStringPair("Open", Translation.OpenF),
            new LocalizeStringPair("Close", Translation.CloseF)
        };

        /// <summary>
        /// Document id of the object that currently shows the curve being built or edited. Each
        /// rebuild adds the new object, deletes the object under this id and then takes the new id.
        /// </summary>
        private Guid _CurrentId;
        /// <summary>
        /// Reference to the object picked in Start. The CurveOnSurface filter and CreateCurve read
        /// its geometry.
        /// </summary>
        private ObjRef _CurrentObj;
        /// <summary>
        /// Geometry the points are constrained to, after any SubD or extrusion conversion to a
        /// Brep. It is kept so the key handler rebuilds on the same shape.
        /// </summary>
        private GeometryBase _CurrentSurface;
        private List<List<Point3d>> _PointsHistory;
        /// <summary>
        /// Points picked so far, in pick order. CreateCurve, the key handler and the edit path
        /// share it, and the edit path replaces it with the list stored on the chosen curve.
        /// </summary>
        private List<Point3d> _PointsOnSurface = new List<Point3d>();
        /// <summary>
        /// Ids of the numbered dots that SelectCurvePoint adds. DotOnSurface accepts only these.
        /// </summary>
        private List<Guid> dots = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="featureId">NorvirenFeatures enum type</param>
        public CurveInterpolationOnSurface(NorvirenFeatures featureId) : base(featureId)
        {
        }

        /// <summary>
        /// Runs until a surface pick does not succeed. Each success stores the picked object and
        /// enters the inner loop, where Start and Continue call CreateCurve and its returned action
        /// decides whether to stay on this surface. For example, ending a curve after several picks
        /// returns Continue and starts a fresh curve on the same surface. Ending with no point
        /// picked returns Exit and asks for a new surface.
        /// </summary>
        public void Start()
        {
            Check();
            Result res = Result.Success;
            GetObject go = new GetObject();
            go.SetCommandPrompt(Translation.SelectSurface);
            go.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Mesh;

            while (res == Result.Success)
            {
                // Exactly one object is taken, and the selection highlight is cleared right after
                // so it does not linger during curve picking.
                go.GetMultiple(1, 1);
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
                res = go.CommandResult();
                if (res == Result.Success)
                {
                    ObjRef obj = go.Object(0);
                    // Builds a new reference from the picked id in the current document.
                    _CurrentObj = new ObjRef(CurrentDocument, obj.ObjectId);
                    ActionType action = ActionType.Start;
                    do
                    {
                        switch (action)
                        {
                            case ActionType.Start:
                            case ActionType.Continue:
                                action = CreateCurve();
                                break;
                            case ActionType.Edit:
                                EditCurve();
                                action = ActionType.Continue;
                                break;
                        }
                    } while (action != ActionType.Exit);
                }
            }
        }
        /// <summary>
        /// Custom filter for EditCurve. A curve passes only if it carries a non-empty stored point
        /// list, a type of C or P, and a first stored point within 0.5 of the current surface
        /// object. Brep and SubD (converted to a Brep on each call) use ClosestPoint with that
        /// maximum distance, and a mesh needs a non-null closest mesh point. Any other surface type
        /// leaves the result false, and any exception becomes a rejection instead of breaking the
        /// pick.
        /// </summary>
        private bool CurveOnSurface(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            try
            {
                bool valid = false;
                var pts = S3DDocument.LoadPointsList(rhObject.Id, _POINTS_);
                var type = S3DDocument.GetUserString(rhObject.Id, _TYPE_);

                if (pts != null && pts.Count > 0)
                {
                    if (type == "C" || type == "P")
                    {
                        if (geometry.ObjectType == ObjectType.Curve)
                        {
                            switch (_CurrentObj.Geometry().ObjectType)
                            {
                                case ObjectType.Brep:
                                    valid = (_CurrentObj.Geometry() as Brep).ClosestPoint(pts[0], out _, out _, out _, out _, 0.5, out _);
                                    break;
                                case ObjectType.Mesh:
                                    valid = _CurrentObj.Geometry() is Mesh m && m.ClosestMeshPoint(pts[0], 0.5) != null;
                                    break;
                                case ObjectType.SubD:
                                    valid = (_CurrentObj.Geometry() as SubD).ToBrep().ClosestPoint(pts[0], out _, out _, out _, out _, 0.5, out _);
                                    break;
                            }
                        }
                    }
                }
                return valid;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Shows the stored points as text dots numbered from 1, lets the user pick one, deletes
        /// all the dots and returns the zero-based index of the pick. That index matches
        /// _PointsOnSurface because dots are added in list order: picking dot 3 returns 2. A failed
        /// pick or any exception returns -1.
        /// </summary>
        private int SelectCurvePoint()
        {
            int idx = -1;
            try
            {
                dots = new List<Guid>();
                int cnt = 1;
                // Redraw is off while the dots are added so the view refreshes once, and the
                // finally block turns it back on for every path.
                CurrentDocument.Views.RedrawEnabled = false;
                foreach (var pt in _PointsOnSurface)
                {
                    Guid newDot = CurrentDocument.Objects.AddTextDot($"{cnt++}", pt);
                    dots.Add(newDot);
                }
                CurrentDocument.Views.RedrawEnabled = true;
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

                using (GetObject go = new GetObject())
                {
                    go.GeometryFilter = ObjectType.TextDot;
                    // Limits the pick to the dots created here, so other text dots in the document
                    // cannot be chosen.
                    go.SetCustomGeometryFilter(DotOnSurface);
                    go.Get();
                    CurrentDocument.Views.RedrawEnabled = false;
                    Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                    Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
                    // Dots are deleted before the result is checked, so they disappear whether or
                    // not the pick succeeded. The id list itself stays intact for the IndexOf
                    // lookup.
                    CurrentDocument.Objects.Delete(dots, true);
                    if (go.CommandResult() == Result.Success)
                    {
                        idx = dots.IndexOf(go.Object(0).ObjectId);
                    }
                }

            }
            catch
            {
                idx = -1;
            }
            finally
            {
                CurrentDocument.Views.RedrawEnabled = true;
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            }
            return idx;
        }
        /// <summary>
        /// Filter callback that returns true only for ids in the current dots list, and false while
        /// that list is null.
        /// </summary>
        private bool DotOnSurface(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            return dots != null && dots.Any(d => d == rhObject.Id);
        }
        /// <summary>
        /// Picks one curve that passes the CurveOnSurface filter and locks it while working on it.
        /// It then loads the curve's stored points, type and closed flag, has the user choose one
        /// of its points through SelectCurvePoint, and unlocks the curve. Exceptions are rethrown
        /// with the method name prefixed and the original kept as the inner exception.
        /// </summary>
        private void EditCurve()
        {
            try
            {
                using (GetObject go = new GetObject())
                {
                    // The history restarts with each edit and gets the loaded point list as its
                    // first entry.
                    _PointsHistory = new List<List<Point3d>>();
                    go.GeometryFilter = ObjectType.Curve;
                    go.SetCustomGeometryFilter(CurveOnSurface);
                    Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                    Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
                    go.GetMultiple(1, 1);
                    Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                    Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
                    if (go.CommandResult() == Result.Success)
                    {
                        _CurrentId = go.Object(0).ObjectId;
                        // The curve stays locked while its points are shown as dots, and the
                        // unlock below runs only when no exception occurs.
                        CurrentDocument.Objects.Lock(_CurrentId, true);
                        _PointsOnSurface = S3DDocument.LoadPointsList(_CurrentId, _POINTS_);
                        _PointsHistory.Add(_PointsOnSurface);
                        var type = S3DDocument.GetUserString(_CurrentId, _TYPE_);
                        var closed = S3DDocument.GetBoolean(_CurrentId, _CLOSED_, false);
                        var isPolyline = type == "P";
                        GlobalHook = Hook.AppEvents();
                        int idx = SelectCurvePoint();
                        if (idx != -1)
                        {
                            var curvealteration = new InterpolationOnSurfaceGetPoint(FeatureId, isPolyline);
                        }
                        CurrentDocument.Objects.Unlock(_CurrentId, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("EditCurve(): " + ex.Message, ex);
            }
            finally
            {
                GlobalHook.KeyPress -= GlobalHook_KeyPress;
                CurrentDocument.Views.RedrawEnabled = true;
                CurrentDocument.Views.Redraw();
            }
        }
        /// <summary>
        /// Initial state of the CurveType option list. The option handler in CreateCurve writes the
        /// user's choice back, so the next curve starts with it, and the final close step reads it.
        /// </summary>
        public bool CloseOnExit { get; set; }
        /// <summary>
        /// Initial state of the LineType option. It selects PolyCurveOnSurface over CurveOnSurface
        /// for every rebuild and decides whether P or C is stored.
        /// </summary>
        public bool UsePolyline { get; set; }
        /// <summary>
        /// Collects points on the current surface until the getter returns something other than a
        /// point or an option, rebuilding and replacing the document object after every change.
        /// Returns Exit when the getter ends before any point was picked, otherwise Continue, so
        /// Start begins another curve. Exceptions are rethrown with the method name prefixed.
        /// </summary>
        private ActionType CreateCurve()
        {
            bool first = false;
            try
            {
                Check();
                ActionType action = ActionType.Continue;
                int lineTypeIndex = 0;
                int curveTypeIndex = 0;
                if (CloseOnExit)
                {
                    curveTypeIndex = 1;
                }
                if (UsePolyline)
                {
                    lineTypeIndex = 1;
                }
                Result res = Result.Success;
                _PointsOnSurface = new List<Point3d>();

                var geometry = new S3DGeometry((NorvirenFeatures)FeatureId);
                var prevId = Guid.Empty;

                _CurrentId = Guid.Empty;

                // The key handler is attached only for this call and detached in finally, so the
                // undo key works only while points are being picked.
                GlobalHook = Hook.AppEvents();
                GlobalHook.KeyPress += GlobalHook_KeyPress;

                if (_CurrentObj != null)
                {
                    Curve curveOnSurface = null;
                    Point3d pickedPoint = new Point3d();
                    GeometryBase surface = _CurrentObj.Geometry();
                    IEnumerable<Point3d> allPoints = new List<Point3d>();
                    using (var gp = new InterpolationOnSurfaceGetPoint(FeatureId, UsePolyline))
                    {
                        int lineTypeOption = gp.AddOptionList(new LocalizeStringPair("LineType", Translation.Type), lineTypes, lineTypeIndex);
                        int closeOption = gp.AddOptionList(new LocalizeStringPair("CurveType", Translation.Curve), curveTypes, curveTypeIndex);

                        // Meshes and Breps constrain the getter directly. SubD and extrusion are
                        // first converted to a Brep, and the curve is then built on that Brep. Any
                        // other geometry throws, and the catch wraps that exception.
                        if (surface is Mesh)
                        {
                            gp.Constrain(surface as Mesh, false);
                        }
                        else if (surface is SubD)
                        {
                            surface = _CurrentObj.SubD().ToBrep();
                            gp.Constrain(surface as Brep, 0, -1, false);
                        }
                        else if (surface is Brep)
                        {
                            gp.Constrain(surface as Brep, 0, -1, false);
                        }
                        else if (surface is Extrusion)
                        {
                            surface = _CurrentObj.Surface().ToBrep();
                            gp.Constrain(surface as Brep, 0, -1, false);
                        }
                        else
                        {
                            throw new Exception("Selected surface is not valid for this command.");
                        }
                        _CurrentSurface = surface;
                        gp.SetCommandPrompt(Translation.PickPoint);
                        gp.SetIsClosed(CloseOnExit);
                        do
                        {
                            // Hands the getter a copy of the points so its preview can add the
                            // cursor as a trailing point. This is skipped before the first pick,
                            // so no preview curve is drawn until then.
                            if (_PointsOnSurface.Any())
                            {
                                gp.SetConduitPoints(_PointsOnSurface, surface);
                            }
                            var getResult = gp.Get();
                            // Option picks only change flags and keep the loop going. The closure
                            // choice also updates the getter's preview flag.
                            if (getResult == Rhino.Input.GetResult.Option)
                            {
                                if (gp.OptionIndex() == lineTypeOption)
                                {
                                    switch (gp.Option().CurrentListOptionIndex)
                                    {
                                        case 0:
                                            UsePolyline = false;
                                            break;
                                        case 1:
                                            UsePolyline = true;
                                            break;
                                    }
                                    res = Result.Success;
                                    gp.CreatePolyline = UsePolyline;
                                }
                                if (gp.OptionIndex() == closeOption)
                                {
                                    switch (gp.Option().CurrentListOptionIndex)
                                    {
                                        case 0:
                                            CloseOnExit = false;
                                            break;
                                        case 1:
                                            CloseOnExit = true;
                                            break;
                                    }
                                    gp.CreatePolyline = UsePolyline;
                                    gp.SetIsClosed(CloseOnExit);
                                    res = Result.Success;
                                }
                            }
                            else if (getResult == Rhino.Input.GetResult.Point)
                            {
                                pickedPoint = gp.Point();
                                _PointsOnSurface.Add(pickedPoint);
                                res = Result.Success;
                                first = true;
                            }
                            else
                            {
                                // Any other result ends the loop, and if no point has been picked
                                // yet the caller is told to exit.
                                res = Result.Failure;
                                if (!first) action = ActionType.Exit;
                            }
                            // Rebuilds after every point or option, and once more when the loop
                            // ends with points picked. With one point both builders return null,
                            // so a point object is added instead; from two points on, a curve
                            // takes its place. For example, picks A, B and C give a point at A,
                            // then a curve A–B, then a curve A–B–C, each deleting the one before.
                            if ((res == Result.Success | first))
                            {
                                CurrentDocument.Views.RedrawEnabled = false;
                                if (UsePolyline)
                                {
                                    curveOnSurface = geometry.PolyCurveOnSurface(surface, _PointsOnSurface);
                                }
                                else
                                {
                                    curveOnSurface = geometry.CurveOnSurface(surface, _PointsOnSurface, false);
                                }

                                if (curveOnSurface != null)
                                {
                                    prevId = CurrentDocument.Objects.Add(curveOnSurface);
                                }
                                else if (getResult == Rhino.Input.GetResult.Point)
                                {
                                    prevId = CurrentDocument.Objects.AddPoint(pickedPoint);
                                }

                                if (prevId != Guid.Empty)
                                {
                                    CurrentDocument.Objects.Delete(_CurrentId, true);
                                    _CurrentId = prevId;
                                }
                                CurrentDocument.Views.RedrawEnabled = true;
                                CurrentDocument.Views.Redraw();
                            }
                        } while (res == Result.Success);
                        allPoints = gp.GetPoints();
                    }
                    // Closing happens only after the loop, and only when CloseOnExit is set, a
                    // curve was built and there are at least three points. The closed version then
                    // replaces the open one; with two points the stored curve stays open even if
                    // closing was chosen.
                    if ((curveOnSurface != null && _PointsOnSurface.Count > 2 && CloseOnExit) & first)
                    {
                        CurrentDocument.Views.RedrawEnabled = false;
                        if (UsePolyline)
                        {
                            curveOnSurface = geometry.PolyCurveOnSurface(surface, _PointsOnSurface, true);
                        }
                        else
                        {
                            curveOnSurface = geometry.CurveOnSurface(surface, _PointsOnSurface, true, false);
                        }
                        if (curveOnSurface != null)
                        {
                            prevId = CurrentDocument.Objects.Add(curveOnSurface);
                        }

                        if (prevId != Guid.Empty)
                        {
                            CurrentDocument.Objects.Delete(_CurrentId, true);
                            _CurrentId = prevId;
                        }
                        CurrentDocument.Views.RedrawEnabled = true;
                        CurrentDocument.Views.Redraw();
                    }
                    // The final object gets its points, its type (P for polyline, C for curve) and
                    // its closed flag as user data. The CurveOnSurface filter and EditCurve read
                    // these back, so the keys and type letters must match there.
                    if (_CurrentId != Guid.Empty)
                    {
                        S3DDocument.SavePointsList(_CurrentId, _POINTS_, _PointsOnSurface);
                        if (UsePolyline)
                        {
                            S3DDocument.SetUserString(_CurrentId, _TYPE_, "P");
                        }
                        else
                        {
                            S3DDocument.SetUserString(_CurrentId, _TYPE_, "C");
                        }
                        S3DDocument.SaveBoolean(_CurrentId, _CLOSED_, CloseOnExit);
                    }
                }
                return action;

            }
            catch (Exception ex)
            {
                throw new Exception("CreateCurve(): " + ex.Message, ex);
            }
            finally
            {
                first = false;
                // Detaching in finally covers both a normal return and an exception, so the global
                // handler does not stay attached after the call.
                GlobalHook.KeyPress -= GlobalHook_KeyPress;
                CurrentDocument.Views.RedrawEnabled = true;
                CurrentDocument.Views.Redraw();

            }
        }
        /// <summary>
        /// Global key handler that is active during CreateCurve. On key character 26 with points
        /// present, it removes the last picked point and rebuilds the open curve or polyline on
        /// _CurrentSurface. Going from three points to two, a curve through the remaining two
        /// replaces the current object; from two to one, a point object replaces it. At zero points
        /// nothing is added and nothing is deleted.
        /// </summary>
        private void GlobalHook_KeyPress(object sender, KeyPressEventArgs e)
        {
            Guid prevId = Guid.Empty;
            if (e.KeyChar == 26 && _PointsOnSurface.Count > 0)
            {
                try
                {
                    CurrentDocument.Views.RedrawEnabled = false;
                    _PointsOnSurface.RemoveAt(_PointsOnSurface.Count - 1);
                    if (_PointsOnSurface.Count > 1)
                    {
                        var geometry = new S3DGeometry((NorvirenFeatures)FeatureId);
                        var tmp = UsePolyline ? geometry.PolyCurveOnSurface(_CurrentSurface, _PointsOnSurface) : geometry.CurveOnSurface(_CurrentSurface, _PointsOnSurface, false);
                        if (tmp != null)
                        {
                            prevId = CurrentDocument.Objects.Add(tmp);
                        }
                    }
                    else if (_PointsOnSurface.Count == 1)
                    {
                        prevId = CurrentDocument.Objects.AddPoint(_PointsOnSurface[0]);
                    }
                    if (prevId != Guid.Empty)
                    {
                        CurrentDocument.Objects.Delete(_CurrentId, true);
                        _CurrentId = prevId;
                    }
                }
                finally
                {
                    CurrentDocument.Views.RedrawEnabled = true;
                    CurrentDocument.Views.Redraw();
                }
            }
        }
        /// <summary>
        /// Steps for the loop in Start: Start and Continue build a curve, Edit runs the edit path
        /// and then continues, and Exit leaves the current surface.
        /// </summary>
        private enum ActionType
        {
            Start,
            Continue,
            Edit,
            Exit,
        }
    }
    /// <summary>
    /// InterpolationOnSurfaceGetPoint
    /// </summary>
    class InterpolationOnSurfaceGetPoint : GetPoint
    {
        /// <summary>
        /// Builds the preview curves in OnDynamicDraw.
        /// </summary>
        private S3DGeometry _Geometry;
        /// <summary>
        /// Surface the preview curves are built on, set together with the conduit points.
        /// </summary>
        private GeometryBase _Surface;
        public bool CreatePolyline { get; set; }
        public bool IsClosed { get; set; }
        /// <summary>
        /// Returns the getter's working list, which includes the trailing cursor point once
        /// SetConduitPoints has run.
        /// </summary>
        public IEnumerable<Point3d> GetPoints()
        {
            return _Points;
        }
        /// <summary>
        /// Copies the picked points and appends a placeholder that OnMouseMove overwrites with the
        /// cursor position; _Idx points at that placeholder. Three picked points give four entries
        /// with _Idx at 3, so the preview runs through the picks and ends at the cursor.
        /// </summary>
        public void SetConduitPoints(IEnumerable<Point3d> points, GeometryBase surface)
        {
            _Points = new List<Point3d>(points);
            _Points.Add(new Point3d());
            if (_Points.Count > 1)
            {
                _Idx = _Points.Count - 1;
            }
            _Surface = surface;
        }

        /// <summary>
        /// Defines a list of Point3d for curve Control Points
        /// </summary>
        List<Point3d> _Points = new List<Point3d>();

        /// <summary>
        /// Index of the cursor placeholder in _Points. It stays at zero until SetConduitPoints
        /// receives at least one point.
        /// </summary>
        int _Idx;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="featureId">Defines the feature id</param>
        /// <param name="createPolyline">Defines if will use PolyLine or NURBS curve</param>
        public InterpolationOnSurfaceGetPoint(int featureId, bool createPolyline) : base()
        {
            // The int feature id is cast back to NorvirenFeatures for the geometry helper.
            _Geometry = new S3DGeometry((NorvirenFeatures)featureId);
            CreatePolyline = createPolyline;
        }

        /// <summary>
        /// Overrides base OnMouseMove to add preview of modified points on the spline.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The placeholder moves only once the list holds at least one picked point plus the
            // placeholder. Before SetConduitPoints has run, the list is empty.
            if (_Points.Count > 1)
            {
                _Points[_Idx] = e.Point;
            }
        }
        public void SetIsClosed(bool value)
        {
            // Redraws the getter's view, if there is one, so the closed preview appears or
            // disappears at once.
            IsClosed = value;
            View()?.Redraw();
        }
        /// <summary>
        /// Overrides base OnDynamicDraw to add actual spline from control points using polyline switch.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            // Draws the open preview in yellow and, when IsClosed is set, the closed version on
            // top in light green. Both need at least two entries, so nothing is drawn before the
            // first pick.
            base.OnDynamicDraw(e);
            if (_Points.Count > 1)
            {
                if (CreatePolyline)
                {
                    var curve = _Geometry.PolyCurveOnSurface(_Surface, _Points);
                    if (curve != null)
                    {
                        e.Display.DrawCurve(curve, Color.Yellow);
                        if (IsClosed)
                        {
                            var crv_closed = _Geometry.PolyCurveOnSurface(_Surface, _Points, true);
                            if (crv_closed != null)
                            {
                                e.Display.DrawCurve(crv_closed, Color.LightGreen);
                            }
                        }
                    }
                }
                else
                {
                    var curve = _Geometry.CurveOnSurface(_Surface, _Points, false);
                    if (curve != null)
                    {
                        e.Display.DrawCurve(curve, Color.Yellow);
                        if (IsClosed)
                        {
                            var crv_closed = _Geometry.CurveOnSurface(_Surface, _Points, true);
                            if (crv_closed != null)
                            {
                                e.Display.DrawCurve(crv_closed, Color.LightGreen);
                            }
                        }
                    }
                }
                // Picked points get dots numbered 1 to n, because the counter only advances for
                // dots. The placeholder at _Idx is drawn as a plain point at the cursor.
                int cnt = 1;
                foreach (Point3d pt in _Points)
                {
                    if (cnt - 1 != _Idx)
                    {
                        e.Display.DrawDot(pt, $"{cnt++}");
                    }
                    else
                    {
                        e.Display.DrawPoint(pt);
                    }
                }
            }
        }
    }
}

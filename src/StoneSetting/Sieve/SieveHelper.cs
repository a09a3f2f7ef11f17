/*
 * Static helpers for the stone-setting commands in Rhino. Two selection filters accept only circle
 * curves or only hatches. A set of type tests sorts a document object's geometry into circle,
 * hatch, text or text dot. The rest parse hex color strings, turn a plane about its normal so its
 * Y axis points along a reference direction, and flatten a brep's first surface, along with
 * marking geometry, through Rhino's Squisher. The type tests rethrow any failure as a new
 * Exception that carries only the message; the filters catch it, print it to the command line and
 * reject the object.
 */
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino;
using System.Globalization;

namespace MitaRex.StoneSetting.Sieve
{
    public class SieveHelper : NorvirenBase
    {
        public const string LayerPrefix = "dm ";
        public const string TextLayerName = "Text";
        /// <summary>
        /// Angle tolerance in radians, used by OrientPlane for the leftover angle between the
        /// plane's Y axis and the reference.
        /// </summary>
        public const double MinTolerance = .0001;

        #region Bearskin
        public const string BearSkinLayerName = "Map objects";
        public const string BearSkinViewName = "Map";
        public const string BearSkinTextName = "Map text";
        public const double MaxStoneSize = 1.2;

        #endregion Bearskin

        #region Display
        public const string DiamLayerName = "Diameter";
        #endregion Display

        /// <summary>
        /// Built by appending a fixed relative path with literal backslashes to the user's Personal
        /// (Documents) folder; the file is not checked for existence here.
        /// </summary>
        public static string DefaultFileName
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                    "\\Norviren.net\\RhinoDiamond\\StoneSetting\\Sieve\\Sieve_default.sieve";
            }
        }

        public SieveHelper(NorvirenFeatures featureId) : base(featureId)
        {
        }

        /// <summary>
        /// Matches the signature of a Rhino object-geometry filter; only rhObj is inspected, and
        /// geometry and componentIndex are ignored.
        /// </summary>
        public static bool Circle_filter(RhinoObject rhObj, GeometryBase geometry, ComponentIndex componentIndex)
        {
            try
            {
                return IsCircle(rhObj, out _);
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Accepts "RRGGBB" or "RRGGBBAA", with or without '#'; alpha defaults to 255. For example,
        /// "#FF8000" gives A255 R255 G128 B0. Input shorter than six characters or with non-hex
        /// digits lands in the catch and yields Transparent.
        /// </summary>
        public static System.Drawing.Color FromHex(string color)
        {
            try
            {
                if (string.IsNullOrEmpty(color))
                    return System.Drawing.Color.Transparent;

                string hex = color.Replace("#", string.Empty);
                NumberStyles ns = NumberStyles.HexNumber;
                int red = int.Parse(hex.Substring(0, 2), ns);
                int green = int.Parse(hex.Substring(2, 2), ns);
                int blue = int.Parse(hex.Substring(4, 2), ns);
                int alpha = 255;
                if (hex.Length == 8)
                {
                    alpha = int.Parse(hex.Substring(6, 2), ns);
                }
                return System.Drawing.Color.FromArgb(alpha, red, green, blue);
            }
            catch
            {
                return System.Drawing.Color.Transparent;
            }
        }

        public static bool IsCircle(RhinoObject obj, out Circle circle)
        {
            try
            {
                if (obj != null)
                {
                    // Any Curve subtype reaches TryGetCircle, not just arc curves, so a circle
                    // stored as a NURBS curve can also qualify.
                    if (obj.Geometry is Curve curve)
                    {
                        if (curve.TryGetCircle(out Circle c))
                        {
                            circle = c;
                            return true;
                        }
                    }
                }
                // On failure the out value is a default Circle, so callers must check the return
                // value before using it.
                circle = new Circle();
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.IsCircle(): " + ex.Message);
            }
        }

        public static bool IsHatch(RhinoObject obj, out Hatch hatch)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.Geometry is Hatch h)
                    {
                        hatch = h;
                        return true;
                    }
                }
                hatch = null;
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.IsCircle(): " + ex.Message);
            }
        }

        /// <summary>
        /// All four tests run without short-circuiting; the object counts as a stone element if any
        /// of them matches.
        /// </summary>
        public static bool IsStoneElement(RhinoObject obj)
        {
            try
            {
                bool circle = IsCircle(obj, out _);
                bool hatch = IsHatch(obj, out _);
                bool text = IsText(obj, out _);
                bool textDot = IsTextDot(obj, out _);
                return circle || hatch || text || textDot;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.IsStoneElement(): " + ex.Message);
            }
        }

        public static bool IsText(RhinoObject obj, out TextEntity text)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.Geometry is TextEntity t)
                    {
                        text = t;
                        return true;
                    }
                }
                text = null;
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.IsCircle(): " + ex.Message);
            }
        }

        public static bool IsTextDot(RhinoObject obj, out TextDot text)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.Geometry is TextDot t)
                    {
                        text = t;
                        return true;
                    }
                }
                text = null;
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.IsCircle(): " + ex.Message);
            }
        }

        /// <summary>
        /// The plane is changed in place through ref, even when the method ends by throwing;
        /// reference is a copy, so the caller's vector is untouched.
        /// </summary>
        public static void OrientPlane(ref Plane toOrient, Vector3d reference)
        {
            Vector3d yAxis = toOrient.YAxis;
            reference.Transform(Transform.PlanarProjection(toOrient));
            // VectorAngle is unsigned, so this first turn may go the wrong way. For example, with
            // the reference at -30° from Y, the +30° turn leaves a 60° residual. Since 30° is
            // under 90°, the correction of -60° then brings Y to -30°.
            double angle = Vector3d.VectorAngle(yAxis, reference);
            toOrient.Rotate(angle, toOrient.ZAxis);
            double toleranceAngle = Vector3d.VectorAngle(toOrient.YAxis, reference);
            if (toleranceAngle > MinTolerance)
            {
                if (angle < (Math.PI / 2))
                {
                    toOrient.Rotate(-toleranceAngle, toOrient.ZAxis);
                }
                else
                {
                    toOrient.Rotate(toleranceAngle, toOrient.ZAxis);
                }
            }
            // After the correction, a residual still above MinTolerance means neither direction
            // lined the axes up, so the method throws.
            angle = Vector3d.VectorAngle(toOrient.YAxis, reference);
            if (angle > MinTolerance)
            {
                throw new Exception("SieveHelper.OrientPlane(): could not orient plane");
            }
        }

        public static List<GeometryBase> SkinBrep(Brep brep, List<GeometryBase> elements)
        {
            try
            {
                if (brep == null)
                    throw new ArgumentNullException("brep");
                // Only the first surface of the brep is meshed, at render-mesh quality.
                Mesh m = Mesh.CreateFromSurface(brep.Surfaces[0], MeshingParameters.QualityRenderMesh);
                Squisher squisher = new Squisher();
                // The brep's edges are appended to the caller's list, which is mutated; a null
                // list throws here and is rewrapped.
                foreach (BrepEdge e in brep.Edges)
                {
                    elements.Add(e);
                }
                List<GeometryBase> squishedMesh = new List<GeometryBase>();
                // The returned list is filled by SquishMesh with the flattened counterparts of the
                // marks, including the appended edges.
                squisher.SquishMesh(SquishParameters.Default, m, elements, squishedMesh);
                return squishedMesh;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.SquishMesh(): " + ex.Message);
            }
        }

        public static List<GeometryBase> SkinSurface(Surface surface, List<GeometryBase> elements)
        {
            try
            {
                if (surface == null)
                    throw new ArgumentNullException("surface");
                if (!surface.HasBrepForm)
                    throw new Exception("Cannot converto to brep");
                // Any failure from SkinBrep is wrapped a second time, so its message carries the
                // "SieveHelper.SquishMesh(): " prefix twice.
                return SkinBrep(surface.ToBrep(), elements);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.SquishMesh(): " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts only hatch objects as stones, using the same catch-print-reject pattern as
        /// Circle_filter.
        /// </summary>
        public static bool Stone_filter(RhinoObject rhObj, GeometryBase geometry, ComponentIndex componentIndex)
        {
            try
            {
                return IsHatch(rhObj, out _);
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine(ex.Message);
                return false;
            }
        }
    }
}

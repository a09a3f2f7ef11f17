/*
 * Builds planar hatch regions from a circle or a polyline curve with Hatch.Create, using pattern
 * index 0, zero rotation, scale 0.0 and RhinoMath.ZeroTolerance. FillCircle also adds the first
 * region to the document on the given layer, with its color taken from that layer. The other two
 * methods return the geometry only. Any failure is rethrown as a plain Exception that carries just
 * a method prefix and the original message.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace MitaRex.Helpers
{
    public class HatchHelper
    {
        public static Guid FillCircle(RhinoDoc doc, Circle circle, int layer)
        {
            try
            {
                ObjectAttributes attr = new ObjectAttributes();
                attr.LayerIndex = layer;
                attr.ColorSource = ObjectColorSource.ColorFromLayer;

                var hatches = Hatch.Create(circle.ToNurbsCurve(), 0, 0.0, 0.0, RhinoMath.ZeroTolerance);

                // A null or empty result means nothing was added, which is reported as Guid.Empty.
                if (hatches != null && hatches.Length > 0)
                    return doc.Objects.AddHatch(hatches[0], attr);

                return Guid.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception("HatchHelper.FillCircle(): " + ex.Message);
            }
        }

        public static Hatch CreateRoundHatch(Circle circle)
        {
            try
            {
                return Hatch.Create(circle.ToNurbsCurve(), 0, 0.0, 0.0, RhinoMath.ZeroTolerance)[0];
            }
            catch (Exception ex)
            {
                throw new Exception("HatchHelper.CreateRoundHatch(): " + ex.Message);
            }
        }

        public static Hatch CreateFromPolylineCurve(PolylineCurve line)
        {
            try
            {
                return Hatch.Create(line, 0, 0.0, 0.0, RhinoMath.ZeroTolerance)[0];
            }
            catch (Exception ex)
            {
                throw new Exception("HatchHelper.CreateRoundHatch(): " + ex.Message);
            }
        }
    }
}

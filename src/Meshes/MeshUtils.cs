/*
 * Slices a mesh with horizontal planes spaced ZLayer apart, starting at basept.Z and going upward.
 * It returns the intersection polylines from Intersection.MeshPlane and prints the elapsed time.
 * Both construction and each call require the feature to be enabled.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MitaRex.Meshes
{
    public sealed class MeshUtils : NorvirenBase
    {
        public MeshUtils(NorvirenFeatures featureId) : base(featureId)
        { }

        public Polyline[] MeshContour(Mesh mesh, Point3d basept, Point3d endpt, double ZLayer)
        {
            // Get Time
            DateTime start = DateTime.Now;

            // Check if the feature is enabled
            Check();

            // Create Plane Array
            List<Plane> planeArray = new List<Plane>();

            // Create the planes
            int numberOfPlanes = (int)((endpt.Z - basept.Z) / ZLayer);
            // The plane count truncates. For example, basept.Z 0, endpt.Z 10 and ZLayer 3 give 3
            // planes at Z 0, 3 and 6, so endpt.Z itself is never cut. An endpt below basept gives
            // no planes.
            for (int planeIndex = 0; planeIndex < numberOfPlanes; planeIndex++)
            {
                Plane plane = new Plane(Plane.WorldXY);
                plane.Origin = new Point3d(plane.Origin.X, plane.Origin.Y, basept.Z + planeIndex * ZLayer);
                planeArray.Add(plane);
            }

            // Create Polyline "Contour"
            Polyline[] contour = Intersection.MeshPlane(mesh, planeArray);

            TimeSpan duration = DateTime.Now - start;
            Rhino.RhinoApp.WriteLine(string.Format("Analisys elapsed time: {0}' {1}\"", duration.Minutes, duration.Seconds));
            return contour;
        }
    }
}

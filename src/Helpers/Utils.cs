/*
 * Static helpers for a Rhino plug-in. They reorder and merge bounding-box corners, and check
 * whether picked objects fit inside a rectangular XY area above a Z floor. They also find the
 * plug-in folder and a per-user data folder, and pack every file under a folder into one gzip
 * stream as length-prefixed name and content records. SmartMRhinoGetObject is a curve-only picker
 * that skips objects already chosen through the GetObject passed to its constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Reflection;

namespace MitaRex.Helpers
{
    internal static class Utils
    {
        public static bool StopSlice;
        /// <summary>
        /// Returns the corners of GetCorners in the order 0,4,3,7,1,5,2,6. Each consecutive pair
        /// therefore holds corner i and corner i+4 of the original array.
        /// </summary>
        public static Point3d[] GetCornersV5(this BoundingBox bb)
        {
            Point3d[] pts = bb.GetCorners();
            List<Point3d> lstpt = new List<Point3d> { pts[0], pts[4], pts[3], pts[7], pts[1], pts[5], pts[2], pts[6] };
            return lstpt.ToArray();
        }

        private static string Getvalue(XmlAttribute obj)
        {
            if (obj == null)
            {
                return "0";
            }
            else
            {
                return obj.Value;
            }
        }

        // Reads an entire file into a byte array 
        private static byte[] ReadFully(Stream stream)
        {
            // A 32768-byte buffer is refilled on each Read, and only the count actually read is
            // copied, so a short final read does not append stale bytes.
            byte[] array = new byte[32768];
            byte[] result;
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    int count;
                    while ((count = stream.Read(array, 0, array.Length)) > 0)
                    {
                        memoryStream.Write(array, 0, count);
                    }
                    result = memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure surfaces as a plain Exception whose message is prefixed with the
                // method name.
                throw new Exception("ReadFully " + ex.Message);
            }
            return result;
        }

        // Adds a file to an open zip file 
        private static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            // Writes one record: a 4-byte char count, each UTF-16 code unit of the path as 2
            // bytes, a 4-byte content length, then the raw file bytes. Integers use BitConverter's
            // machine byte order. For "a.txt" that is 4 + 10 + 4 header bytes before the content.
            char[] array = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(array.Length), 0, 4);
            foreach (char c in array)
            {
                zipStream.Write(BitConverter.GetBytes(c), 0, 2);
            }
            byte[] array2 = File.ReadAllBytes(Path.Combine(sDir, sRelativePath));
            zipStream.Write(BitConverter.GetBytes(array2.Length), 0, 4);
            zipStream.Write(array2, 0, array2.Length);
        }

        // Compresses the files in the nominated directory, and copies the 
        // files to the nominated output directory. 

        private static void CompressDirectory(string sInDir, string sOutFile)
        {
            string[] files = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Number of characters to strip from each full path, counting the separator. For
            // "C:\in" it is 6, so "C:\in\sub\f.bin" becomes "sub\f.bin"; a trailing separator is
            // already counted in the length.
            int length = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ?
                sInDir.Length : sInDir.Length + 1;

            // FileMode.Create overwrites an existing output file. All records go into one gzip
            // stream in the order GetFiles returns, with no entry count, so a reader has to read
            // records until the stream ends.
            using (FileStream fileStream = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (GZipStream zipStream = new GZipStream(fileStream, CompressionMode.Compress))
                {
                    foreach (string text in files)
                    {
                        string sRelativePath = text.Substring(length);
                        CompressFile(sInDir, sRelativePath, zipStream);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the curve plane's normal has negative Z. A zero Z, as for a
        /// vertical plane, counts as positive.
        /// </summary>
        public static bool isPositive(Curve crv)
        {
            crv.TryGetPlane(out Plane plane, RhinoMath.ZeroTolerance);
            if (plane.ZAxis.Z < 0.0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static BoundingBox GetBoundingBoxes(GeometryBase[] robjs)
        {
            PointCloud pc = new PointCloud();

            foreach (var item in robjs)
            {
                // Each object's tight box contributes its eight corners, so the cloud's box is the
                // union of all the individual boxes.
                pc.AddRange(item.GetBoundingBox(true).GetCorners());
            }
            return pc.GetBoundingBox(true);
        }

        public static string PluginPath
        {
            get
            {
                // Folder that contains the executing plug-in assembly.
                string loc = Assembly.GetExecutingAssembly().Location;
                return Path.GetDirectoryName(loc);
            }
        }

        public static string DataPath
        {
            get
            {
                string my3DkPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string myDataPath = Path.Combine(my3DkPath, "Norviren.net", "MIBERIO Samurai Studio 2.0");
                // The data folder under the user's Personal folder is checked on every access and
                // created when missing, so callers can write into the returned path directly.
                if (!Directory.Exists(myDataPath))
                {
                    Directory.CreateDirectory(myDataPath);
                }
                return myDataPath;
            }
        }

        private delegate void ProgressDelegate(string sMessage);

        // Select

        public static bool SelectBBoxObjects(GetObject go, double X0area, double X1area, double Y0area, double Y1area)
        {
            bool blnselezionati = false;

            List<GeometryBase> GRS = new List<GeometryBase>();
            for (int i = 0; i < go.ObjectCount; i++)
            {
                ObjRef robj = go.Object(i);

                GRS.Add(robj.Geometry());
            }

            BoundingBox SelectionBV = GetBoundingBoxes(GRS.ToArray());
            double xmin = SelectionBV.Min.X;
            double xmax = SelectionBV.Max.X;
            double ymin = SelectionBV.Min.Y;
            double ymax = SelectionBV.Max.Y;
            double zmin = SelectionBV.Min.Z;
            double zmax = SelectionBV.Max.Z;

            // Both limits are inclusive. Example: objects spanning X 1 to 5 against an area of X 0
            // to 4 fail, because xmax 5 exceeds X1area.
            if (xmin < X0area || xmax > X1area || ymin < Y0area || ymax > Y1area)
            {
                blnselezionati = false;
            }
            else
            {
                blnselezionati = true;
            }

            // Independently of the XY test, anything reaching more than 0.1 below Z = 0 rejects
            // the whole selection.
            if (zmin < -0.1)
            {
                blnselezionati = false;
            }

            return blnselezionati;
        }
    }

    /// <summary>
    /// The excluded object IDs are captured once, when the picker is constructed; a null or empty
    /// source excludes nothing.
    /// </summary>
    class SmartMRhinoGetObject : GetObject
    {
        public SmartMRhinoGetObject(GetObject Selected)
        {
            DoNotSelect = new List<Guid>();
            if (Selected != null)
            {
                if (Selected.ObjectCount > 0)
                {
                    for (int i = 0; i < Selected.ObjectCount; i++)
                    {
                        DoNotSelect.Add(Selected.Object(i).ObjectId);
                    }
                }
            }
        }
        public List<Guid> DoNotSelect { get; set; }

        public override bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            // Objects are rejected by ID first, then by type, and only curves reach the base
            // filter, which gives the final answer.
            ObjRef obj = new ObjRef(rhObject);
            if (DoNotSelect.Contains(obj.ObjectId))
            {
                return false;
            }

            if (geometry.ObjectType != ObjectType.Curve)
            {
                return false;
            }
            else
            {
                return base.CustomGeometryFilter(rhObject, geometry, componentIndex);
            }
        }
    }
}

/*
 * Exercises the object-data helpers against objects in the active Rhino document: user strings,
 * point lists and booleans stored through an object's Guid, the S3DDocument data and JSON calls,
 * the document watcher that stamps ids and marks copies, and the circle hatch helper. Every test
 * adds its own objects to the one shared document and leaves them there. The constructor calls
 * NorvirenBase.Init52, and xUnit builds a new instance, so runs it again, for each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaRex.Helpers;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace MitaRex.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Read once per test instance; all objects in these tests go into this shared document.
        /// </summary>
        private readonly RhinoDoc doc = RhinoDoc.ActiveDoc;

        public DocumentTests()
        {
            NorvirenBase.Init52();
        }

        [Fact]
        public void ObjectDataRoundTripsOnADocumentObject()
        {
            Guid id = doc.Objects.AddPoint(new Point3d(1, 2, 3));
            var points = new List<Point3d> { new Point3d(1, 2, 3), new Point3d(-4.5, 0, 7) };

            // Set, read, delete, read again: after deletion an existing object answers null, while
            // a missing object answers an empty string in the next test.
            Assert.True(id.SetUserString("key", "value"));
            Assert.Equal("value", id.GetUserString("key"));
            Assert.True(id.DeleteUserString("key"));
            Assert.Null(id.GetUserString("key"));
            id.SavePointsList("points", points);
            Assert.Equal(points, id.LoadPointsList("points"));
            id.SaveBoolean("closed", true);
            Assert.True(id.GetBoolean("closed"));
            // SetData takes the value first and the key second; ReadData then fills the ref string
            // with what was stored under "other".
            Assert.True(S3DDocument.SetData(id, "data", "other"));
            string data = null;
            Assert.True(S3DDocument.ReadData(id, ref data, "other"));
            Assert.Equal("data", data);
            // The JSON text round trip must give back equal points, in the same order.
            Assert.Equal(points, S3DDocument.DeserializeObject<List<Point3d>>(S3DDocument.SerializeObject(points)));
        }

        [Fact]
        public void ObjectDataOfAMissingObjectAnswersFalseNullOrTheDefault()
        {
            Guid missing = Guid.NewGuid();
            string data = null;

            Assert.False(missing.SetUserString("key", "value"));
            Assert.False(missing.DeleteUserString("key"));
            // A Guid with no object gives an empty string, but Guid.Empty gives null, so callers
            // must tell the two cases apart.
            Assert.Equal(string.Empty, missing.GetUserString("key"));
            Assert.Null(Guid.Empty.GetUserString("key"));
            Assert.Null(missing.LoadPointsList("points"));
            // With no object to read, GetBoolean returns the given default, here true.
            Assert.True(missing.GetBoolean("closed", true));
            Assert.False(S3DDocument.ReadData(missing, ref data, "key"));
            Assert.False(S3DDocument.SetData(missing, "data", "key"));
            // Malformed JSON comes back as a plain Exception whose message starts with the method
            // name.
            Exception bad = Assert.Throws<Exception>(() => S3DDocument.DeserializeObject<List<Point3d>>("{not json"));
            Assert.StartsWith("DeserializeObject: ", bad.Message);
        }

        [Fact]
        public void WatcherGivesEachObjectItsOidAndMarksCopies()
        {
            var copies = new List<S3DWatcherData>();
            using (var watcher = new S3DDocumentWatcher())
            {
                // The sender of ObjectCopyEvent is the S3DWatcherData of the new object.
                watcher.ObjectCopyEvent += (sender, e) => copies.Add((S3DWatcherData)sender);
                watcher.Enable();

                Guid original = doc.Objects.AddPoint(new Point3d(0, 0, 0));
                // Adding geometry with the original's attributes is what the watcher reports as a
                // copy.
                Guid copy = doc.Objects.Add(new Rhino.Geometry.Point(new Point3d(5, 0, 0)), doc.Objects.FindId(original).Attributes);

                Assert.Equal(original.ToString(), original.GetUserString(S3DDocumentWatcher._Oid));
                Assert.Equal(copy.ToString(), copy.GetUserString(S3DDocumentWatcher._Oid));
                Assert.Equal(new[] { copy }, copies.Select(c => c.ObjectId));
                // The copy still gets its own id as _Oid, and its NorvirenUserData points back at
                // the original.
                Assert.Equal(original, doc.Objects.FindId(copy).UserData.OfType<NorvirenUserData>().Single().SourceOid);
                // Only the copy is marked; the original carries no user data.
                Assert.Empty(doc.Objects.FindId(original).UserData);
            }
            // After Dispose the watcher no longer stamps new objects, so _Oid reads back null.
            Guid after = doc.Objects.AddPoint(new Point3d(9, 0, 0));
            Assert.Null(after.GetUserString(S3DDocumentWatcher._Oid));
        }

        [Fact]
        public void FillCircleAddsASolidHatchBoundedByTheCircleOnTheLayer()
        {
            int layer = doc.Layers.Add(new Layer { Name = "Hatches" });
            var circle = new Circle(new Plane(new Point3d(1, 1, 0), Vector3d.ZAxis), 0.75);

            Guid id = HatchHelper.FillCircle(doc, circle, layer);

            RhinoObject hatch = doc.Objects.FindId(id);
            Assert.Equal(layer, hatch.Attributes.LayerIndex);
            // The hatch takes its colour from the layer it was put on.
            Assert.Equal(ObjectColorSource.ColorFromLayer, hatch.Attributes.ColorSource);
            // The boundary must be one circle with the same centre and radius as the one given.
            Assert.True(((Hatch)hatch.Geometry).Get3dCurves(true).Single().TryGetCircle(out Circle boundary));
            Assert.Equal(circle.Center, boundary.Center);
            Assert.Equal(circle.Radius, boundary.Radius);
            var square = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });
            Assert.NotNull(HatchHelper.CreateFromPolylineCurve(square));
            // An open two-point polyline cannot bound a hatch and throws with a message starting
            // "HatchHelper.".
            Exception open = Assert.Throws<Exception>(() => HatchHelper.CreateFromPolylineCurve(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) })));
            Assert.StartsWith("HatchHelper.", open.Message);
        }
    }
}

/*
 * Tests the sieve model and its Rhino objects: SieveFunctions, SieveCollection, SieveTable and
 * SieveHelper, run against the active document. LoadSieveFile turns a file of quoted,
 * semicolon-separated lines into a SieveCollection keyed by diameter. AddStone draws a circle,
 * hatch and text dot for a row and registers them in a SieveTable. The table tests then move
 * stones between rows, delete them, switch sieves, write texts and build map pages, checking the
 * document objects and layers each step leaves. The tests that make layers each set their own
 * CurrLayerName, so their layers and pages do not collide. Sieve files are written to the temp
 * folder under GUID names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MitaRex.Helpers;
using MitaRex.StoneSetting.Sieve;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace MitaRex.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so stonePlane returns to WorldXY even after a test
    /// tilts it.
    /// </summary>
    public class SieveTests
    {
        private readonly SieveFunctions functions;
        private readonly RhinoDoc doc = RhinoDoc.ActiveDoc;
        /// <summary>
        /// Plane on which AddStone draws each circle and hatch; one test replaces it with a tilted
        /// plane.
        /// </summary>
        private Plane stonePlane = Plane.WorldXY;

        public SieveTests()
        {
            NorvirenBase.Init52();
            // Layers made by a test hang under this name unless the test sets its own.
            functions = new SieveFunctions(NorvirenFeatures.RhinoDiamondR7) { CurrLayerName = "001 Ring" };
        }

        // A sieve of three rows: 1.0 mm (0.005 ct, 10), 1.5 mm (0.015 ct, 20), 2.0 mm (0.03 ct, 30).
        private SieveCollection ThreeRows()
        {
            // The colours are expected to read as FF0000, 00FF00 and 0000FF, going by the
            // assertions that use the same values below.
            return functions.LoadSieveFile(WriteSieve("\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"1.5\";\"0.015\";\"Round\";\"-16711936\";\"20\"", "\"2.0\";\"0.03\";\"Round\";\"-16776961\";\"30\""));
        }

        // A stone as the sieve command makes it: circle and hatch on the row's layer, a dot with the diameter.
        private Stone AddStone(SieveTable table, SieveRow row, double x)
        {
            // The row's "dm <diameter>" layer under the "Diameter" layer of the current layer, as
            // checked in the layer test.
            int layer = functions.GetLayerIndex(doc, row);
            var center = new Point3d(x, 0, 0);
            Guid circle = functions.CreateCircleId(doc, stonePlane, center, (double)row.Diameter / 2, layer);
            Guid hatch = HatchHelper.FillCircle(doc, new Circle(stonePlane, center, (double)row.Diameter / 2), layer);
            // Unlike the circle and hatch, the dot is made without a layer argument.
            Guid text = functions.CreateTextDotId(doc, center, SieveHelper.FromHex(row.HexColor), row.Diameter.ToString());
            table.Add(row, circle, hatch, text);
            // Returns the Stone record the table keeps for that circle, so later calls operate on
            // the table's own entry.
            return table.FindStone(circle);
        }

        private static string WriteSieve(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sieve");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void SieveFileLoadsSavesAndFindsTheRowAtOrBelow()
        {
            // The third line is a "[basecolor]" entry; it loads as the key -1 beside the two
            // diameters.
            string path = WriteSieve("\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"1.5\";\"0.015\";\"Round\";\"-16711936\";\"20\"", "\"[basecolor]\";\"-1\";\"\";\"\"");

            SieveCollection sieve = functions.LoadSieveFile(path);

            Assert.Equal(new[] { -1m, 1.0m, 1.5m }, sieve.Keys.OrderBy(k => k));
            Assert.Equal("FF0000", sieve[1.0m].HexColor);
            Assert.Equal(0.015m, sieve[1.5m].Carats);
            Assert.Equal(20m, sieve[1.5m].Price);
            // Sieve finds the row at or below a diameter: 1.4 falls to the 1.0 row, while 1.5
            // matches its own row.
            Assert.Same(sieve[1.0m], sieve.Sieve(1.4m));
            Assert.Same(sieve[1.5m], sieve.Sieve(1.5m));

            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Saving under it-IT, whose decimal separator is a comma, then loading under the
            // original culture checks that the numbers survive the round trip.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            try
            {
                SieveFunctions.SaveSieveFile(path, sieve, System.Drawing.Color.White);
            }
            finally
            {
                // Restored in finally so that a failing save does not leave the thread in Italian
                // for later code.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            // The base-colour line is written last, in the same form it was read.
            Assert.Equal("\"[basecolor]\";\"-1\";\"\";\"\"", File.ReadAllLines(path).Last());
            SieveCollection again = functions.LoadSieveFile(path);
            Assert.Equal(sieve.Keys.OrderBy(k => k), again.Keys.OrderBy(k => k));
            Assert.Equal(sieve[1.5m].Description, again[1.5m].Description);
            Assert.Equal(sieve[1.0m].HexColor, again[1.0m].HexColor);
            Assert.Equal(sieve[1.5m].Carats, again[1.5m].Carats);
        }

        [Fact]
        public void DefaultSieveComesFromTheResource()
        {
            // The default sieve file under the user's documents folder; its bytes are kept and put
            // back so the test can delete it to force loading from the resource.
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Smart3d.net\RhinoDiamond\StoneSetting\Sieve\Sieve_default.sieve";
            byte[] kept = File.Exists(defaultPath) ? File.ReadAllBytes(defaultPath) : null;
            File.Delete(defaultPath);
            try
            {
                SieveCollection sieve = functions.LoadSieveFile();

                // The built-in sieve has more than 20 rows, including 0.8 and 3.0.
                Assert.True(sieve.Count > 20);
                Assert.Contains(0.8m, sieve.Keys);
                Assert.Contains(3.0m, sieve.Keys);
                // Loading without a path writes the default file, and the second load reads it
                // back with the same keys.
                Assert.True(File.Exists(defaultPath));
                Assert.Equal(sieve.Keys.OrderBy(k => k), functions.LoadSieveFile().Keys.OrderBy(k => k));
            }
            finally
            {
                File.Delete(defaultPath);
                if (kept != null)
                {
                    File.WriteAllBytes(defaultPath, kept);
                }
            }
        }

        [Fact]
        public void SieveTableRoundTrip()
        {
            SieveCollection sieve = functions.LoadSieveFile(WriteSieve("\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"2.0\";\"0.03\";\"Brilliant\";\"-16776961\";\"30\""));

            // Round trip through a DataTable; a null table throws ArgumentNullException.
            SieveCollection copy = SieveCollection.LoadFromDataTable(sieve.GetDataTable());

            Assert.Equal(sieve.Keys.OrderBy(k => k), copy.Keys.OrderBy(k => k));
            // The colour -16776961 comes back as 0000FF.
            Assert.Equal("0000FF", copy[2.0m].HexColor);
            Assert.Equal("Brilliant", copy[2.0m].Description);
            Assert.Equal(30m, copy[2.0m].Price);
            Assert.Throws<ArgumentNullException>(() => SieveCollection.LoadFromDataTable(null));
        }

        [Fact]
        public void StoneTableTotalsAndMovesStonesBetweenRows()
        {
            functions.CurrLayerName = "007 Table";
            SieveCollection sieve = ThreeRows();
            var table = new SieveTable(functions);
            Stone moved = AddStone(table, sieve[1.0m], 0);
            Stone gone = AddStone(table, sieve[1.0m], 2);
            AddStone(table, sieve[1.5m], 4);

            // 2 × 0.005 + 0.015 = 0.025 ct and 2 × 10 + 20 = 40 in price across three stones.
            Assert.Equal(0.025m, table.GetTotKt());
            Assert.Equal(40m, table.GetTotPrice());
            Assert.Equal(3m, table.GetTotQty());
            System.Data.DataRow first = functions.CreateStoneTable(table).Rows[0];
            // Row values in order: category 0u, diameter, Pt as the string "0.5", row carats
            // 0.010, price 10, total price 20, description and quantity 2u.
            Assert.Equal(new object[] { 0u, 1.0m, "0.5", 0.010m, 10m, 20m, "Round", 2u }, first.ItemArray);

            // Moving to the 1.5 row redraws the circle at radius 0.75 and puts the circle, hatch
            // and dot on layer "dm 1.5". The dot is relabelled, leaving 1 stone at 1.0 and 2 at
            // 1.5.
            Assert.True(table.UpdateStone(doc, moved, sieve[1.5m], true, 0));

            Assert.True(doc.Objects.FindId(moved.Circle).Geometry is Curve curve && curve.TryGetCircle(out Circle circle) && circle.Radius == 0.75);
            int layer = doc.Objects.FindId(moved.Circle).Attributes.LayerIndex;
            Assert.Equal("dm 1.5", doc.Layers[layer].Name);
            Assert.Equal(new[] { layer, layer }, new[] { moved.Hatch, moved.Text }.Select(id => doc.Objects.FindId(id).Attributes.LayerIndex));
            Assert.Equal("1.5", ((TextDot)doc.Objects.FindId(moved.Text).Geometry).Text);
            Assert.Equal(new uint[] { 1, 2 }, table.Rows.Select(r => r.Quantity));

            // Deleting one circle by hand leaves its row empty, so RemoveEmpty drops the row, its
            // hatch and the "dm 1.0" layer. A second call finds nothing and returns false.
            doc.Objects.Delete(gone.Circle, true);
            Assert.True(table.RemoveEmpty(doc));

            Assert.Equal(new[] { 1.5m }, table.Rows.Select(r => r.Row.Diameter));
            Assert.Null(doc.Objects.FindId(gone.Hatch));
            Assert.False(functions.FindDiamLayer(doc, out Layer _, 1.0m));
            Assert.False(table.RemoveEmpty(doc));

            AddStone(table, sieve[1.0m], 6);
            SieveCollection coarse = functions.LoadSieveFile(WriteSieve("\"0.9\";\"0.004\";\"Round\";\"-1\";\"5\"", "\"2.0\";\"0.03\";\"Round\";\"-1\";\"30\""));
            // Against the coarse sieve, the two 1.5 stones and the new 1.0 stone all fall to the
            // 0.9 row at or below them, giving one row of 3 stones with radius 0.45.
            table.UpdateTable(coarse, true, 0);
            Assert.Equal(new[] { coarse[0.9m] }, table.Rows.Select(r => r.Row));
            Assert.Equal(3u, table.Rows[0].Quantity);
            Assert.All(table.Rows[0].Stones, s => Assert.True(((Curve)doc.Objects.FindId(s.Circle).Geometry).TryGetCircle(out Circle c) && c.Radius == 0.45));

            // With 5 as the last argument instead of 0, the stone is redrawn at radius 1.0 and its
            // dot is deleted.
            Assert.True(table.UpdateStone(doc, moved, coarse[2.0m], true, 5));
            Assert.True(((Curve)doc.Objects.FindId(moved.Circle).Geometry).TryGetCircle(out Circle none) && none.Radius == 1.0);
            Assert.Null(doc.Objects.FindId(moved.Text));
        }

        [Fact]
        public void StoneTableTextsCloneNewSieveAndClear()
        {
            functions.CurrLayerName = "008 Texts";
            SieveCollection sieve = ThreeRows();
            var table = new SieveTable(functions);
            // A tilted plane, so the texts must follow the stone's plane and not the world axes.
            stonePlane = new Plane(Point3d.Origin, new Vector3d(0, 1, 1));
            Stone small = AddStone(table, sieve[1.0m], 0);
            AddStone(table, sieve[2.0m], 3);
            List<int> layers = functions.CreateTextLayers(doc);
            // A second call returns the same layers instead of making new ones.
            Assert.Equal(layers, functions.CreateTextLayers(doc));

            table.CreateAllText(doc, layers, false);
            // Run twice, yet each text layer ends with one object per stone, two in all.
            table.CreateAllText(doc, layers, false);

            Assert.Equal(new[] { "Diameter", "Carats", "Description", "Price", "Category" }, layers.Select(i => doc.Layers[i].Name));
            Assert.All(layers, i => Assert.Equal(2, doc.Objects.FindByLayer(doc.Layers[i]).Length));
            // Every text entity shares the stone plane's Y and Z axes.
            Assert.All(layers.SelectMany(i => doc.Objects.FindByLayer(doc.Layers[i])), o => Assert.True(((TextEntity)o.Geometry).Plane.YAxis.Equals(stonePlane.YAxis) && ((TextEntity)o.Geometry).Plane.ZAxis.Equals(stonePlane.ZAxis)));
            // The Category layer holds the row categories 0 and 1.
            Assert.Equal(new[] { "0", "1" }, doc.Objects.FindByLayer(doc.Layers[layers[4]]).Select(o => ((TextEntity)o.Geometry).PlainText).OrderBy(t => t));
            table.Rows[0].ChangeText(doc, "AB");
            Assert.Equal("AB", ((TextEntity)doc.Objects.FindId(small.Text).Geometry).PlainText);
            double height = ((TextEntity)doc.Objects.FindId(small.Text).Geometry).TextHeight;
            // Neither an empty text nor a new text changes the text height.
            small.ChangeText(doc, string.Empty);
            Assert.Equal(height, ((TextEntity)doc.Objects.FindId(small.Text).Geometry).TextHeight);
            small.ChangeText(doc, "AB");
            Assert.Equal(height, ((TextEntity)doc.Objects.FindId(small.Text).Geometry).TextHeight);

            SieveTable clone = table.Clone();
            SieveCollection other = functions.LoadSieveFile(WriteSieve("\"0.9\";\"0.004\";\"Old\";\"-1\";\"5\"", "\"2.0\";\"0.031\";\"Old\";\"-1\";\"31\""));
            // Updating the clone leaves the original table's rows on the old sieve, while the
            // clone still refers to the same circle objects.
            clone.UpdateTable(other);
            Assert.Equal(new[] { other[0.9m], other[2.0m] }, clone.Rows.Select(r => r.Row));
            Assert.Same(sieve[1.0m], table.Rows[0].Row);
            Assert.Equal(small.Circle, clone.Rows[0].Stones[0].Circle);

            // With false, the dot stays on the circle's new layer, and only one text remains on
            // the Carats layer.
            Assert.True(table.UpdateStone(doc, small, sieve[1.5m], false, 0));
            Assert.Equal(doc.Objects.FindId(small.Circle).Attributes.LayerIndex, doc.Objects.FindId(small.Text).Attributes.LayerIndex);
            Assert.Single(doc.Objects.FindByLayer(doc.Layers[layers[1]]));
            Assert.True(table.UpdateStone(doc, small, sieve[2.0m], false, 5, Vector3d.YAxis));
            Assert.True(((Curve)doc.Objects.FindId(small.Circle).Geometry).TryGetCircle(out Circle none) && none.Radius == 1.0);

            // ClearAll empties the text layers and the table and deletes each hatch and dot, but
            // the circles stay in the document.
            table.ClearAll(doc);
            Assert.All(layers, i => Assert.Empty(doc.Objects.FindByLayer(doc.Layers[i])));
            Assert.Empty(table.Rows);
            Assert.NotNull(doc.Objects.FindId(small.Circle));
            Assert.Null(doc.Objects.FindId(small.Hatch));
            Assert.Null(doc.Objects.FindId(small.Text));
        }

        [Fact]
        public void SieveLayersAreNamedAndParentedAndEmptyOnesDeleted()
        {
            functions.CurrLayerName = "012 Layers";
            SieveCollection sieve = ThreeRows();

            // The layer chain under test is current layer → "Diameter" → "dm <diameter>", with
            // "Text" directly under the current layer.
            Layer ring = doc.Layers.FindId(functions.GetCurrLayerId(doc));
            Layer diameters = doc.Layers.FindId(functions.GetDiamLayerId(doc));
            Layer full = functions.GetLayer(doc, sieve[1.5m]);
            Layer empty = functions.GetLayer(doc, sieve[2.0m]);
            Layer text = functions.GetTextLayer(doc);
            // A point makes the 1.5 layer non-empty, so DeleteEmptyLayers keeps it and deletes
            // only the 2.0 layer.
            doc.Objects.Add(new Rhino.Geometry.Point(new Point3d(0, 0, 0)), new ObjectAttributes { LayerIndex = full.Index });

            Assert.Equal(ring.Id, diameters.ParentLayerId);
            Assert.Equal("Diameter", diameters.Name);
            Assert.Equal(new[] { "dm 1.5", "Text" }, new[] { full.Name, text.Name });
            Assert.Equal(new[] { diameters.Id, ring.Id }, new[] { full.ParentLayerId, text.ParentLayerId });
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), full.Color.ToArgb());
            Assert.Equal(full.Index, functions.GetLayerIndex(doc, sieve[1.5m]));
            // The leading digits of "012 Layers" give 12; names without them, such as "Ring" or
            // "AB", give -1.
            Assert.Equal(12, functions.GetSieveNumber());
            Assert.Equal(12, functions.GetSieveNumber(doc, text));

            functions.DeleteEmptyLayers(doc);

            Assert.True(empty.IsDeleted);
            Assert.False(full.IsDeleted);
            // Hiding by parent hides the children of "Diameter" but not "Diameter" itself. Hiding
            // by name hides only the named layer, leaving its "Text" child visible.
            functions.HideLayerByParent(doc, diameters.Id);
            functions.HideLayerByName(doc, "012 Layers");
            Assert.False(full.IsVisible || ring.IsVisible);
            Assert.True(diameters.IsVisible && text.IsVisible);
            // Only a "Map_" name with a number gives a page number; another prefix, a non-number
            // or no suffix gives -1.
            Assert.Equal(new[] { 4, -1, -1, -1 }, new[] { "Map_4", "Plan_4", "Map_x", "Map" }.Select(functions.GetPageNumber));
            functions.CurrLayerName = "Ring";
            Assert.Equal(-1, functions.GetSieveNumber());
            functions.CurrLayerName = "AB";
            Assert.Equal(-1, functions.GetSieveNumber());
        }

        [Fact]
        public void SieveMapPageShowsEachLayerInItsDetailAndTheTable()
        {
            functions.CurrLayerName = "005 Map";
            SieveCollection sieve = ThreeRows();
            var table = new SieveTable(functions);
            AddStone(table, sieve[1.0m], 0);
            AddStone(table, sieve[1.0m], 1);
            AddStone(table, sieve[2.0m], 3);
            Layer objects = functions.CreateNewLayer(doc, Color.Gray, "objects", "Map ");
            Layer texts = functions.CreateNewLayer(doc, Color.Gray, "text", "Map ");
            Assert.Equal(objects.Index, functions.CreateNewLayerIndex(doc, Color.Gray, "objects", "Map "));
            var shortName = new Layer { Name = "AB" };
            doc.Layers.Add(shortName);
            // A two-letter layer with a child is present while the map is built.
            doc.Layers.Add(new Layer { Name = "Child", ParentLayerId = shortName.Id });
            Layer stones = functions.GetLayer(doc, sieve[1.0m]);

            functions.CreateMap(doc);
            // Run twice, yet Single finds exactly one "Map_5" page, numbered from "005 Map", and
            // it becomes the active view.
            functions.CreateMap(doc);

            RhinoPageView page = doc.Views.OfType<RhinoPageView>().Single(p => p.PageName == "Map_5");
            Assert.Same(page, doc.Views.ActiveView);
            DetailViewObject[] details = page.GetDetailViews();
            Assert.Equal(new[] { "Skin", "Perspective", "Text" }, details.Select(d => d.DescriptiveTitle));
            // The three details show the object layer, the stone layers and the text layer, one
            // each.
            Assert.Equal(new[] { true, false, false }, details.Select(d => objects.GetPerViewportVisible(d.Viewport.Id)));
            Assert.Equal(new[] { false, false, true }, details.Select(d => texts.GetPerViewportVisible(d.Viewport.Id)));
            Assert.Equal(new[] { false, true, false }, details.Select(d => stones.GetPerViewportVisible(d.Viewport.Id)));
            RhinoView model = doc.Views.First(v => !(v is RhinoPageView));
            // In the model view, the object layer is hidden while the stone layers stay visible.
            Assert.False(objects.GetPerViewportVisible(model.ActiveViewport.Id));
            Assert.True(stones.GetPerViewportVisible(model.ActiveViewport.Id));

            functions.CreateMapTable(doc, table.Rows, texts.Index, "ring.sieve");

            RhinoObject[] written = doc.Objects.FindByLayer(texts);
            string[] words = written.Select(o => o.Geometry).OfType<TextEntity>().Select(t => t.PlainText).ToArray();
            // Two hatches are written for the two rows.
            Assert.Equal(2, written.Count(o => o.Geometry is Hatch));
            Assert.Contains("ring.sieve", words);
            // Totals: 0.010 + 0.03 = 0.040 ct, 20 + 30 = 50 in price and 2 + 1 = 3 stones, beside
            // the per-row values.
            Assert.Equal(new[] { "0.010", "0.03", "Tot", "0.040", "20", "30", "50", "2", "1", "3" }, new[] { 10, 16, 19, 20, 11, 17, 21, 12, 18, 22 }.Select(i => words[i]));

            SieveCollection plain = functions.LoadSieveFile(WriteSieve("\"1.2\";\"0.008\";\"\";\"-65536\";\"10\""));
            var noDescription = new SieveTable(functions);
            AddStone(noDescription, plain[1.2m], 5);
            functions.CreateMapTable(doc, noDescription.Rows, texts.Index, "plain.sieve");
            // A row with an empty description still gets its own "Tot" line, making two on the
            // layer.
            Assert.Equal(2, doc.Objects.FindByLayer(texts).Select(o => o.Geometry).OfType<TextEntity>().Count(t => t.PlainText == "Tot"));
        }

        [Fact]
        public void SieveRulesColoursStoneElementsAndPlanes()
        {
            // The leading "#" is optional, and an eight-digit value ends with alpha (80 → 0x80).
            // Invalid text or null gives Transparent.
            Assert.Equal(Color.FromArgb(255, 255, 128, 0), SieveHelper.FromHex("#FF8000"));
            Assert.Equal(Color.FromArgb(0x80, 255, 128, 0), SieveHelper.FromHex("FF800080"));
            Assert.Equal(Color.Transparent, SieveHelper.FromHex("zz"));
            Assert.Equal(Color.Transparent, SieveHelper.FromHex(null));

            var center = new Point3d(20, 0, 0);
            RhinoObject circle = doc.Objects.FindId(doc.Objects.AddCircle(new Circle(Plane.WorldXY, center, 1)));
            RhinoObject hatch = doc.Objects.FindId(HatchHelper.FillCircle(doc, new Circle(Plane.WorldXY, center, 1), 0));
            RhinoObject dot = doc.Objects.FindId(doc.Objects.AddTextDot("1", center));
            RhinoObject text = doc.Objects.FindId(functions.CreateTextEntityId(doc, Plane.WorldXY, "1", 1, 0));
            RhinoObject line = doc.Objects.FindId(doc.Objects.AddCurve(new PolylineCurve(new[] { center, new Point3d(21, 0, 0) })));
            // Circles, hatches, dots and text entities count as stone elements; a polyline does
            // not.
            Assert.All(new[] { circle, hatch, dot, text }, o => Assert.True(SieveHelper.IsStoneElement(o)));
            Assert.False(SieveHelper.IsStoneElement(line));
            Assert.Equal(new[] { true, false }, new[] { circle, line }.Select(o => SieveHelper.Circle_filter(o, o.Geometry, new ComponentIndex())));
            Assert.Equal(new[] { true, false }, new[] { hatch, circle }.Select(o => SieveHelper.Stone_filter(o, o.Geometry, new ComponentIndex())));

            Plane plane = Plane.WorldXY;
            // The Y axis turns to the vector's part within the plane, here (-1, 0, 0), while the
            // normal stays on Z.
            SieveHelper.OrientPlane(ref plane, new Vector3d(-1, 0, 5));
            Assert.True((plane.YAxis - new Vector3d(-1, 0, 0)).Length < 1e-9);
            Assert.True((plane.ZAxis - Vector3d.ZAxis).Length < 1e-9);
        }
    }
}

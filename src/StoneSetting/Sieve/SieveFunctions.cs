/*
 * Loads and saves stone sieve definition files as quoted, semicolon-separated lines, turns sieve
 * results into a DataTable or into a table of texts and colour swatches drawn in the model, and
 * adds circles, texts and text dots to a Rhino document. Layer lookups are scoped to a top layer
 * named by CurrLayerName: a "Diameter" child holds one "dm <diameter>" layer per stone size, and a
 * "Text" child holds the labels and their sub-layers. Most public methods call Check first and
 * wrap any failure in a new Exception whose message starts with a method label. Several methods
 * set CheckFeature to false while they call other methods of the class, and most of these restore
 * it in a finally block. Start runs a command-prompt loop that Stop and Resume steer through the
 * Run flag and queued keystrokes, while CreateMap builds or reuses a "Map_<n>" layout page with
 * three details and then calls HideLayers to set per-detail layer visibility.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input;
using Rhino.UI;
using MitaRex.Helpers;
using MitaRex.Resources.Sieve;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Every method except SaveSieveFile is an instance method, because the layer methods read
    /// CurrLayerName to find the top layer and the Start loop reads the Run flag.
    /// </summary>
    public class SieveFunctions : NorvirenBase
    {
        /// <summary>
        /// Only forwards the feature id to the base class; CurrLayerName stays null until a caller
        /// assigns it.
        /// </summary>
        public SieveFunctions(NorvirenFeatures featureId) : base(featureId)
        {
        }

        /// <summary>
        /// Esegue o meno la sieve
        /// </summary>
        private bool Run { get; set; }

        /// <summary>
        /// Recupera il nome del layer corrente
        /// </summary>
        /// <remarks>
        /// Nome del layer corrente
        /// </remarks>
        public string CurrLayerName { get; set; }

        /// <summary>
        /// Crea la tabella dei rusultati dei diametri
        /// </summary>
        /// <param name="pars">Tabella da esportare</param>
        /// <returns>Una tabella contenete i diametri</returns>
        public DataTable CreateStoneTable(SieveTable pars)
        {
            // Builds an eight-column table with one data row per SieveTableRow in pars, in the
            // order of pars.Rows; cells are filled by column position, so the order of the
            // Columns.Add calls below fixes what r[0] to r[7] mean.
            try
            {
                Check();

                DataTable table = new DataTable("Sieve");

                // Category and Quantity are typed uint and Pt is text because it receives a
                // formatted string; the other figures are decimal.
                DataColumn colCategory = new DataColumn("Category") { DataType = typeof(uint) };

                DataColumn colDiam = new DataColumn("Diameter") { DataType = typeof(decimal) };

                DataColumn colPt = new DataColumn("Pt") { DataType = typeof(string) };

                DataColumn colCts = new DataColumn("Carats") { DataType = typeof(decimal) };

                DataColumn colPrice = new DataColumn("Price") { DataType = typeof(decimal) };

                DataColumn colTotPrice = new DataColumn("Tot price") { DataType = typeof(decimal) };

                DataColumn colDescr = new DataColumn("Description") { DataType = typeof(string) };

                DataColumn colQty = new DataColumn("Quantity") { DataType = typeof(uint) };

                table.Columns.Add(colCategory);
                table.Columns.Add(colDiam);
                table.Columns.Add(colPt);
                table.Columns.Add(colCts);
                table.Columns.Add(colPrice);
                table.Columns.Add(colTotPrice);
                table.Columns.Add(colDescr);
                table.Columns.Add(colQty);

                // With a null pars the method still returns the table with all eight columns and
                // no rows, so the result is never null when no exception occurs.
                if(pars != null)
                    foreach (SieveTableRow row in pars.Rows)
                    {
                        DataRow r = table.NewRow();

                        // The category is the zero-based position that IndexOf finds for the row
                        // in pars.Rows, so the first row gets 0 and the second 1; the list is
                        // searched again for every row.
                        r[0] = pars.Rows.IndexOf(row);

                        r[1] = row.Row.Diameter;

                        // Pt is the sieve row's carat value times 100 with at most one decimal:
                        // 0.015 becomes "1.5" and 0.01 becomes "1".
                        r[2] = (row.Row.Carats * 100).ToString("0.#");

                        // Carats and Tot price come from the row's GetTotKt and GetTotPrice, while
                        // Price is copied straight from the sieve row.
                        r[3] = row.GetTotKt();

                        r[4] = row.Row.Price;

                        r[5] = row.GetTotPrice();

                        r[6] = row.Row.Description;

                        r[7] = row.Quantity;

                        table.Rows.Add(r);
                    }

                return table;
            }
            catch (Exception ex)
            {
                // Only the message is kept, behind a method prefix; the original exception is not
                // attached as the inner exception, unlike in LoadSieveFile and SaveSieveFile.
                throw new Exception("SieveHelper.CreateStoneTable(): " + ex.Message);
            }
        }

        /// <summary>
        /// Carica un file di sieve
        /// </summary>
        /// <param name="filename">Path del file sieve</param>
        /// <returns>Una collezione di tipo sieve</returns>
        public SieveCollection LoadSieveFile(string filename = "")
        {
            // Check runs before the try, so a failure there reaches the caller unwrapped, unlike
            // failures while reading.
            Check();

            SieveCollection collection = new SieveCollection();

            try
            {

                // An existing file is used first: each line, quotes included, is handed to
                // collection.Add as read, in file order.
                if (File.Exists(filename))
                {
                    string[] lines = File.ReadAllLines(filename);

                    foreach (string line in lines)
                    {
                        collection.Add(line);
                    }
                }
                else if(string.IsNullOrWhiteSpace(filename))
                {
                    // A null, empty or whitespace name falls back to a fixed file below the user's
                    // Personal (Documents) folder; a non-blank name of a missing file skips both
                    // branches and returns an empty collection without error.
                    string defaultSievePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Smart3d.net\RhinoDiamond\StoneSetting\Sieve\Sieve_default.sieve";

                    if (File.Exists(defaultSievePath))
                    {
                        string[] lines = File.ReadAllLines(defaultSievePath);

                        foreach (string line in lines)
                        {
                            collection.Add(line);
                        }
                    }
                    else
                    {
                        // When the default file is also missing, the embedded resource bytes are
                        // decoded as UTF-8 and split on line feeds only.
                        string[] lines = Encoding.UTF8.GetString(SieveRes.Sieve_default).Split(new char[] { '\n' });

                        foreach (string line in lines)
                        {
                            line.Trim();
                            // Double quotes are stripped before each resource line is added, so
                            // Add receives unquoted fields here but quoted ones from files on
                            // disk.
                            collection.Add(line.Replace("\"", ""));
                        }

                        // The folder is created first because File.CreateText inside SaveSieveFile
                        // does not create missing directories; CreateDirectory does nothing when
                        // the folder already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(defaultSievePath));
                        // The resource content is written back as the default file with white as
                        // base colour, so a later blank-name call reads it from disk;
                        // SaveSieveFile throws on an empty collection, which would surface here as
                        // a LoadSieveFile error.
                        SaveSieveFile(defaultSievePath, collection, Color.White);
                    }
                }

                return collection;
            }
            catch (Exception ex)
            {
                // Unlike most wrappers in this class, this one keeps the original exception as
                // inner exception.
                throw new Exception("LoadSieveFile(): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Salva il file sieve
        /// </summary>
        /// <param name="filename">Path di salvataggio del file sien</param>
        /// <param name="collection"></param>
        /// <param name="matColor"></param>
        /// <returns></returns>
        public static void SaveSieveFile(string filename, SieveCollection collection, Color matColor)
        {
            try
            {
                // Static and without Check, so it needs no instance. An empty collection is
                // rejected with ArgumentNullException just like a null one, and either error
                // reaches the caller wrapped in a plain Exception.
                if (collection == null || collection.Count == 0)
                    throw new ArgumentNullException(nameof(collection));

                if (string.IsNullOrWhiteSpace(filename))
                    throw new ArgumentNullException(nameof(filename));

                // File.CreateText creates or overwrites the file as UTF-8, so an existing sieve
                // file is replaced whole.
                using (StreamWriter sw = File.CreateText(filename))
                {
                    // The collection is enumerated as key/value pairs; the key is only tested for
                    // its sign and is not written.
                    foreach (var row in collection)
                    {
                        // Entries with a negative key are left out of the file.
                        if (row.Key >= 0)
                        {
                            StringBuilder line = new StringBuilder();
                            // Each entry becomes five quoted, semicolon-separated fields:
                            // diameter, carats, description, colour, price. Numbers use the
                            // invariant culture so the decimal separator is a dot, for example
                            // "1.5";"0.015";"desc";"-1";"12.5" for an opaque white entry.
                            line.Append("\"" + row.Value.Diameter.ToString(CultureInfo.InvariantCulture) + "\";");
                            line.Append("\"" + row.Value.Carats.ToString(CultureInfo.InvariantCulture) + "\";");
                            line.Append("\"" + row.Value.Description + "\";");
                            // SieveHelper.FromHex turns the stored hex string into a Color, which
                            // is saved as its signed 32-bit ARGB integer; opaque white, for
                            // instance, is -1.
                            string color = SieveHelper.FromHex(row.Value.HexColor).ToArgb().ToString();
                            line.Append("\"" + color + "\";");
                            line.Append("\"" + row.Value.Price.ToString(CultureInfo.InvariantCulture) + "\"");
                            sw.WriteLine(line.ToString());
                        }
                    }
                    // The last line, written after every entry, records matColor the same way:
                    // with Color.White it reads "[basecolor]";"-1";"";"", four fields in all.
                    string baseColor = matColor.ToArgb().ToString();
                    sw.WriteLine("\"[basecolor]\";\"" + baseColor + "\";\"\";\"\"");
                }

            }
            catch (Exception ex)
            {
                throw new Exception("SaveSieveFile(): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Avvia lo script Sive
        /// </summary>
        public void Start()
        {
            try
            {
                // Run is set true before the loop, so a Stop from an earlier session does not
                // block a new one; each pass asks for a string and runs it as a Rhino script.
                Run = true;

                while (Run)
                {
                    string getString = string.Empty;
                    // GetString is called with acceptNothing true, so the user may press Enter
                    // with no input and getString stays empty; the loop decides by the string
                    // alone.
                    Result result = RhinoGet.GetString("Right mouse button for menu", true, ref getString);

                    // Non-blank text is passed to RhinoApp.RunScript with echo on, so a typed
                    // command or macro runs as if entered on the command line, and the loop
                    // prompts again while Run is true.
                    if (!string.IsNullOrWhiteSpace(getString))
                        RhinoApp.RunScript(getString, true);

                    else
                    {
                        // Blank input ends the loop whatever the value of Run.
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("SieveHelper.Start(): " + ex.Message);
            }
        }

        /// <summary>
        /// Riprende la sieve fermata
        /// </summary>
        public void Resume()
        {
            try
            {
                // Clears Run, queues one space keystroke for Rhino's command line and sets Run
                // back to true, so the flag is false only for the span of the SendKeystrokes call.
                Run = false;

                RhinoApp.SendKeystrokes(" ", true);

                Run = true;
            }
            catch(Exception ex)
            {
                throw new Exception("SieveHelper.Start(): " + ex.Message);
            }
        }

        /// <summary>
        /// Ferma la sieve
        /// </summary>
        public void Stop()
        {
            try
            {
                // Clears Run first so the Start loop stops at its next test of the flag, then
                // queues a space; a space on Rhino's command line acts like Enter and answers a
                // pending prompt.
                Run = false;

                RhinoApp.SendKeystrokes(" ", true);

                // A second space is queued after the first, so two pending prompts can be
                // answered.
                RhinoApp.SendKeystrokes(" ", true);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.Stop(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea un nuovo layer
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="color"></param>
        /// <param name="diameter"></param>
        /// <returns>Un nuovo layer</returns>
        public Layer CreateNewDiamLayer(RhinoDoc doc, Color color, decimal diameter)
        {
            // Returns the "dm <diameter>" layer under the current sieve's Diameter layer, adding
            // it with the given colour when no suitable one exists; a layer that already exists
            // keeps its own colour.
            try
            {
                Check();
                // Check runs before CheckFeature is cleared. Nested methods such as FindDiamLayer
                // set CheckFeature back to true in their own finally blocks, so the calls made
                // after them run with it true.
                CheckFeature = false;

                Layer lay;

                FindDiamLayer(doc, out lay, diameter);

                // FindDiamLayer also accepts a match directly under the current top layer; such a
                // layer fails this parent test and is not reused, and a new one is made under
                // Diameter instead.
                if (lay == null || lay.ParentLayerId != GetDiamLayerId(doc))
                {
                    // The name comes from decimal.ToString with the current culture and the
                    // value's own scale, so 1.5m gives "dm 1.5", 1.50m gives "dm 1.50" and a comma
                    // culture gives "dm 1,5"; FindDiamLayer builds the name the same way, so
                    // lookups match only on equal text.
                    lay = new Layer { Color = color, Name = "dm " + diameter.ToString(), ParentLayerId = GetDiamLayerId(doc)};
                    doc.Layers.Add(lay);
                }

                return lay;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateNewDiamLayer(): " + ex.Message);
            }
            finally
            {
                // Runs even while an exception is being wrapped, so CheckFeature is true again
                // after every exit.
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Crea un nuovo layer
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="color"></param>
        /// <param name="diameter"></param>
        /// <returns>Un nuovo layer</returns>
        public int CreateNewDiamLayerIndex(RhinoDoc doc, Color color, decimal diameter)
        {
            // Same lookup and creation as CreateNewDiamLayer, but returns the layer table index:
            // the value returned by doc.Layers.Add for a new layer, or the Index of the layer
            // found.
            try
            {
                Check();
                CheckFeature = false;

                Layer lay;

                FindDiamLayer(doc, out lay, diameter);

                if (lay == null || lay.ParentLayerId != GetDiamLayerId(doc))
                {
                    lay = new Layer { Color = color, Name = "dm " + diameter.ToString(), ParentLayerId = GetDiamLayerId(doc) };
                    return doc.Layers.Add(lay);
                }

                return lay.Index;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateNewDiamLayer(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Crea un nuovo layer di tipo text
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="color"></param>
        /// <returns>Un nuovo layer</returns>
        public Layer CreateNewLayer(RhinoDoc doc, Color color, string suffix, string prefix = "dm ")
        {
            // Unlike the diameter variant, the layer named prefix + suffix sits directly under the
            // current top layer, not under Diameter; with the default prefix, suffix "1.5" gives
            // "dm 1.5".
            try
            {
                Check();
                CheckFeature = false;

                Layer lay;

                FindLayer(doc, out lay, suffix, prefix);

                // The given colour is used only when a layer is created; an existing match keeps
                // its colour.
                if (lay == null || lay.ParentLayerId != GetCurrLayerId(doc))
                {
                    lay = new Layer { Color = color, Name = prefix + suffix, ParentLayerId = GetCurrLayerId(doc) };
                    doc.Layers.Add(lay);
                }

                return lay;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateNewLayer(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Crea un nuovo layer di tipo text
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="color"></param>
        /// <returns>Un nuovo layer</returns>
        public int CreateNewLayerIndex(RhinoDoc doc, Color color, string suffix, string prefix = "dm ")
        {
            // Index-returning twin of CreateNewLayer with the same lookup, naming and parent.
            try
            {
                Check();
                CheckFeature = false;

                Layer lay;

                FindLayer(doc, out lay, suffix, prefix);

                if (lay == null || lay.ParentLayerId != GetCurrLayerId(doc))
                {
                    lay = new Layer { Color = color, Name = prefix + suffix, ParentLayerId = GetCurrLayerId(doc) };
                    return doc.Layers.Add(lay);
                }

                return lay.Index;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateNewLayer(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Crea un layer di testo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <returns></returns>
        public List<int> CreateTextLayers(RhinoDoc doc)
        {
            // Adds five hidden black child layers under the Text layer of the current sieve and
            // returns their indexes in the order Diameter, Carats, Description, Price, Category.
            // This Diameter layer is a child of Text, so it is distinct from the Diameter layer
            // that GetDiamLayerId keeps under the top layer.
            try
            {
                Check();
                CheckFeature = false;

                List<int> indexes = new List<int>();

                // Each new layer gets a fresh Guid and IsVisible false; layers that already exist
                // are not changed here, so their visibility stays as it was.
                indexes.Add(doc.Layers.Add(new Layer { Color = Color.Black, Name = "Diameter", ParentLayerId = GetTextLayer(doc).Id, Id = Guid.NewGuid(), IsVisible = false }));
                // A lookup of the Text child named Diameter is appended as the second entry,
                // making six entries at this point.
                indexes.Add(doc.Layers.FirstOrDefault(l => l.Name == "Diameter" && l.ParentLayerId == GetTextLayer(doc).Id).Index);

                indexes.Add(doc.Layers.Add(new Layer { Color = Color.Black, Name = "Carats", ParentLayerId = GetTextLayer(doc).Id, Id = Guid.NewGuid(), IsVisible = false }));

                indexes.Add(doc.Layers.Add(new Layer { Color = Color.Black, Name = "Description", ParentLayerId = GetTextLayer(doc).Id, Id = Guid.NewGuid(), IsVisible = false }));

                indexes.Add(doc.Layers.Add(new Layer { Color = Color.Black, Name = "Price", ParentLayerId = GetTextLayer(doc).Id, Id = Guid.NewGuid(), IsVisible = false }));

                indexes.Add(doc.Layers.Add(new Layer { Color = Color.Black, Name = "Category", ParentLayerId = GetTextLayer(doc).Id, Id = Guid.NewGuid(), IsVisible = false }));

                // Removing the entry at position 1 drops that lookup again and leaves five entries
                // that line up with the names array below.
                indexes.RemoveAt(1);

                string[] names = { "Diameter", "Carats", "Description", "Price", "Category" };
                Guid textLayerId = GetTextLayer(doc).Id;
                // A negative entry is treated as a failed add and replaced by the index of the
                // existing layer with the same name under Text; the Text layer id is read once
                // before the loop.
                for (int i = 0; i < indexes.Count; i++)
                {
                    if (indexes[i] < 0)
                        indexes[i] = doc.Layers.FirstOrDefault(l => l.Name == names[i] && l.ParentLayerId == textLayerId).Index;
                }

                return indexes;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateTextLayers(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Cancella i layer vuoti
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <returns></returns>
        public void DeleteEmptyLayers(RhinoDoc doc, string prefix = "dm ")
        {
            // Deletes every layer in the document, under any parent, that passes the name filter
            // and has no objects on it. Names are tested with StartsWith against prefix ("dm " by
            // default), so "dm 1.5" qualifies and "Text" does not.
            try
            {
                Check();

                foreach (Layer lay in doc.Layers)
                {
                    // A null, empty or whitespace prefix turns the filter off, so every empty
                    // layer becomes a candidate; layers with a null name are considered only in
                    // that case.
                    if ((!string.IsNullOrWhiteSpace(prefix) && lay.Name != null && lay.Name.StartsWith(prefix)) || string.IsNullOrWhiteSpace(prefix))
                    {
                        var objs = doc.Objects.FindByLayer(lay);

                        // A null result and an empty array both count as an empty layer.
                        if (objs == null || objs.Count() == 0)
                            doc.Layers.Delete(lay);

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.DeleteEmptyLayers(): " + ex.Message);
            }
        }

        /// <summary>
        /// Cerca il layer db 
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="lay">Layer trovato</param>
        /// <param name="diameter">Diametro del layer</param>
        /// <returns>True se esiste almeno un layer db</returns>
        public bool FindDiamLayer(RhinoDoc doc, out Layer lay, decimal diameter)
        {
            // Looks for "dm <diameter>" whose parent is either the current top layer or its
            // Diameter layer, returns whether one was found and hands back the first match in
            // table order through lay.
            try
            {
                Check();
                CheckFeature = false;

                string layerName = "dm " + diameter.ToString();

                // GetCurrLayerId and GetDiamLayerId sit inside the predicate, so they run again
                // for each layer whose name matches, and a search can add the current or Diameter
                // layer as a side effect.
                lay = doc.Layers.FirstOrDefault(l => l.Name == layerName && (l.ParentLayerId == GetCurrLayerId(doc) || l.ParentLayerId == GetDiamLayerId(doc)));
                return lay != null;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.FindLayer(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Cerca un layer con suffisso e prefisso
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="lay">Layer trovato</param>
        /// <param name="suffix">Layer suffix</param>
        /// <param name="prefix">Layer prefix and suffix</param>
        /// <returns>True se esiste almeno un layer db</returns>
        public bool FindLayer(RhinoDoc doc, out Layer lay, string suffix, string prefix = "dm ")
        {
            try
            {
                Check();
                CheckFeature = false;

                string layerName = prefix + suffix;

                // Matches prefix + suffix only directly under the current top layer; the prefix is
                // prepended as given, so an empty prefix searches for suffix alone.
                lay = doc.Layers.FirstOrDefault(l => l.Name == layerName && l.ParentLayerId == GetCurrLayerId(doc));
                return lay != null;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.FindLayer(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Recupera l'id del layer corrente
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrLayerId(RhinoDoc doc)
        {
            try
            {
                Check();

                // Returns the id of the layer named CurrLayerName, adding it as a new transparent,
                // collapsed layer with no parent when none is found.
                Layer lay = doc.Layers.FindName(CurrLayerName);

                if (lay == null)
                {
                    // The Guid is assigned before Add, so the id can be returned from the local
                    // object without reading the table back.
                    lay = new Layer() { Name = CurrLayerName, Color = Color.Transparent, Id = Guid.NewGuid(), IsExpanded = false };
                    doc.Layers.Add(lay);
                }

                return lay.Id;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetStoneLayerId(): " + ex.Message);
            }
        }

        /// <summary>
        /// Recupera l'id del layer principale
        /// </summary>
        /// <returns></returns>
        public Guid GetDiamLayerId(RhinoDoc doc)
        {
            try
            {
                Check();

                // The Diameter layer is the first one named "Diameter" whose parent is the current
                // top layer; it is added transparent and collapsed on first use.
                Layer lay = doc.Layers.FirstOrDefault(l => l.Name == "Diameter" && l.ParentLayerId == GetCurrLayerId(doc));

                if (lay == null)
                {
                    lay = new Layer() { Name = "Diameter", Color = Color.Transparent, Id = Guid.NewGuid(), ParentLayerId = GetCurrLayerId(doc), IsExpanded = false};
                    doc.Layers.Add(lay);
                }

                return lay.Id;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetDiamLayerId(): " + ex.Message);
            }
        }

        /// <summary>
        /// Ottiene il layer corrente o ne crea uno nuovo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="row">Riga contente il diametro da procesare</param>
        /// <param name="create">True, i layer verraanno creati se necessario</param>
        /// <returns>Il layer creato</returns>
        public Layer GetLayer(RhinoDoc doc, SieveRow row, bool create = true)
        {
            try
            {
                // row must not be null. With create true this delegates to CreateNewDiamLayer
                // using the row's colour and diameter; with create false it only searches and
                // returns null when nothing matches, so no "dm" layer is added.
                if (row == null)
                    throw new ArgumentNullException("row");

                Check();
                CheckFeature = false;

                if (create)
                {
                    // SieveHelper.FromHex turns the row's stored hex string into the layer colour,
                    // which is used only if the layer is new.
                    return CreateNewDiamLayer(doc, SieveHelper.FromHex(row.HexColor), row.Diameter);
                }
                else
                {
                    Layer ls;

                    // In search mode a match directly under the current top layer is also
                    // returned, although CreateNewDiamLayer would not reuse it.
                    if (FindDiamLayer(doc, out ls, row.Diameter) == true)
                        return ls;
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetCircles(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Ottiene il layer corrente o ne crea uno nuovo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="diam">Diametro da procesare</param>
        /// <param name="layColor">Colore del layer</param>
        /// <param name="create">True, i layer verraanno creati se necessario</param>
        /// <returns>Il layer</returns>
        public Layer GetLayer(RhinoDoc doc, decimal diam, Color layColor, bool create = true)
        {
            try
            {
                // Overload with an explicit diameter and colour; a zero or negative diameter is
                // rejected before Check runs, and the ArgumentOutOfRangeException reaches the
                // caller wrapped in a plain Exception.
                if (diam <= 0)
                    throw new ArgumentOutOfRangeException("diam");

                Check();
                CheckFeature = false;

                if (create)
                {
                    return CreateNewDiamLayer(doc, layColor, diam);
                }
                else
                {
                    Layer ls;

                    if (FindDiamLayer(doc, out ls, diam) == true)
                        return ls;
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetCircles(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Ottiene il layer corrente o ne crea uno nuovo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="diam">Diametro da procesare</param>
        /// <param name="layColor">Colore del layer</param>
        /// <returns>L'indice del layer</returns>
        public int GetLayerIndex(RhinoDoc doc, decimal diam, Color layColor)
        {
            try
            {
                if (diam <= 0)
                    throw new ArgumentOutOfRangeException("diam");

                Check();
                CheckFeature = false;

                // Returns the index of the diameter layer, adding it with layColor if needed; the
                // argument check matches GetLayer.
                return CreateNewDiamLayerIndex(doc, layColor, diam);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetCircles(): " + ex.Message);
            }
        }

        /// <summary>
        /// Ottiene l'indice del del layer corrente o ne crea uno nuovo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="row">Riga contente il diametro da procesare</param>
        /// <returns>L'indice ddel layer</returns>
        public int GetLayerIndex(RhinoDoc doc, SieveRow row)
        {
            try
            {
                if (row == null)
                    throw new ArgumentNullException("row");

                Check();
                CheckFeature = false;

                // Row-based index variant: the colour comes from the row's hex string and the
                // diameter from the row.
                return CreateNewDiamLayerIndex(doc, SieveHelper.FromHex(row.HexColor), row.Diameter);            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetCircles(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Rcupera il numero di pagina da name
        /// </summary>
        /// <param name="pageName">Nome della pagina</param>
        /// <returns>Numero di pagina</returns>
        public int GetPageNumber(string pageName)
        {
            try
            {
                // Takes the number after "Map" and one separator character: "Map_3" gives 3,
                // "Map_-1" gives -1, "Map3" leaves an empty string and gives -1, and a name
                // without "Map" gives -1. A null or empty name throws.
                if (string.IsNullOrEmpty(pageName))
                    throw new ArgumentNullException("pageName");

                Check();

                // Contains looks anywhere in the name, while Remove always cuts the first four
                // characters, so "XMap_3" becomes "_3" and yields -1.
                if (pageName.Contains("Map") == false || pageName.Length <= "Map".Length)
                    return -1;

                int pNum;

                // int.TryParse with default settings allows surrounding whitespace and a leading
                // sign, so "Map_ 7" gives 7.
                if (int.TryParse(pageName.Remove(0, "Map".Length + 1), out pNum))
                    return pNum;
                else
                    return -1;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetPageNumber(): " + ex.Message);
            }
        }

        /// <summary>
        /// Recupera il numero di sieve dal nome del layer corrente
        /// </summary>
        /// <returns>Id dela sieve</returns>
        public int GetSieveNumber()
        {
            try
            {
                Check();

                // Reads the sieve number from the first three characters of CurrLayerName: "012
                // Ring" gives 12, while "12" (too short) or "A12 Ring" gives -1; a blank name also
                // gives -1.
                if (string.IsNullOrWhiteSpace(CurrLayerName))
                    return -1;

                int num;

                if (CurrLayerName.Length >= 3 && int.TryParse(CurrLayerName.Substring(0, 3), out num))
                    return num;
                else
                    return -1;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetSieveNumber(): " + ex.Message);
            }
        }

        /// <summary>
        /// Recupera il numero di sieve da un layer padre
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="layer">Layer della sieve</param>
        /// <returns>Id della sieve</returns>
        public int GetSieveNumber(RhinoDoc doc, Layer layer)
        {
            try
            {
                if (layer == null)
                    throw new ArgumentNullException("layer");

                Check();

                // The number comes from the first three characters of the parent's name, so a
                // top-level layer, or one whose parent is missing or does not start with a number,
                // yields -1. A "dm 1.5" layer has Diameter as parent and so also yields -1.
                if (layer.ParentLayerId == Guid.Empty)
                    return -1;

                Layer lay = doc.Layers.FindId(layer.ParentLayerId);

                int num;

                if (lay != null && lay.Name.Length >= 3 && int.TryParse(lay.Name.Substring(0, 3), out num))
                    return num;
                else
                    return -1;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetSieveNumber(): " + ex.Message);
            }
        }

        /// <summary>
        /// Recupera il layer dei testi, se non esiste lo crea
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <returns>Il layer dei testi</returns>
        public Layer GetTextLayer(RhinoDoc doc)
        {
            try
            {
                Check();

                // Returns the Text layer under the current top layer, adding it in black when
                // missing.
                Layer lay = doc.Layers.FirstOrDefault(l => l.Name == "Text" && l.ParentLayerId == GetCurrLayerId(doc));

                if(lay == null)
                {
                    lay = new Layer() { Name = "Text", Color = Color.Black, Id = Guid.NewGuid(), ParentLayerId = GetCurrLayerId(doc) };
                    doc.Layers.Add(lay);
                }

                return lay;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetTextLayerIndex(): " + ex.Message);
            }
        }

        /// <summary>
        /// Recupera il layer dei testi, se non esiste lo crea
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <returns>L'indice del layer dei testi</returns>
        public int GetTextLayerIndex(RhinoDoc doc)
        {
            try
            {
                Check();

                // Same lookup as GetTextLayer, but returns the table index; for a new layer the
                // index is the value returned by doc.Layers.Add.
                Layer lay = doc.Layers.FirstOrDefault(l => l.Name == "Text" && l.ParentLayerId == GetCurrLayerId(doc));

                if (lay == null)
                {
                    lay = new Layer() { Name = "Text", Color = Color.Black, Id = Guid.NewGuid(), ParentLayerId = GetCurrLayerId(doc) };
                    return doc.Layers.Add(lay);
                }

                return lay.Index;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetTextLayerIndex(): " + ex.Message);
            }
        }

        /// <summary>
        /// Nasconde un layer per nome
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="name">Nome del layer</param>
        public void HideLayerByName(RhinoDoc doc, string name)
        {
            try
            {
                Check();

                // Takes the first layer in table order with exactly this name, whatever its
                // parent, sets it hidden and collapsed, then redraws all views.
                Layer lay = doc.Layers.FirstOrDefault(l => l.Name == name);
                lay.IsVisible = false;
                lay.IsExpanded = false;

                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetTextLayerIndex(): " + ex.Message);
            }
        }

        /// <summary>
        /// Nasconde i layer che hanno il parents specificato
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="id">Id del parent</param>
        /// <returns></returns>
        public void HideLayerByParent(RhinoDoc doc, Guid id)
        {
            try
            {
                Check();

                // Hides and collapses every direct child of the given parent except those named
                // "Map objects" and "Map text", then redraws once after the loop.
                foreach (Layer lay in doc.Layers.Where(l => l.ParentLayerId == id && l.Name != "Map objects" && l.Name != "Map text"))
                {
                    lay.IsVisible = false;
                    lay.IsExpanded = false;
                }

                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.GetTextLayerIndex(): " + ex.Message);
            }
        }

        /// <summary>
        /// Nasconde gli stessi e i testi
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        public void HideLayers(RhinoDoc doc)
        {
            try
            {
                Check();

                // For every layer and every view, sets per-viewport visibility from the layer's
                // sieve number and the view kind. On a "Map" page whose number equals the sieve
                // number, "Map objects" shows only in details titled with "Skin", "Map text" only
                // in "Text" details, and other layers only in "Perspective" details; on pages of
                // other sieves the layer is hidden in every detail.
                foreach (Layer layer in doc.Layers)
                {
                    int sieveNum = GetSieveNumber(doc, layer);

                    foreach (RhinoView v in doc.Views)
                    {
                        if (v is RhinoPageView page && page.PageName.Contains("Map"))
                        {
                            if (GetPageNumber(page.PageName) == sieveNum && layer.Name == "Map objects")
                            {
                                foreach (var view in page.GetDetailViews())
                                {
                                    if (view.DescriptiveTitle.Contains("Skin"))
                                        layer.SetPerViewportVisible(view.Viewport.Id, true);
                                    else
                                        layer.SetPerViewportVisible(view.Viewport.Id, false);
                                }
                            }
                            else if (GetPageNumber(page.PageName) == sieveNum && layer.Name == "Map text")
                            {
                                foreach (var view in page.GetDetailViews())
                                {
                                    if (view.DescriptiveTitle.Contains("Text"))
                                        layer.SetPerViewportVisible(view.Viewport.Id, true);
                                    else
                                        layer.SetPerViewportVisible(view.Viewport.Id, false);

                                }
                            }
                            else if (GetPageNumber(page.PageName) == sieveNum || sieveNum == -1)
                            {
                                // Layers with sieve number -1 reach this branch on every map page
                                // unless an earlier branch took them, so "dm <diameter>" layers,
                                // whose parent is Diameter, show in each page's Perspective
                                // detail.
                                foreach (var view in page.GetDetailViews())
                                {
                                    if (view.DescriptiveTitle.Contains("Perspective"))
                                        layer.SetPerViewportVisible(view.Viewport.Id, true);
                                    else
                                        layer.SetPerViewportVisible(view.Viewport.Id, false);

                                }
                            }
                            else
                            {
                                foreach (var view in page.GetDetailViews())
                                {
                                    layer.SetPerViewportVisible(view.Viewport.Id, false);
                                }
                            }
                        }
                        else
                        {
                            // In views that are not map pages, the two map layers are hidden in
                            // the active viewport and every other layer is shown there, whatever
                            // its sieve.
                            if (layer.Name == "Map objects" || layer.Name == "Map text")
                                layer.SetPerViewportVisible(v.ActiveViewport.Id, false);
                            else
                                layer.SetPerViewportVisible(v.ActiveViewport.Id, true);
                        }
                    }
                    
                }
            }
            catch(Exception ex)
            {
                throw new Exception("SieveHelper.HideLayers(): " + ex.Message);
            }
        }

        /// <summary>
        /// Aggiunge un testo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove il testo verrà spostato e orientato</param>
        /// <param name="diameter">Diametro dello stone</param>
        /// <param name="text">Testo dell' etichetta</param>
        /// <returns>Il testo creato</returns>
        public TextEntity AddText(RhinoDoc doc, Plane plane, decimal diameter, string text = "")
        {
            try
            {
                if (diameter <= 0)
                    throw new ArgumentOutOfRangeException("diameter");

                Check();
                CheckFeature = false;

                // The label origin moves left and up from the plane origin in proportion to the
                // diameter: for 2, x = -(2·√2/3.5) ≈ -0.81 and y = 2·√2/8 ≈ 0.35, with text height
                // 0.6·2/2 = 0.6. Plane is a struct, so moving its origin leaves the caller's plane
                // unchanged.
                Point3d pt = plane.PointAt(-((double)diameter * Math.Sqrt(2) / 3.5), (double)diameter * Math.Sqrt(2) / 8.0);
                plane.Origin = pt;

                // An empty text falls back to the diameter written with decimal.ToString; the
                // label always goes on the Text layer of the current sieve.
                if (!string.IsNullOrEmpty(text))
                    return CreateTextEntity(doc, plane, text, 0.6 * (double)diameter / 2, GetTextLayerIndex(doc));
                else
                    return CreateTextEntity(doc, plane, diameter.ToString(), 0.6 * (double)diameter / 2, GetTextLayerIndex(doc));
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.AddText(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Aggiunge un testo e ne restituisce l'id per manipolazioni future
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove il testo verrà spostato e orientato</param>
        /// <param name="diameter">Diametro dello stone</param>
        /// <param name="text">Testo dell' etichetta</param>
        /// <returns>Il testo creato</returns>
        public Guid AddTextId(RhinoDoc doc, Plane plane, decimal diameter, string text = "", int? layerId = null)
        {
            try
            {
                if (diameter <= 0)
                    throw new ArgumentOutOfRangeException("diameter");

                Check();
                CheckFeature = false;
                
                Point3d pt;
                // Unlike AddText, whitespace-only text counts as blank here and gets the diameter
                // label with AddText's offset. One character: x = -d/4, y = d·√2/4, so d = 2 gives
                // (-0.5, 0.71). Longer text keeps x = -d·√2/3.5 and divides y by length/4: for d =
                // 2, two characters give y ≈ 0.71 and four give y ≈ 0.35.
                if (String.IsNullOrWhiteSpace(text))
                    pt = plane.PointAt(-((double)diameter * Math.Sqrt(2) / 3.5), (double)diameter * Math.Sqrt(2) / 8.0);
                else if (text.Length == 1)
                    pt = plane.PointAt(-((double)diameter / 4), (double)diameter * Math.Sqrt(2) / 4.0);
                else
                    pt = plane.PointAt(-((double)diameter * Math.Sqrt(2) / 3.5), ((double)diameter * Math.Sqrt(2) / 8.0) / (text.Length/4.0));

                plane.Origin = pt;

                // Text height follows the same split: 0.6·d/2 for the diameter label, d/1.5 for
                // one character (1.33 for d = 2), and d/(0.8·length) for longer text (1.25 for two
                // characters, 0.625 for four). A given layerId replaces the Text layer of the
                // current sieve.
                if(String.IsNullOrWhiteSpace(text))
                {
                    if (!layerId.HasValue)
                        return CreateTextEntityId(doc, plane, diameter.ToString(), 0.6 * (double)diameter / 2, GetTextLayerIndex(doc));
                    else
                        return CreateTextEntityId(doc, plane, diameter.ToString(), 0.6 * (double)diameter / 2, layerId.Value);
                }
                else
                {
                    if(text.Length == 1)
                    {
                        if ( !layerId.HasValue)
                            return CreateTextEntityId(doc, plane, text, ((double)diameter / 1.5), GetTextLayerIndex(doc));
                        else
                            return CreateTextEntityId(doc, plane, text, ((double)diameter / 1.5), layerId.Value);
                    }
                    else
                    {
                        if (!layerId.HasValue)
                            return CreateTextEntityId(doc, plane, text, ((double)diameter / (text.Length * 0.8)), GetTextLayerIndex(doc));
                        else
                            return CreateTextEntityId(doc, plane, text, ((double)diameter / (text.Length * 0.8)), layerId.Value);
                    }
                }
                    
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.AddTextId(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;
            }
        }

        /// <summary>
        /// Crea un cerchio
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove il cerchio verrà disegnato</param>
        /// <param name="center">Centro del cerchio</param>
        /// <param name="radius">Raggio del cerchio</param>
        /// <param name="layIndex">Indice del layer di appartenenza</param>
        /// <returns>Il cerchio creato</returns>
        public Circle CreateCircle(RhinoDoc doc, Plane plane, Point3d center, double radius, int layIndex)
        {
            try
            {
                if (radius <= 0)
                    throw new ArgumentOutOfRangeException("radius");

                Check();

                // The circle takes its colour from the layer given by layIndex.
                ObjectAttributes attr = new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromLayer, LayerIndex = layIndex };

                // This Circle constructor builds the circle parallel to plane and centred on
                // center, so center need not lie on the plane.
                Circle circle = new Circle(plane, center, radius);

                doc.Objects.AddCircle(circle, attr);

                // Circle is a struct, so the returned value is a separate copy and changing it
                // does not change the document object.
                return circle;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateCircle(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea una circonferenza
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove la circonferenza verrà disegnata</param>
        /// <param name="center">Centro della circonferenza</param>
        /// <param name="radius">Raggio della circonferenza</param>
        /// <param name="layIndex">Indice del layer di appartenenza</param>
        /// <returns>L'id della circonferenza creata</returns>
        public Guid CreateCircleId(RhinoDoc doc, Plane plane, Point3d center, double radius, int layIndex)
        {
            try
            {
                if (radius <= 0)
                    throw new ArgumentOutOfRangeException("radius");

                Check();

                ObjectAttributes attr = new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromLayer, LayerIndex = layIndex };

                Circle circle = new Circle(plane, center, radius);

                // Returns the id produced by AddCircle instead of the geometry, so the object can
                // be found again in the document.
                return doc.Objects.AddCircle(circle, attr);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateCircleId(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea un punto conteniente del testo
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="center">Punto dove verrà disegnato il TextDOt</param>
        /// <param name="color">Colore del testo</param>
        /// <param name="text">Testo del TextDot</param>
        /// <returns>TextDot creato</returns>
        public TextDot CreateTextDot(RhinoDoc doc, Point3d center, Color color, string text, int? layerId = null)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException("text");

                Check();

                // Unlike circles, dots carry their own colour (ColorFromObject) and go on the
                // given layer or, when layerId is null, on the Text layer of the current sieve.
                ObjectAttributes attr = new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = color };

                if (!layerId.HasValue)
                    attr.LayerIndex = GetTextLayerIndex(doc);
                else
                    attr.LayerIndex = layerId.Value;

                TextDot dot = new TextDot(text, center);

                doc.Objects.AddTextDot(dot, attr);

                return dot;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateTextDot(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea un point dot e ne restituisce l'id per future manipolazioni
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="center">Punto dove verrà disegnato il TextDOt</param>
        /// <param name="color">Colore del testo</param>
        /// <param name="text">Testo del TextDot</param>
        /// <returns>TextDot creato</returns>
        public Guid CreateTextDotId(RhinoDoc doc, Point3d center, Color color, string text, int? layerId = null)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException("text");

                Check();

                ObjectAttributes attr = new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = color };

                if (!layerId.HasValue)
                    attr.LayerIndex = GetTextLayerIndex(doc);
                else
                    attr.LayerIndex = layerId.Value;

                TextDot dot = new TextDot(text, center);

                // Returns the document id of the added dot rather than the TextDot itself.
                return doc.Objects.AddTextDot(dot, attr);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateTextDotId(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea un testo MTT
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove il testò verrà disegnato</param>
        /// <param name="text">Testo del TextEntity</param>
        /// <param name="textHeight">Altezza del testo</param>
        /// <param name="layIndex">Indice del layer di appartenenza</param>
        /// <returns>Il testo creato</returns>
        public TextEntity CreateTextEntity(RhinoDoc doc, Plane plane, string text, double textHeight, int layIndex, bool bold = false)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException("text");
                if (textHeight <= 0)
                    throw new ArgumentOutOfRangeException("textHeight");

                Check();

                // Only the layer is set on the attributes, so colour and the other settings keep
                // their ObjectAttributes defaults; a null or empty text or a non-positive height
                // throws before Check runs.
                ObjectAttributes attr = new ObjectAttributes { LayerIndex = layIndex };

                TextEntity textEnt = new TextEntity
                {
                    Plane = plane,
                    PlainText = text,
                    TextHeight = textHeight,
                    Font = new Rhino.DocObjects.Font("Arial")
                };

                // Bold is applied after construction; CreateMapTable turns it on for the totals
                // line.
                textEnt.SetBold(bold);

                doc.Objects.AddText(textEnt, attr);

                return textEnt;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateTextEntity(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea un testo MTT e restituire il relativo id
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="plane">Piano dove il testò verrà disegnato</param>
        /// <param name="text">Testo del TextEntity</param>
        /// <param name="textHeight">Altezza del testo</param>
        /// <param name="layIndex">Indice del layer di appartenenza</param>
        /// <returns>Il testo creato</returns>
        public Guid CreateTextEntityId(RhinoDoc doc, Plane plane, string text, double textHeight, int layIndex)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException("text");
                if (textHeight <= 0)
                    throw new ArgumentOutOfRangeException("textHeight");

                Check();

                ObjectAttributes attr = new ObjectAttributes { LayerIndex = layIndex };

                TextEntity textEnt = new TextEntity
                {
                    Plane = plane,
                    PlainText = text,
                    TextHeight = textHeight,
                    Font = new Rhino.DocObjects.Font("Arial")
                };

                // Returns the document id of the added text; this variant has no bold option.
                return doc.Objects.AddText(textEnt, attr);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateTextEntityId(): " + ex.Message);
            }
        }

        /// <summary>
        /// Crea la pagina della mappa
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        public void CreateMap(RhinoDoc doc)
        {
            try
            {
                // Creates or reuses the layout page for the current sieve number, makes sure it
                // has Skin, Perspective and Text details, zooms them, applies HideLayers and
                // activates the page.
                Check();
                CheckFeature = false;

                // Redraw is switched off during the work and switched on again before the final
                // redraw and in the finally block.
                doc.Views.RedrawEnabled = false;

                // Page units are set to millimetres before the page is added, so the page size and
                // detail corners below are millimetre values.
                doc.PageUnitSystem = UnitSystem.Millimeters;

                // GetSieveNumber reads the first three characters of CurrLayerName, so "012 Ring"
                // gives page "Map_12" and a name without a leading number gives "Map_-1"; the same
                // name is searched first so a later call reuses the page.
                RhinoPageView pagevw = doc.Views.FirstOrDefault(v => v is RhinoPageView page && page.PageName == "Map_" + GetSieveNumber().ToString()) as RhinoPageView;

                if (pagevw == null)
                    pagevw = doc.Views.AddPageView("Map_" + GetSieveNumber().ToString(), 1189, 841);

                if (pagevw != null)
                {
                    // Detail corners in page millimetres: Skin spans (20, 821) to (793, 20) on the
                    // left, Perspective (800, 821) to (1169, 410) at top right and Text (800, 410)
                    // to (1169, 20) at bottom right, leaving 20 to the page edges and a gap of 7
                    // between the columns.
                    Point2d pt0 = new Point2d(20, 821);
                    Point2d pt1 = new Point2d(800, 821);
                    Point2d pt3 = new Point2d(1169.0, 410);
                    Point2d pt4 = new Point2d(800.0, 410);
                    Point2d pt5 = new Point2d(793, 20);
                    Point2d pt6 = new Point2d(1169.0, 20);

                    var dets = pagevw.GetDetailViews();

                    DetailViewObject skinDetail = null;
                    DetailViewObject perspectiveDetail = null;
                    DetailViewObject textDetail = null;

                    // Existing details are matched by words in their titles, so a page built
                    // earlier keeps its details and only missing ones are added.
                    if (dets != null && dets.Length > 0)
                    {
                        skinDetail = dets.FirstOrDefault(d => d.DescriptiveTitle.Contains("Skin"));
                        perspectiveDetail = dets.FirstOrDefault(d => d.DescriptiveTitle.Contains("Perspective"));
                        textDetail = dets.FirstOrDefault(d => d.DescriptiveTitle.Contains("Text"));
                    }

                    if (skinDetail == null)
                        skinDetail = pagevw.AddDetailView("Skin", pt0, pt5, DefinedViewportProjection.Top);

                    if (perspectiveDetail == null)
                        perspectiveDetail = pagevw.AddDetailView("Perspective", pt1, pt3, DefinedViewportProjection.Perspective);

                    if (textDetail == null)
                        textDetail = pagevw.AddDetailView("Text", pt4, pt6, DefinedViewportProjection.Top);

                    if (skinDetail != null)
                    {
                        skinDetail.Viewport.ZoomExtents();
                        // The Skin and Text details get their projection locked, while the
                        // Perspective detail is left unlocked; CommitChanges stores each change.
                        skinDetail.DetailGeometry.IsProjectionLocked = true;
                        skinDetail.CommitChanges();
                    }

                    if (perspectiveDetail != null)
                    {
                        perspectiveDetail.Viewport.ZoomExtents();
                        perspectiveDetail.CommitChanges();
                    }

                    if (textDetail != null)
                    {
                        textDetail.DetailGeometry.IsProjectionLocked = true;

                        textDetail.Viewport.ZoomExtents();
                        textDetail.CommitChanges();
                    }

                    // Per-detail visibility is set only after the details exist, since HideLayers
                    // walks the details of every map page.
                    HideLayers(doc);

                    doc.Views.ActiveView = pagevw;
                    doc.Views.RedrawEnabled = true;
                    doc.Views.Redraw();
                }

            }
            catch (Exception ex)
            {
                throw new Exception("SieveHelper.CreateMap(): " + ex.Message);
            }
            finally
            {
                CheckFeature = true;

                // Redraw is re-enabled here as well, so an exception does not leave the document
                // views with redraw switched off.
                doc.Views.RedrawEnabled = true;
            }
        }

        /// <summary>
        /// Crea una mappa con tutti i diametri sull'area di lavoro
        /// </summary>
        /// <param name="doc">Documento corrente</param>
        /// <param name="rows">Lista dei risultati della sieve</param>
        /// <param name="layIndex">Layer di appartenenza</param>
        /// <param name="fileName">Nome del file da stampare in mappa</param>
        public void CreateMapTable(RhinoDoc doc, List<SieveTableRow> rows, int layIndex, string fileName)
        {
            // Draws the results table as text in model space at fixed coordinates on layIndex: the
            // title at (-18, 13), headers 3 lower, one line per row 2 apart, a bold totals line
            // and a timestamp. It calls no Check and wraps no errors itself; each CreateTextEntity
            // call still runs Check.
            Point3d origin = new Point3d(-18, 13, 0);
            Plane pl = new Plane(origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));

            // fileName is drawn as given with height 1.6 and must not be null or empty, since
            // CreateTextEntity rejects an empty text.
            CreateTextEntity(doc, pl, fileName, 16d / 10, layIndex);

            pl.OriginY -= 3;

            CreateTextEntity(doc, pl, "Category", 8.0 / 10, layIndex);

            // Header columns are 6 apart at height 0.8: Category at -18, Diameter -12, Description
            // -6, Carats 0, Price 6, Quantity 12.
            pl.OriginX += 6;

            CreateTextEntity(doc, pl, "Diameter", 8d / 10, layIndex);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, "Description", 8d / 10, layIndex);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, "Carats", 8.0 / 10, layIndex);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, "Price", 8.0 / 10 , layIndex);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, "Quantity", 8.0 / 10, layIndex);

            decimal totKt = 0;
            decimal totprice = 0;
            uint totqty = 0;

            // rows must not be null; an empty list draws only the headers, a totals line of zeros
            // and the timestamp.
            foreach (SieveTableRow row in rows)
            {
                pl.OriginY -= 2;
                // Each row resets X to -20 for the colour swatch, then steps by 2 and 6 so its
                // values line up under the headers: index at -18, diameter -12, description -6,
                // carats 0, price 6, quantity 12. The first row sits at Y = 8, the next at 6.
                pl.OriginX = -20;

                // The swatch of radius 0.8, built by HatchHelper.CreateRoundHatch, is centred 0.4
                // below the row's text origin, and the offset is undone at once so the texts keep
                // the row height.
                pl.OriginY -= 0.4;
                var hatch = HatchHelper.CreateRoundHatch(new Circle(pl, 0.8));
                pl.OriginY += 0.4;

                // The swatch uses the row's own colour from its hex string, not the layer colour.
                doc.Objects.Add(hatch, new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = SieveHelper.FromHex(row.Row.HexColor), LayerIndex = layIndex });

                pl.OriginX += 2;

                // The number shown is the row's zero-based position from IndexOf, as in the
                // Category column of CreateStoneTable.
                CreateTextEntity(doc, pl, rows.IndexOf(row).ToString(), 8.0 / 10, layIndex);

                pl.OriginX += 6;

                CreateTextEntity(doc, pl, row.Row.Diameter.ToString(), 8.0 / 10, layIndex);

                pl.OriginX += 6;

                // An empty description draws nothing, but the column still advances, keeping the
                // later columns aligned.
                if (!string.IsNullOrEmpty(row.Row.Description))
                    CreateTextEntity(doc, pl, row.Row.Description, 8.0 / 10, layIndex);

                pl.OriginX += 6;

                CreateTextEntity(doc, pl, row.GetTotKt().ToString(), 8.0 / 10, layIndex);

                pl.OriginX += 6;

                CreateTextEntity(doc, pl, row.GetTotPrice().ToString(), 8.0 / 10, layIndex);

                pl.OriginX += 6;

                CreateTextEntity(doc, pl, row.Quantity.ToString(), 8.0 / 10, layIndex);

                // The totals sum the same GetTotKt, GetTotPrice and Quantity values that were
                // printed on each line.
                totKt += row.GetTotKt();
                totprice += row.GetTotPrice();
                totqty += row.Quantity;
            }

            // The totals line sits 2 below the last row, so with two rows it is at Y = 4.
            pl.OriginY -= 2;
            pl.OriginX = -21;

            // "Tot" goes at -21, left of the swatches, and the three sums at 0, 6 and 12 under
            // Carats, Price and Quantity, all in bold.
            CreateTextEntity(doc, pl, "Tot", 8.0 / 10, layIndex, true);

            pl.OriginX = 0;

            CreateTextEntity(doc, pl, totKt.ToString(), 8.0 / 10, layIndex, true);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, totprice.ToString(), 8.0 / 10, layIndex, true);

            pl.OriginX += 6;

            CreateTextEntity(doc, pl, totqty.ToString(), 8.0 / 10, layIndex, true);

            pl.OriginY -= 3;

            pl.OriginX = -18;

            // A timestamp in the current culture's default format is placed 3 below the totals at
            // X = -18 with height 1.0.
            CreateTextEntity(doc, pl, DateTime.Now.ToString(), 1.0, layIndex);
        }
    }
}

/*
 * Tests the sieve panel (ctrSieveBase) and the language form (S3dFrmLanguage) against the active
 * Rhino document. The sieve tests load a sieve from a temporary file and fill a SieveTable with
 * stones drawn by Stones. They then check the grid, the totals labels and the exported workbook.
 * The language tests write translation files with Lang, open LangPanel instances one after
 * another, and check that texts, the chosen language and control values carry from one form to the
 * next. The constructor points TranslatorSession at this plug-in with an empty string table, and
 * Dispose removes the temporary and generated .lang files. Dialogs are driven through TestHost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MitaRex.GUI;
using MitaRex.Helpers;
using MitaRex.StoneSetting.Sieve;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using S3D_Sieve;
using Xunit;

namespace MitaRex.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the constructor and
    /// Dispose bracket every test.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Expected both as the English plugin_restart caption and as the message shown when the
        /// language changes under English.
        /// </summary>
        private const string Restart = "Restart the Plugin to apply the new language.";
        /// <summary>
        /// Two sieve-file lines of five quoted, semicolon-separated fields: diameter, carats,
        /// description, colour as a signed ARGB integer, and price. The export test expects -65536
        /// to come out as FF0000.
        /// </summary>
        private static readonly string[] Ring = { "\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"1.5\";\"0.015\";\"Brilliant\";\"-16711936\";\"20\"" };
        /// <summary>
        /// Shared by every test here, with the layer name "011 Panel" under which the stone layers
        /// are made.
        /// </summary>
        private readonly SieveFunctions functions;
        /// <summary>
        /// Every path handed out by Temp, including paths that are never written, so Dispose can
        /// delete them.
        /// </summary>
        private readonly List<string> files = new List<string>();
        /// <summary>
        /// Its Name prefixes the .lang files that Dispose deletes and that the last test reads
        /// back.
        /// </summary>
        private readonly PlugIn plugIn = new MitaRexExample.ExamplePlugIn();
        private readonly string dataFolder;
        /// <summary>
        /// Folder of the assembly; translation files put here are the sources the language form
        /// copies into dataFolder when they are newer.
        /// </summary>
        private readonly string here = TranslatorSession.CurrentAssemblyLocation;

        public PanelTests()
        {
            NorvirenBase.Init52();
            functions = new SieveFunctions(NorvirenFeatures.RhinoDiamondR7) { CurrLayerName = "011 Panel" };
            TranslatorSession.CurrentPlugin = plugIn;
            // TranslatorSession is static, so the string table is replaced here to keep strings
            // added by one test (AddString) out of the next.
            TranslatorSession.Language = new Dictionary<string, string>();
            dataFolder = TranslatorSession._DATA_PATH;
            // Clears .lang files left by an earlier run before the data folder is recreated;
            // Dispose may have deleted the folder if it was empty.
            Dispose();
            Directory.CreateDirectory(dataFolder);
        }

        /// <summary>Removes the files the tests made.</summary>
        public void Dispose()
        {
            // File.Delete does not throw for a missing file, which matters for Temp paths that a
            // test never wrote, such as the refused export.
            files.ForEach(File.Delete);
            // Checks the assembly folder, the data folder and its parent, skipping any that do not
            // exist.
            foreach (string dir in new[] { here, dataFolder, Path.GetDirectoryName(dataFolder) }.Where(Directory.Exists))
            {
                // Only files named after the plug-in with a .lang extension are removed; other
                // files in these folders stay.
                Directory.GetFiles(dir, plugIn.Name + "-*.lang").ToList().ForEach(File.Delete);
                // The data folder is listed before its parent, so once it is deleted the parent
                // can be found empty and deleted as well; the assembly folder is never removed.
                if (dir != here && !Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    Directory.Delete(dir);
                }
            }
        }

        /// <summary>
        /// Builds a unique temp path of a GUID followed by name, so "Gold.sieve" gives
        /// "&lt;guid&gt;Gold.sieve". With no lines, the file is left for the code under test to
        /// create.
        /// </summary>
        private string Temp(string name, params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            files.Add(path);
            if (lines.Length > 0)
            {
                File.WriteAllLines(path, lines);
            }
            return path;
        }

        /// <summary>A table of stones (circle, hatch and dot in the document), so many per sieve row.</summary>
        private SieveTable Stones(params (SieveRow row, int count)[] rows)
        {
            // Stones go along the X axis, 3 units apart, in the order given across all rows, each
            // with radius half its row's diameter. For example, (1.0, 2) and (1.5, 1) give centres
            // at x = 0, 3 and 6.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            var table = new SieveTable(functions);
            double x = 0;
            foreach ((SieveRow row, int count) in rows)
            {
                Color color = SieveHelper.FromHex(row.HexColor);
                // One layer per row, chosen from the row's diameter and colour; the circle, hatch
                // and dot of each stone are all put on it.
                int layer = functions.GetLayerIndex(doc, row.Diameter, color);
                for (int i = 0; i < count; i++, x += 3)
                {
                    Circle circle = new Circle(Plane.WorldXY, new Point3d(x, 0, 0), (double)row.Diameter / 2);
                    table.Add(row, functions.CreateCircleId(doc, Plane.WorldXY, circle.Center, circle.Radius, layer), HatchHelper.FillCircle(doc, circle, layer), functions.CreateTextDotId(doc, circle.Center, color, row.Diameter.ToString(), layer));
                }
            }
            return table;
        }

        private static string[] Grid(Control panel, int row)
        {
            // Single throws unless the panel holds exactly one grid. Convert.ToString turns a null
            // cell value into an empty string.
            return panel.Controls.OfType<DataGridView>().Single().Rows[row].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray();
        }

        /// <summary>A translation file of the plug-in: language, then names and texts.</summary>
        private string Lang(string folder, string shortName, string name, params string[] captions)
        {
            // Captions are read as name/text pairs, so eight captions give four TranslateControl
            // entries; an odd last caption is dropped by the integer division.
            string sentences = string.Concat(Enumerable.Range(0, captions.Length / 2).Select(i => $"<TranslateControl Name=\"{captions[2 * i]}\"><Text>{captions[2 * i + 1]}</Text></TranslateControl>"));
            string path = Path.Combine(folder, TranslatorSession.GetFileName(shortName));
            // The element name Sencences matches the Sencences property that the last test reads
            // from a loaded Translator.
            File.WriteAllText(path, $"<?xml version=\"1.0\" encoding=\"utf-8\"?><Translator><LangShort>{shortName}</LangShort><LangName>{name}</LangName><Sencences>{sentences}</Sencences></Translator>");
            return path;
        }

        private void EnglishAndItalian()
        {
            // "LangPanel.checkBox1" addresses a control by form name and control name.
            // "comboBox1.0" and "comboBox1.1" address the items of comboBox1 by index, as the
            // tests show by the translated check box text and shape items.
            Lang(here, "EN", "English", "LangPanel.checkBox1", "Remember", "comboBox1.0", "Round", "comboBox1.1", "Oval", "plugin_restart", Restart);
            Lang(here, "IT", "Italiano", "LangPanel.checkBox1", "Ricorda", "comboBox1.0", "Tondo", "comboBox1.1", "Ovale", "plugin_restart", "Riavvia il plug-in.");
        }

        /// <summary>
        /// Subclass that reaches the panel's protected grid, its begin-edit handler and CurrDiam.
        /// </summary>
        private class EditPanel : ctrSieveBase
        {
            public EditPanel(SieveCollection sieve, SieveTable table) : base(sieve, table)
            {
            }

            public decimal Edit(int column, int row)
            {
                // Simulates the start of an edit in the given cell and returns the diameter the
                // panel noted for it.
                dataGridView1_CellBeginEdit(dataGridView1, new DataGridViewCellCancelEventArgs(column, row));
                return CurrDiam;
            }
        }

        /// <summary>
        /// The tests use the public fields right after construction, so SetComboBoxList has run by
        /// then.
        /// </summary>
        private class LangPanel : S3dFrmLanguage
        {
            public ComboBox Languages;
            public ComboBox Shapes;
            public ComboBox Cuts;
            public ListBox Sizes;
            public TextBox Box;
            public CheckBox Check;
            public NumericUpDown Number;

            public LangPanel(PlugIn plugIn) : base(plugIn)
            {
            }

            protected override void SetComboBoxList()
            {
                // Set so that the key "LangPanel.checkBox1" in the translation files matches this
                // form.
                Name = "LangPanel";
                // Handed to the base as TranslationsList, which it fills with the language names
                // found.
                TranslationsList = Languages = new ComboBox { Name = "cmbLanguage", DropDownStyle = ComboBoxStyle.DropDownList };
                Shapes = new ComboBox { Name = "comboBox1", DropDownStyle = ComboBoxStyle.DropDownList };
                Shapes.Items.AddRange(new object[] { "Round", "Oval" });
                // The Italian file has no entries for comboBox2 or listBox1; the tests expect
                // their items to stay as written here.
                Cuts = new ComboBox { Name = "comboBox2" };
                Cuts.Items.Add("brilliant");
                Sizes = new ListBox { Name = "listBox1" };
                Sizes.Items.Add("small");
                Box = new TextBox { Name = "textBox1" };
                Check = new CheckBox { Name = "checkBox1", Text = "checkBox1" };
                Number = new NumericUpDown { Name = "numericUpDown1", DecimalPlaces = 1 };
                Controls.AddRange(new Control[] { Languages, Shapes, Cuts, Sizes, Box, Check, Number, new Label { Name = "label1" } });
            }

            public void Close()
            {
                // Removing textBox1 from the controls is what the tests use to make the form store
                // its values; the next LangPanel shows them again.
                Controls.RemoveByKey("textBox1");
            }

            /// <summary>
            /// Sorted so that the assertions do not depend on the order in which the form lists the
            /// languages.
            /// </summary>
            public string[] Listed => Languages.Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SievePanelShowsTheStoneTableAndExportsIt()
        {
            SieveCollection sieve = functions.LoadSieveFile(Temp(".sieve", Ring));
            var panel = new ctrSieveBase(sieve, Stones((sieve[1.0m], 2), (sieve[1.5m], 1)));

            Assert.Equal(new[] { "Category", "Diameter", "Pt", "Carats", "Price", "Tot price", "Description", "Quantity" }, panel.Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            // Pt is the per-stone carats times 100 (0.005 → 0.5). Carats 0.010 and Tot price 20
            // are twice the row's 0.005 and 10 for its two stones.
            Assert.Equal(new[] { "0", "1.0", "0.5", "0.010", "10", "20", "Round", "2" }, Grid(panel, 0));
            Assert.Equal(new[] { "1", "1.5", "1.5", "0.015", "20", "20", "Brilliant", "1" }, Grid(panel, 1));
            // Totals: 0.010 + 0.015 = 0.025 ct, 20 + 20 = 40 in price, 2 + 1 = 3 stones.
            Assert.Equal(new[] { "0.025", "40", "3" }, new[] { "labelTotKtNum", "labelTotPriceNum", "labelTotQtyNum" }.Select(n => panel.Controls.Find(n, true)[0].Text));

            string path = Temp(".xls");
            // The path is given to TestHost before Export, and the workbook is then read back from
            // it below.
            TestHost.Type(path);
            panel.Export();

            // Opened with XSSFWorkbook, so the file Export writes is read as an OOXML workbook
            // whatever the extension.
            ISheet sheet = new XSSFWorkbook(path).GetSheetAt(0);
            Func<int, string[]> row = r => sheet.GetRow(r).Cells.Select(c => c.ToString()).ToArray();
            // The first sheet row carries the sieve name the panel reports, here "Sieve_default".
            Assert.Equal(new[] { "Sieve", "Sieve_default" }, row(0));
            Assert.Equal(new[] { "Category", "Diameter", "Pt", "Carats", "Price", "Tot price", "Description", "Quantity", "Color" }, row(1));
            // The cells hold numbers, so 1.0 and 0.010 read back as "1" and "0.01". A Color column
            // the grid lacks is added, with the row's colour in hex.
            Assert.Equal(new[] { "0", "1", "0.5", "0.01", "10", "20", "Round", "2", "FF0000" }, row(2));
            Assert.Equal(new[] { "1", "1.5", "1.5", "0.015", "20", "20", "Brilliant", "1", "00FF00" }, row(3));
            // The colour cell is also filled with that colour: 00FF00 becomes the RGB bytes 0,
            // 255, 0.
            Assert.Equal(new byte[] { 0, 255, 0 }, ((XSSFCellStyle)sheet.GetRow(3).GetCell(8).CellStyle).FillForegroundXSSFColor.RGB);
            Assert.Equal(new[] { "0.025", "40", "3" }, row(4));
        }

        [Fact]
        public void ExportRefusesAnEmptyTable()
        {
            SieveCollection sieve = functions.LoadSieveFile(Temp(".sieve", Ring));
            string path = Temp(".xls");

            TestHost.Type(path);
            // Modal returns the message texts shown while Export ran; an empty table yields one
            // message.
            Assert.Equal(new[] { "The table is empty" }, TestHost.Modal(new ctrSieveBase(sieve, new SieveTable(functions)).Export));

            // After refusing, Export leaves no file at the chosen path.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void EditingADiameterCellSetsTheRowsSieveDiameter()
        {
            SieveCollection sieve = functions.LoadSieveFile(Temp(".sieve", Ring));
            var panel = new EditPanel(sieve, Stones((sieve[1.0m], 1), (sieve[1.5m], 2)));

            // Column 1 of row 1 is a 1.5 stone. Column 0 is not the diameter, so the next call
            // leaves 1.5 in place, and column 1 of row 0 gives 1.0.
            Assert.Equal(1.5m, panel.Edit(1, 1));
            Assert.Equal(1.5m, panel.Edit(0, 0));
            Assert.Equal(1.0m, panel.Edit(1, 0));
        }

        [Fact]
        public void LoadSieveMovesTheTableToTheChosenSieve()
        {
            SieveCollection sieve = functions.LoadSieveFile(Temp(".sieve", Ring));
            var panel = new ctrSieveBase(sieve, Stones((sieve[1.0m], 2), (sieve[1.5m], 1)));
            // The second row is 1.4, below the table's 1.5 stones, so those stones are expected to
            // move to it.
            string gold = Temp("Gold.sieve", "\"1.0\";\"0.006\";\"Round\";\"-65536\";\"50\"", "\"1.4\";\"0.012\";\"Oval\";\"-16776961\";\"30\"");

            // Cancelling the dialog leaves the panel on its current sieve.
            TestHost.Modal(panel.LoadSieve, dialog => dialog.CancelButton.PerformClick());
            Assert.Equal("Sieve_default", panel.GetSieveFileName());
            TestHost.Modal(panel.LoadSieve, dialog =>
            {
                // The editable combo (DropDown style) takes the path of the new sieve file.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = gold;
                dialog.AcceptButton.PerformClick();
            });

            Assert.Equal(Path.GetFileNameWithoutExtension(gold), panel.GetSieveFileName());
            // Under the new sieve, Pt becomes 0.6, carats 2 × 0.006 = 0.012 and total price 2 × 50
            // = 100.
            Assert.Equal(new[] { "0", "1.0", "0.6", "0.012", "50", "100", "Round", "2" }, Grid(panel, 0));
            // The 1.5 stone now sits in the 1.4 row at price 30, so the total price is 100 + 30 =
            // 130.
            Assert.Equal(new[] { "1", "1.4", "1.2", "0.012", "30", "30", "Oval", "1" }, Grid(panel, 1));
            Assert.Equal("130", panel.Controls.Find("labelTotPriceNum", true)[0].Text);
        }

        [Fact]
        public void TranslatedPanelRestoresTheValuesItSavedWhenItsControlsWereRemoved()
        {
            EnglishAndItalian();
            var first = new LangPanel(plugIn);
            // The English file's captions are already applied when the constructor returns.
            Assert.Equal("Remember", first.Check.Text);
            Assert.Equal(new[] { "Round", "Oval" }, first.Shapes.Items.Cast<string>());
            first.Box.Text = "Anello";
            first.Check.Checked = true;
            first.Number.Value = 2.5m;
            first.Shapes.SelectedIndex = 1;
            // Stores the edited values before the second form is opened.
            first.Close();

            var panel = new LangPanel(plugIn);

            Assert.Equal(new[] { "English", "Italiano" }, panel.Listed);
            Assert.Equal("Anello", panel.Box.Text);
            Assert.True(panel.Check.Checked);
            Assert.Equal(2.5m, panel.Number.Value);
            Assert.Equal(1, panel.Shapes.SelectedIndex);
            // The check box keeps its translated text after its saved state is put back.
            Assert.Equal("Remember", panel.Check.Text);
        }

        [Fact]
        public void ChoosingAnotherLanguageAsksForARestartAndTheNextPanelUsesIt()
        {
            EnglishAndItalian();
            var first = new LangPanel(plugIn);

            // Choosing Italian shows the restart message in the language still in use, English.
            Assert.Equal(new[] { Restart }, TestHost.Modal(() => first.Languages.Text = "Italiano"));
            first.Close();

            var panel = new LangPanel(plugIn);
            // The language chosen in the first form is the one the next form starts with.
            Assert.Equal("Italiano", panel.Languages.Text);
            Assert.Equal("Ricorda", panel.Check.Text);
            // Items with no entry in the Italian file keep their original text.
            Assert.Equal(new[] { "brilliant", "small" }, panel.Cuts.Items.Cast<string>().Concat(panel.Sizes.Items.Cast<string>()));
            panel.Shapes.SelectedIndex = 1;
            panel.Close();
            var again = new LangPanel(plugIn);
            // The saved index 1 is restored and shown through the Italian item text "Ovale".
            Assert.Equal("Ovale", again.Shapes.Text);
            // Switching back shows the restart message in Italian, the language now in use.
            Assert.Equal(new[] { "Riavvia il plug-in." }, TestHost.Modal(() => again.Languages.Text = "English"));
        }

        [Fact]
        public void LangFilesAreCopiedIntoTheDataFolderOnlyWhenNewer()
        {
            string source = Lang(here, "IT", "Italiano");
            string copy = Lang(dataFolder, "IT", "Italiano nuovo");
            // The source in the assembly folder is made an hour older, so the data-folder copy is
            // newer and stays as it is.
            File.SetLastWriteTime(source, DateTime.Now.AddHours(-1));

            Assert.Equal(new[] { "Italiano nuovo" }, new LangPanel(plugIn).Listed);
            // Now the copy is two hours old and the source is newer, so the form copies the source
            // over it and lists "Italiano".
            File.SetLastWriteTime(copy, DateTime.Now.AddHours(-2));
            Assert.Equal(new[] { "Italiano" }, new LangPanel(plugIn).Listed);
        }

        [Fact]
        public void WithNoTranslationTheEnglishFileIsWrittenFromTheRegisteredStringsAndListed()
        {
            TranslatorSession.AddString("greeting", "Hello");
            var panel = new LangPanel(plugIn);
            // With no .lang files, nothing is listed until the control is created.
            Assert.Empty(panel.Listed);

            // Creating the control is what writes the English file from the registered strings and
            // adds it to the list.
            panel.CreateControl();

            Translator english = TranslatorSession.GetTranslator(Path.Combine(dataFolder, plugIn.Name + "-EN.lang"));
            // The file holds the string added above plus the plugin_restart entry with the English
            // restart text, compared in sorted order.
            Assert.Equal(new[] { "greeting=Hello", "plugin_restart=" + Restart }, english.Sencences.Select(c => c.Name + "=" + c.Text).OrderBy(t => t));
            Assert.Equal(new[] { "English" }, panel.Listed);
            Assert.Equal("English", panel.Languages.Text);
        }
    }
}

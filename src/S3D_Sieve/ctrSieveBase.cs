/*
 * Shows a SieveTable in a read-only grid with total carats, price and quantity, lets a .sieve file
 * reclassify the table, and exports the table to an Excel workbook through Syncfusion XlsIO.
 * Setting Table refreshes the grid. Helper comes from the table, so loading a sieve needs a table
 * first. The load, export and debug buttons start hidden, so a host calls LoadSieve and Export
 * directly. Errors in each action are caught and shown in a message dialog rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Rhino.UI;
using Rhino;
using MitaRex;
using MitaRex.StoneSetting.Sieve;

namespace S3D_Sieve
{
	public class ctrSieveBase : MitaRex.GUI.NorvirenUserControl
    {
        #region Vars
        SieveTable _Table;
        #endregion

        #region Ctor
        public ctrSieveBase()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The clone made here is cloned again by the setter, since _Table is still null, so the
        /// caller's table is never the one shown.
        /// </summary>
        public ctrSieveBase(SieveCollection sieve, SieveTable table)
        {
            InitializeComponent();

            this.Sieve = sieve;
            this.Table = table?.Clone();
        }
        #endregion

        #region Properties
        public SieveCollection Sieve { get; set; }
        public SieveTable Table
        {
            get { return _Table; }
            // While _Table is null, the incoming value is cloned. Once a table is held, later
            // values are stored by reference, so edits to them reach the caller's object. Every
            // set, including null, triggers RefreshTable.
            set 
            {
                if (_Table == null)
                    _Table = value?.Clone();
                else
                    _Table = value;
                     
                RefreshTable();
            }
        }
        public SieveFunctions Helper
        {
            // Null whenever there is no table.
            get { return this.Table?.Helper;   }
        }
        /// <summary>
        /// Holds the diameter of the sieve row for the cell last opened for editing in column 1.
        /// </summary>
        protected decimal CurrDiam { get; set; }
        #endregion

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            LoadSieve();
        }

        #region Events
        public event EventHandler<DataGridViewCellEventArgs> CellValueChanged;
        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Re-raised with this control, not the grid, as the sender.
            CellValueChanged?.Invoke(this, e);
        }

        public event EventHandler DataSourceChanged;
        private void dataGridView1_DataSourceChanged(object sender, EventArgs e)
        {
            DataSourceChanged?.Invoke(this, EventArgs.Empty);

            // Odd columns (1, 3, 5, …) get a light gray background each time the data source
            // changes.
            for (int i = 0; i < this.dataGridView1.ColumnCount; i++)
            {
                if (i % 2 == 1)
                    this.dataGridView1.Columns[i].DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            }
        }
        protected void dataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            try
            {
                // Column 1 holds the diameter. The cast throws unless the cell holds a boxed
                // decimal, and that error is shown rather than cancelling the edit. CurrDiam then
                // receives the Diameter of the row that Sieve returns for that value.
                if (e.ColumnIndex == 1)
                {
                    decimal diameter = (decimal)this.dataGridView1.Rows[e.RowIndex].Cells[1].Value;
                    SieveRow row = this.Sieve.Sieve(diameter);
                    CurrDiam = row.Diameter;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("BeginEdit: " + ex.Message, "Error", MessageBoxButtons.OK);
            }
        }
        #endregion


        #region Public
        private void buttonExport_Click(object sender, EventArgs e)
        {
            Export();
        }
        private void buttonDebug_Click(object sender, EventArgs e)
        {
        }

        public void RefreshTable()
        {
            try
            {
                // With no table or helper, the grid and totals are left as they were.
                if (this.Table != null && this.Helper != null)
                {
                    dataGridView1.DataSource = Helper.CreateStoneTable(this.Table);

                    labelTotKtNum.Text = this.Table.GetTotKt().ToString();
                    labelTotPriceNum.Text = this.Table.GetTotPrice().ToString();
                    labelTotQtyNum.Text = this.Table.GetTotQty().ToString();
                }
            }
            catch (Exception ex)
            {
            	Dialogs.ShowMessage("RefreshTable(): " + ex.Message, "Error", ShowMessageButton.OK, ShowMessageIcon.Error);
            }
        }

        public void LoadSieve()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    Title = S3D.Translations.Lib.Resources.Translation.Import,
                    DefaultExt = "sieve",
                    RestoreDirectory = true,
                    Filter = "Sieve Files (*.sieve)|*.sieve",
                };

                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The label is updated before loading, so a failed load still shows the new
                    // name. GetSieveFileName later reads this label for the export header.
                    label1.Text = Path.GetFileName(openFileDialog.FileName);

                    // Helper comes from Table, so with no table this throws and the error is
                    // shown. Otherwise the table is reclassified against the new sieve and
                    // redisplayed.
                    this.Sieve = this.Helper.LoadSieveFile(openFileDialog.FileName);

                    if (this.Table != null)
                    {
                        this.Table.UpdateTable(this.Sieve);
                        RefreshTable();
                    }
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowMessage("LoadSieve(): " + e.Message, "Error", ShowMessageButton.OK, ShowMessageIcon.Error);
            }
        }

        public void Export()
        {
            try
            {
                // Row 1 holds the sieve name, row 2 the headers, and each table row follows from
                // row 3, then a totals row in D, F and H. With 2 table rows, the data sits in rows
                // 3 and 4 and the totals in row 5.
                if (this.Table == null || this.Table.Rows == null || this.Table.Rows.Count == 0)
                    MessageBox.Show("The table is empty", "Warning", MessageBoxButtons.OK);
                else
                {
                    // An unsaved document has no path, so the dialog opens without a start folder.
                    var activeDocPath = RhinoDoc.ActiveDoc.Path;

                    Rhino.UI.SaveFileDialog saveFile = new Rhino.UI.SaveFileDialog()
                    {
                        Title = S3D.Translations.Lib.Resources.Translation.Save_as,
                        DefaultExt = ".xls",
                        Filter = "Excel Files |*.xls;*.xlsx",
                        InitialDirectory = activeDocPath != null ? Path.GetDirectoryName(activeDocPath) : null,
                    };

                    // Nothing is written if the dialog is cancelled.
                    if (saveFile.ShowSaveDialog())
                    {
                        using (Syncfusion.XlsIO.ExcelEngine excelEngine = new Syncfusion.XlsIO.ExcelEngine())
                        {
                            //Instantiate the spreadsheet creation engine.
                            Syncfusion.XlsIO.IApplication application = excelEngine.Excel;

                            application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2007;

                            //A new workbook is created.[Equivalent to creating a new workbook in MS Excel]
                            //The new workbook will have 1 worksheets
                            Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Create(1);

                            //The first worksheet object in the worksheets collection is accessed.
                            Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[0];

                            Int32 rowIndex = 1;

                            worksheet["A" + rowIndex]   .Text   = "Sieve";
                            worksheet["B" + rowIndex]   .Text   = this.GetSieveFileName();
                            

                            rowIndex++;
                            worksheet["A" + rowIndex]   .Text   = "Category";
                            worksheet["B" + rowIndex]   .Text   = "Diameter";
                            worksheet["C" + rowIndex]   .Text   = "Pt";
                            worksheet["D" + rowIndex]   .Text   = "Carats";
                            worksheet["E" + rowIndex]   .Text   = "Price";
                            worksheet["F" + rowIndex]   .Text   = "Tot price";
                            worksheet["G" + rowIndex]   .Text   = "Description";
                            worksheet["H" + rowIndex]   .Text   = "Quantity";
                            worksheet["I" + rowIndex]   .Text   = "Color";

                            rowIndex++;
                            for (int i = 0; i < this.Table.Rows.Count; i++)
                            {
                                // Column A receives the zero-based loop index. Column C multiplies
                                // Carats by 100 and rounds to two places, so 0.0125 becomes 1.25.
                                worksheet["A" + rowIndex]   .Number = i;
                                worksheet["B" + rowIndex]   .Number = (double)this.Table.Rows[i].Row.Diameter;
                                worksheet["C" + rowIndex]   .Number = (double)Math.Round(this.Table.Rows[i].Row.Carats * 100, 2);
                                worksheet["D" + rowIndex]   .Number = (double)this.Table.Rows[i].GetTotKt();
                                worksheet["E" + rowIndex]   .Number = (double)this.Table.Rows[i].Row.Price;
                                worksheet["F" + rowIndex]   .Number = (double)this.Table.Rows[i].GetTotPrice();
                                worksheet["G" + rowIndex]   .Text   = this.Table.Rows[i].Row.Description;
                                worksheet["H" + rowIndex]   .Number = this.Table.Rows[i].Quantity;

                                worksheet["I" + rowIndex].CellStyle.Color = SieveHelper.FromHex(this.Table.Rows[i].Row.HexColor);
                                worksheet["I" + rowIndex]   .Text   = this.Table.Rows[i].Row.HexColor;

                                rowIndex++;
                            }

                            worksheet["D" + rowIndex]   .Number = (double)this.Table.GetTotKt();
                            worksheet["F" + rowIndex]   .Number = (double)this.Table.GetTotPrice();
                            worksheet["H" + rowIndex]   .Number = (double)this.Table.GetTotQty();

                            worksheet.AutofitColumn(1);
                            worksheet.AutofitColumn(2);
                            worksheet.AutofitColumn(3);
                            worksheet.AutofitColumn(4);
                            worksheet.AutofitColumn(5);
                            worksheet.AutofitColumn(6);

                            // The workbook is written before the using block disposes the engine.
                            workbook.SaveAs(saveFile.FileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Dialogs.ShowMessage("Export(): " + e.Message, "Error", ShowMessageButton.OK, ShowMessageIcon.Error);
            }
        }

        public string GetSieveFileName()
        {
            try
            {
                // Strips the extension from the label text, so Sieve_default.sieve gives
                // Sieve_default. Blank text gives an empty string.
                return string.IsNullOrWhiteSpace(label1.Text) ? string.Empty : Path.GetFileNameWithoutExtension(label1.Text);

            }
            catch (Exception e)
            {
                Dialogs.ShowMessage("GetSieveFileName(): " + e.Message, "Error", ShowMessageButton.OK, ShowMessageIcon.Error);
                return string.Empty;
            }
        }
        #endregion

        #region Designer
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Button buttonLoad;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.DataGridView dataGridView1;
        protected System.Windows.Forms.Button buttonExport;
        protected System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.Label labelTotQtyNum;
        protected System.Windows.Forms.Label labelTotQty;
        protected System.Windows.Forms.Label labelTotPriceNum;
        protected System.Windows.Forms.Label labelTotPrice;
        protected System.Windows.Forms.Label labelTotKtNum;
        protected System.Windows.Forms.Label labelTotKt;
        protected System.Windows.Forms.Button buttonDebug;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls docked to Top stack in reverse order of Controls.Add. So buttonLoad, added
        /// last, sits at the top, followed by the grid, the totals panel, the file label, Export
        /// and Debug, as the Location values show.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonLoad = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.buttonExport = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelTotQtyNum = new System.Windows.Forms.Label();
            this.labelTotQty = new System.Windows.Forms.Label();
            this.labelTotPriceNum = new System.Windows.Forms.Label();
            this.labelTotPrice = new System.Windows.Forms.Label();
            this.labelTotKtNum = new System.Windows.Forms.Label();
            this.labelTotKt = new System.Windows.Forms.Label();
            this.buttonDebug = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonLoad
            // 
            this.buttonLoad.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonLoad.Location = new System.Drawing.Point(0, 0);
            this.buttonLoad.MaximumSize = new System.Drawing.Size(70, 25);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(70, 25);
            this.buttonLoad.TabIndex = 0;
            this.buttonLoad.Text = "Load sieve";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Visible = false;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.SystemColors.Control;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(0, 277);
            this.label1.MinimumSize = new System.Drawing.Size(25, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Sieve_default.sieve";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Top;
            this.dataGridView1.GridColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.Location = new System.Drawing.Point(0, 25);
            this.dataGridView1.MinimumSize = new System.Drawing.Size(400, 0);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(440, 227);
            this.dataGridView1.TabIndex = 3;
            this.dataGridView1.DataSourceChanged += new System.EventHandler(this.dataGridView1_DataSourceChanged);
            this.dataGridView1.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView1_CellBeginEdit);
            this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            // 
            // buttonExport
            // 
            this.buttonExport.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonExport.Location = new System.Drawing.Point(0, 292);
            this.buttonExport.MaximumSize = new System.Drawing.Size(120, 25);
            this.buttonExport.MinimumSize = new System.Drawing.Size(0, 25);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(120, 25);
            this.buttonExport.TabIndex = 4;
            this.buttonExport.Text = "Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Visible = false;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelTotQtyNum);
            this.panel1.Controls.Add(this.labelTotQty);
            this.panel1.Controls.Add(this.labelTotPriceNum);
            this.panel1.Controls.Add(this.labelTotPrice);
            this.panel1.Controls.Add(this.labelTotKtNum);
            this.panel1.Controls.Add(this.labelTotKt);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 252);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(440, 25);
            this.panel1.TabIndex = 9;
            // 
            // labelTotQtyNum
            // 
            this.labelTotQtyNum.AutoSize = true;
            this.labelTotQtyNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotQtyNum.Location = new System.Drawing.Point(271, 0);
            this.labelTotQtyNum.Name = "labelTotQtyNum";
            this.labelTotQtyNum.Size = new System.Drawing.Size(0, 17);
            this.labelTotQtyNum.TabIndex = 5;
            // 
            // labelTotQty
            // 
            this.labelTotQty.AutoSize = true;
            this.labelTotQty.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotQty.Location = new System.Drawing.Point(220, 0);
            this.labelTotQty.Name = "labelTotQty";
            this.labelTotQty.Size = new System.Drawing.Size(56, 17);
            this.labelTotQty.TabIndex = 4;
            this.labelTotQty.Text = "Tot qty:";
            // 
            // labelTotPriceNum
            // 
            this.labelTotPriceNum.AutoSize = true;
            this.labelTotPriceNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotPriceNum.Location = new System.Drawing.Point(165, 0);
            this.labelTotPriceNum.Name = "labelTotPriceNum";
            this.labelTotPriceNum.Size = new System.Drawing.Size(0, 17);
            this.labelTotPriceNum.TabIndex = 3;
            // 
            // labelTotPrice
            // 
            this.labelTotPrice.AutoSize = true;
            this.labelTotPrice.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotPrice.Location = new System.Drawing.Point(102, 0);
            this.labelTotPrice.Name = "labelTotPrice";
            this.labelTotPrice.Size = new System.Drawing.Size(68, 17);
            this.labelTotPrice.TabIndex = 2;
            this.labelTotPrice.Text = "Tot price:";
            // 
            // labelTotKtNum
            // 
            this.labelTotKtNum.AutoSize = true;
            this.labelTotKtNum.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTotKtNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotKtNum.Location = new System.Drawing.Point(48, 0);
            this.labelTotKtNum.Name = "labelTotKtNum";
            this.labelTotKtNum.Size = new System.Drawing.Size(0, 17);
            this.labelTotKtNum.TabIndex = 1;
            // 
            // labelTotKt
            // 
            this.labelTotKt.AutoSize = true;
            this.labelTotKt.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTotKt.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotKt.Location = new System.Drawing.Point(0, 0);
            this.labelTotKt.Name = "labelTotKt";
            this.labelTotKt.Size = new System.Drawing.Size(48, 17);
            this.labelTotKt.TabIndex = 0;
            this.labelTotKt.Text = "Tot kt:";
            // 
            // buttonDebug
            // 
            this.buttonDebug.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonDebug.Location = new System.Drawing.Point(0, 317);
            this.buttonDebug.MaximumSize = new System.Drawing.Size(120, 0);
            this.buttonDebug.MinimumSize = new System.Drawing.Size(0, 25);
            this.buttonDebug.Name = "buttonDebug";
            this.buttonDebug.Size = new System.Drawing.Size(120, 25);
            this.buttonDebug.TabIndex = 15;
            this.buttonDebug.Text = "Debug";
            this.buttonDebug.UseVisualStyleBackColor = true;
            this.buttonDebug.Visible = false;
            this.buttonDebug.Click += new System.EventHandler(this.buttonDebug_Click);
            // 
            // ctrSieveBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(400, 0);
            this.Controls.Add(this.buttonDebug);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.buttonLoad);
            this.MinimumSize = new System.Drawing.Size(400, 0);
            this.Name = "ctrSieveBase";
            this.Size = new System.Drawing.Size(440, 484);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}

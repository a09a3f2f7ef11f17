// Stand-in replacement of Syncfusion.XlsIO written for this project: the classes behind the interfaces
// of XlsIO.cs, which hand the work on to NPOI's XSSF writer (an .xlsx workbook, whatever the extension).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// The application and its workbooks: each created workbook is an NPOI XSSFWorkbook.
    /// </summary>
    internal class NpoiApplication : IApplication, IWorkbooks
    {
        private readonly List<NpoiWorkbook> workbooks = new List<NpoiWorkbook>();

        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel97to2003;

        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Create(int numberOfSheets)
        {
            NpoiWorkbook workbook = new NpoiWorkbook(numberOfSheets);
            this.workbooks.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Closes every workbook created here.
        /// </summary>
        public void Close()
        {
            foreach (NpoiWorkbook workbook in this.workbooks)
                workbook.Book.Close();
            this.workbooks.Clear();
        }
    }

    /// <summary>
    /// A workbook and its worksheets, over an NPOI XSSFWorkbook.
    /// </summary>
    internal class NpoiWorkbook : IWorkbook, IWorksheets
    {
        private readonly List<NpoiWorksheet> sheets = new List<NpoiWorksheet>();
        private readonly Dictionary<int, ICellStyle> fillStyles = new Dictionary<int, ICellStyle>();

        public NpoiWorkbook(int numberOfSheets)
        {
            this.Book = new XSSFWorkbook();
            for (int i = 1; i <= numberOfSheets; i++)
                this.sheets.Add(new NpoiWorksheet(this, this.Book.CreateSheet("Sheet" + i)));
        }

        /// <summary>
        /// The NPOI workbook.
        /// </summary>
        public XSSFWorkbook Book { get; }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public IWorksheet this[int index]
        {
            get { return this.sheets[index]; }
        }

        public void SaveAs(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                this.Book.Write(stream, true);
            }
        }

        /// <summary>
        /// The cell style filled with the given colour as a solid fill, one per colour.
        /// </summary>
        public ICellStyle FillStyle(Color color)
        {
            int rgb = color.ToArgb() & 0xFFFFFF;
            ICellStyle style;
            if (!this.fillStyles.TryGetValue(rgb, out style))
            {
                XSSFCellStyle fill = (XSSFCellStyle)this.Book.CreateCellStyle();
                fill.SetFillForegroundColor(new XSSFColor(new byte[] { color.R, color.G, color.B }));
                fill.FillPattern = FillPattern.SolidForeground;
                this.fillStyles[rgb] = fill;
                style = fill;
            }
            return style;
        }
    }

    /// <summary>
    /// A worksheet over an NPOI sheet.
    /// </summary>
    internal class NpoiWorksheet : IWorksheet
    {
        private readonly NpoiWorkbook workbook;
        private readonly ISheet sheet;

        public NpoiWorksheet(NpoiWorkbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
        }

        public IRange this[string name]
        {
            get
            {
                CellReference reference = new CellReference(name);
                return new NpoiRange(this.workbook, this.sheet, reference.Row, reference.Col);
            }
        }

        public void AutofitColumn(int column)
        {
            this.sheet.AutoSizeColumn(column - 1);
        }
    }

    /// <summary>
    /// One cell of a worksheet and its style; the NPOI cell is created when a value or colour is set.
    /// </summary>
    internal class NpoiRange : IRange, IStyle
    {
        private readonly NpoiWorkbook workbook;
        private readonly ISheet sheet;
        private readonly int row;
        private readonly int column;

        public NpoiRange(NpoiWorkbook workbook, ISheet sheet, int row, int column)
        {
            this.workbook = workbook;
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        public string Text
        {
            set { this.GetCell().SetCellValue(value); }
        }

        public double Number
        {
            set { this.GetCell().SetCellValue(value); }
        }

        public IStyle CellStyle
        {
            get { return this; }
        }

        public Color Color
        {
            set { this.GetCell().CellStyle = this.workbook.FillStyle(value); }
        }

        private ICell GetCell()
        {
            IRow sheetRow = this.sheet.GetRow(this.row) ?? this.sheet.CreateRow(this.row);
            return sheetRow.GetCell(this.column) ?? sheetRow.CreateCell(this.column);
        }
    }
}

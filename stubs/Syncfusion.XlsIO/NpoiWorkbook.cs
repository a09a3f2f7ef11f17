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

        /// <summary>
        /// The default file version of new workbooks (every one is written as .xlsx).
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }

        /// <summary>
        /// The workbooks of the application, which it keeps itself.
        /// </summary>
        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        /// <summary>
        /// Creates a new workbook with the given number of worksheets (Sheet1, Sheet2, ...).
        /// </summary>
        public IWorkbook Create(int numberOfSheets)
        {
            NpoiWorkbook workbook = new NpoiWorkbook(numberOfSheets);
            workbooks.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Closes every workbook created here.
        /// </summary>
        public void Close()
        {
            foreach (NpoiWorkbook workbook in workbooks)
            {
                workbook.Book.Close();
            }
            workbooks.Clear();
        }
    }

    /// <summary>
    /// A workbook and its worksheets, over an NPOI XSSFWorkbook.
    /// </summary>
    internal class NpoiWorkbook : IWorkbook, IWorksheets
    {
        private readonly List<NpoiWorksheet> sheets = new List<NpoiWorksheet>();
        private readonly Dictionary<int, ICellStyle> fillStyles = new Dictionary<int, ICellStyle>();

        /// <summary>
        /// Creates a workbook with the given number of worksheets.
        /// </summary>
        public NpoiWorkbook(int numberOfSheets)
        {
            Book = new XSSFWorkbook();
            for (int i = 1; i <= numberOfSheets; i++)
            {
                sheets.Add(new NpoiWorksheet(this, Book.CreateSheet("Sheet" + i)));
            }
        }

        /// <summary>
        /// The NPOI workbook.
        /// </summary>
        public XSSFWorkbook Book { get; }

        /// <summary>
        /// The worksheets of the workbook, which it keeps itself.
        /// </summary>
        public IWorksheets Worksheets
        {
            get { return this; }
        }

        /// <summary>
        /// The worksheet at the given zero-based index.
        /// </summary>
        public IWorksheet this[int index]
        {
            get { return sheets[index]; }
        }

        /// <summary>
        /// Saves the workbook to the given file (written as .xlsx).
        /// </summary>
        public void SaveAs(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Book.Write(stream, true);
            }
        }

        /// <summary>
        /// The cell style filled with the given colour as a solid fill, one per colour.
        /// </summary>
        public ICellStyle FillStyle(Color color)
        {
            int rgb = color.ToArgb() & 0xFFFFFF;
            ICellStyle style;
            if (!fillStyles.TryGetValue(rgb, out style))
            {
                XSSFCellStyle fill = (XSSFCellStyle)Book.CreateCellStyle();
                fill.SetFillForegroundColor(new XSSFColor(new byte[] { color.R, color.G, color.B }));
                fill.FillPattern = FillPattern.SolidForeground;
                fillStyles[rgb] = fill;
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

        /// <summary>
        /// A worksheet of a workbook.
        /// </summary>
        public NpoiWorksheet(NpoiWorkbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
        }

        /// <summary>
        /// The cell with the given A1-style name, such as "B12".
        /// </summary>
        public IRange this[string name]
        {
            get
            {
                CellReference reference = new CellReference(name);
                return new NpoiRange(workbook, sheet, reference.Row, reference.Col);
            }
        }

        /// <summary>
        /// Fits the width of the given one-based column to its contents.
        /// </summary>
        public void AutofitColumn(int column)
        {
            sheet.AutoSizeColumn(column - 1);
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

        /// <summary>
        /// The cell at a zero-based row and column of a sheet.
        /// </summary>
        public NpoiRange(NpoiWorkbook workbook, ISheet sheet, int row, int column)
        {
            this.workbook = workbook;
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Stores a string value in the cell.
        /// </summary>
        public string Text
        {
            set { GetCell().SetCellValue(value); }
        }

        /// <summary>
        /// Stores a numeric value in the cell.
        /// </summary>
        public double Number
        {
            set { GetCell().SetCellValue(value); }
        }

        /// <summary>
        /// The style of the cell, kept by the cell itself.
        /// </summary>
        public IStyle CellStyle
        {
            get { return this; }
        }

        /// <summary>
        /// Fills the cell with the colour as a solid fill.
        /// </summary>
        public Color Color
        {
            set { GetCell().CellStyle = workbook.FillStyle(value); }
        }

        private ICell GetCell()
        {
            IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
            return sheetRow.GetCell(column) ?? sheetRow.CreateCell(column);
        }
    }
}

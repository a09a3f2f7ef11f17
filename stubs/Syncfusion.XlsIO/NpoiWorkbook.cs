// Stand-in replacement of Syncfusion.XlsIO written for this project: the classes behind the interfaces
// of XlsIO.cs, which hand the work on to NPOI's XSSF writer (an .xlsx workbook, whatever the extension).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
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
            if (numberOfSheets < 1)
                throw new ArgumentOutOfRangeException(nameof(numberOfSheets), "A workbook needs at least one worksheet.");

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
        /// The cell style filled with the given colour as a solid fill, one per colour (the default style
        /// for an empty colour).
        /// </summary>
        public ICellStyle FillStyle(Color color)
        {
            if (color.IsEmpty)
                return this.Book.GetCellStyleAt(0);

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
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentException("A cell name such as \"B12\" is needed.", nameof(name));

                CellReference reference = new CellReference(name.Trim());
                if (reference.Row < 0 || reference.Col < 0)
                    throw new ArgumentException("\"" + name + "\" is not the name of one cell.", nameof(name));

                return new NpoiRange(this.workbook, this.sheet, reference.Row, reference.Col);
            }
        }

        public void AutofitColumn(int column)
        {
            if (column < 1)
                throw new ArgumentOutOfRangeException(nameof(column), "Columns are numbered from 1.");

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
            get
            {
                ICell cell = this.FindCell();
                return cell == null ? null : new DataFormatter(CultureInfo.CurrentCulture).FormatCellValue(cell);
            }
            set { this.GetCell().SetCellValue(value); }
        }

        public double Number
        {
            get
            {
                ICell cell = this.FindCell();
                return cell != null && cell.CellType == CellType.Numeric ? cell.NumericCellValue : double.NaN;
            }
            set { this.GetCell().SetCellValue(value); }
        }

        public IStyle CellStyle
        {
            get { return this; }
        }

        public Color Color
        {
            get
            {
                XSSFCellStyle style = this.FindCell()?.CellStyle as XSSFCellStyle;
                XSSFColor fill = style?.FillForegroundXSSFColor;
                if (fill == null || style.FillPattern != FillPattern.SolidForeground)
                    return Color.Empty;

                byte[] rgb = fill.RGB;
                return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
            }
            set { this.GetCell().CellStyle = this.workbook.FillStyle(value); }
        }

        private ICell FindCell()
        {
            return this.sheet.GetRow(this.row)?.GetCell(this.column);
        }

        private ICell GetCell()
        {
            IRow sheetRow = this.sheet.GetRow(this.row) ?? this.sheet.CreateRow(this.row);
            return sheetRow.GetCell(this.column) ?? sheetRow.CreateCell(this.column);
        }
    }
}

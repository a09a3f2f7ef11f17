// Stand-in replacement of Syncfusion.XlsIO written for this project (Syncfusion is paid and not served).
// It holds only the members MitaRex calls, with Syncfusion's own names, and hands the work on to NPOI
// (its XSSF writer: the workbook is written as .xlsx whatever the file's extension). See NpoiWorkbook.cs.
using System;
using System.Drawing;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Excel file versions. The replacement writes every workbook with NPOI's XSSF writer (.xlsx).
    /// </summary>
    public enum ExcelVersion
    {
        /// <summary>Excel 2007 (.xlsx).</summary>
        Excel2007
    }

    /// <summary>
    /// The spreadsheet creation engine: the entry point that gives the application.
    /// </summary>
    public class ExcelEngine : IDisposable
    {
        private readonly NpoiApplication excel = new NpoiApplication();

        /// <summary>
        /// The application, which creates the workbooks.
        /// </summary>
        public IApplication Excel
        {
            get { return excel; }
        }

        /// <summary>
        /// Closes the workbooks this engine created.
        /// </summary>
        public void Dispose()
        {
            excel.Close();
        }
    }

    /// <summary>
    /// The application: its default file version and its workbooks.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// The default file version of new workbooks.
        /// </summary>
        ExcelVersion DefaultVersion { get; set; }

        /// <summary>
        /// The workbooks of the application.
        /// </summary>
        IWorkbooks Workbooks { get; }
    }

    /// <summary>
    /// The collection of the application's workbooks.
    /// </summary>
    public interface IWorkbooks
    {
        /// <summary>
        /// Creates a new workbook with the given number of worksheets (Sheet1, Sheet2, ...).
        /// </summary>
        IWorkbook Create(int numberOfSheets);
    }

    /// <summary>
    /// A workbook.
    /// </summary>
    public interface IWorkbook
    {
        /// <summary>
        /// The worksheets of the workbook.
        /// </summary>
        IWorksheets Worksheets { get; }

        /// <summary>
        /// Saves the workbook to the given file (written as .xlsx).
        /// </summary>
        void SaveAs(string fileName);
    }

    /// <summary>
    /// The collection of a workbook's worksheets.
    /// </summary>
    public interface IWorksheets
    {
        /// <summary>
        /// The worksheet at the given zero-based index.
        /// </summary>
        IWorksheet this[int index] { get; }
    }

    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface IWorksheet
    {
        /// <summary>
        /// The cell with the given A1-style name, such as "B12".
        /// </summary>
        IRange this[string name] { get; }

        /// <summary>
        /// Fits the width of the given one-based column to its contents.
        /// </summary>
        void AutofitColumn(int column);
    }

    /// <summary>
    /// A range of cells (here always one cell).
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Stores a string value in the cell.
        /// </summary>
        string Text { set; }

        /// <summary>
        /// Stores a numeric value in the cell.
        /// </summary>
        double Number { set; }

        /// <summary>
        /// The style of the cell.
        /// </summary>
        IStyle CellStyle { get; }
    }

    /// <summary>
    /// The style of a cell.
    /// </summary>
    public interface IStyle
    {
        /// <summary>
        /// The cell's shading colour: the cell is filled with it as a solid fill.
        /// </summary>
        Color Color { set; }
    }
}

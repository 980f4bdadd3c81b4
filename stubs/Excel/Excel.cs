// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel), which no registry serves
// and which needs Excel itself. It holds only the members that CallaTo calls. A workbook keeps the
// cells that the code sets; SaveAs, or Close with SaveChanges, writes them as a plain .xlsx
// (one sheet, values only; fonts, colours, borders and merges are accepted and not kept).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps the cells set on one worksheet in sorted dictionaries by row and column, and writes
    /// them as a one-sheet .xlsx of values when a new workbook is saved; formatting members only
    /// hold what they are given.
    /// </summary>
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlBorderWeight { xlThin = 2 }
    public enum XlFileFormat { xlWorkbookNormal = -4143 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }
    public enum XlSaveConflictResolution { xlLocalSessionChanges = 2 }

    public class Application
    {
        public Application() { Workbooks = new Workbooks(); }
        public int SheetsInNewWorkbook { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; private set; }
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object template) { return new Workbook(); }

        // Excel would read the file; the stand-in only remembers it, so SaveAs leaves it as it is
        public Workbook Open(string fileName, object p2, object p3, object p4, object p5, object p6, object p7, object p8,
            object p9, object p10, object p11, object p12, object p13, object p14, object p15)
        {
            // A missing file raises FileNotFoundException here, where Excel throws a COMException.
            if (!File.Exists(fileName)) throw new FileNotFoundException("Excel stand-in: no such file", fileName);
            Workbook book = new Workbook();
            book.OpenedFrom = fileName;
            return book;
        }

        public void Close() { }
    }

    public class Workbook
    {
        private readonly Worksheet sheet = new Worksheet();
        internal string OpenedFrom;

        public Sheets Worksheets { get { return new Sheets(sheet); } }

        /// <summary>
        /// Format, passwords and other options are ignored: a new workbook always becomes .xlsx,
        /// and an opened one is copied unchanged, losing cells set on it, unlike Excel, which saves
        /// them in the given format.
        /// </summary>
        public void SaveAs(object fileName, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
            object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage,
            object textVisualLayout, object local)
        {
            string path = (string)fileName;
            if (OpenedFrom != null)
            {
                if (path != OpenedFrom) File.Copy(OpenedFrom, path, true);
                return;
            }
            sheet.Write(path);
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
            // Close with SaveChanges writes nothing for an opened workbook, where Excel would save
            // it.
            if (saveChanges is bool && (bool)saveChanges && fileName is string && OpenedFrom == null)
                sheet.Write((string)fileName);
        }
    }

    public class Sheets
    {
        private readonly Worksheet sheet;
        internal Sheets(Worksheet sheet) { this.sheet = sheet; }
        /// <summary>
        /// Any index gives the one sheet, where Excel throws for a sheet it lacks.
        /// </summary>
        public Worksheet this[object index] { get { return sheet; } }
    }

    public class Worksheet
    {
        internal readonly SortedDictionary<int, SortedDictionary<int, object>> Rows = new SortedDictionary<int, SortedDictionary<int, object>>();

        // Cells[row, column] and Range[from, to] both index the whole sheet
        public Range Cells { get { return new Range(this, 1, 1, 1048576, 16384); } }
        public Range Range { get { return Cells; } }

        internal void Set(int row, int column, object value)
        {
            if (!Rows.ContainsKey(row)) Rows[row] = new SortedDictionary<int, object>();
            Rows[row][column] = value;
        }

        internal void Write(string path)
        {
            StringBuilder data = new StringBuilder();
            foreach (KeyValuePair<int, SortedDictionary<int, object>> row in Rows)
            {
                data.Append("<row r=\"" + row.Key + "\">");
                foreach (KeyValuePair<int, object> cell in row.Value)
                {
                    string reference = ColumnName(cell.Key) + row.Key;
                    object v = cell.Value;
                    if (v is double || v is decimal || v is int || v is long || v is float)
                        data.Append("<c r=\"" + reference + "\"><v>" + Convert.ToString(v, CultureInfo.InvariantCulture) + "</v></c>");
                    else if (v != null)
                        data.Append("<c r=\"" + reference + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(v.ToString()) + "</t></is></c>");
                }
                data.Append("</row>");
            }

            if (File.Exists(path)) File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Entry(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                Entry(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Entry(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                    "<sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Entry(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                Entry(zip, "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + data + "</sheetData></worksheet>");
            }
        }

        private static void Entry(ZipArchive zip, string name, string xml)
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }

        private static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        internal readonly int Row, Column, LastRow, LastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet; Row = row; Column = column; LastRow = lastRow; LastColumn = lastColumn;
            Font = new Font(); Interior = new Interior(); Borders = new Borders();
        }

        // [row, column] relative to this range, or [from, to] with two cells of the sheet
        public Range this[object a, object b]
        {
            get
            {
                Range from = a as Range, to = b as Range;
                if (from != null && to != null)
                    return new Range(sheet, Math.Min(from.Row, to.Row), Math.Min(from.Column, to.Column), Math.Max(from.Row, to.Row), Math.Max(from.Column, to.Column));
                int r = Row + Convert.ToInt32(a) - 1, c = Column + Convert.ToInt32(b) - 1;
                return new Range(sheet, r, c, r, c);
            }
        }

        public object Value { get { return Value2; } set { Value2 = value; } }

        // a single value fills every cell; a two-dimensional array fills the cells from the top left
        public object Value2
        {
            // A multi-cell range gives only its top-left value here; Excel gives a two-dimensional
            // array.
            get
            {
                SortedDictionary<int, object> row;
                object v;
                return sheet.Rows.TryGetValue(Row, out row) && row.TryGetValue(Column, out v) ? v : null;
            }
            set
            {
                Array values = value as Array;
                if (values != null && values.Rank == 2)
                {
                    for (int i = 0; i < values.GetLength(0) && Row + i <= LastRow; i++)
                        for (int j = 0; j < values.GetLength(1) && Column + j <= LastColumn; j++)
                            sheet.Set(Row + i, Column + j, values.GetValue(values.GetLowerBound(0) + i, values.GetLowerBound(1) + j));
                    return;
                }
                for (int i = Row; i <= LastRow; i++)
                    for (int j = Column; j <= LastColumn; j++)
                        sheet.Set(i, j, value);
            }
        }

        public object NumberFormat { get; set; }
        public Font Font { get; private set; }
        public Interior Interior { get; private set; }
        public Borders Borders { get; private set; }
        /// <summary>
        /// EntireColumn is the range itself here, not the whole column as in Excel.
        /// </summary>
        public Range EntireColumn { get { return this; } }
        /// <summary>
        /// Merge and AutoFit change nothing here.
        /// </summary>
        public object Merge() { return null; }
        public object AutoFit() { return null; }
    }

    public class Font
    {
        public object Color { get; set; }
        public object Bold { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
        public object Weight { get; set; }
    }
}

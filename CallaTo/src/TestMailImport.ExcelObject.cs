/*
 * Exports the first table of a DataSet to a new Excel workbook through COM automation and saves it
 * to a given path. The sheet layout is fixed: four merged title rows at the top, an optional bold
 * column-name row at row 7, and the data from row 8. Each cell value is converted into an
 * in-memory object array as a rounded decimal, a double, a formatted date string or trimmed text.
 * The whole array is then written into the sheet in one range assignment. The finally block closes
 * the workbook, saving only when every step succeeded, quits Excel and releases the COM objects
 * through releaseObject1.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Logs any error raised while building the sheet and rethrows it; the file at strFilePath
        /// is written only when the whole build succeeds.
        /// </summary>
        public void GenerateExcelUsingExcelObjectForFavouriteInMail(System.Data.DataSet ds, String strFilePath, String CName, String ReportTitle, String Control, String WC, String Criteria,bool isColumnHeader,bool isSrno,String strDateFormatType)
        {
            double numVal;
            int iColumnCount = 0;
                int iColCount = 0;
                int rowNo = 0;
            int srno = 0;
            bool allDigitsWithDecimal = false;
            string strValue = string.Empty;
            bool isGenerated = false;

            var dataTable = ds.Tables[0];
            Microsoft.Office.Interop.Excel.Application _excel = null;
            Microsoft.Office.Interop.Excel.Workbook workBook = null;
            Microsoft.Office.Interop.Excel.Worksheet workSheet = null;
            object misValue = System.Reflection.Missing.Value;

            // Excel is started and the workbook is created before the try block, so a failure here
            // propagates without the cleanup in finally.
            _excel = new Microsoft.Office.Interop.Excel.Application();
            _excel.SheetsInNewWorkbook = 1;
            workBook = _excel.Workbooks.Add(misValue);
            workSheet = workBook.Worksheets[1];

            try
            {
                // These four strings become rows 1 to 4, and each one is merged across all the
                // data columns.
                String[] merge = { CName, ReportTitle, "Generated on " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), Criteria };

                // The extra row matches the write range of rows 8 to Rows.Count + 8, which spans
                // Rows.Count + 1 rows. For example, 3 data rows give a 4 by N array for rows 8 to
                // 11, and the last row stays blank.
                object[,] arrData = new object[dataTable.Rows.Count + 1, dataTable.Columns.Count];
                string[,] headerArr = new string[1, dataTable.Columns.Count];


                int rowHeader = 0;
                DateTime dt;

                //Main Header Code
                for (int i = 0; i < merge.Length; i++)
                {
                    var rt = merge[i];
                    rowHeader = rowHeader + 1;
                    workSheet.Cells[rowHeader, 1].Value = rt;
                    workSheet.Range[workSheet.Cells[rowHeader, 1], workSheet.Cells[rowHeader, dataTable.Columns.Count]].Merge();
                }

                // Colours the four title rows and the two empty rows beneath them.
                workSheet.Range[workSheet.Cells[1, 1], workSheet.Cells[6, dataTable.Columns.Count]].Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Chocolate);
                
                string dateText = string.Empty;
                if (dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // Both counters restart for each row: iColumnCount advances only while
                        // headers are being filled, and iColCount indexes the array column.
                        iColumnCount = 0;
                        iColCount = 0;
                        srno = srno + 1;
                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            dateText = string.Empty;
                            // Column names are collected only during the first data row, because
                            // srno equals 1 only then.
                            if (srno == 1)
                            {
                                headerArr[0, iColumnCount] = dataTable.Columns[iColumnCount].ColumnName;
                                iColumnCount = iColumnCount + 1;
                            }
                            if (!string.IsNullOrEmpty(dr[dc].ToString()))
                            {
                                strValue = dr[dc].ToString();
                            }
                            else
                            {
                                strValue = string.Empty;
                            }

                            // Numbers are tried before dates, so a string that parses as a number
                            // is never formatted as a date.
                            if (!string.IsNullOrEmpty(strValue) && double.TryParse(strValue, out numVal))
                            {

                                allDigitsWithDecimal = strValue.ToCharArray().All(ch => char.IsDigit(ch) || (ch == '.'));
                                if (allDigitsWithDecimal == true && strValue.Contains("."))
                                {
                                    arrData[rowNo, iColCount] = Math.Round(Convert.ToDecimal(strValue), 3);
                                }
                                else
                                {
                                    arrData[rowNo, iColCount] = Convert.ToDouble(strValue);
                                }
                            }
                            else if (!string.IsNullOrEmpty(strValue) && DateTime.TryParse(strValue, out dt) && string.IsNullOrEmpty(strDateFormatType))
                            {
                                // With no format supplied, dates use the same dd-MMM-yyyy HH:mm:ss
                                // pattern as the "Generated on" title row.
                                dateText = dt.ToString("dd-MMM-yyyy HH:mm:ss");
                                arrData[rowNo, iColCount] = dateText.Trim();
                            }
                            else if (!string.IsNullOrEmpty(strValue) && DateTime.TryParse(strValue, out dt) && !string.IsNullOrEmpty(strDateFormatType))
                            {
                                // Any other non-empty strDateFormatType is passed straight to
                                // DateTime.ToString as the format string.
                                dateText = dt.ToString(strDateFormatType);
                                arrData[rowNo, iColCount] = dateText.Trim();
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(strValue))
                                    arrData[rowNo, iColCount] = strValue.Trim();
                                else
                                    arrData[rowNo, iColCount] = "";
                            }

                            iColCount++;


                        }
                        rowNo++;

                    }
                }
                if (isColumnHeader == true)
                {
                    workSheet.Range[workSheet.Cells[7, 1], workSheet.Cells[7, dataTable.Columns.Count]].Value2 = headerArr;
                    workSheet.Range[workSheet.Cells[7, 1], workSheet.Cells[7, dataTable.Columns.Count]].Font.Bold = true;
                    workSheet.Range[workSheet.Cells[7, 1], workSheet.Cells[7, dataTable.Columns.Count]].Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightCyan);
                }

                // The text number format is applied to the data block before the values are
                // assigned to it.
                workSheet.Range[workSheet.Cells[8, 1], workSheet.Cells[dataTable.Rows.Count + 8, dataTable.Columns.Count]].NumberFormat = "@";
                // Writing the whole array through Value2 in one call avoids a COM round trip for
                // each cell.
                workSheet.Range[workSheet.Cells[8, 1], workSheet.Cells[dataTable.Rows.Count + 8, dataTable.Columns.Count]].Value2 = arrData;

                workSheet.Range[workSheet.Cells[8, 1], workSheet.Cells[dataTable.Rows.Count + 8, dataTable.Columns.Count]].EntireColumn.AutoFit();

                //BOrder Style Start
                workSheet.Range[workSheet.Cells[8, 1], workSheet.Cells[dataTable.Rows.Count + 8, dataTable.Columns.Count]].Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                workSheet.Range[workSheet.Cells[8, 1], workSheet.Cells[dataTable.Rows.Count + 8, dataTable.Columns.Count]].Borders.Weight = Excel.XlBorderWeight.xlThin;
                //BOrder Style Stop

                WriteToLog("TestMailImport.cs:GenerateExcelUsingExcelObjectForFavouriteInMail()", "Excel file generated successfully");
                isGenerated = true;
            }
            catch (Exception ex)
            {
                WriteToLog("Excel file generated failed", ex.ToString());
                // rowNo is the zero-based data row and iColCount the column reached when the
                // exception occurred; the last converted text is logged with them so the failing
                // cell can be found.
                WriteToLog("GenerateExcelUsingExcelObjectForFavouriteInMail()", "Error at row number=" + rowNo + " and column Number=" + iColCount + " and value =" + strValue);
                throw;
            }
            finally
            {
                // isGenerated decides whether Close saves to strFilePath, so after a failure the
                // workbook is discarded unsaved.
                workBook.Close(isGenerated, strFilePath, Type.Missing);
                _excel.Workbooks.Close();
                _excel.Quit();

                //release com objects to fully kill excel process from running in the background
                releaseObject1(_excel);
                // Each object is released even if an earlier release fails, because releaseObject1
                // logs and swallows its own exceptions.
                releaseObject1(workBook);
                releaseObject1(workSheet);
            }
        }

        private void releaseObject1(object obj)
        {
            try
            {
                // Only COM wrappers are released, and null or non-COM arguments are ignored.
                if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
            }
            catch (Exception ex)
            {
                WriteToLog("releaseObject1", ex.Message);
            }
        }
    }
}

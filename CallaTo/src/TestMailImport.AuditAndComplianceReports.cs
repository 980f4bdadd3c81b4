/*
 * Turns DataSets into HTML table markup that Excel can open as a report. It covers an audit log
 * grouped by page and operation, a distributor quality check grid with highlighted cells, and
 * compliance and attendance tables with header blocks and total rows. Each exporter appends to a
 * StringBuilder and returns its text; when an exception of the type it catches is logged, the
 * markup built so far is returned. Column identifiers become display names through a controlname
 * lookup on reportcontrolmaster, by ODBC in ReturnScaler or by SqlConnection in GetControlName.
 * The exporters read and write shared fields of the partial class, such as the style strings read
 * after fetchExcelCss, conn, cmd, flag and strFavouriteData, so their output depends on that
 * state.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.DirectoryServices;
using System.Web.UI;
using System.Web;
using System.Net.Mail;
using System.Web.UI.WebControls;
using System.Configuration;
using Ionic.Zip;

#endregion

namespace CallaTo
{
	public partial class TestMailImport
		{
		#region New Log Format
		public string NewFormatAuditLog(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
		{
			// Clears the shared compname field at the start of every audit export.
			compname = "";
			WriteToLog("Export_Master_Excel ", "Start");			
			StringBuilder ss = new StringBuilder();
			fetchExcelCss();
			try 
			{
				WriteToLog("Export_Master_Excel ", "Before Creating  Object");

				// With no tables the builder stays empty, so an empty string is returned.
				if (oDS.Tables.Count > 0)
				{
					// A "Message" column marks a result that carries a note instead of log rows.
					// Otherwise the columns Operation, PageName, Executive, Date, Time, IPAddress,
					// MasterId, MasterName, OldValue and NewValue, plus OperationVia, must all
					// exist. A missing one throws ArgumentException, which the OdbcException
					// handler does not catch.
					if (!oDS.Tables[0].Columns.Contains("Message"))
					{
						DataView dataview = new DataView(oDS.Tables[0]);
                        // ToTable(true, ...) keeps distinct values only, so operations Insert,
                        // Update, Insert give two rows; the same holds for PageName below.
                        DataTable dtOperation = dataview.ToTable(true, new string[] { "Operation" });
                        DataTable dtPages = dataview.ToTable(true, new string[] { "PageName" });

						StringWriter tw = new StringWriter();
						HtmlTextWriter hw = new HtmlTextWriter(tw);
						ss = new System.Text.StringBuilder();

						// Pages form the outer loop and operations the inner, so the output is
						// grouped page by page, with one table for each page and operation pair.
						for (int i = 0; i < dtPages.Rows.Count; i++)
						{
							// Reset for each page; it picks between a visible page-name row and a
							// hidden spacer row for each table written in this page.
							bool isFirstUser = true;
							for (int j = 0; j < dtOperation.Rows.Count; j++)
							{

                                // Single quotes are doubled as the RowFilter expression syntax
                                // requires, so a name O'Neil is filtered as 'O''Neil'. Each
                                // assignment replaces the previous filter, and ToTable copies only
                                // the rows that match.
                                dataview.RowFilter = "Operation='" + dtOperation.Rows[j]["Operation"].ToString().Replace("'", "''") + "' And PageName ='" + dtPages.Rows[i]["PageName"].ToString().Replace("'", "''") + "'";
                                DataTable dtNewAuditLog = dataview.ToTable();
								
								// A pair with no matching rows writes nothing, so empty
								// combinations leave no table behind.
								if (dtNewAuditLog.Rows.Count > 0)
								{
									// The id joins the page and operation indexes, so page 0 with
									// operation 3 gives tblNewAudit_03.
									ss.Append("<table id='tblNewAudit_" + i.ToString() + j.ToString() + "' border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style='z-index: \"-1\"; position: \"relative\";'>");
									if (isFirstUser)
									{
										ss.Append("<tr style='background-color: #F7F9FB;'><td width='50%'>" + HttpUtility.HtmlEncode(dtPages.Rows[i]["PageName"].ToString()) + " </td></tr>");
									}
									else
									{
										ss.Append("<tr style='border-right: dimgray thin solid;border-top: dimgray thin solid;border-left: dimgray thin solid;border-bottom: darkgray thin solid;font-weight: bold;color: black;background-color: #F7F9FB;font-family:Helvetica,Arial,sans-serif;font-size: 12px;border: 1px solid #D8DDE6;'><td Style='visibility:hidden'> </td></tr>");
									}

									// The operation name sits in the second cell, after an empty
									// first cell.
									ss.Append("<tr><td></td ><td> " + HttpUtility.HtmlEncode(dtOperation.Rows[j]["Operation"].ToString()) + " </td ></tr>");
									// Nine header cells, in the same order as the nine data cells
									// written for each row below.
									ss.Append("<th> Name </th><th> Date </th>"
										+ "<th> Time </th><th> IP Address </th>"
										+ "<th> Master Id </th>"
										+ "<th> Master Name </th>"
										+ "<th> Old Value </th>"
										+ "<th> New Value </th>"
										+ "<th> Operation Via </th>");

									for (int k=0; k  < dtNewAuditLog.Rows.Count; k++)
									{
										// Every value is HTML-encoded, so characters such as < in
										// log text show as text and not as markup. A DBNull value
										// becomes an empty cell through ToString.
										ss.Append("<tr><td width='10%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["Executive"]?.ToString()) + " </td >");
										ss.Append("<td width='10%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["Date"]?.ToString()) + " </td>");
                                        ss.Append("<td width='10%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["Time"]?.ToString()) + " </td>");
										ss.Append("<td width='10%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["IPAddress"]?.ToString()) + " </td>");
										ss.Append("<td width='20%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["MasterId"]?.ToString()) + " </td>");
										// The width and wrap styles keep long names and old/new
										// values inside a column about 250px wide.
										ss.Append("<td style='max-width:250px;word- wrap:break-word;overflow-wrap: break-word;'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["MasterName"]?.ToString()) + " </td>");
										ss.Append("<td style='max-width:250px;word- wrap:break-word;overflow-wrap: break-word;'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["OldValue"]?.ToString()) + " </td>");
										ss.Append("<td style='max-width:250px;word- wrap:break-word;overflow-wrap: break-word;'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["NewValue"]?.ToString()) + " </td>");
										ss.Append("<td width='20%'> " + HttpUtility.HtmlEncode(dtNewAuditLog.Rows[k]["OperationVia"]?.ToString()) + " </td></tr>");
										
									}
									ss.Append("</table>");
								}
							}
						}
					}
					else
					{
						ss = new System.Text.StringBuilder();

						// Only the first row's Message is shown, and only when at least one row
						// exists; an empty table returns "".
						if (oDS.Tables[0].Rows.Count >0)
						{							
							ss.Append("<table id='tblNewAudit' border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style='z-index: \"-1\"; position: \"relative\";'>");
							ss.Append("<tr style='background-color: #F7F9FB;'><td width='50%'>" + HttpUtility.HtmlEncode(oDS.Tables[0].Rows[0]["Message"].ToString()) + " </td></tr></table>");
						}
					}
				}
				WriteToLog("Export_Master_Excel:NewFormatAuditLog()", "Data Bind Completed.");
			}
			catch (OdbcException ex)
			{
				// Only ODBC failures are logged here; other exceptions go to the caller.
				WriteToLog("Export_Master_Excel Function", ex.ToString());
			}
			WriteToLog("Export_Master_Excel ", "End");
			// After a logged failure this returns whatever tables were completed before it.
			return ss.ToString();
		}

		/// <summary>
		/// Returns the controlname stored for ColName, or ColName itself when no row matches. It
		/// returns "" if the connection or query throws, because the catch logs the error and keeps
		/// the initial value.
		/// </summary>
		public string GetControlName(string ColName)
		{
			string myname="";
			SqlConnection SPConn = null;

			try
			{				
				SPConn = new SqlConnection(SqlConnectionString);
				SPConn.Open();
				SqlCommand cmd = new SqlCommand("select controlname from Reportcontrolmaster where controlid=@controlid", SPConn);
				// A null ColName is sent as DBNull.Value, because AddWithValue with a null
				// reference leaves the parameter without a value.
				cmd.Parameters.AddWithValue("@controlid", (object)ColName ?? DBNull.Value);

				// The scalar is fetched once for this test and again for the value, so the query
				// runs twice. A stored NULL controlname yields "" through DBNull.ToString.
				if (cmd.ExecuteScalar() != null)
				{
					myname = cmd.ExecuteScalar().ToString();
				}
				else
				{
					myname = ColName;
				}
			}
			catch (Exception e)
			{
				WriteToLog("GetControlName()", e.Message);
			}	
			finally
			{
				// The connection is closed whether the lookup succeeded or threw.
				if (SPConn != null)
					SPConn.Close();
			}
			return myname;
		}
		#endregion

		#region Distributor Quality Check Export To Excel
		/// <summary>
		/// Reads the highlight colour from SETTINGS, then writes a title block, a header row and
		/// one row for each data row. Cells are tinted by a two-character suffix marker on their
		/// values. The settings query runs outside the try, so it needs an open-able shared conn
		/// and an existing row; a missing row makes ToString throw on a null scalar.
		/// </summary>
		public string DistributorQualityCheck_ExportToExcel(DataSet oDS, string rptName, string rptTitle, string format, string CopyFileTo, string strReportId)
		{
			conn.Open();
			cmd = new OdbcCommand("SELECT Name FROM SETTINGS WHERE ID = 'DistQualityCheckReport'", conn);
			// The colour is also kept in the shared strFavouriteData field, as well as in the
			// local Color used for tinting below.
			string Color = strFavouriteData = cmd.ExecuteScalar().ToString();
			// The shared connection is closed right after the lookup, so conn is not left open for
			// the rest of the export.
			if (conn.State == ConnectionState.Open)
				conn.Close();

			fetchExcelCss();
			System.Text.StringBuilder ss = null;
			try
			{
				// ColumnCount is used as the colspan, so the title rows span the full width of the
				// data grid.
				int ColumnCount = oDS.Tables[0].Columns.Count;
				string tdvalue;
				string tempColumn="",colorcode="";
				StringWriter tw = new StringWriter();
				HtmlTextWriter hw = new HtmlTextWriter(tw);
				ss = new System.Text.StringBuilder();

				ss.Append("<body><html><table style=" + excelTable.ToString() + "><tr><TD style=" + excelMainHeader.ToString() + " colspan=" + ColumnCount.ToString() + " align='center'>Distributor Quality Check Report</TD></tr>");

				// Timestamp uses a day, abbreviated-month, four-digit-year pattern with 24-hour
				// time.
				ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + 
							" style=" + excelTitle.ToString() + "> Generated On " +
							DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
				ss.Append("</TD></tr>");

				ss.Append("<tr><TD style=" + excelTitle.ToString() 
							+ " colspan=" + ColumnCount.ToString() + " align='center'>As on " + (System.DateTime.Today.ToString("dd-MMM-yyyy"))
							+ "</TD></tr>");
				// Two empty full-width rows separate the title block from the data table.
				ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + "></TD></tr>");
				ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + "></TD></tr>");
				ss.Append("</table>");

				ss.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
				ss.Append("<tr style=" + excelHeader.ToString() + ">");
				// A column name containing "/" is shown up to its last slash, in a plain cell
				// instead of a header cell; "Stock/A/2" is shown as "Stock/A".
				for (int i = 0; i < oDS.Tables[0].Columns.Count; i++)
				{
					tempColumn = oDS.Tables[0].Columns[i].ColumnName;
					if (!(tempColumn.Contains("/")))
						ss.Append("<TH rowspan'2'>" + HttpUtility.HtmlEncode(tempColumn) + "</TH>");
					else
						ss.Append("<TD rowspan'2'>" + HttpUtility.HtmlEncode(tempColumn.Substring(0, tempColumn.LastIndexOf("/"))) + "</TD>");
				}
				ss.Append("</tr>");
				colorcode = "";
				tdvalue = "";
				// Within this method flag is only ever set to 1, by report "4" or by reaching an
				// SRNO column. Once it is 1, every later non-SRNO cell is written.
				for (int j = 0; j < oDS.Tables[0].Rows.Count; j++)
				{
					ss.Append("<TR>");
					for (int i = 0; i < oDS.Tables[0].Columns.Count; i++)
					{
						tdvalue = oDS.Tables[0].Rows[j][i].ToString();
						tempColumn = oDS.Tables[0].Columns[i].ColumnName;

						// For report "4", flag is 1 before the first column is examined, so cells
						// to the left of SRNO are written too.
						if (strReportId == "4")
						{
							flag=1;
						}
						// The SRNO test ignores case. A serial value of "1" is written on a white
						// background and any other serial value is written plain.
						if (tempColumn.ToString().ToUpper() == "SRNO")
						{
							if (tdvalue == "1")
							{
								colorcode = "#FFFFFF";
								flag = 1;
								tempColumn = "";
								ss.Append("<TD bgcolor='" + colorcode + "'>" + HttpUtility.HtmlEncode(tdvalue) + "</TD>");
							}
							else
							{
								ss.Append("<TD>" + HttpUtility.HtmlEncode(tdvalue) + "</TD>");
							}
							flag = 1;
							tempColumn = "";
						}
						else if (flag == 1)
						{
							// A value containing "_1", or an empty value, is filled with the
							// settings colour. "_0" marks an uncoloured cell; in both cases the
							// last two characters are removed, so "OK_1" shows as a tinted "OK"
							// and "OK_0" as a plain "OK".
							if (tdvalue.Contains("_1") || tdvalue == "")
							{
								colorcode = Color;
								if (tdvalue != "")
								{
									// Removing the last two characters assumes the marker ends the
									// value.
									tdvalue = tdvalue.Remove((tdvalue.Length - 2), 2);
								}
								ss.Append("<TD bgcolor='" + colorcode + "'>" + HttpUtility.HtmlEncode(tdvalue) + "</TD>");
							}
							else if (tdvalue.Contains("_0"))
							{
								tdvalue = tdvalue.Remove((tdvalue.Length - 2), 2);
								ss.Append("<TD>" + HttpUtility.HtmlEncode(tdvalue) + "</TD>");
							}
							else
							{
								ss.Append("<TD>" + HttpUtility.HtmlEncode(tdvalue) + "</TD>");
							}

						}
					}
					ss.Append("</TR>");
				}
				ss.Append("</table>");
				ss.Append("</body></html>");
			}
			catch (OdbcException ex)
			{
				WriteToLog("TestMailImport.CS :DistributorQualityCheck_ExportToExcel()", ex.ToString());
			}
			return ss.ToString();
		}		
		#endregion

		#region "Selsalix Specific Code"
		// SelsalixMiniComplianceReport

		public string SelsalixMiniComplianceReport_Export_Excel(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
		{
			// Builds a company-name row and then, for each table in oDS, an optional header block
			// and its data rows. isSrno and isColumnHeader choose among four cell-writing modes.
			// Each mode decides whether SL and GRANDTOTAL columns are skipped, whether total rows
			// get excelTotal styling, and whether a row stops at a GRANDTOTAL or AVAILABILITY
			// cell.
			fetchExcelCss();
			WriteToLog("SelsalixMiniComplianceReport_Export_Excel Function", "Inside SelsalixMiniComplianceReport_Export_Excel");
			StringBuilder ss = null;
			string CallDurationValue = string.Empty;
			try
			{
				StringWriter tw = new StringWriter();
				HtmlTextWriter hw = new HtmlTextWriter(tw);
				ss = new System.Text.StringBuilder();
				if (oDS.Tables.Count > 0)
				{
					// The company-name cell spans the first table's column count. CName is
					// appended without encoding.
					ss.Append("<table style=" + excelTable.ToString() + "><table><tr><TD colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style=" + excelMainHeader.ToString() + "> Company Name:-" + CName);
					// Every table in the DataSet is written into the same output, each with its
					// own header block when isColumnHeader is set.
					for (int tablecnt = 0; tablecnt < oDS.Tables.Count; tablecnt++)
					{

						int ColumnCount = oDS.Tables[tablecnt].Columns.Count;
						if (isColumnHeader)
						{
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle));
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + "> Generated on " + DateTime.Now.ToString());
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(Control));
							ss.Append("</TD></tr>");
							// WC and Criteria are appended as-is, unlike ReportTitle and Control,
							// so any markup they contain is rendered.
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelTitle.ToString() + ">" + WC);
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelTitle.ToString() + ">" + Criteria);
							ss.Append("</TD></tr></table>");

							ss.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
							ss.Append("<tr style=" + excelHeader.ToString() + ">");
						
							// Each header column costs one controlname query. A non-empty result
							// renames the column in the caller's DataSet itself, so the SL,
							// GRANDTOTAL and TOTALCALLTIME checks below compare against the new
							// names. Renaming to a name another column already has throws
							// DuplicateNameException.
							for (int i = 0; i <= oDS.Tables[tablecnt].Columns.Count - 1; i++)
							{
								string colName = oDS.Tables[tablecnt].Columns[i].ColumnName.ToString();
								int pos = 0;
								TestMailImport testMail = new TestMailImport();
								String controlName = FindControlNameById(colName);
								if (controlName != null && controlName != "")
								{
									oDS.Tables[tablecnt].Columns[i].ColumnName = controlName;
								}

								// The non-short-circuit & on two bools gives the same result as
								// &&.
								if (isSrno & isColumnHeader)
								{
									
									string colName1 = oDS.Tables[tablecnt].Columns[i].ColumnName.ToString();
									int pos2 = 0;
									// Each ":{...}" segment is replaced by "-", and a leading "-"
									// is dropped. "Sales:{12}Total" becomes "Sales-Total", and
									// ":{3}Name" becomes "Name".
									if (colName1.IndexOf(":{") >= 0)
									{
										string strPass = "";
										while (colName1.IndexOf(":{") >= 0)
										{
											// The cut runs from the first ":{" to the first "}" in
											// the string, so each pass assumes that brace closes
											// this segment.
											pos = colName1.IndexOf("}");
											pos2 = colName1.IndexOf(":{");
											strPass = colName1.Substring(pos2, pos + 1 - pos2);
											colName1 = colName1.Replace(strPass, "-");
											if (colName1.IndexOf("-") == 0)
											{
												pos = colName1.IndexOf("-");
												strPass = colName1.Substring(pos + 1);
												colName1 = strPass;
											}
										}
										// Replace removes every remaining colon in one pass, so
										// "A:B" becomes "AB" and the loop ends after one turn.
										while (colName1.IndexOf(":") >= 0)
										{
											strPass = colName1.Substring(colName1.IndexOf(":"), 1);
											strPass = colName1.Replace(strPass, "");
											colName1 = strPass;
										}

										ss.Append("<td> " + HttpUtility.HtmlEncode(colName1) + " </td>");
									}
									else if (colName1.ToString().Contains("}"))
									{
										string first = colName1.Substring(colName1.IndexOf('}'), (colName1.Length - colName1.IndexOf('}')));
										ss.Append("<td> " + HttpUtility.HtmlEncode(first.ToString().Replace("}", "").Replace("{", "")) + " </td>");
									}
									else
									{
										ss.Append("<td> " + HttpUtility.HtmlEncode(colName1.ToString()) + " </td>");
									}

								}

								// Without serial numbers the SL column is left out of the header;
								// the row loop skips the same column in this mode, so cells stay
								// aligned.
								if (!isSrno & isColumnHeader)
								{
									if (oDS.Tables[tablecnt].Columns[i].ColumnName != "SL")
										ss.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Columns[i].ColumnName.ToString()) + " </td>");
								}
							}
							ss.Append("</tr>");
						}

						for (int j = 0; j <= oDS.Tables[tablecnt].Rows.Count - 1; j++)
						{
							// Total is reset for each row. Once a GRANDTOTAL or AVAILABILITY cell
							// sets it, the remaining cells of that row are not written.
							bool Total = false;
							ss.Append("<tr style = " + excelTD.ToString() + ">");

							for (int k = 0; k <= oDS.Tables[tablecnt].Columns.Count - 1; k++)
							{
								if (!Total)
								{
									// IsNumeric decides below whether a cell gets number styling
									// or text handling.
									bool IsNumericValue = IsNumeric(oDS.Tables[tablecnt].Rows[j][k].ToString());
									string SUBTOTALCHECK = "";
									// For SALES SUMMARY reports the session key SalesSubTotal
									// names a column whose value marks subtotal rows. This needs a
									// live HttpContext, and the named column must exist in every
									// table or the indexer throws.
									if (ReportTitle.Contains("SALES SUMMARY"))
									{
										string strColumnName = (String)HttpContext.Current.Session["SalesSubTotal"];
										if (strColumnName == null || strColumnName == "")
											SUBTOTALCHECK = "";
										else
											SUBTOTALCHECK = oDS.Tables[tablecnt].Rows[j][strColumnName].ToString();
									}

									string StrCheckTotal = oDS.Tables[tablecnt].Rows[j][k].ToString();

									if (isSrno & isColumnHeader)
									{
										// Total and subtotal cells get excelTotal. Whole numbers
										// have the "mso-number-format:0\.00;" fragment removed so
										// Excel does not force two decimals. Text has every
										// "right" in the style turned into "left".
										if (SUBTOTALCHECK == "SUBTOTAL" || StrCheckTotal == "SUBTOTAL" || StrCheckTotal == "GRANDTOTAL")
										{
											if (IsNumericValue)
												if (oDS.Tables[tablecnt].Rows[j][k].ToString().Contains("."))
													ss.Append("<td style=" + excelTotal.ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
												else
													ss.Append("<td style=" + excelTotal.Replace("mso-number-format:0\\.00;", "").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
											else
												ss.Append("<td style=" + excelTotal.Replace("right", "left").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
										else
										{
											if (IsNumericValue)
											{
												if (oDS.Tables[tablecnt].Rows[j][k].ToString().Contains("."))
													ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
												else
													ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
											}
											else
											{
                                                // A value containing ":" is treated as a duration.
                                                // In a TOTALCALLTIME column it must parse as
                                                // HH:mm:ss; a value such as 25:00:00 throws
                                                // FormatException, which the OdbcException handler
                                                // does not catch.
                                                if (oDS.Tables[tablecnt].Rows[j][k].ToString().IndexOf(":") >= 0)
                                                {
                                                    CallDurationValue = oDS.Tables[tablecnt].Rows[j][k].ToString().Trim();

                                                    if (oDS.Tables[tablecnt].Columns[k].ColumnName.ToUpper() == "TOTALCALLTIME")
                                                    {
                                                        DateTime callDurationTime = DateTime.ParseExact(CallDurationValue, "HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture);

                                                        // Both times are parsed onto the same day, so only
                                                        // the clock parts are compared: "07:15:00" is shown
                                                        // red and "08:00:00" plain.
                                                        if ( callDurationTime < DateTime.ParseExact("07:30:00", "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))
                                                        {
                                                            ss.Append("<td align=left style='color: red !important;'>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                        }
                                                        else
                                                        {
                                                            ss.Append("<td align=left>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                        }
                                                    }
													else
													{
                                                        ss.Append("<td align=left>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                    }
                                                }
                                                else if (oDS.Tables[tablecnt].Rows[j][k].ToString().StartsWith("}"))
                                                {
                                                    ss.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString().Substring(oDS.Tables[tablecnt].Rows[j][k].ToString().IndexOf("}") + 1)) + "</td>");
                                                }
                                                else
                                                    ss.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
                                            }
										}
									}

									// In this mode the GRANDTOTAL column is skipped. A row stops
									// at its first GRANDTOTAL or AVAILABILITY cell, so the cells
									// after it are omitted.
									if (isSrno && !isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "GRANDTOTAL")
										{
											string StrTotalName = oDS.Tables[tablecnt].Rows[j][k].ToString();
											if (StrTotalName == "GRANDTOTAL" || StrTotalName == "AVAILABILITY")
												Total = true;
											else
												ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
									if (!isSrno & isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "SL")
										{
											ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
									// With neither option set, both SL and GRANDTOTAL columns are
									// skipped and total rows are cut short as in the mode above.
									if (!isSrno && !isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "SL" && oDS.Tables[tablecnt].Columns[k].ColumnName != "GRANDTOTAL")
										{
											string StrTotalName = oDS.Tables[tablecnt].Rows[j][k].ToString();
											if (StrTotalName == "GRANDTOTAL" || StrTotalName == "AVAILABILITY")
												Total = true;
											else
												ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
								}
							}
							ss.Append("</tr>");
						}
					}
					ss.Append("</table>");
					WriteToLog("SelsalixMiniComplianceReport_Export_Excel Function", "SelsalixMiniComplianceReport_Export_Excel End");
				}
			}
			catch (OdbcException ex)
			{
				WriteToLog("SelsalixMiniComplianceReport_Export_Excel Function", ex.ToString());
			}
			return ss.ToString();
		}

		/// <summary>
		/// Runs Query on a new ODBC connection and returns the first column of the first row as a
		/// string. A missing row, DBNull or an ODBC failure yields "".
		/// </summary>
		public string ReturnScaler(string connectionString, string Query)
		{
			string strReturn = "";
			OdbcConnection con = new OdbcConnection(connectionString);
			try
			{
				con.Open();
				OdbcCommand command = new OdbcCommand(Query, con);
				// A CommandTimeout of 0 lets the query run with no time limit.
				command.CommandTimeout = 0;
				object value = command.ExecuteScalar();
				if ((value != null) && (value != DBNull.Value))
				{
					strReturn = value.ToString();
				}
			}
			catch (OdbcException ex)
			{
				WriteToLog("Testmailimport Class, ReturnScaler Function",ex.ToString());
			}
			finally
			{
				// The connection is closed only if Open succeeded and left it open.
				if (con.State == ConnectionState.Open)
					con.Close();
			}
			return strReturn;
		}

		
		/// <summary>
		/// Doubles single quotes and turns null into an empty id before building the query. It
		/// returns "" when no control matches, which makes the caller keep the column's own name.
		/// </summary>
		private string FindControlNameById(string strControlId)
		{
			string strQuery = "Select controlname from reportcontrolmaster where controlid='" + (strControlId ?? "").Replace("'", "''") + "'";
			return ReturnScaler(ConfigurationSettings.AppSettings["ConnectionString"], strQuery);
		}

		/// <summary>
		/// Writes the same layout, modes and total handling as the compliance export, but header
		/// names are not looked up or renamed. Every exception type is caught and logged, so a bad
		/// TOTALCALLTIME value returns the markup built so far instead of throwing.
		/// </summary>
		private string SelsalixMiniAttendanceReport_Export_Excel(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
		{
			fetchExcelCss();
			WriteToLog("SelsalixMiniAttendanceReport_Export_Excel Function", "Inside SelsalixMiniAttendanceReport_Export_Excel");
			StringBuilder ss = null;
			string CallDurationValue = string.Empty;
			try
			{
				StringWriter tw = new StringWriter();
				HtmlTextWriter hw = new HtmlTextWriter(tw);
				ss = new System.Text.StringBuilder();
				if (oDS.Tables.Count > 0)
				{
					ss.Append("<table style=" + excelTable.ToString() + "><table><tr><TD colspan=" + oDS.Tables[0].Columns.Count.ToString() + " style=" + excelMainHeader.ToString() + "> Company Name:-" + CName);
					for (int tablecnt = 0; tablecnt < oDS.Tables.Count; tablecnt++)
					{

						int ColumnCount = oDS.Tables[tablecnt].Columns.Count;
						if (isColumnHeader)
						{
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(ReportTitle));
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + "> Generated on " + DateTime.Now.ToString());
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelMainHeader.ToString() + ">" + HttpUtility.HtmlEncode(Control));
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelTitle.ToString() + ">" + WC);
							ss.Append("</TD></tr>");
							ss.Append("<tr><TD colspan=" + ColumnCount.ToString() + " style=" + excelTitle.ToString() + ">" + Criteria);
							ss.Append("</TD></tr></table>");

							ss.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
							ss.Append("<tr style=" + excelHeader.ToString() + ">");
							
							for (int i = 0; i <= oDS.Tables[tablecnt].Columns.Count - 1; i++)
							{
								string colName = oDS.Tables[tablecnt].Columns[i].ColumnName.ToString();
								int pos = 0;
								TestMailImport testMail = new TestMailImport();
								if (isSrno & isColumnHeader)
								{

									string colName1 = oDS.Tables[tablecnt].Columns[i].ColumnName.ToString();
									int pos2 = 0;
									if (colName1.IndexOf(":{") >= 0)
									{
										string strPass = "";
										while (colName1.IndexOf(":{") >= 0)
										{
											pos = colName1.IndexOf("}");
											pos2 = colName1.IndexOf(":{");
											strPass = colName1.Substring(pos2, pos + 1 - pos2);
											colName1 = colName1.Replace(strPass, "-");
											if (colName1.IndexOf("-") == 0)
											{
												pos = colName1.IndexOf("-");
												strPass = colName1.Substring(pos + 1);
												colName1 = strPass;
											}
										}
										while (colName1.IndexOf(":") >= 0)
										{
											strPass = colName1.Substring(colName1.IndexOf(":"), 1);
											strPass = colName1.Replace(strPass, "");
											colName1 = strPass;
										}

										ss.Append("<td> " + HttpUtility.HtmlEncode(colName1) + " </td>");
									}
									else if (colName1.ToString().Contains("}"))
									{
										string first = colName1.Substring(colName1.IndexOf('}'), (colName1.Length - colName1.IndexOf('}')));
										ss.Append("<td> " + HttpUtility.HtmlEncode(first.ToString().Replace("}", "").Replace("{", "")) + " </td>");
									}
									else
									{
										ss.Append("<td> " + HttpUtility.HtmlEncode(colName1.ToString()) + " </td>");
									}

								}

								if (!isSrno & isColumnHeader)
								{
									if (oDS.Tables[tablecnt].Columns[i].ColumnName != "SL")
										ss.Append("<td> " + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Columns[i].ColumnName.ToString()) + " </td>");
								}
							}
							ss.Append("</tr>");
						}

						for (int j = 0; j <= oDS.Tables[tablecnt].Rows.Count - 1; j++)
						{
							bool Total = false;
							ss.Append("<tr style = " + excelTD.ToString() + ">");

							for (int k = 0; k <= oDS.Tables[tablecnt].Columns.Count - 1; k++)
							{
								if (!Total)
								{
									bool IsNumericValue = IsNumeric(oDS.Tables[tablecnt].Rows[j][k].ToString());
									string SUBTOTALCHECK = "";
									// Same SALES SUMMARY subtotal rule: the session key must name
									// a column present in every table.
									if (ReportTitle.Contains("SALES SUMMARY"))
									{
										string strColumnName = (String)HttpContext.Current.Session["SalesSubTotal"];
										if (strColumnName == null || strColumnName == "")
											SUBTOTALCHECK = "";
										else
											SUBTOTALCHECK = oDS.Tables[tablecnt].Rows[j][strColumnName].ToString();
									}

									string StrCheckTotal = oDS.Tables[tablecnt].Rows[j][k].ToString();

									if (isSrno & isColumnHeader)
									{
										if (SUBTOTALCHECK == "SUBTOTAL" || StrCheckTotal == "SUBTOTAL" || StrCheckTotal == "GRANDTOTAL")
										{
											if (IsNumericValue)
												if (oDS.Tables[tablecnt].Rows[j][k].ToString().Contains("."))
													ss.Append("<td style=" + excelTotal.ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
												else
													ss.Append("<td style=" + excelTotal.Replace("mso-number-format:0\\.00;", "").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
											else
												ss.Append("<td style=" + excelTotal.Replace("right", "left").ToString() + ">" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
										else
										{
											if (IsNumericValue)
											{
												if (oDS.Tables[tablecnt].Rows[j][k].ToString().Contains("."))
													ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
												else
													ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
											}
											else
											{
                                                if (oDS.Tables[tablecnt].Rows[j][k].ToString().IndexOf(":") >= 0)
                                                {
                                                    CallDurationValue = oDS.Tables[tablecnt].Rows[j][k].ToString().Trim();

                                                    if (oDS.Tables[tablecnt].Columns[k].ColumnName.ToUpper() == "TOTALCALLTIME")
                                                    {
                                                        DateTime callDurationTime = DateTime.ParseExact(CallDurationValue, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                                        // Durations under 07:30:00 are shown in red, for
                                                        // example "06:59:59"; "07:30:00" and later are shown
                                                        // plain.
                                                        if ( callDurationTime < DateTime.ParseExact("07:30:00", "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))
                                                        {
                                                            ss.Append("<td align=left style='color: red !important;'>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                        }
                                                        else
                                                        {
                                                            ss.Append("<td align=left>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ss.Append("<td align=left>" + HttpUtility.HtmlEncode(CallDurationValue) + "</td>");
                                                    }
                                                }
                                                else if (oDS.Tables[tablecnt].Rows[j][k].ToString().StartsWith("}"))
                                                {
                                                    ss.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString().Substring(oDS.Tables[tablecnt].Rows[j][k].ToString().IndexOf("}") + 1)) + "</td>");
                                                }
                                                else
                                                    ss.Append("<td align=left>" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
                                            }
										}
									}

									// Skips the GRANDTOTAL column and stops the row at a
									// GRANDTOTAL or AVAILABILITY cell, as in the compliance
									// export.
									if (isSrno && !isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "GRANDTOTAL")
										{
											string StrTotalName = oDS.Tables[tablecnt].Rows[j][k].ToString();
											if (StrTotalName == "GRANDTOTAL" || StrTotalName == "AVAILABILITY")
												Total = true;
											else
												ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
									if (!isSrno & isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "SL")
										{
											ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
									if (!isSrno && !isColumnHeader)
									{
										if (oDS.Tables[tablecnt].Columns[k].ColumnName != "SL" && oDS.Tables[tablecnt].Columns[k].ColumnName != "GRANDTOTAL")
										{
											string StrTotalName = oDS.Tables[tablecnt].Rows[j][k].ToString();
											if (StrTotalName == "GRANDTOTAL" || StrTotalName == "AVAILABILITY")
												Total = true;
											else
												ss.Append("<td >" + HttpUtility.HtmlEncode(oDS.Tables[tablecnt].Rows[j][k].ToString()) + "</td>");
										}
									}
								}
							}
							ss.Append("</tr>");
						}
					}
					ss.Append("</table>");
					WriteToLog("SelsalixMiniAttendanceReport_Export_Excel Function", "SelsalixMiniComplianceReport_Export_Excel End");
				}
			}
			catch (Exception ex)
			{
				WriteToLog("SelsalixMiniAttendanceReport_Export_Excel Function", ex.ToString());
			}
			// After a caught exception this returns the partial markup built so far.
			return ss.ToString();
		}
		#endregion
		}
	} // END NAMESPACE

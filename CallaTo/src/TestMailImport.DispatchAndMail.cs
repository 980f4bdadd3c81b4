/*
 * Turns a DataTable into CSV text, stores report rows in the database over ODBC, builds month and
 * financial-year date strings, and sends or queues report and password mails. Nearly every
 * database method reads the shared connectionString field and writes its result to a shared field
 * as well as returning it. ParseXML is one way that field gets filled, so it must hold a value
 * before getSettings, getControlName or updateFavouriteReport run. sendMail takes its sender and
 * SMTP details from getSettings and its body from the strSendMailAs, strOutput and strOutputBody
 * fields. Every step reports progress through WriteToLog.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.DirectoryServices;

namespace CallaTo
{
	public partial class TestMailImport
	{
		/// <summary>
		/// Returns the table as CSV text, and isSrno with isColumnHeader picks one of four ways to
		/// treat columns and cells. The CName argument is overwritten and never read. Only
		/// OdbcException is caught, so any other exception reaches the caller. Header lines end in
		/// "\n" and data rows end in "\r\n".
		/// </summary>
		public string Export_to_CSV(string CName, string ReportTitle, string Control, string WC, string Criteria, DataTable dt, bool isColumnHeader, bool isSrno)
		{

			CName = "";
			StringBuilder sb = null;
			WriteToLog("Export_to_CSV ", "Start");
			try
			{
				sb = new StringBuilder();
				int b = dt.Columns.Count;


				WriteToLog("Export_to_CSV ", "Before isColumnHeader If Condition");
				if (isColumnHeader)
				{
					// The title lines are pushed right by one comma per three columns. For
					// example, 9 columns give 3 commas, so the titles land in the fourth CSV
					// column, and fewer than 3 columns give no padding.
					int n = b / 3;
					string width = "";
					for (int i = 0; i < n; i++)
					{
						width = width + ",";
					}
					sb.Append(width + ReportTitle);
					sb.Append("\n");
					sb.Append(width + Control);
					sb.Append("\n");
					sb.Append(width + WC);
					sb.Append("\n");
					sb.Append(width + Criteria);
					sb.Append("\n");

					for (int i = 0; i <= dt.Columns.Count - 1; i++)
					{
						if (isSrno && isColumnHeader)
						{
							int startIndex = 0;
							int endIndex = 0;
							string str = dt.Columns[i].ColumnName.ToString();

							// Each segment from the first ":{" to the first "}" becomes "-", and a
							// "-" left at the start is dropped. Any remaining colons are then
							// removed. For example "A:{x}B" becomes "A-B", and ":{x}B" becomes
							// "-B" and then "B".
							if (str.IndexOf(":{") >= 0)
							{
								string x = "";
								while (str.IndexOf(":{") >= 0)
								{
									endIndex = str.IndexOf("}");
									startIndex = str.IndexOf(":{");
									x = str.Substring(startIndex, endIndex + 1 - startIndex);
									str = str.Replace(x, "-");

									if (str.IndexOf("-") == 0)
									{
										endIndex = str.IndexOf("-");
										x = str.Substring(endIndex + 1);
										str = x;
									}
								}

								while (str.IndexOf(":") >= 0)
								{
									// Replace removes every colon at once, so this loop makes only
									// one pass.
									x = str.Substring(str.IndexOf(":"), 1);
									x = str.Replace(x, "");
									str = x;
								}

								sb.Append(str);
								sb.Append(",");

							}
							else
							{
								sb.Append(str);
								sb.Append(",");
							}
						}

						// Without the isSrno flag, the SL column is left out of the header, and
						// the row branch at the same flags leaves it out of the data too, so the
						// columns stay aligned.
						if (!isSrno && isColumnHeader)
						{
							if (dt.Columns[i].ColumnName != "SL")
							{
								sb.Append(dt.Columns[i].ToString());
								sb.Append(",");
							}
						}
					}

					// Drops the comma after the last header name before the header line is ended.
					sb.Remove(sb.Length - 1, 1);
					sb.Append("\n");

				}

				WriteToLog("Export_to_CSV ", "After isColumnHeader If Condition, Before Writing Rows For Loop");
				for (int i = 0; i <= dt.Rows.Count - 1; i++)
				{
					// Set when a cell holds the text GRANDTOTAL or AVAILABILITY. Every later cell
					// in the row is then skipped, but cells already appended stay, so that row
					// comes out shorter.
					bool breakLoop = false;
					int endIndex;
					for (int j = 0; j <= dt.Columns.Count - 1; j++)
					{
						if (breakLoop)
							continue;
						// The same "{...}" cleanup as the header, but here a bare "{" triggers it
						// and colons are kept. For example "12{a}" becomes "12-".
						if (isSrno && isColumnHeader)
						{

							int startIndex = 0;
							endIndex = 0;
							string str = dt.Rows[i][j].ToString();
							if (str.IndexOf("{") >= 0)
							{
								string x = "";
								while (str.IndexOf("{") >= 0)
								{
									endIndex = str.IndexOf("}");
									startIndex = str.IndexOf("{");
									x = str.Substring(startIndex, endIndex + 1 - startIndex);
									str = str.Replace(x, "-");

									if (str.IndexOf("-") == 0)
									{
										endIndex = str.IndexOf("-");
										x = str.Substring(endIndex + 1);
										str = x;
									}

								}

								sb.Append(str);
								sb.Append(",");
							}
							else
							{
								sb.Append(dt.Rows[i][j].ToString());
								sb.Append(",");
							}

						} 


						// With isSrno but no header, the GRANDTOTAL column is skipped and a marker
						// value ends the row.
						if (isSrno && !isColumnHeader)
						{
							if (dt.Columns[j].ColumnName != "GRANDTOTAL")
							{
								string lastRowValue = dt.Rows[i][j].ToString();
								if (lastRowValue == "GRANDTOTAL" || lastRowValue == "AVAILABILITY")
									breakLoop = true;
								else
								{
									sb.Append(dt.Rows[i][j].ToString());
									sb.Append(",");
								}
							}
						}

						if (!isSrno && isColumnHeader)
						{
							if (dt.Columns[j].ColumnName != "SL")
							{
								sb.Append(dt.Rows[i][j].ToString());
								sb.Append(",");
							}
						}

						// With neither flag, both the SL and GRANDTOTAL columns are left out and
						// marker values still end the row.
						if (!isSrno && !isColumnHeader)
						{
							if (dt.Columns[j].ColumnName != "SL" && dt.Columns[j].ColumnName != "GRANDTOTAL")
							{
								string lastRowValue = dt.Rows[i][j].ToString();
								if (lastRowValue == "GRANDTOTAL" || lastRowValue == "AVAILABILITY")
									breakLoop = true;
								else
								{
									sb.Append(dt.Rows[i][j].ToString());
									sb.Append(",");
								}
							}
						}
					}
					// Removes the trailing comma from the row just written and ends it with CRLF.
					if (sb.Length != 0)
					{
						sb.Remove(sb.Length - 1, 1);
						sb.Append("\r\n");
					}
				}
				WriteToLog("Export_to_CSV ", "After Writing Rows For Loop");
				
			}
			catch (OdbcException ex)
			{
				WriteToLog("Inside Export_to_CSV()", ex.ToString());
			}
			WriteToLog("Export_to_CSV ", "End");
			return sb.ToString();

		} //function ends

		/// <summary>
		/// Adds one row of (Id, trimmed WhereClause) to STOREDPROCEDUREWHERECLAUSE inside a
		/// transaction. On an ODBC error it rolls back and writes the message to the console, and
		/// it returns nothing, so the caller cannot see the failure. A null WhereClause throws
		/// NullReferenceException, which this catch does not handle.
		/// </summary>
		public void InsertTimeStamp(string ConnectionString, string Id, string WhereClause)
		{
			OdbcConnection dbCon = new OdbcConnection();
			OdbcCommand cmd = new OdbcCommand();
			OdbcTransaction tran = null;

			try
			{
				dbCon.ConnectionString = ConnectionString;
				dbCon.Open();

				tran = dbCon.BeginTransaction();
				cmd.Connection = dbCon;
				cmd.Transaction = tran;

				string query = "Insert Into STOREDPROCEDUREWHERECLAUSE Values(?,?)";
				cmd.CommandText = query;

				// ODBC binds "?" markers by position, so the order of these Add calls must match
				// the table's two columns, because the insert names no columns.
				cmd.Parameters.Add(new OdbcParameter("Id", OdbcType.VarChar)).Value = Id;
				cmd.Parameters.Add(new OdbcParameter("WhereClause", OdbcType.NVarChar)).Value = WhereClause.Trim();
				cmd.ExecuteNonQuery();
				tran.Commit();
			}
			catch (OdbcException ex)
			{
				if (tran != null)
				{
					tran.Rollback();
				}
				Console.WriteLine(ex.Message);
			}
			finally
			{
				dbCon.Close();
			}

		} //function ends

		/// <summary>
		/// Sets currentMonthFromDate and currentMonthToDate to the first and last day of this month
		/// as day-Mon-year text. For example, any day in February of a leap year gives
		/// "1-Feb-&lt;year&gt;" and "29-Feb-&lt;year&gt;". The first day is not zero-padded.
		/// </summary>
		public void getCurrentMonth()
		{
			DateTime now = DateTime.Today;
			DateTime date1 = new DateTime(now.Year, now.Month, 1);
			currentMonthFromDate = date1.Day.ToString() + "-" + getMonthInWords(date1.Month) + "-" + date1.Year.ToString();

			date1 = date1.AddMonths(1);
			// Going to the first of next month and back one day lands in the same month, so
			// DaysInMonth gives its last day number.
			date1 = date1.AddDays(-1);
			currentMonthToDate = DateTime.DaysInMonth(date1.Year, date1.Month).ToString() + "-" + getMonthInWords(date1.Month) + "-" + date1.Year.ToString();

		} // Function ends

		/// <summary>
		/// Sets currentYearFromDate and currentYearToDate to a year that starts in FirstMonth,
		/// which must lie in 1 to 12 or the DateTime constructor throws. For example, with
		/// FirstMonth 4: in month 2 the range is "01-Apr-&lt;year-1&gt;" to "31-Mar-&lt;year&gt;",
		/// and in month 5 it is "01-Apr-&lt;year&gt;" to "31-Mar-&lt;year+1&gt;". With FirstMonth 1
		/// the year-before branch never runs and the range ends "31-Dec" of this year.
		/// </summary>
		public void getCurrentYear()
		{
			DateTime now = DateTime.Today;
			if (now.Month < FirstMonth)
				currentYearFromDate = "01" + "-" + getMonthInWords(FirstMonth) + "-" + (now.Year - 1).ToString();
			else
				currentYearFromDate = "01" + "-" + getMonthInWords(FirstMonth) + "-" + now.Year.ToString();

			if (now.Month < FirstMonth)
			{
				DateTime month = new DateTime(now.Year, FirstMonth, 1);
				// Subtracting one day from the first of FirstMonth gives the last day of the month
				// before it, and handles month lengths and leap years.
				TimeSpan span = new TimeSpan(1 * 24, 0, 0);
				DateTime dt = month.Subtract(span);
				currentYearToDate = dt.Day.ToString() + "-" + getMonthInWords(dt.Month) + "-" + dt.Year.ToString();
			}
			else
			{
				DateTime month = new DateTime(now.Year + 1, FirstMonth, 1);
				TimeSpan span = new TimeSpan(1 * 24, 0, 0);
				DateTime dt = month.Subtract(span);
				currentYearToDate = dt.Day.ToString() + "-" + getMonthInWords(dt.Month) + "-" + dt.Year.ToString();
			}
		} // Function ends


		/// <summary>
		/// Maps 1 to 12 onto three-letter English month names. Any other value gives "", so a date
		/// built from it would read like "1--2024".
		/// </summary>
		public string getMonthInWords(int month)
		{
			String strMonth = "";
			switch (month)
			{
				case 1:
					strMonth = "Jan";
					break;
				case 2:
					strMonth = "Feb";
					break;
				case 3:
					strMonth = "Mar";
					break;
				case 4:
					strMonth = "Apr";
					break;
				case 5:
					strMonth = "May";
					break;
				case 6:
					strMonth = "Jun";
					break;
				case 7:
					strMonth = "Jul";
					break;
				case 8:
					strMonth = "Aug";
					break;
				case 9:
					strMonth = "Sep";
					break;
				case 10:
					strMonth = "Oct";
					break;
				case 11:
					strMonth = "Nov";
					break;
				case 12:
					strMonth = "Dec";
					break;
				default:
					strMonth = "";
					break;
			}
			return (strMonth);
		} // Function ends

		/// <summary>
		/// Same mapping as getMonthInWords but with full month names. Out-of-range values again
		/// give "".
		/// </summary>
		public string getMonthInFullWords(int month)
		{
			String strMonth = "";
			switch (month)
			{
				case 1:
					strMonth = "January";
					break;
				case 2:
					strMonth = "February";
					break;
				case 3:
					strMonth = "March";
					break;
				case 4:
					strMonth = "April";
					break;
				case 5:
					strMonth = "May";
					break;
				case 6:
					strMonth = "June";
					break;
				case 7:
					strMonth = "July";
					break;
				case 8:
					strMonth = "August";
					break;
				case 9:
					strMonth = "September";
					break;
				case 10:
					strMonth = "October";
					break;
				case 11:
					strMonth = "November";
					break;
				case 12:
					strMonth = "December";
					break;
				default:
					strMonth = "";
					break;
			}
			return (strMonth);
		} // Function ends


		/// <summary>
		/// Reads Name from ControlMaster for the given id and also stores it in the controlName
		/// field. It returns "" when no row matches or when an ODBC error occurs, since the catch
		/// is empty.
		/// </summary>
		private string getControlName(decimal ControlId)
		{
			OdbcConnection conn = null;
			OdbcCommand cmd = null;

			OdbcDataReader dr = null;
			try
			{
				controlName = "";
				// Floor removes the fraction, so the id written into the query text is a whole
				// number such as 12 for 12.7 and carries no decimal separator.
				ControlId = decimal.Floor(ControlId);
				string query = "Select Name From ControlMaster Where Id = " + ControlId.ToString();
				conn = new OdbcConnection(connectionString);
				conn.Open();
				cmd = new OdbcCommand(query, conn);
				dr = cmd.ExecuteReader();
				if (dr.Read())
					controlName = dr["Name"].ToString();
			}
			catch (OdbcException)
			{

			}
			finally
			{
				if (conn != null)
					conn.Close();
				if (cmd != null)
					cmd.Dispose();
			}

			return (controlName);

		} //Function Ends

		/// <summary>
		/// Sends a trimmed control id to its report routine. Each routine gets the shared Criteria
		/// field and ExcelDataset, so Criteria must be set first. Ids not listed, such as "514" or
		/// "518", do nothing.
		/// </summary>
		public void CallStoredProcedure(string ControlId, string ExcelDataset)
		{
			switch (ControlId.Trim())
			{
				case "500":
					executeFavoriteQueries(Criteria, ExcelDataset);
					break;

				case "501":
					executeSalesStoredProcedure(Criteria, ExcelDataset);
					break;
				case "502":
					executePurchaseStoredProcedure(Criteria, ExcelDataset);
					break;
				case "503":
					executeStockAnalysisStoredProcedure(Criteria, ExcelDataset);
					break;
				case "504":
					executeStockAndSalesStoredProcedure(Criteria, ExcelDataset);
					break;
				case "505":
					executeTargetVsAchievementStoredProcedure(Criteria, ExcelDataset);
					break;
				case "506":
					executeDistributorStatusStoredProcedure(Criteria, ExcelDataset);
					break;
				case "507":
					executeMTDReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "508":
					executeTSEUniverseStoredProcedure(Criteria, ExcelDataset);
					break;
				case "509":
					executeCurrentSalesStatusStoredProcedure(Criteria, ExcelDataset);
					break;
				case "510":
					executeBrandWiseAvailabilityStoredProcedure(Criteria, ExcelDataset);
					break;
				case "511":
					executeAreaJumpingReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "512":
					executeSchemeClubbingReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "513":
					executeTargetVsAchivementReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "515":
					executeKFUltraTrackingReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "516":
					executeKFUltraTrackingReportStoredProcedurePara(Criteria, ExcelDataset);
					break;
				case "517":
					executeMTDYTDAvailabilityStoredProcedurePara(Criteria, ExcelDataset);
					break;
				case "519":
					executeProductLaunchingTalnerex(Criteria, ExcelDataset);
					break;
				case "525":
					executeInvoiceCountStoredProcedure(Criteria, ExcelDataset);
					break;
				case "527":
					executeDistributorFileUploadStatus(Criteria, ExcelDataset);
					break;
				case "529":
					executeDistributorReOrderLevel(Criteria, ExcelDataset);
					break;
				case "531":
					executeAvailabilityAnalysisStoredProcedure(Criteria, ExcelDataset);
					break;
				case "537":
					executeCurrentSalesStatusParaStoredProcedure(Criteria, ExcelDataset);
					break;
				case "538":
					executeNewCustomerStoredProcedure(Criteria, ExcelDataset);
					break;
				case "539":
					executeClosedCustomerStoredProcedure(Criteria, ExcelDataset);
					break;
				case "544":
					executeUnBilledOutletReportStoredProcedure(Criteria, ExcelDataset);
					break;
				case "546":
					executeCustomerAreaJumpingReportStoredProcedure(Criteria, ExcelDataset);
					break;

			}



		} //Function Ends

		/// <summary>
		/// Sets ExecutedOn to today's date as text, with the month written per the current culture,
		/// on rows matching id, userId and controlId. A null id or userId is sent as "", so it
		/// matches only empty values. ODBC errors are logged and not rethrown.
		/// </summary>
		private void updateFavouriteReport(string id, decimal controlId, string userId)
		{
			WriteToLog("updateFavouriteReport", "Begin");
			OdbcConnection conn = null;
			OdbcCommand cmd = null;
			string query = "";

			try
			{
				WriteToLog("updateFavouriteReport", "Before Update FavouriteReport");
				conn = new OdbcConnection(connectionString);
				conn.Open();
				// The four "?" markers are filled in the order of the Add calls below, so that
				// order must stay ExecutedOn, Id, userId, controlId.
				query = "Update FavouriteReport Set ExecutedOn = ?";
				query = query + " Where Id = ? and ";
				query = query + "userId = ? and ";
				query = query + "controlId = ?";
				cmd = new OdbcCommand(query, conn);
				cmd.Parameters.Add(new OdbcParameter("ExecutedOn", OdbcType.VarChar)).Value = DateTime.Today.ToString("yyyy-MMM-dd");
				cmd.Parameters.Add(new OdbcParameter("Id", OdbcType.VarChar)).Value = id ?? string.Empty;
				cmd.Parameters.Add(new OdbcParameter("userId", OdbcType.VarChar)).Value = userId ?? string.Empty;
				cmd.Parameters.Add(new OdbcParameter("controlId", OdbcType.Decimal)).Value = controlId;
				cmd.ExecuteNonQuery();
				WriteToLog("updateFavouriteReport", "After Update FavouriteReport");

			}
			catch (OdbcException ex)
			{
				WriteToLog("UpdateFavouriteReport", ex.Message + " --- " + ex.InnerException?.ToString());
			}
			finally
			{
				if (conn != null)
					conn.Close();
				if (cmd != null)
					cmd.Dispose();
			}
			WriteToLog("updateFavouriteReport", "End");

		} //Function Ends

		/// <summary>
		/// Looks up a key in the Settings table and returns its Name, also storing it in
		/// settingName. It returns "" when the key is absent or an ODBC error is logged. A null Id
		/// throws at Trim, which this catch does not handle.
		/// </summary>
		public string getSettings(string Id)
		{
			OdbcConnection conn = null;
			OdbcCommand cmd = null;
			OdbcDataReader dr = null;
			try
			{
				settingName = "";
				conn = new OdbcConnection(connectionString);
				conn.Open();
				string query = "Select Name From Settings Where Id = ?";
				cmd = new OdbcCommand(query, conn);
				cmd.Parameters.Add(new OdbcParameter("Id", OdbcType.VarChar)).Value = Id.Trim();
				dr = cmd.ExecuteReader();
				if (dr.Read())
					settingName = dr["Name"].ToString();
			}
			catch (OdbcException ex)
			{
				WriteToLog("getSettings", ex.Message);
			}
			finally
			{
				if (conn != null)
					conn.Close();
				if (cmd != null)
					cmd.Dispose();
			}
			return (settingName);

		} //Function Ends

		/// <summary>
		/// Does not send anything. It adds a mail entry to the pending-mail XML file named by the
		/// SAPLMAILERPATH setting, using insertXmlNodePendingMail, and returns that call's result.
		/// Any exception is logged and gives false.
		/// </summary>
		public bool sendMailAboutPassword(string emailId, string password, string userName, string loginId)
		{
			string companyName = string.Empty;
			try
			{
				string strFileName = getSettings("SAPLMAILERPATH");
				companyName = getSettings("COMPANYNAME");

				ImportXmlData f = new ImportXmlData();
				WriteToLog("WriteToPendingXML ", "Start");
				ImportXmlData.PendingMailXML xmlitem = new ImportXmlData.PendingMailXML();

				// Every entry written here gets the same ID of "1".
				xmlitem.ID = "1";
				xmlitem.ScheduledDateTime = DateTime.Now.ToString();
				xmlitem.MailFrom = getSettings("MAILFROM");
				xmlitem.MailTo = emailId;
				xmlitem.MailCC = "";
				xmlitem.MailBCC = "";
				xmlitem.MailBodyFormat = "TEXT";
				xmlitem.MailImportance = "NORMAL";
				xmlitem.MailAs = "BODY";
				xmlitem.MailAttachmentsPath = "";
				xmlitem.MailSubjet = "User Registration for " + companyName;
				xmlitem.MailBody = "Dear <b>" + userName + " of " + companyName + ",</b> Your User Name : <b>" + loginId + "</b>  and Password : <b>" + password + "</b>.";
				xmlitem.SentOn = "";
				xmlitem.ZipAttachement = "";

				//Writing to Pending Mail XML
				bool blnXmlOperation = f.insertXmlNodePendingMail(strFileName, xmlitem);
				if (blnXmlOperation)
				{
					WriteToLog("WriteToPendingXML ", "Entry Added Successfully for EmailId " + emailId);
					return true;
				}
				else
				{
					WriteToLog("WriteToPendingXML ", "Entry Adding Failed");
					return false;
				}
			}
			catch (Exception ex)
			{
				WriteToLog("Error Password Sending Mail 100 ", ex.Message);
				// Walks the full inner-exception chain so each nested cause gets its own log entry
				// after the outer message.
				while (ex.InnerException != null)
				{
					WriteToLog("Error Password Sending Mail 200 ", ex.InnerException.ToString());
					ex = ex.InnerException;
				}
				return false;


			}


		}

		/// <summary>
		/// Sends a report mail through SMTP with SSL and returns true. Any failure returns false
		/// after logging, including a SMTPPORTNO setting that int.Parse cannot read or a null
		/// fullFilePath.
		/// </summary>
		public bool sendMail(string emailId, string fullFilePath, string reportTitle)
		{
			WriteToLog("sendMail", "Begin");
			string smtpAuthenticate = "";
			string portNo = "";
			string smtpUserName = "";
			string smtpPassword = "";
			try
			{
				// Only an empty title is replaced. A null title stays null.
				if (reportTitle == "") reportTitle = "ESpirit Report";
				WriteToLog("sendMail", "Before Settind MailMessage");
				mailMessage = new MailMessage();
				mailMessage.From = new MailAddress(getSettings("MAILFROM"));
				mailMessage.To.Add(emailId);
				mailMessage.Subject = reportTitle;
				mailMessage.IsBodyHtml = true;
				// In mode "1" the generated output is the body. Otherwise strOutputBody is used,
				// or "Report" when that is empty.
				if (strSendMailAs == "1")
					mailMessage.Body = strOutput;
				else
				{
					if (strOutputBody != "")
						mailMessage.Body = strOutputBody;
					else
						mailMessage.Body = "Report";
				}

				mailMessage.Priority = MailPriority.Normal;
				smtpAuthenticate = getSettings("SMTPAUTHENTICATE");
				smtpUserName = getSettings("SMTPUSERNAME");
				smtpPassword = getSettings("SMTPPASSWORD");
				portNo = getSettings("SMTPPORTNO");
				WriteToLog("sendMail", "Before If Smtp Server, Password");

				WriteToLog("sendMail", "After If Smtp Server, Password, Before Attachmente");
				// Only mode "2" attaches a file: the zip that Zip makes from fullFilePath, and
				// only when the returned path is longer than one character.
				if (strSendMailAs == "2")
				{
					if (fullFilePath.Trim().Length > 1)
					{
						string zipPath = Zip(fullFilePath.Trim());
						if (zipPath.Trim().Length > 1)
						{
							mailAttach = new Attachment(zipPath.Trim());
							mailMessage.Attachments.Add(mailAttach);
						}
					}
				}
				WriteToLog("Attach Path ", fullFilePath.Trim());

				SmtpClient smtp = new SmtpClient(getSettings("SMTPSERVER"));
				WriteToLog("Mail To ", emailId);
				smtp.EnableSsl = true;
				// Setting UseDefaultCredentials replaces the client's Credentials, so it has to
				// come before Credentials is assigned or the user name and password would be lost.
				smtp.UseDefaultCredentials = false; //Please Do Not Change String Sequence
				smtp.Host = getSettings("SMTPSERVER");
				smtp.Credentials = new NetworkCredential(smtpUserName, smtpPassword);
				smtp.Port = int.Parse(portNo);
				smtp.Send(mailMessage);
				WriteToLog("sendMail", "Mail Send Successfully");
				WriteToLog("sendMail", "End");
				return true;
			}
			catch (Exception ex)
			{
				WriteToLog("Error Sending Mail 100 ", ex.Message);
				while (ex.InnerException != null)
				{
					WriteToLog("Error Sending Mail 200 ", ex.InnerException.ToString());
					ex = ex.InnerException;
				}
				return false;


			}

		}

		/// <summary>
		/// Reads an XML config file and stores the value attribute of any element whose key
		/// attribute is ConnectionString or SqlConnectionString. A later match overwrites an
		/// earlier one. Only XmlException is logged, so other errors reach the caller.
		/// </summary>
		private void ParseXML(string completePath)
		{
			try
			{
				XmlTextReader reader = new XmlTextReader(completePath);
				// With a null resolver, external resources such as DTDs are not fetched while
				// reading.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					System.Xml.XmlNodeType nType = reader.NodeType;

					// if node type is an element
					switch (nType)
					{
						case System.Xml.XmlNodeType.Element:
							if (reader.HasAttributes)
							{
								for (int i = 0; i < reader.AttributeCount; i++)
								{
									reader.MoveToAttribute(i);
									if (reader.Name == "key" && reader.Value == "ConnectionString")
									{
										// Moves to the next attribute, so value must come right
										// after key on the element. The increment also stops the
										// loop from checking that value attribute again.
										i++;
										reader.MoveToAttribute(i);
										if (reader.Name == "value")
										{
											connectionString = reader.Value;
										}
									}
									else if (reader.Name == "key" && reader.Value == "SqlConnectionString")
									{
										i++;
										reader.MoveToAttribute(i);
										if (reader.Name == "value")
										{
											SqlConnectionString = reader.Value;
										}
									}
								} //for loop
							} // if reader.hasattributes
							break;
					} // switch
				} //while
			} //try
			catch (XmlException ex)
			{
				WriteToLog("ParseXML", ex.Message);
			}

		} //function ends

		/// <summary>
		/// Adds two lines to the log file, a timestamp and then "function ### message". logFilePath
		/// and logFile are joined with no separator, so logFilePath must end with one. All
		/// exceptions are swallowed, so logging never stops the caller.
		/// </summary>
		public void WriteToLog(string FunctionName, string message)
		{
			try
			{
				// Writing to Log file
				TextWriter errorLog;
				if (!File.Exists(logFilePath + logFile))
				{
					FileStream fs = File.Create(logFilePath + logFile);
					fs.Close();
				}
				errorLog = new StreamWriter(logFilePath + logFile, true);
				errorLog.WriteLine(System.DateTime.Now);
				errorLog.WriteLine(FunctionName + " ### " + message);
				errorLog.Close();
			}
			catch (Exception)
			{
			}

		} //Function Ends

		/// <summary>
		/// Opens the IIS metabase through ADSI for the site with id 1 on serverName and returns the
		/// children of its Root entry of the virtualDirectorySchemaName class. The opened entry
		/// stays in the iisServer field. Any failure is thrown again, wrapped in a general
		/// Exception that keeps the original as its inner exception.
		/// </summary>
		public DirectoryEntries getVirtualDirectories()
		{
			DirectoryEntry root = null;
			try
			{
				iisServer = new DirectoryEntry("IIS://" + serverName + "/W3SVC/1");
				root = iisServer.Children.Find("Root", virtualDirectorySchemaName);

				return root.Children;
			}
			catch (Exception e)
			{
				throw new Exception("Error while retrieving virtual directories.", e);
			}
		} //Function Ends

	} //Class Ends
}

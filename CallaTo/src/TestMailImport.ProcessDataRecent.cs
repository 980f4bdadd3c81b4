/*
 * Rebuilds a saved report's filter criteria for a chosen date range, then runs the report through
 * CallStoredProcedure. processDataRecent reads the criteria text and control id from RecentReport.
 * In Dataset mode it strips old date values and inserts either named range tokens or literal
 * dates, depending on selectOption and on whether the criteria uses ">=" comparisons or FRDT/TODT
 * markers. In other modes with option 7 it adds or replaces a day-of-month limit instead. Instance
 * fields carry the state: the connection, command and reader, trialCriteria, and the range fields
 * filled by the getXxx helpers. Errors are logged rather than rethrown, and the finally block
 * closes resources and, for Excel, copies the log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mail;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Configuration;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// ExcelDataset picks the mode. "Dataset" enables the date rewriting; any other value only
        /// takes the day-limit branch when selectOption is 7, and "Excel" also copies the log in
        /// finally. nDays is parsed only for option 4 in Dataset mode and for option 7 otherwise.
        /// frmDt and toDt may be overwritten with a computed range.
        /// </summary>
        public void processDataRecent(string ExcelDataset, string strUserId, string ReportId, int selectOption, string nDays, string frmDt, string toDt)
        {
            // If no row matches, controlId stays empty, and Convert.ToDecimal("") throws
            // FormatException. The general catch logs it, so the stored procedure is not called.
            string controlId = "";
            pubReportId = ReportId;
            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];

            WriteToLog("ProcessData", "Begin");

            try
            {
                WriteToLog("ProcessData", "Scanning FavouriteReport");
                errorPosition = "Scanning FavouriteReport";
                // new DateTime() is DateTime.MinValue, so lastSentDate is reset for this run.
                lastSentDate = new DateTime();
                // MTDDate keeps toDt exactly as the caller passed it, because the switches below
                // may replace toDt with a computed range end.
                MTDDate = toDt;

                WriteToLog("ProcessData", "Before Executing Favourite Report Select Query");
                // The connection is created fresh on each call and kept in a field, so the Closed
                // check holds and Open runs.
                mailConn = new OdbcConnection(connectionString);
                if (mailConn.State == System.Data.ConnectionState.Closed)
                    mailConn.Open();


                // ODBC binds parameters by position, so the single ? receives ReportId and the
                // "@Id" name plays no part in matching. If several rows match, the loop keeps the
                // last row's values. If none match, trialCriteria keeps whatever the field already
                // held.
                com = new OdbcCommand("select criteria,ControlId from RecentReport where Id=?", mailConn);
                com.Parameters.AddWithValue("@Id", ReportId);
                reader = com.ExecuteReader();
                while (reader.Read())
                {
                    trialCriteria = reader["Criteria"].ToString();
                    controlId = reader["controlid"].ToString();
                }

                // Only the exact, case-sensitive string "Dataset" enters the criteria rewriting.
                if (ExcelDataset == "Dataset")
                {
                    // A non-empty date that cannot be parsed throws here, before any rewriting.
                    // The catch logs it, and the stored procedure is skipped. Null or empty values
                    // pass.
                    EnsureDateText(frmDt);
                    EnsureDateText(toDt);


                    if (controlId == "503.000")   ////if report type is of Product dispatch Programme
                    {
                        int lastToDate = 0;
                        // Everything after the last colon is replaced with frmDt. For example,
                        // "A:B:old" gives LastIndexOf 3, so lastToDate is 4; Remove(4) leaves
                        // "A:B:", and frmDt is appended. With no colon, lastToDate is 0 and the
                        // whole criteria becomes frmDt.
                        lastToDate = trialCriteria.LastIndexOf(":") + 1;
                        trialCriteria = trialCriteria.Remove(lastToDate);
                        trialCriteria = trialCriteria.Insert(lastToDate, frmDt);
                    }
                    else
                    {
                        // The empty branches for 507, 510, 511, 513, 515, 516 and 521 leave the
                        // loaded criteria untouched, so those reports run with their stored text.
                        if (controlId == "507.000")   ////if report type is of Dispatch forecast vs Actual
                        {
                        }
                        else
                        {
                            if (controlId == "510.000")   ////if report type is of Customerwise Job Register
                            {
                            }
                            else
                            {

                                if (controlId == "511.000")   ////if report type is of Todays Production Isuse vs Budget Comparison(BOM)
                                {
                                }
                                else if (controlId == "513.000")   ////if report type is of Todays Godown Stock
                                {
                                }
                                else if (controlId == "515.000")   ////if report type is of Performance Report (Offenders - Selected Parameters)
                                {
                                }
                                else if (controlId == "516.000")   ////if report type is of Performance Report (Backlog Index)
                                {
                                }
                                else if (controlId == "519.000")   //produaction plan vs actual
                                {
                                    // 519 appends an underscore and then the caller's toDt, while
                                    // 520 below appends toDt with no separator.
                                    trialCriteria += "_" + toDt;
                                }
                                else if (controlId == "520.000")   //booked job register
                                {
                                    trialCriteria += toDt;
                                }
                                else if (controlId == "521.000")   //job schedule vs production
                                {
                                }
                                else
                                {
                                    // Braces mark tokens like the ones inserted below, and the
                                    // first two {...} groups are cut out. For example, with
                                    // "d>={a} and d<={b}", "{" is at 3 and "}" at 5, so
                                    // Remove(3,3) gives "d>= and d<={b}". The second pass then
                                    // gives "d>= and d<=".
                                    if (trialCriteria.Contains("{"))
                                    {
                                        frmstartIndex = trialCriteria.IndexOf("{");
                                        frmendIndex = trialCriteria.IndexOf("}");
                                        trialCriteria = trialCriteria.Remove(frmstartIndex, frmendIndex - frmstartIndex + 1);    //remove from date from trialCriteria
                                        tostartIndex = trialCriteria.IndexOf("{");
                                        toendIndex = trialCriteria.IndexOf("}");
                                        trialCriteria = trialCriteria.Remove(tostartIndex, toendIndex - tostartIndex + 1);    //remove to date from trialCriteria
                                    }
                                    else
                                    {
                                        // Without braces, 13 characters are removed starting at
                                        // the first double quote, and then again at the next
                                        // double quote if one remains. Nothing is removed when
                                        // frmDt is empty.
                                        if (frmDt != "")
                                        {
                                            frmstartIndex = trialCriteria.IndexOf('"');
                                            trialCriteria = trialCriteria.Remove(frmstartIndex, 13);

                                            if (trialCriteria.Contains(Convert.ToString('"')))
                                            {
                                                tostartIndex = trialCriteria.IndexOf('"');
                                                trialCriteria = trialCriteria.Remove(tostartIndex, 13);
                                            }
                                        }
                                    }
                                    // The from value goes right after the first ">=" and the to
                                    // value right after the first "<=". "<=" is searched only
                                    // after the first insert, so its index accounts for the text
                                    // that insert added.
                                    if (trialCriteria.Contains(">="))
                                    {
                                        insertStart = trialCriteria.IndexOf(">=");
                                        // Options 0 to 6 insert a pair of named tokens and call a
                                        // helper whose output fields are then copied into frmDt
                                        // and toDt, so each helper must run before those fields
                                        // are read. Option 7 inserts the given dates, option 8
                                        // does so only when frmDt is set, and any other value
                                        // inserts nothing.
                                        switch (selectOption)
                                        {
                                            case 0:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frmn}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{tomn}");
                                                this.getCurrentMonth();
                                                frmDt = currentMonthFromDate;
                                                toDt = currentMonthToDate;
                                                break;
                                            case 1:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{fryr}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{toyr}");
                                                this.getCurrentYear();
                                                frmDt = currentYearFromDate;
                                                toDt = currentYearToDate;
                                                break;
                                            case 2:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpmn}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topmn}");
                                                this.getPreviousMonth();
                                                frmDt = PreviousFromMonth;
                                                toDt = PreviousToMonth;
                                                break;
                                            case 3:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpyr}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topyr}");
                                                this.getPreviousYear();
                                                frmDt = PreviousFromYear;
                                                toDt = PreviousToYear;
                                                break;
                                            case 4:
                                                // nDays is parsed and re-formatted, so "07" yields
                                                // the token "{frndt, 7}" and getLastNDays(7). A
                                                // non-numeric value throws FormatException, which is
                                                // logged.
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frndt, " + Int32.Parse(nDays).ToString() + "}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{tondt,0}");
                                                this.getLastNDays(Int32.Parse(nDays));
                                                frmDt = FromNDays;
                                                toDt = ToNDays;
                                                break;
                                            case 5:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frwk}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{towk}");
                                                this.getCurrentWeek();
                                                frmDt = CurrentWeekFrom;
                                                toDt = CurrentWeekTo;
                                                break;
                                            case 6:
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpwk}");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topwk}");
                                                this.getPreviousWeek();
                                                frmDt = PreviousWeekFrom;
                                                toDt = PreviousWeekTo;
                                                break;
                                            case 7:
                                                // Each date is wrapped in two single quotes on each
                                                // side, and the from value also gets a space before
                                                // and after.
                                                trialCriteria = trialCriteria.Insert(insertStart + 2, " ''" + frmDt + "'' ");
                                                insertEnd = trialCriteria.IndexOf("<=");
                                                trialCriteria = trialCriteria.Insert(insertEnd + 2, "''" + toDt + "''");
                                                break;
                                            case 8:
                                                // When frmDt is non-empty, both dates go in double
                                                // quotes, each followed by a space.
                                                if (frmDt != "")
                                                {
                                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "\"" + frmDt + "\" ");
                                                    insertEnd = trialCriteria.IndexOf("<=");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "\"" + toDt + "\" ");
                                                }
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Criteria without ">=" place values five characters past
                                        // the start of FRDT, that is, after the four letters and
                                        // the one character that follows. For example, "FRDT:x"
                                        // with FRDT at 0 becomes "FRDT:{frmn}x". Here the helpers
                                        // run before the insert, which does not change the tokens.
                                        insertStart = trialCriteria.IndexOf("FRDT");
                                        switch (selectOption)
                                        {
                                            case 0:
                                                this.getCurrentMonth();
                                                frmDt = currentMonthFromDate;
                                                toDt = currentMonthToDate;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frmn}");
                                                // TODT is located only after the FRDT insert, so its
                                                // index reflects the shifted text. If TODT is
                                                // absent, only the from value is added.
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{tomn}");
                                                }
                                                break;
                                            case 1:
                                                this.getCurrentYear();
                                                frmDt = currentYearFromDate;
                                                toDt = currentYearToDate;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{fryr}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{toyr}");
                                                }
                                                break;
                                            case 2:
                                                this.getPreviousMonth();
                                                frmDt = PreviousFromMonth;
                                                toDt = PreviousToMonth;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frpmn}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{topmn}");
                                                }
                                                break;
                                            case 3:
                                                this.getPreviousYear();
                                                frmDt = PreviousFromYear;
                                                toDt = PreviousToYear;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frpyr}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{topyr}");
                                                }
                                                break;
                                            case 4:
                                                this.getLastNDays(Int32.Parse(nDays));
                                                frmDt = FromNDays;
                                                toDt = ToNDays;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frndt, " + Int32.Parse(nDays).ToString() + "}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{tondt,0}");
                                                }
                                                break;
                                            case 5:
                                                this.getCurrentWeek();
                                                frmDt = CurrentWeekFrom;
                                                toDt = CurrentWeekTo;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frwk}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{towk}");
                                                }
                                                break;
                                            case 6:
                                                this.getPreviousWeek();
                                                frmDt = PreviousWeekFrom;
                                                toDt = PreviousWeekTo;
                                                if (insertStart > -1)
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "{frpwk}");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, "{topwk}");
                                                }
                                                break;
                                            case 7:
                                                // Options 7 and 8 in this branch wrap dates in
                                                // double quotes with spaces, not the doubled single
                                                // quotes used in the ">=" branch.
                                                trialCriteria = trialCriteria.Insert(insertStart + 5, " \"" + frmDt + "\" ");
                                                if (trialCriteria.Contains("TODT"))
                                                {
                                                    insertEnd = trialCriteria.IndexOf("TODT");
                                                    trialCriteria = trialCriteria.Insert(insertEnd + 5, " \"" + toDt + "\" ");
                                                }
                                                break;

                                            case 8:
                                                if (frmDt != "")
                                                {
                                                    trialCriteria = trialCriteria.Insert(insertStart + 5, "\"" + frmDt + "\" ");
                                                    if (trialCriteria.Contains("TODT"))
                                                    {
                                                        insertEnd = trialCriteria.IndexOf("TODT");
                                                        trialCriteria = trialCriteria.Insert(insertEnd + 5, "\"" + toDt + "\" ");
                                                    }
                                                }
                                                break;

                                        }
                                    }
                                    // For 505, a quoted date after "FRDT:" is replaced with frmDt,
                                    // which by now may hold the computed range start. The index +6
                                    // points past the quote, and Remove(insertStart - 1, 13)
                                    // starts at the quote itself. frmDt plus a space then goes in
                                    // the same place, and TODT is handled the same way with toDt.
                                    if (controlId == "505.000" && trialCriteria.Contains("FRDT:\""))   ////sales report
                                    {
                                        insertStart = trialCriteria.IndexOf("FRDT:\"") + 6;
                                        trialCriteria = trialCriteria.Remove(insertStart - 1, 13);
                                        trialCriteria = trialCriteria.Insert(insertStart - 1, frmDt + " ");
                                        insertStart = trialCriteria.IndexOf("TODT:\"") + 6;
                                        trialCriteria = trialCriteria.Remove(insertStart - 1, 13);
                                        trialCriteria = trialCriteria.Insert(insertStart - 1, toDt + " ");
                                    }
                                }


                            }
                        }
                    }
                }
                else if (selectOption == 7)
                {
                    // Parsing and re-formatting normalizes nDays, so "05" becomes "5". A
                    // non-numeric value throws and is logged.
                    string dayLimit = Int32.Parse(nDays).ToString();
                    // An existing day() limit has its number swapped. For example, with
                    // "day(voucherdate)<=15 ORDER:", the "=" after ")<=" starts the number and the
                    // next space ends it. Remove drops "15 ", and Insert gives "<=20  ORDER:" for
                    // a limit of 20.
                    if (trialCriteria.Contains("and day("))
                    {
                        int startIndex = trialCriteria.IndexOf("=", trialCriteria.IndexOf(")<="));
                        int endIndex = trialCriteria.IndexOf(" ", startIndex);
                        trialCriteria = trialCriteria.Remove(startIndex + 1, endIndex - startIndex);
                        trialCriteria = trialCriteria.Insert(startIndex + 1, dayLimit + "  ");
                    }
                    else
                    {
                        // Without an existing limit, one is inserted before "ORDER:" if present,
                        // or appended at the end. The column follows a case-sensitive check for
                        // "VoucherDate" first, then "ChalanDate". If neither appears, the criteria
                        // is unchanged.
                        int insertPos = trialCriteria.IndexOf("ORDER:");
                        if (insertPos > -1)
                        {
                            if (trialCriteria.Contains("VoucherDate"))
                                trialCriteria = trialCriteria.Insert(insertPos, "and day(voucherdate)<=" + dayLimit + "  ");
                            else if (trialCriteria.Contains("ChalanDate"))
                                trialCriteria = trialCriteria.Insert(insertPos, "and day(chalandate)<=" + dayLimit + "  ");
                        }
                        else
                        {
                            if (trialCriteria.Contains("VoucherDate"))
                                trialCriteria = trialCriteria.Insert(trialCriteria.Length, " and day(voucherdate)<=" + dayLimit + "  ");
                            else if (trialCriteria.Contains("ChalanDate"))
                                trialCriteria = trialCriteria.Insert(trialCriteria.Length, " and day(chalandate)<=" + dayLimit + "  ");
                        }
                    }
                }
                    // Reached in every mode, including when no branch changed the criteria.
                    // Criteria and UserId are assigned before CallStoredProcedure runs.
                    WriteToLog("ProcessData", "Inside If Action = 0 Condition");
                    Criteria = trialCriteria;
                    UserId = strUserId;
                    WriteToLog("ProcessData", "Before Calling Store Procedure For DataSet For Favourite Report For Action = 0 ");
                    // decimal.Floor drops the fraction, so "503.000" is passed as "503".
                    this.CallStoredProcedure(decimal.Floor(Convert.ToDecimal(controlId)).ToString(), ExcelDataset);
                    WriteToLog("ProcessData", "After Calling Store Procedure For DataSet For Favourite Report For Action = 0 ");
            }
            catch (OdbcException ex)
            {
                WriteToLog("ProcessData", ex.Message);
            }
            catch (Exception ex)
            {
                WriteToLog("ProcessData", ex.Message);
            }
            finally
            {
                // Closes the connection, disposes the command and closes the reader, all held in
                // fields.
                mailConn.Close();
                com.Dispose();
                reader.Close();
                WriteToLog("ProcessData", "ProcessData Finished");
                if (ExcelDataset == "Excel")
                {
                    // The timestamp round-trips through a string, losing fractions of a second.
                    // "MMM" is the abbreviated month name and "hh" the 12-hour clock. File.Copy
                    // throws if a copy with the same name already exists, for example from two
                    // Excel runs in the same second.
                    string destPath = logFilePath + "MailLog" + DateTime.Parse(System.DateTime.Now.ToString()).ToString("yyyyMMMddhhmmss") + ".txt";
                    File.Copy(logFilePath + logFile, destPath);
                }
            }
            // Logged only if the finally block finished without throwing.
            WriteToLog("ProcessData", "End");
        }

        /// <summary>
        /// Treats null or empty as no date. Any other string must parse with DateTime.TryParse
        /// under the current culture, or FormatException is thrown. The parsed value is discarded,
        /// since only validity matters.
        /// </summary>
        private static void EnsureDateText(string value)
        {
            DateTime parsed;
            if (!string.IsNullOrEmpty(value) && !DateTime.TryParse(value, out parsed))
                throw new FormatException("Invalid date value.");
        }    }
}

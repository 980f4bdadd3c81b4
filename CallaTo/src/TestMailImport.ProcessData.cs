/*
 * Loads a saved report's criteria text over ODBC, rewrites the date part of that text according to
 * the report's control id and the chosen period option, then walks the matching favourite-report
 * rows and passes each to CallStoredProcedure. In "Excel" mode it reads every action=1 favourite
 * with its assigned users. For each one whose frequency interval has passed, it runs the
 * procedure, mails the file at rptPath + rptName and calls updateFavouriteReport, and it mails a
 * copy of the log instead when delivery fails. The steps share state through class members such as
 * trialCriteria, Criteria, ControlId, UserId, rptTitle and the reader, so the criteria rewrite
 * finishes before the row loop copies it into Criteria. EnsureDate validates the incoming dates,
 * and exceptions raised in the main body are logged rather than rethrown.
 */
using System;
using System.Data;
using System.Web;
using System.IO;
using System.Configuration;
using System.Data.Odbc;
using System.Net.Mail;
using Ionic.Zip;


namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// ExcelDataset selects the mode: "Dataset" rewrites one report's criteria for a single
        /// user, "Excel" scans all action=1 favourites and mails them, and any other value skips
        /// the rewrite but still queries the single user's report. frmDt and toDt are date text,
        /// nDays is parsed as an integer for options 4 and 7, and selectOption picks the period.
        /// Nothing is returned; results land in class members and in whatever the called helpers
        /// produce.
        /// </summary>
        public void processData(string ExcelDataset, string strUserId, string ReportId, int selectOption, string nDays, string frmDt, string toDt)
        {
            // Stays empty if the favouritereport lookup finds no row, and an empty id falls
            // through to the generic rewrite branch.
            string controlid="";
            // Starts as the requested id; in Excel mode each row later overwrites it with that
            // row's favourite id.
            pubReportId = ReportId;
            // Read from the ConnectionString appSettings entry; mailConn is built from it just
            // below.
            connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            WriteToLog("ProcessData", "Begin");
            try
            {
                WriteToLog("ProcessData", "Scanning FavouriteReport");
                errorPosition = "Scanning FavouriteReport";
                // MTDDate takes the caller's to-date before any period option replaces the local
                // toDt, so it keeps the caller's value.
                MTDDate = toDt;
                WriteToLog("ProcessData", "Before Executing Favourite Report Select Query"); 
                mailConn = new OdbcConnection(connectionString);
                // A freshly constructed connection is Closed, so Open runs here; the finally block
                // closes this same connection.
                if (mailConn.State == ConnectionState.Closed)
                    mailConn.Open();

                if (ExcelDataset == "Dataset")
                {
                    // Both dates are checked before any query. An empty string passes, while
                    // unparsable text throws FormatException, which the general handler logs,
                    // ending the run.
                    EnsureDate(frmDt);
                    EnsureDate(toDt);
                    // ODBC binds ? markers by position, so the name given to AddWithValue only
                    // labels the value; the order of Add calls is what matters.
                    com = new OdbcCommand("select criteria,controlid from favouritereport where Id=?", mailConn);
                    com.Parameters.AddWithValue("Id", ReportId);
                    reader = com.ExecuteReader();
                   
                    // If several rows match, the last one read wins. If none match, trialCriteria
                    // keeps whatever the member held before this call.
                    while (reader.Read())
                    {
                        // trialCriteria is a class member, not a local, so its value carries over
                        // to the row loop and to later calls.
                        trialCriteria = reader["Criteria"].ToString();
                        controlid = reader["controlid"].ToString();
                    }
                    reader.Close();
                  

                    // Some control ids get a fixed edit of the criteria text and some are left
                    // unchanged. All other ids, including "500.000" when selectOption is 8, go to
                    // the generic rewrite of the from/to date tokens.
                    if (controlid == "503.000")
                    {
                        int lastToDate = 0;
                        // Position just after the last colon; everything from there on is treated
                        // as the old date. Example: "X:Y:old" gives 4, Remove(4) leaves "X:Y:",
                        // and frmDt is appended. With no colon, LastIndexOf gives -1, the index
                        // becomes 0, and the whole text is replaced by frmDt.
                        lastToDate = trialCriteria.LastIndexOf(":") + 1;
                        // TO REMOVE THE EXISTING DATE ///
                        trialCriteria = trialCriteria.Remove(lastToDate);
                        // After the Remove, lastToDate equals the text length, so this insert is
                        // an append.
                        trialCriteria = trialCriteria.Insert(lastToDate, frmDt);
                    }
                    else if (controlid == "505.000" || controlid == "507.000" || controlid == "510.000" || controlid == "511.000" || controlid == "513.000" || controlid == "515.000" || controlid == "516.000")
                    {
                    }
                    else if (controlid == "519.000")
                    {
                        // Appends the to-date with an underscore separator, e.g. "crit" with "D"
                        // gives "crit_D".
                        trialCriteria = trialCriteria + "_" + toDt;
                    }
                    else if (controlid == "520.000")
                    {
                        // Unlike 519.000, no separator is added, so the to-date is joined directly
                        // onto the existing text.
                        trialCriteria = trialCriteria + toDt;
                    }
                    else if (controlid == "521.000" || controlid == "529.000" || controlid == "546.000")
                    {
                    }
                    else if (controlid == "500.000" && selectOption != 8)
                    {
                    }
                    else if (controlid == "527.000")
                    {
                        // Same pattern as 519.000, but it appends the from-date.
                        trialCriteria = trialCriteria + "_" + frmDt;
                    }
                    else
                    {
                        // Generic rewrite, step one, strips the previously stored dates so the new
                        // ones can be inserted. A brace marks placeholder tokens such as {frmn}
                        // written by an earlier rewrite; otherwise quoted literal dates may be
                        // present.
                        if (trialCriteria.Contains("{"))
                        {
                            // Removes the first brace-delimited token with its braces. For
                            // "a>={frmn} b<={tomn}", start 3 and end 8 give a count of 6, removing
                            // "{frmn}".
                            frmstartIndex = trialCriteria.IndexOf('{');
                            frmendIndex = trialCriteria.IndexOf('}');
                            trialCriteria = trialCriteria.Remove(frmstartIndex, frmendIndex - frmstartIndex + 1);
                            // Searched again after the first removal, so these indexes refer to
                            // the shortened text and locate the to-date token.
                            tostartIndex = trialCriteria.IndexOf('{');
                            toendIndex = trialCriteria.IndexOf('}');
                            trialCriteria = trialCriteria.Remove(tostartIndex, toendIndex - tostartIndex + 1);
                        }
                        else
                        {
                            // Literal dates are stripped only when the caller supplies a
                            // from-date; with an empty frmDt any quoted dates stay in place.
                            if (frmDt != "")
                            {

                                // Each quoted literal is removed as a fixed 13-character block
                                // starting at its opening quote. Case 8 below inserts a quote, the
                                // date, a quote and a space, which for a ten-character date is
                                // exactly 13 characters.
                                frmstartIndex = trialCriteria.IndexOf('"');
                                if (frmstartIndex > -1)
                                {
                                    trialCriteria = trialCriteria.Remove(frmstartIndex, 13);
                                }
                                // A quote still present after the first removal marks the to-date
                                // literal, which is removed the same way.
                                if (trialCriteria.Contains(Convert.ToString('"')))
                                {
                                    tostartIndex = trialCriteria.IndexOf('"');
                                    trialCriteria = trialCriteria.Remove(tostartIndex, 13);
                                }
                            }
                        }

                        // Step two inserts the new period. Criteria containing ">=" get tokens
                        // just after ">=" and just after the first "<=" in the text; other
                        // criteria use FRDT/TODT markers instead.
                        if (trialCriteria.Contains(">="))
                        {

                            // Taken once before the switch; only the from-side insert uses it, and
                            // the to-side position is looked up after that insert.
                            insertStart = trialCriteria.IndexOf(">=");

                            // Options 0 to 6 insert a named placeholder pair and call the helper
                            // named for that period (current month, current year, previous month,
                            // previous year, last n days, current week, previous week), which
                            // supplies the range copied into frmDt and toDt. Option 7 changes
                            // nothing, and option 8 inserts the caller's literal dates.
                            switch (selectOption)
                            {
                                case 0:
                                    // insertStart + 2 is the position just past ">=", e.g. "d>=x"
                                    // has ">=" at 1, so the token goes in at 3 before "x". "<=" is
                                    // searched after this insert, so its index already includes
                                    // the added token.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frmn}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{tomn}");
                                    // The helper fills currentMonthFromDate and
                                    // currentMonthToDate, which replace the local dates; the
                                    // criteria text itself carries only the placeholder.
                                    getCurrentMonth();
                                    frmDt = currentMonthFromDate;
                                    toDt = currentMonthToDate;
                                    break;
                                case 1:
                                    // Same shape as case 0 with the current-year tokens and range
                                    // members.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{fryr}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{toyr}");
                                    getCurrentYear();
                                    frmDt = currentYearFromDate;
                                    toDt = currentYearToDate;
                                    break;
                                case 2:
                                    // Same shape with the previous-month tokens; getPreviousMonth
                                    // supplies PreviousFromMonth and PreviousToMonth.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpmn}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topmn}");
                                    getPreviousMonth();
                                    frmDt = PreviousFromMonth;
                                    toDt = PreviousToMonth;
                                    break;
                                case 3:
                                    // Same shape with the previous-year tokens and range members.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpyr}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topyr}");
                                    getPreviousYear();
                                    frmDt = PreviousFromYear;
                                    toDt = PreviousToYear;
                                    break;
                                case 4:
                                    // nDays is parsed here, so "07" is written as "{frndt, 7}",
                                    // and non-numeric text throws FormatException into the general
                                    // handler. The to-side token always carries 0.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frndt, " + int.Parse(nDays) + "}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{tondt,0}");
                                    getLastNDays(int.Parse(nDays));
                                    frmDt = FromNDays;
                                    toDt = ToNDays;
                                    break;
                                case 5:
                                    // Same shape with the current-week tokens; getCurrentWeek
                                    // supplies CurrentWeekFrom and CurrentWeekTo.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frwk}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{towk}");
                                    getCurrentWeek();
                                    frmDt = CurrentWeekFrom;
                                    toDt = CurrentWeekTo;
                                    break;
                                case 6:
                                    // Same shape with the previous-week tokens and range members.
                                    trialCriteria = trialCriteria.Insert(insertStart + 2, "{frpwk}");
                                    insertEnd = trialCriteria.IndexOf("<=");
                                    trialCriteria = trialCriteria.Insert(insertEnd + 2, "{topwk}");
                                    getPreviousWeek();
                                    frmDt = PreviousWeekFrom;
                                    toDt = PreviousWeekTo;
                                    break;
                                case 7:
                                    // Option 7 leaves the criteria untouched in this branch; its
                                    // day-of-month limit applies only in the non-Dataset path
                                    // further down.
                                    break;
                                case 8:
                                    // With an empty frmDt nothing is inserted, which matches the
                                    // strip step above skipping literals when frmDt is empty.
                                    if (frmDt != "")
                                    {
                                        // Writes the quoted from-date plus a space, the same shape
                                        // the strip step removes as 13 characters for a
                                        // ten-character date; the to-date goes after "<=" the same
                                        // way.
                                        trialCriteria = trialCriteria.Insert(insertStart + 2, "\"" + frmDt + "\" ");

                                        insertEnd = trialCriteria.IndexOf("<=");
                                        trialCriteria = trialCriteria.Insert(insertEnd + 2, "\"" + toDt + "\" ");
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // FRDT marker path. insertStart + 5 skips the four letters plus one
                            // following character, so "FRDT=x" receives its token between "=" and
                            // "x".
                            insertStart = trialCriteria.IndexOf("FRDT");

                            switch (selectOption)
                            {
                                case 0:
                                    // Here the helper runs before the edit. A missing FRDT (index
                                    // -1) skips only the from-token, while TODT is still checked
                                    // on its own.
                                    getCurrentMonth();
                                    frmDt = currentMonthFromDate;
                                    toDt = currentMonthToDate;
                                    if (insertStart > -1)
                                        trialCriteria = trialCriteria.Insert(insertStart + 5, "{frmn}");
                                    if (trialCriteria.Contains("TODT"))
                                    {
                                        insertEnd = trialCriteria.IndexOf("TODT");
                                        // TODT is looked up after the from-token insert, so its
                                        // index already includes the added text.
                                        trialCriteria = trialCriteria.Insert(insertEnd + 5, "{tomn}");
                                    }
                                    break;
                                case 1:
                                    getCurrentYear();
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
                                    getPreviousMonth();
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
                                    getPreviousYear();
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
                                    getLastNDays(int.Parse(nDays));
                                    frmDt = FromNDays;
                                    toDt = ToNDays;
                                    if (insertStart > -1)
                                        trialCriteria = trialCriteria.Insert(insertStart + 5, "{frndt, " + nDays + "}");
                                    if (trialCriteria.Contains("TODT"))
                                    {
                                        insertEnd = trialCriteria.IndexOf("TODT");
                                        trialCriteria = trialCriteria.Insert(insertEnd + 5, "{tondt,0}");
                                    }
                                    break;
                                case 5:
                                    getCurrentWeek();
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
                                    getPreviousWeek();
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
                                    break;
                                case 8:
                                    if (trialCriteria.Contains("FRDT"))
                                    {
                                        // Inserts the quoted from-date after the FRDT marker plus
                                        // one character, followed by a space.
                                        trialCriteria = trialCriteria.Insert(insertStart + 5, "\"" + frmDt + "\" ");
                                    }
                                    if (trialCriteria.Contains("TODT"))
                                    {
                                        insertEnd = trialCriteria.IndexOf("TODT");
                                        // TODT is located after the from-date insert so its
                                        // position reflects the lengthened text.
                                        trialCriteria = trialCriteria.Insert(insertEnd + 5, "\"" + toDt + "\" ");
                                    }
                                    break;
                            }
                        }
                    }
                }
                else if (selectOption == 7)
                {
                    // Outside Dataset mode only option 7 edits the criteria, and it works on the
                    // trialCriteria member as it stands, because this path does not reload it.
                    // nDays must be an integer or FormatException ends the run.
                    int dayLimit = int.Parse(nDays);
                    if (trialCriteria.Contains("and day("))
	                {
                        // startIndex is the "=" of ")<=" and endIndex the next space. Example:
                        // "...day(voucherdate)<=15 ORDER:" with nDays 20 removes "15 " (3
                        // characters) and inserts "20  ", giving "<=20  ORDER:".
                        int startIndex = trialCriteria.IndexOf("=", trialCriteria.IndexOf(")<="));
                        int endIndex = trialCriteria.IndexOf(" ", startIndex);
                        trialCriteria = trialCriteria.Remove(startIndex + 1, endIndex - startIndex);
                        trialCriteria = trialCriteria.Insert(startIndex + 1, dayLimit + "  ");
	                }
	                else
	                {
                        // Without an existing filter, a day-of-month limit goes in before "ORDER:"
                        // when present, otherwise it is appended with a leading space. The column
                        // is chosen by a case-sensitive check for VoucherDate first, then
                        // ChalanDate, and text with neither is left as is.
                        int insertPos = trialCriteria.IndexOf("ORDER:");

                        if (insertPos > -1)
                        {
                            // Example: "VoucherDate>=x ORDER:y" with nDays 10 becomes
                            // "VoucherDate>=x and day(voucherdate)<=10  ORDER:y".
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

                // Excel mode lists every action=1 favourite joined with each assigned user's name
                // and mail id, so one favourite yields one row per user. Other modes fetch only
                // the favourite with id ReportId, and only if strUserId is among its users.
                if(ExcelDataset=="Excel")
                    strSql = "select UserMaster.Id,UserMaster.Name,UserMaster.emailID, FavouriteReport.Id as FVId,FavouriteReportusers.UserId, FavouriteReport.Format,FavouriteReport.ControlId, FavouriteReport.ReportTitle,FavouriteReport.Action, FavouriteReport.Frequency, FavouriteReport.Criteria, FavouriteReport.ExecutedOn, FavouriteReport.SendMailAs from favouritereport,favouritereportusers,usermaster where action=1 and favouritereport.id=favouritereportusers.favouriteid and UserMaster.Id = FavouriteReportusers.userId";
                else
                    strSql = "SELECT Id as FVId, ControlId, UserId, ReportTitle, Criteria, Format, Action, Frequency, ExecutedOn FROM FAVOURITEREPORT WHERE (Id IN (SELECT FavouriteId FROM FavouriteReportUsers WHERE (UserId = ?) and FavouriteId=?))";
                com = new OdbcCommand(strSql, mailConn);
                // Parameters are bound only for the second query, and their order must match its
                // two ? markers, user id first.
                if (ExcelDataset != "Excel")
                {
                    com.Parameters.AddWithValue("UserId", strUserId);
                    com.Parameters.AddWithValue("FavouriteId", ReportId);
                }
                reader = com.ExecuteReader();
                WriteToLog("ProcessData", "After Executing Favourite Report Select Query"); 
                // Each row is handled on its own; members such as Criteria, UserId and ControlId
                // are overwritten per row, so any helper reading them sees the current row.
                while (reader.Read())
                {
                    // Resets to DateTime.MinValue for each row, so a favourite with no ExecutedOn
                    // looks as if it was never sent and passes every frequency threshold below.
                    lastSentDate = new DateTime();
                    if (ExcelDataset != "Dataset")
                    {
                        // Runs in every mode except Dataset, on the separate conn connection,
                        // opened and closed around the one scalar read while mailConn still
                        // carries the open reader.
                        OdbcCommand ct = new OdbcCommand("SELECT DISTINCT GRAPHTYPE FROM FAVOURITEREPORTUSERS WHERE FAVOURITEID=?", conn);
                        ct.Parameters.AddWithValue("FavouriteId", reader["FVId"].ToString());
                        conn.Open();
                        GraphType = ct.ExecuteScalar().ToString();
                        conn.Close();
                        ct.Dispose();
                    }


                    // Action is compared as text, and rows whose value is neither "0" nor "1" are
                    // skipped. The Excel query selects only action=1, so this branch is reached
                    // from the single-report query.
                    if (reader.GetValue(reader.GetOrdinal("Action")).ToString() == "0")
                    {
                        WriteToLog("ProcessData", "Inside If Action = 0 Condition"); 
                        // An empty ExecutedOn leaves lastSentDate at MinValue. Non-empty text must
                        // convert, or Convert.ToDateTime throws and the rest of the run stops in
                        // the catch.
                        string executedOn = reader["ExecutedOn"].ToString();
                        if (executedOn != "")
                            lastSentDate = Convert.ToDateTime(executedOn);
                        rptTitle = reader.GetValue(reader.GetOrdinal("ReportTitle")).ToString();
                        frequency = reader.GetValue(reader.GetOrdinal("Frequency")).ToString();
                        if (ExcelDataset == "Dataset")
                        {
                            // In Dataset mode the rewritten text becomes Criteria; in other modes
                            // Criteria keeps its previous value unless the next check replaces it.
                            Criteria = trialCriteria;
                        }
                        // For these two report ids the stored criteria replace the rewritten text,
                        // even in Dataset mode.
                        if (ReportId == "000000000000009" || ReportId == "000000000000003")
                            Criteria = reader["Criteria"].ToString();

                        UserId = reader["UserId"].ToString();
                        FavouriteId = reader["FVId"].ToString();
                        // ControlId arrives as a decimal such as 503.000; Math.Floor below reduces
                        // it to the whole number 503 used as the procedure key.
                        ControlId = Convert.ToDecimal(reader["ControlId"]);
                      
                        format = reader["Format"].ToString();
                        // The caller's user id replaces the row's before the procedure runs, and
                        // the action 0 path ends here without any mail.
                        if (ExcelDataset != "Excel")
                        {
                            UserId = strUserId;
                            WriteToLog("ProcessData", "Before Calling Store Procedure For DataSet For Favourite Report For Action = 0 ");
                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                            WriteToLog("ProcessData", "After Calling Store Procedure For DataSet For Favourite Report For Action = 0 ");
                        }
                    }
                    else if (reader.GetValue(reader.GetOrdinal("Action")).ToString() == "1")
                    {
                        WriteToLog("ProcessData", "Inside If Action = 1 Condition"); 
                        string executedOn = reader["ExecutedOn"].ToString();
                        if (executedOn != "")
                            lastSentDate = Convert.ToDateTime(executedOn);
                        rptTitle = reader.GetValue(reader.GetOrdinal("ReportTitle")).ToString();
                        frequency = reader.GetValue(reader.GetOrdinal("Frequency")).ToString();
                        // Action 1 uses the rewritten criteria only in Dataset mode; other modes
                        // take the stored text unchanged.
                        if (ExcelDataset == "Dataset")
                            Criteria = trialCriteria;
                        else
                            Criteria = reader["Criteria"].ToString();
                        UserId = reader["UserId"].ToString();
                        // Only the Excel query returns the Name and SendMailAs columns, so these
                        // reads are limited to that mode; pubReportId then follows the current
                        // row.
                        if (ExcelDataset == "Excel")
                        {
                            FavouriteId = reader["FVId"].ToString();
                            pubReportId = FavouriteId;
                            UserName = reader["Name"].ToString();
                            strSendMailAs = reader["SendMailAs"].ToString();
                        }
                        ControlId = Convert.ToDecimal(reader["ControlId"]);
                        format = reader["Format"].ToString();
                        // Non-Excel modes run the procedure once, with no frequency check and no
                        // mail.
                        if (ExcelDataset != "Excel")
                        {
                            UserId = strUserId;
                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                        }



                        else
                        {
                            // Excel mode looks up the recipient for the favourite; an empty result
                            // skips the row, so nothing is generated or sent for it.
                            string mailID = getUserMailID(reader.GetValue(reader.GetOrdinal("FVId")).ToString());

                            if (mailID != "")
                            {
                                int value;
                                string small;
                                // Frequency codes set the minimum gap since the last send: 1, 7,
                                // 15, 30, 90 or 180 days, or a change of calendar year for code 7.
                                // Code 0 and any unknown code never send.
                                switch (frequency)
                                {
                                    case "0":
                                        break;
                                    case "1":        //Daily

                                        WriteToLog("ProcessData", "Inside Daily Case Begin");
                                        // Whole-day gap between today and the last send. Math.Abs
                                        // and the "{0:#0;#0}" format give the unsigned count as
                                        // text, which is parsed back for the test. Example: a last
                                        // send 3 days ago gives "3", which passes the daily test.
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));
                                        if (int.Parse(small) >= 1)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Daily");
                                            // The attachment is the file at rptPath + rptName,
                                            // read after the procedure call. updateFavouriteReport
                                            // runs only when sendMail returns true.
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "After Calling Store Procedure For Daily");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Daily");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Daily");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Daily Case");
                                                // On a failed send, the current log is copied to
                                                // logFilePath + "MailLog" + timestamp + ".txt",
                                                // overwriting any same-named copy, and mailed to the
                                                // recipient from getSettings("LOGFILEMAILID") with
                                                // the title "ERROR". The hh pattern is a 12-hour
                                                // clock, so copies made twelve hours apart on the
                                                // same day share a name.
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                // Round-tripping through text drops fractions of a
                                                // second; the file name shows whole seconds only.
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                // The result of this second sendMail is ignored, so
                                                // a failed error mail leaves no further trace beyond
                                                // what sendMail itself does.
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Daily Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Daily Case End");
                                        break;
                                    case "2":        //Weekly
                                        WriteToLog("ProcessData", "Inside Weekly Case Begin");
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        // Weekly uses the same day count with a threshold of 7.
                                        if (int.Parse(small) >= 7)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Weekly");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "After Calling Store Procedure For Weekly");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Weekly");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Weekly");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Weekly Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Weekly Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Weekly Case End"); 
                                        break;
                                    case "3":        //Fortnight
                                        WriteToLog("ProcessData", "Inside Fortnight Case Begin"); 
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        // The fortnightly threshold is 15 days.
                                        if (int.Parse(small) >= 15)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Fortnight");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "After Calling Store Procedure For Fortnight");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Fortnight");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Fortnight");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Fortnight Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Fortnight Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Fortnight Case End"); 
                                        break;
                                    case "4":        //Monthly
                                        WriteToLog("ProcessData", "Inside Monthly Case Begin"); 
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        // Monthly is a fixed 30-day gap, not a calendar month.
                                        if (int.Parse(small) >= 30)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Monthly");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "After Calling Store Procedure For Monthly");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Monthly");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Monthly");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Monthly Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Monthly Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Fortnight Case End"); 
                                        break;
                                    case "5":        //Quarterly
                                        WriteToLog("ProcessData", "Inside Quarterly Case Begin"); 
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        // Quarterly is a fixed 90-day gap.
                                        if (int.Parse(small) >= 90)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Quarterly");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Quarterly");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Quarterly");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Quarterly");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Quarterly Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Quarterly Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Quarterly Case End"); 
                                        break;
                                    case "6":        //Half Yearly
                                        WriteToLog("ProcessData", "Inside HalfYearly Case Begin"); 
                                        value = (DateTime.Now.Date - lastSentDate.Date).Days;
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        // Half-yearly is a fixed 180-day gap.
                                        if (int.Parse(small) >= 180)
                                        {
                                            // Send Mail
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For HalfYearly");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "After Calling Store Procedure For HalfYearly");
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For HalfYearly");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For HalfYearly");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For HalfYearly Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For HalfYearly Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside HalfYearly Case End"); 
                                        break;
                                    case "7":        //Yearly
                                        WriteToLog("ProcessData", "Inside Yearly Case Begin"); 
                                        // Yearly compares calendar year numbers, not days. A send
                                        // late in one year qualifies again on the first run of the
                                        // next year, while a send early in a year is not repeated
                                        // until the year number changes.
                                        value = (lastSentDate.Year - DateTime.Now.Year);
                                        small = String.Format("{0:#0;#0}", Math.Abs(value));

                                        if (int.Parse(small) >= 1)
                                        {
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Yearly");
                                            CallStoredProcedure(Math.Floor(ControlId).ToString(), ExcelDataset);
                                            WriteToLog("ProcessData", "Before Calling Store Procedure For Yearly");
                                            // As in the other cases, the send is recorded only on
                                            // success; a failure triggers the log copy and error
                                            // mail instead.
                                            if (sendMail(mailID, rptPath + rptName, rptTitle))
                                            {
                                                WriteToLog("ProcessData", "Before Updating FavouriteReport Table For Yearly");
                                                updateFavouriteReport(reader["FVId"].ToString(), ControlId, UserId);
                                                WriteToLog("ProcessData", "After Updating FavouriteReport Table For Yearly");
                                            }
                                            else
                                            {
                                                WriteToLog("ProcessData", "Before Mail not sent For Yearly Case");
                                                string path;
                                                path = logFilePath;
                                                string path1;
                                                path1 = "MailLog";
                                                DateTime a = DateTime.Now;
                                                a = DateTime.Parse(a.ToString());
                                                string path2 = path + path1 + a.ToString("yyyyMMMddhhmmss") + ".txt";
                                                File.Copy(logFilePath + logFile, path2, true);
                                                sendMail(getSettings("LOGFILEMAILID"), path2, "ERROR");
                                                WriteToLog("ProcessData", "After Mail not sent For Yearly Case");
                                            }
                                        }
                                        WriteToLog("ProcessData", "Inside Yearly Case End"); 
                                        break;
                                }
                            }
                        }
                    }
                }  // While loop for Favourite Report
            }
            catch (OdbcException ex)
            {
                // ODBC errors are only logged, and the method returns normally, so callers cannot
                // tell a failed run from a successful one.
                WriteToLog("ProcessData", ex.Message);
            }
            catch (Exception ex)
            {
                // Every other exception is logged the same way, including a FormatException from
                // EnsureDate, int.Parse or Convert.ToDateTime.
                WriteToLog("ProcessData", ex.Message);
            }
            finally
            {
                // Runs on both success and failure, closing the connection and releasing the
                // command and reader members; com and reader are checked for null because they are
                // not assigned until the queries run.
                mailConn.Close();
                if (com != null) com.Dispose();
                if (reader != null) reader.Close();
                WriteToLog("ProcessData", "ProcessData Finished");
            }
            // Written after the finally block, so it appears only when the try finished or its
            // exception was caught.
            WriteToLog("ProcessData", "End");
        }

        /// <summary>
        /// Null or empty text counts as no date. Any other text must parse with DateTime.TryParse
        /// under the current culture, or a FormatException is thrown that carries the offending
        /// text. The parsed value is discarded; this only validates.
        /// </summary>
        private static void EnsureDate(string value)
        {
            DateTime parsed;
            if (!string.IsNullOrEmpty(value) && !DateTime.TryParse(value, out parsed))
                throw new FormatException("Invalid date: " + value);
        }
    }
}

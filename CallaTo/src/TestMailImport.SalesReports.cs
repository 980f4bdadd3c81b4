/*
 * Builds sales-analysis reports from a criteria string and sends the resulting DataSet to an Excel
 * export, the dashboard field or a grid table. executeSalesStoredProcedure cuts a tag-delimited
 * criteria string into report parts and fills date-range placeholders in its where clause with
 * dates computed by the get* helpers. It stores that clause under a timestamp id through
 * InsertTimeStamp, calls dbo.prSalesAnalysis with the other parts as parameters, then strips brace
 * and colon markers from the returned column names and cells. executeFavoriteQueries fills the
 * same placeholders directly in the shared Criteria field and runs it as SQL text. Both methods
 * share the SPConn, SPComm, rptTitle and rptName fields, and they log errors instead of rethrowing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CallaTo
{
	public partial class TestMailImport
	{
		/// <summary>
		/// Tags are located in a fixed order, and each Remove(0, IndexOf(tag)) drops everything
		/// before the tag, so every tag from COL: to SALEDATAFOR: must be present and appear in
		/// this order. If a tag is missing, IndexOf gives -1, Remove throws, and the catch below
		/// only logs the error.
		/// </summary>
		private void executeSalesStoredProcedure(string criteria, string ExcelDataset)
		{
			DataSet DS;
			int i = 0;
			int j = 0;
			int year = 0;
			int month = 0;
			string rptsubtitle = "";
			string rptRowGroup = "";
            string rptColGroup = "";
            string rptOrderClause = "";
            string rptHavingClause = "";
            string rptDataClause = "";
            string rptWhereClause = "";
            string rptInvTp = "";
            string rptTopClause = "";
            string rptSubTotal = "";
            string rptOrderBy = "";
            string rptQtyValueRate = "";
            string rptMioMode = "";
            string rptSalesExecutiveId = "";
            string rptTransfer = "";
            string rptActive = "";
            string rptIncludePromotion = "";
            string rptAdditionalDetails = "";
            string rptIncludeDateValidation = "";
            string rptWhereId = "";
            string whereid = "";
            string rptSalesDataFor = "";

            try
			{
				WriteToLog("executeSalesStoredProcedure", " BEGIN ");
				WriteToLog("executeSalesStoredProcedure", "Before While Condition");
				// The body runs at most once, because criteria is set to "" at the end. When
				// criteria is empty the loop is skipped, every part stays "", and the procedure is
				// still called.
				while (criteria.Length > 0)
				{
					WriteToLog("executeSalesStoredProcedure", "While Condition");
					//RowGroup
					i = criteria.IndexOf(":") + 1;
					// For the first tag, the value is the text between the first colon and the
					// first space, so values cannot contain spaces. Example: for "A:Item
					// COL:Month", i = 2 and the space is at 6, so j = 4 and the value is "Item".
					j = criteria.IndexOf(" ") - i;
					rptRowGroup = criteria.Substring(i, j).Trim();
					//ColGroup
					criteria = criteria.Remove(0, criteria.IndexOf("COL:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptColGroup = criteria.Substring(i, j).Trim();
					//WHERE
					criteria = criteria.Remove(0, criteria.IndexOf("WHERE:"));
					i = criteria.IndexOf(":") + 1;
					// WHERE runs up to "ORDER:" rather than the next space, so the clause may
					// contain spaces, and ORDER: must come after it.
					j = criteria.IndexOf("ORDER:") - i;
					rptWhereClause = criteria.Substring(i, j).Trim();

					//WHERE SEARCH
					//WHERE FROM YEAR
					year = rptWhereClause.IndexOf("{fryr}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{toyr}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getCurrentYear();
						// 6 is the length of "{fryr}". The inserted date shifts later text, so the
						// to-token is looked up again before it is replaced.
						rptWhereClause = rptWhereClause.Remove(year, 6);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + currentYearFromDate + "\" ");

						year = rptWhereClause.IndexOf("{toyr}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(year, 6);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + currentYearToDate + "\" ");

						// Each matched date block overwrites the subtitle, so when several blocks
						// match, the last one wins.
						rptsubtitle = " For " + currentYearFromDate + " To " + currentYearToDate;
					}
					year = 0;

					//WHERE FROM MONTH
					year = 0;	//TO HOLD FROM MONTH
					month = 0;
					year = rptWhereClause.IndexOf("{frmn}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{tomn}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getCurrentMonth();
						rptWhereClause = rptWhereClause.Remove(year, 6);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + currentMonthFromDate + "\" ");

						month = rptWhereClause.IndexOf("{tomn}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 6);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + currentMonthToDate + "\" ");

						rptsubtitle = " For " + currentMonthFromDate + " To " + currentMonthToDate;
					}
					year = 0;
					//WHERE FROM PREV YEAR
					year = 0;
					month = 0;
					year = rptWhereClause.IndexOf("{frpyr}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{topyr}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getPreviousYear();
						// 7 is the length of the previous-period tokens such as "{frpyr}".
						rptWhereClause = rptWhereClause.Remove(year, 7);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + PreviousFromYear + "\" ");

						month = rptWhereClause.IndexOf("{topyr}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 7);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + PreviousToYear + "\" ");
						rptsubtitle = " For " + PreviousFromYear + " To " + PreviousToYear;
					}
					year = 0;

					//WHERE FROM PREV MON
					year = 0;	//TO HOLD FROM MONTH
					month = 0;
					year = rptWhereClause.IndexOf("{frpmn}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{topmn}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getPreviousMonth();
						rptWhereClause = rptWhereClause.Remove(year, 7);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + PreviousFromMonth + "\" ");

						month = rptWhereClause.IndexOf("{topmn}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 7);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + PreviousToMonth + "\" ");

						rptsubtitle = " For " + PreviousFromMonth + " To " + PreviousToMonth;
					}
					year = 0;
					//N DAYS

					year = 0;
					month = 0;
					// The from-token carries its day count, as in "{frndt,N}", and the to-token
					// must be exactly "{tondt,0}" (9 characters). Example: "{frndt,30}" at
					// position p gives index p+6 and bindex p+9, so noOfDays is "30", and Remove
					// takes the 10 characters of the token. A non-numeric count makes Int32.Parse
					// throw, and the catch logs it.
					year = rptWhereClause.IndexOf("{frndt,", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{tondt,0", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{

						int index = rptWhereClause.IndexOf(",", year, rptWhereClause.Length - year);
						int bindex = rptWhereClause.IndexOf("}", year, rptWhereClause.Length - year);

						string noOfDays = rptWhereClause.Substring(index + 1, bindex - (index + 1));

						getLastNDays(Int32.Parse(noOfDays.Trim()));

						rptWhereClause = rptWhereClause.Remove(year, bindex - year + 1);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + FromNDays + "\" ");

						month = rptWhereClause.IndexOf("{tondt,0}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 9);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + ToNDays + "\" ");

						rptsubtitle = " For " + FromNDays + " To " + ToNDays;
					}
					//WHERE FROM WEEKNO
					year = 0;
					month = 0;
					year = rptWhereClause.IndexOf("{frwk}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{towk}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getCurrentWeek();
						rptWhereClause = rptWhereClause.Remove(year, 6);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + CurrentWeekFrom + "\" ");

						month = rptWhereClause.IndexOf("{towk}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 6);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + CurrentWeekTo + "\" ");

						rptsubtitle = " For " + CurrentWeekFrom + " To " + CurrentWeekTo;
					}
					year = 0;
					//WHERE FROM PREV WEEKNO
					year = 0;
					month = 0;
					year = rptWhereClause.IndexOf("{frpwk}", 0, rptWhereClause.Length);
					month = rptWhereClause.IndexOf("{topwk}", 0, rptWhereClause.Length);
					if ((year != -1) && (month != -1))
					{
						getPreviousWeek();
						rptWhereClause = rptWhereClause.Remove(year, 7);
						rptWhereClause = rptWhereClause.Insert(year, "\"" + PreviousWeekFrom + "\" ");

						month = rptWhereClause.IndexOf("{topwk}", 0, rptWhereClause.Length);
						rptWhereClause = rptWhereClause.Remove(month, 7);
						rptWhereClause = rptWhereClause.Insert(month, "\"" + PreviousWeekTo + "\" ");

						rptsubtitle = " For " + PreviousWeekFrom + " To " + PreviousWeekTo;
					}

					// With CriteEngine set and isCriteria non-empty, the clause is cut just before
					// the first "and" after the first "<=", and then isCriteria is appended.
					// Example: "d >= x and d <= y and b = 1" keeps "d >= x and d <= y ". Without
					// CriteEngine, isCriteria is always appended, even when empty.
					if (CriteEngine)
					{
						if (isCriteria != "")
						{
							int empt = rptWhereClause.IndexOf("<=");
							int andNo = empt < 0 ? -1 : rptWhereClause.IndexOf("and", empt);
							if (andNo >= 0)
								rptWhereClause = rptWhereClause.Substring(0, andNo);

							rptWhereClause += isCriteria;
						}
					}
					else
						rptWhereClause += isCriteria;

					// The timestamp text becomes whereid, which keys the stored where clause and
					// is also reused in rptName.
					System.DateTime dt = System.DateTime.Now;
					dt = System.DateTime.Parse(dt.ToString());
					whereid = dt.ToString("yyyyMMMddhhmmss");

					rptWhereId = UserId + whereid;
					// The item filter is appended with no leading space. The two Replace calls
					// collapse a doubled "and" that appears when the clause already ends with
					// "and".
					if (isDivision != "")
					{
						rptWhereClause = rptWhereClause + "and PItem.Itemid in (select ItemId from ItemDetails where ItemDetails.groupid=\"itemtype\" and itemdetails.subgroupid=(select subgroupmaster.id from subgroupmaster where groupid=\"itemtype\" and id=\"" + isDivision + "\"))";
						rptWhereClause = rptWhereClause.Replace("andand", "and");
						rptWhereClause = rptWhereClause.Replace("and and", "and");
					}

					// This runs before the procedure call, so the clause is stored under
					// rptWhereId first. The procedure receives only this id as @WhereId, never the
					// clause text itself.
					InsertTimeStamp(connectionString, rptWhereId, rptWhereClause);

					criteria = criteria.Remove(0, criteria.IndexOf("ORDER:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptOrderClause = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("HAVING:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptHavingClause = criteria.Substring(i, j).Trim();

					//DataClause
					criteria = criteria.Remove(0, criteria.IndexOf("DATA:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptDataClause = criteria.Substring(i, j).Trim();
					//InvType
					criteria = criteria.Remove(0, criteria.IndexOf("INVTP:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptInvTp = criteria.Substring(i, j).Trim();

					//Top Clause
					criteria = criteria.Remove(0, criteria.IndexOf("TOPCLAUSE:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptTopClause = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("SUBTOTAL:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptSubTotal = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("ORDERBY:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptOrderBy = criteria.Substring(i, j).Trim();
					//VALUEQTY
					criteria = criteria.Remove(0, criteria.IndexOf("VALUEQTY:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptQtyValueRate = criteria.Substring(i, j).Trim();

					//SALES EXE
					criteria = criteria.Remove(0, criteria.IndexOf("SALESMAN:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptSalesExecutiveId = criteria.Substring(i, j).Trim();

					//TRANSFER
					criteria = criteria.Remove(0, criteria.IndexOf("TRANSFER:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptTransfer = criteria.Substring(i, j).Trim();

					//ACTIVE
					criteria = criteria.Remove(0, criteria.IndexOf("ACTIVE:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptActive = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("ADDDETAILS:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptAdditionalDetails = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("INCLUDEVALIDATION:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptIncludeDateValidation = criteria.Substring(i, j).Trim();

					criteria = criteria.Remove(0, criteria.IndexOf("INCLUDEPROMOTION:"));
					i = criteria.IndexOf(":") + 1;
					j = criteria.IndexOf(" ") - i;
					rptIncludePromotion = criteria.Substring(i, j).Trim();

					// SALEDATAFOR is the last tag: its value is everything after the colon and is
					// not cut at a space.
					criteria = criteria.Remove(0, criteria.IndexOf("SALEDATAFOR:"));
					i = criteria.IndexOf(":") + 1;
					rptSalesDataFor = criteria.Remove(0, i);

					// rptMioMode receives the remaining criteria starting at the SALEDATAFOR tag,
					// and it is passed on to excel.
					rptMioMode = criteria;
					criteria = "";
				}
				WriteToLog("executeSalesStoredProcedure", "After While Condition");
				// colGrpTemp keeps the column grouping in a field so other members of the class
				// can read it after this call.
				colGrpTemp = rptColGroup;

				DS = new DataSet();

				// SPConn and SPComm are class fields, so the finally block can close and dispose
				// them. A CommandTimeout of 0 lets the procedure run with no time limit.
				SPConn = new SqlConnection(SqlConnectionString);
				SPComm = new SqlCommand("dbo.prSalesAnalysis", SPConn);
				SPComm.CommandTimeout = 0;
				SPComm.CommandText = "dbo.prSalesAnalysis";
				SPComm.CommandType = CommandType.StoredProcedure;

				WriteToLog("executeSalesStoredProcedure", "Before Setting Store Procedure Parameter");
				// In this constructor overload the fourth argument is a source column name, so
				// each parameter keeps the default Input direction.
				SPComm.Parameters.Add(new SqlParameter("@RowGroup", SqlDbType.Text, 2000, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@RowGroup"].Value = rptRowGroup;

				SPComm.Parameters.Add(new SqlParameter("@ColGroup", SqlDbType.VarChar, 2000, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@ColGroup"].Value = rptColGroup;

				SPComm.Parameters.Add(new SqlParameter("@WhereId", SqlDbType.VarChar, 50, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@WhereId"].Value = rptWhereId;

				SPComm.Parameters.Add(new SqlParameter("@OrderClause", SqlDbType.VarChar));
				SPComm.Parameters["@OrderClause"].Value = rptOrderClause;

				SPComm.Parameters.Add(new SqlParameter("@HavingClause", SqlDbType.VarChar, 20, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@HavingClause"].Value = rptHavingClause;

				SPComm.Parameters.Add(new SqlParameter("@DataClause", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@DataClause"].Value = rptDataClause;

				SPComm.Parameters.Add(new SqlParameter("@UserId", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@UserId"].Value = UserId;

				SPComm.Parameters.Add(new SqlParameter("@InvTp", SqlDbType.VarChar));
				SPComm.Parameters["@InvTp"].Value = rptInvTp;

				SPComm.Parameters.Add(new SqlParameter("@TopClause", SqlDbType.VarChar));
				SPComm.Parameters["@TopClause"].Value = rptTopClause;

				SPComm.Parameters.Add(new SqlParameter("@subTotal", SqlDbType.VarChar));
				SPComm.Parameters["@subTotal"].Value = rptSubTotal;

				SPComm.Parameters.Add(new SqlParameter("@orderBy", SqlDbType.VarChar));
				SPComm.Parameters["@orderBy"].Value = rptOrderBy;

				SPComm.Parameters.Add(new SqlParameter("@QtyValueRate", SqlDbType.VarChar));
				SPComm.Parameters["@QtyValueRate"].Value = rptQtyValueRate;

				SPComm.Parameters.Add(new SqlParameter("@ExecutiveId", SqlDbType.VarChar));
				SPComm.Parameters["@ExecutiveId"].Value = rptSalesExecutiveId;

				SPComm.Parameters.Add(new SqlParameter("@Transfer", SqlDbType.VarChar));
				SPComm.Parameters["@Transfer"].Value = rptTransfer;

				SPComm.Parameters.Add(new SqlParameter("@Active", SqlDbType.VarChar));
				SPComm.Parameters["@Active"].Value = rptActive;

				SPComm.Parameters.Add(new SqlParameter("@AdditionalDetails", SqlDbType.VarChar));
				SPComm.Parameters["@AdditionalDetails"].Value = rptAdditionalDetails;

				SPComm.Parameters.Add(new SqlParameter("@IncludeDateValidation", SqlDbType.VarChar));
				SPComm.Parameters["@IncludeDateValidation"].Value = rptIncludeDateValidation;

				SPComm.Parameters.Add(new SqlParameter("@IncludePromotion", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@IncludePromotion"].Value = rptIncludePromotion;

				SPComm.Parameters.Add(new SqlParameter("@SalesDataFor", SqlDbType.VarChar, 15, ParameterDirection.Input.ToString()));
				SPComm.Parameters["@SalesDataFor"].Value = rptSalesDataFor;

				WriteToLog("executeSalesStoredProcedure", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

				// The connection is opened before Fill. Fill leaves an already-open connection
				// open, which lets the per-column lookup below reuse SPConn.
				SPConn.Open();

				SPComm.CommandTimeout = 0;
				WriteToLog("executeSalesStoredProcedure", "After Executing Store Procedure For User " + UserId);

				SqlDataAdapter adap = new SqlDataAdapter();
				adap.SelectCommand = SPComm;
				adap.SelectCommand.CommandTimeout = 0;
				// The result table is named "SalesAnalysis", but the code below only reads
				// Tables[0].
				adap.Fill(DS, "SalesAnalysis");
				WriteToLog("After Filling DataSet For SalesAnalysis For User ", UserId);

				int rw = 0, cl = 0;


				// Each column is first renamed to its controlname from Reportcontrolmaster, looked
				// up by the original column name. The rules after the lookup work on that original
				// name, so when they match they replace the looked-up name.
				if (DS.Tables.Count > 0)
				{
					cl = DS.Tables[0].Columns.Count;
					rw = DS.Tables[0].Rows.Count;
					string controlid = "";
					for (int cols = 0; cols < cl; cols++)
					{
						controlid = DS.Tables[0].Columns[cols].ColumnName.ToString();
						int bindex = 0;
						int sindex = 0;
						string sqlCom = "";
						sqlCom = "select controlname from Reportcontrolmaster where controlid=@controlid";

						SqlCommand comm = new SqlCommand(sqlCom, SPConn);
						comm.Parameters.AddWithValue("@controlid", controlid);
						string reportControlName = (string)comm.ExecuteScalar();
						WriteToLog("Control name ", controlid + " : " + reportControlName);

						if (reportControlName != null)
							DS.Tables[0].Columns[cols].ColumnName = reportControlName;



						// A name that starts with a brace loses its first "{...}" group, so
						// "{ab}Qty" becomes "Qty".
						if (controlid.StartsWith("{"))
						{
							bindex = 0;
							sindex = 0;
							string Delchar1 = "";
							bindex = controlid.IndexOf("}");
							sindex = controlid.IndexOf("{");
							Delchar1 = controlid.Substring(sindex, bindex + 1 - sindex);
							controlid = controlid.Replace(Delchar1, "");
							DS.Tables[0].Columns[cols].ColumnName = controlid;

						}
						if (controlid.IndexOf(":{") > 0 && controlid.LastIndexOf(":") == 0)
						{
							bindex = 0;
							sindex = 0;
							string Delchar1 = "";
							bindex = controlid.IndexOf(":");
							Delchar1 = controlid.Substring(bindex + 1);
							controlid = Delchar1;
							Delchar1 = controlid.Replace(controlid.Substring(controlid.IndexOf(":{") + 1, 4), "");
							controlid = Delchar1;
							DS.Tables[0].Columns[cols].ColumnName = Delchar1;


						}
						else if (controlid.IndexOf(":{") >= 0)
						{
							bindex = 0;
							sindex = 0;
							string Delchar1 = "";
							// Each ":{...}" group becomes "-", and a leading "-" is dropped.
							// Example: "Item:{x1}Month" becomes "Item-Month". The group ends at
							// the first "}" in the name.
							while (controlid.IndexOf(":{") >= 0)
							{
								bindex = controlid.IndexOf("}");
								sindex = controlid.IndexOf(":{");
								Delchar1 = controlid.Substring(sindex, bindex + 1 - sindex);
								controlid = controlid.Replace(Delchar1, "-");
								if (controlid.IndexOf("-") == 0)
								{
									bindex = controlid.IndexOf("-");
									Delchar1 = controlid.Substring(bindex + 1);
									controlid = Delchar1;
								}
							}
							// Replace removes every remaining colon at once, so this loop finishes
							// after one pass.
							while (controlid.IndexOf(":") >= 0)
							{
								Delchar1 = controlid.Substring(controlid.IndexOf(":"), 1);
								Delchar1 = controlid.Replace(Delchar1, "");
								controlid = Delchar1;
							}
							DS.Tables[0].Columns[cols].ColumnName = controlid;
						}
						else if (controlid.IndexOf(":") >= 0)
						{
							string Delchar1 = "";
							// Here colons become dashes instead, and a single leading dash is
							// removed. Example: ":Item:Month" becomes "-Item-Month" and then
							// "Item-Month".
							while (controlid.IndexOf(":") >= 0)
							{
								Delchar1 = controlid.Substring(controlid.IndexOf(":"), 1);
								Delchar1 = controlid.Replace(Delchar1, "-");
								controlid = Delchar1;
							}
							if (controlid.IndexOf("-") == 0)
							{
								bindex = controlid.IndexOf("-");
								Delchar1 = controlid.Substring(bindex + 1);
								controlid = Delchar1;
							}
							DS.Tables[0].Columns[cols].ColumnName = Delchar1;
						}
					}
				}

				// Any cell whose text contains "{" keeps only the text after its first "}", so
				// "{k12}North" becomes "North". When no table was returned, rw is 0 and this loop
				// is skipped.
				for (int rws = 0; rws < rw; rws++)
				{

					for (int cols = 0; cols < cl; cols++)
					{
						string columnitem = DS.Tables[0].Rows[rws].ItemArray.GetValue(cols).ToString();
						if (columnitem.IndexOf("{") >= 0)
						{
							int indexx = columnitem.IndexOf("}");
							string delimeter = columnitem.Substring(indexx + 1);
							columnitem = delimeter;
							DS.Tables[0].Rows[rws][cols] = columnitem;
						}
					}
				}

				// AcceptChanges marks the cell edits above as unchanged, so the table carries no
				// pending changes.
				if (DS.Tables.Count > 0)
					DS.Tables[0].AcceptChanges();

				// "WISE:" is replaced before the other colons. Doing the bare ":" first would
				// leave "WISE" in the title. Example: "ITEMWISE:MONTH" becomes "ITEM MONTH", and
				// then the date subtitle is appended.
				rptTitle = rptTitle.Replace("WISE:", " ");
				rptTitle = rptTitle.Replace(":", " ");
				rptTitle = rptTitle + rptsubtitle;
				rptName = UserName + "SALESANALYSIS" + whereid;
				// Any value other than "Excel" or "DASHBOARD" selects the grid. If the result has
				// no table, Tables[0] throws, and the catch only logs it.
				if (ExcelDataset == "Excel")
					excel(DS, rptName, "SALES ANALYSIS", rptMioMode, format);
				else if (ExcelDataset == "DASHBOARD")
				{
					dsDashBoard = DS;
				}
				else
					DataGrid1 = DS.Tables[0];
				WriteToLog("executePurchaseStoredProcedure", "After Generating DatSet Or Excel For User " + UserId);
			}

			catch (SqlException e)
			{
				// Failures are only logged. The caller gets no signal, and the output fields keep
				// whatever they held before this call.
				WriteToLog("executeSalesStoredProcedure", e.Message);
			}
			catch (Exception e)
			{
				WriteToLog("executeSalesStoredProcedure", e.Message);
			}
			finally
			{
				// This also runs when the connection never opened. Close and Dispose act on the
				// shared fields.
				if (SPConn != null)
					SPConn.Close();
				if (SPComm != null)
					SPComm.Dispose();
				WriteToLog("Sales Analysis", " END ");
			}
		}

		/// <summary>
		/// Works on the class field Criteria, which it rewrites in place, so substituted dates
		/// remain in it after the call. The text is then run directly as a SQL command.
		/// </summary>
		private void executeFavoriteQueries(string criteria, string ExcelDataset)
		{
			DataSet DS;
			int i = 0;
			int j = 0;
			int year = 0;
			int month = 0;
			string rptsubtitle = "";
			string rptFromSubtitle = "";
			string rptToSubtitle = "";
			string rptRowGroup = "";
            string rptColGroup = "";
            string rptOrderClause = "";
            string rptHavingClause = "";
            string rptDataClause = "";
            string rptWhereClause = "";
            string rptInvTp = "";
            string rptTopClause = "";
            string rptSubTotal = "";
            string rptOrderBy = "";
            string rptQtyValueRate = "";
            string rptMioMode = "";
            string rptSalesExecutiveId = "";
            string rptTransfer = "";
            string rptActive = "";
            string rptIncludePromotion = "";
            string rptAdditionalDetails = "";
            string rptIncludeDateValidation = "";
            string rptWhereId = "";
            string whereid = "";
            string rptSalesDataFor = "";

            try
			{
				WriteToLog("executeFavoriteQueries", " BEGIN ");
				WriteToLog("executeFavoriteQueries", "Before While Condition");
				WriteToLog("executeFavoriteQueries", "After While Condition");
				// rptColGroup is still "" here, so colGrpTemp is cleared.
				colGrpTemp = rptColGroup;

				DS = new DataSet();
				rptsubtitle = "";
				// Every "@UserId" in the text is replaced with the current user id before the
				// query runs.
				if (Criteria.Contains("@UserId"))
				{
					Criteria = Criteria.Replace("@UserId", UserId);
				}

				//WHERE SEARCH
				//WHERE FROM YEAR
				year = Criteria.IndexOf("{fryr}", 0, Criteria.Length);
				month = Criteria.IndexOf("{toyr}", 0, Criteria.Length);
				// Unlike the procedure path, either token alone is enough, and Replace substitutes
				// every occurrence. Each date is wrapped in single quotes.
				if (year != -1 || month != -1)
				{
					getCurrentYear();
					Criteria = Criteria.Replace("{fryr}", "'" + currentYearFromDate + "'");
					Criteria = Criteria.Replace("{toyr}", "'" + currentYearToDate + "'");
					if (year != -1)
						rptFromSubtitle = " For " + currentYearFromDate;

					if (month != -1)
						rptToSubtitle = " To " + currentYearToDate;
				}

				//WHERE FROM MONTH
				year = 0;	//TO HOLD FROM MONTH
				month = 0;
				year = Criteria.IndexOf("{frmn}", 0, Criteria.Length);
				month = Criteria.IndexOf("{tomn}", 0, Criteria.Length);
				if (year != -1 || month != -1)
				{
					getCurrentMonth();
					Criteria = Criteria.Replace("{frmn}", "'" + currentMonthFromDate + "'");
					Criteria = Criteria.Replace("{tomn}", "'" + currentMonthToDate + "'");

					if (year != -1)
						rptFromSubtitle = " For " + currentMonthFromDate;

					if (month != -1)
						rptToSubtitle = " To " + currentMonthToDate;
				}
				//WHERE FROM PREV YEAR
				year = 0;
				month = 0;
				year = Criteria.IndexOf("{frpyr}", 0, Criteria.Length);
				month = Criteria.IndexOf("{topyr}", 0, Criteria.Length);
				if (year != -1 || month != -1)
				{
					getPreviousYear();
					Criteria = Criteria.Replace("{frpyr}", "'" + PreviousFromYear + "'");
					Criteria = Criteria.Replace("{topyr}", "'" + PreviousToYear + "'");
					if (year != -1)
						rptFromSubtitle = " For " + PreviousFromYear;

					if (month != -1)
						rptToSubtitle = " To " + PreviousToYear;
				}

				//WHERE FROM PREV MON
				year = 0;	//TO HOLD FROM MONTH
				month = 0;
				year = Criteria.IndexOf("{frpmn}", 0, Criteria.Length);
				month = Criteria.IndexOf("{topmn}", 0, Criteria.Length);
				if (year != -1 || month != -1)
				{
					getPreviousMonth();
					Criteria = Criteria.Replace("{frpmn}", "'" + PreviousFromMonth + "'");
					Criteria = Criteria.Replace("{topmn}", "'" + PreviousToMonth + "'");

					if (year != -1)
						rptFromSubtitle = " For " + PreviousFromMonth;
					if (month != -1)
						rptToSubtitle = " To " + PreviousToMonth;
				}
				//N DAYS

				year = 0;
				month = 0;
				year = Criteria.IndexOf("{frndt,", 0, Criteria.Length);
				month = Criteria.IndexOf("{tondt,0", 0, Criteria.Length);
				// The N-days pair still needs both tokens. The from-token is found by text, as in
				// "{frndt,30}".
				if ((year != -1) && (month != -1))
				{

					int index = Criteria.IndexOf(",", year, Criteria.Length - year);
					int bindex = Criteria.IndexOf("}", year, Criteria.Length - year);

					string noOfDays = Criteria.Substring(index + 1, bindex - (index + 1));

					getLastNDays(Int32.Parse(noOfDays.Trim()));

					// The exact from-token text is replaced everywhere it occurs. The full from–to
					// range goes into rptFromSubtitle, while any earlier rptToSubtitle is kept and
					// still appended after it.
					Criteria = Criteria.Replace(Criteria.Substring(year, bindex - year + 1), "'" + FromNDays + "'");
					Criteria = Criteria.Replace("{tondt,0}", "'" + ToNDays + "'");
					rptFromSubtitle = " For " + FromNDays + " To " + ToNDays;
				}
				//WHERE FROM WEEKNO
				year = 0;
				month = 0;
				year = Criteria.IndexOf("{frwk}", 0, Criteria.Length);
				month = Criteria.IndexOf("{towk}", 0, Criteria.Length);
				if (year != -1 || month != -1)
				{
					getCurrentWeek();

					Criteria = Criteria.Replace("{frwk}", "'" + CurrentWeekFrom + "'");
					Criteria = Criteria.Replace("{towk}", "'" + CurrentWeekTo + "'");
					if (year != -1)
						rptFromSubtitle = " For " + CurrentWeekFrom;

					if (month != -1)
						rptToSubtitle = " To " + CurrentWeekTo;
				}
				//WHERE FROM PREV WEEKNO
				year = 0;
				month = 0;
				year = Criteria.IndexOf("{frpwk}", 0, Criteria.Length);
				month = Criteria.IndexOf("{topwk}", 0, Criteria.Length);
				if (year != -1 || month != -1)
				{
					getPreviousWeek();
					Criteria = Criteria.Replace("{frpwk}", "'" + PreviousWeekFrom + "'");
					Criteria = Criteria.Replace("{topwk}", "'" + PreviousWeekTo + "'");
					if (year != -1)
						rptFromSubtitle = " For " + PreviousWeekFrom;

					if (month != -1)
						rptToSubtitle = " To " + PreviousWeekTo;
				}

				// The from and to parts are overwritten independently, so they may come from
				// different blocks. Example: with "{fryr}" and "{topwk}", the subtitle reads " For
				// <current-year from> To <previous-week to>".
				rptsubtitle = rptFromSubtitle + rptToSubtitle;

				// Any double quotes left in the text are turned into single quotes after
				// substitution, so the query string literals use single quotes.
				Criteria = Criteria.Replace("\"", "'");

				SPConn = new SqlConnection(SqlConnectionString);
				// The rewritten Criteria is executed as command text with no parameters.
				SPComm = new SqlCommand(Criteria, SPConn);
				SPComm.CommandTimeout = 0;
				SPComm.CommandText = Criteria;
				SPComm.CommandType = CommandType.Text;

				WriteToLog("executeFavoriteQueries", "After Setting Store Procedure Parameter and Before Executing Store Procedure For User " + UserId);

				SPConn.Open();

				SPComm.CommandTimeout = 0;
				WriteToLog("executeFavoriteQueries", "After Executing Store Procedure For User " + UserId);

				SqlDataAdapter adap = new SqlDataAdapter();
				adap.SelectCommand = SPComm;
				adap.SelectCommand.CommandTimeout = 0;
				adap.Fill(DS, "SalesAnalysis");
				WriteToLog("After Filling DataSet For Query Favourite For User ", UserId);

				
				rptTitle = rptTitle.Replace("WISE:", " ");
				rptTitle = rptTitle.Replace(":", " ");
				rptTitle = rptTitle + rptsubtitle;
				// whereid is never set in this method, so rptName is just the user name followed
				// by "SALESANALYSIS".
				rptName = UserName + "SALESANALYSIS" + whereid;
				// rptMioMode is "" on this path when it is passed to excel.
				if (ExcelDataset == "Excel")
					excel(DS, rptName, "SALES ANALYSIS", rptMioMode, format);
				else if (ExcelDataset == "DASHBOARD")
				{
					dsDashBoard = DS;
				}
				else
					DataGrid1 = DS.Tables[0];
				WriteToLog("executeFavoriteQueries", "After Generating DatSet Or Excel For User " + UserId);
			}
			catch (SqlException e)
			{
				// As in the procedure path, errors are logged and not rethrown.
				WriteToLog("executeFavoriteQueries", e.Message);
			}
			catch (Exception e)
			{
				WriteToLog("executeFavoriteQueries", e.Message);
			}
			finally
			{
				if (SPConn != null)
					SPConn.Close();
				if (SPComm != null)
					SPComm.Dispose();
				WriteToLog("executeFavoriteQueries", " END ");
			}
		}
	}
}

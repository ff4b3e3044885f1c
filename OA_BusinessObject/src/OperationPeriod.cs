/*
 * Checks a transaction date, and optionally a previous one, against the operation periods in
 * OA_OperPeriods and the start-balance rows in OA_Transactions, and works out the current user's
 * effective operation period. Check and CheckDate store their arguments and call CheckOperPeriod,
 * which runs a UNION query from ConstructSQLCommand_ForCheckOperPeriod into OperPeriod; each
 * returned row marks a date outside a period or on a start-balance day, and ErrorAddOperPeriod
 * turns the first such row into an error. Get runs DetectOperPeriodRow, which reuses OperPeriod
 * for the period definitions and fills DateFrom, DateTo and OperationPeriodType. Every path sets
 * ActiveDatabase first, because the private builders read its connection, user id and department
 * ancestry.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data;
using System.Linq;

using GalmeBex;

namespace OA_BusinessObject
{
	//***************************************************************************************************************
	[ComVisible(true)]
	public class OperationPeriod
	{
		//***************************************************************************************************************
		DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

		/// <summary>
		/// Set by every public entry point before any query is built; the private methods read the
		/// connections, transactions, OA_UsersID and DepartmentAncestryIDs from it.
		/// </summary>
		DataBase ActiveDatabase;

		/// <summary>
		/// Shared by both paths: after a check it holds the violating rows, after Get it holds the
		/// period definitions, so its contents reflect whichever path ran last.
		/// </summary>
		DataTable OperPeriod = new DataTable();
		/// <summary>
		/// Holds the ProgPeriodSQLStart/ProgPeriodSQLEnd expressions of the user's 'P' definitions,
		/// reloaded on every check.
		/// </summary>
		DataTable ProgrPeriod = new DataTable();

		Tools MyTools = new Tools();

		/// <summary>
		/// Starts as "U" in DetectOperPeriodRow and takes one of the period letters handled in
		/// CheckPeriod once a definition is found.
		/// </summary>
		string _OperationPeriodType = "";
		DateTime _DateFrom;
		DateTime _DateTo;

		bool IsExternalDBTransaction = false;
		/// <summary>
		/// Copies of the last Check arguments; the query builders receive them again as parameters.
		/// </summary>
		DateTime PreviousTransactionDate;
		DateTime TransactionDate;
		bool TransactionDelay;
		bool PreviousTransactionDelay;

		//***************************************************************************************************************
		public DateTime DateFrom { get { return _DateFrom; } }

		//***************************************************************************************************************
		public DateTime DateTo { get { return _DateTo; } }

		//***************************************************************************************************************
		public string OperationPeriodType { get { return _OperationPeriodType; } }


		//***************************************************************************************************************
		//***************************************************************************************************************
		public bool CheckDate(DateTime pDate, DataBase pActiveDataBase)
		{
			// Passes the same date as current and previous with both delay flags false. The
			// standard query then appears twice in the UNION, but UNION removes the identical
			// rows, and the programmatic part adds the date only once because both dates are
			// equal.
			return Check(false,false, pDate, pDate, pActiveDataBase);
		}


		//***************************************************************************************************************
		public bool Check (bool pPreviousTransactionDelay, bool pTransactionDelay,
						   DateTime pPreviousTransactionDate, DateTime pTransactionDate, DataBase pActiveDatabase,
						   SqlCeTransaction oCeTrans = null, SqlTransaction oTrans = null)
		{
			// A true delay flag removes that date from both the standard and the programmatic
			// checks.
			TransactionDelay = pTransactionDelay;
			PreviousTransactionDelay = pPreviousTransactionDelay;
			PreviousTransactionDate = pPreviousTransactionDate;
			TransactionDate = pTransactionDate;

			ActiveDatabase = pActiveDatabase;
			// The transactions handed on come from pActiveDatabase and not from the optional
			// parameters; the result is true only when no blocking row is found.
			return CheckOperPeriod(pActiveDatabase,
								   TransactionDate, TransactionDelay, PreviousTransactionDate, PreviousTransactionDelay, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
		}

		//***************************************************************************************************************
		bool CheckOperPeriod(DataBase pActiveDataBase,
							 DateTime pTransactionDate, bool pTransactionDelay, DateTime pPreviousTransactionDate, bool pPreviousTransactionDelay,
							 SqlCeTransaction oCeTrans = null, SqlTransaction oTrans = null)
		{
			ActiveDatabase = pActiveDataBase;
			//check if there are preventivly defined periods in the database

			string mySQLCommand3 = ConstructSQLCommand_ForCheckOperPeriod(pActiveDataBase,
																		  pTransactionDate, pTransactionDelay, pPreviousTransactionDate, pPreviousTransactionDelay,
																		  null, null);

			// The command is empty when both delay flags are true, since every part is then
			// skipped; Reset clears rows and columns, so ErrorAddOperPeriod sees zero rows and
			// returns true.
			if (mySQLCommand3 != "")
			{
				// isDBCompactEdition picks the matching connection and transaction pair; both
				// fills go into the same OperPeriod table.
				if (ActiveDatabase.isDBCompactEdition)
					MyDORVOTRO_Tools.FillDataTableFromDatabase(mySQLCommand3, OperPeriod, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
				else
					MyDORVOTRO_Tools.FillDataTableFromDatabase(mySQLCommand3, OperPeriod, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
			}
			else
				OperPeriod.Reset();

			//now check these periods if a transaction is within (if it is then show an error mesage)
			return ErrorAddOperPeriod(pActiveDataBase, OperPeriod);
		}

		//***************************************************************************************************************
		public string ConstructSQLCommand_ForCheckOperPeriod(DataBase pActiveDataBase,
															 DateTime pTransactionDate, bool pTransactionDelay, DateTime pPreviousTransactionDate, bool pPreviousTransactionDelay,
															 SqlCeTransaction oCeTrans = null, SqlTransaction oTrans = null)
		{
			//***************************************************************************************************************
			ActiveDatabase = pActiveDataBase;
			// Built before the standard part because it reloads ProgrPeriod, but it is appended
			// last in the UNION.
			string mySQLCommand_ForCheckProgrammaticalOperPeriod = ConstructSQL_ForCheckProgrammaticalOperPeriod(pTransactionDate, pTransactionDelay,
																												 pPreviousTransactionDate, pPreviousTransactionDelay,
																												 oCeTrans, ActiveDatabase.oTrans);
			//***************************************************************************************************************

			string TransactionDateWTime = MyDORVOTRO_Tools.SQLDateTime(pTransactionDate, ActiveDatabase.isDBCompactEdition);
			// Midnight of the transaction day, used for the start-balance test: a transaction at
			// 14:30 matches any start balance from 00:00 of that same day onward.
			string tbeginDate = MyDORVOTRO_Tools.SQLDateTime(pTransactionDate.Date, ActiveDatabase.isDBCompactEdition);

			string PreviousTransactionDateWTime = MyDORVOTRO_Tools.SQLDateTime(pPreviousTransactionDate, ActiveDatabase.isDBCompactEdition);
			string PreviousTransactionOnlyDate = MyDORVOTRO_Tools.SQLDateTime(pPreviousTransactionDate.Date, ActiveDatabase.isDBCompactEdition);

			string SQLCommandFinal = "";

			// Each non-delayed date adds its own standard query; UNION is inserted only between
			// non-empty parts.
			if (!pTransactionDelay)
				SQLCommandFinal = RealConstructSQL_ForCheckOperPeriod(TransactionDateWTime, tbeginDate);

			// Unlike the programmatic part, this is not skipped when the previous date equals the
			// transaction date; UNION then removes the duplicate rows.
			if (!pPreviousTransactionDelay)
				SQLCommandFinal += (SQLCommandFinal == "" ? "" : " UNION ") + RealConstructSQL_ForCheckOperPeriod(PreviousTransactionDateWTime, PreviousTransactionOnlyDate);

			if (mySQLCommand_ForCheckProgrammaticalOperPeriod != "")
				SQLCommandFinal += (SQLCommandFinal == "" ? "" : " UNION ") + mySQLCommand_ForCheckProgrammaticalOperPeriod;

			return SQLCommandFinal;
		}

		//***************************************************************************************************************
		string ConstructSQL_ForCheckProgrammaticalOperPeriod(DateTime pTransactionDate, bool pTransactionDelay,
															 DateTime pPreviousTransactionDate, bool pPreviousTransactionDelay,
															 SqlCeTransaction oCeTrans = null, SqlTransaction oTrans = null)
		{
			string mySQLCommand = "";
			string TransactionDateWTime = MyDORVOTRO_Tools.SQLDateTime(pTransactionDate, ActiveDatabase.isDBCompactEdition);
			string PreviousTransactionDateWTime = MyDORVOTRO_Tools.SQLDateTime(pPreviousTransactionDate, ActiveDatabase.isDBCompactEdition);

			//1st fill the ProgPeriodSQLStart and ProgPeriodSQLEnd fields from the definitions
			mySQLCommand = "SELECT [ProgPeriodSQLStart],[ProgPeriodSQLEnd] FROM [OA_OperPeriods] " +
						"WHERE ([OA_UsersID]=" + ActiveDatabase.OA_UsersID + " OR [OA_DepartmentsID] IN (" + ActiveDatabase.DepartmentAncestryIDs + "))" +
						" AND [Type]='P'";
			// The definitions are loaded even when both dates are delayed, so ProgrPeriod is
			// refreshed on every check.
			MyDORVOTRO_Tools.FillDataTableFromDatabase(mySQLCommand, ProgrPeriod, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, 
				ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

			//compose the first part of the command for all programmatical operation periods
			mySQLCommand = "";
			if (!pTransactionDelay)
				mySQLCommand = RealConstructSQLCe_ForCheckProgrammaticalOperPeriod(TransactionDateWTime);

			// The previous date is skipped when it equals the transaction date, so an unchanged
			// date is checked once.
			if (!pPreviousTransactionDelay && pTransactionDate != pPreviousTransactionDate)
				mySQLCommand += (mySQLCommand == "" ? "" : " UNION ") + RealConstructSQLCe_ForCheckProgrammaticalOperPeriod(PreviousTransactionDateWTime);

			return mySQLCommand;
		}

		//***************************************************************************************************************
		string RealConstructSQLCe_ForCheckProgrammaticalOperPeriod(string TD)
		{
			//compose the first part of the command for all programmatical operation periods
			string mySQLCommand = "";
			// With no 'P' definitions nothing is built and the method returns "", which drops the
			// programmatic part from the UNION.
			if (ProgrPeriod.Rows.Count > 0)
			{
				// Each definition becomes "start > TD OR end <= TD", which is true when TD lies
				// outside the half-open range [start, end); a TD inside the range makes both sides
				// false.
				var qryTableProgPeriod = ProgrPeriod.Rows.OfType<DataRow>() .Select(dr => dr["ProgPeriodSQLStart"].ToString() + " > " + TD + " OR " + dr["ProgPeriodSQLEnd"].ToString() + " <=  " + TD);

			// The two unnamed nulls stand in the DateFrom/DateTo positions so the seven columns
			// line up with the standard SELECTs. The combined OR over all definitions is applied
			// to every matching 'P' row, not only to the row that supplied each condition.
			mySQLCommand = "SELECT " + TD + " AS [DateForCheck],'P' AS [Type],null,null,null AS [OA_UsersID],null AS [OA_DepartmentsID],[Comment] FROM [OA_OperPeriods] " +
								"WHERE ([OA_UsersID]=" + ActiveDatabase.OA_UsersID + " OR [OA_DepartmentsID] IN (" + ActiveDatabase.DepartmentAncestryIDs + ")) AND [Type]='P' AND ( " + string.Join(" OR ", qryTableProgPeriod);
			}
									// The closing parenthesis matches the "(" opened inside the
									// if, and is added only when a command was built.
									mySQLCommand = mySQLCommand == "" ? "" : mySQLCommand + ")";

			return mySQLCommand;
		}

		//***************************************************************************************************************
		private string RealConstructSQL_ForCheckOperPeriod(string TD, string OnlyDate)
		{
			//will be in the database in TransactionDate field of OA_Transactions as: yyyy-MM-dd HH:mm:ss:fff
			return 	"SELECT " + TD + " AS [DateForCheck],'S' AS [Type],[TransactionDate] AS [DateFrom],null AS [DateTo],null AS [OA_UsersID],null AS [OA_DepartmentsID],[Comment] FROM [OA_Transactions] " +
				"WHERE [IsStartBalance]=1 AND [TransactionDate]>=" + OnlyDate + " " +
				"UNION  " +

					"SELECT " + TD + " AS [DateForCheck],[Type],[DateFrom],[DateTo],[OA_UsersID],[OA_DepartmentsID],[Comment] FROM [OA_OperPeriods] " +
				"WHERE ([OA_UsersID]=" + ActiveDatabase.OA_UsersID + " OR [OA_DepartmentsID] IN (" + ActiveDatabase.DepartmentAncestryIDs + "))" +
				"AND ( ([Type]='F' AND ([DateFrom] > " + TD + " OR [DateTo] <=  " + TD + " )) " +
				"OR ([Type]='D' AND (DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE())) > " + TD + " OR DATEADD(dd, 1, DATEDIFF(dd, 0, GETDATE())) <=  " + TD + " )) " +
				"OR ([Type]='W' AND (DATEADD(wk, DATEDIFF(wk,0,GETDATE()), 0) > " + TD + " OR DATEADD(wk, DATEDIFF(wk,0,GETDATE()), 7) <=  " + TD + " )) " +
				"OR ([Type]='M' AND (DATEADD(MONTH, DATEDIFF(MONTH, 0, GETDATE()) , 0) > " + TD + " OR DATEADD(MONTH, DATEDIFF(MONTH, 0, GETDATE()) + 1 , 0) <= " + TD + " )) " +
				"OR ([Type]='Q' AND (DATEADD(qq,DATEDIFF(qq,0,GETDATE()),0) > " + TD + " OR DATEADD(qq,DATEDIFF(qq,0,GETDATE())+1,0) <=  " + TD + " )) " +
				"OR ([Type]='Y' AND (DATEADD(yy, DATEDIFF(yy,0,getdate()), 0) > " + TD + " OR DATEADD(yy, DATEDIFF(yy,0,getdate())+1, 0) <=  " + TD + " )) )";
		}

		//***************************************************************************************************************
		public bool ErrorAddOperPeriod(DataBase pActiveDatabase, DataTable pOperPeriod, bool ForceCheckStartBalanceForAdministrator = true)
		{
//*******************************************************************************
// ------------ Server check operation period to be valid ----------------------
//*******************************************************************************
			if(pOperPeriod.Rows.Count > 0)
			{
//Check if is administrator. In case of startbalance check skip, if is administrator.
//In this case only force message of not valid date is shown.
				for (int i = 0; i < pOperPeriod.Rows.Count; i++)
				{
					//if it is a start balance date, add an extra message about "you can not use this date, it is the start balance date"
					if (pOperPeriod.Rows[i]["Type"].ToString() == "S")
					{
						// The condition is true unless the flag is set and the user is an
						// administrator; a skipped 'S' row lets the loop go on to the next row.
						if ((ForceCheckStartBalanceForAdministrator && !ActiveDatabase.UserIsAdministrator) || (!ForceCheckStartBalanceForAdministrator))
						{
							// Error 51070 shows both the checked date and the start-balance date;
							// the 'S' branch reads ActiveDatabase, so that field must already be
							// set.
							ActiveDatabase.ErrorAdd(51070, "", "<T>Transaction date</T> [<D>" + pOperPeriod.Rows[i]["DateForCheck"] + "</D>] \n" +
													"<T>Start date</T>  [<D>" + pOperPeriod.Rows[i]["DateFrom"] + "</D>]", "",
												ErrorTypeENUM.ErrorType_Error,
												Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
												this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
							return false;
						}
					}
					else
					{
						// The suffix describes the period type; a type letter not listed here
						// leaves it empty.
						string tsAdd = "";
						//define Text for Period of non-startbalance periods
						if (pOperPeriod.Rows[i]["Type"].ToString() == "F") tsAdd = "\n<T>Operation period</T> [<d>" + pOperPeriod.Rows[i]["DateFrom"].ToString() + "</d> - <d>" + pOperPeriod.Rows[i]["DateTo"].ToString() + "</d>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "D") tsAdd = "\n<T>Operation period</T> [<T>Current day</T>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "W") tsAdd = "\n<T>Operation period</T> [<T>Current week</T>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "M") tsAdd = "\n<T>Operation period</T> [<T>Current month</T>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "Q") tsAdd = "\n<T>Operation period</T> [<T>Current quarter</T>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "Y") tsAdd = "\n<T>Operation period</T> [<T>Current year</T>]";
						if (pOperPeriod.Rows[i]["Type"].ToString() == "P")
							tsAdd = "\n<T>Operation period</T> [" +  MyDORVOTRO_Tools.GetStringValue(pOperPeriod.Rows[i]["Comment"].ToString()) + "]";
						
						// Owner ids are appended only when GetIntValue gives a positive number.
						if (MyDORVOTRO_Tools.GetIntValue(pOperPeriod.Rows[i]["OA_UsersID"].ToString()) > 0) tsAdd = tsAdd + " OA_UsersID=" + pOperPeriod.Rows[i]["OA_UsersID"];
						if (MyDORVOTRO_Tools.GetIntValue(pOperPeriod.Rows[i]["OA_DepartmentsID"].ToString()) > 0) tsAdd = tsAdd + " OA_DepartmentsID=" + pOperPeriod.Rows[i]["OA_DepartmentsID"];
						
						pActiveDatabase.ErrorAdd(51071, "", "<T>Transaction date</T> [<D>" + pOperPeriod.Rows[i]["DateForCheck"] + "</D>]" + tsAdd, "",
												 ErrorTypeENUM.ErrorType_Error,
												 Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
												 this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
						// The first non-'S' row ends the check, so at most one error is added per
						// call.
						return false;
					}
				}
			}
            // Reached when the table is empty or when every row was an 'S' row skipped for an
            // administrator.
            return true;
		}

		//***************************************************************************************************************
		//***************************************************************************************************************
		public void Get(DataBase pActiveDataBase)
		{
			ActiveDatabase = pActiveDataBase;

			// Detect SmallestPerod
			DetectOperPeriodRow();
		}

		//***************************************************************************************************************
		void DetectOperPeriodRow()
		{
			// With a zero user id the method returns here, leaving the type "U" and
			// DateFrom/DateTo at their earlier values.
			_OperationPeriodType = "U";

			if (MyDORVOTRO_Tools.GetIntValue(ActiveDatabase.OA_UsersID.ToString()) == 0) return;

			//**************************************************************************************************
			//Select for getting OperationPeriod
			string mySQLCommand = "SELECT * FROM [OA_OperPeriods] WHERE [OA_UsersID]=" + ActiveDatabase.OA_UsersID + " OR [OA_DepartmentsID] IN (" + ActiveDatabase.DepartmentAncestryIDs + ")";
			if (ActiveDatabase.isDBCompactEdition)
				MyDORVOTRO_Tools.FillDataTableFromDatabase(mySQLCommand, OperPeriod, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
			else
				MyDORVOTRO_Tools.FillDataTableFromDatabase(mySQLCommand, OperPeriod, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);

			// With no definitions the type stays "U" and the range comes from
			// MyTools.GetFullPeriod.
			if (OperPeriod.Rows.Count == 0) { MyTools.GetFullPeriod(ref _DateFrom, ref _DateTo, ActiveDatabase); return; }

			//check first if any period is set for the current user
			int index = MyDORVOTRO_Tools.FindInDataTable(OperPeriod, "OA_UsersID", ActiveDatabase.OA_UsersID.ToString(), 0);
			// A row of the user's own is applied as-is and overwrites all three results.
			if (index != -1)
				CheckPeriod(index, false);

			//if it is still open search for departments
			if (index == -1 || OperPeriod.Rows[index]["Type"].ToString().Trim() == "")
			{
				// Each ancestry id is matched as text against OA_DepartmentsID; FindInDataTable
				// starts at row 0, so only the first row per department is used.
				string[] DepartmentIDs = ActiveDatabase.DepartmentAncestryIDs.Split(',');
				for (int i = 0; i < DepartmentIDs.Length; i++)
				{
					index = MyDORVOTRO_Tools.FindInDataTable(OperPeriod, "OA_DepartmentsID", DepartmentIDs[i], 0);
					if (index != -1)
					{
						// Department periods are narrowed together by DetectSmallestPeriod and not
						// simply overwritten.
						CheckPeriod(index, true);
					}
				}
			}
		}

		//***************************************************************************************************************
		private void CheckPeriod(int index, bool CallDetectsmallestPeriod = false)
		{
			string tType = OperPeriod.Rows[index]["Type"].ToString().Trim();
			DateTime DateCheckFrom = DateTime.Now;
			DateTime DateCheckTo = DateTime.Now;

			// A type not listed in the switch leaves both dates at DateTime.Now.
			switch (OperPeriod.Rows[index]["Type"].ToString().Trim())
			{
				case "F":
					// A direct cast, so a DBNull in DateFrom or DateTo throws
					// InvalidCastException.
					DateCheckFrom = (DateTime)OperPeriod.Rows[index]["DateFrom"];
					DateCheckTo = (DateTime)OperPeriod.Rows[index]["DateTo"];
					break;
				case "U":
					MyTools.GetFullPeriod(ref DateCheckFrom, ref DateCheckTo, ActiveDatabase);
					break;
				case "":
					MyTools.GetFullPeriod(ref DateCheckFrom, ref DateCheckTo, ActiveDatabase);
					break;
				case "D":
					// GetDateBySQL drops the time, so the range runs from today 00:00 to tomorrow
					// 00:00.
					DateCheckFrom = GetDateBySQL("GETDATE()");
					DateCheckTo = DateCheckFrom.AddDays(1);
					break;
				case "W":
					DateCheckFrom = GetDateBySQL("DATEADD(wk, DATEDIFF(wk,0,GETDATE()), 0)");
					DateCheckTo = DateCheckFrom.AddDays(7);
					break;
				case "M":
					DateCheckFrom = GetDateBySQL("DATEADD(MONTH, DATEDIFF(MONTH, 0, GETDATE()) , 0)");
					// The end expression is one second before next month starts, but the
					// truncation to .Date makes DateTo the month's last day at 00:00, while 'D'
					// and 'W' end at the next period's start.
					DateCheckTo = GetDateBySQL("DATEADD(s, -1, DATEADD(MONTH, DATEDIFF(MONTH, 0, GETDATE()) + 1, 0))");
					break;
				case "Q":
					DateCheckFrom = GetDateBySQL("DATEADD(qq,DATEDIFF(qq,0,GETDATE()),0)");
					// Counting quarters from day -1 gives one more quarter than counting from day
					// 0, so this returns the start of the next quarter.
					DateCheckTo = GetDateBySQL("DATEADD(qq,DATEDIFF(qq,-1,GETDATE()),0)");
					break;
				case "Y":
					DateCheckFrom = GetDateBySQL("DATEADD(yy, DATEDIFF(yy,0,getdate()), 0)");
					DateCheckTo = GetDateBySQL("DATEADD(yy, DATEDIFF(yy,0,getdate()) + 1, 0)");
					break;
				case "P":
					// The stored expressions are run as "SELECT <expression>" and the results are
					// truncated to dates.
					DateCheckFrom = GetDateBySQL(OperPeriod.Rows[index]["ProgPeriodSQLStart"].ToString());
					DateCheckTo = GetDateBySQL(OperPeriod.Rows[index]["ProgPeriodSQLEnd"].ToString());
					break;
			}
			// Department rows are merged, whereas the user's own row replaces the results
			// directly.
			if (CallDetectsmallestPeriod)
			{
				DetectSmallestPeriod(tType, DateCheckFrom, DateCheckTo);
				return;
			}
			_OperationPeriodType = tType;
			_DateFrom = DateCheckFrom;
			_DateTo = DateCheckTo;
		}

		//***************************************************************************************************************
		DateTime GetDateBySQL(string SQLForGetDate)
		{
			DateTime tRet;
			string tVal = "";

			if (ActiveDatabase.isDBCompactEdition)
				tVal = MyDORVOTRO_Tools.GetValue("SELECT " + SQLForGetDate, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
			else
				tVal = MyDORVOTRO_Tools.GetValue("SELECT " + SQLForGetDate, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);

			// DateTime.Parse uses the current culture, and .Date drops the time; an empty or
			// unparsable value throws FormatException.
			tRet = DateTime.Parse(tVal).Date;
			return tRet;
		}

		//***************************************************************************************************************
		void DetectSmallestPeriod(string Type, DateTime DateCheckFrom, DateTime DateCheckTo)
		{
			// Department rows that are unset or "U" never narrow the result.
			if (Type == "" || Type == "U") return;
			// The first real department period is taken whole, including after a user row of type
			// "" has left the type empty.
			if (_OperationPeriodType == "" || _OperationPeriodType == "U")
			{
				_OperationPeriodType = Type;
				_DateFrom = DateCheckFrom;
				_DateTo = DateCheckTo;
				return;
			}
			// The result is the intersection of the ranges: the later start and the earlier end
			// win. For example, a month range combined with a week inside it gives the week.
			if (_DateFrom <= DateCheckFrom) _DateFrom = DateCheckFrom;
			if (DateCheckTo < _DateTo) _DateTo = DateCheckTo;
		}
	}
}

/*
 * Builds a cash-flow report as a DataTable. Cash-flow categories read from a view become the rows,
 * and there is one numeric column per split period plus Total. ListRefresh drives a fixed
 * sequence: read the view field list, read the categories and cash-flow accounts, get start and
 * end balances from Turnover for those accounts, and read entry sums grouped by category and
 * period. It then adds Start, turns, no-category and Final rows, numbers them, puts the sums into
 * rows, rolls children up into parents and drops empty rows. The steps share state through fields
 * (ActiveDatabase, the request arrays, ResultColumns, the entry tables and the balances), so they
 * only work in that order. Report type 0 splits turns into a debit block and a credit block; type
 * 1 keeps a single block.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
	/// <summary>
	/// Class Cashflow.
	/// </summary>
	[ComVisible(true)]
	public class Cashflow
	{
		/// <summary>
		/// Var ViewName
		/// </summary>
		public string ViewName = "ViewOA_CashflowCategories";
		/// <summary>
		/// Var TableName
		/// </summary>
		public string TableName = "OA_CashflowCategories";
		/// <summary>
		/// Var IDFieldName
		/// </summary>
		public string IDFieldName = "OA_CashflowCategoriesID";
		/// <summary>
		/// Var ReportType
		/// </summary>
		public int ReportType;
		/// <summary>
		/// Var CashFlowAccountsIDs
		/// </summary>
		public string CashFlowAccountsIDs = "";
		/// <summary>
		/// Helper behind the database reads, value conversions and most row lookups here; after a
		/// failed read its ErrorNumber, ErrorDescription and ErrorCommand are passed to ErrorAdd.
		/// </summary>
		private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

		/// <summary>
		/// Replaced by the DataBase passed to ListFillData; its connections, transactions, timeouts
		/// and error list are used by every later step.
		/// </summary>
		private DataBase ActiveDatabase = new DataBase();
		/// <summary>
		/// Passed to DB_RollbackTransaction when reading the view fields fails.
		/// </summary>
		private bool IsExternalDBTransaction;

		/// <summary>
		/// Request and result arrays come in pairs: the request struct at index k is read into the
		/// DataTable at the same index by ReadDataFromDatabase. This pair holds the category view
		/// at 0 and the cash-flow accounts view at 1.
		/// </summary>
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		private DataTable[] WorkingDataTableForList;
		/// <summary>
		/// This pair reads the OA_ViewFields rows that InsertResultFieldsIntoView turns into the
		/// view SQL.
		/// </summary>
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList;
		private DataTable[] WorkingDataTableForPreList;
		/// <summary>
		/// Holds either the debit and credit entry queries (report type 0) or the single unsigned
		/// query (type 1), and is re-created on each GetGroupedEntries call.
		/// </summary>
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForEntryAndBalances;
		private DataTable[] WorkingDataTableForEntryAndBalances;
		private SqlDataAdapter DBSqlDataAdapter;
		private SqlCeDataAdapter DBCeSqlCeDataAdapter;
		/// <summary>
		/// Rows of ViewOA_CashFlowAccounts; each row's OA_AccountsID is passed to GetProgeny to
		/// build the account list sent to Turnover.
		/// </summary>
		private DataTable CashFlowAccounts;
		/// <summary>
		/// Filled by MyTurnover.ListFillData; its leaf rows give the balances and the account
		/// filter for the entry queries.
		/// </summary>
		private DataTable TurnoverDataTable;
		/// <summary>
		/// Never assigned in this class, so the category request always carries 0.
		/// </summary>
		private int SELECT_TOP_RecordsCount;
		/// <summary>
		/// Debit-minus-credit sums over the leaf accounts at the start and the end of the range;
		/// FillBalances writes them into the Start and Final rows.
		/// </summary>
		private double Startbalance;
		private double EndBalance;

		private Entries MyEntries = new Entries();

		/// <summary>
		/// Sums for report type 1, one row per category and period from a single query.
		/// </summary>
		private DataTable EntriesDataTable = new System.Data.DataTable();
		/// <summary>
		/// Debit-side sums for report type 0 from query 0; EntriesDataTablePasive holds the credit
		/// side from query 1.
		/// </summary>
		private DataTable EntriesDataTableActive = new System.Data.DataTable();
		private DataTable EntriesDataTablePasive = new System.Data.DataTable();

		private CashflowAccounts MyCashFlowAccounts = new CashflowAccounts();
		private Turnover MyTurnover = new Turnover();

		/// <summary>
		/// Var ResultColumns
		/// </summary>
		public DataTable ResultColumns = new DataTable();
		/// <summary>
		/// Var BaseTableColumnsCount
		/// </summary>
		public int BaseTableColumnsCount = 0;

		//*********************************************
		// Fill
		//*********************************************

		/// <summary>
		/// Perform GetDataTable
		/// </summary>
		/// <param name="pActiveDataBase">The <see cref="DataBase" /></param>
		/// <param name="pDPCC">The <see cref="DPCC" /></param>
		/// <param name="ReportType">The <see cref="int" />  0-expended,1-abridgment</param>
		/// <returns>The <see cref="DataTable" /></returns>
		public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int ReportType = 0)
		{
			// The steps below receive ReportType as a parameter; this field only keeps the last
			// value passed.
			this.ReportType = ReportType;
			DataTable ListDataTable = new DataTable();
			// FillRutns replaces the table through ref, so the returned table is the one the
			// pipeline produced, not the empty one created above.
			this.ListFillData(pActiveDataBase, ref ListDataTable, pDPCC.Structure, ReportType);
			return ListDataTable;
		}

		/// <summary>
		/// Perform ListFillData
		/// </summary>
		/// <param name="pActiveDataBase">The <see cref="DataBase" /></param>
		/// <param name="ListDataTable">The <see cref="DataTable" /></param>
		/// <param name="pDPCCstruct">The <see cref="DPCCstruct" /></param>
		/// <param name="ReportType">The <see cref="int" />  0-expended,1-abridgment</param>
		/// <returns>The <see cref="bool" /></returns>
		public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int ReportType = 0)
		{
			// Every later step reads this database, so it must be set before ListRefresh runs.
			this.ActiveDatabase = pActiveDataBase;
			// ReadDataFromDatabase fills WorkingDataTableForList at the same indexes as these two
			// requests.
			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
			WorkingDataTableForList = new System.Data.DataTable[2];

			MySaveDataToDatabaseForList[0].TableName = this.ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
			MySaveDataToDatabaseForList[0].ORDERBY_String = "";
			MySaveDataToDatabaseForList[0].WHERE_String = "";
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = this.SELECT_TOP_RecordsCount;

			// Only the table name is set for the accounts request; its other struct fields keep
			// their defaults.
			MySaveDataToDatabaseForList[1].TableName = "ViewOA_CashFlowAccounts";

			return this.ListRefresh(ref ListDataTable, ReportType, pDPCCstruct);
		}

		/// <summary>
		/// Perform ListRefresh
		/// </summary>
		/// <param name="ListDataTable">The <see cref="DataTable" /></param>
		/// <param name="ReportType">The <see cref="int" /> 0-expended,1-abridgment</param>
		/// <param name="pDPCCstruct">The <see cref="DPCCstruct" /></param>
		/// <returns>The <see cref="bool" /></returns>
		public bool ListRefresh(ref DataTable ListDataTable, int ReportType, DPCCstruct pDPCCstruct)
		{
			// PreAction must run first, because it loads the view field rows that
			// InsertResultFieldsIntoView needs.
			if (this.PreAction(pDPCCstruct) == false)
			{
				return false;
			}

			// The view SQL is wrapped as a subquery aliased with the view name, so the ORDER BY
			// and the permission filter can qualify columns with that name, including the extra
			// result columns.
			MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM(" + this.InsertResultFieldsIntoView(pDPCCstruct) + ") AS [" + this.ViewName + "] ";

			MySaveDataToDatabaseForList[0].ORDERBY_String = "ORDER BY [" + this.ViewName + "].[OA_CashflowCategoriesID]";

			MySaveDataToDatabaseForList[0].WHERE_String = this.ActiveDatabase.GetViewPermission(this.ViewName, "", -1);

			// GetProgeny is handed this string by ref for each account, so it starts empty on
			// every refresh.
			this.CashFlowAccountsIDs = "";
			string AccountsFilterString = "";
			if (this.GetCahFlowCategoriesAndAccounts(ref ListDataTable, ref this.CashFlowAccountsIDs) == false)
			{
				return false;
			}

			// Needs the account IDs from the previous step, and returns the filter used by the
			// entry queries.
			if (this.GetAccountTurns(pDPCCstruct, this.CashFlowAccountsIDs, ref AccountsFilterString) == false)
			{
				return false;
			}

			if (this.GetGroupedEntries(pDPCCstruct, AccountsFilterString, ReportType) == false)
			{
				return false;
			}

			// Order matters. FillResultDatatable adds the special rows, numbers them and sorts the
			// table so Start is first and Final last. SumUp then rolls values up and builds
			// running balances. Only after that are rows removed, because removal relies on the
			// HasResult flags the roll-up sets on parents.
			this.FillResultDatatable(pDPCCstruct, ref ListDataTable, ReportType);
			this.SumUp(pDPCCstruct, ref ListDataTable, ReportType);
			this.RemoveZeroReszults(pDPCCstruct, ref ListDataTable);

			return true;
		}

		private bool PreAction(DPCCstruct pDPCCstruct)
		{
			// One request: the OA_ViewFields rows for this view, ordered by SequenceNumber.
			MySaveDataToDatabaseForPreList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForPreList = new System.Data.DataTable[1];

			MySaveDataToDatabaseForPreList[0].TableName = "OA_ViewFields";
			MySaveDataToDatabaseForPreList[0].ID_FieldName = "OA_ViewFieldsID";

			// Single quotes in the view name are doubled so the name stays inside the N'...'
			// literal.
			MySaveDataToDatabaseForPreList[0].WHERE_String = "WHERE OA_ViewsID IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName] =N'" + (ViewName ?? "").Replace("'", "''") + "')";
			MySaveDataToDatabaseForPreList[0].ORDERBY_String = "[SequenceNumber]";

			// Unlike the category read, this read runs inside ActiveDatabase's transactions
			// (oCeTrans, oTrans).
			if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForPreList, WorkingDataTableForPreList, ActiveDatabase.DBCeConnection,
					ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
			{
				// On failure the transaction is rolled back before the error is logged; the error
				// is filed under the method name ListRefresh.
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
						ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
				return false;
			}
			return true;
		}

		private string InsertResultFieldsIntoView(DPCCstruct pDPCCstruct)
		{
			// Extra columns appended to the view SELECT. ID, SortType and Report type reuse
			// FieldInteger and HasResult reuses FieldBoolean, so they arrive with integer and
			// boolean types that the later steps fill.
			string ResultFields = ",[" + TableName + "].[FieldInteger] AS [ID],[" + TableName + "].[FieldInteger] AS [SortType],[" + TableName + "].[FieldInteger] AS [Report type],[" + TableName + "].[FieldBoolean] AS [HasResult]";
			Tools Tools = new Tools();

			// GetSplitPeriods fills ResultColumns with one row per period column, read later
			// through Description, FromDate and ToDate. Each Description becomes a double column
			// of that name. If the call returns false, no period columns are added.
			if (Tools.GetSplitPeriods(pDPCCstruct.DiapazonSplitPeriod.ToString(), pDPCCstruct.DiapazonStartDate.Date, pDPCCstruct.DiapazonEndDate.Date, ref ResultColumns) == true)
			{
				foreach (DataRow DR in ResultColumns.Rows)
				{
					ResultFields += @",[" +TableName + "].[FieldDouble] AS ["+ DR["Description"].ToString()+"]";
				}
			}

			// Builds the view query from the field rows that PreAction read and appends
			// ResultFields to its column list.
			return MyDORVOTRO_Tools.ConstructSQLForView(TableName,this.IDFieldName, WorkingDataTableForPreList[0], ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ResultFields);
		}

		private void RemoveZeroReszults(DPCCstruct pDPCCstruct, ref DataTable ListDataTable)
		{
			// With ShowZeroResults the table is returned as SumUp left it.
			if (pDPCCstruct.ShowZeroResults == true)
			{
				return;
			}
			// Index 0 (Start) and the last index (Final) are never visited, so those rows always
			// stay. Walking backward keeps the unvisited indexes valid whether Delete removes a
			// row at once or only marks it.
			for (int i = ListDataTable.Rows.Count - 2; i > 0; i--)
			{
				DataRow DR = ListDataTable.Rows[i];
				if (MyDORVOTRO_Tools.GetBooleanValue(DR["HasResult"].ToString()) == false)
				{
					ListDataTable.Rows[i].Delete();
				}
			}
			// Drops the rows marked as deleted, so the caller sees only the kept rows.
			ListDataTable.AcceptChanges();
		}

		private void SumUp(DPCCstruct pDPCCstruct, ref DataTable ListDataTable, int ReportType)
		{
			// An empty table has no Final row to use as TotalDr.
			if (ListDataTable.Rows.Count == 0)
			{
				return;
			}

			DataRow DRParent = null;
			// Temporary key so Rows.Find can locate a parent by its ID; SetIDs gave every row a
			// distinct ID.
			ListDataTable.PrimaryKey = new DataColumn[] { ListDataTable.Columns["ID"] };

			// After FillRutns sorted by ID, the last row is Final; leaf sums per period collect
			// here.
			DataRow TotalDr = ListDataTable.Rows[ListDataTable.Rows.Count - 1];

			// Rows are sorted by Level then ParentID and walked from the end, so deeper rows are
			// added into their parents before those parents pass their totals upward, and siblings
			// sit together. Example: a level-3 row adds 40 into its level-2 parent, which is then
			// marked HasResult and later adds its total, now including the 40, into its level-1
			// parent.
			DataRow[] DRS = ListDataTable.Select("", "[Level],[ParentID]");
			var LastParentID = -1;
			for (int i = DRS.Length - 1; i >= 0; i--)
			{
				DataRow DR = DRS[i];
				var parent = MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString());
				// Only rows that have a parent and a result add into it. The parent is then marked
				// HasResult, so it passes its totals up in turn and survives RemoveZeroReszults.
				if (parent != 0 && MyDORVOTRO_Tools.GetBooleanValue(DR["HasResult"].ToString()) == true)
				{
					// Find runs only when ParentID differs from the previous row's, which the sort
					// makes rare.
					if (LastParentID != MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString()))
					{
						DRParent = ListDataTable.Rows.Find(DR["ParentID"].ToString());

						LastParentID = MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString());
					}
					if (DRParent != null)
					{
						// Every ResultColumns column, Total included, is added from child to
						// parent.
						foreach (DataRow DRColumn in ResultColumns.Rows)
						{
							DRParent[DRColumn["Description"].ToString()] = (MyDORVOTRO_Tools.GetDoubleValue(DRParent[DRColumn["Description"].ToString()].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR[DRColumn["Description"].ToString()].ToString(), 8));
						}
						DRParent["HasResult"] = true;
					}
				}
				// Only leaves feed the Final row, so amounts already rolled into parents are not
				// counted twice. Total is skipped because FillBalances put the end balance there.
				if (MyDORVOTRO_Tools.GetBooleanValue(DR["Leaf"].ToString()) == true)
				{
					foreach (DataRow DRColumn in ResultColumns.Rows)
					{
						if (DRColumn["Description"].ToString() != "Total")
						{
							TotalDr[DRColumn["Description"].ToString()] = (MyDORVOTRO_Tools.GetDoubleValue(TotalDr[DRColumn["Description"].ToString()].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR[DRColumn["Description"].ToString()].ToString(), 8));
						}
					}
				}
				DR["Report type"] = ReportType;
			}

			// Running balance per period. The Start row's column holds the opening figure, and the
			// Final row's column becomes opening plus that period's leaf sum; the next period
			// opens with that result. Example: start 100 and leaf sums 30 then -20 give Final 130
			// and 110, and the Start row shows 130 in the second period.
			double preDRSum = 0;
			double DRSum = 0;
			// The loop stops before the last ResultColumns row, so that column keeps the values
			// set earlier.
			for (int i = 0; i < ResultColumns.Rows.Count - 1; i++)
			{
				var column = ResultColumns.Rows[i]["Description"].ToString();
				if (i == 0)
				{
					preDRSum = MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0][column].ToString(), 8);
				}
				else
				{
					ListDataTable.Rows[0][column] = DRSum;
					preDRSum = DRSum;
				}
				DRSum = preDRSum + MyDORVOTRO_Tools.GetDoubleValue(TotalDr[column].ToString(), 8);
				TotalDr[column] = DRSum;
			}

			// Setting the key made ID non-nullable and clearing the key does not undo that, so
			// AllowDBNull is restored explicitly.
			ListDataTable.PrimaryKey = null;
			ListDataTable.Columns["ID"].AllowDBNull = true;
			ListDataTable.AcceptChanges();
		}

		private bool GetCahFlowCategoriesAndAccounts(ref DataTable ListDataTable, ref string CashFlowAccountsIDs)
		{
			// Reads both List requests with null transactions instead of ActiveDatabase's.
			if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
				ref DBCeSqlCeDataAdapter, (SqlCeTransaction)null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, (SqlTransaction)null, ActiveDatabase.CommandTimeout) == false)
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
						ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

				// After logging, the category request is rerun with a condition that matches no
				// rows, which replaces the permission filter. This hands the caller an empty table
				// with the view's columns; the method still returns false.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";

				if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
					ref DBCeSqlCeDataAdapter, (SqlCeTransaction)null, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, (SqlTransaction)null, ActiveDatabase.CommandTimeout) == true)
				{
					ListDataTable = WorkingDataTableForList[0];
				}
				return false;
			}
			ListDataTable = WorkingDataTableForList[0];
			this.CashFlowAccounts = WorkingDataTableForList[1];

			// Having no cash-flow accounts is logged as error 51217 but is not fatal: the steps go
			// on with an empty ID list.
			if (CashFlowAccounts.Rows.Count == 0)
			{
				ActiveDatabase.ErrorAdd(51217, "Can not get data!", "", "",
						ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetCahFlowCategoriesAndAccounts", "DORVOTRO_Accounting", 0);
			}

			// Each account row is passed to GetProgeny for the [OA_Accounts] tree, together with
			// the shared ref string that GetAccountTurns uses next.
			for (int i = 0; i < CashFlowAccounts.Rows.Count; i++)
			{
				MyDORVOTRO_Tools.GetProgeny(ref CashFlowAccountsIDs, "[OA_Accounts]", "[OA_AccountsID]",
						CashFlowAccounts.Rows[i]["OA_AccountsID"].ToString(), ActiveDatabase.DBCeConnection, (SqlCeTransaction)null, ActiveDatabase.DBConnection, (SqlTransaction)null, ActiveDatabase.ConnectionTimeout);
			}
			// The period columns are the last ResultColumns.Rows.Count columns, so this is the
			// index of the first period column, used by FillBalances.
			BaseTableColumnsCount = ListDataTable.Columns.Count - ResultColumns.Rows.Count;
			return true;
		}

		private bool GetAccountTurns(DPCCstruct pDPCCstruct, string CashFlowAccountsIDs, ref string AccountsFilterString)
		{
			// Makes Turnover filter by the account list passed in the filter string below.
			MyTurnover.FilterIsByAccountsID = true;

			// An empty list becomes "0", so the IN (...) clause stays valid SQL.
			if (CashFlowAccountsIDs == "")
			{
				CashFlowAccountsIDs = "0";
			}
			DPCCstruct NewDPCCstruct;

			NewDPCCstruct = new DPCCstruct();
			// The caller's settings are reused with ShowZeroResults forced on, so Turnover also
			// returns accounts whose values are zero.
			NewDPCCstruct = pDPCCstruct;
			NewDPCCstruct.ShowZeroResults = true;
			if (MyTurnover.ListFillData(ActiveDatabase, ref TurnoverDataTable, NewDPCCstruct, 0, " [OA_AccountsID] IN (" + CashFlowAccountsIDs + ")", "", "") == false)
			{
				return false;
			}

			Startbalance = 0;
			EndBalance = 0;
			string AccountsIDs = "";
			foreach (DataRow DR in TurnoverDataTable.Rows)
			{
				// Only leaf accounts are summed, so parent rows are not counted twice; the same
				// leaves form the entry filter.
				if (MyDORVOTRO_Tools.GetBooleanValue(DR["Leaf"].ToString()) == true)
				{
					// "0" uses the equivalent columns, "-1" the second equivalent columns, and any
					// other value the balance columns. Each balance is debit minus credit; for
					// example, start debit 500 and start credit 200 add 300 to Startbalance.
					switch (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs))          //0-base Currency,-1 Alternative,Other - concreted Currencies
					{
						case "0":
							this.Startbalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Start debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Start credit equivalent"].ToString(), 8));
							this.EndBalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8));
							break;

						case "-1":
							this.Startbalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Start debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Start credit equivalent2"].ToString(), 8));
							this.EndBalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8));
							break;

						default:
							this.Startbalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Start debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Start credit balance"].ToString(), 8));
							this.EndBalance += (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(DR["Credit balance"].ToString(), 8));
							break;
					}
					AccountsIDs = (AccountsIDs == "" ? "" : AccountsIDs + ",") + DR["OA_AccountsID"].ToString();
				}
			}

			// With no leaf accounts the filter is empty, and the entry queries are then not
			// limited by account.
			AccountsFilterString = (AccountsIDs == "" ? "" : "[E].[OA_AccountsID] IN (" + AccountsIDs + ")");
			return true;
		}

		private bool GetGroupedEntries(DPCCstruct pDPCCstruct, string AccountsFilterString, int ReportType)
		{
			// Type 0 needs debit and credit sums separately (DebOrCred 0 and 1); type 1 uses one
			// query without a sign filter (-1).
			if (ReportType == 0)
			{
				MySaveDataToDatabaseForEntryAndBalances = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
				WorkingDataTableForEntryAndBalances = new DataTable[2];
				MySaveDataToDatabaseForEntryAndBalances[0].SQL_SELECT_String = this.ConstructCashfloweEntriesSELECT(pDPCCstruct, AccountsFilterString, 0);
				MySaveDataToDatabaseForEntryAndBalances[1].SQL_SELECT_String = this.ConstructCashfloweEntriesSELECT(pDPCCstruct, AccountsFilterString, 1);
			}
			else
			{
				MySaveDataToDatabaseForEntryAndBalances = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
				WorkingDataTableForEntryAndBalances = new DataTable[1];
				MySaveDataToDatabaseForEntryAndBalances[0].SQL_SELECT_String = this.ConstructCashfloweEntriesSELECT(pDPCCstruct, AccountsFilterString, -1);
			}

			// Both queries are read in one call inside ActiveDatabase's transactions; if the call
			// fails, neither result field is updated.
			if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForEntryAndBalances, WorkingDataTableForEntryAndBalances, ActiveDatabase.DBCeConnection,
					ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
						ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
				return false;
			}
			// Results go to the fields that FillCashFlowAmountsDebit and
			// FillCashFlowAmountsCredit, or FillCashFlowAmounts, read.
			if (ReportType == 0)
			{
				EntriesDataTableActive = WorkingDataTableForEntryAndBalances[0];
				EntriesDataTablePasive = WorkingDataTableForEntryAndBalances[1];
			}
			else
			{
				EntriesDataTable = WorkingDataTableForEntryAndBalances[0];
			}
			return true;
		}

		private void FillResultDatatable(DPCCstruct pDPCCstruct, ref DataTable ListDataTable, int ReportType = 0)
		{
			// FillRutns must run first. FillBalances writes to the first and last rows, which are
			// Start and Final only after FillRutns has sorted the table.
			this.FillRutns(pDPCCstruct, ref ListDataTable, ReportType);
			this.FillBalances(pDPCCstruct, ref ListDataTable);
		}

		private void FillBalances(DPCCstruct pDPCCstruct, ref DataTable ListDataTable)
		{
			// The start balance goes into the first period column and into Total of the Start row;
			// SumUp later carries it across the periods.
			ListDataTable.Rows[0][this.BaseTableColumnsCount] = this.Startbalance;
			ListDataTable.Rows[0]["Total"] = this.Startbalance;

			int Rows = ListDataTable.Rows.Count - 1;
			// The Final row's Total gets the end balance; SumUp does not add leaf sums into Total.
			ListDataTable.Rows[Rows]["Total"] = this.EndBalance;
		}

		private void FillRutns(DPCCstruct pDPCCstruct, ref DataTable ListDataTable, int ReportType = 0)
		{
			// Any other report type leaves the table unchanged.
			switch (ReportType)                    // 0-expended,1-abridgment
			{
				case 0:
					this.AddAdditionalRowsExpended(ref ListDataTable);
					this.SetIDAndParentExpended(ref ListDataTable);
					// Copies the rows in ID order into a new table and assigns it back through
					// ref, so Rows[0] is Start and the last row is Final.
					ListDataTable = ListDataTable.Select("", "[ID]").CopyToDataTable();

					this.FillCashFlowAmountsDebit(pDPCCstruct, ref ListDataTable);
					this.FillCashFlowAmountsCredit(pDPCCstruct, ref ListDataTable);
					break;

				case 1:
					this.AddAdditionalRows(ref ListDataTable);
					this.SetIDAndParent(ref ListDataTable);
					ListDataTable = ListDataTable.Select("", "[ID]").CopyToDataTable();

					this.FillCashFlowAmounts(pDPCCstruct, ref ListDataTable);
					break;

				default:
					break;
			}
		}

		private void FillCashFlowAmounts(DPCCstruct pDPCCstruct, ref DataTable ListDataTable)
		{
			// In the abridged layout the single SortType 2 row receives amounts whose category has
			// no row.
			DataRow[] DR_ListDataTableOrd = ListDataTable.Select("[SortType]=2");
			DataRow[] DR_ListDataTableNotOrd = ListDataTable.Select("[SortType]=1", "[OA_CashflowCategoriesID]");

			int StartPossition = 0;			// From list DR_ListDataTableNotOrd
			int ListPossition;				// From list EntriesDataTable
			// Entries come ordered by category ID and the category rows are sorted the same way,
			// so each search resumes at the last match, like a merge. The several period rows of
			// one category all match the same report row.
			foreach (var DR_Entries in EntriesDataTable.Rows)
			{
				ListPossition = MyDORVOTRO_Tools.FindInDataTable(DR_ListDataTableNotOrd, "OA_CashflowCategoriesID",
								((DataRow)DR_Entries)["OA_CashflowCategoriesID"].ToString(), StartPossition, false);
				if (ListPossition != -1)
				{
					StartPossition = ListPossition;
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableNotOrd[ListPossition]);
				}
				else
				{
					// An entry whose category is not found, such as one with no category, is added
					// to the no-category row.
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableOrd[0]);
				}
			}
		}

		private void FillCashFlowAmountsDebit(DPCCstruct pDPCCstruct, ref DataTable ListDataTable)
		{
			// In the expanded layout, debit amounts go to SortType 2 category rows, and those with
			// no matching category go to the SortType 3 row.
			DataRow[] DR_ListDataTableOrd = ListDataTable.Select("[SortType]=3");
			DataRow[] DR_ListDataTableNotOrd = ListDataTable.Select("[SortType]=2", "[OA_CashflowCategoriesID]");

			int StartPossition = 0;			// From list DR_ListDataTableNotOrd
			int ListPossition;				// From list EntriesDataTable

			foreach (var DR_Entries in EntriesDataTableActive.Rows)
			{
				ListPossition = MyDORVOTRO_Tools.FindInDataTable(DR_ListDataTableNotOrd, "OA_CashflowCategoriesID",
						((DataRow)DR_Entries)["OA_CashflowCategoriesID"].ToString(), StartPossition, false);
				if (ListPossition != -1)
				{
					StartPossition = ListPossition;
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableNotOrd[ListPossition]);
				}
				else
				{
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableOrd[0]);
				}
			}
		}

		private void FillCashFlowAmountsCredit(DPCCstruct pDPCCstruct, ref DataTable ListDataTable)
		{
			// Credit amounts go to the SortType 5 copies, and those with no matching category go
			// to the SortType 6 row.
			DataRow[] DR_ListDataTableOrd = ListDataTable.Select("[SortType]=6");
			DataRow[] DR_ListDataTableNotOrd = ListDataTable.Select("[SortType]=5", "[OA_CashflowCategoriesID]");

			int StartPossition = 0;			// From list DR_ListDataTableNotOrd
			int ListPossition;				// From list EntriesDataTable

			foreach (var DR_Entries in EntriesDataTablePasive.Rows)
			{
				ListPossition = MyDORVOTRO_Tools.FindInDataTable(DR_ListDataTableNotOrd, "OA_CashflowCategoriesID",
						((DataRow)DR_Entries)["OA_CashflowCategoriesID"].ToString(), StartPossition, false);
				if (ListPossition != -1)
				{
					StartPossition = ListPossition;
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableNotOrd[ListPossition]);
				}
				else
				{
					this.fillRezult(pDPCCstruct, (DataRow)DR_Entries, DR_ListDataTableOrd[0]);
				}
			}
		}

		private void AddAdditionalRowsExpended(ref DataTable ListDataTable)
		{
			// This must run before the special rows are added, because it copies every row present
			// at this moment.
			CopyCashFlowCategoriesForCreditAmountsExpended(ref ListDataTable);    //Sets 2 for all CashFlowCategories - in order to be able to calculate sums of credit values the level is raised by 1

			// An empty table gives a fresh unattached row as the template; otherwise the first
			// category row is copied and its key fields are overwritten. SetIDs sorts by SortType,
			// so Start (0), Debit turns (1), no-category debit (3), Credit turns (4), no-category
			// credit (6) and Final (7) fall around the category blocks 2 and 5.
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows.Count > 0 ? ListDataTable.Rows[0] : ListDataTable.NewRow(), 0, 0, 0, 0, false, "Start");           // Start
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 0, 1, false, "Debit turns");      //Debit turns
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 1, 3, true, "No category turns"); //Debit turns with no category
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 0, 4, false, "Credit turns");     //Credit turns
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 1, 6, true, "No category turns");	//Credit turns with no category
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 0, 7, false, "Final");    //Final
		}

		private void AddAdditionalRows(ref DataTable ListDataTable)
		{
			SetSortTypeCashFlowCategories(ref ListDataTable);
			// Abridged layout: Start 0, categories 1, no-category 2, Final 3.
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows.Count > 0 ? ListDataTable.Rows[0] : ListDataTable.NewRow(), 0, 0, 0, 0, false, "Start");           // Start
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 0, 2, true, "No category turns"); //Turns with no category
			AddCashFowRow(ref ListDataTable, ListDataTable.Rows[0], 0, 0, 0, 3, false, "Final");    //Final
		}

		private void CopyCashFlowCategoriesForCreditAmountsExpended(ref DataTable ListDataTable)
		{
			// The count is fixed before the loop, so copies appended inside it are not copied
			// again.
			var ListRowsCount = ListDataTable.Rows.Count;
			for (int i = 0; i < ListRowsCount; i++)      //Sets 2 for all CashFlowCategories - in order to be able to calculate sums of credit values
			{
				ListDataTable.Rows[i]["SortType"] = 2;
				ListDataTable.Rows[i]["Level"] = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["Level"].ToString()) + 1;          //The level is raised by 1
				// Each category gets a credit twin with SortType 5, the same category ID, the
				// raised level and the same leaf flag. ParentID is not set here;
				// SetCreditParentIDs maps it.
				AddCashFowRow(ref ListDataTable, ListDataTable.Rows[i], MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_CashflowCategoriesID"].ToString()),
					0, MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["Level"].ToString()), 5, MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[i]["Leaf"].ToString()));
			}
		}

		private void SetSortTypeCashFlowCategories(ref DataTable ListDataTable)
		{
			var ListRowsCount = ListDataTable.Rows.Count;
			for (int i = 0; i < ListRowsCount; i++)      //Sets 1 for all CashFlowCategories 
			{
				ListDataTable.Rows[i]["SortType"] = 1;
			}
		}

		private void SetIDAndParentExpended(ref DataTable ListDataTable)
		{
			// IDs come first, because the parent steps write the new IDs into ParentID.
			SetIDs(ref ListDataTable);
			SetDebitParentIDs(ref ListDataTable);
			SetCreditParentIDs(ref ListDataTable);
			SetOtherParentIDBySortTypeExpended(ref ListDataTable);
		}

		private void SetIDAndParent(ref DataTable ListDataTable)
		{
			SetIDs(ref ListDataTable);
			SetParentIDs(ref ListDataTable);
		}

		private void SetIDs(ref DataTable ListDataTable)
		{
			// Rows are numbered from 1 in SortType then category order. Example, expanded with
			// categories A and B: Start 1, Debit turns 2, debit A 3, debit B 4, no-category debit
			// 5, Credit turns 6, credit A 7, credit B 8, no-category credit 9, Final 10.
			DataRow[] ListDataTableOrdered = ListDataTable.Select("", "[SortType],[OA_CashflowCategoriesID]");

			int CurrentID = 1;
			for (int i = 0; i < ListDataTableOrdered.Length; i++)
			{
				ListDataTableOrdered[i]["ID"] = CurrentID++;
			}
		}

		private void SetParentIDs(ref DataTable ListDataTable)
		{
			// The parent lookup stays inside this block. ParentID holds a category ID before and a
			// row ID after; a parent that is not found keeps the old value, and top-level rows
			// keep 0.
			DataRow[] ListDataTableOrdered = ListDataTable.Select("[SortType]=1", "[SortType],[OA_CashflowCategoriesID]");

			int ListPossition;
			int sPar;
			for (int i = 0; i < ListDataTableOrdered.Length; i++)
			{
				sPar = MyDORVOTRO_Tools.GetIntValue(ListDataTableOrdered[i]["ParentID"].ToString());
				if (sPar == 0)
				{
					ListDataTableOrdered[i]["ParentID"] = 0;
				}
				else
				{
					ListPossition = MyDORVOTRO_Tools.FindInDataTable(ListDataTableOrdered, "OA_CashflowCategoriesID", sPar.ToString(), 0, false);
					if (ListPossition != -1)
					{
						ListDataTableOrdered[i]["ParentID"] = ListDataTableOrdered[ListPossition]["ID"];
					}
				}
			}
		}

		private void SetDebitParentIDs(ref DataTable ListDataTable)
		{
			DataRow[] ListDataTableOrdered = ListDataTable.Select("[SortType]=2", "[SortType],[OA_CashflowCategoriesID]");

			int ListPossition;
			int sPar;
			for (int i = 0; i < ListDataTableOrdered.Length; i++)
			{
				sPar = MyDORVOTRO_Tools.GetIntValue(ListDataTableOrdered[i]["ParentID"].ToString());
				if (sPar == 0)
				{
					// Top-level debit categories hang under Debit turns, whose ID is always 2:
					// Start is the only SortType 0 row and Debit turns the only SortType 1 row.
					ListDataTableOrdered[i]["ParentID"] = 2;
				}
				else
				{
					ListPossition = MyDORVOTRO_Tools.FindInDataTable(ListDataTableOrdered, "OA_CashflowCategoriesID", sPar.ToString(), 0, false);
					if (ListPossition != -1)
					{
						ListDataTableOrdered[i]["ParentID"] = ListDataTableOrdered[ListPossition]["ID"];
					}
				}
			}
		}

		private void SetCreditParentIDs(ref DataTable ListDataTable)
		{
			DataRow[] ListDataTableOrdered = ListDataTable.Select("[SortType]=5", "[SortType],[OA_CashflowCategoriesID]");

			int ListPossition;
			int sPar;
			for (int i = 0; i < ListDataTableOrdered.Length; i++)
			{
				sPar = MyDORVOTRO_Tools.GetIntValue(ListDataTableOrdered[i]["ParentID"].ToString());
				if (sPar == 0)
				{
					// The ID of Credit turns depends on how many debit rows come before it, so it
					// is looked up by SortType 4.
					ListDataTableOrdered[i]["ParentID"] = GetParentID(ref ListDataTable, "4");
				}
				else
				{
					ListPossition = MyDORVOTRO_Tools.FindInDataTable(ListDataTableOrdered, "OA_CashflowCategoriesID", sPar.ToString(), 0, false);
					if (ListPossition != -1)
					{
						ListDataTableOrdered[i]["ParentID"] = ListDataTableOrdered[ListPossition]["ID"];
					}
				}
			}
		}

		private string GetParentID(ref DataTable ListDataTable, string SortType)
		{
			string ParentID = "0";
			// Returns the ID of the first row with that SortType, or "0" if there is none.
			int ListPossition = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "SortType", SortType, 0, false);
			if (ListPossition != -1)
			{
				ParentID = ListDataTable.Rows[ListPossition]["ID"].ToString();
			}
			return ParentID;
		}
		private void SetOtherParentIDBySortTypeExpended(ref DataTable ListDataTable)
		{
			// Places the no-category debit row under Debit turns and the no-category credit row
			// under Credit turns.
			foreach (DataRow DR in ListDataTable.Rows)
			{
				switch (DR["SortType"].ToString())
				{
					case "3":
						DR["ParentID"] = GetParentID(ref ListDataTable, "1");
						break;
					case "6":
						DR["ParentID"] = GetParentID(ref ListDataTable, "4");
						break;
					default:
						break;
				}
			}
		}

		private void AddCashFowRow(ref DataTable ListDataTable, DataRow DR, int OA_CashflowCategoriesID, int IDValue, int Level, int SortType, bool Leaf, string Comment = "")
		{
			// Every caller passes 0 for IDValue; SetIDs assigns the real IDs later.
			DataRow NewDR = ListDataTable.NewRow();
			MyDORVOTRO_Tools.CopyDataTableRow(ListDataTable, DR, NewDR);
			// Special rows (category 0) lose the template's Abridgment text; category copies keep
			// it.
			if (OA_CashflowCategoriesID == 0)
			{
				NewDR["Abridgment"] = "";			// Start, Final, Turns
			}
			NewDR["SortType"] = SortType;
			NewDR["ID"] = IDValue;
			NewDR["OA_CashflowCategoriesID"] = OA_CashflowCategoriesID;
			NewDR["Level"] = Level;
			NewDR["Leaf"] = Leaf;
			// Without a comment, the new row keeps the template's Comment.
			if (Comment != "")
			{
				NewDR["Comment"] = Comment;
			}
			ListDataTable.Rows.Add(NewDR);
		}

		private void fillRezult(DPCCstruct pDPCCstruct, DataRow DR_Entries, DataRow ListDataTableOrdered)
		{
			// Adds one grouped entry's Amount into the matching period column of the target row
			// and into Total, then marks that row HasResult.
			int yea = 0;
			int mot = 0;
			int day = 0;
			// The column is chosen by the split period; for None only Total grows.
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					yea = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
					mot = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionMonth"].ToString());
					day = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionDay"].ToString());
					DateTime TransactionDate = new DateTime(yea, mot, day);

					foreach (DataRow DR in ResultColumns.Rows)
					{
						// The first period with FromDate <= date < ToDate gets the amount; if none
						// matches, only Total grows.
						if (TransactionDate >= MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DR["FromDate"], true)
							&& TransactionDate < MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DR["ToDate"], true))
						{
							ListDataTableOrdered[DR["Description"].ToString()] = (MyDORVOTRO_Tools.GetDoubleValue(ListDataTableOrdered[DR["Description"].ToString()].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString(), 8));
							break;
						}
					}
					break;

				case "Month":
					yea = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
					mot = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionMonth"].ToString());
					// The column name is built as year, a dot, and the month with two digits
					// (month 4 gives "Y.04"). It must match the Descriptions made by the period
					// split. Groups of unknown categories share the no-category row, so amounts
					// are added, not assigned.
					ListDataTableOrdered[yea.ToString() + "." + mot.ToString("00")] = MyDORVOTRO_Tools.GetDoubleValue(ListDataTableOrdered[yea.ToString() + "." + mot.ToString("00")].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString(), 8);
					break;

				case "Quarter":
					yea = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
					mot = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionQuarter"].ToString());
					// Quarter columns are named year, a dot and the quarter number without
					// padding, for example "Y.2" for the second quarter.
					ListDataTableOrdered[yea.ToString() + "." + mot.ToString()] = MyDORVOTRO_Tools.GetDoubleValue(ListDataTableOrdered[yea.ToString() + "." + mot.ToString()].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString(), 8);
					break;

				case "Year":
					yea = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
					// Year columns are named by the year alone.
					ListDataTableOrdered[yea.ToString()] = MyDORVOTRO_Tools.GetDoubleValue(ListDataTableOrdered[yea.ToString()].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString(), 8);
					break;

				default:
					break;
			}
			// Total gets every amount, whether or not a period column matched.
			ListDataTableOrdered["Total"] = (MyDORVOTRO_Tools.GetDoubleValue(ListDataTableOrdered["Total"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString(), 8));
			ListDataTableOrdered["HasResult"] = true;
		}

		/// <summary>
		/// Builds one sum per period over the entries without grouping by category, using the same
		/// currency choice, join and filters as the entry queries.
		/// </summary>
		private string ConstructCashfloweTurnsSELECT(DPCCstruct pDPCCstruct, string AccountsFilterString)
		{
			string SELECTSQLString = "";

			// "-1" sums the second equivalent, "0" the equivalent, and anything else the original
			// amount.
			if (pDPCCstruct.CurrenciesIDs == "-1")
			{
				SELECTSQLString = "SELECT SUM([E].[Equivalent2]) AS Amount ";
			}
			else
				if (pDPCCstruct.CurrenciesIDs == "0")
			{
				SELECTSQLString = "SELECT SUM([E].[Equivalent]) AS Amount ";
			}
			else
			{
				SELECTSQLString = "SELECT SUM([E].[Amount]) AS Amount";
			}

			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth], DatePart(Day , [T].[TransactionDate]) AS [TransactionDay]";
					break;

				case "Month":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth]";
					break;

				case "Quarter":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Quarter , [T].[TransactionDate]) AS [TransactionQuarter]";
					break;

				case "Year":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear]";
					break;

				default:
					break;
			}

			SELECTSQLString += @" FROM [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";

			// The account filter is optional; the entry conditions always follow.
			SELECTSQLString += " WHERE " + AccountsFilterString + (AccountsFilterString != "" ? " AND " : "") + ConstructEntriesWHERE(pDPCCstruct);

			SELECTSQLString += " GROUP BY ";
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += "DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate]), DatePart(Day , [T].[TransactionDate])";
					break;

				case "Month":
					SELECTSQLString += "DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate])";
					break;

				case "Quarter":
					SELECTSQLString += "DatePart(Year , [T].[TransactionDate]), DatePart(Quarter , [T].[TransactionDate])";
					break;

				case "Year":
					SELECTSQLString += "DatePart(Year , [T].[TransactionDate])";
					break;

				default:
					break;
			}

			SELECTSQLString += " ORDER BY ";
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += "[TransactionYear],[TransactionMonth],[TransactionDay]";
					break;

				case "Month":
					SELECTSQLString += "[TransactionYear],[TransactionMonth]";
					break;

				case "Quarter":
					SELECTSQLString += "[TransactionYear],[TransactionQuarter]";
					break;

				case "Year":
					SELECTSQLString += "[TransactionYear]";
					break;

				default:
					break;
			}

			return SELECTSQLString;
		}

		/// <summary>
		/// DebOrCred 0 selects debit-side entries, 1 credit-side entries, and any other value all
		/// entries.
		/// </summary>
		private string ConstructCashfloweEntriesSELECT(DPCCstruct pDPCCstruct, string AccountsFilterString, int DebOrCred)
		{
			string SELECTSQLString = "";

			if (pDPCCstruct.CurrenciesIDs == "-1")
			{
				SELECTSQLString = "SELECT SUM([E].[Equivalent2]) AS Amount";
			}
			else
			if (pDPCCstruct.CurrenciesIDs == "0")
			{
				SELECTSQLString = "SELECT SUM([E].[Equivalent]) AS Amount";
			}
			else
			{
				SELECTSQLString = "SELECT SUM([E].[Amount]) AS Amount";
			}

			if (DebOrCred == 0)
			{
				if (pDPCCstruct.CurrenciesIDs == "-1")
				{
					// Debit side means positive and not reversed, or negative and reversed.
					// Example: -50 with IsReverseEntry set counts as debit; -50 without it counts
					// as credit.
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Equivalent2]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent2]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, AccountsFilterString, false, "", true);
				}
				else
				if (pDPCCstruct.CurrenciesIDs == "0")
				{
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Equivalent]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, AccountsFilterString, false, "", true);
				}
				else
				{
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Amount]>0 AND [E].[IsReverseEntry]=0) OR ([E].[Amount]<0 AND [E].[IsReverseEntry]<>0))", pDPCCstruct, AccountsFilterString, false, "", true);
				}
			}
			else
			if (DebOrCred == 1)
			{
				if (pDPCCstruct.CurrenciesIDs == "-1")
				{
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Equivalent2]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent2]>0 AND [E].[IsReverseEntry]<>0)) ", pDPCCstruct, AccountsFilterString, false, "", true);
				}
				else
				if (pDPCCstruct.CurrenciesIDs == "0")
				{
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Equivalent]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Equivalent]>0 AND [E].[IsReverseEntry]<>0)) ", pDPCCstruct, AccountsFilterString, false, "", true);
				}
				else
				{
					SELECTSQLString += ConstrucFROM_And_WHERE("(([E].[Amount]<0 AND [E].[IsReverseEntry]=0) OR ([E].[Amount]>0 AND [E].[IsReverseEntry]<>0)) ", pDPCCstruct, AccountsFilterString, false, "", true);
				}
			}
			else
			{
				// A blank condition, which ConstrucFROM_And_WHERE drops by trimming.
				SELECTSQLString += ConstrucFROM_And_WHERE(" ", pDPCCstruct, AccountsFilterString, false, "", true);
			}

			return SELECTSQLString;
		}

		private string ConstrucFROM_And_WHERE(string NecessaryWHERE, DPCCstruct pDPCCstruct, string AccountsFilterString, bool ConstructByParent = false, string AllCombineParenIDs = "", bool IsStartBalance = true)
		{
			// Each result row carries the category and the date parts it was grouped by, which
			// fillRezult reads by these aliases.
			string SELECTSQLString = ",[E].[OA_CashflowCategoriesID] as [OA_CashflowCategoriesID]";
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth] , DatePart(Day , [T].[TransactionDate]) AS [TransactionDay] ";
					break;

				case "Month":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth] ";
					break;

				case "Quarter":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Quarter , [T].[TransactionDate]) AS [TransactionQuarter]";
					break;

				case "Year":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear]";
					break;

				default:
					break;
			}

			SELECTSQLString += @" FROM [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]";

			// Joins the non-empty parts with AND; ConstructEntriesWHERE is never empty, so it
			// always comes last.
			SELECTSQLString += " WHERE " + NecessaryWHERE + (NecessaryWHERE.Trim() != "" ? " AND " : "") + AccountsFilterString + (AccountsFilterString != "" ? " AND " : "") + ConstructEntriesWHERE(pDPCCstruct);

			SELECTSQLString += " GROUP BY [E].[OA_CashflowCategoriesID]";
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate]), DatePart(Day , [T].[TransactionDate])";
					break;

				case "Month":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate])";
					break;

				case "Quarter":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate]), DatePart(Quarter , [T].[TransactionDate])";
					break;

				case "Year":
					SELECTSQLString += ",DatePart(Year , [T].[TransactionDate])";
					break;

				default:
					break;
			}

			SELECTSQLString += " ORDER BY ";
			// Ordering by category first is what the forward search in the Fill methods relies on.
			SELECTSQLString += "[OA_CashflowCategoriesID]";
			switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
			{
				case "None":
					break;

				case "Day":
				case "FiveDay":
				case "Week":
				case "TenDay":
					SELECTSQLString += ",[TransactionYear],[TransactionMonth],[TransactionDay]";
					break;

				case "Month":
					SELECTSQLString += ",[TransactionYear],[TransactionMonth]";
					break;

				case "Quarter":
					SELECTSQLString += ",[TransactionYear],[TransactionQuarter]";
					break;

				case "Year":
					SELECTSQLString += ",[TransactionYear]";
					break;

				default:
					break;
			}

			return SELECTSQLString;
		}

		private string ConstructEntriesWHERE(DPCCstruct pDPCCstruct)
		{
			string WHEREString = "";

			// Excludes delayed and start-balance transactions; the range includes the start date
			// and excludes the end date.
			WHEREString = " [T].[Delay]=0  AND [T].[IsStartBalance]=0  AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);

			// Only concrete currency lists filter rows; "0" and "-1" choose amount columns
			// instead.
			if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" && pDPCCstruct.CurrenciesIDs != "-1")
			{
				WHEREString += " AND [E].[OA_CurrenciesID] IN (" + SafeIDList(pDPCCstruct.CurrenciesIDs) + ")";
			}

			if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
			{
				WHEREString += " AND [E].[OA_CostCentreID] IN (" + SafeIDList(pDPCCstruct.CostCentreIDs) + ")";
			}

			if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
			{
				WHEREString += " AND [E].[OA_CostUnitID] IN (" + SafeIDList(pDPCCstruct.CostUnitIDs) + ")";
			}

			return WHEREString;
		}

		/// <summary>
		/// Keeps only the parts that parse as integers, so "3, x,7" gives "3,7"; with nothing valid
		/// it returns "0", so the IN (...) list is never empty.
		/// </summary>
		private string SafeIDList(string IDs)
		{
			string Result = "";
			foreach (string Part in (IDs ?? "").Split(','))
			{
				int ID;
				if (int.TryParse(Part.Trim(), out ID))
				{
					Result += (Result == "" ? "" : ",") + ID.ToString();
				}
			}
			return (Result == "" ? "0" : Result);
		}
	}
}

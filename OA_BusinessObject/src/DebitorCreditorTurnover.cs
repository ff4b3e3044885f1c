/*
 * Builds a debtor/creditor turnover list: one row per debtor or creditor from the view, with an
 * amount column for each period of the requested range and a running total. ListFillData prepares
 * the query descriptors and hands off to ListRefresh. ListRefresh loads the view's field layout,
 * builds the view SQL with extra period columns and builds grouped entry queries. It then reads
 * them all in one call and merges the entry sums into the matching rows. Shared fields carry state
 * between these steps, so ListFillData must run before ListRefresh, and PreAction before
 * InsertResultFieldsIntoView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class DebitorCreditorTurnover
    {
        #region Constructor - Destructor
        /// <summary>
        /// Set by ListFillData and used by every later step for connections, transactions,
        /// permissions and error logging, so ListRefresh called on its own needs an earlier
        /// ListFillData call.
        /// </summary>
        private DataBase ActiveDatabase;
        public DebitorCreditorTurnover()        //Constructor!
        {
        }
        #endregion

		/// <summary>
		/// Helper that runs the reads, builds the view SQL, converts cell values and formats dates
		/// for the connected database type.
		/// </summary>
		private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

		#region >========================= СТАНДАРТНЫЕ АТРИБУТЫ КЛАССА ==========================

		//=== СТАНДАРТНЫЕ АТРИБУТЫ КЛАССА ===//

		public string ViewName = "ViewOA_DebitorCreditors";
		public string TableName = "OA_DebitorCreditor";
		public string IDFieldName = "OA_DebitorCreditorID";

		//=== СТАНДАРТНЫЕ АТРИБУТЫ КЛАССА ===//

		#endregion< Стандартные атрибуты

		public int BaseTableColumnsCount;
		/// <summary>
		/// Passed to the rollback helper when the field-layout read fails.
		/// </summary>
		private bool IsExternalDBTransaction;
		/// <summary>
		/// Query descriptors for the list read: slot 0 is the view, slot 1 the positive or unsigned
		/// entry sums, slot 2 the negative entry sums. WorkingDataTableForList receives the table
		/// for each slot by index.
		/// </summary>
		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		private DataTable[] WorkingDataTableForList;
		/// <summary>
		/// Descriptor and result for the OA_ViewFields read done by PreAction; its table is later
		/// given to ConstructSQLForView.
		/// </summary>
		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForPreList;
		private DataTable[] WorkingDataTableForPreList;
		private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
		private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        private DataTable Entries = new DataTable();
		/// <summary>
		/// The grouped entry rows behind the last refresh. In compressed mode they hold all
		/// amounts; otherwise they hold only amounts above zero, and EntriesForTurnoverMinus holds
		/// those below zero.
		/// </summary>
		public DataTable EntriesForTurnover = new DataTable();
		public DataTable EntriesForTurnoverMinus = new DataTable();
        public DataTable EntriesByParent = new DataTable();
        public DataTable Statistics = new DataTable();
        /// <summary>
        /// Period table filled by Tools.GetSplitPeriods, one row per period with Description,
        /// FromDate and ToDate. Each Description names a result column, and the row count is used
        /// to work out BaseTableColumnsCount.
        /// </summary>
        public DataTable ResultColumns = new DataTable();
        private DataTable DistinctDates;
        private bool DistinctDatesLoaded;
        private string AllCombineParenIDs;

        /// <summary>
        /// Convenience wrapper that returns a fresh table filled by ListFillData. The success flag
        /// is dropped, so callers cannot tell a failed read from an empty result.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, bool pCompressed, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            DataTable ReturnDataTable = new DataTable();

            ListFillData(pActiveDataBase, ref ReturnDataTable, pDPCC.Structure, pCompressed, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ReturnDataTable;
        }

        #region Refresh Functions
		#region = ListFill Data = Fills a list with Data
		/// <summary>
		/// Fills a list with Data
		/// </summary>
		/// <param name="ListDataTable">DataTable, which will be Filled</param>
		/// <param name="SELECT_TOP_RecordsCount">Zero for load All, or any another value for load only several first records</param>
		/// <param name="Filter_String">WHERE Clause</param>
		/// <param name="SORT_String">ORDER BY Clause</param>
		/// <returns>True or False</returns>
		public Boolean ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, bool pCompressed, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "", bool IgnoreCheckStartDate = false)
		{
            // Everything below reads the database through this field, so it has to be set before
            // ListRefresh runs.
            ActiveDatabase = pActiveDatabase;

			#region = ===   Init the SaveDataToDatabasestruct class  ===
            // Three slots are always allocated, even in compressed mode, where slot 2 gets an
            // empty SELECT string in ListRefresh.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTableForList = new DataTable[3];

			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			// SELECT_TOP_RecordsCount only limits the view read in slot 0, not the entry queries.
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

			MySaveDataToDatabaseForList[1].TableName = "OA_Entries";
			MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
			#endregion

			return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, pCompressed, IgnoreCheckStartDate);
		}
		#endregion
		#region = ListRefresh = Refresh List Data
		/// <summary>
		/// Refresh List Data
		/// </summary>
		/// <param name="ListDataTable">DataTable, which will be Filled</param>
		/// <param name="Filter_String">WHERE Clause</param>
		/// <param name="SORT_String">ORDER BY Clause</param>
		/// <returns>True or False</returns>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Filter_String, String SORT_String, GalmeBex.DPCCstruct pDPCCstruct, bool pCompressed, bool IgnoreCheckStartDate = false)
		{
            #region =====   PreAction   =====
            // Loads the view field layout into WorkingDataTableForPreList, which
            // InsertResultFieldsIntoView needs, so this must come first.
            if (!PreAction(pDPCCstruct))
			{
				return false;
			}
            #endregion

            // The view SQL is wrapped as a derived table aliased with ViewName, so the permission
            // WHERE clause and the ORDER BY can refer to [ViewName].[column].
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM(" + InsertResultFieldsIntoView(pDPCCstruct, pCompressed) + ") AS [" + ViewName + "] ";

			// Sorting by ID is required: FillTurnoverByID merges this list with entry rows also
			// sorted by ID and relies on both running in ascending order.
			MySaveDataToDatabaseForList[0].ORDERBY_String = "ORDER BY [" + ViewName + "].[OA_DebitorCreditorID]";

			MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);

            // Compressed mode puts all amounts into one column per period. Otherwise ">0" and "<0"
            // split them into "+" and "-" columns, read from slots 1 and 2.
            if (pCompressed)
			{
                MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, "", Filter_String);
                MySaveDataToDatabaseForList[2].SQL_SELECT_String = "";
			}
			else
            {
                MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, ">0", Filter_String);
                MySaveDataToDatabaseForList[2].SQL_SELECT_String = ConstrucesEntriesSELECTForTurnover(pDPCCstruct, "<0", Filter_String);
            }
            
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // After a failed read, the list is read again with a condition that matches no
                // rows, so the caller still gets an empty table with the right columns. The result
                // of this second read is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return false;
            }
            else
            {
                ListDataTable = WorkingDataTableForList[0];
                if (pCompressed)
                {
                    // Period columns come after the base columns. For example, a 10-column table
                    // with 3 periods gives 7 base columns in compressed mode, and a 13-column
                    // table with the same 3 periods gives 13 - 3*2 = 7 otherwise.
                    BaseTableColumnsCount = ListDataTable.Columns.Count - ResultColumns.Rows.Count;
                }
                else
                {
                    BaseTableColumnsCount = ListDataTable.Columns.Count - ResultColumns.Rows.Count * 2;
                }

                if (pCompressed)
                {
                    EntriesForTurnover = WorkingDataTableForList[1];
                    // An empty postfix writes into the unsuffixed period and Total columns; "+"
                    // and "-" below write into the suffixed ones.
                    FillTurnoverByID(ref ListDataTable, pDPCCstruct, "", EntriesForTurnover);
                }
                else
                {
                    EntriesForTurnover = WorkingDataTableForList[1];
                    FillTurnoverByID(ref ListDataTable, pDPCCstruct, "+", EntriesForTurnover);
                    EntriesForTurnoverMinus = WorkingDataTableForList[2];
                    FillTurnoverByID(ref ListDataTable, pDPCCstruct, "-", EntriesForTurnoverMinus);
                }
                
				// Runs after all sums are applied, because HasResult is only set once an entry has
				// been merged into the row.
				LastRemoveZeroResults(ref ListDataTable, pDPCCstruct);

                // Commits the merged values and finalises any rows deleted by
                // LastRemoveZeroResults, so the caller gets a table with no pending changes.
                ListDataTable.AcceptChanges();
                return true;
            }
		}
        #endregion
        #endregion

        private Boolean PreAction(GalmeBex.DPCCstruct pDPCCstruct)
		{
			MySaveDataToDatabaseForPreList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForPreList = new DataTable[1];

			//Create Fields for ViewFields
			MySaveDataToDatabaseForPreList[0].TableName = "OA_ViewFields";
			MySaveDataToDatabaseForPreList[0].ID_FieldName = "OA_ViewFieldsID";
			// ViewName is the class's own fixed value, so the subquery selects the field
			// definitions of this view only, in SequenceNumber order.
			MySaveDataToDatabaseForPreList[0].WHERE_String = "WHERE OA_ViewsID IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName] =N'" + ViewName + "')";
			MySaveDataToDatabaseForPreList[0].ORDERBY_String = "[SequenceNumber]";

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForPreList, WorkingDataTableForPreList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				// The transaction is rolled back before the error is logged, and false stops
				// ListRefresh before any view SQL is built.
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
				return false;
			}

            return true;
        }

		private String InsertResultFieldsIntoView(GalmeBex.DPCCstruct pDPCCstruct, bool pCompressed)
        {
            // HasResult and each period column are aliases of existing base-table fields, which
            // gives them a boolean or double column type in the result. SetResult then writes into
            // them by column name.
            String pInsertFieldsSTR = ",[" + TableName + "].[FieldBoolean] AS [HasResult]";

            Tools Tools = new Tools();
            // Also refills ResultColumns as a side effect; ListRefresh and SetResult use that
            // table afterwards. If the call returns false, only HasResult is added.
            if (Tools.GetSplitPeriods(pDPCCstruct.DiapazonSplitPeriod.ToString(), pDPCCstruct.DiapazonStartDate.Date, pDPCCstruct.DiapazonEndDate.Date, ref ResultColumns))
            {
                if (pCompressed)
                {
                    foreach (DataRow DR_ResultColumns in ResultColumns.Rows)
                    {
                        pInsertFieldsSTR += ",[" + TableName + "].[FieldDouble] AS [" + DR_ResultColumns["Description"].ToString() + "]";
                    }
                }
                else
                {
                    foreach (DataRow DR_ResultColumns in ResultColumns.Rows)
                    {
                        // Uncompressed mode makes two columns per period, named Description plus
                        // "+" and Description plus "-". These names must match the postfix that
                        // FillTurnoverByID passes to SetResult.
                        pInsertFieldsSTR += ",[" + TableName + "].[FieldDouble] AS [" + DR_ResultColumns["Description"].ToString() + "+]";
                        pInsertFieldsSTR += ",[" + TableName + "].[FieldDouble] AS [" + DR_ResultColumns["Description"].ToString() + "-]";
                    }
                }
            }

            // Uses the field layout read by PreAction at index 0, so calling this before PreAction
            // would index an unfilled array.
            return MyDORVOTRO_Tools.ConstructSQLForView(TableName, IDFieldName,WorkingDataTableForPreList[0],ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans,pInsertFieldsSTR);
        }

        /// <summary>
        /// Merge join between the debtor list and the grouped entry rows, both sorted by ascending
        /// ID. t_Start remembers where the previous debtor stopped, so each entry row is looked at
        /// only a few times. Example: list IDs 1,3 and entry IDs 1,1,2,3. ID 1 matches rows 0 and 1
        /// and breaks at row 2. ID 3 resumes at row 2, skips the ID 2 row because 2 &lt; 3, and
        /// matches row 3.
        /// </summary>
        private void FillTurnoverByID(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, string DescriptionNamePostFix, DataTable pEntriesForTurnover)
        {
            int t_Start = 0;
            foreach (DataRow DR_DebCred in ListDataTable.Rows)
            {
                int DebCredID = MyDORVOTRO_Tools.GetIntValue(DR_DebCred["OA_DebitorCreditorID"].ToString());
                for (int i = t_Start; i < pEntriesForTurnover.Rows.Count; i++)
                {
                    // t_Start is set before the comparison, so after a break it points at the
                    // first row of a higher ID, where the next debtor starts.
                    t_Start = i;
                    DataRow DR_Entries = pEntriesForTurnover.Rows[i];
                    int DebCredID_fromEntries = MyDORVOTRO_Tools.GetIntValue(DR_Entries["OA_DebitorCreditorID"].ToString());
                    if (DebCredID == DebCredID_fromEntries)
                    {
                        SetResult(pDPCCstruct,DR_DebCred, DR_Entries, DescriptionNamePostFix);
                    }
                    else if (DebCredID < DebCredID_fromEntries)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one grouped entry row to the debtor row. Any exception, such as a missing column
        /// name or an invalid date, is swallowed. The rest of that entry's updates are then
        /// skipped, HasResult included.
        /// </summary>
        private void SetResult(GalmeBex.DPCCstruct pDPCCstruct,DataRow DR_DebCred, DataRow DR_Entries, string DescriptionNamePostFix)
		{
            try
            {
                int Y_ = 0, M_ = 0, D_ = 0;
                switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
                {
                    case "None":
                        break;
                    // These period types are grouped per day in SQL, so the day's date is matched
                    // to the first period with FromDate <= date < ToDate. The amount is then added
                    // to that period's column, because several days can fall into the same bucket,
                    // such as two days of one week.
                    case "Day":
                    case "FiveDay":
                    case "Week":
                    case "TenDay":
                        Y_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
                        M_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionMonth"].ToString());
                        D_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionDay"].ToString());
                        DateTime EntryDate = new DateTime(Y_, M_, D_);
                        foreach (DataRow DR_ResultColumns in ResultColumns.Rows)
                        {
                            if (EntryDate >= MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DR_ResultColumns["FromDate"]) && EntryDate < MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DR_ResultColumns["ToDate"]))
                            {
                                DR_DebCred[DR_ResultColumns["Description"].ToString() + DescriptionNamePostFix] = MyDORVOTRO_Tools.GetDoubleValue(DR_DebCred[DR_ResultColumns["Description"].ToString() + DescriptionNamePostFix].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString());
                                break;
                            }
                        }
                        break;
                    // The column name is the year, a dot and a two-digit month, plus the postfix;
                    // for month 3 it ends in ".03". Only one grouped row per debtor and month
                    // arrives, so the value is assigned, not added.
                    case "Month":
                        Y_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
                        M_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionMonth"].ToString());
                        DR_DebCred[Y_.ToString() + "." + M_.ToString("00") + DescriptionNamePostFix] = MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString());
                        break;
                    case "Quarter":
                        Y_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
                        int Q_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionQuarter"].ToString());
                        // The quarter is written without padding, as year, dot, 1 to 4, plus the
                        // postfix. These names must match the Description values produced by
                        // GetSplitPeriods.
                        DR_DebCred[Y_.ToString() + "." + Q_.ToString() + DescriptionNamePostFix] = MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString());
                        break;
                    case "Year":
                        Y_ = MyDORVOTRO_Tools.GetIntValue(DR_Entries["TransactionYear"].ToString());
                        DR_DebCred[Y_.ToString() + DescriptionNamePostFix] = MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString());
                        break;
                }
                // Total is accumulated for every entry, whatever the split period, including
                // "None", where no period column is written.
                DR_DebCred["Total" + DescriptionNamePostFix] = MyDORVOTRO_Tools.GetDoubleValue(DR_DebCred["Total" + DescriptionNamePostFix].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(DR_Entries["Amount"].ToString());
                DR_DebCred["HasResult"] = true;
            }
            catch { }
        }

        /// <summary>
        /// Builds the grouped entry query for one sign. It sums the amount per debtor and, unless
        /// the split is "None", per calendar part of the transaction date. Ordering by debtor ID
        /// first is what lets FillTurnoverByID merge it.
        /// </summary>
        private String ConstrucesEntriesSELECTForTurnover(GalmeBex.DPCCstruct pDPCCstruct, String MoreOrLessZero, String Filter)
        {
            string pSelect = "";

            pSelect = "SELECT ";
            // "-1" sums Equivalent2 and "0" sums Equivalent. Any other value sums Amount and also
            // becomes a currency filter in ConstructEntriesWHERE.
            if (pDPCCstruct.CurrenciesIDs == "-1")
            {
                pSelect += "SUM(E.Equivalent2) AS [Amount],";
            }
            else if (pDPCCstruct.CurrenciesIDs == "0")
            {
                pSelect += "SUM(E.Equivalent) AS [Amount],";
            }
            else
            {
                pSelect += "SUM(E.Amount) AS [Amount],";
            }
            pSelect += "[A].[OA_DebitorCreditorID] AS [OA_DebitorCreditorID]";

            switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
            {
                case "None":
                    break;
                case "Day":
                case "FiveDay":
                case "Week":
                case "TenDay":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth], DatePart(Day , [T].[TransactionDate]) AS [TransactionDay]";
                    break;
                case "Month":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Month , [T].[TransactionDate]) AS [TransactionMonth]";
                    break;
                case "Quarter":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear], DatePart(Quarter , [T].[TransactionDate]) AS [TransactionQuarter]";
                    break;
                case "Year":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]) AS [TransactionYear]";
                    break;
            }

            // The right joins keep every entry row, but the WHERE conditions on [T].[Delay] and
            // [A].[OA_DebitorCreditorID] are not true for NULL. Entries with no transaction or no
            // account with a debtor therefore drop out.
            pSelect += " FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) ON [A].[OA_AccountsID] = [E].[OA_AccountsID]";
            // On the compact database the view filter subquery is not added, so entries for all
            // debtors come back. The merge in FillTurnoverByID skips the ones not in the list.
            if (ActiveDatabase.isDBCompactEdition == true)
            {
                pSelect += " WHERE ";
            }
            else
            {
                if (Filter == "")
                {
                    pSelect += " WHERE ";
                }
                else
                {
                    pSelect += " WHERE [A].[OA_DebitorCreditorID] IN (SELECT [OA_DebitorCreditorID] FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(Filter) + ") AND ";
                }
            }
            pSelect += ConstructEntriesWHERE(pDPCCstruct, MoreOrLessZero);
            // GROUP BY repeats the DatePart expressions because SQL does not allow column aliases
            // there; ORDER BY below can use the aliases.
            pSelect += " GROUP BY [A].[OA_DebitorCreditorID]";
            switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
            {
                case "None":
                    break;
                case "Day":
                case "FiveDay":
                case "Week":
                case "TenDay":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate]), DatePart(Day , [T].[TransactionDate])";
                    break;
                case "Month":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]), DatePart(Month , [T].[TransactionDate])";
                    break;
                case "Quarter":
                    pSelect += ",DatePart(Year , [T].[TransactionDate]), DatePart(Quarter , [T].[TransactionDate])";
                    break;
                case "Year":
                    pSelect += ",DatePart(Year , [T].[TransactionDate])";
                    break;
            }

            // The debtor ID must be the first sort key for the merge; the date parts only fix the
            // order within one debtor.
            pSelect += " ORDER BY [A].[OA_DebitorCreditorID]";
            switch (pDPCCstruct.DiapazonSplitPeriod.ToString())
            {
                case "None":
                    break;
                case "Day":
                case "FiveDay":
                case "Week":
                case "TenDay":
                    pSelect += ",[TransactionYear],[TransactionMonth],[TransactionDay]";
                    break;
                case "Month":
                    pSelect += ",[TransactionYear],[TransactionMonth]";
                    break;
                case "Quarter":
                    pSelect += ",[TransactionYear],[TransactionQuarter]";
                    break;
                case "Year":
                    pSelect += ",[TransactionYear]";
                    break;
            }

            return pSelect;
        }
        
        private String ConstructEntriesWHERE(GalmeBex.DPCCstruct pDPCCstruct, String MoreOrLessZero)
        {
            string pWHERE = "";
            // Rows with a nonzero Delay and entries not linked to a debtor (ID 0 or below) are
            // always left out.
            pWHERE += " [T].[Delay]=0 AND [A].[OA_DebitorCreditorID]>0";

            // An empty MoreOrLessZero, as in compressed mode, adds no sign filter; ">0" or "<0"
            // applies to the same column that is summed.
            if (MoreOrLessZero != "")
            {
                if (pDPCCstruct.CurrenciesIDs == "-1")
                {
                    pWHERE += " AND [E].[Equivalent2]" + MoreOrLessZero;
                }
                else if (pDPCCstruct.CurrenciesIDs == "0")
                {
                    pWHERE += " AND [E].[Equivalent]" + MoreOrLessZero;
                }
                else
                {
                    pWHERE += " AND [E].[Amount]" + MoreOrLessZero;
                }
            }
			// The range includes the start date and excludes the end date, matching the
			// FromDate/ToDate test in SetResult.
			pWHERE += " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
            // "0" and "-1" choose which amount column to sum, not a currency, so they add no
            // currency filter.
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && pDPCCstruct.CurrenciesIDs != "0" && pDPCCstruct.CurrenciesIDs != "-1")
            {
                pWHERE += " AND [E].[OA_CurrenciesID] IN (" + BuildIDList(pDPCCstruct.CurrenciesIDs) + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "")
            {
                pWHERE += " AND [E].[OA_CostCentreID] IN (" + BuildIDList(pDPCCstruct.CostCentreIDs) + ")";
            }
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "")
            {
                pWHERE += " AND [E].[OA_CostUnitID] IN (" + BuildIDList(pDPCCstruct.CostUnitIDs) + ")";
            }
            return pWHERE;
        }

        /// <summary>
        /// Turns a comma-separated ID string into a list of whole numbers for an SQL IN clause,
        /// dropping any part that does not parse. For example, " 5, x,7" gives "5,7". If nothing
        /// parses, it returns "NULL", so the IN test matches no rows.
        /// </summary>
        private static String BuildIDList(String pIDs)
        {
            List<string> pIDList = new List<string>();
            foreach (string pPart in (pIDs ?? "").Split(','))
            {
                long pID;
                if (long.TryParse(pPart.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pID))
                {
                    pIDList.Add(pID.ToString(CultureInfo.InvariantCulture));
                }
            }
            return pIDList.Count > 0 ? String.Join(",", pIDList) : "NULL";
        }

        /// <summary>
        /// When zero results are hidden, rows whose HasResult is false after merging are removed.
        /// </summary>
        private void LastRemoveZeroResults(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct)
        {
            if (pDPCCstruct.ShowZeroResults == true) return;

            // The loop runs backwards because Delete removes added rows right away, which would
            // shift the indexes of rows not yet checked. Other rows are only marked, and the
            // AcceptChanges in ListRefresh removes them.
            for (int i = ListDataTable.Rows.Count - 1; i >= 0; i--)
            {
                if(!MyDORVOTRO_Tools.GetBooleanValue(ListDataTable.Rows[i]["HasResult"].ToString()))
                {
                    ListDataTable.Rows[i].Delete();
                }
            }
        }
    }
}

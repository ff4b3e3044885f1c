/*
 * Builds the payment analysis list: transactions of debtors and creditors with the payments linked
 * to them through OA_TransactionLinks, plus the list of candidate payments, and adds or removes
 * those links. ListFillData stores the database and fresh query arrays in fields, then ListRefresh
 * reads the main rows and their links. It then runs fillIDs, AddUnions and
 * RemoveZeroRezultsAndSetDueDate in that order, because each step needs the ID, Level and ParentID
 * values the previous one set. GetDataTablePayments reads payment entries and marks or drops those
 * already linked. SetLink and DeleteLink check the operation period first, then change links
 * inside one database transaction that is rolled back on the first failing command.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so the public fields, the property and the public methods are callable from
    /// COM clients.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PaymentAnalize
    {
        private TransactionLinks MyTransactionLinks = new TransactionLinks();
        /// <summary>
        /// Used by AddUnions for cross rates when a linked row's currency matches neither the
        /// parent's currency nor either register currency.
        /// </summary>
        private Currency MyCurrency = new Currency();        
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Filled by CheckOperperiod on each call; its DateFrom and DateTo bound the dates that may
        /// still be changed.
        /// </summary>
        private OperationPeriod MyOperationPeriod = new OperationPeriod();

        /// <summary>
        /// Digit count passed to every GetDoubleValue call when amounts are read for summing or
        /// comparing.
        /// </summary>
        private const int MainCurrencyCalcPrecision = 8;

        private DataTable DataTable_ = new DataTable();
        public string ViewName = "ViewPaymentAnalize";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        private int SELECT_TOP_RecordsCount = 0;
        /// <summary>
        /// Set only by ListFillData; ListRefresh, AddUnions and RemoveZeroRezultsAndSetDueDate read
        /// it, so they need ListFillData to have run first.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Link rows read by ListRefresh; after AddUnions it holds the links of the linked
        /// transactions instead.
        /// </summary>
        private DataTable LinkIDs = new DataTable();        
        /// <summary>
        /// Text of the view declaration, fetched on each refresh and reused by AddUnions inside its
        /// child queries.
        /// </summary>
        private string ViewDescr = "";
        private string WhereStr = "";
        /// <summary>
        /// Two query slots for the list: index 0 reads the transaction rows, index 1 reads their
        /// links; ListFillData allocates them anew on each call.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;        
        
        /// <summary>
        /// Query pair for the linked rows that AddUnions adds as children.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForListChild;
        private DataTable[] WorkingDataTableForListChild;

        /// <summary>
        /// Query pair for GetDataTablePayments: index 0 reads the entries, index 1 reads the IDs
        /// that are already linked.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataPayments;
        private DataTable[] WorkingDataTableForPayments;
        /// <summary>
        /// Both adapters are passed by reference to every read, so all reads in this class share
        /// them.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private int _OA_DebitorCreditorIDForPayments;

        /// <summary>
        /// Returns a new table filled through ListFillData. The boolean result is discarded, so on
        /// failure the caller gets an empty table, or one with columns but no rows.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "") 
        {
            DataTable DataTable_ = new DataTable();
            ListFillData(pActiveDataBase, ref DataTable_,pDPCC.Structure, SELECT_TOP_RecordsCount, Filter_String);
            return DataTable_;
        }

        #region "Payments"
        public int OA_DebitorCreditorIDForPayments { get { return _OA_DebitorCreditorIDForPayments; } set { _OA_DebitorCreditorIDForPayments = value; } }

        /// <summary>
        /// Sets OA_DebitorCreditorIDForPayments as a side effect. A pOA_DebitorCreditorID of 0
        /// selects entries of every debtor or creditor with an ID above 0.
        /// </summary>
        public DataTable GetDataTablePayments(DataBase pActiveDataBase, int pOA_DebitorCreditorID, string pCashAndBankAccountsIDs, bool pShowAllPayments)
        {
            _OA_DebitorCreditorIDForPayments = pOA_DebitorCreditorID;

            DataTable DataTable_ = new DataTable();

            // The view's SQL text is read from OA_Views and used as an inline subquery, not as a
            // named view.
            string ViewOA_Entries = MyDORVOTRO_Tools.GetValue("ViewDeclaration", "OA_Views", " ViewName =N'ViewOA_Entries'",pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, pActiveDataBase.CommandTimeout, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans);

            MySaveDataPayments = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForPayments = new DataTable[2];

            // A blank account list becomes IN (0). Otherwise ToIntList keeps only entries that
            // parse as integers: "12, x,7" gives IN (12,7). This local WhereStr hides the field of
            // the same name.
            string WhereStr = "WHERE [ViewOA_Entries].[CorrAccountID] IN (" + (pCashAndBankAccountsIDs.Trim()=="" ?  "0" : ToIntList(pCashAndBankAccountsIDs)) + ")" +			
                                        (pOA_DebitorCreditorID!=0 ? "" + " AND  " + "[ViewOA_Entries].[OA_DebitorCreditorID]=" + pOA_DebitorCreditorID.ToString() : "AND  " + "[ViewOA_Entries].[OA_DebitorCreditorID]>0" );

            MySaveDataPayments[0].SQL_SELECT_String = "SELECT * FROM (" + ViewOA_Entries + ") AS [ViewOA_Entries] "+WhereStr+" ORDER BY [OA_TransactionsID]";
            // Lists every transaction ID already linked from a transaction of one of the four type
            // GUIDs; the loop below checks each entry against it.
            MySaveDataPayments[1].SQL_SELECT_String = "SELECT [OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID] IN "+
                "(SELECT [OA_TransactionsID] FROM [OA_TransactionTypes] RIGHT JOIN [OA_Transactions] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] "+
                "WHERE [OA_TransactionTypes].[GUID] IN ( "+
                                    "N'DBE6D069-453E-4DB5-A010-D528DD66227D'," +
                                    "N'D535E216-9A2E-4049-AF77-70B03859F948'," +
                                    "N'BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8'," +
                                    "N'51FB3A8D-1B84-4668-B7F9-1F69D269E9B6'" +
                                    ")) ORDER BY [OA_TransactionsIDLink]";

            // On failure the error is logged. The read is then repeated with WHERE 1=2 so the
            // table has its columns but no rows, and that table is returned.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataPayments, WorkingDataTableForPayments, pActiveDataBase.DBCeConnection, ref DBCeSqlCeDataAdapter, pActiveDataBase.oCeTrans, pActiveDataBase.DBConnection, ref DBSqlDataAdapter, pActiveDataBase.oTrans, pActiveDataBase.CommandTimeout))
            {
                            pActiveDataBase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                                GetType().Name,
                                                "ListRefresh",
                                                "DORVOTRO_Accounting",
                                                0);

                            MySaveDataPayments[0].WHERE_String = "1=2";
                            MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataPayments, WorkingDataTableForPayments, pActiveDataBase.DBCeConnection, ref DBCeSqlCeDataAdapter, pActiveDataBase.oCeTrans, pActiveDataBase.DBConnection, ref DBSqlDataAdapter, pActiveDataBase.oTrans, pActiveDataBase.CommandTimeout);
                            try
                            {
                                DataTable_ = WorkingDataTableForPayments[0];
                            }
                            catch
                            { }
                            return DataTable_;
            }



                        DataTable_ = WorkingDataTableForPayments[0];

                        // New column, set to true only when pShowAllPayments keeps an already
                        // linked entry.
                        DataTable_.Columns.Add("AlreadyUsed", typeof(System.Boolean));
                        // Passed by reference and kept across iterations. Both result sets are
                        // ordered by ascending transaction ID.
                        int LastRowIndex = 0;

                        // Each row is read before it is deleted, and Delete only marks it, so the
                        // index stays valid while the loop runs.
                        for (int RowCounter = 0; RowCounter < DataTable_.Rows.Count; RowCounter++)
                        {
                            int FindPosition = MyDORVOTRO_Tools.FindIDInDataTable(WorkingDataTableForPayments[1],
                                                                        "OA_TransactionsIDLink",
                                                                        MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[RowCounter]["OA_TransactionsID"].ToString()),
                                                                       ref LastRowIndex);

                            if (FindPosition != -1)
                            {
                                if (!pShowAllPayments)
                                {
                                    DataTable_.Rows[RowCounter].Delete();
                                }
                                else
                                {
                                    DataTable_.Rows[RowCounter]["AlreadyUsed"] = true;
                                }
                            }
                        }

                        // Removes the rows marked deleted and commits the AlreadyUsed values, so
                        // the caller sees only the final rows.
                        DataTable_.AcceptChanges();

            return DataTable_;
        }
        #endregion

        /// <summary>
        /// Sets the shared state that ListRefresh and the steps it calls depend on: the database,
        /// the row limit and new two-slot query and result arrays.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int pSELECT_TOP_RecordsCount = 0, string Filter_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            SELECT_TOP_RecordsCount = pSELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForList = new DataTable[2];
            MySaveDataToDatabaseForListChild = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForListChild = new DataTable[2];
            return ListRefresh(ref ListDataTable, Filter_String,pDPCCstruct);
        }


        /// <summary>
        /// Rebuilds ListDataTable from the database. Returns false after logging if the read fails;
        /// the table then has its columns but no rows.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String,DPCCstruct pDPCCstruct)
        {
            ViewDescr = MyDORVOTRO_Tools.GetViewDescription(ViewName,ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout);

            // Holds only the date range and the caller filter; the view permission condition is
            // added below.
            WhereStr = ConstrucesEntriesSELECT(pDPCCstruct, Filter_String);

            // The debtor/creditor and transaction type conditions go inside the parenthesised view
            // text. WhereStr filters the aliased result, so both sets of conditions apply.
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM (" + ViewDescr +
                " WHERE [OA_Accounts1].[OA_DebitorCreditorID]>0 AND " +
                "[OA_TransactionTypes1].[GUID] IN ( " +
                "N'DBE6D069-453E-4DB5-A010-D528DD66227D'," +
                "N'D535E216-9A2E-4049-AF77-70B03859F948'," +
                "N'BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8'," +
                "N'51FB3A8D-1B84-4668-B7F9-1F69D269E9B6'" +
                ")) AS " + ViewName;

            // Without read rights the WHERE 1=2 condition yields an empty result, and WhereStr is
            // neither passed to GetViewPermission nor appended here.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                WhereStr = ActiveDatabase.GetViewPermission(ViewName, WhereStr);
                MySaveDataToDatabaseForList[0].SQL_SELECT_String += WhereStr + " ORDER BY [OA_TransactionsID]";
            }

            MySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [OA_TransactionsID],[OA_TransactionsIDLink],[PaidAmount] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID] IN "+
                "(SELECT [OA_TransactionsID] FROM (" + ViewDescr + ") AS [ViewPaymentAnalize] " + WhereStr +")";

            // Same fallback as in GetDataTablePayments: log the error, re-read with WHERE 1=2 for
            // an empty table with columns, and report false.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                                GetType().Name,
                                                "ListRefresh",
                                                "DORVOTRO_Accounting",
                                                0);

                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { }
                return false;
            }


                        ListDataTable = WorkingDataTableForList[0];
                        LinkIDs = WorkingDataTableForList[1];
                        // IDs are numbered from 1, so a ParentID of 0 can mark a top-level row in
                        // RemoveZeroRezultsAndSetDueDate.
                        int MaxID = 1;
                        fillIDs(ref ListDataTable, ref MaxID);
                        //Teenuste lisamine teenustega seotud operatsioonidele (Lisamoodulis)
                        AddUnions(ref ListDataTable, ref LinkIDs, ref MaxID);
                        //Summa sifri olukorras teenuste seotud kande maha jatmine
                        RemoveZeroRezultsAndSetDueDate(ref ListDataTable,pDPCCstruct.ShowZeroResults);

            return true;
        }

        /// <summary>
        /// Refreshes one row of ListDataTable from the named view through
        /// SynchronizeDataTableOneRecord, using the class's IDFieldName and the given ID value.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Returns a WHERE clause whose date range includes the start date and excludes the end
        /// date. A filter that starts with "WHERE " in any case has that word dropped: "where
        /// Amount&gt;0" becomes " AND Amount&gt;0".
        /// </summary>
        private string ConstrucesEntriesSELECT(GalmeBex.DPCCstruct pDPCCstruct, string Filter_String)
        {
            string Result = "";
            Result = " WHERE [ViewPaymentAnalize].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                   " AND [ViewPaymentAnalize].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);

            if (Filter_String.Trim() != "")
            {
                // The length check keeps Substring from throwing on filters shorter than six
                // characters.
                if (Filter_String.Length >= 6 && (Filter_String.ToUpper()).Substring(0, 6) == "WHERE ")
                {
                    Result += " AND " + Filter_String.Substring(6);
                }
                else
                {
                    Result += " AND " + Filter_String;
                }
            }
            return Result;
        }

        /// <summary>
        /// Turns a comma list into integers only, dropping blanks and non-numbers: "5, a ,12,"
        /// gives "5,12". If nothing is left it returns "0", so an IN (...) list always has at least
        /// one value.
        /// </summary>
        private static string ToIntList(string pIDs)
        {
            string Result = "";
            foreach (string ID in (pIDs ?? "").Split(','))
            {
                int Value;
                if (int.TryParse(ID.Trim(), out Value))
                    Result += (Result == "" ? "" : ",") + Value.ToString();
            }
            return Result == "" ? "0" : Result;
        }

        //Kokku koguste jattmine operatsioonidele , numbrite korrasse seadmine
        private void fillIDs(ref DataTable ListDataTable, ref int MaxID)
        {
            int FirstOperationID = 0;
            int FirstRowIndex = 0;

            for (int rowC = 0; rowC < ListDataTable.Rows.Count; rowC++)
            {
                DataRow DR = ListDataTable.Rows[rowC];
                if (MyDORVOTRO_Tools.GetIntValue(DR["OA_TransactionsID"].ToString()) == FirstOperationID)
                {
                    ListDataTable.Rows[FirstRowIndex]["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[FirstRowIndex]["Amount"].ToString(), MainCurrencyCalcPrecision) +
                        MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[rowC]["Amount"].ToString(), MainCurrencyCalcPrecision);
                    // Only marks the row as deleted. The AcceptChanges below removes it after the
                    // loop, so rowC stays in step during the loop.
                    DR.Delete();
                }
                else
                {
                    FirstOperationID = MyDORVOTRO_Tools.GetIntValue(DR["OA_TransactionsID"].ToString());
                    FirstRowIndex = rowC;
                    // Only the first row of each transaction gets an ID. MaxID leaves this method
                    // as the next free ID for AddUnions.
                    DR["ID"] = MaxID++;
                }
            }
            ListDataTable.AcceptChanges();
        }


        //Lisa osa
        private bool AddUnions(ref DataTable ListDataTable, ref DataTable LinkDT, ref int MaxID)
        {
            if (LinkDT.Rows.Count == 0)
                return false;

            string Ids = "";
            foreach (DataRow DR in LinkDT.Rows)
            {
                Ids += (Ids == "" ? "" : ",") + MyDORVOTRO_Tools.GetIntValue(DR["OA_TransactionsIDLink"].ToString());
            }

            // Child rows are filtered only by the linked IDs and a debtor/creditor above 0, not by
            // the date range or transaction type.
            MySaveDataToDatabaseForListChild[0].SQL_SELECT_String = "SELECT * FROM (" + ViewDescr +
                " WHERE [OA_Accounts1].[OA_DebitorCreditorID]>0 ) AS [ViewPaymentAnalize] WHERE [ViewPaymentAnalize].[OA_TransactionsID] IN (" + Ids + ")";

            // Reads the links of the linked transactions; it is returned to the caller through
            // LinkDT at the end.
            MySaveDataToDatabaseForListChild[1].SQL_SELECT_String = "SELECT [OA_TransactionsID],[OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID] IN " +
                "(SELECT [OA_TransactionsID] FROM (" + ViewDescr + ") AS [ViewPaymentAnalize] WHERE [ViewPaymentAnalize].[OA_TransactionsID] IN (" + Ids + "))";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForListChild, WorkingDataTableForListChild, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                return false;



                            DataTable DTChild = WorkingDataTableForListChild[0];
                            
                            foreach (DataRow DR in LinkDT.Rows)
                            {
                                // Takes the first child row with the linked ID; links whose target
                                // is not in DTChild are skipped.
                                int FoundPosition = MyDORVOTRO_Tools.FindInDataTable(DTChild, "OA_TransactionsID", DR["OA_TransactionsIDLink"].ToString(), 0, false);
                                if (FoundPosition != -1)
                                {
                                    DataRow DR_Found = DTChild.Rows[FoundPosition];
                                    DataRow[] DRs_Found = ListDataTable.Select("[OA_TransactionsID]=" + DR["OA_TransactionsID"].ToString());

                                    for (int RowCounter = 0; RowCounter < DRs_Found.Length; RowCounter++)
                                    {
                                        int ID_ = MyDORVOTRO_Tools.GetIntValue(DRs_Found[RowCounter]["ID"].ToString());
                                        int Level_ = MyDORVOTRO_Tools.GetIntValue(DRs_Found[RowCounter]["Level"].ToString());
                                        // Only rows at Level 0 get children, so child rows never
                                        // get children of their own.
                                        if (Level_ == 0)   // Ainult teenuse read
                                        {
                                            // The same DR_Found row is changed again for each
                                            // parent it is attached to. ImportRow copies its
                                            // values at that moment, so each imported copy keeps
                                            // its own ID and ParentID.
                                            DR_Found["ID"] = MaxID++;

                                            DR_Found["Level"] = ++Level_;
                                            DR_Found["ParentID"] = ID_;
                                            // Without an explicit PaidAmount on the link, the paid
                                            // amount is the child's own amount, converted into the
                                            // parent's currency. The child's Amount is used when
                                            // the currencies match. Equivalent is used when the
                                            // parent is in the register currency, Equivalent2 when
                                            // it is in the second register currency. Otherwise the
                                            // cross rate on the child's transaction date is
                                            // applied. All results are rounded to 2 decimals.
                                            if (DBNull.Value.Equals(DR["PaidAmount"]))
                                            {
                                                if (DRs_Found[RowCounter]["OA_CurrenciesID"].ToString() == DR_Found["OA_CurrenciesID"].ToString())
                                                    DR_Found["Paid amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_Found["Amount"].ToString(), MainCurrencyCalcPrecision), 2);
                                                else if (DRs_Found[RowCounter]["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID.ToString())
                                                    DR_Found["Paid amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_Found["Equivalent"].ToString(), MainCurrencyCalcPrecision), 2);
                                                else if (DRs_Found[RowCounter]["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID2.ToString())
                                                    DR_Found["Paid amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_Found["Equivalent2"].ToString(), MainCurrencyCalcPrecision), 2);
                                                else
                                                {
                                                    DateTime CurrencyRateDate = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(DR_Found["Transaction date"].ToString()), true);

                                                    Double CrossCourseOfCurrency = MyCurrency.GetCrossRate(CurrencyRateDate,
                                                                                            DR_Found["Currency"].ToString(), DRs_Found[RowCounter]["Currency"].ToString(), ActiveDatabase);

                                                    DR_Found["Paid amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR_Found["Amount"].ToString(), MainCurrencyCalcPrecision) * CrossCourseOfCurrency, 2);
                                                }
                                            }
                                            else
                                            {
                                                DR_Found["Paid amount"] = DR["PaidAmount"];
                                            }
                                            // Child rows never carry an outstanding amount, which
                                            // keeps them out of the overdue logic.
                                            DR_Found["Amount to be paid"] = 0;
                                            ListDataTable.ImportRow(DR_Found);

                                            // Adds each child's paid amount to the parent, then
                                            // sets the remainder to Amount plus Paid amount.
                                            // Example: Amount 100 with children paying -60 and -40
                                            // leaves 0. Payments carrying the same sign as Amount
                                            // would grow the remainder instead.
                                            DRs_Found[RowCounter]["Paid amount"] = MyDORVOTRO_Tools.GetDoubleValue(DRs_Found[RowCounter]["Paid amount"].ToString(), MainCurrencyCalcPrecision) +
                                                                                   MyDORVOTRO_Tools.GetDoubleValue(DR_Found["Paid amount"].ToString(), MainCurrencyCalcPrecision);
                                            DRs_Found[RowCounter]["Amount to be paid"] = MyDORVOTRO_Tools.GetDoubleValue(DRs_Found[RowCounter]["Amount"].ToString(), MainCurrencyCalcPrecision) +
                                                                                        MyDORVOTRO_Tools.GetDoubleValue(DRs_Found[RowCounter]["Paid amount"].ToString(), MainCurrencyCalcPrecision);

                                        }
                                    }
                                }
                            }

                            // The caller's LinkIDs now holds the links one level further down.
                            LinkDT = WorkingDataTableForListChild[1];

                            return true;

            
        }

        //Summa sifri olukorras operatsioonide oma rea maha jatmine
        private void RemoveZeroRezultsAndSetDueDate(ref DataTable ListDataTable, bool ShowZeroResults)
        {
            Tools pTools = new Tools();

            // Overdue days count from the server's date, not from the local clock.
            DateTime ServerDateTime = pTools.GetServerDateTime(ActiveDatabase);

            foreach (DataRow DR in ListDataTable.Rows)
            {
                // Skips child rows already marked deleted while an earlier parent was being
                // removed.
                if (DR.RowState != DataRowState.Deleted)
                {
                    // An exact test for 0 on the amount read with MainCurrencyCalcPrecision
                    // digits; only top-level rows (ParentID 0) are tested.
                    if (!ShowZeroResults && MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString()) == 0 && (MyDORVOTRO_Tools.GetDoubleValue(DR["Amount to be paid"].ToString(), MainCurrencyCalcPrecision) == 0))
                    {
                        foreach (DataRow DR1 in ListDataTable.Select("[ParentID]=" + DR["ID"].ToString()))
                        {
                            DR1.Delete();
                        }
                        DR.Delete();
                    }
                    else
                    {
                        //Days overdue
                        if (MyDORVOTRO_Tools.GetIntValue(DR["ParentID"].ToString()) == 0 &&
                            MyDORVOTRO_Tools.GetDoubleValue(DR["Amount to be paid"].ToString(), MainCurrencyCalcPrecision) != 0 &&
                            !DBNull.Value.Equals(DR["Due date"]))
                        {
                            Double ModifyDate;

                            // Whole days between the due date and the server date. Example: due on
                            // the 3rd, server date the 10th, gives 7. Zero or negative results
                            // leave the column unchanged.
                            ModifyDate = (ServerDateTime.Date - DateTime.Parse(DR["Due date"].ToString()).Date).TotalDays;
                            if (ModifyDate > 0)
                            {
                                DR["Days overdue"] = ModifyDate;
                            }
                        }
                    }
                }
            }
            ListDataTable.AcceptChanges();
        }

        /// <summary>
        /// Links each payment ID in the comma list to TransactionsID. Only TransactionsID is
        /// checked against the operation period. Entries that are not integers, and links that
        /// already exist, are skipped. All inserts share one transaction: the first failed insert
        /// logs the error, rolls back every insert and returns.
        /// </summary>
        public void SetLink(string pPaymentsIDs, int TransactionsID, DataBase pActiveDataBase)
        {
            if (!CheckOperperiod(TransactionsID.ToString(),pActiveDataBase))
                return;

            string[] IDs = pPaymentsIDs.Split(',');

            MyDORVOTRO_Tools.DB_BeginTransaction(pActiveDataBase.isDBCompactEdition, pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans, pActiveDataBase.CommandTimeout);

            for (int RowCounter = 0; RowCounter < IDs.Length; RowCounter++)
            {
                int LinkID;
                if (!int.TryParse(IDs[RowCounter].Trim(), out LinkID))
                    continue;

                // An empty result means no link row exists yet for this pair. The lookup runs on
                // the open transaction, so it can see rows inserted earlier in this loop.
                string Status = MyDORVOTRO_Tools.GetValue("[OA_TransactionLinksID]", "[OA_TransactionLinks]", "[OA_TransactionsID]=" + TransactionsID.ToString() + " AND [OA_TransactionsIDLink]=" + LinkID.ToString(), pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, pActiveDataBase.ConnectionTimeout, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans);

                if (Status == "")
                {
                    MyDORVOTRO_Tools.RunSQLCommand("INSERT INTO [OA_TransactionLinks] (OA_TransactionsID,OA_TransactionsIDLink) VALUES(" + TransactionsID.ToString() + "," + LinkID.ToString() + ") ", pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, pActiveDataBase.ConnectionTimeout, false, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans, 0, "", "", 0);

                    if (MyDORVOTRO_Tools.ErrorNumber != 0)
                    {
                        pActiveDataBase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                  ErrorTypeENUM.ErrorType_Error,
                                          Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                          GetType().Name,
                                          "DeleteLink",
                                          "DORVOTRO_Accounting",
                                          0);
                        MyDORVOTRO_Tools.DB_RollbackTransaction(pActiveDataBase.isDBCompactEdition, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans);
                        return;
                    }
                }
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(pActiveDataBase.isDBCompactEdition, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans);
        }

        /// <summary>
        /// Returns false, logging error 51071 once per transaction, when any given ID has a date
        /// before DateFrom or on or after DateTo of the operation period. A list with no valid
        /// integers becomes IN (0).
        /// </summary>
        public bool CheckOperperiod(string TransactionsIDs,DataBase pActiveDataBase)
        {
            MyOperationPeriod.Get(pActiveDataBase);
            DataTable DT = new DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_TransactionsID],[TransactionDate],[DocumentNumber] FROM [OA_Transactions] WHERE [OA_TransactionsID] IN (" + ToIntList(TransactionsIDs) + ")" +
                             "  AND ([TransactionDate]<" + MyDORVOTRO_Tools.SQLDate(MyOperationPeriod.DateFrom) + " OR [TransactionDate]>=" + MyDORVOTRO_Tools.SQLDate(MyOperationPeriod.DateTo) + ")"
                                , DT, pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, pActiveDataBase.CommandTimeout, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans);

            if (DT.Rows.Count != 0)
            {
                foreach (DataRow DR in DT.Rows)
                {
                    pActiveDataBase.ErrorAdd(51071, "", "OA_TransactionsID[" + DR[0].ToString() + "] <T>Document date</T>[" + MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(DR[1].ToString()), true).ToString("dd.MM.yyyy") + "]  "+
                        "<T>Document number</T>[" + DR[2].ToString() + "] ", "", ErrorTypeENUM.ErrorType_Error,
                                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                    GetType().Name,
                            "CheckOperperiod",
                                    "DORVOTRO_Accounting",
                                    0);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each entry is "OperationID,PaymentID". Entries with fewer than two parts, an operation
        /// ID of exactly "0" or values that do not parse are skipped. Example:
        /// {"15,42","0,7","x,3"} deletes only the link 15→42.
        /// </summary>
        public void DeleteLink(string[] OperIDAndPaymentsIDs, DataBase pActiveDataBase)
        {
            string IDs = "";
            for (int RowCounter = 0; RowCounter < OperIDAndPaymentsIDs.Length; RowCounter++)
            {
                string[] IDs_ = OperIDAndPaymentsIDs[RowCounter].Split(',');
                int OperID, PaymentID;
                if (IDs_.Length < 2 || IDs_[0] == "0" || !int.TryParse(IDs_[0].Trim(), out OperID) || !int.TryParse(IDs_[1].Trim(), out PaymentID))
                    continue;
                // Only the payment IDs are gathered, so the period check looks at the payments'
                // dates, not the operations' dates.
                IDs += "," + PaymentID.ToString();
            }
            if (IDs.Length == 0)
                return;
            // Drops the leading comma that each appended ID brings.
            IDs = IDs.Substring(1);

            if (!CheckOperperiod(IDs, pActiveDataBase))
                return;


            MyDORVOTRO_Tools.DB_BeginTransaction(pActiveDataBase.isDBCompactEdition, pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans, pActiveDataBase.CommandTimeout);

            // Uses the same skip rules as the first pass, so the links deleted are exactly the
            // ones whose payments passed the period check.
            for (int RowCounter = 0; RowCounter < OperIDAndPaymentsIDs.Length; RowCounter++)
            {
                string[] IDs_ = OperIDAndPaymentsIDs[RowCounter].Split(',');
                int OperID, PaymentID;
                if (IDs_.Length < 2 || IDs_[0] == "0" || !int.TryParse(IDs_[0].Trim(), out OperID) || !int.TryParse(IDs_[1].Trim(), out PaymentID))
                    continue;

                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsID]=" + OperID.ToString() + " AND [OA_TransactionsIDLink]=" + PaymentID.ToString(), pActiveDataBase.DBCeConnection, pActiveDataBase.DBConnection, pActiveDataBase.ConnectionTimeout, false, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans, 0, "", "", 0);


                // The first failed delete logs the error and rolls back every delete made so far,
                // so either all valid links go or none do.
                if (MyDORVOTRO_Tools.ErrorNumber != 0)
                {
                    pActiveDataBase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                  ErrorTypeENUM.ErrorType_Error,
                                          Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                          GetType().Name,
                                          "DeleteLink",
                                          "DORVOTRO_Accounting",
                                          0);
                    MyDORVOTRO_Tools.DB_RollbackTransaction(pActiveDataBase.isDBCompactEdition, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans);
                    return;
                }
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(pActiveDataBase.isDBCompactEdition, ref pActiveDataBase.oCeTrans, ref pActiveDataBase.oTrans);
        }
    }
}

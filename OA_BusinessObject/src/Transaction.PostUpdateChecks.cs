/*
 * Runs the database checks that must pass after a transaction's entries are added, changed or
 * deleted, and reports each failure through ActiveDatabase.ErrorAdd. PostUpdateActionStageI first
 * returns true for combinations of action, delay flags and entry counts that need no checks.
 * Otherwise it builds SQL text for entry IDs, balance, closed or non-leaf accounts, operation
 * period and negative stock, and sends it as one array to MyDORVOTRO_Tools.ReadDataFromDatabase on
 * the open connection and transaction. It then inspects the result tables in a fixed order and
 * stops at the first failure. CloseAndNotLeafAccMessage and DisbalanceMessage turn flagged rows
 * into error messages, and every query is keyed on _ID, _TransactionDate and the Previous* state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data;
using System.Data.SqlServerCe;
using GalmeBex;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Returns true when all checks pass or none are needed, and false at the first failed
        /// check. pUpdateAction picks which set of queries is built and which result indexes are
        /// read; each result table lands in DataTableArray at the same index as its query.
        /// </summary>
        private bool PostUpdateActionStageI(ActionTypeENUM pUpdateAction) //Действие при коректировке (т.е. перед этим происходило удаление)
        {
            // The early exits cover a new delayed transaction, a new one with no rows in
            // EntriesListView, an update where the previous and current versions are both delayed
            // or neither has entries, and a delete whose previous version was delayed or had no
            // entries. None of these reach the database.
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew && _TransactionDelay)
                return true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew && EntriesListView.Rows.Count == 0)
                return true;

            if (pUpdateAction == ActionTypeENUM.ActionType_Update && PreviousTransactionDelay && _TransactionDelay)
                return true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Update && !_PreviouseTransactionHasEntries && EntriesListView.Rows.Count == 0)
                return true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Delete && PreviousTransactionDelay)
                return true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Delete && !_PreviouseTransactionHasEntries)
                return true;            

            // Reads this transaction's entry IDs in SequenceNumber order; the result is handed to
            // SetIDsToEntriesNewRows.
            string SQLReadIDs="SELECT [OA_EntriesID],[SequenceNumber] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID.ToString() + " ORDER BY [SequenceNumber]";
            // Sums Equivalent over entries on balance accounts (Nonbalance=0) and returns a row
            // only when the sum, rounded to 6 places, is not zero. For example, +100 and
            // -99.999999 sum to 0.000001 and give a row, while +100 and -100.0000004 round to 0
            // and give none. Because it is a single aggregate, it returns at most one row.
            string SQLCheckBalance = "SELECT * FROM (SELECT SUM([E].[Equivalent]) AS [Equivalent] FROM [OA_Accounts] AS [A] RIGHT JOIN [OA_Entries] AS [E] ON [A].[OA_AccountsID]=[E].[OA_AccountsID] WHERE [A].[Nonbalance]=0 AND [E].[OA_TransactionsID]=" + _ID.ToString() + ") AS [Rezult] WHERE round([Equivalent],6)<>0";
            // Finds accounts referenced by this transaction in either OA_Entries or
            // OA_EntriesAudit that are closed (Close=1) or not leaves (Leaf=0).
            string SQLCheckClosCatAcc = "SELECT [OA_AccountsID],[Close],[Leaf] FROM [OA_Accounts] WHERE ([OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + ") OR [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ")) AND ([Close]=1 OR [Leaf]=0) ";
            // Same test as above, limited to OA_EntriesAudit, for the delayed-update case where
            // the current entries are not checked.
            string SQLCheckClosCatAccWithoutEntries = "SELECT [OA_AccountsID],[Close],[Leaf] FROM [OA_Accounts] WHERE [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ") AND ([Close]=1 OR [Leaf]=0) ";
            string SQLCheckStock2 = "";
            string SQLCheckStock3 = "";

            string AdditionalWHERE = "";
            string AdditionalWHERE1CE = "";


            // Decides whether the stock queries are built at all; when this is false,
            // SQLCheckStock2 and SQLCheckStock3 stay empty strings.
            bool NonStockItemFlag = DetectItemInEntries(pUpdateAction);

            if (NonStockItemFlag)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    // Sums Stock per account and cost centre over non-delayed transactions on
                    // Category=1 accounts. Accounts that allow negative stock are skipped unless
                    // ForceCheckStockBalance is set. The sums are joined to the pairs this
                    // transaction lowers: current entries with Stock<0, or Stock>0 when reversed,
                    // plus audit entries with the opposite signs. Rows come back only where the
                    // sum is negative.
                    SQLCheckStock2 = @"SELECT * FROM (SELECT * FROM  (SELECT SUM([E].[Stock]) AS [Stock],[E].[OA_AccountsID],[E].[OA_CostCentreID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] ) ON [A].[OA_AccountsID]=[E].[OA_AccountsID]  WHERE [T].[Delay]=0 AdditionalWHERE AND [A].[Category]=1" + (ForceCheckStockBalance == true ? "" : " AND ([A].[EnableMinusStockBalance]=0 OR [A].[EnableMinusStockBalance] IS NULL)") + (ActiveDatabase.isDBCompactEdition == true ? "" : " AdditionalWHERE2 ") + "GROUP BY [E].[OA_AccountsID],[E].[OA_CostCentreID]) AS [E1] JOIN (SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]<0 AND [IsReverseEntry]=0) OR ([Stock]>0 AND [IsReverseEntry]=1))" +
                    "UNION SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]>0 AND [IsReverseEntry]=0) OR ([Stock]<0 AND [IsReverseEntry]=1))) AS [E2]" +
                     "ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID1] AND [E1].[OA_CostCentreID]=[E2].[OA_CostCentreID1] ) AS [Rezult] WHERE [Rezult].[Stock]<0";
                    
                    // Differs from SQLCheckStock2 only in the joined set, which takes pairs from
                    // OA_EntriesAudit alone. It is used where the current entries do not count: a
                    // delete, or an update that makes the transaction delayed.
                    SQLCheckStock3 = @"SELECT * FROM (SELECT * FROM  (SELECT SUM([E].[Stock]) AS [Stock],[E].[OA_AccountsID],[E].[OA_CostCentreID] FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]) ON [A].[OA_AccountsID]=[E].[OA_AccountsID]  WHERE [T].[Delay]=0 AdditionalWHERE  AND [A].[Category]=1" + (ForceCheckStockBalance == true ? "" : " AND ([A].[EnableMinusStockBalance]=0 OR [A].[EnableMinusStockBalance] IS NULL)") + (ActiveDatabase.isDBCompactEdition == true ? "" : " AdditionalWHERE2 ") + " GROUP BY [E].[OA_AccountsID],[E].[OA_CostCentreID]) AS [E1] JOIN (SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]>0 AND [IsReverseEntry]=0) OR ([Stock]<0 AND [IsReverseEntry]=1))) AS [E2]" +
                    "ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID1] AND [E1].[OA_CostCentreID]=[E2].[OA_CostCentreID1] ) AS [Rezult] WHERE [Rezult].[Stock]<0";


                    // Limits the summed entries to transactions up to this one. For example, with
                    // _ID 50 dated D, transaction 40 dated D is included and transaction 60 dated
                    // D is excluded.
                    AdditionalWHERE = " AND ([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(_TransactionDate, ActiveDatabase.isDBCompactEdition) + " OR ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(_TransactionDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<=" + _ID.ToString() + "))";
                    // Restricts the summed entries to accounts and cost centres found in this
                    // transaction's OA_Entries, or in its OA_EntriesAudit. Account and cost centre
                    // are each tested against their own set, not matched as a pair.
                    AdditionalWHERE1CE = " AND ([E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + ") AND [E].[OA_CostCentreID] IN (SELECT [OA_CostCentreID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + ") )" +
                                                   "OR ([E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ") AND [E].[OA_CostCentreID] IN (SELECT [OA_CostCentreID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ") )";
                }
                else
                {
                    // The SQL Server form puts the delay, category and stock-balance filters in
                    // the INNER JOIN ON clauses. The AdditionalWHERE2 spot therefore becomes the
                    // query's only WHERE clause, which is why AdditionalWHERE1CE begins with WHERE
                    // in this branch.
                    SQLCheckStock2 = @"SELECT * FROM (SELECT * FROM  (SELECT SUM([E].[Stock]) AS [Stock],[E].[OA_AccountsID],[E].[OA_CostCentreID] FROM [OA_Accounts] AS [A] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 AdditionalWHERE ) ON [A].[OA_AccountsID]=[E].[OA_AccountsID] AND [A].[Category]=1" + (ForceCheckStockBalance == true ? "" : " AND ([A].[EnableMinusStockBalance]=0 OR [A].[EnableMinusStockBalance] IS NULL)") + (ActiveDatabase.isDBCompactEdition == true ? "" : " AdditionalWHERE2 ") + "GROUP BY [E].[OA_AccountsID],[E].[OA_CostCentreID]) AS [E1] JOIN " +
                                                "(SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]<0 AND [IsReverseEntry]=0) OR ([Stock]>0 AND [IsReverseEntry]=1)) UNION SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]>0 AND [IsReverseEntry]=0) OR ([Stock]<0 AND [IsReverseEntry]=1))) AS [E2] " +
                                                "ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID1] AND [E1].[OA_CostCentreID]=[E2].[OA_CostCentreID1] ) " +
                                                "AS [Rezult] WHERE [Rezult].[Stock]<0";

                    SQLCheckStock3 = @"SELECT * FROM (SELECT * FROM  (SELECT SUM([E].[Stock]) AS [Stock],[E].[OA_AccountsID],[E].[OA_CostCentreID] FROM [OA_Accounts] AS [A] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 AdditionalWHERE ) ON [A].[OA_AccountsID]=[E].[OA_AccountsID] AND [A].[Category]=1" + (ForceCheckStockBalance == true ? "" : " AND ([A].[EnableMinusStockBalance]=0 OR [A].[EnableMinusStockBalance] IS NULL)") + (ActiveDatabase.isDBCompactEdition == true ? "" : " AdditionalWHERE2 ") + "GROUP BY [E].[OA_AccountsID],[E].[OA_CostCentreID]) AS [E1] JOIN " +
                                                "(SELECT [OA_AccountsID] AS [OA_AccountsID1],[OA_CostCentreID] AS [OA_CostCentreID1] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + " AND (([Stock]>0 AND [IsReverseEntry]=0) OR ([Stock]<0 AND [IsReverseEntry]=1))) AS [E2] " +
                                                "ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID1] AND [E1].[OA_CostCentreID]=[E2].[OA_CostCentreID1] ) " +
                                                "AS [Rezult] WHERE [Rezult].[Stock]<0";


                    // Same date and ID cutoff as in the Compact Edition branch.
                    AdditionalWHERE = " AND ([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(_TransactionDate, ActiveDatabase.isDBCompactEdition) + " OR ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(_TransactionDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<=" + _ID.ToString() + "))";
                    AdditionalWHERE1CE = "WHERE ([E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + ") AND [E].[OA_CostCentreID] IN (SELECT [OA_CostCentreID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID + ") )" +
                                                   "OR ([E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ") AND [E].[OA_CostCentreID] IN (SELECT [OA_CostCentreID] FROM [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID + ") )";
                }

                // AdditionalWHERE2 must be replaced before AdditionalWHERE, because the later
                // Replace of "AdditionalWHERE" would otherwise also hit the start of
                // "AdditionalWHERE2" and leave a stray "2" in the SQL.
                SQLCheckStock2 = SQLCheckStock2.Replace("AdditionalWHERE2", AdditionalWHERE1CE);
                SQLCheckStock3 = SQLCheckStock3.Replace("AdditionalWHERE2", AdditionalWHERE1CE);
            }
                      
            
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew) //т.е. "запись безо всяких дополнений" или "правка";
            {
                GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToEntriesUpdate;
                DataTable[] DataTableArray;     

                if (NonStockItemFlag)
                {
                    // The slots are fixed: 0 entry IDs, 1 balance, 2 closed or non-leaf accounts,
                    // 3 operation period, and with stock items 4 and 5 for negative stock.
                    SaveDataToEntriesUpdate = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[6];
                    DataTableArray = new DataTable[6];
                    
                }
                else
                {
                    SaveDataToEntriesUpdate = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                    DataTableArray = new DataTable[4];
                }

                SaveDataToEntriesUpdate[0].SQL_SELECT_String = SQLReadIDs;
                SaveDataToEntriesUpdate[1].SQL_SELECT_String = SQLCheckBalance;
                SaveDataToEntriesUpdate[2].SQL_SELECT_String = SQLCheckClosCatAcc;
                // The period check runs only when EntriesDataTable has rows. "SELECT 1 WHERE 1=2"
                // returns an empty table, so slot 3 reads as a pass and the indexes stay aligned.
                if (EntriesDataTable.Rows.Count != 0)
                {
                    SaveDataToEntriesUpdate[3].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, _TransactionDate, _TransactionDelay, _TransactionDate, true, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
                else
                {
                    SaveDataToEntriesUpdate[3].SQL_SELECT_String = "SELECT 1 WHERE 1=2";
                }
                if (NonStockItemFlag)
                {
                    // Slot 4 checks stock only up to this transaction's position in date and ID
                    // order; slot 5 drops the cutoff and checks the whole history.
                    SaveDataToEntriesUpdate[4].SQL_SELECT_String = SQLCheckStock2.Replace("AdditionalWHERE", AdditionalWHERE);
                    SaveDataToEntriesUpdate[5].SQL_SELECT_String = SQLCheckStock2.Replace("AdditionalWHERE", "");
                }
                // A single call runs every slot; on failure, the tool's ErrorNumber,
                // ErrorDescription and ErrorCommand are logged and the method stops.
                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, SaveDataToEntriesUpdate, DataTableArray, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);
                    return false;
                }

                // Checks run in the order period, closed or non-leaf, balance, entry IDs, stock,
                // so only the first failure in that order is reported.
                if (DataTableArray[3].Rows.Count > 0)
                {
                    MyCheckOperationPeriod.ErrorAddOperPeriod(ActiveDatabase, DataTableArray[3], false);
                    return false;
                }          
             
                // CloseAndNotLeafAccMessage adds its own errors and returns false when any are
                // found.
                if (DataTableArray[2].Rows.Count > 0 && !CloseAndNotLeafAccMessage(DataTableArray[2], pUpdateAction))
                {
                    return false;                    
                }

                if (DataTableArray[1].Rows.Count > 0)
                {
                    DisbalanceMessage(DataTableArray[1]);                    
                    return false;
                }

                // Entry IDs are assigned before the stock check, so a negative-stock failure
                // returns false after SetIDsToEntriesNewRows has already run.
                if (!SetIDsToEntriesNewRows(DataTableArray[0]))
                {                    
                    return false;
                }
                if (NonStockItemFlag)
                {
                    if (DataTableArray[4].Rows.Count > 0 || DataTableArray[5].Rows.Count > 0)
                    {
                        MinusStockDetectonCurrenct(DataTableArray[4], DataTableArray[5]);
                        return false;
                    }
                }
            }

            // An update splits on the new delay state: a non-delayed version is checked against
            // its current entries, while a delayed one is checked only against what it removes.
            if (pUpdateAction == ActionTypeENUM.ActionType_Update)
            {                
                if (!_TransactionDelay)
                {
                    GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToEntriesUpdate;
                    DataTable[] DataTableArray;

                        // Seven slots are used whatever NonStockItemFlag is; slots 4 and 5 take
                        // SQLCheckStock2, which is an empty string when the flag is false.
                        SaveDataToEntriesUpdate = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[7];
                        DataTableArray = new DataTable[7];

                    SaveDataToEntriesUpdate[0].SQL_SELECT_String = SQLReadIDs;
                    SaveDataToEntriesUpdate[1].SQL_SELECT_String = SQLCheckBalance;
                    SaveDataToEntriesUpdate[2].SQL_SELECT_String = SQLCheckClosCatAcc;

                    // The operation period is checked on the current date when entries were newly
                    // added, on the previous date when all entries were removed, and on both dates
                    // otherwise.
                    if (!_PreviouseTransactionHasEntries && EntriesDataTable.Rows.Count > 0)
                    {
                        SaveDataToEntriesUpdate[3].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, _TransactionDate, _TransactionDelay, _TransactionDate, _TransactionDelay, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                    else if (_PreviouseTransactionHasEntries && EntriesDataTable.Rows.Count == 0)
                    {
                        SaveDataToEntriesUpdate[3].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, PreviousTransactionDate, PreviousTransactionDelay, PreviousTransactionDate, PreviousTransactionDelay, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                    else//EntriesDataTable.Rows.Count>0
                    {
                        SaveDataToEntriesUpdate[3].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, _TransactionDate, _TransactionDelay, PreviousTransactionDate, PreviousTransactionDelay, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }


                        SaveDataToEntriesUpdate[4].SQL_SELECT_String = SQLCheckStock2.Replace("AdditionalWHERE", AdditionalWHERE);
                        SaveDataToEntriesUpdate[5].SQL_SELECT_String = SQLCheckStock2.Replace("AdditionalWHERE", "");

                    // Clearing this transaction's OA_EntriesAudit rows sits in the last slot,
                    // after every slot whose query reads that table.
                    SaveDataToEntriesUpdate[6].SQL_SELECT_String = "DELETE [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID.ToString();

                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, SaveDataToEntriesUpdate, DataTableArray, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);
                        return false;
                    }

                    if (DataTableArray[3].Rows.Count > 0)
                    {
                        MyCheckOperationPeriod.ErrorAddOperPeriod(ActiveDatabase, DataTableArray[3], false);
                        return false;
                    }            

                    if (DataTableArray[2].Rows.Count > 0 && !CloseAndNotLeafAccMessage(DataTableArray[2], pUpdateAction))
                    {
                        return false;                        
                    }

                    if (DataTableArray[1].Rows.Count > 0)
                    {
                        DisbalanceMessage(DataTableArray[1]);                        
                        return false;
                    }

                    if (!SetIDsToEntriesNewRows(DataTableArray[0]))
                    {
                        return false;
                    }

                        // Unlike the Addnew branch, this stock check is not gated by
                        // NonStockItemFlag.
                        if (DataTableArray[4].Rows.Count > 0 || DataTableArray[5].Rows.Count > 0)
                        {
                            MinusStockDetectonCurrenct(DataTableArray[4], DataTableArray[5]);
                            return false;
                        }
                }

                else if (_TransactionDelay)
                {
                    // For a delayed new version, only the removed side matters: closed or non-leaf
                    // accounts come from audit rows, the period is the previous one, and stock
                    // uses SQLCheckStock3.
                    GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToEntriesUpdate = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
                    DataTable[] DataTableArray = new DataTable[5];

                    // Slot 0 here is the audit-only account check, so the indexes differ from the
                    // non-delayed branch: 0 accounts, 1 period, 2 and 3 stock, 4 audit delete.
                    SaveDataToEntriesUpdate[0].SQL_SELECT_String = SQLCheckClosCatAccWithoutEntries;
                    SaveDataToEntriesUpdate[1].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, PreviousTransactionDate, PreviousTransactionDelay, PreviousTransactionDate, PreviousTransactionDelay, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    SaveDataToEntriesUpdate[2].SQL_SELECT_String = SQLCheckStock3.Replace("AdditionalWHERE", AdditionalWHERE);
                    SaveDataToEntriesUpdate[3].SQL_SELECT_String = SQLCheckStock3.Replace("AdditionalWHERE", "");
                    SaveDataToEntriesUpdate[4].SQL_SELECT_String = "DELETE [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID.ToString();

                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, SaveDataToEntriesUpdate, DataTableArray, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);
                        return false;
                    }

                    //определенный период операций (был в транзакции, на момент проведения транзакции)
                    if (DataTableArray[1].Rows.Count > 0)
                    {
                        // The period error is reported from slot 1 in this branch.
                        MyCheckOperationPeriod.ErrorAddOperPeriod(ActiveDatabase, DataTableArray[1], false);
                        return false;
                    }

                    //проверка блокировки
                    if (DataTableArray[0].Rows.Count > 0 && !CloseAndNotLeafAccMessage(DataTableArray[0], pUpdateAction))
                    {
                        return false;
                    }

                    //Определение минуса на остатках (минус остатки определены без учета операций текущей транзакции)
                    if (DataTableArray[2].Rows.Count > 0 || DataTableArray[3].Rows.Count > 0)
                    {
                        MinusStockDetectonCurrenct(DataTableArray[2], DataTableArray[3]);
                        return false;
                    }
                }
            }                        

            // A delete checks accounts from both entry tables, the previous period and stock on
            // the removed side, then clears the audit rows in slot 4.
            if (pUpdateAction == ActionTypeENUM.ActionType_Delete)
            {
                GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToEntriesUpdate = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
                DataTable[] DataTableArray = new DataTable[5];

                SaveDataToEntriesUpdate[0].SQL_SELECT_String = SQLCheckClosCatAcc;
                // As in Addnew, the period query is used only when EntriesDataTable has rows;
                // otherwise the empty "SELECT 1 WHERE 1=2" result counts as a pass.
                if (EntriesDataTable.Rows.Count != 0)
                {
                    SaveDataToEntriesUpdate[1].SQL_SELECT_String = MyCheckOperationPeriod.ConstructSQLCommand_ForCheckOperPeriod(ActiveDatabase, PreviousTransactionDate, PreviousTransactionDelay, PreviousTransactionDate, true, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
                else
                {
                    SaveDataToEntriesUpdate[1].SQL_SELECT_String = "SELECT 1 WHERE 1=2";
                }

                // Same pair of cutoff and full-history stock checks, built from SQLCheckStock3
                // because the deleted entries no longer count.
                SaveDataToEntriesUpdate[2].SQL_SELECT_String = SQLCheckStock3.Replace("AdditionalWHERE", AdditionalWHERE);
                SaveDataToEntriesUpdate[3].SQL_SELECT_String = SQLCheckStock3.Replace("AdditionalWHERE", "");
                SaveDataToEntriesUpdate[4].SQL_SELECT_String = "DELETE [OA_EntriesAudit] WHERE [OA_TransactionsID]=" + _ID.ToString();


                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, SaveDataToEntriesUpdate, DataTableArray, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);
                    return false;
                }               

                //определенный период операций (была в транзакции, на момент проведения транзакции)
                if (DataTableArray[1].Rows.Count > 0)
                {
                    MyCheckOperationPeriod.ErrorAddOperPeriod(ActiveDatabase, DataTableArray[1], false);
                    return false;
                }

                //проверка блокировки
                if (DataTableArray[0].Rows.Count > 0 && !CloseAndNotLeafAccMessage(DataTableArray[0], pUpdateAction))
                {                    
                    return false;
                }

                //Определение минуса на остатках (минус остатки определены без учета операций текущей транзакции)
                if (DataTableArray[2].Rows.Count > 0 || DataTableArray[3].Rows.Count > 0)
                {
                    MinusStockDetectonCurrenct(DataTableArray[2], DataTableArray[3]);
                    return false;
                }
            }

            // Reached when the branch for pUpdateAction passed all its checks, or when the action
            // value matches none of the three branches.
            return true;
        }
        /// <summary>
        /// Takes rows from the closed or non-leaf account query and adds one error per offending
        /// account. It returns true only if this method added no error.
        /// </summary>
        private bool CloseAndNotLeafAccMessage(DataTable CurrDisbalanceDT, ActionTypeENUM pUpdateAction)
        {
            bool rezult=true;

            // Returns false on an empty table, although the callers only call it when rows exist.
            if (CurrDisbalanceDT.Rows.Count == 0)
            {
                return false;
            }

            string NecessaryAccIDs="";
            
            for (int i = 0; i < CurrDisbalanceDT.Rows.Count; i++)
            {                
                // Builds a comma list of account IDs; for example, IDs 5 and 9 give "5,9," and the
                // Substring below trims it to "5,9".
                NecessaryAccIDs = NecessaryAccIDs + CurrDisbalanceDT.Rows[i]["OA_AccountsID"].ToString() + ",";
            }

            DataTable BalanceDisbalanceDT = new DataTable();
            Account AccountObject = new Account();
            // Loads these accounts so the messages can show each account's code and name.
            AccountObject.ListFillData(ActiveDatabase, ref BalanceDisbalanceDT, 0, "[OA_AccountsID] IN (" + NecessaryAccIDs.Substring(0, NecessaryAccIDs.Length - 1) + ")", "");

            for (int i = 0; i < CurrDisbalanceDT.Rows.Count; i++)
            {
                // Gets -1 when the account is not found; the message then omits the code and name
                // part.
                int CurrentRowIndex = MyDORVOTRO_Tools.FindInDataTable(BalanceDisbalanceDT, "OA_AccountsID", CurrDisbalanceDT.Rows[i]["OA_AccountsID"].ToString(), 0, false);                

                // A closed account is always an error (51038), for any action, including delete.
                if (MyDORVOTRO_Tools.GetBooleanValue(CurrDisbalanceDT.Rows[i]["Close"].ToString()))
                {
                    rezult = false;
                    ActiveDatabase.ErrorAdd(51038, "", (CurrentRowIndex == -1 ? "" : "<T>Account</T> [" + BalanceDisbalanceDT.Rows[CurrentRowIndex]["Account"].ToString() + "] " + BalanceDisbalanceDT.Rows[CurrentRowIndex]["Name"].ToString()) + "\n<T>Uncheck close check box for this account and resume or cancel transaction</T>\n OA_AccountisID=" + CurrDisbalanceDT.Rows[i]["OA_AccountsID"].ToString() + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);

                }
                // A non-leaf account is an error (51039) only when not deleting and only if the
                // account is in EntriesListView, so a non-leaf account found only in audit rows
                // passes.
                if (!MyDORVOTRO_Tools.GetBooleanValue(CurrDisbalanceDT.Rows[i]["Leaf"].ToString()) && pUpdateAction != ActionTypeENUM.ActionType_Delete)
                {
                    int TabControlRowIndex = MyDORVOTRO_Tools.FindInDataTable(EntriesListView, "OA_AccountsID", CurrDisbalanceDT.Rows[i]["OA_AccountsID"].ToString(), 0, false);
                    if (TabControlRowIndex != -1)
                    {
                        rezult = false;
                        ActiveDatabase.ErrorAdd(51039, "", (CurrentRowIndex == -1 ? "" : "<T>Account</T> [" + BalanceDisbalanceDT.Rows[CurrentRowIndex]["Account"].ToString() + "] " + BalanceDisbalanceDT.Rows[CurrentRowIndex]["Name"].ToString()) + "\n<T>This account can not be use in transacton.</T>\n OA_AccountisID=" + CurrDisbalanceDT.Rows[i]["OA_AccountsID"].ToString() + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageI", "DORVOTRO_Accounting", 0);
                    }
                }
            }

            // False if either error kind was added for any row.
            return rezult;
        }
        /// <summary>
        /// Reports the imbalance held in the first row of CurrDisbalanceDT and adds a hint when the
        /// transaction also has entries on nonbalance accounts.
        /// </summary>
        private void DisbalanceMessage(DataTable CurrDisbalanceDT)
        {
            string CECheckNonBalanceCatAcc;
            // The Compact Edition query yields 1 only when such an entry exists; the SQL Server
            // query yields 1 or 0. Only the value "1" adds the hint.
            if (ActiveDatabase.isDBCompactEdition)
            {
                CECheckNonBalanceCatAcc = MyDORVOTRO_Tools.GetValue("SELECT 1 FROM [OA_Accounts] AS [A] INNER JOIN [OA_Entries] AS [E] ON [A].[OA_AccountsID]=[E].[OA_AccountsID] WHERE [A].[Nonbalance]=1 AND [E].[OA_TransactionsID]=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                CECheckNonBalanceCatAcc = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM [OA_Accounts] AS [A] INNER JOIN [OA_Entries] AS [E] ON [A].[OA_AccountsID]=[E].[OA_AccountsID] WHERE [A].[Nonbalance]=1 AND [E].[OA_TransactionsID]=" + _ID + " ) SELECT 1 ELSE SELECT 0", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            // The table from SQLCheckBalance has only the Equivalent column, so with that input
            // the branch at 370 is the one taken.
            if (MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(CurrDisbalanceDT, "Equivalent") && MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(CurrDisbalanceDT, "Equivalent2"))
            {
                ActiveDatabase.ErrorAdd(51040, "", "<T>Equivalent disbalance:</T> " + CurrDisbalanceDT.Rows[0]["Equivalent"].ToString() + "\n<T>Equivalent2 disbalance:</T> " + CurrDisbalanceDT.Rows[0]["Equivalent2"].ToString() + (CECheckNonBalanceCatAcc == "1" ? "\n<T>Pay attention to nonbalance entry.</T>" : "") + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DisbalanceMessage", "DORVOTRO_Accounting", 0);
            }
            else if (MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(CurrDisbalanceDT, "Equivalent"))
            {
                ActiveDatabase.ErrorAdd(51040, "", "<T>Equivalent disbalance:</T> " + CurrDisbalanceDT.Rows[0]["Equivalent"].ToString() + (CECheckNonBalanceCatAcc == "1" ? "\n<T>Pay attention to nonbalance entry.</T>" : "") + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DisbalanceMessage", "DORVOTRO_Accounting", 0);
            }

            // This test is separate from the if-else chain above, so a table holding both columns
            // also gets a second 51040 error for Equivalent2 alone.
            if (MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(CurrDisbalanceDT, "Equivalent2"))
            {
                ActiveDatabase.ErrorAdd(51040, "", "<T>Equivalent2 disbalance:</T> " + CurrDisbalanceDT.Rows[0]["Equivalent2"].ToString() + (CECheckNonBalanceCatAcc == "1" ? "\n<T>Pay attention to nonbalance entry.</T>" : "") + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DisbalanceMessage", "DORVOTRO_Accounting", 0);
            }
        }


    }
}

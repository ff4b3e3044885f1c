/*
 * Values stock leaving an account (one cost centre or a whole cost centre group) by the account's
 * write-off method, and values goods coming back. GetAmount_FIFO_LIFO_AVA reads the method stored
 * on the account and routes to AvarageCalc or GetFIFO_LIFO. GetFIFO_LIFO loads earlier invoices,
 * expenses, write-offs and reverse income in one read, adds the current transaction's entries,
 * sorts, and hands the tables to CalculateFIFO or CalculateLIFO. Those first use up earlier
 * write-offs from the invoice stock and then price the requested quantity from what is left.
 * Get_ReturnTheGoods reuses CalculateLIFO, with earlier write-offs in the invoice role and earlier
 * returns in the write-off role. Quantities and amounts are rounded to 8 decimal places along the
 * way.
 */
using System;
using System.Linq;
using GalmeBex;
using System.Data;
using System.IO;
using System.Reflection;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Get the actual amount and base currency quantity for returned goods. 
        /// </summary>
        public bool Get_ReturnTheGoods(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int OA_EntriesID, int IndexInEntriesList, double Stock, AccountWriteOffMethodENUM Method, ref double Equivalent, ref double Equivalent2, ref bool CalculateSucceed,
                                                                                                                                                                                                                                                ref DataTable Invoises, ref DataTable Expenses, bool FillAdditionalFields = false)
        {
            // Starts as true; only CalculateLIFO can turn it false, when the returned quantity or
            // an earlier return cannot be covered.
            CalculateSucceed = true;
            // Two queries are read in one call: slot 0 holds earlier write-offs, which play the
            // invoice role below, and slot 1 holds earlier returns, which play the write-off role.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] DataToDatabaseBuffer = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            DataTable[] DatabaseDataBufferTable = new DataTable[2];

            // Built for LIFO whatever Method says, matching the CalculateLIFO call below; the
            // caller's Method reaches only the returns query on the next line.
            DataToDatabaseBuffer[0].SQL_SELECT_String = FIFO_SQLCommand_WriteOfFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, AccountWriteOffMethodENUM.LIFO, FillAdditionalFields, true);
            DataToDatabaseBuffer[1].SQL_SELECT_String = FIFO_SQLCommand_ReturnFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, Method, false, false);
            // On a failed read, the tool's error number, description and command are logged with
            // the transaction context, and the method returns false.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, DataToDatabaseBuffer, DatabaseDataBufferTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription + TransactionMessage(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Get_ReturnTheGoods", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Sorting rebuilds both tables, which is why they are passed by reference. Earlier
            // write-offs are put in date-then-transaction order and returns in date order, the
            // order CalculateLIFO walks them in.
            SortTables(ref DatabaseDataBufferTable[0], ref DatabaseDataBufferTable[1], AccountWriteOffMethodENUM.LIFO);
            // The current transaction's entries are applied to both tables after sorting, so they
            // are not re-sorted by date among the database rows.
            FIFO_WriteOfFromCurrentTransaction(ref DatabaseDataBufferTable[0], OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, AccountWriteOffMethodENUM.LIFO, true);
            FIFO_ReturnFromCurrentTransaction(ref DatabaseDataBufferTable[1], OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, AccountWriteOffMethodENUM.LIFO);
            // The sign flip must come before CalculateLIFO, which draws only on rows whose Stock
            // is positive.
            SetPositiveValues(ref DatabaseDataBufferTable[0], ref DatabaseDataBufferTable[1]);
            if (FillAdditionalFields)
            {
                // Passing true adds the write-off column set rather than the invoice one.
                AddAdditionalFields(ref DatabaseDataBufferTable[0], true);
            }
            // This table has no rows. CalculateLIFO skips its expense pass when Expences is empty,
            // so nothing needs loading here.
            DataTable ExpensesForReturn = new DataTable();
            // Stock is the returned quantity, priced from the latest earlier write-offs that
            // earlier returns have not already taken back. Example: write-offs of 5 for 50 and
            // then 3 for 36, with an earlier return of 2 dated after both. The return cuts the
            // later write-off to 1, so returning 3 now gives 1*36/3 + 2*50/5 = 32.
            CalculateLIFO(ref DatabaseDataBufferTable[0], ExpensesForReturn, DatabaseDataBufferTable[1], Stock, ref Equivalent, ref Equivalent2, ref CalculateSucceed,
                                                                                        OA_EntriesID, IndexInEntriesList, FillAdditionalFields);
            // The detailed table is handed back only when detail was asked for and the caller
            // passed a non-null table.
            if (FillAdditionalFields && Invoises != null)
            {
                Invoises = DatabaseDataBufferTable[0];
            }
            // True means the data was read; whether the quantity could be covered is reported
            // separately through CalculateSucceed.
            return true;
        }
        //***********************************************************

        private void SetPositiveValues(ref DataTable Invoices, ref DataTable WriteOf)
        {
            // Negates quantity, stock and both amounts of every row in place. CalculateLIFO
            // divides ActualAmount by InvoiceQuantity, so all of them flip together and the unit
            // price stays unchanged.
            foreach (DataRow lDataRow1 in Invoices.Rows)
            {
                lDataRow1["InvoiceQuantity"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["InvoiceQuantity"].ToString(), 8) * -1, 8);
                lDataRow1["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Stock"].ToString(), 8) * -1, 8);
                lDataRow1["ActualAmount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["ActualAmount"].ToString(), 8) * -1, 8);
                lDataRow1["ActualAmount2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["ActualAmount2"].ToString(), 8) * -1, 8);
            }
            // Only Stock is flipped for returns. CalculateLIFO negates it once more when it reads
            // it, so a return is drawn at the sign it had in the query result.
            foreach (DataRow lDataRow1 in WriteOf.Rows)
            {
                lDataRow1["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Stock"].ToString(), 8) * -1, 8);
            }
        }
        /// <summary>
        /// Get the Amount and Equivalent and Equivalent2 for WriteOf quantity, using LIFO, FIFO or Avarage Valuation Method. When no result, should be returned true with Amounts 0. 
        /// </summary>
        /// <returns>If succeded return true</returns>
        private bool GetAmount_FIFO_LIFO_AVA(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int OA_EntriesID, int IndexInEntriesList, double Stock, ref double Equivalent, ref double Equivalent2)
        {
            //*****************************************************
            bool lbuff = true;
            DataTable DatabaseDataTable = new DataTable();
            DataTable ExpensesDatabaseDataTable = new DataTable();

            //*****************************************************
            AccountWriteOffMethodENUM lValuationMethod = (AccountWriteOffMethodENUM)MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[WriteOffMethod]", "[OA_Accounts]", "[OA_AccountsID]=" + OA_AccountsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
            switch (lValuationMethod)
            {
                // AvarageCalc always returns true, so this branch always returns true.
                case AccountWriteOffMethodENUM.Avarage:
                    if (AvarageCalc(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, Stock, ref Equivalent, ref Equivalent2))
                    {
                        return true;
                    }
                    break;

                case AccountWriteOffMethodENUM.FIFO:
                    // FIFO and LIFO make the same call, and GetFIFO_LIFO picks CalculateFIFO or
                    // CalculateLIFO from lValuationMethod. No detail is requested, so the empty
                    // tables passed in are not replaced.
                    if (GetFIFO_LIFO(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, OA_EntriesID, IndexInEntriesList, Stock, lValuationMethod, ref Equivalent, ref Equivalent2, ref lbuff, ref DatabaseDataTable, ref ExpensesDatabaseDataTable, false))
                    {
                        return true;
                    }
                    break;

                case AccountWriteOffMethodENUM.LIFO:
                    if (GetFIFO_LIFO(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, OA_EntriesID, IndexInEntriesList, Stock, lValuationMethod, ref Equivalent, ref Equivalent2, ref lbuff, ref DatabaseDataTable, ref ExpensesDatabaseDataTable, false))
                    {
                        return true;
                    }
                    break;

                case AccountWriteOffMethodENUM.None:
                    // None means the account has no write-off valuation, and that is reported as
                    // failure.
                    return false;
            }
            // Reached when GetFIFO_LIFO returns false or when the stored value matches no case.
            return false;
        }





        #region AVARAGE
        /// <summary>
        /// Converts a quantity into stock at the stock-per-quantity ratio of earlier entries, then
        /// adds the current transaction's earlier rows. Example: earlier sums of Stock 200 and
        /// Quantity 50, with Quantity 10, give Stock 40. Stock is reset to 0 first, so it stays 0
        /// when either sum is zero. Always returns true.
        /// </summary>
        private bool CalculateAvarageStockByQuantity(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, double Quantity, ref double Stock, int IndexInEntriesList)
        {
            //**************************************************
            Stock = 0;
            //**************************************************
            DataTable DatabaseDataTable = new DataTable();
            // The query sums Stock and Quantity over earlier entries of the account, for one cost
            // centre or a whole group, as built by AvarageStockSQL_Command_FromPrevTrnsaction.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageStockSQL_Command_FromPrevTrnsaction(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID), DatabaseDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            //when the first Transaction to the account. No base Currency Amounts
            if (DatabaseDataTable.Rows.Count != 0)
            {
                // Both sums must be nonzero: Quantity is the divisor, and a zero Stock sum could
                // only give zero.
                if (MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Stock"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Quantity"].ToString(), 8) != 0)
                {
                    Stock = Math.Round(Quantity * MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Stock"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Quantity"].ToString(), 8), 8);
                }
            }
            //Calculation depends on previusly written entries.
            AvarageStock_ByCurrentTransValues(ref DatabaseDataTable, OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, ref Quantity, ref Stock);
            Stock = Math.Round(Stock, 8);
            return true;
        }

        /// <summary>
        /// Values Stock, a quantity leaving the account, at the average equivalent per unit of
        /// stock of earlier entries, then adds the current transaction's earlier rows. Example:
        /// earlier sums of Stock 100, Equivalent 500 and Equivalent2 250, with Stock 4, give
        /// Equivalent 20 and Equivalent2 10. Always returns true.
        /// </summary>
        private bool AvarageCalc(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int IndexInEntriesList, double Stock, ref double Equivalent, ref double Equivalent2)
        {
            //************************************************************
            DataTable DatabaseDataTable = new DataTable();
            // Compact Edition and the other database use different connection and transaction
            // objects, so the same query is sent through whichever one is active.
            if (ActiveDatabase.isDBCompactEdition)
                MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageSQL_Command_FromPrevTrnsaction(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID), DatabaseDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            else
                MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageSQL_Command_FromPrevTrnsaction(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID), DatabaseDataTable, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            //when the first Transaction to the account. No base Currency Amounts
            if (DatabaseDataTable.Rows.Count != 0)
            {
                // The outputs are zeroed only when a row came back. With no rows, Equivalent and
                // Equivalent2 keep the caller's values before the current-transaction amounts are
                // added.
                Equivalent = 0;
                Equivalent2 = 0;
                // The Stock sum is the divisor, so when it is zero both equivalents stay 0.
                if (MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Stock"].ToString(), 8) != 0)
                {
                    Equivalent = Math.Round(Stock * MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Stock"].ToString(), 8), 8);
                    Equivalent2 = Math.Round(Stock * MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Equivalent2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DatabaseDataTable.Rows[0]["Stock"].ToString(), 8), 8);
                }
            }
            //Calculation depends on previusly written entries.
            Avarage_ByCurrentTransValues(ref DatabaseDataTable, OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, ref Stock, ref Equivalent, ref Equivalent2);
            Equivalent = Math.Round(Equivalent, 8);
            Equivalent2 = Math.Round(Equivalent2, 8);
            return true;
        }


        /// <summary>
        /// Builds SQL summing Stock and Quantity of the account's entries. With a group ID above 0,
        /// it covers every cost centre joined to that group through OA_CostCentre and leaves out
        /// entries whose TransferWithinCostCentreGroup is set (NULL counts as not set). Otherwise
        /// it filters on the single cost centre.
        /// </summary>
        private string AvarageStockSQL_Command_FromPrevTrnsaction(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID)
        {
            //Select the sum of the Stock from the prev transaction.
            if (OA_CostCentreGroupID > 0)
            {
                // The GetTransactionJoin fragment goes inside the parentheses right after the
                // entries table, before the ON clause. IDs are concatenated into the text as
                // integers.
                return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                + GetTransactionJoin() + ")ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID.ToString() + " WHERE ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
            }
            else
            {
                // No space is added before WHERE here, so this text depends on the join fragment
                // ending with whitespace.
                return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin()
                    + "WHERE [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
            }
        }

        /// <summary>
        /// Same filters as AvarageStockSQL_Command_FromPrevTrnsaction, but it sums Stock,
        /// Equivalent and Equivalent2, the three values AvarageCalc divides with.
        /// </summary>
        private string AvarageSQL_Command_FromPrevTrnsaction(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID)
        {
            //Select the sum of the Stock from the prev transaction.
            if (OA_CostCentreGroupID > 0)
            {
                return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Equivalent]) as [Equivalent],SUM([E].[Equivalent2]) as [Equivalent2] FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                + GetTransactionJoin() + ")ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID.ToString() + " WHERE ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
            }
            else
            {
                return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Equivalent]) as [Equivalent],SUM([E].[Equivalent2]) as [Equivalent2] FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin()
                    + "WHERE [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
            }
        }

        /// <summary>
        /// Adds the net debit-minus-credit stock and quantity of the current transaction's rows
        /// before the previous main entry, for the same account and the same cost centre or group,
        /// to the running totals passed in.
        /// </summary>
        private void AvarageStock_ByCurrentTransValues(ref DataTable lDataTable, int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int IndexInEntriesList, ref double Quantity, ref double Stock)
        {
            //*************************************************
            //Query the index of the main entry
            int PrevMainEntry = GetPrevMainEntruIndex(IndexInEntriesList);
            //*************************************************
            if (PrevMainEntry > 0)
            {
                // Nothing is added for the first entry in the list, or when no earlier main entry
                // index above 0 is found.
                if (IndexInEntriesList > 0)
                {
                    // Take(PrevMainEntry) keeps rows 0 to PrevMainEntry-1; with PrevMainEntry 3,
                    // rows 0, 1 and 2 are considered. CopyToDataTable builds a separate table, so
                    // the filtering below works on that copy.
                    DataTable tmp2 = EntriesListView.AsEnumerable().Take(PrevMainEntry).CopyToDataTable();
                    // Rows are filtered by account, and then by cost centre when the group ID is 0
                    // or by group otherwise. The IDs are quoted, and the DataTable expression
                    // engine compares them with the column values.
                    if (tmp2.Rows.Count != 0)
                    {
                        //Get rows to calculate equivalent
                        DataRow[] Rows = tmp2.Select("OA_AccountsID = '" + OA_AccountsID + "'" + (OA_CostCentreGroupID == 0 ? " AND OA_CostCentreID = '" + OA_CostCentreID + "'" : " AND OA_CostCentreGroupID='" + OA_CostCentreGroupID + "'"));
                        //Load rows to data table
                        foreach (DataRow lDataRow1 in Rows)
                        {
                            // Each row adds its own net, rounded to 8 places, and the sum is
                            // rounded once more after the loop. Example: Debit stock 12 and Credit
                            // stock 2 add 10 to Stock.
                            Stock = Stock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Debit stock"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Credit stock"].ToString(), 8), 8);
                            Quantity = Quantity + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Debit quantity"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Credit quantity"].ToString(), 8), 8);
                        }
                        Stock = Math.Round(Stock, 8);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same row selection as AvarageStock_ByCurrentTransValues, but adds the net
        /// stock, Equivalent and Equivalent2 of those rows, so AvarageCalc's result includes
        /// amounts already entered earlier in the current transaction.
        /// </summary>
        private void Avarage_ByCurrentTransValues(ref DataTable lDataTable, int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int IndexInEntriesList, ref double Stock, ref double Equivalent, ref double Equivalent2)
        {
            //*************************************************
            //Query the index of the main entry
            int PrevMainEntry = GetPrevMainEntruIndex(IndexInEntriesList);
            //*************************************************
            if (PrevMainEntry > 0)
            {
                if (IndexInEntriesList > 0)
                {
                    DataTable tmp2 = EntriesListView.AsEnumerable().Take(PrevMainEntry).CopyToDataTable();
                    if (tmp2.Rows.Count != 0)
                    {
                        //Get rows to calculate equivalent
                        DataRow[] Rows = tmp2.Select("OA_AccountsID = '" + OA_AccountsID + "'" + (OA_CostCentreGroupID == 0 ? " AND OA_CostCentreID = '" + OA_CostCentreID + "'" : " AND OA_CostCentreGroupID='" + OA_CostCentreGroupID + "'"));
                        //Load rows to data table
                        foreach (DataRow lDataRow1 in Rows)
                        {
                            // Each debit-minus-credit pair is rounded to 8 places before it is
                            // added, and the three totals are rounded again after the loop.
                            Stock = Stock + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Debit stock"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Credit stock"].ToString(), 8), 8);
                            Equivalent = Equivalent + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Debit Equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Credit Equivalent"].ToString(), 8), 8);
                            Equivalent2 = Equivalent2 + Math.Round(MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Debit Equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(lDataRow1["Credit Equivalent2"].ToString(), 8), 8);
                        }
                        Stock = Math.Round(Stock, 8);
                        Equivalent = Math.Round(Equivalent, 8);
                        Equivalent2 = Math.Round(Equivalent2, 8);
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Get the Amount and Equivalent and Equivalent2 based on Account write off Method. When no result, should be returned true with Amounts 0. 
        /// </summary>
        /// <returns>If succeded return true</returns>
        public bool GetFIFO_LIFO(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int OA_EntriesID, int IndexInEntriesList, double Stock, AccountWriteOffMethodENUM Method, ref double Equivalent,
            ref double Equivalent2, ref bool CalculateSucceed, ref DataTable Invoises, ref DataTable Expenses, bool FillAdditionalFields = false)
        {

            // Account and cost centre IDs must be nonzero. Each zero logs its own error code and
            // returns false before any query is built.
            if (OA_AccountsID == 0)
            {
                ActiveDatabase.ErrorAdd(51110, "", "OA_AccountsID=0", TransactionMessage() ?? "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetFIFO_LIFO", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (OA_CostCentreID == 0)
            {
                ActiveDatabase.ErrorAdd(51030, "", "OA_CostCentreID=0" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetFIFO_LIFO", "DORVOTRO_Accounting", 0);
                return false;
            }
            //*************************************************
            string FIFO_SQLCommand_InvoicesFromPrevTrnsaction = FIFO_SQLCommand_InvoicesFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, FillAdditionalFields);
            string FIFO_SQLCommand_ExpensesFromPrevTrnsaction = FIFO_SQLCommand_ExpensesFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, FillAdditionalFields);
            // The write-off query is the only one that takes Method, and it is built without
            // FillAdditionalFields; the other three queries take FillAdditionalFields.
            string FIFO_SQLCommand_WriteOfFromPrevTrnsaction = FIFO_SQLCommand_WriteOfFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, Method, false, false);
            string FIFO_SQLCommand_ReverceIncomeFromPrevTrnsaction = FIFO_SQLCommand_ReverceIncomeFromPrevTrnsactionString(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, FillAdditionalFields);
            // Set true here; only CalculateFIFO or CalculateLIFO can turn it false.
            CalculateSucceed = true;
            //*************************************************
            DORVOTRO_Tools.SaveDataToDatabasestruct[] DataToDatabaseBuffer = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            DataTable[] DatabaseDataBufferTable = new DataTable[4];

            // All four queries go through one ReadDataFromDatabase call, which fills
            // DatabaseDataBufferTable in the same slot order: 0 invoices, 1 expenses, 2
            // write-offs, 3 reverse income.
            DataToDatabaseBuffer[0].SQL_SELECT_String = FIFO_SQLCommand_InvoicesFromPrevTrnsaction;
            DataToDatabaseBuffer[1].SQL_SELECT_String = FIFO_SQLCommand_ExpensesFromPrevTrnsaction;
            DataToDatabaseBuffer[2].SQL_SELECT_String = FIFO_SQLCommand_WriteOfFromPrevTrnsaction;
            DataToDatabaseBuffer[3].SQL_SELECT_String = FIFO_SQLCommand_ReverceIncomeFromPrevTrnsaction;
            // A failed read is logged under the name FIFO_Calc and returns false before any table
            // is processed.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, DataToDatabaseBuffer, DatabaseDataBufferTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription + TransactionMessage(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "FIFO_Calc", "DORVOTRO_Accounting", 0);
                return false;
            }

            // GetReverseIncome gets the invoice table by reference along with the reverse-income
            // rows. It runs before sorting, so the sort also covers whatever it leaves in that
            // table.
            GetReverseIncome(ref DatabaseDataBufferTable[0], DatabaseDataBufferTable[3], FillAdditionalFields);
            // Only the invoice and write-off tables are sorted, and expenses keep query order. For
            // FIFO the write-off table stays as read, since CalculateFIFO uses only its first
            // cell.
            SortTables(ref DatabaseDataBufferTable[0], ref DatabaseDataBufferTable[2], Method);
            // Each table gets the current transaction's entries after sorting, so those entries
            // keep the position these calls give them.
            FIFO_InvoicesFromCurrentTransaction(ref DatabaseDataBufferTable[0], OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, FillAdditionalFields);
            FIFO_ExpensesFromCurrentTransaction(ref DatabaseDataBufferTable[1], OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList);
            FIFO_WriteOfFromCurrentTransaction(ref DatabaseDataBufferTable[2], OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, IndexInEntriesList, Method, false);
            if (FillAdditionalFields)
            {
                // This adds the invoice column set after the current-transaction step, so every
                // row present at that point gets its extra fields filled.
                AddAdditionalFields(ref DatabaseDataBufferTable[0]);
            }
            //*************************************************
            if (Method == AccountWriteOffMethodENUM.FIFO)
            {
                // Equivalent and Equivalent2 are not reset beforehand, so the calculation adds
                // onto whatever the caller passed in.
                CalculateFIFO(ref DatabaseDataBufferTable[0], DatabaseDataBufferTable[1], DatabaseDataBufferTable[2], Stock, ref Equivalent, ref Equivalent2, ref CalculateSucceed,
                                                                                                                    OA_EntriesID, IndexInEntriesList, FillAdditionalFields);
            }
            else if (Method == AccountWriteOffMethodENUM.LIFO)
            {
                CalculateLIFO(ref DatabaseDataBufferTable[0], DatabaseDataBufferTable[1], DatabaseDataBufferTable[2], Stock, ref Equivalent, ref Equivalent2, ref CalculateSucceed,
                                                                                                                    OA_EntriesID, IndexInEntriesList, FillAdditionalFields);
            }
            else
            {
                // Any other method is rejected only after all four tables have been read.
                ActiveDatabase.ErrorAdd(51066, "", "FIFO/LIFO datatable can construct for item related active account, with FIFO or LIFO writeoff method.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetFIFO_LIFO", "DORVOTRO_Accounting", 0);
                return false;
            }
            Equivalent = Math.Round(Equivalent, 8);
            Equivalent2 = Math.Round(Equivalent2, 8);
            // Detailed tables are handed back only on request, and only into non-null references;
            // otherwise the caller's tables are left as they were.
            if (FillAdditionalFields)
            {
                if (Invoises != null)
                {
                    Invoises = DatabaseDataBufferTable[0];
                }
                if (Expenses != null)
                {
                    Expenses = DatabaseDataBufferTable[1];
                }
            }
            // Returns true even when CalculateSucceed came back false, so callers need to check
            // both.
            return true;
        }
        /// <summary>
        /// Adds empty double columns and fills them row by row, through FillInvoiceAdditionalFields
        /// or, when GetInfoForReturnTheGoods is true, through FillWriteOffAdditionalFields. Both
        /// sets share the unit price, TransactionQuantity and CalculatedCost columns. Adding a
        /// column name that already exists throws DuplicateNameException, so each table can take
        /// this call only once.
        /// </summary>
        private void AddAdditionalFields(ref DataTable Invoices, bool GetInfoForReturnTheGoods = false)
        {
            if (!GetInfoForReturnTheGoods)
            {
                Invoices.Columns.Add("InvoiceAmount", typeof(double));
                Invoices.Columns.Add("InvoiceUnitPrice", typeof(double));
                Invoices.Columns.Add("InvoiceAmount2", typeof(double));
                Invoices.Columns.Add("InvoiceUnitPrice2", typeof(double));
                Invoices.Columns.Add("ActualUnitPrice", typeof(double));
                Invoices.Columns.Add("ActualUnitPrice2", typeof(double));
                Invoices.Columns.Add("TransactionQuantity", typeof(double));
                Invoices.Columns.Add("CalculatedCost", typeof(double));
                Invoices.Columns.Add("CalculatedCost2", typeof(double));
                // The row is copied into a local so that it can be passed by ref.
                for (int i = 0; i < Invoices.Rows.Count; i++)
                {
                    DataRow row = Invoices.Rows[i];
                    FillInvoiceAdditionalFields(ref row);
                }
            }
            else
            {
                Invoices.Columns.Add("WriteOffAmount", typeof(double));
                Invoices.Columns.Add("WriteOffUnitPrice", typeof(double));
                Invoices.Columns.Add("WriteOffAmount2", typeof(double));
                Invoices.Columns.Add("WriteOffUnitPrice2", typeof(double));
                Invoices.Columns.Add("ActualUnitPrice", typeof(double));
                Invoices.Columns.Add("ActualUnitPrice2", typeof(double));
                Invoices.Columns.Add("TransactionQuantity", typeof(double));
                Invoices.Columns.Add("CalculatedCost", typeof(double));
                Invoices.Columns.Add("CalculatedCost2", typeof(double));
                for (int i = 0; i < Invoices.Rows.Count; i++)
                {
                    DataRow row = Invoices.Rows[i];
                    FillWriteOffAdditionalFields(ref row);
                }
            }
        }

        /// <summary>
        /// Orders invoices by TransactionDate, then OA_TransactionsID, ascending: FIFO reads oldest
        /// first and LIFO walks back from the newest. ToTable builds new tables, which is why both
        /// parameters are ref. Write-offs are sorted by date only for LIFO, where each one is
        /// matched against invoices dated before it.
        /// </summary>
        private void SortTables(ref DataTable Invoices, ref DataTable WriteOf, AccountWriteOffMethodENUM Metod)
        {
            Invoices.DefaultView.Sort = "TransactionDate,OA_TransactionsID";
            Invoices = Invoices.DefaultView.ToTable();
            if (Metod == AccountWriteOffMethodENUM.LIFO)
            {
                WriteOf.DefaultView.Sort = "TransactionDate";
                WriteOf = WriteOf.DefaultView.ToTable();
            }
        }

        //***********************************************************

        /// <summary>
        /// Valuate the WriteOff entries with FIFO valuation method
        /// </summary>
        /// <param name="WriteOf">WriteOf table to calculate</param>
        /// <param name="StockValue">Value for WriteOff quantity</param>
        private void CalculateFIFO(ref DataTable Invoices, DataTable Expences, DataTable WriteOf, double StockValue,
                                                ref double Equivalent, ref double Equivalent2, ref bool CalculateSucceed, int OA_EntriesID, int IndexInEntriesList, bool FillAdditionalFields = false)
        {
            //*********************************************
            if (Invoices.Rows.Count == 0)
            {
                // With no invoices there is nothing to value: the outputs and CalculateSucceed
                // stay as they were, and stored allocations are not removed.
                return;
            }
            // The first cell of the first write-off row is read as the quantity already written
            // off. It is negated into a positive amount to be drawn from the oldest invoices
            // before StockValue is priced.
            double FIFO_Writeof = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(WriteOf.Rows[0][0].ToString(), 8) * (-1), 8);
            //*********************************************
            if (!FillAdditionalFields)
            {
                // Runs only when saving; detail mode fills the invoice rows instead and leaves
                // stored allocations alone.
                RemoveSavedFIFOLIFO(OA_EntriesID, IndexInEntriesList);
            }
            double CalculatedStock = 0, FIFO_Amount = 0, FIFO_Amount2 = 0;
            //**********************************************
            for (int i = 0; i < Invoices.Rows.Count; i++)
            {
                DataRow row = Invoices.Rows[i];
                // Expenses are loaded for every invoice row, including rows used up by earlier
                // write-offs, because the loop never stops early.
                GetExpenses(ref row, Expences, FillAdditionalFields);
                //Subract the Write off amount from the stocks of the prev transactions. FIFO
                if (FIFO_Writeof > 0)
                {
                    // A row with less stock than the remaining write-off is emptied and skipped
                    // for valuation. Otherwise the remainder comes out of that row, and the rest
                    // of its stock can be valued. Example: a write-off of 4 against a row of 10
                    // leaves 6.
                    if (MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) < FIFO_Writeof)
                    {
                        FIFO_Writeof = FIFO_Writeof - MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8);
                        FIFO_Writeof = Math.Round(FIFO_Writeof, 8);
                        row["Stock"] = 0;
                        continue;
                    }
                    else
                    {
                        row["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) - FIFO_Writeof, 8);
                        FIFO_Writeof = 0;
                    }
                }
                //More products sold, than the active account has.
                if (FIFO_Writeof > 0)
                {
                    CalculateSucceed = false;
                    Equivalent = 0;
                    Equivalent2 = 0;
                }
                //Subract the Write off amount from the stocks of the prev transactions. FIFO
                if (StockValue > 0 && MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) > 0)
                {
                    // Takes the smaller of StockValue and the row's stock as CalculatedStock.
                    // Example: StockValue 8 against a row of 6 takes 6 and leaves 2 for the next
                    // row.
                    if (StockValue >= MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8))
                    {
                        CalculatedStock = MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8);
                        StockValue = Math.Round(StockValue - CalculatedStock, 8);
                    }
                    else
                    {
                        CalculatedStock = StockValue;
                        StockValue = 0;
                    }
                    // Values the take at the row's unit cost, ActualAmount / InvoiceQuantity,
                    // times CalculatedStock. Example: 100 for 10 with 6 taken gives 60; a next row
                    // of 150 for 10 with the remaining 2 gives 30, so Equivalent gains 90.
                    FIFO_Amount = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(row["InvoiceQuantity"].ToString(), 8) * CalculatedStock, 8);
                    FIFO_Amount2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(row["InvoiceQuantity"].ToString(), 8) * CalculatedStock, 8);
                    Equivalent = Equivalent + FIFO_Amount;
                    Equivalent2 = Equivalent2 + FIFO_Amount2;
                    // Detail mode writes the take into the row's extra columns; otherwise each
                    // take is stored with its two amounts against OA_EntriesID and
                    // IndexInEntriesList.
                    if (FillAdditionalFields)
                    {
                        FillCalculatedValues(ref row, CalculatedStock);
                    }
                    else
                    {
                        SaveFIFOLIFO(ref row, OA_EntriesID, IndexInEntriesList, CalculatedStock, FIFO_Amount, FIFO_Amount2);
                    }
                }
            }
            //More products sold, than the active account has.
            if (StockValue > 0)
            {
                // Leftover StockValue means the invoices could not cover the quantity, so success
                // is cleared and both totals are zeroed.
                CalculateSucceed = false;
                Equivalent = 0;
                Equivalent2 = 0;
            }
        }


        /// <summary>
        /// Valuate the WriteOff entries with LIFO valuation method
        /// </summary>
        /// <param name="WriteOf">WriteOf table to calculate</param>
        /// <param name="StockValue">Value for WriteOff quantity</param>
        private void CalculateLIFO(ref DataTable Invoices, DataTable Expences, DataTable WriteOf, double StockValue, ref double Equivalent, ref double Equivalent2, ref bool CalculateSucceed,
                                                                                                                                int OA_EntriesID, int IndexInEntriesList, bool FillAdditionalFields = false)
        {
            //*********************************************
            if (Invoices.Rows.Count == 0)
            {
                // With no invoices the outputs stay unchanged and stored allocations are not
                // removed.
                return;
            }
            if (!FillAdditionalFields)
            {
                RemoveSavedFIFOLIFO(OA_EntriesID, IndexInEntriesList);
            }
            //*********************************************
            double FIFO_Writeof = 0.0;
            //Calculate Expences 
            if (Expences.Rows.Count > 0)
            {
                // Expenses are attached to every invoice row up front, because the valuation loop
                // below may stop before it reaches the older rows.
                for (int i = 0; i < Invoices.Rows.Count; i++)
                {
                    DataRow row = Invoices.Rows[i];
                    GetExpenses(ref row, Expences, FillAdditionalFields);
                }
            }
            for (int i = 0; i < WriteOf.Rows.Count; i++)
            {
                // Each write-off row supplies its date and entry ID for the eligibility test
                // below; DateTime.Parse reads the date column's text in the current culture.
                DateTime TrDateTimeWt = DateTime.Parse(WriteOf.Rows[i]["TransactionDate"].ToString());
                Int32 EntryIDwt = MyDORVOTRO_Tools.GetIntValue(WriteOf.Rows[i]["OA_EntriesID"].ToString());
                // Stock is negated, so a row stored with negative Stock yields a positive quantity
                // to draw; a zero or negative result takes nothing.
                FIFO_Writeof = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(WriteOf.Rows[i]["Stock"].ToString(), 8) * (-1), 8);
                // Subtraction from stock from last row
                for (int iii = Invoices.Rows.Count - 1; iii >= 0; iii--)
                {
                    DataRow row = Invoices.Rows[iii];
                    // Empty rows are passed over. The loop runs from the newest invoice back, so
                    // later stock is used up first.
                    if (MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) > 0)
                    {
                        int TimeCompare = DateTime.Compare(DateTime.Parse(row["TransactionDate"].ToString()), TrDateTimeWt);
                        // Only rows dated before the write-off may supply it. On the same date,
                        // the invoice needs a smaller positive entry ID than the write-off, or the
                        // write-off must have entry ID 0, which lets any same-date invoice
                        // qualify.
                        if (TimeCompare < 0 || (TimeCompare == 0 && EntryIDwt > 0 && MyDORVOTRO_Tools.GetIntValue(row["OA_EntriesID"].ToString()) > 0 && MyDORVOTRO_Tools.GetIntValue(row["OA_EntriesID"].ToString()) < EntryIDwt) ||
                                                                                                                    (TimeCompare == 0 && EntryIDwt == 0))
                        {
                            // The first eligible row reached with nothing left to draw ends the
                            // search for this write-off.
                            if (FIFO_Writeof > 0)
                            {
                                // Example: invoices of 10 (Jan 1) and 5 (Jan 5) with a write-off
                                // of 7 dated Jan 6. Jan 5 drops to 0 with 2 left, and then Jan 1
                                // drops to 8.
                                if (MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) < FIFO_Writeof)
                                {
                                    FIFO_Writeof = FIFO_Writeof - MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8);
                                    FIFO_Writeof = Math.Round(FIFO_Writeof, 8);
                                    row["Stock"] = 0;
                                    // Moves on to the next older row with the reduced remainder.
                                    continue;
                                }
                                else
                                {
                                    row["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) - FIFO_Writeof, 8);
                                    FIFO_Writeof = 0;
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                // More products sold, than the active account has.
                if (FIFO_Writeof > 0)
                {
                    // An earlier write-off that cannot be covered fails the whole valuation at
                    // once: success is cleared, the totals are zeroed, and StockValue is never
                    // priced.
                    CalculateSucceed = false;
                    Equivalent = 0;
                    Equivalent2 = 0;
                    return;
                }
            }
            //*********************************************
            double CalculatedStock = 0, FIFO_Amount = 0, FIFO_Amount2 = 0;
            // Valuation from the last row
            for (int i = Invoices.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = Invoices.Rows[i];
                //Subract the Write off amount from the stocks of the prev transactions. LIFO
                if (MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8) > 0 && StockValue > 0)
                {
                    // Remaining stock is priced from the newest row back. Example: after the
                    // write-off above, the rows hold 0 (Jan 5) and 8 (Jan 1), so a StockValue of 3
                    // takes 3 from Jan 1.
                    if (StockValue >= MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8))
                    {
                        CalculatedStock = MyDORVOTRO_Tools.GetDoubleValue(row["Stock"].ToString(), 8);
                        StockValue = Math.Round(StockValue - CalculatedStock, 8);
                    }
                    else
                    {
                        CalculatedStock = StockValue;
                        StockValue = 0;
                    }
                    // Uses the same unit-cost formula as CalculateFIFO. InvoiceQuantity is the
                    // row's original quantity, not its remaining stock.
                    FIFO_Amount = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(row["InvoiceQuantity"].ToString(), 8) * CalculatedStock, 8);
                    FIFO_Amount2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(row["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(row["InvoiceQuantity"].ToString(), 8) * CalculatedStock, 8);
                    Equivalent = Equivalent + FIFO_Amount;
                    Equivalent2 = Equivalent2 + FIFO_Amount2;
                    if (FillAdditionalFields)
                    {
                        FillCalculatedValues(ref row, CalculatedStock);
                    }
                    else
                    {
                        SaveFIFOLIFO(ref row, OA_EntriesID, IndexInEntriesList, CalculatedStock, FIFO_Amount, FIFO_Amount2);
                    }
                    // Returns as soon as the quantity is covered, which skips the shortage check
                    // below.
                    if (StockValue == 0)
                    {
                        return;
                    }
                }
            }
            // More products sold, than the active account has. 
            if (StockValue > 0)
            {
                // Reached with StockValue still above 0 only after every row has been walked
                // without covering it.
                CalculateSucceed = false;
                Equivalent = 0;
                Equivalent2 = 0;
            }
        }
        //***********************************************************

    }
}

/*
 * Prepares a transaction's entries for saving and builds the batch of SQL statements that runs
 * after an update. CalculareNewDebitOrCredit balances a main entry against the entries below it.
 * The Check methods validate stock and cost-centre input and log numbered errors.
 * PostUpdateActionStageII collects UPDATE and DELETE statements into a one-column DataTable,
 * through SetCMITR (main-entry grouping, internal turnover, related entries) and SetFIFOLIFO
 * (FIFO/LIFO entry ids), then runs them in the active transaction. SetCMITR and
 * UpdateOA_EntriesTable share the group fields that ClearMainEntryProps resets. The stock path
 * picks a debit-income or write-off calculation from the stock sign and the amount calculation
 * type.
 */
#region Using direktives
using System.Data;
using System.Windows;
using System;
using GalmeBex;
using System.IO;
using System.Reflection;
#endregion

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        #region Private methods
        /// <summary>
        /// Scans EntriesListView from the last row upward, summing every non-deleted,
        /// balance-affecting row until it meets the bottom-most main entry. It then writes the
        /// difference into CurrentRow and stops. The result lands on the opposite side: a main
        /// entry with Debit amount 100 and rows below summing debit 30 and credit 20 gives a credit
        /// of 100 - 20 - 30 = 50. If no main entry exists, CurrentRow is left unchanged.
        /// </summary>
        private void CalculareNewDebitOrCredit(DataRow CurrentRow)
        {
            // Each sum holds only rows below the main entry, because the loop runs bottom-up and
            // breaks at the first main entry it finds. Debit and credit totals are both
            // subtracted, so the split between them does not change the result.
            Double SumCashAmount = 0;
            Double SumCreditAmount = 0;
            Double SumEntryEquivalent = 0;
            Double SumCreditEntryEquivalent = 0;
            Double SumEntryEquivalent2 = 0;
            Double SumCreditEntryEquivalent2 = 0;

            // Results for the main entry; all six are reset to 0 when the main entry is reached,
            // so any of them left at 0 means "do not write".
            Double lNewEntryCredit;
            Double lNewEntryDebit;
            Double lNewEntryEquivalent;
            Double lNewCreditEntryEquivalent;
            Double lNewEntryEquivalent2;
            Double lNewCreditEntryEquivalent2;

            for (int CurrentRowInGrid = (EntriesListView.Rows.Count - 1); CurrentRowInGrid >= 0; CurrentRowInGrid--)
            {
                // Fields of a Deleted DataRow cannot be read, so such rows are skipped before any
                // column access.
                if (EntriesListView.Rows[CurrentRowInGrid].RowState != DataRowState.Deleted)
                {
                    if (MyDORVOTRO_Tools.GetBooleanValue(EntriesListView.Rows[CurrentRowInGrid]["Main entry"].ToString()) == true)
                    {
                        lNewEntryCredit = 0;
                        lNewEntryDebit = 0;
                        lNewEntryEquivalent = 0;
                        lNewCreditEntryEquivalent = 0;
                        lNewEntryEquivalent2 = 0;
                        lNewCreditEntryEquivalent2 = 0;
                        // Debit is tested first, so a row carrying both sides is balanced on its
                        // debit value only. A debit on the main entry produces a new credit value,
                        // and a credit produces a new debit value.
                        if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit amount"].ToString(), 8) != 0)
                        {
                            lNewEntryCredit = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit amount"].ToString(), 8) - SumCreditAmount - SumCashAmount, 8);
                        }
                        else if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit amount"].ToString(), 8) != 0)
                        {
                            lNewEntryDebit = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit amount"].ToString(), 8) - SumCashAmount - SumCreditAmount, 8);
                        }
                        // Same side swap for the equivalents: a Debit equivalent on the main entry
                        // fills lNewCreditEntryEquivalent, and a Credit equivalent fills
                        // lNewEntryEquivalent.
                        if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent"].ToString(), 8) != 0)
                        {
                            lNewCreditEntryEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent"].ToString(), 8) - SumCreditEntryEquivalent - SumEntryEquivalent, 8);
                        }
                        else if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent"].ToString(), 8) != 0)
                        {
                            lNewEntryEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent"].ToString(), 8) - SumEntryEquivalent - SumCreditEntryEquivalent, 8);
                        }
                        if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent2"].ToString(), 8) != 0)
                        {
                            lNewCreditEntryEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent2"].ToString(), 8) - SumCreditEntryEquivalent2 - SumEntryEquivalent2, 8);
                        }
                        else if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent2"].ToString(), 8) != 0)
                        {
                            lNewEntryEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent2"].ToString(), 8) - SumEntryEquivalent2 - SumCreditEntryEquivalent2, 8);
                        }
                        // With a single-currency licence, amounts and both equivalents are written
                        // directly. Debit is preferred within each pair, and a zero result leaves
                        // that CurrentRow column as it was.
                        if (ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency)
                        {
                            if (lNewEntryDebit != 0)
                            {
                                CurrentRow["Debit amount"] = lNewEntryDebit;
                            }
                            else if (lNewEntryCredit != 0)
                            {
                                CurrentRow["Credit amount"] = lNewEntryCredit;
                            }
                            if (lNewEntryEquivalent != 0)
                            {
                                CurrentRow["Debit equivalent"] = lNewEntryEquivalent;
                            }
                            else if (lNewCreditEntryEquivalent != 0)
                            {
                                CurrentRow["Credit equivalent"] = lNewCreditEntryEquivalent;
                            }
                            if (lNewEntryEquivalent2 != 0)
                            {
                                CurrentRow["Debit equivalent2"] = lNewEntryEquivalent2;
                            }
                            else if (lNewCreditEntryEquivalent2 != 0)
                            {
                                CurrentRow["Credit equivalent2"] = lNewCreditEntryEquivalent2;
                            }
                        }
                        else
                        {
                            // Otherwise the amounts are not written from lNewEntryDebit/Credit.
                            // They are derived from the first equivalent divided by Rate: an
                            // equivalent of 200 at Rate 4 gives an amount of 50. With Rate 0 only
                            // the equivalent is stored.
                            if (lNewEntryEquivalent != 0)
                            {
                                CurrentRow["Debit equivalent"] = lNewEntryEquivalent;
                                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString(), 8) != 0)
                                {
                                    CurrentRow["Debit amount"] = lNewEntryEquivalent / MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString(), 8);
                                }
                            }
                            else if (lNewCreditEntryEquivalent != 0)
                            {
                                CurrentRow["Credit equivalent"] = lNewCreditEntryEquivalent;
                                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString(), 8) != 0)
                                {
                                    CurrentRow["Credit amount"] = lNewCreditEntryEquivalent / MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString(), 8);
                                }
                            }
                            // Adds both amount sides after the updates above, so whichever side
                            // holds the amount becomes the divisor for Rate2. For example, amount
                            // 50 with equivalent2 100 gives Rate2 = 2.
                            Double lEntryAmountDebit;
                            lEntryAmountDebit = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString(), 8), 8);
                            if (lNewEntryEquivalent2 != 0)
                            {
                                CurrentRow["Debit equivalent2"] = lNewEntryEquivalent2;
                                if (lEntryAmountDebit != 0)
                                {
                                    CurrentRow["Rate2"] = lNewEntryEquivalent2 / lEntryAmountDebit;
                                }
                            }
                            else if (lNewCreditEntryEquivalent2 != 0)
                            {
                                CurrentRow["Credit equivalent2"] = lNewCreditEntryEquivalent2;
                                if (lEntryAmountDebit != 0)
                                {
                                    CurrentRow["Rate2"] = lNewCreditEntryEquivalent2 / lEntryAmountDebit;
                                }
                            }
                        }
                        // Only one main entry is processed per call; rows above it are never read.
                        break;
                    }
                    else
                    {
                        // Rows on nonbalance accounts are left out of the sums, so they do not
                        // affect the main entry's balancing value.
                        if (!MyDORVOTRO_Tools.GetBooleanValue(EntriesListView.Rows[CurrentRowInGrid]["Account nonbalance"].ToString()))
                        {
                            SumCashAmount = Math.Round(SumCashAmount + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit amount"].ToString(), 8), 8);
                            SumCreditAmount = Math.Round(SumCreditAmount + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit amount"].ToString(), 8), 8);
                            SumEntryEquivalent = Math.Round(SumEntryEquivalent + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent"].ToString(), 8), 8);
                            SumCreditEntryEquivalent = Math.Round(SumCreditEntryEquivalent + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent"].ToString(), 8), 8);
                            SumEntryEquivalent2 = Math.Round(SumEntryEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Debit equivalent2"].ToString(), 8), 8);
                            SumCreditEntryEquivalent2 = Math.Round(SumCreditEntryEquivalent2 + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[CurrentRowInGrid]["Credit equivalent2"].ToString(), 8), 8);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true at once when NewValue is exactly "0" or empty, since there is nothing to
        /// validate. Otherwise the row's Account type must be Active, or error 51049 is logged. The
        /// row must also carry an item (OA_ItemsID &gt; 0), or error 51027 naming fieldName and the
        /// account is logged. Both errors return false.
        /// </summary>
        private bool CheckStockAccont(string NewValue, DataRow CurrentRow, string fieldName)
        {
            if ((NewValue == "0") || (NewValue == ""))
                return true;
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["Account type"].ToString()) != (int)AccountTypeENUM.Active)
            {
                ActiveDatabase.ErrorAdd(51049, "", "<T>Stock maintenance disable for passive type accounts.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAccont", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) <= 0)
            {
                // Reached only when NewValue was not exactly "0" or "" but becomes so after
                // trimming, e.g. " 0". The result is false with no error logged.
                if ((NewValue.Trim() == "0") || (NewValue.Trim() == ""))
                    return false;
                ActiveDatabase.ErrorAdd(51027, "", "[" + fieldName + "] <T>Account</T> [" + CurrentRow["Account"].ToString() + "] <T>is not a item maintanance!</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAccont", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Applies the same exact "0"/"" short-circuit as CheckStockAccont. It then requires a
        /// non-zero OA_CostCentreID and logs error 51030 under CallerName when it is missing, so
        /// the error shows which validation asked for it.
        /// </summary>
        private bool CheckCostCentre(string NewValue, DataRow CurrentRow, string CallerName)
        {
            if ((NewValue == "0") || (NewValue == ""))
                return true;
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString()) == 0)
            {
                ActiveDatabase.ErrorAdd(51030, "", "<T>Stock maintenance requires cost centre.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, CallerName, "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// On delete, removes every link row in which this transaction appears on either side of
        /// the link. On other actions, it points TransactionLinks at the ID field of the first row
        /// of DataTable_ and returns its Update result. That path expects DataTable_ to hold at
        /// least one row.
        /// </summary>
        private bool PostUpdateActionStageIII(ActionTypeENUM pUpdateAction)
        {
            if (pUpdateAction == ActionTypeENUM.ActionType_Delete)
            {
                MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID.ToString() + " OR [OA_TransactionsID]=" + _ID.ToString(),
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
            else
            {
                TransactionLinks.ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                if (!TransactionLinks.Update()) return false;
            }
            return true;
        }
        /// <summary>
        /// Does nothing and reports success while _TransactionDelay is set. Otherwise it gathers
        /// all post-update statements first and hands them to the database in one
        /// ReadDataFromDatabase call, using the open connection and transaction objects for both
        /// the compact and the full connection.
        /// </summary>
        private bool PostUpdateActionStageII(ActionTypeENUM pUpdateAction)
        {
            if (_TransactionDelay == true)
                return true;
            DataTable lSQLCommands = new DataTable();
            lSQLCommands.Columns.Add("SQLCommand", typeof(string));
            // On update, the three derived columns of all the transaction's entries are cleared.
            // This statement is added before the ones from SetCMITR, which set the columns again
            // for the current grouping.
            if (pUpdateAction == ActionTypeENUM.ActionType_Update)
            {
                lSQLCommands.Rows.Add(new object[] {
                    "UPDATE [OA_Entries] SET " + 
                    "[MainEntryID]=NULL," +
                    "[InternalTurnOver]=0," +
                    "[TransferWithinCostCentreGroup]=0 "+ 
                    "WHERE [OA_TransactionsID]=" + _ID });
            }
            // A grouping failure returns before any statement is sent. SetFIFOLIFO has no failure
            // result.
            if (!SetCMITR(ref lSQLCommands))
                return false;
            SetFIFOLIFO(ref lSQLCommands);
            DORVOTRO_Tools.SaveDataToDatabasestruct[] lInputs;
            DataTable[] lClosedDataTables;
            // Each command string becomes the SQL_SELECT_String of one input struct; one result
            // slot per statement is allocated alongside.
            lInputs = new DORVOTRO_Tools.SaveDataToDatabasestruct[lSQLCommands.Rows.Count];
            lClosedDataTables = new DataTable[lSQLCommands.Rows.Count];
            for (int i = 0; i < lSQLCommands.Rows.Count;i++)
            {
                lInputs[i].SQL_SELECT_String = lSQLCommands.Rows[i][0].ToString();
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, lInputs, lClosedDataTables, ActiveDatabase.DBCeConnection,
                        ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // Logs the tool's error number, description and failing command, together with the
                // transaction message, then returns false to the caller.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription + TransactionMessage(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PostUpdateActionStageII", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// For each FIFO/LIFO row, SequenceNumber is treated as a 1-based grid position. A position
        /// from 1 to the grid's row count produces an UPDATE copying OA_EntriesID from grid row
        /// SequenceNumber - 1 (SequenceNumber 3 reads row index 2). Any other value, including 0,
        /// produces a DELETE of that FIFO/LIFO row.
        /// </summary>
        private void SetFIFOLIFO(ref DataTable SQLCommands)
        {
            if (FIFOLIFODataTable.Rows.Count == 0)
                return;
            foreach (DataRow lCurrentRow in FIFOLIFODataTable.Rows)
            {
                int lCurrentRowIndex = MyDORVOTRO_Tools.GetIntValue(lCurrentRow["SequenceNumber"].ToString());
                if ((lCurrentRowIndex > 0) && (lCurrentRowIndex <= EntriesListView.Rows.Count))
                {
                    string lWhere = "";
                    // The invoice entry is only filled from the grid when no OA_EntriesID is
                    // stored yet and InvoiceSequenceNumber is at least 1 and at most the row count.
                    if ((MyDORVOTRO_Tools.GetIntValue(lCurrentRow["InvoiceOA_EntriesID"].ToString()) == 0) &&
                        (MyDORVOTRO_Tools.GetIntValue(lCurrentRow["InvoiceSequenceNumber"].ToString()) > 0) &&
                        (MyDORVOTRO_Tools.GetIntValue(lCurrentRow["InvoiceSequenceNumber"].ToString()) <= EntriesListView.Rows.Count))
                    {
                        // The invoice update matches every FIFO/LIFO row of this transaction with
                        // this InvoiceSequenceNumber, not only the current row.
                        string lInvoiceSequenceNumber = lCurrentRow["InvoiceSequenceNumber"].ToString();
                        SQLCommands.Rows.Add(new object[] {"UPDATE [OA_FIFOLIFO] SET [InvoiceOA_EntriesID]=" +
                            EntriesListView.Rows[MyDORVOTRO_Tools.GetIntValue(lInvoiceSequenceNumber)-1]["OA_EntriesID"] +
                            " WHERE OA_TransactionsID = " + _ID.ToString() +
                            " AND [InvoiceSequenceNumber]=" + lInvoiceSequenceNumber});
                    }
                    SQLCommands.Rows.Add(new object[] {
                        "UPDATE [OA_FIFOLIFO] SET [OA_EntriesID]=" + EntriesListView.Rows[lCurrentRowIndex-1]["OA_EntriesID"] + lWhere +
                        " WHERE OA_TransactionsID = " + _ID.ToString() + " AND [SequenceNumber]=" + lCurrentRowIndex.ToString()});
                }
                else
                {
                    SQLCommands.Rows.Add(new object[] { "DELETE [OA_FIFOLIFO] WHERE OA_TransactionsID = " + _ID.ToString() + " AND [SequenceNumber]=" + lCurrentRowIndex.ToString() });
                }
            }
        }
        /// <summary>
        /// Walks the grid top-down, treating each main entry as the start of a group. The non-main,
        /// balance-affecting rows after it are collected as its members. When the next main entry
        /// appears, the previous group is flushed through UpdateOA_EntriesTable, and a final flush
        /// follows the loop. Rows before the first main entry are flushed with MainEntryID 0. The
        /// method also adds RelatedOA_EntriesID statements.
        /// </summary>
        private bool SetCMITR(ref DataTable SQLCommands)
        {
            DataRow CurrentRow;

            // Clears group state from any earlier call so ids from another save are not carried
            // in.
            ClearMainEntryProps();
            for (int CurrentRowInGridIndex = 0; CurrentRowInGridIndex < EntriesListView.Rows.Count; CurrentRowInGridIndex++)
            {
                CurrentRow = EntriesListView.Rows[CurrentRowInGridIndex];
                // Matches only when the cell's text is exactly "True", as produced by a boolean
                // true value.
                if (CurrentRow["Main entry"].ToString() == "True")
                {
                    // The first row never flushes, because no group can precede it.
                    if ((CurrentRowInGridIndex > 0) && (!UpdateOA_EntriesTable(ref SQLCommands)))
                    {
                        ClearMainEntryProps();
                        return false;
                    }
                    ForUpdateEntriesMainEntryID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_EntriesID"].ToString());
                    ForUpdateEntriesOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString());
                    // Cost-centre data and the two flag lists are seeded only when the main entry
                    // carries an item. The lists start with the main entry's own id, so it is
                    // flagged together with any matching entries.
                    if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) > 0)
                    {
                        OA_CostCentreGroupIDInMain = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreGroupID"].ToString());
                        OA_CostCentreIDInMain = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString());
                        OA_EntriesIDForTransferWithinCostCentreGroup = CurrentRow["OA_EntriesID"].ToString(); //For the rest of the loop this will be added the rest, except the main.
                        OA_EntriesIDForInternalTurnOver = CurrentRow["OA_EntriesID"].ToString(); //For the rest of the loop this will be added the rest, except the main.
                    }
                }
                else
                {
                    if (!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Account nonbalance"].ToString()))
                    {
                        // Builds a comma-separated id list such as "12,15" for the IN clause of
                        // the MainEntryID update.
                        ForUpdateEntriesSaveNonMainEntriesID = ForUpdateEntriesSaveNonMainEntriesID + (ForUpdateEntriesSaveNonMainEntriesID == "" ? "" : ",") + MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_EntriesID"].ToString());
                    }
                    // Marks internal turnover for an item row on the same account as the main
                    // entry. The row also counts as a transfer within the cost centre group when
                    // the main entry has no group (0) and both share the same cost centre.
                    if ((MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) > 0) && (ForUpdateEntriesOA_AccountsID == MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString())))
                    {
                        if ((OA_CostCentreGroupIDInMain == 0) && (OA_CostCentreIDInMain == MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString())))
                        {
                            OA_EntriesIDForTransferWithinCostCentreGroup = OA_EntriesIDForTransferWithinCostCentreGroup + (OA_EntriesIDForTransferWithinCostCentreGroup == "" ? "" : ",") + CurrentRow["OA_EntriesID"].ToString();
                            IsTransferWithinCostCentreGroup = true;
                        }
                        IsInternalTurnOver = true;
                        OA_EntriesIDForInternalTurnOver = OA_EntriesIDForInternalTurnOver + (OA_EntriesIDForInternalTurnOver == "" ? "" : ",") + CurrentRow["OA_EntriesID"].ToString();
                    }
                }
                // Related sequence number is a 1-based grid position: 4 refers to row index 3. A
                // link is written only when it points to a different row inside the grid.
                // RelatedOA_EntriesID gets that row's entry id when both rows use the same
                // account, and NULL otherwise.
                if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["Related sequence number"].ToString()) != 0)
                {
                    int _changedRowInGridIndex = MyDORVOTRO_Tools.GetIntValue(CurrentRow["Related sequence number"].ToString())-1;
                    if((_changedRowInGridIndex != CurrentRowInGridIndex) &&
                        (_changedRowInGridIndex<EntriesListView.Rows.Count))
                    {
                        if (MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[_changedRowInGridIndex]["OA_AccountsID"].ToString()) == MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()))
                            SQLCommands.Rows.Add(new object[] { "UPDATE [OA_Entries] SET [RelatedOA_EntriesID]=" + EntriesListView.Rows[_changedRowInGridIndex]["OA_EntriesID"].ToString() + " WHERE OA_EntriesID=" + CurrentRow["OA_EntriesID"].ToString() });
                        else
                            SQLCommands.Rows.Add(new object[] { "UPDATE [OA_Entries] SET [RelatedOA_EntriesID]=NULL  WHERE OA_EntriesID=" + CurrentRow["OA_EntriesID"].ToString() });
                    }
                }
            }
            // Flushes the last group, which no later main entry would trigger.
            if (!UpdateOA_EntriesTable(ref SQLCommands, true))
            {
                ClearMainEntryProps();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resets every field shared between SetCMITR and UpdateOA_EntriesTable. It runs before
        /// grouping, after each flush and on any failure path.
        /// </summary>
        private void ClearMainEntryProps()
        {
            OA_CostCentreGroupIDInMain = 0;
            OA_CostCentreIDInMain = 0;
            ForUpdateEntriesMainEntryID = 0;
            ForUpdateEntriesOA_AccountsID = 0;
            ForUpdateEntriesSaveNonMainEntriesID = "";
            OA_EntriesIDForTransferWithinCostCentreGroup = "";
            OA_EntriesIDForInternalTurnOver = "";
            IsTransferWithinCostCentreGroup = false;
            IsInternalTurnOver = false;
        }
        /// <summary>
        /// Emits the MainEntryID update for the collected ids, then the flag updates for whichever
        /// flags were raised, and finally clears the group state for the next main entry. The
        /// result is always true.
        /// </summary>
        private bool UpdateOA_EntriesTable(ref DataTable SQLCommands, bool IsLastUpdateCall = false)
        {
            // Replaced with "0" so the IN list is never empty, which would not be valid SQL.
            if (ForUpdateEntriesSaveNonMainEntriesID == "")
            {
                ForUpdateEntriesSaveNonMainEntriesID = "0";
            }
            SQLCommands.Rows.Add(new object[] { "UPDATE [OA_Entries] SET [MainEntryID]=" + ForUpdateEntriesMainEntryID +
                    " WHERE OA_EntriesID IN(" + ForUpdateEntriesSaveNonMainEntriesID + ")" });
            if (IsTransferWithinCostCentreGroup)
            {
                SQLCommands.Rows.Add(new object[] { "UPDATE [OA_Entries] SET [TransferWithinCostCentreGroup]=1 WHERE OA_EntriesID IN(" + OA_EntriesIDForTransferWithinCostCentreGroup + ")" });
            }
            if (IsInternalTurnOver)
            {
                SQLCommands.Rows.Add(new object[] { "UPDATE [OA_Entries] SET [InternalTurnOver]=1 WHERE OA_EntriesID IN(" + OA_EntriesIDForInternalTurnOver + ")" });
            }
            ClearMainEntryProps();
            return true;
        }
        /// <summary>
        /// Builds only a WHERE clause for entries read through ViewOA_Transactions, not a full
        /// SELECT. The start-balance variant takes every transaction dated before DiapazonEndDate.
        /// The normal variant takes the half-open range from DiapazonStartDate (inclusive) to
        /// DiapazonEndDate (exclusive). Dates are formatted by SQLDateTime according to whether the
        /// compact edition is in use.
        /// </summary>
        private string ConstrucesEntriesSELECT(DPCCstruct pDPCCstruct, String Filter_String, Boolean ReadStartBalanceRecord)
        {
            string lFilter_String = "";
            if (ReadStartBalanceRecord)
            {
                lFilter_String = " WHERE [ViewOA_Transactions].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
            }
            else
            {
                lFilter_String = " WHERE [ViewOA_Transactions].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                            " AND [ViewOA_Transactions].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
            }
            if (Filter_String.Trim() != "")
            {
                // A caller filter starting with "WHERE " in any letter case has those six
                // characters removed before AND is added. For example, "where Account=5" becomes "
                // AND Account=5".
                if (Filter_String.ToUpper().StartsWith("WHERE "))
                {
                    lFilter_String = lFilter_String + " AND " + Filter_String.Substring(6);
                }
                else
                {
                    lFilter_String = lFilter_String + " AND " + Filter_String;
                }
            }
            return lFilter_String;
        }
        /// <summary>
        /// Marks the row as reverse when either stock value is negative, then picks one handler per
        /// side. A positive Debit stock goes to debit income, and a positive Credit stock goes to
        /// write-off; on a reverse row these are replaced by a negative Debit stock going to
        /// write-off and a negative Credit stock going to debit income. The handlers' results are
        /// ignored here.
        /// </summary>
        private void CalculateAmountByStockValues(DataRow CurrentRow)
        {
            CurrentRow["Is reverse entry"] = 0;
            if ((MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8) < 0) || (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8) < 0))
            {
                CurrentRow["Is reverse entry"] = 1;
            }
            if ((MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8) > 0) && (!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is reverse entry"].ToString())))
            {
                CalculateDebitIncomeByStockValues(CurrentRow, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8), false);
            }
            if ((MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8) < 0) && (MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is reverse entry"].ToString())))
            {
                RealCalculateWriteOffAmountByStockValues(CurrentRow, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8), true);
            }
            if ((MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8) > 0) && (!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is reverse entry"].ToString())))
            {
                RealCalculateWriteOffAmountByStockValues(CurrentRow, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8), false);
            }
            if ((MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8) < 0) && (MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is reverse entry"].ToString())))
            {
                // The negative credit stock is negated, so Credit stock -5 reaches the income
                // calculation as 5, with the reverse flag set.
                CalculateDebitIncomeByStockValues(CurrentRow, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8) * -1, true);
            }
        }
        /// <summary>
        /// Leaves rows without an item unchanged. Otherwise it acts only for debit calculation on a
        /// normal entry or credit calculation on a reverse entry, with non-zero stock. It gets both
        /// equivalents for the stock from GetAmount_ReturnTheGoods, writes them to one side, zeroes
        /// the other side, fixes the rate, and derives the amount and rates from the row's
        /// currency. It always returns true.
        /// </summary>
        private bool CalculateDebitIncomeByStockValues(DataRow CurrentRow, Double pStockValue, Boolean pIsReverseEntry)
        {
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) == 0)
                return true;

            if (((MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == (int)AmountCalculationTypeENUM.DebitAmountCalculation) && (pIsReverseEntry == false)) ||
                ((MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == (int)AmountCalculationTypeENUM.CreditAmountCalculation) && (pIsReverseEntry == true)))
            {
                if (pStockValue == 0)
                    return true;

                // The row's position in its own table is used by GetAmount_ReturnTheGoods to index
                // EntriesListView, so CurrentRow is expected to belong to that table.
                int lIndexInEntriesList = CurrentRow.Table.Rows.IndexOf(CurrentRow);
                Double lEquivalent = 0;
                Double lEquivalent2 = 0;
                GetAmount_ReturnTheGoods(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString()),
                    MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreGroupID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_EntriesID"].ToString()), lIndexInEntriesList,
                    pStockValue, ref lEquivalent, ref lEquivalent2);
                lEquivalent = Math.Round(lEquivalent, 8);
                lEquivalent2 = Math.Round(lEquivalent2, 8);

                if (!pIsReverseEntry)
                {
                    CurrentRow["Debit equivalent"] = lEquivalent;
                    CurrentRow["Debit equivalent2"] = lEquivalent2;
                    CurrentRow["Credit amount"] = 0;
                    CurrentRow["Credit equivalent"] = 0;
                    CurrentRow["Credit equivalent2"] = 0;
                    CurrentRow["Is rate fixed"] = true;
                    CurrentRow["Rate"] = 0;
                    CurrentRow["Rate2"] = 0;

                    // In the first register currency the amount equals the first equivalent and
                    // Rate is 1. Equivalents 120 and 60 give Debit amount 120 and Rate2 = 60 / 120
                    // = 0.5.
                    if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID.ToString())
                    {
                        CurrentRow["Debit amount"] = lEquivalent;
                        CurrentRow["Rate"] = 1;
                        if (lEquivalent != 0)
                        {
                            CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8) / lEquivalent;
                        }
                    }
                    else if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID2.ToString())
                    {
                        CurrentRow["Debit amount"] = lEquivalent2;
                        if (lEquivalent2 != 0)
                        {
                            CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8) / lEquivalent2;
                        }
                        CurrentRow["Rate2"] = 1;
                    }
                    else
                    {
                        if (lEquivalent != 0)
                        {
                            CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8) / lEquivalent;
                        }
                        if (lEquivalent2 != 0)
                        {
                            CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8) / lEquivalent2;
                        }
                    }
                }
                else if (pIsReverseEntry)
                {
                    // On a reverse entry the returned equivalents are stored negated on the credit
                    // side, so 120 becomes a Credit equivalent of -120.
                    CurrentRow["Credit equivalent"] = Math.Round(lEquivalent * -1, 8);
                    CurrentRow["Credit equivalent2"] = Math.Round(lEquivalent2 * -1, 8);
                    CurrentRow["Debit amount"] = 0;
                    CurrentRow["Debit equivalent"] = 0;
                    CurrentRow["Debit equivalent2"] = 0;
                    CurrentRow["Is rate fixed"] = true;
                    CurrentRow["Rate"] = 0;
                    CurrentRow["Rate2"] = 0;

                    if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID.ToString())
                    {
                        CurrentRow["Credit amount"] = Math.Round(lEquivalent * -1, 8);
                        CurrentRow["Rate"] = 1;
                        if (lEquivalent != 0)
                        {
                            CurrentRow["Rate2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8) / lEquivalent, 8);
                        }
                    }
                    else if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID2.ToString())
                    {
                        CurrentRow["Credit amount"] = lEquivalent2 * -1;
                        if (lEquivalent2 != 0)
                        {
                            CurrentRow["Rate"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8) / lEquivalent2, 8);
                        }
                        CurrentRow["Rate2"] = 1;
                    }
                    else
                    {
                        if (lEquivalent != 0)
                        {
                            CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8) / lEquivalent;
                        }
                        if (lEquivalent2 != 0)
                        {
                            CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8) / lEquivalent2;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Leaves rows without an item unchanged and acts only for credit calculation with non-zero
        /// stock. It takes both equivalents from GetAmount_FIFO_LIFO_AVA and returns false when
        /// that call fails. On a normal entry it writes the credit side, zeroes the debit side,
        /// fixes the rate, and sets the amount and rates by currency in the same way as the
        /// debit-income calculation.
        /// </summary>
        private bool RealCalculateWriteOffAmountByStockValues(DataRow CurrentRow, Double pStockValue, Boolean pIsReverseEntry)
        {
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) == 0)
                return true;
            if ((MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == (int)AmountCalculationTypeENUM.CreditAmountCalculation))
            {
                if (pStockValue == 0)
                    return true;

                int lIndexInEntriesList = CurrentRow.Table.Rows.IndexOf(CurrentRow);
                Double lEquivalent = 0;
                Double lEquivalent2 = 0;
                if (GetAmount_FIFO_LIFO_AVA(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString()),
                        MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreGroupID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_EntriesID"].ToString()), lIndexInEntriesList, pStockValue, ref lEquivalent, ref lEquivalent2))
                {
                    if (!pIsReverseEntry)
                    {
                        // Negative valuations are clamped to zero before storing, so an equivalent
                        // of -3 is written as 0.
                        if (lEquivalent < 0)
                        {
                            lEquivalent = 0;
                        }
                        if (lEquivalent2 < 0)
                        {
                            lEquivalent2 = 0;
                        }
                        CurrentRow["Credit equivalent"] = lEquivalent;
                        CurrentRow["Credit equivalent2"] = lEquivalent2;
                        CurrentRow["Is rate fixed"] = true;
                        CurrentRow["Debit amount"] = 0;
                        CurrentRow["Debit equivalent"] = 0;
                        CurrentRow["Debit equivalent2"] = 0;
                        CurrentRow["Rate"] = 0;
                        CurrentRow["Rate2"] = 0;
                        if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID.ToString())
                        {
                            CurrentRow["Credit amount"] = lEquivalent;
                            CurrentRow["Rate"] = 1;
                            if (lEquivalent != 0)
                            {
                                CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8) / lEquivalent;
                            }
                        }
                        else if (CurrentRow["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID2.ToString())
                        {
                            CurrentRow["Credit amount"] = lEquivalent2;
                            if (lEquivalent2 != 0)
                            {
                                CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8) / lEquivalent2;
                            }
                            CurrentRow["Rate2"] = 1;
                        }
                        else
                        {
                            if (lEquivalent != 0)
                            {
                                CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8) / lEquivalent;
                            }
                            if (lEquivalent2 != 0)
                            {
                                CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8) / lEquivalent2;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the row's stored write-off method from EntriesListView and passes it to
        /// Get_ReturnTheGoods. It supplies fresh scratch tables, starts the last-stock-debit-date
        /// check flag as true, and passes false as the final argument. The results come back only
        /// through the Equivalent and Equivalent2 references.
        /// </summary>
        private void GetAmount_ReturnTheGoods(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, int OA_EntriesID,
            int IndexInEntriesList, Double Stock, ref Double Equivalent, ref Double Equivalent2)
        {
            AccountWriteOffMethodENUM lAccountWriteOffMethod;
            Boolean lCheckLastEntryDateOfStockDebit = true;
            DataTable lTableOfStockBalanceForReturnGoods = new DataTable();
            DataTable lTableOfFIFOLIFOProcessingForReturnGoods = new DataTable();
            // The stored integer is cast straight to AccountWriteOffMethodENUM.
            lAccountWriteOffMethod = (AccountWriteOffMethodENUM)MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[IndexInEntriesList]["Account writeOff method"].ToString());
            Get_ReturnTheGoods(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID, OA_EntriesID, IndexInEntriesList,
                                    Stock, lAccountWriteOffMethod, ref Equivalent, ref Equivalent2, ref lCheckLastEntryDateOfStockDebit, ref lTableOfStockBalanceForReturnGoods,
                                    ref lTableOfFIFOLIFOProcessingForReturnGoods, false);
        }
        #endregion
    }
}

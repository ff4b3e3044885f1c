/*
 * Validates a transaction and its entry rows before saving, and balances each group of entries
 * against the main entry that owns it. CorrectDisbalanceAndCheckProperties walks EntriesListView
 * from the last row to the first. It runs per-row checks, sums the non-main balance entries into
 * shared fields, and hands those sums to DisbalanceAction when it reaches their main entry;
 * ClearVariablesForSUM then resets the sums for the next group. CheckProperties and CheckLimits
 * gate the requested action, SetIDsToEntriesNewRows copies saved IDs back onto the entry rows, and
 * MinusStockDetectonCurrenct turns the rows of two stock error tables into logged errors. Failures
 * are reported through ActiveDatabase.ErrorAdd and signalled to callers by a false return.
 */
using System;
using System.Data;
using System.IO;
using GalmeBex;
using OA_BusinessObject;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Logs one error per row of CurrErroDT (51042) and one per row of LastErroDT (51041). A
        /// LastErroDT row whose account and cost centre pair also appears in CurrErroDT is skipped,
        /// so that pair is reported only once. Both tables need OA_AccountsID, OA_CostCentreID and
        /// Stock columns. Account and cost-centre descriptions for the messages come from one
        /// batched read, made before any error is logged.
        /// </summary>
        private void MinusStockDetectonCurrenct(DataTable CurrErroDT, DataTable LastErroDT)
        {
            DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToDatabasestruct = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            DataTable[] SaveDataToDatabaseRezultDataTableArray = new DataTable[2];
            // Comma-separated IDs from both tables; rows with 5 and 9 give "5,9,". The trailing
            // comma is cut off when the IN list is built, so the two tables together need at least
            // one row.
            string AccountsID = "";
            for (int i = 0; i < CurrErroDT.Rows.Count; i++)
            {
                AccountsID = AccountsID + CurrErroDT.Rows[i]["OA_AccountsID"].ToString() + ",";
            }
            for (int i = 0; i < LastErroDT.Rows.Count; i++)
            {
                AccountsID = AccountsID + LastErroDT.Rows[i]["OA_AccountsID"].ToString() + ",";
            }
            // The RIGHT JOIN keeps accounts that have no matching item, so Code, Name and
            // OA_ItemsID can come back empty for them.
            SaveDataToDatabasestruct[0].SQL_SELECT_String = "SELECT [A].[OA_AccountsID],[A].[Account],[I].[Name],[I].[Code],[I].[OA_ItemsID] FROM [OA_Items] AS [I] RIGHT JOIN [OA_Accounts] AS [A] ON [I].[OA_ItemsID]=[A].[OA_ItemsID] WHERE [A].[OA_AccountsID] IN (" + AccountsID.Substring(0, AccountsID.Length - 1) + ")";
            // Same comma list for cost centres. A value repeated across rows is left in, which an
            // IN clause accepts.
            string CostCentreIDs = "";
            for (int i = 0; i < CurrErroDT.Rows.Count; i++)
            {
                CostCentreIDs = CostCentreIDs + CurrErroDT.Rows[i]["OA_CostCentreID"].ToString() + ",";
            }
            for (int i = 0; i < LastErroDT.Rows.Count; i++)
            {
                CostCentreIDs = CostCentreIDs + LastErroDT.Rows[i]["OA_CostCentreID"].ToString() + ",";
            }
            SaveDataToDatabasestruct[1].SQL_SELECT_String = "SELECT [OA_CostCentreID],[Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID] IN (" + CostCentreIDs.Substring(0, CostCentreIDs.Length - 1) + ")";
            // The lookups below read account rows from index 0 and cost-centre rows from index 1
            // of the result array, matching the order of the two queries.
            MyDORVOTRO_Tools.ReadDataFromDatabase(-1, SaveDataToDatabasestruct, SaveDataToDatabaseRezultDataTableArray, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            for (int i = 0; i < CurrErroDT.Rows.Count; i++)
            {
                // The message stacks the stock value, the item and account lines, the cost centre
                // line, the raw IDs and the transaction text. The account ID is also passed as the
                // final numeric argument.
                ActiveDatabase.ErrorAdd(51042, "", "<T>Stock</T>:" + CurrErroDT.Rows[i]["Stock"].ToString() + "\n" + GetAccountNameFromDatatable(SaveDataToDatabaseRezultDataTableArray[0], CurrErroDT.Rows[i]["OA_AccountsID"].ToString()) + GetCostCentreNameFromDatatable(SaveDataToDatabaseRezultDataTableArray[1], CurrErroDT.Rows[i]["OA_CostCentreID"].ToString()) + "OA_AccountsID=" + CurrErroDT.Rows[i]["OA_AccountsID"].ToString() + "\nOA_CostCentreID=" + CurrErroDT.Rows[i]["OA_CostCentreID"].ToString() + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "MinusStockDetectonCurrenct", "DORVOTRO_Accounting", MyDORVOTRO_Tools.GetIntValue(CurrErroDT.Rows[i]["OA_AccountsID"].ToString()));
            }
            for (int i = 0; i < LastErroDT.Rows.Count; i++)
            {
                // Pairs already reported from CurrErroDT are not logged a second time from
                // LastErroDT.
                if (ErrorAlreadyExists(CurrErroDT, LastErroDT.Rows[i]["OA_AccountsID"].ToString(), LastErroDT.Rows[i]["OA_CostCentreID"].ToString()) == false)
                {
                    ActiveDatabase.ErrorAdd(51041, "", "<T>Stock</T>:" + LastErroDT.Rows[i]["Stock"].ToString() + "\n" + GetAccountNameFromDatatable(SaveDataToDatabaseRezultDataTableArray[0], LastErroDT.Rows[i]["OA_AccountsID"].ToString()) + GetCostCentreNameFromDatatable(SaveDataToDatabaseRezultDataTableArray[1], LastErroDT.Rows[i]["OA_CostCentreID"].ToString()) + "OA_AccountsID=" + LastErroDT.Rows[i]["OA_AccountsID"].ToString() + "\nOA_CostCentreID=" + LastErroDT.Rows[i]["OA_CostCentreID"].ToString() + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "MinusStockDetectonCurrenct", "DORVOTRO_Accounting", MyDORVOTRO_Tools.GetIntValue(LastErroDT.Rows[i]["OA_AccountsID"].ToString()));
                }
            }
        }

        /// <summary>
        /// Returns true when CurrErroDT holds a row whose account and cost centre both equal the
        /// given values. An empty table returns false before any filter is built.
        /// </summary>
        private bool ErrorAlreadyExists(DataTable CurrErroDT, string OA_AccountsID, string OA_CostCentreID)
        {
            if (CurrErroDT.Rows.Count == 0)
            {
                return false;
            }
            DataRow[] RowArry = CurrErroDT.Select("OA_AccountsID='" + OA_AccountsID + "' AND OA_CostCentreID='" + OA_CostCentreID + "'");
            if (RowArry.Length > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the item code and name, account and item ID lines for an error message from the
        /// account lookup result. Code and Name are trimmed. An account not found in DT yields an
        /// empty string, so the message simply leaves those lines out.
        /// </summary>
        private string GetAccountNameFromDatatable(DataTable DT, string IDValue)
        {
            int index = MyDORVOTRO_Tools.FindInDataTable(DT, "OA_AccountsID", IDValue);
            if (index != -1)
                return "<T>Item</T> [" + DT.Rows[index]["Code"].ToString().Trim() + "] " + DT.Rows[index]["Name"].ToString().Trim() + "\n<T>Account</T> [" + DT.Rows[index]["Account"].ToString() + "]" + "\nOA_ItemsID [" + DT.Rows[index]["OA_ItemsID"].ToString() + "]" + "\n";
            else return "";
        }
        /// <summary>
        /// Builds the cost centre line from the cost-centre lookup result. An unknown ID gives an
        /// empty string.
        /// </summary>
        private string GetCostCentreNameFromDatatable(DataTable DT, string IDValue)
        {
            int index = MyDORVOTRO_Tools.FindInDataTable(DT, "OA_CostCentreID", IDValue);
            if (index != -1)
                return "<T>Cost centre</T> [" + DT.Rows[index]["Name"].ToString().Trim() + "]" + "\n";
            else return "";
        }
        /// <summary>
        /// Copies OA_EntriesID from the saved rows in UpdatedEntries onto the matching rows of
        /// EntriesListView, matching rows by sequence number. If anything throws, it logs 51050 and
        /// returns false.
        /// </summary>
        private bool SetIDsToEntriesNewRows(DataTable UpdatedEntries)
        {
            try
            {
                // SecondSetValue is raised for the duration of the writes and lowered on the
                // normal path only.
                SecondSetValue = true;
                // Rows are visited in ascending sequence-number order. Each lookup passes the
                // index of the previous match as its start argument, so both lists are walked in
                // step by sequence number.
                DataRow[] SortedRowsOrderBySequencenumber = EntriesListView.Select("", "[Sequence number]");
                int SearchStart = 0;
                for (int i = 0; i < SortedRowsOrderBySequencenumber.Length; i++)
                {
                    SearchStart = MyDORVOTRO_Tools.FindInDataTable(UpdatedEntries, "SequenceNumber", SortedRowsOrderBySequencenumber[i]["Sequence number"].ToString(), SearchStart);
                    if (SearchStart != -1)
                    {
                        // A row with no match keeps its current OA_EntriesID.
                        SortedRowsOrderBySequencenumber[i]["OA_EntriesID"] = UpdatedEntries.Rows[SearchStart]["OA_EntriesID"];
                    }
                }
                // AcceptChanges turns the copied IDs into current values instead of pending edits.
                EntriesListView.AcceptChanges();
                SecondSetValue = false;
            }
            catch
            {
                ActiveDatabase.ErrorAdd(51050, "", "Can not set OA_EntriesID by Sequence number" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// In an evaluation copy, limits the number of transactions that are not start balances to
        /// 200. Deletes are not limited. With 200 existing, an add is refused (200 &gt;= 200),
        /// while an update still passes (200 is not &gt; 200). Reads the UpdateAction member,
        /// because this method takes no parameter.
        /// </summary>
        private bool CheckLimits()
        {
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string Result = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(Result) >= 200) || (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(Result) > 200))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The UpdateAction parameter shadows the member of the same name. An update or delete of a
        /// start-balance transaction, read from the first row of DataTable_, is refused with 51037,
        /// so DataTable_ needs a row whenever the action is not an add. Unless the transaction is
        /// delayed, updates and deletes must also pass CheckDocumentalConfirm. New transactions
        /// pass both checks.
        /// </summary>
        public bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsStartBalance"].ToString()))//start ballance transaction update delete 
            {
                ActiveDatabase.ErrorAdd(51037, "", "<T>You can update/delete start balance by start balance business object.</T>" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (_TransactionDelay == false)
            {
                if (UpdateAction != ActionTypeENUM.ActionType_Addnew && CheckDocumentalConfirm() == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Resets the group accumulators that CorrectDisbalanceAndCheckProperties fills from
        /// non-main entries and DisbalanceAction reads. It runs at the start and after each main
        /// entry, so totals never carry from one group into the next.
        /// </summary>
        private void ClearVariablesForSUM()
        {
            isDiffCurrency = false;
            SaveOA_CurrenciesID = 0;
            DebitAmount = 0;
            CreditAmount = 0;
            DebitEquivalente = 0;
            CreditEquivalente = 0;
            DebitEquivalente2 = 0;
            CreditEquivalente2 = 0;
            MainDebitMustBeExists = 0;
            ExistsRateFixInNonMaimEntry = false;
        }
        /// <summary>
        /// Validates every non-deleted entry and balances each group. A group is a main entry plus
        /// the non-main balance entries after it, up to the next main entry. Rows are walked from
        /// the end, so a group's sums are complete by the time its main entry is reached. With
        /// EnableCorrectDisbalance false, imbalances and wrong-side main entries are errors; with
        /// it true, DisbalanceAction rewrites the values. Non-balance entries stay out of all sums.
        /// </summary>
        public bool CorrectDisbalanceAndCheckProperties(bool EnableCorrectDisbalance = true)
        {
            ClearVariablesForSUM();
            // Set to each main entry's index and reset to -1 by every non-main balance entry.
            // After the loop it is -1 exactly when the first balance entry in the list is not a
            // main entry.
            int IndexOfMainEntry = -1;
            // Upper row bound of the group owned by the next main entry reached. It starts at the
            // last row, which belongs to the bottom group.
            int PrevMainEntryIndex = EntriesListView.Rows.Count - 1;
            // Set by any balance entry, main or not. With no balance entries at all, the
            // missing-main-entry check is skipped.
            bool NonMainEntryExists = false;

            for (int i = EntriesListView.Rows.Count - 1; i >= 0; i--) // check values by new entries
            {
                if (EntriesListView.Rows[i].RowState != DataRowState.Deleted)
                {
                    DataRow DataRow = EntriesListView.Rows[i];
                    // Row checks run for every non-deleted entry, balance or not, before any
                    // summing. The first failure stops the walk.
                    if(DetectLicense(DataRow, i)==false)
                        return false;

                    if (CheckStockAndDebitCreditAmountExistance(DataRow, i) == false)
                        return false;

                    // Only balance entries take part in the side rules and the group sums.
                    if (MyDORVOTRO_Tools.GetBooleanValue(DataRow["Account nonbalance"].ToString()) == false) // skip nonbalance entry
                    {
                        NonMainEntryExists = true;
                        if (MyDORVOTRO_Tools.GetBooleanValue(DataRow["Main entry"].ToString()) == false) // not main entry
                        {
                            if(DetectRate(DataRow, i)==false)
                                return false;

                            // Values are read at 8 decimals, and each running total is rounded
                            // after every addition. This keeps equal totals comparing equal in
                            // DisbalanceAction.
                            DebitAmount = DebitAmount + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Debit amount"].ToString(), 8);
                            CreditAmount = CreditAmount + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Credit amount"].ToString(), 8);
                            DebitEquivalente = DebitEquivalente + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Debit equivalent"].ToString(), 8);
                            CreditEquivalente = CreditEquivalente + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Credit equivalent"].ToString(), 8);
                            DebitEquivalente2 = DebitEquivalente2 + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Debit equivalent2"].ToString(), 8);
                            CreditEquivalente2 = CreditEquivalente2 + MyDORVOTRO_Tools.GetDoubleValue(DataRow["Credit equivalent2"].ToString(), 8);

                            DebitAmount = Math.Round(DebitAmount, 8);
                            CreditAmount = Math.Round(CreditAmount, 8);
                            DebitEquivalente = Math.Round(DebitEquivalente, 8);
                            CreditEquivalente = Math.Round(CreditEquivalente, 8);
                            DebitEquivalente2 = Math.Round(DebitEquivalente2, 8);
                            CreditEquivalente2 = Math.Round(CreditEquivalente2, 8);
                            IndexOfMainEntry = -1;

                            // Requires all non-main entries of a group to sit on one side.
                            // MainDebitMustBeExists is passed by ref, so the first entry with a
                            // value fixes the side for the rest of the group.
                            if (CheckDebitCreditExistanceInNonMainEntries(DataRow, ref MainDebitMustBeExists, i) == false)
                            {
                                return false;
                            }
                        }
                        else // Main entry
                        {
                            // The side check against the non-main entries runs only when
                            // correction is off. With correction on, DisbalanceAction overwrites
                            // the main entry's equivalents instead.
                            if (EnableCorrectDisbalance == false && CheckDebitCreditExistance(DataRow, MainDebitMustBeExists, i) == false)
                            {
                                return false;
                            }
                            SetIsRateFixedAndDetectDiffCurrency(DataRow, i);
                            if (DisbalanceAction(DataRow, i, EnableCorrectDisbalance, PrevMainEntryIndex) == false)
                            {
                                return false;
                            }
                           
                            // DetectRate runs on the main entry only after DisbalanceAction has
                            // rewritten its values.
                            if(DetectRate(DataRow, i)==false)
                                return false;

                            // Sums are cleared, so the next group, at lower indexes, starts from
                            // zero.
                            ClearVariablesForSUM();
                            // PrevMainEntryIndex takes the row just before this main entry, so
                            // DisbalanceAction for the next main entry (lower
                            // index) gets the bounds of the group it owns.
                            PrevMainEntryIndex = i - 1;
                            // Any non-main entry met later, at a lower index, resets this to -1.
                            IndexOfMainEntry = i;
                        }
                    }
                    else if (MyDORVOTRO_Tools.GetBooleanValue(DataRow["Main entry"].ToString()))//NonBalance & Main entry =>>> Main entry = false
                    {
                        DataRow["Main entry"] = false;
                    }
                }
            }
            // Commits the cleared flags and any corrections written during the walk as current
            // values.
            EntriesListView.AcceptChanges();
            // Example: row 0 non-main and row 1 main. Row 1 sets IndexOfMainEntry to 1, then row 0
            // resets it to -1, which raises 51043.
            if (NonMainEntryExists && IndexOfMainEntry == -1)
            {
                ActiveDatabase.ErrorAdd(51043, "", "<T>Transaction must be start by main emtry.</T>" + "\n" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CorrectDisbalanceAndCheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            EntriesListView.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Places limits only under a single-currency license; other licenses pass. Under that
        /// license the entry currency must be the registration currency, and then the debit and
        /// credit amounts must each equal their equivalents. The else below pairs with the inner
        /// currency test, not with the license test. Messages show i + 1 as the 1-based row
        /// position.
        /// </summary>
        private bool DetectLicense(DataRow DR, int i)
        {
            if (ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency)
                if (ActiveDatabase.RegisterCurrenciesID != MyDORVOTRO_Tools.GetIntValue(DR["OA_CurrenciesID"].ToString()))
                {
                    ActiveDatabase.ErrorAdd(51117, "", "<T>Only registration currency is allowed.</T>" + "\n<T>Register currency</T> [" + ActiveDatabase.RegisterCurrency + "] <T>Entry currency</T> [" + MyDORVOTRO_Tools.GetStringValue(DR["Currency"].ToString()) + "] " + TransactionMessage() + "\n<T>Entry sequence number</T>= " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CorrectDisbalanceAndCheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
                else
                {
                    if(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) != MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8)){
                        ActiveDatabase.ErrorAdd(51235, "", "<T>Re-enter the debit amount.</T> [" + MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) + "<> [" + MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) + "] " + TransactionMessage() + "\n<T>Entry sequence number</T>= " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CorrectDisbalanceAndCheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                    if(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8) != MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8)){
                        ActiveDatabase.ErrorAdd(51236, "", "<T>Re-enter the credit amount.</T> [" + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8) + "] <> [" + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) + "] " + TransactionMessage() + "\n<T>Entry sequence number</T>= " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CorrectDisbalanceAndCheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }
                return true;
            }


        /// <summary>
        /// Per-row stock checks. For items with a double registration unit, a nonzero quantity on a
        /// side needs nonzero stock on that same side. If both sides fail, 51245 is reported
        /// because it is assigned last.
        /// </summary>
        private bool CheckStockAndDebitCreditAmountExistance(DataRow DR, int i)
        {
            if (MyDORVOTRO_Tools.GetBooleanValue(DR["Has a double registration unit"].ToString()))
            {
                int ErrorNumber = 0;
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit Quantity"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) == 0)
                {
                    ErrorNumber = 51244;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Credit Quantity"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) == 0)
                {
                    ErrorNumber = 51245;
                }
                if (ErrorNumber != 0)
                {
                    ActiveDatabase.ErrorAdd(ErrorNumber, "", "<T>Item has a double registration unit.</T>\n<T>Account</T> [" + DR["Account"].ToString() + "] " + DR["Account name"].ToString() + TransactionMessage() + "\n<T>Entry sequence number</T> " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                    return false;
                }

            }
            // A row may not carry stock on one side and its equivalent on the other. Debit stock 5
            // with credit equivalent 10 fails.
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8)!=0)
            {
                ActiveDatabase.ErrorAdd(51245, "", "<T>Debit or credit value must be same side in stock and equivalent fields</T>" + TransactionMessage() + "\n<T>Entry sequence number</T> " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8)!=0)
            {
                ActiveDatabase.ErrorAdd(51122, "", "<T>Debit or credit value must be same side in stock and equivalent fields</T>" + TransactionMessage() + "\n<T>Entry sequence number</T> " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Stock and equivalent on the same side must share a sign, and a zero equivalent
            // passes. Debit stock 5 with debit equivalent 0 is accepted, while -5 with 10 fails.
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) != 0)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) > 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) < 0 || MyDORVOTRO_Tools.GetDoubleValue(DR["Debit stock"].ToString(), 8) < 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) > 0)
                {
                    ActiveDatabase.ErrorAdd(51122, "", "<T>Both amount and stock values must be positive or negarive simultaneously.</T>" + TransactionMessage() + "\n<T>Entry sequence number</T>= " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            if (MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) != 0)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) > 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) < 0 || MyDORVOTRO_Tools.GetDoubleValue(DR["Credit stock"].ToString(), 8) < 0 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) > 0)
                {
                    ActiveDatabase.ErrorAdd(51179, "", "<T>Both amount and stock values must be positive or negarive simultaneously.</T>" + TransactionMessage() + "\n<T>Entry sequence number</T> " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // An entry whose account ID reads as 0 is allowed only when the transaction is marked
            // delayed.
            if (_TransactionDelay == false && MyDORVOTRO_Tools.GetIntValue(DR["OA_AccountsID"].ToString()) == 0)
            {
                ActiveDatabase.ErrorAdd(51179, "", "<T>For save transaction without account mark [Delay] field.</T>" + TransactionMessage() + "\n<T>Entry sequence number</T>= " + (i + 1).ToString(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckStockAndDebitCreditAmountExistance", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// MainDebitMustBeExists records the side of the group's non-main entries: 0 means not yet
        /// known, 2 follows a nonzero debit equivalent, and 1 follows a nonzero credit equivalent.
        /// Once it is set, a later non-main entry with a value on the other side is rejected with
        /// 51050. Example: a first entry with debit 100 sets 2, and a later entry with credit 20
        /// then fails.
        /// </summary>
        private bool CheckDebitCreditExistanceInNonMainEntries(DataRow DR, ref int MainDebitMustBeExists, int i)
        {
            int MTBE_value_show = i + 1;
            if (MainDebitMustBeExists == 1 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) != 0 ||
                MainDebitMustBeExists == 2 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) != 0)
            {
                ActiveDatabase.ErrorAdd(51050, "", "<T>Simultaneously existance debit and credit values discarded in non main entries.</T>" + TransactionMessage() + "\n<T>Entry sequence number</T>=" + MTBE_value_show, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckDebitCreditExistanceInNonMainEntries", "DORVOTRO_Accounting", 0);
                return false;
            }
            else if (MainDebitMustBeExists == 0)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) != 0)
                {
                    MainDebitMustBeExists = 2;
                }
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) != 0)
                {
                    MainDebitMustBeExists = 1;
                }
            }
            return true;
        }
        /// <summary>
        /// With correction off, the main entry must sit opposite its group. State 2 (non-main
        /// debits) forbids a debit equivalent on the main entry, state 1 forbids a credit
        /// equivalent, and state 0 accepts either.
        /// </summary>
        private bool CheckDebitCreditExistance(DataRow DR, int MainDebitMustBeExists, int i)
        {
            int MTBE_value_show = i + 1;
            if (MainDebitMustBeExists == 2 && MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) != 0)
            {
                // For a new transaction the message says it is new; otherwise it shows the
                // transaction ID and the 1-based row.
                ActiveDatabase.ErrorAdd(51050, "", "<T>Debit main entry discarded in case debit equivalent value exists non main entry.</T>" + "\n" +
                    (UpdateAction == ActionTypeENUM.ActionType_Addnew ? "<T>New transaction</T>" : ("OA_TransactionsID= " + _ID + "\n<T>Entry sequence number</T>=" + MTBE_value_show)), "",
                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckDebitCreditExistance", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (MainDebitMustBeExists == 1 && MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) != 0)
            {
                ActiveDatabase.ErrorAdd(51050, "", "<T>Credit main entry discarded in case credit equivalent value exists non main entry.</T>" + TransactionMessage() + "\n<T>Entry sequence number</T>=" + MTBE_value_show, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckDebitCreditExistance", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the group sums with the main entry DR. When correction is allowed, it rewrites
        /// DR or spreads the difference over the group rows MainEntryIndex+1 through
        /// PrevMainEntryIndex. "Action in case disbalance" chooses how: 0 puts the whole offset on
        /// the main entry, and 1 hands it to the distribute helpers. The first and second
        /// equivalents are handled by separate blocks that follow the same pattern.
        /// </summary>
        private bool DisbalanceAction(DataRow DR, int MainEntryIndex, bool EnableCorrectDisbalance, int PrevMainEntryIndex)
        {
            // Each Main total is the group sum plus the main entry's own value on that side. These
            // totals feed the error text and the distribute helpers.
            MainDebitEquivalente = Math.Round(DebitEquivalente + MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8), 8);
            MainCreditEquivalente = Math.Round(CreditEquivalente + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8), 8);
            MainDebitEquivalente2 = Math.Round(DebitEquivalente2 + MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8), 8);
            MainCreditEquivalente2 = Math.Round(CreditEquivalente2 + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8), 8);
            int MEIV_view_Show = MainEntryIndex + 1;
            // The group is balanced when its debit total equals the main entry's credit and its
            // credit total equals the main entry's debit. Group debits 150 and credits 0 against
            // main credit 150 and debit 0 pass untouched; a main credit of 140 triggers correction
            // or error 51044.
            if (DebitEquivalente != MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) || CreditEquivalente != MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8))
            {
                if (EnableCorrectDisbalance == false)
                {
                    ActiveDatabase.ErrorAdd(51044, "", MainDebitEquivalente + " <>" + MainCreditEquivalente + "\n<T>Check main entry.</T>" + " <T>Index</T> [" + MEIV_view_Show + "]. <T>Pay attention to nonbalance entry.</T>" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "DisbalanceAction", "DORVOTRO_Accounting", 0);
                    return false;
                }
                SecondSetValue = true;
                // The reverse flag is reset before the action branch. It ends at 1 only when
                // action 0 finds a negative offset. Any action value other than 0 or 1 leaves the
                // flag at 0 and changes nothing else in this block.
                DR["Is reverse entry"] = 0;
                if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 0)
                {
                    // Action 0, debits tested first. A group debit of 150 gives the main entry
                    // credit 150 and debit 0. A group debit of -40 gives main credit -40 with Is
                    // reverse entry set to 1.
                    if (DebitEquivalente != 0)
                    {
                        DR["Credit equivalent"] = DebitEquivalente;
                        DR["Debit equivalent"] = 0;
                        if (DebitEquivalente < 0)
                        {
                            DR["Is reverse entry"] = 1; // 1 => Reverse entry, 0 => Not reverse entry
                        }
                    }
                    else if (CreditEquivalente != 0)
                    {
                        DR["Debit equivalent"] = CreditEquivalente;
                        DR["Credit equivalent"] = 0;
                        if (CreditEquivalente < 0)
                        {
                            DR["Is reverse entry"] = 1; // 1 => Reverse entry, 0 => Not reverse entry
                        }
                    }
                    else
                    {
                        DR["Debit equivalent"] = 0;
                        DR["Credit equivalent"] = 0;
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 1)
                {
                    double Disbalance = 0, DisbalanceReferenceEquivalentValue = 0;
                    // Action 1 example: group credits 100 with main debit 103 give
                    // MainDebitEquivalente 103, MainCreditEquivalente 100, Disbalance 3 and
                    // reference 100. The final argument is true on this credit-group path and
                    // false on the debit-group path.
                    if (CreditEquivalente != 0)
                    {
                        Disbalance = Math.Round(MainDebitEquivalente - MainCreditEquivalente, 8);
                        DisbalanceReferenceEquivalentValue = CreditEquivalente;
                        DistributEquivalentDisbalance(MainEntryIndex, PrevMainEntryIndex, Disbalance, MainDebitEquivalente, DisbalanceReferenceEquivalentValue, true);
                    }
                    else if (DebitEquivalente != 0)
                    {
                        Disbalance = Math.Round(MainCreditEquivalente - MainDebitEquivalente, 8);
                        DisbalanceReferenceEquivalentValue = DebitEquivalente;
                        DistributEquivalentDisbalance(MainEntryIndex, PrevMainEntryIndex, Disbalance, MainCreditEquivalente, DisbalanceReferenceEquivalentValue, false);
                    }
                }
                SecondSetValue = false;
            }
            // The second equivalents are compared the same way. This block runs whatever the value
            // of EnableCorrectDisbalance, so it raises no error and rewrites on mismatch.
            if (DebitEquivalente2 != MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8) || CreditEquivalente2 != MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8))
            {
                SecondSetValue = true;

                if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 0)
                {
                    // EnableChangeEquivalents is set only on the action 0 path here and is not
                    // lowered before returning.
                    EnableChangeEquivalents = true;
                    if (DebitEquivalente2 != 0)
                    {
                        DR["Credit equivalent2"] = DebitEquivalente2;
                        DR["Debit equivalent2"] = 0;
                    }
                    else if (CreditEquivalente2 != 0)
                    {
                        DR["Debit equivalent2"] = CreditEquivalente2;
                        DR["Credit equivalent2"] = 0;
                        if (CreditEquivalente2 < 0)
                        {
                            DR["Is reverse entry"] = 1; // 1 => Reverse entry, 0 => Not reverse entry
                        }
                    }
                    else
                    {
                        DR["Debit equivalent2"] = 0;
                        DR["Credit equivalent2"] = 0;
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 1)
                {
                    double Disbalance2 = 0, DisbalanceReferenceEquivalentValue2 = 0;
                    if (CreditEquivalente2 != 0)
                    {
                        Disbalance2 = Math.Round(MainDebitEquivalente2 - MainCreditEquivalente2, 8);
                        DisbalanceReferenceEquivalentValue2 = CreditEquivalente2;
                        DistributEquivalentDisbalance2(MainEntryIndex, PrevMainEntryIndex, Disbalance2, MainDebitEquivalente2, DisbalanceReferenceEquivalentValue2, true);
                    }
                    else if (DebitEquivalente2 != 0)
                    {
                        Disbalance2 = Math.Round(MainCreditEquivalente2 - MainDebitEquivalente2, 8);
                        DisbalanceReferenceEquivalentValue2 = DebitEquivalente2;
                        DistributEquivalentDisbalance2(MainEntryIndex, PrevMainEntryIndex, Disbalance2, MainCreditEquivalente2, DisbalanceReferenceEquivalentValue2, false);
                    }
                }
                SecondSetValue = false;
            }
           
            // Nominal amounts are adjusted only when correction is enabled.
            if (EnableCorrectDisbalance)
            {
                if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 0)
                {
                    // Action 0 picks between SetNominalValues on the main entry and a direct
                    // amount offset. The offset is used only when the main entry has no rate,
                    // ExistsRateFixInNonMaimEntry is set and isDiffCurrency is not.
                    if (!isDiffCurrency && ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency)
                    {
                        SetNominalValues(DR);
                    }
                    else if (MyDORVOTRO_Tools.GetDoubleValue(DR["Rate"].ToString(), 8) == 0 && ExistsRateFixInNonMaimEntry && !isDiffCurrency)
                    {
                        // Example: group credit amounts 500 and debit 0 with side state 1 set the
                        // main Debit amount to 500. If the amounts are equal or the state does not
                        // match, the main amount is left as it is.
                        if (CreditAmount > DebitAmount && MainDebitMustBeExists == 1)
                        {
                            DR["Debit amount"] = Math.Round(CreditAmount - DebitAmount, 8);
                        }
                        if (DebitAmount > CreditAmount && MainDebitMustBeExists == 2)
                        {
                            DR["Credit amount"] = Math.Round(DebitAmount - CreditAmount, 8);
                        }
                    }
                    else
                    {
                        SetNominalValues(DR);
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(DR["Action in case disbalance"].ToString()) == 1)
                {
                    // Action 1 recalculates nominal values on each row of the group rather than on
                    // the main entry. For the bottom group, the range ends at the last row.
                    for (int i = MainEntryIndex + 1; i <= PrevMainEntryIndex; i++)
                    {
                        SetNominalValues(EntriesListView.Rows[i]);
                    }
                }
            }
            // The only false return is the uncorrected-imbalance error 51044 above.
            return true;
        }
    }
}

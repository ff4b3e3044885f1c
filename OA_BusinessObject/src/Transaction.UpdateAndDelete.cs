/*
 * Saves or deletes an accounting transaction and its entry rows inside one database transaction,
 * plus helpers that collect IDs and detect stock items in the entries. Update and Delete run the
 * same sequence: validation, the enable check for the action, then ActionPreStage. Next comes
 * SaveOneToManyDataToDatabase over the MySaveDataToDatabase slots, followed by the post-update
 * stages. Any false result rolls the transaction back, otherwise it is committed. Both paths work
 * on the connection and transaction objects held by ActiveDatabase, and they stamp
 * TansactionHasBeenPerformed and raise OnAfterTransactionComplete only after a commit.
 * ActionPreStage runs before the save because it writes into the slots the save receives.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using GalmeBex;
using static GalmeBex.DORVOTRO_Tools;



using System.Data.SqlClient;
using System.Data.OleDb;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Returns true only after a commit. The false returns before DB_BeginTransaction exit
        /// without opening a transaction, and later failures roll it back. EnableCorrectDisbalance
        /// is handed to CorrectDisbalanceAndCheckProperties, and ClearEntriesAfterUpdate decides
        /// whether the entry tables are emptied on success.
        /// </summary>
        public bool Update(bool EnableCorrectDisbalance = true, bool ClearEntriesAfterUpdate = true)
        {
            if (CheckLimits() == false)
            {
                return false;
            }
            // A delayed transaction skips the property checks and the disbalance correction, so
            // only CheckLimits and the enable check below still gate it.
            if (!_TransactionDelay)
            {
                if (!CheckProperties(UpdateAction))
                {
                    return false;
                }

                if (!CorrectDisbalanceAndCheckProperties(EnableCorrectDisbalance))
                {
                    return false;
                }
            }

            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
            {
                return false;
            }
            SetProperties();


            // Queues the audit copy SQL for an update; for add-new ActionPreStage sets no slot.
            ActionPreStage(UpdateAction);
            // Delete sets these two flags to false, so Update sets them explicitly on every call
            // instead of relying on whatever state the last call left.
            MySaveDataToDatabase[8].TableIsNotForUpdate = true;
            MySaveDataToDatabase[9].TableIsNotForUpdate = true;

            // IsExternalDBTransaction is filled by reference here and handed unchanged to the
            // rollback and commit calls, so they act on what this begin step recorded.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);

            //save Data
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // Update passes "Comment,TransactionDate" where Delete passes only "Comment". An empty
            // ActionSource falls back to the runtime class name, for example "Transaction" or the
            // name of a derived class.
            bool Return = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment,TransactionDate",
                                                                                            MySaveDataToDatabase, WorkingDataTable,
                                                                                            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                                            ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                                                            ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID,
      ActionSource == "" ? this.GetType().Name : ActionSource);

            if (Return == true)
                Return = PostUpdateActionStageI(UpdateAction);
            if (Return == true)
                Return = PostUpdateActionStageII(UpdateAction);
            if (Return == true)
                Return = PostUpdateActionStageIII(UpdateAction);


            // A false from the save or from any stage undoes the whole transaction. The error is
            // logged only when the tools hold a non-empty description, so a false with no
            // description returns without an error entry.
            if (Return == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                if (MyDORVOTRO_Tools.ErrorDescription != "")
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription + TransactionMessage(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Accounting");
                }
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After the commit, _ID is read back from the first row of DataTable_ under
            // IDFieldName, so that table must hold at least one row here.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());


            // New records are stamped only when not delayed now. Other actions are stamped unless
            // both the previous and current delay are set: delayed to not delayed stamps, while
            // delayed to delayed does not.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                if (!TransactionDelay)
                {
                    ActiveDatabase.TansactionHasBeenPerformed = DateTime.Now;
                }
            }
            else
            {
                if (!PreviousTransactionDelay || !TransactionDelay)
                {
                    ActiveDatabase.TansactionHasBeenPerformed = DateTime.Now;
                }
            }


            // Raised only after the commit, carrying the action and the final _ID.
            OnAfterTransactionComplete(new AfterTransactionCompleteEventArgs(UpdateAction, _ID));


            //Clear Entries DataTable or not
            if (ClearEntriesAfterUpdate == true)
            {
                // Both entry tables are emptied together so the next Update starts with no
                // leftover rows.
                EntriesDataTable.Clear();
                EntriesListView.Clear();
            }
            return true;
        }


        /// <summary>
        /// Returns at once when the transaction was previously delayed, so no audit SQL is queued.
        /// Otherwise it builds an INSERT…SELECT that copies each distinct account, cost centre,
        /// transaction, stock and reverse-entry combination of this transaction's current
        /// OA_Entries rows into OA_EntriesAudit. For _ID 42 the statement ends with
        /// "[OA_TransactionsID]=42". Update puts it in slot 1, Delete in slot 7, and add-new in
        /// neither.
        /// </summary>
        private void ActionPreStage(ActionTypeENUM UpdateAction)
        {
            if (PreviousTransactionDelay == true)
            {
                return;
            }
            string SQL_String_To_Find = "INSERT INTO [OA_EntriesAudit] ([OA_AccountsID]" +
                                                        ",[OA_CostCentreID]" +
                                                        ",[OA_TransactionsID]" +
                                                        ",[Stock]" +
                                                        ",[IsReverseEntry])" +
                                                "SELECT DISTINCT [OA_AccountsID]" +
                                                        ",[OA_CostCentreID]" +
                                                        ",[OA_TransactionsID]" +
                                                        ",[Stock]" +
                                                        ",[IsReverseEntry]" +
                                                " FROM [OA_Entries] WHERE [OA_TransactionsID]=" + _ID.ToString();
            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                MySaveDataToDatabase[1].SQL_SELECT_String = SQL_String_To_Find;
            }
            if (UpdateAction == ActionTypeENUM.ActionType_Delete)
            {
                MySaveDataToDatabase[7].SQL_SELECT_String = SQL_String_To_Find;
            }
        }


        /// <summary>
        /// GetProperties loads the record for pID before UpdateAction is switched to delete, so the
        /// enable check and CheckProperties see the loaded data. Unlike Update, Delete skips
        /// CheckLimits, the disbalance correction and post stage II.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (GetProperties(ActionTypeENUM.ActionType_Delete, true, true, true) == false)
            {
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
            {
                return false;
            }
            if (CheckProperties(UpdateAction) == false)
            {
                return false;
            }


            ActionPreStage(UpdateAction);

            // The opposite of Update: slots 8 and 9 take part in the delete.
            MySaveDataToDatabase[8].TableIsNotForUpdate = false;
            MySaveDataToDatabase[9].TableIsNotForUpdate = false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);


            //save Data
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            bool Return = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase,
                                                                                            WorkingDataTable,
                                                                                            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                                            ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                                                            ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID,
      ActionSource == "" ? this.GetType().Name : ActionSource);

            if (Return == true)
                Return = PostUpdateActionStageI(UpdateAction);
            if (Return == true)
                Return = PostUpdateActionStageIII(UpdateAction);


            if (Return == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                if (MyDORVOTRO_Tools.ErrorDescription != "")
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription + TransactionMessage(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Delete", "DORVOTRO_Administrate");
                }
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Stamped only when the loaded transaction was not previously delayed.
            if (PreviousTransactionDelay == false)
            {
                ActiveDatabase.TansactionHasBeenPerformed = DateTime.Now;
            }
            OnAfterTransactionComplete(new AfterTransactionCompleteEventArgs(UpdateAction, _ID));

            return true;
        }

        /// <summary>
        /// DataTable is a reference type, so callers get the live table: their edits change this
        /// object, and Update's clear empties what they hold.
        /// </summary>
        public DataTable GetDataTableEntries()
        {
            return EntriesListView;
        }

        /// <summary>
        /// Tracks distinct account and cost centre IDs separately. An ID is added to its table and
        /// appended with a trailing comma to the stock-check string only when FindInDataTable
        /// returns -1 for it. Adding account "12", then "15", then "12" gives "12,15,". Empty IDs
        /// are not filtered here, unlike in AddAccountIds.
        /// </summary>
        private void AddStockIds(ref DataTable AccountIDs, ref DataTable CostCentreIDs, string CurrAccountID, string CurrCostCentreID)
        {
            if (MyDORVOTRO_Tools.FindInDataTable(AccountIDs, "IDs", CurrAccountID, 0, false) == -1)
            {
                AccountIDs.Rows.Add(new object[] { CurrAccountID });
                OA_AccountsIDForCheckStock = OA_AccountsIDForCheckStock + CurrAccountID + ",";
            }

            if (MyDORVOTRO_Tools.FindInDataTable(CostCentreIDs, "IDs", CurrCostCentreID, 0, false) == -1)
            {
                CostCentreIDs.Rows.Add(new object[] { CurrCostCentreID });
                OA_CostCentreIDForCheckStock = OA_CostCentreIDForCheckStock + CurrCostCentreID + ",";
            }
        }

        /// <summary>
        /// Same de-duplication for accounts only, feeding OA_AccountsIDForCheckProps. An empty
        /// account ID is skipped, so it never produces a bare "," in the string.
        /// </summary>
        private void AddAccountIds(ref DataTable AccountIDs, string CurrAccountID)
        {
            if ((MyDORVOTRO_Tools.FindInDataTable(AccountIDs, "IDs", CurrAccountID, 0, false) == -1) && (CurrAccountID != ""))
            {
                AccountIDs.Rows.Add(new object[] { CurrAccountID });
                OA_AccountsIDForCheckProps = OA_AccountsIDForCheckProps + CurrAccountID + ",";
            }
        }

        /// <summary>
        /// For add-new, returns true as soon as any entry row has an item ID and a nonzero debit or
        /// credit stock. A row with debit 0 and credit 3 returns true; rows whose stock values are
        /// all zero return false. Any other action returns true without looking at the rows.
        /// </summary>
        private bool DetectItemInEntries(ActionTypeENUM pUpdateAction)
        {
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                foreach (DataRow CurrRow in EntriesListView.Rows)
                {
                    if (CurrRow["OA_ItemsID"].ToString() != "")
                    {
                        if ((MyDORVOTRO_Tools.GetDoubleValue(CurrRow["Debit stock"].ToString()) != 0) || (MyDORVOTRO_Tools.GetDoubleValue(CurrRow["Credit stock"].ToString()) != 0))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }
    }
}

/*
 * Reads and writes rows of OA_TrialBalanceAccounts whose Type is 0, kept in SequenceNumber order,
 * through one DataBase object and the DORVOTRO_Tools helper. List calls read the
 * permission-filtered view into a DataTable ordered by SequenceNumber. Single-record calls load
 * one row into DataTable_ and the public fields, and Update or the delete methods write it back
 * inside a transaction. ActiveDatabase, UpdateAction, DataTable_ and the working arrays are shared
 * between calls, so Get, GetByID or AddNew must run before Update, and ListFillData before
 * ListRefresh. An insert shifts later sequence numbers up by one and a delete shifts them back
 * down.
 */
namespace OA_BusinessObject
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;


    using System.Data.SqlClient;
    using System.Data.SqlServerCe;



    using GalmeBex;

    [ComVisible(true)]
    public class TrialBalanceActiveAccounts
    {


        /// <summary>
        /// Set by Get, GetByID, AddNew, ListFillData, DeleteByID and Delete; Update, ListRefresh,
        /// UpdateTreeStructure and RealDelete read it, so one of the setters has to run first.
        /// </summary>
        private DataBase ActiveDatabase = null;

        /// <summary>
        /// Decides what Update does: ActionType_Addnew makes room in the sequence and inserts,
        /// other values save over the loaded row. GetProperties, PrepareNewProperties and
        /// RealDelete set it, and it reaches the permission and save helpers through GetHashCode.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Key of the current row; ClearPublicVariables zeroes it only in add-new mode, and Update
        /// refreshes it from the saved row after a commit.
        /// </summary>
        private int _ID = 0;
        /// <summary>
        /// An OA_AccountsID of 0 means no account: SetProperties stores NULL for it.
        /// </summary>
        public int OA_AccountsID = 0;
        public string Comment1;
        public string Comment2;
        /// <summary>
        /// Position among Type 0 rows: Update on a new row makes room at this value, and RealDelete
        /// closes the gap after it.
        /// </summary>
        public int SequenceNumber = 0;

        /// <summary>
        /// List-mode request and result, one slot each; ListFillData builds them and ListRefresh
        /// reuses them, so ListRefresh needs ListFillData first.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Both adapters go to the list read by reference, so the helper may replace them and they
        /// are kept between refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Single-record request and result; Update and RealDelete save through them, so they
        /// always describe the row last prepared by GetProperties or PrepareNewProperties.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled through ref by DB_BeginTransaction and handed back unchanged to the matching
        /// rollback or commit, so every Begin in this class is paired with one of them on each
        /// return path.
        /// </summary>
        private bool IsExternalDBTransaction;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Holds the loaded or new row; SetProperties writes into Rows[0], so a row must be there
        /// before Update.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// The list reads ViewName, the single-record methods read and write TableName, and
        /// IDFieldName names the key column in both.
        /// </summary>
        public String ViewName = "ViewOA_ActiveTrialBalanceAccounts";
        public String TableName = "OA_TrialBalanceAccounts";
        public String IDFieldName = "OA_TrialBalanceAccountsID";
        #region PublicTypes
        //----------member list's methodes -------Start
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            // The new table is returned even when ListFillData reports failure; it then holds
            // whatever the fallback read produced.
            DataTable MyDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref MyDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return MyDataTable;
        }
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            // A fresh one-entry request is built on each call so no settings from an earlier list
            // carry over.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;


            // The order is fixed to SequenceNumber here and set again in ListRefresh; the WHERE
            // clause stored above is replaced there too.
            return ListRefresh(ref ListDataTable, Filter_String, "[SequenceNumber]");
        }
        /// <summary>
        /// Reruns the list query prepared by ListFillData. The WHERE clause is the view permission
        /// built around Filter_String, or 1=2 when the table is not readable, so an unreadable
        /// table gives no rows and still returns true as long as the read itself succeeds.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Filter_String, String SORT_String)

        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = "[SequenceNumber]";
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            { MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; }
            else
            { MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1); }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // After logging the failed read, the query is repeated with 1=2 and no ORDER BY so
                // the caller still receives a table, and false is returned.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // Any exception in this handoff is swallowed so the method still reaches return
                // false.
                try { ListDataTable = WorkingDataTableForList[0]; }
                catch { }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// Refreshes the single row with key ID_Values inside an already loaded list table through
        /// the helper; it uses the DataBase passed here, not the stored ActiveDatabase, so it does
        /// not depend on an earlier ListFillData.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, String ViewName, String ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

        }
        //----------member list's methodes -------End
        //----------member's methodes -------Start
        public Boolean Get(int pID, DataBase pActiveDataBase)
        {
            // Loads row pID in update mode; on success the public fields mirror the row and Update
            // saves changes back to it.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        public Boolean GetByID(int pID, DataBase pActiveDataBase)
        {
            // Same steps as Get.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Clears the public fields, checks read permission, reads the row whose key equals _ID
        /// from TableName and copies its columns into the fields. Returns false when reading is not
        /// permitted, when the read fails (after logging it), or, outside add-new mode, when no row
        /// matched. With GetValueByID false it only clears the fields.
        /// </summary>
        private Boolean GetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueByID)
        {
            UpdateAction = pUpdateAction;
            // Clearing first means a failed lookup leaves empty values rather than the previous
            // record's; _ID is kept because UpdateAction is not add-new here.
            ClearPublicVariables();
            if (GetValueByID == false)
            { return false; }

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            { return false; }


            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The integer key is joined into the clause, e.g. _ID 42 gives WHERE
            // OA_TrialBalanceAccountsID = 42.
            if (GetValueByID == true)
            { MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID; }
            // The view is named for the permission handling, while the data itself comes from the
            // table.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;


            // The result lands in WorkingDataTable[0], which becomes DataTable_, the table that
            // Update and RealDelete later save.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];




            // An empty result means pID does not exist; returning here keeps Rows[0] below from
            // being read on an empty table.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            { return false; }
            if (DataTable_.Rows.Count >= 0)
            {
                // The key is read back from the row; the integer columns pass through GetIntValue
                // on trimmed text, and the comments are stored trimmed.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue((DataTable_.Rows[0]["OA_AccountsID"].ToString().Trim()));
                Comment1 = DataTable_.Rows[0]["Comment1"].ToString().Trim();
                Comment2 = DataTable_.Rows[0]["Comment2"].ToString().Trim();
                SequenceNumber = MyDORVOTRO_Tools.GetIntValue((DataTable_.Rows[0]["SequenceNumber"].ToString().Trim()));
            }
            return true;

        }
        // AddNew ---------------------------------------
        public Boolean AddNew(DataBase pActiveDataBase)
        {
            // Prepares an empty record in add-new mode; set the public fields afterwards, then
            // call Update to insert it.
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }


        // ClearPublicVariables ---------------------
        private void ClearPublicVariables()
        {
            // Only add-new mode zeroes the key, so Get and the delete methods keep the key they
            // were asked to read.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            { _ID = 0; }
            OA_AccountsID = 0;

            Comment1 = "";
            Comment2 = "";
            SequenceNumber = 0;
        }
        // PrepareNewProperties ---------------------
        private Boolean PrepareNewProperties(Boolean GetByID)
        {
            // Switching to add-new mode before clearing makes ClearPublicVariables zero _ID as
            // well.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Key 0 is asked for instead of a real key, giving DataTable_ the table's layout for
            // the new record.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];

            return true;
        }
        // SetProperties --------------------------------
        private void SetProperties()

        {
            // Copies the public fields into Rows[0] of DataTable_. Type is always written as 0,
            // the value every sequence and duplicate query in this class filters on.
            if (OA_AccountsID == 0)
            {
                DataTable_.Rows[0]["OA_AccountsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;
            }


            DataTable_.Rows[0]["Type"] = 0;
            DataTable_.Rows[0]["Comment1"] = Comment1;
            DataTable_.Rows[0]["Comment2"] = Comment2;

            DataTable_.Rows[0]["SequenceNumber"] = SequenceNumber;
        }

        // Update --------------------------------------
        public Boolean Update()

        {
            // The fields go into the row first because IsActionEnable receives DataTable_, so the
            // permission check sees the values about to be saved.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            { return false; }

            // CheckProperties refuses a Comment1 already used by another Type 0 row; both checks
            // run before the transaction opens, so a refusal needs no rollback.
            if (!CheckProperties(UpdateAction))
            { return false; }

            // >>>>>>>>>>>>>>>>>>> Start transaction >>>>>>>>>>>>>>>>>>>>>
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // For a new row, every Type 0 row at or after the target position moves down one place
            // first, e.g. inserting at 3 turns existing 3, 4, 5 into 4, 5, 6 so the new row can
            // take 3.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                //بروز رسانی قبل از تغییر ردیف ها
                MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_TrialBalanceAccounts] SET [SequenceNumber]=[SequenceNumber]+1 WHERE [Type]=0 AND [SequenceNumber]>=" + SequenceNumber.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, TableName, 0);
                // This path rolls back the transaction opened above before returning.
                if (MyDORVOTRO_Tools.ErrorNumber > 0)
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    return false;
                }
            }



            // Applies the view permission for this action to the request, then saves DataTable_
            // through it, with _ID passed by reference.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool funcRes = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Type", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (funcRes == false)
            {
                // This rollback also undoes the sequence shift made above, because both ran under
                // the same transaction objects.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // After the commit _ID is refreshed from the saved row, so ID reports the stored key.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;

        }


        // UpdateTreeStructure -------------------------------
        public Boolean UpdateTreeStructure(DataTable pDatatable)

        {
            // Permission is checked as an update against DataTable_, the row last loaded, so
            // ActiveDatabase must already be set by an earlier call.
            if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Saves the rows of pDatatable through SaveTreeStructure, passing null for both
            // transaction objects rather than ActiveDatabase's.
            if (!MyDORVOTRO_Tools.SaveTreeStructure(pDatatable, TableName, IDFieldName, ActiveDatabase.DBCeConnection, null, ActiveDatabase.DBConnection, null, ActiveDatabase.CommandTimeout, ActiveDatabase.OA_UsersID, GetType().Name, true))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "UpdateTreeStructure", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }


        // DeleteByID ------------------------------
        public Boolean DeleteByID(int pID, DataBase pActiveDataBase)

        {
            // Loading first gives RealDelete the row and its stored SequenceNumber; a missing or
            // unreadable row returns false and nothing is deleted.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
            { return false; }
            return RealDelete();
        }


        // Delete ---------------------------------
        public Boolean Delete(int pID, DataBase pActiveDataBase)

        {
            // Same steps as DeleteByID.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
            { return false; }
            return RealDelete();
        }
        /// <summary>
        /// Deletes the row in DataTable_ inside a transaction, then moves every later Type 0 row up
        /// one place, e.g. deleting 3 turns 4, 5 into 3, 4. The shift uses SequenceNumber as loaded
        /// by GetProperties, and both steps commit or roll back together.
        /// </summary>
        private Boolean RealDelete()
        {
            // Delete mode is set again so the permission check and the save act as a delete
            // whichever path led here.
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            { return false; }
            // >>>>>>>>>>>>>>>>>>> Start transaction >>>>>>>>>>>>>>>>>>>>>
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);


            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool funcRes = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Type", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (funcRes == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            // The strict greater-than leaves the rows before the deleted position untouched.
            MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_TrialBalanceAccounts] SET [SequenceNumber]=[SequenceNumber]-1 WHERE [Type]=0 AND [SequenceNumber]>" + SequenceNumber.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, GetType().Name, TableName, 0);
            // This path rolls back the open transaction before returning.
            if (MyDORVOTRO_Tools.ErrorNumber > 0)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }


        /// <summary>
        /// Prefix for logged error text naming the record, e.g. OA_TrialBalanceAccountsID=42
        /// followed by a newline.
        /// </summary>
        String RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }

        // CheckProperties ---------------------------
        private Boolean CheckProperties(ActionTypeENUM UpdateAction)
        {
            // check Comment1
            if (Comment1.Trim() != "")
            {
                // Looks for another Type 0 row with the same Comment1; quotes are doubled before
                // the text goes into the N'...' literal, so a'b becomes a''b. In update mode the
                // row's own key is excluded, in any other mode every match counts, and an empty
                // Comment1 skips the check.
                System.Data.DataTable MyDataTableForCheckProps = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_TrialBalanceAccountsID],[Comment1] FROM [OA_TrialBalanceAccounts] WHERE [Comment1]=N'" + Comment1.Replace("'", "''") + "' AND [Type]=0" + (UpdateAction == ActionTypeENUM.ActionType_Update ? " AND [OA_TrialBalanceAccountsID]<>" + ID.ToString() : ""), MyDataTableForCheckProps, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (MyDataTableForCheckProps.Rows.Count != 0)
                {
                    // A match is logged as error 51233 with the clashing row's key, and returning
                    // false stops Update before any transaction.
                    ActiveDatabase.ErrorAdd(51233, "", "<T>Comment1</T>[" + Comment1 + "]" + "\n" + "OA_TrialBalanceAccountsID [" + MyDataTableForCheckProps.Rows[0]["OA_TrialBalanceAccountsID"].ToString() + "]" + "\n", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Key of the current record, read-only from outside; Get, GetByID and the delete methods
        /// set it, and Update refreshes it.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }
        #endregion

    }//END OF OBJECT
}

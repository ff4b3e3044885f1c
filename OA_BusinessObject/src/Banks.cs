/*
 * Loads, lists, inserts, edits and deletes rows of a bank table through a shared DataBase object
 * and the DORVOTRO_Tools data helper. Listing reads from a view into its own one-element query and
 * table arrays, while single-record work fills MySaveDataToDatabase and WorkingDataTable. Get or
 * AddNew must run first, because Update writes the public fields back into the row they loaded.
 * Update and the Delete overloads wrap the save in a transaction and commit or roll back. Every
 * failure is reported through ActiveDatabase.ErrorAdd and a false return.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using GalmeBex;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class Banks
    {
        /// <summary>
        /// Replaced by every public entry point, so whichever call ran last decides which
        /// connection and transactions later Update or Delete calls use.
        /// </summary>
        private DataBase ActiveDatabase;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        public ActionTypeENUM UpdateAction;

        private DataTable DataTable_ = new DataTable();

        private DataTable DataTableForCheckProps = new DataTable();

        public string ViewName = "ViewOA_Banks";

        public string TableName = "OA_Banks";

        public string IDFieldName = "OA_BanksID";

        private int _ID;

        private string _Code;

        public string Name;

        #region Compact Framework

        /// <summary>
        /// Query settings and result tables for listing, kept apart from the single-record arrays
        /// so refreshing a list does not replace a record loaded for editing.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;

        private DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Passed by ref to ReadDataFromDatabase on each list read and kept between calls.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;

        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        #endregion

        /// <summary>
        /// Query settings and result table for the one record being loaded, added, updated or
        /// deleted; Update and RealDelete hand these same arrays to the save.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;

        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Set by DB_BeginTransaction and handed to the matching commit or rollback, so both act on
        /// the same transaction state.
        /// </summary>
        private bool IsExternalDBTransaction;

        public string Code
        {
            get { return _Code; }
            // Strips embedded line breaks, so "B01" followed by a newline is stored as "B01". A
            // null value throws, because Replace is called on it.
            set { _Code = value.Replace(Environment.NewLine, ""); }
        }

        /// <summary>
        /// Convenience wrapper that returns a new table filled by ListFillData and drops the
        /// success flag.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable Result_DataTable = new DataTable();
            ListFillData(pActiveDataBase, ref Result_DataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return Result_DataTable;
        }

        /// <summary>
        /// Builds the one-entry list query against the view and then delegates the read to
        /// ListRefresh. The WHERE text set here is replaced there by the permission-filtered
        /// version.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return (ListRefresh(ref ListDataTable, Filter_String, SORT_String));
        }

        /// <summary>
        /// Can be called again after ListFillData to re-read with new filter or sort text, reusing
        /// the stored query struct.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the table is not readable, "1=2" matches no row, so the caller gets an empty
            // table instead of an error.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            // On success the result is in WorkingDataTableForList[0], which is handed back through
            // the ref parameter.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
                    ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                // After logging the failure, the read is retried with a condition that matches
                // nothing and no ordering, so the caller may still get an empty table.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
                     ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // Assignment is guarded because the retry may also have failed; the method returns
                // false either way.
                try { ListDataTable = WorkingDataTableForList[0]; } catch { }
                return (false);
            }

            ListDataTable = WorkingDataTableForList[0];
            return (true);
        }

        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes the row for ID_Values in an existing list table. It passes this object's
            // IDFieldName rather than the ID_FieldName argument.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Looks the record up by code; ClearPublicVariables(false) then resets _ID so a stale ID
        /// does not survive the lookup.
        /// </summary>
        public bool Get(string pCode, DataBase pActiveDataBase)
        {
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            return (GetProperties(ActionTypeENUM.ActionType_Update, false));
        }

        /// <summary>
        /// Looks the record up by ID; Code is cleared before the read and refilled from the row.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return (GetProperties(ActionTypeENUM.ActionType_Update, true));
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return (GetProperties(ActionTypeENUM.ActionType_Update, true));
        }

        /// <summary>
        /// Read-only; set only by the lookups, by Update after a save, and through the ref passed
        /// to the save helper.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Shared loader for Get and Delete. It stores the action that Update or RealDelete will
        /// later use, builds a WHERE on ID or code, reads one table and copies the first row's
        /// values into the public fields.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            //Clear Public Variable
            ClearPublicVariables(GetValueByID);

            // Without read permission, nothing is queried and the call simply fails.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return (false);

            //Prepare query
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For example, ID 5 gives "WHERE OA_BanksID = 5", and code O'Hara gives "WHERE
            // [Code]=N'O''Hara'" because single quotes are doubled.
            if (GetValueByID)
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            else
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Code]=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Replace("'", "''") + "'";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return (false);
            }
            DataTable_ = WorkingDataTable[0];
            // A missing row counts as failure for edit and delete; only an add-new action may
            // continue with an empty table.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
                return (false);
            if (DataTable_.Rows.Count > 0)
            {
                // The first row wins if several match the code.
                _ID = MyDORVOTRO_Tools.GetIntValue((DataTable_.Rows[0][IDFieldName]).ToString().Trim());
                Name = (DataTable_.Rows[0]["Name"]).ToString().Trim();
                Code = (DataTable_.Rows[0]["Code"]).ToString().Trim();
            }
            return (true);
        }

        /// <summary>
        /// Starts an insert: clears the fields and loads an empty table with the right schema so
        /// that Update can write into it.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return (PrepareNewProperties(true)); //Clear All Variable for DataInput
        }

        /// <summary>
        /// Keeps the key used for the lookup and clears the other one. By ID it blanks Code; by
        /// code it zeroes _ID. Name is always reset.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
                Code = "";
            else
                _ID = 0;
            Name = "";
        }

        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            //Clear Public Variable
            ClearPublicVariables(GetByID);

            //Prepare query
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Uses ID 0 as the filter so the read returns the table structure for a new record.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                    ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return (false);
            }
            // DataTable_ is the same table object as WorkingDataTable[0], so values set on it
            // reach the save call.
            DataTable_ = WorkingDataTable[0];
            return (true);
        }

        /// <summary>
        /// Assumes DataTable_ already has a first row; an empty table makes the indexer throw.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Code"] = Code;
        }

        /// <summary>
        /// Saves the record loaded by Get or prepared by AddNew. The order matters: copy fields
        /// into the row, check permission and properties, begin the transaction, apply view
        /// permission, save, then commit or roll back.
        /// </summary>
        public bool Update()// Update: [ActionTypeENUM UpdateAction] = [INSERT | EDIT]; Delete: [ActionTypeENUM UpdateAction=DELETE]; 
        {
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return (false);

            if (!CheckProperties(UpdateAction))
                return (false);

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // The action is passed as its hash code, the integer form both helpers take.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID is passed by ref, so the helper can change it during the save.
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, 
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The error text starts with the record's ID and code from RecordVisualizer, for
                // example "OA_BanksID=7 [B01]".
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return (false);
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Re-reads the key from the saved row, so after an insert ID reflects what the save
            // left in the table.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return (true);
        }

        /// <summary>
        /// Loads the record by code with the delete action and removes it only if the load
        /// succeeded.
        /// </summary>
        public bool Delete(string pCode, DataBase pActiveDataBase)
        {
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false)) return (false);
            return (RealDelete());
        }

        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true)) return (false);
            return (RealDelete());
        }

        /// <summary>
        /// Same transaction and save path as Update, but without copying fields or running
        /// CheckProperties, so the loaded row is deleted as read.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return (false);

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return (false);
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return (true);
        }

        /// <summary>
        /// Builds a short record label for error messages, ending in a newline so the helper's
        /// description starts on the next line.
        /// </summary>
        private string RecordVisualizer()
        {
            return (IDFieldName + "=" + _ID.ToString() + " [" + Code + "]" + "\n");
        }

        /// <summary>
        /// Called by Update before any transaction starts; a false result would stop the save.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            return (true);
        }

    }
}

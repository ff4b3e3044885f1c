/*
 * Loads, lists, creates, updates and deletes rows of the OA_City table through the DORVOTRO_Tools
 * helper and a caller-supplied DataBase. The DataBase supplies the SQL Server or SQL Server
 * Compact connections, the transactions, the permission checks and the error log. ListFillData
 * sets up a query struct on the ViewOA_City view, and ListRefresh reuses that struct to fill a
 * caller's DataTable. Get, GetByID and AddNew fill DataTable_ and the property fields for one
 * record, and Update then writes the properties back into that row and saves it in a transaction,
 * so one of them must run first. Delete loads a record by name or ID and removes it the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;
using System.Reflection;


namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM callers. One instance keeps one current record and one list query as instance
    /// state.
    /// </summary>
    [ComVisible(true)]
    public class City
    {
        /// <summary>
        /// Runs every read and save. Its ErrorNumber, ErrorDescription and ErrorCommand are read
        /// right after a failed call to fill the DataBase error log.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by ListFillData, Get, GetByID, AddNew and both Delete overloads. ListRefresh, Update
        /// and a non-blank CountryName assignment dereference it, so on a fresh instance they throw
        /// NullReferenceException until one of those has run.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Set by GetProperties, PrepareNewProperties and RealDelete. Update uses it for the
        /// permission check, the duplicate check and, through GetHashCode, as the action code sent
        /// to the save helper.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Points to the same table as WorkingDataTable[0], so the values SetProperties writes into
        /// Rows[0] are what the save helper stores.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// The view feeds list reads and permission checks, and TableName feeds single-record reads
        /// and saves. All three are public, so changing them retargets every query the class
        /// builds.
        /// </summary>
        public string ViewName = "ViewOA_City";
        public string TableName = "OA_City";
        public string IDFieldName = "OA_CityID";

        /// <summary>
        /// Filled by reference in DB_BeginTransaction and handed unchanged to the matching commit
        /// or rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// Filled only by GetProperties through a lookup in OA_Country, and reset by
        /// ClearPublicVariables. The CountryName setter does not write it.
        /// </summary>
        private string _CountryName;

        /// <summary>
        /// Stays 0 for a new record until Update reads the saved key back from the row.
        /// </summary>
        private int _ID;

        public int ID
        {
            get { return _ID; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            // Strips every Environment.NewLine sequence, so on Windows "Rio\r\nSul" becomes
            // "RioSul" while a lone "\n" stays. A null value throws, because Replace is called on
            // it.
            set { _Name = value.Replace(Environment.NewLine, ""); }
        }

        /// <summary>
        /// A value of 0 means no country, and SetProperties stores DBNull for any value not above
        /// 0.
        /// </summary>
        public int OA_CountryID;

        /// <summary>
        /// The getter returns the name loaded by GetProperties. The setter only resolves a country
        /// name to OA_CountryID.
        /// </summary>
        public string CountryName
        {
            get
            {
                return _CountryName;
            }
            set
            {
                // Reset first, so a blank or unknown name leaves the record with no country.
                OA_CountryID = 0;

                // A blank value returns before ActiveDatabase is touched, so it works even before
                // any load.
                if (value.Trim() == "") return;

                // Matches the trimmed name exactly, and single quotes are doubled so "O'Hara"
                // becomes N'O''Hara'. The lookup passes the open transactions of the DataBase.
                string _str = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An empty result means no match. Error 51212 is logged and the setter returns
                // without throwing, so callers must check the DataBase error list.
                if (_str == "")
                {
                    ActiveDatabase.ErrorAdd(51212, "", "[" + value.Trim() + "] " + "<T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetEntryOA_StockUnitsID", "DORVOTRO_Accounting");
                    return;
                }
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(_str);
            }
        }



        /// <summary>
        /// Wraps ListFillData and discards its bool result, so a failed read shows only in the
        /// DataBase error log.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ReturnDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ReturnDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ReturnDataTable;
        }

        /// <summary>
        /// The list query struct and result array persist between ListFillData and later
        /// ListRefresh calls.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to the read helper, so the same adapter fields are handed back on
        /// every refresh.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// List part --Start
        /// </summary>


        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            // Builds a fresh one-entry struct array, which replaces any earlier list query on this
            // instance.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            // Lists read the view, while single-record reads use TableName.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // Overwritten by ListRefresh, which rebuilds the WHERE text from Filter_String and the
            // view permission.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }



        /// <summary>
        /// Can be called again with a new filter or sort, but only after ListFillData has created
        /// the struct array; before that it throws.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // When the table is not readable, the "1=2" condition makes the read return no rows
            // instead of failing.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE text comes from GetViewPermission, which is given the view and the
                // caller's filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // Logs the failure, then drops the filter and sort and reads again. The result of
                // that retry is not checked, and the method still returns false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// Call This only for changes
        /// This is not refresh full list
        /// This just synchronize changes into ListDataTable
        /// </summary>
        /// <param name="ID_Values">ID of the changed record</param>




        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes one row of an existing list instead of rereading it all. The
            // ActiveDatabase and ViewName parameters hide the fields, while the key column comes
            // from the class field IDFieldName.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values
                , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }



        /// <summary>
        /// List part --End
        /// </summary>



        public bool Get(string pName, DataBase pActiveDataBase)
        {
            // Looks up by name. GetValueByID false makes ClearPublicVariables keep Name and zero
            // _ID.
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Same as GetByID: looks up by key, keeping _ID and clearing Name.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;


        /// <summary>
        /// Shared loader for the Get overloads and Delete. When no row matches it returns false,
        /// except for ActionType_Addnew.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;
            // Runs after the caller set the lookup key, and clears everything except that key.
            ClearPublicVariables(GetValueByID);
            // Returns false without logging an error of its own.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                // The numeric key is concatenated directly, for example "WHERE OA_CityID = 42".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                //This to able to have ' in stings
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";
            }
            // Also used later by SetViewPermissionForStruct when the same struct is saved.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            // Keeps the loaded table as the working row for SetProperties and the later save.
            DataTable_ = WorkingDataTable[0];
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0) return false;

            if(DataTable_.Rows.Count > 0)
            {
                // Copies the first row. Name goes through its setter, so stored newlines are
                // stripped.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CountryID"].ToString().Trim());
                // A second query fetches the country name for the loaded OA_CountryID, with the
                // same transactions as the main read.
                _CountryName = MyDORVOTRO_Tools.GetValue("Name", "OA_Country", "OA_CountryID=" + OA_CountryID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }


            return true;
        }

        /// <summary>
        /// Starts a new record. Set Name and CountryName or OA_CountryID afterwards, then call
        /// Update.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables(bool GetValueByID)
        {
            // Clears whichever key is not used for lookup. Get(42, db) keeps _ID 42 and blanks
            // Name, while Get("Rome", db) keeps Name and sets _ID to 0.
            if (GetValueByID) Name = ""; else _ID = 0;

            OA_CountryID = 0;
            _CountryName = "";
        }

        /// <summary>
        /// Reads the table with key 0 to get the working table a new record is saved through, and
        /// records the action as Addnew.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetByID);
            // Forces _ID to 0, since ClearPublicVariables(true) clears only Name.
            _ID = 0;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;

            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            return true;
        }

        /// <summary>
        /// Writes Name and the country into Rows[0], so a row must exist in DataTable_.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            if(OA_CountryID>0)
                DataTable_.Rows[0]["OA_CountryID"] = OA_CountryID;
            else
                DataTable_.Rows[0]["OA_CountryID"] = DBNull.Value;
        }

        /// <summary>
        /// The steps are: write the row, check permission on the row with its new values, check for
        /// a duplicate name, begin the transaction, apply the view permission to the struct, save,
        /// and then commit or roll back.
        /// </summary>
        public bool Update()
        {
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;
            if (!CheckProperties(UpdateAction)) return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, 
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // GetHashCode on the enum yields its integer value, which is the action code both
            // helper calls take.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            //'Starting To Save
            bool isSave = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            // Rolls back before logging, and RecordVisualizer prefixes the error with the record's
            // key and name.
            if (!isSave)
            {
                //'Disaster Recovery
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            //'Commit Change
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // Reads the key back from the saved row, so ID reflects the key stored for a newly
            // added record.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        public bool Delete(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            // Loads in Delete mode, so a missing record returns false before any transaction
            // starts.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false)) return false;
            return RealDelete();
        }

        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true)) return false;
            return RealDelete();
        }

        private bool RealDelete()
        {
            // Skips SetProperties and CheckProperties, so the row is saved as it was loaded, under
            // the same transaction pattern as Update.
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, 
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            //'Starting To Save
            bool isSave = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog,ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!isSave)
            {
                //'Disaster Recovery
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            //'Commit Change
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }


        private string RecordVisualizer()
        {
            // For _ID 7 and Name "Rome" this gives "OA_CityID=7 [Rome]\n".
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]\n";
        }


        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // A delete skips the duplicate check.
            if (UpdateAction == ActionTypeENUM.ActionType_Delete) return true;

            // Finds another row with the same name while excluding this record's own key. A new
            // record has ID 0, so every existing row is compared: saving "Rome" while row 5 is
            // already "Rome" returns "5".
            string DuplicateID = MyDORVOTRO_Tools.GetValue("SELECT [OA_CityID] FROM [OA_City]" +
             " WHERE [Name]=N'" + (Name.Replace("'", "''")) + "' AND " + IDFieldName + "<>" + ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (DuplicateID != "")
            {
                // Logs error 51243 with the clashing name and ID, and Update then returns false
                // before any transaction starts.
                ActiveDatabase.ErrorAdd(51243, "", "<T>Name</T> [" + Name + "]" + "\n" + "OA_CityID [" + DuplicateID + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }

    }
}

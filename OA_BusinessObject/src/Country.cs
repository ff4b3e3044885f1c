/*
 * Wraps one row of the OA_Country table as an editable record and also serves list queries over
 * the ViewOA_Country view. Get, GetByID and Delete load the row into DataTable_ through
 * GetProperties, and AddNew prepares a table for a new record through PrepareNewProperties. Update
 * or RealDelete then push that same DataTable_ and its MySaveDataToDatabase description back
 * inside a transaction on the shared DataBase object. A record must therefore be loaded or added
 * before Update, because SetProperties writes into DataTable_.Rows[0]. Failures of the tool calls
 * are recorded through ActiveDatabase.ErrorAdd and reported as a false return.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so COM clients see the public fields, properties and methods below.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Country
    {
        /// <summary>
        /// Every public entry point except ListSynchronizeOneRecord overwrites this with the
        /// DataBase passed in; ListRefresh, Update and RealDelete reuse whatever was stored last.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Set by GetProperties, PrepareNewProperties and RealDelete; Update passes it to the
        /// permission check, the duplicate-name check and the save.
        /// </summary>
        public ActionTypeENUM UpdateAction;
            private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

            #region Public Variables

            //_Public_ (Public) Variables
            private int _ID;
            /// <summary>
            /// Read-only to callers. It is set from the id argument of Get, GetByID and Delete,
            /// overwritten from a loaded row, reset to 0 for a new record, and refreshed from the
            /// saved row after Update.
            /// </summary>
            public int ID { get { return _ID; } }
            private string _Name;
            public string CountryCode;
            public int NumericCode;

            //Structures And Tables
            private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
            /// <summary>
            /// List queries keep their own struct and table arrays, so refreshing a list leaves the
            /// single record in MySaveDataToDatabase and WorkingDataTable untouched.
            /// </summary>
            private DataTable[] WorkingDataTableForList;
            /// <summary>
            /// Both adapters are passed by ref to the list read, so they live in fields and carry
            /// over between ListRefresh calls.
            /// </summary>
            private SqlDataAdapter DBSqlDataAdapter;
            private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
            private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
            /// <summary>
            /// After a load this is the same object as WorkingDataTable[0], so the values
            /// SetProperties writes are the rows the save receives.
            /// </summary>
            private DataTable DataTable_ = new DataTable();
            private DataTable[] WorkingDataTable;
            private DataTable DataTableForCheckProps = new DataTable();
            /// <summary>
            /// Filled by DB_BeginTransaction through ref and handed unchanged to the matching
            /// commit or rollback, so one value governs both ends of a save.
            /// </summary>
            private bool IsExternalDBTransaction;

            //Constants
            public string ViewName = "ViewOA_Country";
            public string TableName = "OA_Country";
            public string IDFieldName = "OA_CountryID";
            public string Name
            {
                get { return _Name; }
                // Line breaks are stripped on every assignment, including values loaded from the
                // database. For example, "North\r\nland" becomes "Northland" where NewLine is
                // \r\n, while a lone \n survives there. Assigning null throws because Replace is
                // called on the value.
                set { _Name = value.Replace(Environment.NewLine, ""); }
            }
            #endregion

            #region All The Data Class, Retreive DataTable
            //----------------------------------------RETURN DATABALE----------------------------------
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Builds a fresh table, lets ListFillData fill it through ref and returns it. The bool
            // result is dropped, so a failure is visible only through the errors added to the
            // DataBase.
            var t = new DataTable();
            ListFillData(pActiveDataBase, ref t, SELECT_TOP_RecordsCount, Filter_String, SORT_String); return t;
        }
        #endregion

        #region Public Methods

        /*****************************************************************
        ************************** PUBLIC METHODS ************************
        *****************************************************************/

        #region READ RECORDS

        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // ListRefresh depends on the database and list struct set up here, so ListFillData
            // must run before any ListRefresh on this instance.
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            
            // Lists read from the view, while single-record reads use the base table.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            //Method variables
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // This WHERE value never reaches the query: ListRefresh always replaces it with either
            // the permission result or a blocking clause.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Re-runs the list query with a new filter and sort, reusing the view, id field and row
        /// limit set by the last ListFillData. On a read failure it logs the error, repeats the
        /// read with a condition that matches no rows and no ordering, hands back whatever that
        /// read produced, and returns false.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // 1=2 is never true, so an unreadable view still runs the query but yields zero
                // rows instead of an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is not used directly. The string GetViewPermission returns
                // for it becomes the WHERE clause.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            // Unlike the single-record reads, this overload also takes both adapters by ref, which
            // is why they are fields.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name,
                                        "ListRefresh",
                                        "DORVOTRO_Accounting"
                                        );

                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // The retry's result is not checked, and any exception here is swallowed, so the
                // method still ends by returning false.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                    /* ignored */
                }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
            
        }

        /// <summary>
        /// The ActiveDatabase and ViewName parameters shadow the fields of the same names. This
        /// call uses the connection passed in and leaves the stored ActiveDatabase untouched.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            //Synchronize Record Local / Remote
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection,
                                                        ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        #endregion

        #region READ ONE RECORD
        /// <summary>
        /// Looks up by name. Name is stored first, with line breaks stripped by its setter, and
        /// ClearPublicVariables then resets _ID to 0 before the query. Returns false when no row
        /// matches.
        /// </summary>
        public bool Get(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Looks up by id. Here Name is cleared instead of _ID, and false is returned when no row
        /// matches.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Behaves exactly like Get(int, DataBase).
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }


        /// <summary>
        /// Loads one row from the base table into DataTable_ and copies its columns into the
        /// fields. GetValueByID picks the key: true keeps _ID and filters on the id column, false
        /// keeps Name and filters on [Name]. Returns false when the table is unreadable, when the
        /// read fails, or, for any action but AddNew, when no row matches; all callers here pass
        /// Update or Delete.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables(GetValueByID);
            // An unreadable table returns false without logging anything, unlike a failed read.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The name branch doubles single quotes and uses an N prefix for a Unicode literal,
            // e.g. Cote d'Ivoire becomes N'Cote d''Ivoire'. The id branch concatenates the integer
            // directly.
            if (GetValueByID)
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
            else
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    GetType().Name,
                    "GetProperties",
                    "DORVOTRO_Accounting"
                    );
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && DataTable_.Rows.Count == 0)
                return false;
            if (DataTable_.Rows.Count > 0)
            {
                // Stored values overwrite the lookup key, so after a name lookup _ID holds the
                // row's id and Name holds the trimmed stored name.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                CountryCode = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["CountryCode"].ToString());
                NumericCode = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericCode"].ToString());
            }
            return true;
        }
        #endregion

        #region CREATE RECORDS
        /// <summary>
        /// Prepares a blank record. The caller then sets Name, CountryCode and NumericCode and
        /// calls Update, which saves with the AddNew action.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// Resets every field except the one used as the lookup key. With GetValueByID true, _ID is
        /// kept and Name is cleared; otherwise Name is kept and _ID is set to 0.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
                Name = "";
            else _ID = 0;
            CountryCode = "";
            NumericCode = 0;

        }

        /// <summary>
        /// Reads the base table with the filter id = 0, passing 0 as the read's first argument.
        /// Update later writes into Rows[0] of this table, so this read must leave a row there for
        /// the new record.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetByID);
            // Forced to 0 after the clear, because passing true above keeps the previous id.
            _ID = 0;


            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                       MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                       ErrorTypeENUM.ErrorType_Error,
                       Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                       GetType().Name,
                       "PrepareNewProperties",
                       "DORVOTRO_Accounting"
                       );
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            return true;
        }
        #endregion

        #region UPDATE RECORDS
        /// <summary>
        /// Copies the fields into row 0 of the loaded table. This throws if nothing has been loaded
        /// or added, since the initial DataTable_ has no rows.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["CountryCode"] = CountryCode;
            DataTable_.Rows[0]["NumericCode"] = NumericCode;
        }

        /// <summary>
        /// Writes the fields into DataTable_, checks permission for UpdateAction, rejects a
        /// duplicate name, then saves inside a transaction. On failure it rolls back and logs the
        /// error prefixed with the record's id and name. On success it commits and rereads _ID from
        /// the row, so a new record's id is picked up if the save wrote it back.
        /// </summary>
        public bool Update()
        {
            // Fields are copied first so IsActionEnable sees the values about to be saved.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;
            if (!CheckProperties(UpdateAction))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // For an int-based enum, GetHashCode returns the member's integer value, which both
            // calls take as the action code.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool RetValue = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                            ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!RetValue)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name,
                                        "Update",
                                        "DORVOTRO_Administrate"
                                        );
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        #endregion

        #region DELETE RECORDS
        /// <summary>
        /// Loads the record by name with the Delete action, then removes it. If no row matches, it
        /// returns false before any permission check.
        /// </summary>
        public bool Delete(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
                return false;
            return RealDelete();
        }

        /// <summary>
        /// Same flow as the name overload, keyed by id.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;
            return RealDelete();
        }

        /// <summary>
        /// Deletes the row GetProperties loaded, reusing its struct and table. The steps mirror
        /// Update but skip SetProperties and the duplicate-name check.
        /// </summary>
        private bool RealDelete()
        {
            // Set again even though GetProperties already did, so the permission check and the
            // save always see Delete.
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool RetValue = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                            ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!RetValue)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name,
                                        "RealDelete",
                                        "DORVOTRO_Administrate"
                                        );
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        private string RecordVisualizer()
        {
            // Produces a line such as "OA_CountryID=12 [France]" followed by a newline, which
            // Update and RealDelete put in front of the tool's error text.
            return IDFieldName + "=" + _ID + " [" + Name + "]" + "\n";
        }

        #endregion

        #endregion

        #region PRIVATE

        /*****************************************************************
        ************************* PRIVATE METHODS ************************
        *****************************************************************/

        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Duplicate-name rule for every action but Delete: no other row may carry this name.
            // Excluding the record's own id lets an unchanged name be saved again, and a new
            // record with ID 0 is compared against every row whose id is not 0.
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string OA_CountryID = "";
                // Name is quote-escaped the same way as the name lookup in GetProperties, and the
                // id comes from the ID property.
                OA_CountryID = MyDORVOTRO_Tools.GetValue("SELECT [OA_CountryID] FROM [OA_Country] WHERE [Name]=N'" + Name.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An empty result means no other row has this name. Any other result is the
                // clashing id, which is logged with error number 51133.
                if (OA_CountryID != "")
                {
                    ActiveDatabase.ErrorAdd(51133, "", "<T>Name</T> [" + Name + "]" + "\n" + "OA_CountryID [" + OA_CountryID + "]",
                        "",
                        ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name,
                        "CheckProperties",
                        "DORVOTRO_Accounting"
                        );
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}

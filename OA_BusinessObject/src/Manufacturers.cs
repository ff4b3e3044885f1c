/*
 * Loads, lists, creates, updates and deletes manufacturer records, with each step handed to a
 * DORVOTRO_Tools instance and a DataBase that supplies connections, transactions, permissions and
 * error logging. The list path runs ListFillData, which sets up the list query, and then
 * ListRefresh, which can be called again to re-read the list. The single-record path starts with
 * Get, GetByID or AddNew, which fill DataTable_ and set UpdateAction. Update then writes Name back
 * into that row, checks permissions and license, and saves inside a transaction. Delete does its
 * own load and check before removing the record in a transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Each instance holds the database it was last given and the working tables of its last load,
    /// so calls on one instance depend on what earlier calls left behind.
    /// </summary>
    [ComVisible(true)]
    public class Manufacturers
    {
        public string Name
        {
            get { return _Name; }
            // Line breaks are removed rather than rejected, so "A\r\nB" is stored as "AB" where
            // Environment.NewLine is "\r\n"; a null value throws here, because Replace is called
            // on it.
            set { _Name = value.Replace(System.Environment.NewLine, ""); }
        }

        /// <summary>
        /// Returns a DataTable with the data from the database.
        /// </summary>
        /// <param name="SELECT_TOP_RecordsCount">The number of the top records to be retrieved. If is less than 1 then is ignored.</param>
        /// <param name="Filter_String">String in the format FieldName = Val1#;FieldName = Val2# </param>
        /// <param name="SORT_String">String in the format 
        /// 'ASC' after the Field name makes the rows to be ordered from the smallest to the biggest (ascending)
        /// 'DESC' after the Field name makes the rows to be ordered from the biggest to the smallest (descending)
        /// example: FirstName ASC, LastName DESC
        /// </param>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // A fresh table is made on each call, so the caller owns the result and later list
            // reads do not change it.
            System.Data.DataTable LocalDataTable = new System.Data.DataTable();

            ListFillData(pActiveDataBase, ref LocalDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return LocalDataTable;
        }

        /// <summary>
        /// Fills the DataTable with unlimited columns!
        /// You must assign only the first column!
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // The database is kept in a field because ListRefresh has no database parameter and
            // reuses this one.
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            // The list reads from the view, while single-record loads read from the table and use
            // the view only for permissions.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // ListRefresh always replaces this WHERE string before it reads, so the ID filter set
            // here is never used in a query.
            MySaveDataToDatabaseForList[0].WHERE_String = "[OA_ManufacturersID] = " + ID;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Refresh the list!
        /// You can not refersh the list wihout filling it first!
        /// </summary>
        /// <param name="ListDataTable">The list must be valid!!!</param>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // ListRefresh needs ListFillData to have run first, since it writes into the list
            // struct array and uses the database that ListFillData stored.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // "1=2" matches no row, so a user who cannot read the table gets an empty list
                // rather than an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // Filter_String goes through the database's view-permission logic, and the WHERE
                // string that comes back replaces anything set before.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                // This check comes after the permission step, so with no license the empty-result
                // filter overrides whatever the permission step produced; the error is logged but
                // the read still runs.
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout)) 
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // After a failed read, the query is run again with a filter that matches nothing
                // and no ORDER BY, which drops a sort string that may have caused the failure.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    // Whatever the second read left in the working array is handed to the caller,
                    // and any exception from that is swallowed; the method returns false in either
                    // case.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];

            return true;
        }

        /// <summary>
        /// When you have updated one record by opening a separate connection or if you have updated one record that is not in the List you can synchronize the single opened record in the List thus avoiding to read the whole View again.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // The ViewName argument is used, but the key column always comes from the IDFieldName
            // field, and the ID_FieldName argument is not passed on.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Populates the properties of the class!
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            // Get and GetByID do the same thing: both load with the Update action, so the loaded
            // row can then be saved by Update.
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Populates the properties of the class!
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            // UpdateAction must be set before ClearPublicVariables, which decides from it whether
            // to reset the ID.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // If the table is not readable, false is returned with Name already cleared and no
            // error logged.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Unlike the list filter, this string includes the WHERE keyword; for ID 5 it becomes
            // "WHERE OA_ManufacturersID = 5".
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                // An ID with no matching row returns false and leaves the cleared values in place.
                if (DataTable_.Rows.Count == 0)
                {
                    return false;
                }

                // The ID is read back from the row, not kept from the argument, so the object
                // holds the key the database actually returned.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
            }

            return true;
        }

        /// <summary>
        /// Populates the properties with default values! 
        /// The new properties are not inserted in the database until you hit Update!
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;

            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables()
        {
            // Only a new record resets the ID; for Update and Delete, the ID set by the caller
            // must survive so it can be used in the WHERE string.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }

            Name = "";
        }

        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The query asks for ID 0 and is run with the Addnew action, so the row that Update
            // later fills comes from this read.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            return true;
        }

        /// <summary>
        /// Only Name is copied into the row; the ID column is left to the save routine.
        /// </summary>
        private void SetProperties()
        {
            // This needs row 0 of DataTable_, which exists only after a successful Get, GetByID or
            // AddNew; the table the field starts with has no rows.
            DataTable_.Rows[0]["Name"] = Name;
        }

        public bool Update() 
        {
            // The row is updated before IsActionEnable so the permission check sees the values
            // that are about to be saved.
            SetProperties();
            
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            
            // IsExternalDBTransaction is set here and passed to the rollback or commit below, so
            // both must use the flag from this call.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // _ID is passed by ref, so the save routine can change it.
            bool SaveData_ = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, 
                                                                      ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                                      ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!SaveData_)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // RecordVisualizer adds the ID and name at the front of the error text, so the log
                // shows which record failed.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false; 
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // The ID is read again from the saved row after the commit, so after an AddNew the ID
            // property returns the new key.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        private string RecordVisualizer()
        {
            // For ID 7 and Name "Bolt", this gives "OA_ManufacturersID=7 [Bolt]\n".
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]\n";
        }

        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            // The license is checked before anything is read, so an unlicensed delete never
            // touches the database.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Loading with the Delete action keeps _ID through ClearPublicVariables, and it fills
            // DataTable_ and the save struct that the delete call below uses.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }
            
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            // The permission check gets the loaded row, so it can judge the record as it is
            // stored.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }            
            
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);


            // The same save routine performs the delete, chosen by the action code in
            // UpdateAction.
            bool SaveData_ = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                                                                      ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                                      ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!SaveData_)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false; 
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;            
        }

        /// <summary>
        /// The parameter has the same name as the UpdateAction field and hides it; only the license
        /// is checked here, whatever the action.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }








        #region Auto Properties

        /// <summary>
        /// OA_ManufacturersID
        /// </summary>
        public int ID
        {
            // The ID is read-only from outside and changes only through Get, GetByID, Delete, the
            // loading code and Update.
            get { return _ID; }
        }

        #endregion










        #region Declarations

        DataBase ActiveDatabase;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// This field is public, so code outside the class can change which action Update performs.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        private int _ID;
        private string _Name;

        /// <summary>
        /// The list uses its own struct and table arrays, so list reads do not disturb a single
        /// record that is already loaded for editing.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;
        /// <summary>
        /// The adapters are passed by ref into the list read and kept here between ListRefresh
        /// calls.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;

        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();

        bool IsExternalDBTransaction;

        /// <summary>
        /// These names are public fields, so a caller could point the object at another view, table
        /// or key column; every query and permission check reads them.
        /// </summary>
        public string ViewName = "ViewOA_Manufacturers";
        public string TableName = "OA_Manufacturers";
        public string IDFieldName = "OA_ManufacturersID";
        #endregion
    }
}

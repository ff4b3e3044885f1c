using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// In this class you can store and manage informations for Vehicles.
    /// </summary>
    [ComVisible(true)]
    public class Vehicles
    {

        #region Properties Get set

        /// <summary>
        /// Gets OA_VehiclesID value from database.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }

        /// <summary>
        /// Gets Or sets Number value from database.
        /// </summary>
        public string Number
        {
            get
            {
                return _Number;
            }
            set
            {
                // Every Environment.NewLine is removed, so on Windows "AB\r\n12" becomes "AB12". A
                // null value throws, because Replace is called on it.
                _Number = value.Replace(System.Environment.NewLine, "");
            }
        }

        /// <summary>
        /// Gets Or sets Trailer value from database.
        /// </summary>
        public string Trailer
        {
            get
            {
                return _Trailer;
            }
            set
            {
                // Same rule as Number: line breaks are removed, and null throws.
                _Trailer = value.Replace(System.Environment.NewLine, "");
            }
        }

        #endregion

        #region Data Access List

        private DataBase ActiveDatabase;

        /// <summary>
        /// Return a filtered, sorted datatable
        /// </summary>
        /// <param name="SELECT_TOP_RecordsCount">Count of limit records to access. Default "0" for all records</param>
        /// <param name="Filter_String">Filter rows using the filter expression like: "Value1 > 0 AND Value2 > 0"</param>
        /// <param name="SORT_String">Sort rows using  sort expression like: "Value1 ASC, Value2 DESC"</param>
        /// <returns>A filled DataTable</returns>
        public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            // The table is returned even when filling fails. In that case it may be empty, and the
            // error is logged on the database object.
            DataTable newDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref newDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return newDataTable;
        }

        /// <summary>
        /// Fill A list to display on list
        /// </summary>
        /// <param name="SELECT_TOP_RecordsCount">Count of limit records to access. Default "0" for all records</param>
        /// <param name="Filter_String">Filter rows using the filter expression like: "Value1 > 0 AND Value2 > 0"</param>
        /// <param name="SORT_String">Sort rows using  sort expression like: "Value1 ASC, Value2 DESC"</param>
        /// <returns>True: Success, False: Something went wrong</returns>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // The database is kept in a field because ListRefresh uses it later without taking it
            // as a parameter.
            ActiveDatabase = pActiveDataBase;

            // The list keeps its own struct and table arrays. Listing therefore never overwrites
            // MySaveDataToDatabase or DataTable_, which hold the record loaded by Get or AddNew.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            //Set which fields will be used by list
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Refresh all or filtered List
        /// </summary>
        /// <param name="Filter_String">Filter rows using the filter expression like: "Value1 > 0 AND Value2 > 0"</param>
        /// <param name="SORT_String">Sort rows using  sort expression like: "Value1 ASC, Value2 DESC"</param>
        /// <returns>True: Success, False: Something went wrong</returns>
        public bool ListRefresh(ref DataTable ListDataTable, String Filter_String, String SORT_String)
        {
            //Get data from database
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // If the user cannot read the table, the WHERE clause becomes "1=2". The read still
            // runs and returns an empty table that has the view's columns, so the list does not
            // fail.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, MySaveDataToDatabaseForList[0].WHERE_String, -1);
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                // After a failed read, the view is read again with "1=2" and no ORDER BY. The
                // caller then gets an empty table with columns instead of stale rows. The method
                // still returns false.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                // The result of this second read is ignored, because the error has already been
                // logged above.
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }

        /// <summary>
        /// Synchronize list with other PC
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, Int32 ID_Values)
        {
            // This refreshes one row of an existing list table by its id, rather than reloading
            // the whole list.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #endregion
        #region Public Functions Vehicles

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// This comment about function below:
        /// This function can get information about Car by using Number as a parameter.
        /// </summary> 
        public bool Get(String pNumber, DataBase pActiveDataBase)
        {
            Number = pNumber;
            ActiveDatabase = pActiveDataBase;
            // Both overloads end in GetProperties. The flag tells it whether to look up by _ID or
            // by Number.
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// This comment about function below:
        /// This function can get information about Car by using ID as a parameter.
        /// </summary> 
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // The id is set before GetProperties, which keeps it when clearing the other fields.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// This comment about function below:
        /// Get a data table by using id
        /// </summary> 
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// This comment about function below:
        /// This function will fill public properties by using the selected or specified information.
        /// </summary> 
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            // This runs before the read so that values from an earlier record are not kept. The
            // lookup key is kept: by id, _ID stays and Number is cleared; by number, Number stays
            // and _ID is set to 0.
            ClearPublicVariables(GetValueByID);

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            else
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Number]=N'" + Number.Replace("'", "''") + "'";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            //Get data from database
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];

            // When no row matches, the method still returns true and the properties stay cleared.
            // After a lookup by number, _ID stays 0. After a lookup by id, Number stays "".
            if (DataTable_.Rows.Count > 0)
            {
                // _ID is taken from the row found, so a lookup by number also fills in the id.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Number = DataTable_.Rows[0]["Number"].ToString().Trim();
                Mark = DataTable_.Rows[0]["Mark"].ToString().Trim();
                Trailer = DataTable_.Rows[0]["Trailer"].ToString().Trim();
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
            }
            return true;
        }

        /// <summary>
        /// This comment about function below:
        /// This function will prepare properties to add new information
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            // This prepares an insert. A later Update writes the new record.
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// This comment about function below:
        /// This function will clear public varaible regarding the GetValueByID.
        /// </summary>  
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
                Number = "";
            else
                _ID = 0;
            Mark = "";
            Trailer = "";
            Comment = "";
        }

        /// <summary>
        /// This comment about function below:
        /// This function will prepare new properties
        /// </summary>
        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;
            // With true, Number is cleared and _ID keeps its current value.
            ClearPublicVariables(GetAccountInfoByID);

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // No record has id 0, so this read gives the table layout with no existing row. The
            // new record is built on that layout, and the read uses the create permission.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            //Get data from database
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];

            return true;
        }
        /// <summary>
        /// This comment about function below:
        /// This function will set properties.
        /// </summary> 
        private void SetProperties()
        {
            // DataTable_ must already hold a row, prepared by Get or AddNew. On the empty table
            // the class starts with, Rows[0] throws.
            DataTable_.Rows[0]["Number"] = Number;
            DataTable_.Rows[0]["Mark"] = Mark;
            DataTable_.Rows[0]["Trailer"] = Trailer;
            DataTable_.Rows[0]["Comment"] = Comment;
        }


        #endregion

        #region Sql Update Vehicles

        /// <summary>
        /// This comment about function below:
        /// This function will update selected information of Vehicles. If it is new will submit on database and update public properties.
        /// Values will be checking before update themselfs. If its true continue for update process.
        /// If false there will be an rollback.
        /// returns false if unsuccessful
        /// </summary>

        public bool Update()
        {
            // The edited values are written into the row before the permission check, so
            // IsActionEnable sees the data that will be saved.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            //Checking the parameters is correct to continue to update
            if (!CheckProperties(UpdateAction))
                return false;

            // The helper sets IsExternalDBTransaction. Rollback and commit below receive the same
            // flag, so every begin must be followed by exactly one of them on every path.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // View permissions are applied to the struct inside the transaction, just before the
            // save.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }
            // The commit comes only after a successful save. A failed save is rolled back and
            // logged, and the method returns false.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The id is read back from the row after the save. After an insert, it holds the key
            // of the new record.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// This comment about function below:
        /// This function will make the visualization of the corresponding record.
        /// </summary> 
        private string RecordVisualizer()
        {
            // The output looks like "OA_VehiclesID=5\n". It is put in front of the error text so
            // the log shows which record failed.
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }

        #endregion

        #region Delete

        /// <summary>
        /// This comment about function below:
        /// Deletes the vehicle with the given id.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // The row is loaded first, so the permission check and the delete both work on the
            // stored record. An id that is not found still passes this step with an empty table.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            // Same pairing as in Update: the begin here must be matched by the rollback or commit
            // below.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        #endregion

        #region Check Properties Vehicles

        /// <summary>
        /// This comment about function below:
        /// Check the entered parameter before doing operations on database.
        /// True will return after all the checking process.
        /// </summary>
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            return true;
        }
        #endregion
        
        
        #region Class veriables

        public string ViewName = "ViewOA_Vehicles";
        public string TableName = "OA_Vehicles";
        public string IDFieldName = "OA_VehiclesID";

        private int _ID;
        private string _Number;
        public string Mark;
        private string _Trailer;
        public string Comment;

        public ActionTypeENUM UpdateAction;

        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;

        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        private bool IsExternalDBTransaction;
        #endregion
        #region Class methods - without events

        /// <summary>
        /// This starts empty until Get or AddNew fills it. Update needs one of those calls first.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        #endregion

    }
}

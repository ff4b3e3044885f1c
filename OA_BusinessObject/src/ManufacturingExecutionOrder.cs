/*
 * Loads, creates, updates and deletes a single manufacturing execution order, and fills list
 * tables of orders from the view. Get, GetByID and Delete set the record ID and database, then
 * GetProperties reads one row into DataTable_ and copies its columns into the public fields.
 * AddNew instead runs PrepareNewProperties, which reads an empty record set and two lookup queries
 * to preset the work-in-process account. Update and RealDelete reuse the DataTable_,
 * MySaveDataToDatabase and WorkingDataTable built by those loads, so one of them must run first.
 * The list methods keep their own arrays, and ListRefresh depends on a prior ListFillData.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposes the class to COM clients as well as .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class ManufacturingExecutionOrder
    {
        /// <summary>
        /// Helper instance through which every query, read, save and transaction call in this class
        /// is made.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Assigned by Get, GetByID, AddNew, Delete and ListFillData. The two account property
        /// setters query through its connections, so it must be assigned before they are used.
        /// </summary>
        private DataBase ActiveDatabase;
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        public string ViewName = "ViewOA_ManufacturingExecutionOrder";  //SQL Server kiadás esetén a nézet neve
        public string TableName = "OA_ManufacturingExecutionOrder";  //View megléte esetén a view mögött álló tábla neve
        public string IDFieldName = "OA_ManufacturingExecutionOrderID"; //Az azonosító érték mezőjének neve

        /// <summary>
        /// Set by the last GetProperties, PrepareNewProperties or RealDelete call. Update passes it
        /// to the permission check and to the save as the action to perform.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        private int _ID;
        public int ID
        {
            get { return _ID; }
        }
        //*******************
        //*******************
        public DateTime Date;
        public int DocumentNumber;
        public bool RedistributeTotalCost;
        public string Comment;
        private int _WorkInProcessOA_AccountsID;
        public int WorkInProcessOA_AccountsID
        {
            get { return _WorkInProcessOA_AccountsID; }
            set
            {
                // Both fields are cleared first, so an ID with no matching account leaves ID 0 and
                // an empty account text rather than the previous values. For example, setting 999
                // when no account 999 exists gives 0 and "".
                _WorkInProcessOA_AccountsID = 0;
                _WorkInProcessAccount = "";
                DataTable TempDataTable = new DataTable();
                // The value is an int, so it is concatenated as a plain numeric literal.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [OA_AccountsID]=" + value, TempDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (TempDataTable.Rows.Count > 0)
                {
                    // The ID and the account text are only stored together, which keeps them in
                    // step with each other.
                    _WorkInProcessOA_AccountsID = value;
                    _WorkInProcessAccount = TempDataTable.Rows[0]["Account"].ToString();
                }
            }
        }

        private string _WorkInProcessAccount;
        public string WorkInProcess_Account
        {
            get { return _WorkInProcessAccount; }
            // Looks the account up by its text instead of its ID; the same reset-then-fill rule
            // applies.
            set
            {
                _WorkInProcessOA_AccountsID = 0;
                _WorkInProcessAccount = "";
                DataTable TempDataTable = new DataTable();
                // A null value becomes an empty string, and single quotes are doubled to stay
                // inside the N'' literal. For example, WIP's becomes N'WIP''s'.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account]=N'" + (value ?? "").Replace("'", "''") + "'", TempDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (TempDataTable.Rows.Count > 0)
                {
                    // The ID is taken from the found row, while the text is kept exactly as it was
                    // passed in.
                    _WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(TempDataTable.Rows[0]["OA_AccountsID"].ToString());
                    _WorkInProcessAccount = value;
                }
            }
        }
        //*******************
        //*******************
        private Tools MyTools = new Tools();

        /// <summary>
        /// Builds a new table and fills it through ListFillData. The bool result is not passed on,
        /// so callers see only the table.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable VisibleDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref VisibleDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return VisibleDataTable;
        }

        //Ha csak listát akarunk lekérdezni, akkor használjuk ezt.
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Stored so that later ListRefresh calls and the account setters use this database.
            ActiveDatabase = pActiveDataBase;
            // Fresh one-element arrays are created on each call. ListRefresh reuses them, so it
            // needs a prior ListFillData.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            //new--
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // ListRefresh replaces this WHERE_String before reading, so the filter reaches the
            // query only through GetViewPermission.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            //new --
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Re-reads the list with a new sort and filter, using the struct, database and adapters
        /// kept from ListFillData.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            //*****************
            //*****************
            //new --
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the table is not readable, "1=2" matches no rows. The read then still returns
            // an empty table with the view's columns instead of failing.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE clause is whatever GetViewPermission returns for the caller's filter
                // on this view.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            // The adapters are passed by ref and held in fields, so they carry over between list
            // reads.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                //caused by error, select only entries with nonexist ID
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // The assignment is guarded, and any exception from it is ignored. The method then
                // reports false whatever the table holds.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }
            //*****************
            //*****************
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }

        // ha az egyik objektumban megváltoztatunk egy rekordot, azt ezzel szinkronizáljuk
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Works only from its parameters: the ActiveDatabase parameter hides the field, and no
            // instance state is read. It refreshes the one row with the given ID in the given list
            // table.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, ID_FieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        // get one ManufacturingExecutionOrder
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Same steps as GetByID: remember the ID and database, then load with the Update
            // action.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        // get one ManufacturingExecutionOrder
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        //GetProperties is called from Public Get(pID,pActiveDataBase) or from Public Delete() routines
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            // Fields are reset before the read, so a failed or empty read leaves default values in
            // them.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();
            //********************
            //********************
            // new --
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            //********************
            //********************

            //*****************
            //*****************
            // new --
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // _ID is an int, so the clause is a plain numeric comparison on the ID column.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            //new --
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            // Kept as the working row. SetProperties, Update and the permission checks operate on
            // Rows[0] of this table.
            DataTable_ = WorkingDataTable[0];
            //*****************
            //*****************
            //If Action is not "New" (Load or Delete) number of records must be 1
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }

            if (DataTable_.Rows.Count > 0)
            {
                // The ID is taken back from the row, so _ID matches what the database returned.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                Date = DateTime.Parse(DataTable_.Rows[0]["Date"].ToString());
                DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString());
                // Goes through the property setter instead of the backing field, so the account
                // text is looked up from OA_Accounts. An ID of 0 or an unknown ID leaves both
                // values cleared.
                WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                RedistributeTotalCost = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["RedistributeTotalCost"].ToString());
            }
            return true;
        }

        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties();
        }

        /// <summary>
        /// Resets the public fields. Date defaults to the server's time, not the local clock.
        /// </summary>
        private void ClearPublicVariables()
        {
            // when creating a new record
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // _ID is only zeroed for a new record. For load and delete the requested ID
                // survives, so GetProperties can build its WHERE clause from it.
                _ID = 0;
            }
            Date = MyTools.GetServerDateTime(ActiveDatabase);
            _WorkInProcessAccount = "";
            _WorkInProcessOA_AccountsID = 0;
            DocumentNumber = 0;
            Comment = "";
            RedistributeTotalCost = false;
        }

        //PrepareNewProperties is called from Public AddNew(pActiveDataBase) routine
        private bool PrepareNewProperties()
        {
            // The action is set before ClearPublicVariables runs, so the ID is reset to 0.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
            // Uses the server date that was just set. The next number is computed from the highest
            // existing number.
            DocumentNumber = GetNewNumericDocumentNumber(Date);

            //********************
            //********************
            // new --
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTable = new DataTable[3];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // Takes the user's newest transaction that is linked to an order, ordered by
            // transaction ID descending with TOP (1), and returns that order's account. The RIGHT
            // JOINs keep the transaction even when the order or account row is missing, so the
            // Account column can be null.
            MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT TOP (1) [M].[OA_AccountsID],[A].[Account]  FROM [OA_Accounts] AS [A] RIGHT JOIN ([OA_ManufacturingExecutionOrder] AS [M] RIGHT JOIN [OA_Transactions] AS [T] ON [M].[OA_ManufacturingExecutionOrderID]=[T].[OA_ManufacturingExecutionOrderID]) ON  [A].[OA_AccountsID]=[M].[OA_AccountsID]  WHERE [T].[OA_ManufacturingExecutionOrderID] IS NOT NULL AND [T].[OA_ManufacturingExecutionOrderID]>0 AND [T].[OA_UsersID]=" + ActiveDatabase.OA_UsersID + " ORDER BY [T].[OA_TransactionsID] DESC";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "ViewOA_ManufacturingAccounts";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManufacturingAccountsID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE [Name]='Work in process'";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            // The user's last used account takes priority. The default account is only used when
            // that query finds nothing.
            if (WorkingDataTable[1].Rows.Count != 0)
            {
                _WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[1].Rows[0]["OA_AccountsID"].ToString());
                _WorkInProcessAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["Account"].ToString());
            }
            else
            {
                // The default is skipped when its Account is DBNull, leaving the account fields
                // cleared.
                if (WorkingDataTable[2].Rows.Count != 0 && !(DBNull.Value.Equals(WorkingDataTable[2].Rows[0]["Account"])))
                {
                    _WorkInProcessOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["OA_AccountsID"].ToString());
                    _WorkInProcessAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[0]["Account"].ToString());
                }
            }
            //********************
            //********************
            return true;
        }

        /// <summary>
        /// Returns the highest number across the whole table plus one, without regard to year or
        /// the DocumentDate argument. For example, a maximum of 41 gives 42.
        /// </summary>
        public int GetNewNumericDocumentNumber(System.DateTime DocumentDate)
        {
            string SQL_String = "SELECT MAX(NumericDocumentNumber)" + " FROM [OA_ManufacturingExecutionOrder] ";
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL_String, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>
        /// Reports whether another order already uses this number within the calendar year of
        /// DocumentDate. A positive exclude ID leaves out that order, so a record being edited does
        /// not match itself.
        /// </summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_ManufacturingExecutionOrderID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int Year = DocumentDate.Year;
            string SQL_String;
            if (ExcludeOA_ManufacturingExecutionOrderID > 0)
            {
                // For a date in year Y, the range runs from 'Y-1-1' up to but excluding
                // '(Y+1)-1-1'.
                SQL_String = "SELECT COUNT(*) AS CNT FROM [OA_ManufacturingExecutionOrder] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber + " AND [Date]>='" + Year + "-1-1' AND [Date]<'" + (Year + 1) + "-1-1' AND [OA_ManufacturingExecutionOrderID]<>" + ExcludeOA_ManufacturingExecutionOrderID;
            }
            else
            {
                SQL_String = "SELECT COUNT(*) AS CNT FROM [OA_ManufacturingExecutionOrder] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber + " AND [Date]>='" + Year + "-1-1' AND [Date]<'" + (Year + 1) + "-1-1'";
            }
            int DocumentCount = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL_String, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (DocumentCount > 0) { return true; } else { return false; }
        }

        //Save Prop values to DataTable
        private void SetProperties()
        {
            DataTable_.Rows[0]["Date"] = Date;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            // An account ID of 0 means "none", so the column is stored as NULL instead of 0.
            if (_WorkInProcessOA_AccountsID == 0)
            {
                DataTable_.Rows[0]["OA_AccountsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_AccountsID"] = _WorkInProcessOA_AccountsID;
            }
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["RedistributeTotalCost"] = RedistributeTotalCost;
        }
        public bool Update(bool GenerateNewDocumentNumber = false)
        {
            // The fields are copied into the row first, so the permission check below sees the
            // values about to be saved.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction
                , ViewName
                , TableName
                , DataTable_
                ))
            {
                return false;
            }


            // The checks come before the transaction opens, so a refusal needs no rollback.
            if (!CheckProperties(UpdateAction)) { return false; }
            // IsExternalDBTransaction is filled by ref here and handed to the later commit or
            // rollback call.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // The number is recomputed inside the transaction, replacing the value set earlier.
            // SetProperties has already run, so the new number is written to both the field and
            // the row.
            if (GenerateNewDocumentNumber)
            {
                DocumentNumber = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT MAX(NumericDocumentNumber) FROM [OA_ManufacturingExecutionOrder] ", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))+1;
                DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            }

            // GetHashCode on an enum returns its underlying integer, which serves as the action
            // code here and in the save call.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment"
                , MySaveDataToDatabase, WorkingDataTable
                , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout
                , ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                // The transaction is rolled back before the error is logged. RecordVisualizer
                // prefixes the record ID to the description.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // After the commit, _ID is read from the row's ID column, so the ID property matches
            // what the save left in the row.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// The list state is kept apart from the single-record arrays, so refreshing a list does
        /// not disturb a loaded record.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;

        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Built by GetProperties or PrepareNewProperties and reused by Update and RealDelete.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;
        bool IsExternalDBTransaction;

        /// <summary>
        /// The record is loaded first with the Delete action, so the row and struct exist for the
        /// permission check and the save. A missing record returns false.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete)) { return false; }
            return RealDelete();
        }

        // Delete 
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction
                , ViewName
                , TableName
                , DataTable_
                ))
            {
                return false;
            }
            //********************
            //********************
            //Az objektum elérhetőségének ellenőrzése
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }
            //********************
            //********************
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            //**************
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // Runs the save with the Delete action code, in the same transaction pattern as
            // Update.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name"
                , MySaveDataToDatabase, WorkingDataTable
                , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout
                , ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            //**************   
            return true;
        }

        //Melyik rekordon volt a művelet
        private string RecordVisualizer()
        {
            // Produces a prefix such as "OA_ManufacturingExecutionOrderID=15\n" for error
            // descriptions.
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }

        //Check Properties before Running Update sql
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            //********************
            //********************
            //Az objektum elérhetőségének ellenőrzése
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "","You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }
    }
}

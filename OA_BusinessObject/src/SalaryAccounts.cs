/*
 * Loads, edits and deletes salary-account rows and their child rows, which link a salary account
 * to an account and an employee department. All database work goes through a DORVOTRO_Tools helper
 * and the DataBase object passed in. Lists follow GetDataTable → ListFillData → ListRefresh, which
 * returns a view-backed table and hooks a ColumnChanging handler that resolves typed Account text
 * to OA_AccountsID. Single records follow Get or AddNew, then the caller sets the public fields,
 * then Update; Delete loads the row itself before removing it. The department-account methods
 * repeat these paths with DA-suffixed state, but share the OA_AccountsID and CreateSubAccounts
 * fields with the salary-account path. Every write runs in a transaction that is committed on
 * success or rolled back with an error logged.
 */
using System;
using System.Data;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// The class is exposed to COM, so its public fields and methods are what COM callers see.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SalaryAccounts
    {
        /// <summary>
        /// A single helper instance performs every read and write. After a failed call, its
        /// ErrorNumber, ErrorDescription and ErrorCommand are copied into ActiveDatabase.ErrorAdd.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Each public entry method assigns this: ListFillData, Get, AddNew, Delete and their
        /// department counterparts. ListRefresh, Update, the column handlers and the private
        /// methods use it without a null check, so one of those entry methods must run first.
        /// </summary>
        DataBase ActiveDatabase;
       
        /// <summary>
        /// One-record working table for the salary account. Get and AddNew take it from
        /// WorkingDataTable[0], SetProperties writes the public fields into Rows[0], and Update
        /// reads the stored key back from it after commit.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// ViewName drives the permission calls (IsTableReadable, GetViewPermission,
        /// IsActionEnable), while TableName is the table read and saved for single records. The
        /// department-account readability checks also use these two salary-account names.
        /// </summary>
        public string ViewName = "ViewOA_SalaryAccounts";
        public string TableName = "OA_SalaryAccounts";
        public string IDFieldName = "OA_SalaryAccountsID";
        /// <summary>
        /// Key column of OA_SalaryDepartmentAccounts. It builds the single-record WHERE and the
        /// RecordVisualizerDepartmentAccounts text.
        /// </summary>
        public string IDDepartmentFieldName = "OA_SalaryDepartmentAccountsID";
        

        /// <summary>
        /// Current action for the salary-account record, set by GetProperties, PrepareNewProperties
        /// and RealDelete. It is handed to IsActionEnable, and to the helper as
        /// UpdateAction.GetHashCode().
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Current action for the department-account record, set by GetDepartmentAccountProperties,
        /// PrepareNewPropertiesDepartmentAccounts and RealDeleteDepartmentAccounts.
        /// </summary>
        public ActionTypeENUM UpdateActionDepartmentAccount;

        /// <summary>
        /// Keys of the loaded records. Each is set from the caller's ID, overwritten from the
        /// loaded row, and passed by ref to the save so the helper can write back into it.
        /// </summary>
        int _ID, _OA_SalaryDepartmentAccountsID;
        /// <summary>
        /// Read-only to callers: only GetProperties sets _IsDefault from the loaded row, and
        /// ClearPublicVariables resets it. A default row cannot be deleted (CheckDeleteProperties),
        /// and Update is refused if its Name changes (CheckProperties).
        /// </summary>
        public bool IsDefault
        {
            get { return _IsDefault; }
        }
        public string Name, Description;
        /// <summary>
        /// Shared by both record paths. Loading or preparing a department account clears or
        /// overwrites the value loaded for a salary account, and the reverse.
        /// </summary>
        public int OA_AccountsID;
        public bool CreateSubAccounts;
        public int OA_EmployeeDepartmentID;
        /// <summary>
        /// Parent salary-account key of the department account being edited. It is not the key of
        /// the loaded salary account, which ID returns.
        /// </summary>
        public int OA_SalaryAccountsID;

        bool _IsDefault;

        /// <summary>
        /// The struct array tells the helper the table, key column, WHERE text and permission view.
        /// The helper fills the matching slot of WorkingDataTable. Both arrays must survive from
        /// Get or AddNew to Update or Delete, because the save is given the same pair.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseDA;
        private DataTable[] WorkingDataTableDA;
        /// <summary>
        /// Filled through ref by DB_BeginTransaction and handed unchanged to the matching commit or
        /// rollback, so one value governs both ends of a transaction.
        /// </summary>
        private bool IsExternalDBTransaction;


        /// <summary>
        /// Создание таблицы и заполнение ее записями
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTable(DataBase pActiveDataBase)
        {
            // ListFillData replaces this empty table through ref. Its boolean result is dropped,
            // so a failed load shows only through the errors logged on the DataBase.
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable);
            return ListDataTable;
        }

        /// <summary>
        /// Create table structure and set table Columns
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="ListDataTable"></param>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// List-only read state. The two adapters are passed by ref, so the helper can create them
        /// and keep them across refreshes. Both adapters are also used by the department-account
        /// list.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Sets up the list description once and then reads. Later calls to ListRefresh re-read
        /// with the permission filter in force at that moment.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable)
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            // The list reads the view, while single-record reads and saves use OA_SalaryAccounts.
            MySaveDataToDatabaseForList[0].TableName = "ViewOA_SalaryAccounts";
            MySaveDataToDatabaseForList[0].ID_FieldName = "OA_SalaryAccountsID";

            return ListRefresh(ref ListDataTable);
        }

        /// <summary>
        /// Заполнение таблицы записями без создания таблицы
        /// </summary>
        /// <param name="ListDataTable"></param>
        public bool ListRefresh(ref DataTable ListDataTable)
        {
            // Without read permission, the condition 1=2 matches no rows. The caller still gets a
            // table from the read, only an empty one.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // Otherwise the filter comes from GetViewPermission, with no extra condition
                // passed. It is a bare condition with no WHERE keyword, unlike the single-record
                // reads.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, "", -1);
            }

            // This overload takes the adapters by ref. -1 is passed in place of an ActionTypeENUM
            // code.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "ListRefresh", "DORVOTRO_Accounting", 0);

                // After logging, the read is retried with a condition that matches nothing, so the
                // caller can still get a table to show. The retry's result is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                try
                {
                    // Whatever the fallback read left in the slot is handed back, and the method
                    // still returns false.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            // The handler is attached only after a successful read, so edits to the Account column
            // of this list also set OA_AccountsID.
            ListDataTable.ColumnChanging += OnColumnChanging;

            return true;
        }

        /// <summary>
        /// Runs before a proposed value is stored and reacts only to the Account column. It looks
        /// up the OA_AccountsID whose Account equals the proposed text. Single quotes are doubled
        /// so the value stays inside the N'...' literal: A'B becomes [Account]=N'A''B'. A DBNull
        /// proposal becomes an empty string through ToString.
        /// </summary>
        void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            switch (args.Column.ColumnName)
            {
                case "Account":

                    string Values = MyDORVOTRO_Tools.GetValue("[OA_AccountsID]", "[OA_Accounts]", "[Account]=N'" + args.ProposedValue.ToString().Replace("'", "''") + "'",
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans);

                    // An empty result is treated as no match, and the link is cleared to DBNull
                    // rather than kept from before.
                    if (Values=="")
                    {
                        args.Row["OA_AccountsID"] = DBNull.Value;
                        return;
                    }

                    // The id comes back as text, so the DataRow's conversion to the column's type
                    // is what stores it.
                    args.Row["OA_AccountsID"] = Values;

                    break;
            }
        }

        /// <summary>
        /// Синхронизация одной записи
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="ViewName"></param>
        /// <param name="ID_FieldName"></param>
        /// <param name="ID_Values"></param>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName,
            string ID_FieldName, int ID_Values)
        {
            // Re-reads the row whose key is ID_Values from the named view into an already loaded
            // list, so that row reflects a save without a full reload. It uses the DataBase passed
            // in, which shadows the stored field, so it does not depend on an earlier fill.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Чтение параметров отдельной записи в соответствующие переменные.
        /// </summary>
        /// <param name="pID"></param>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Loads one salary account as an update. The result is false if the table is not
            // readable, the read fails, or no row has that key.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// заполнение данными из БД
        /// </summary>
        /// <returns></returns>
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;
            // The fields are cleared before the permission check, so a failed load leaves them
            // empty instead of holding a previous record. _ID is not cleared.
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The key is concatenated as an int, so a key of 42 gives "WHERE OA_SalaryAccountsID =
            // 42". The helper receives the full WHERE clause here.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            
            // This overload takes no adapters. The action code passed is always Update, whatever
            // pUpdateAction was.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase,
                WorkingDataTable,
            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            // For Update and Delete, a missing row fails quietly, without an ErrorAdd entry. Only
            // the Addnew action accepts an empty table.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
                return false;

            if (DataTable_.Rows.Count > 0)
            {
                // The key and fields are taken from the first row. Text fields are trimmed, and
                // GetIntValue and GetBooleanValue parse the cell text.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                Description = DataTable_.Rows[0]["Description"].ToString().Trim();
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());

                CreateSubAccounts = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["CreateSubAccounts"].ToString());
                _IsDefault = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsDefault"].ToString());
            }

            return true;
        }
        /// <summary>
        /// Очистка переменных с данными
        /// </summary>
        private void ClearPublicVariables()
        {
            // Clears only the record's own fields. _ID, OA_EmployeeDepartmentID and
            // OA_SalaryAccountsID keep their values.
            Name = "";
            Description = "";
            OA_AccountsID = 0;

            CreateSubAccounts = false;
            _IsDefault = false;
        }

        /// <summary>
        /// Подготовка к созданию новой сущности
        /// </summary>
        /// <returns></returns>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            
            // _ID is not reset here. The save later receives it by ref, and Update reads the key
            // back from the row after commit.
            return PrepareNewProperties();
        }
        
        
        /// <summary>
        /// заполнение данными по новой записи
        /// </summary>
        /// <returns></returns>
        private bool PrepareNewProperties()
        {
            // Marks the record as new, so IsActionEnable in Update checks the add permission.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Asks for key 0 in Addnew mode. Which row the table then holds is up to the helper,
            // but SetProperties needs Rows[0] to exist.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // The helper's table becomes the record table, so the later save works on the same
            // table it produced.
            DataTable_ = WorkingDataTable[0];

            return true;
        }


        /// <summary>
        /// Copies the public fields into Rows[0]. It throws if the table has no rows, so Get or
        /// AddNew must have succeeded first.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Description"] = Description;

            // 0 means no account: OA_AccountsID 0 is saved as NULL, and 17 is saved as 17.
            if (OA_AccountsID == 0)
                DataTable_.Rows[0]["OA_AccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;

            DataTable_.Rows[0]["CreateSubAccounts"] = CreateSubAccounts;
            
            // A false IsDefault is saved as NULL, not false. A true value is saved as true.
            if (_IsDefault)
                DataTable_.Rows[0]["IsDefault"] = _IsDefault;
            else
                DataTable_.Rows[0]["IsDefault"] = DBNull.Value;
        }

        

        /// <summary>
        /// редактировать данные в БД
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // The fields are written into the row first, so the permission check and the save both
            // see the new values.
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            // CheckProperties receives the Update code whatever UpdateAction is. After AddNew,
            // IsDefault is false, so the default-name rule does not apply to new rows.
            if (!CheckProperties(ActionTypeENUM.ActionType_Update))
                return false;
          
            // The transaction objects are passed by ref, so the transaction this opens is stored
            // back on the DataBase. The save below then reads it from there.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Lets the DataBase adjust the save description for the current action before the
            // write.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);


            // Saves the record table within the open transaction. _ID is passed by ref, and the
            // action code is passed as GetHashCode().
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                // On failure the transaction is rolled back, then the error is logged with the
                // record prefix, for example "OA_SalaryAccountsID=42 [Payroll]\n", followed by the
                // helper's description.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "DBUpdateAction", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // The key is read back from the row after commit, so ID reports whatever key the save
            // left there.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            
            return true;
        }



        /// <summary>
        /// Удалить данные из БД
        /// </summary>
        /// <returns></returns>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            // The row is loaded with the Delete action, so the permission check and the default
            // flag use stored values rather than the caller's fields.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
                return false;

            return RealDelete();
        }

        /// <summary>
        /// Refuses to delete a default salary account, logging error 51239 with the record prefix.
        /// </summary>
        private bool CheckDeleteProperties()
        {
            if (_IsDefault)
            {
                ActiveDatabase.ErrorAdd(51239, "", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "RealDelete", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Собственно удаление
        /// </summary>
        /// <returns></returns>
        private bool RealDelete()
        {
            // Delete order: permission on the loaded table, then the default check, then a
            // transaction around the save with the Delete code, then commit or rollback.
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckDeleteProperties())
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }


        /// <summary>
        /// Идентификация записи для лога и сообщений об ошибках
        /// </summary>
        /// <returns></returns>
        private string RecordVisualizer()
        {
            // Builds the record label for errors. For example, _ID 42 with Name "Payroll" gives
            // "OA_SalaryAccountsID=42 [Payroll]\n".
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]\n";
        }



        /// <summary>
        /// Проверить, корректность значений переменных
        /// </summary>
        /// <param name="UpdateAction">Действие: обновление или добавление</param>
        /// <returns></returns>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Only the Update code with a default row is checked. The stored Name is fetched for
            // key ID, and any difference rejects the save. For example, stored "Main" and new
            // "Main2" log 51239 and return false.
            if (UpdateAction == ActionTypeENUM.ActionType_Update)
                if (IsDefault)
                {
                    string CurrentName = MyDORVOTRO_Tools.GetValue("Name", "OA_SalaryAccounts", "OA_SalaryAccountsID=" + ID, ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (Name!=CurrentName)
                    {
                        ActiveDatabase.ErrorAdd(51239, "", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                            System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                            "RealDelete", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }

            return true;
        }

        public int ID
        {
            get { return _ID; }
        }




        /// <summary>
        /// Создание таблицы и заполнение ее записями
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTableSalaryDepartmentAccounts(DataBase pActiveDataBase, int OA_SalaryAccountsID)
        {
            // Same as GetDataTable, but for the department-account rows of one salary account. The
            // load result is dropped here as well.
            DataTable ListDataTable = new DataTable();
            ListFillDataSalaryDepartmentAccounts(pActiveDataBase, ref ListDataTable, OA_SalaryAccountsID);
            return ListDataTable;
        }

        /// <summary>
        /// Create table structure and set table Columns
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="ListDataTable"></param>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForListDA;
        /// <summary>
        /// List state for department accounts. The adapters are shared with the salary-account
        /// list.
        /// </summary>
        private DataTable[] WorkingDataTableForListDA;
        public bool ListFillDataSalaryDepartmentAccounts(DataBase pActiveDataBase, ref DataTable ListDataTable, int OA_SalaryAccountsID)
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForListDA = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForListDA = new DataTable[1];


            // The child list reads its own view.
            MySaveDataToDatabaseForListDA[0].TableName = "ViewOA_SalaryDepartmentAccounts";
            MySaveDataToDatabaseForListDA[0].ID_FieldName = "OA_SalaryDepartmentAccountsID";

            return ListRefreshSalaryDepartmentAccounts(ref ListDataTable, OA_SalaryAccountsID);
        }

        /// <summary>
        /// Заполнение таблицы записями без создания таблицы
        /// </summary>
        /// <param name="ListDataTable"></param>
        public bool ListRefreshSalaryDepartmentAccounts(ref DataTable ListDataTable, int OA_SalaryAccountsID)
        {
            // Readability is checked against the salary-account table and view names, not the
            // department-account ones.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForListDA[0].WHERE_String = "1=2";
            }
            else
            {
                // The extra condition limits rows to the given parent. For example, 7 gives
                // "[OA_SalaryAccountsID]=7", which GetViewPermission combines with the view's
                // permission filter.
                MySaveDataToDatabaseForListDA[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName,
                    "[OA_SalaryAccountsID]=" + OA_SalaryAccountsID.ToString(), -1);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForListDA, WorkingDataTableForListDA,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "ListRefreshSalaryDepartmentAccounts", "DORVOTRO_Accounting", 0);

                // The fallback also clears ORDERBY_String. The caller's table is replaced only if
                // the fallback read succeeds, otherwise it is left as passed in.
                MySaveDataToDatabaseForListDA[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForListDA[0].ORDERBY_String = "";
                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForListDA, WorkingDataTableForListDA,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout))
                    ListDataTable = WorkingDataTableForListDA[0];

                return false;
            }

            ListDataTable = WorkingDataTableForListDA[0];
            // Attached only after a successful read, like the salary-account list.
            ListDataTable.ColumnChanging += OnColumnChangingDepartmentAccounts;

            return true;
        }

        /// <summary>
        /// Same Account-to-OA_AccountsID lookup as OnColumnChanging, applied to the
        /// department-account list. No match sets DBNull.
        /// </summary>
        void OnColumnChangingDepartmentAccounts(object sender, DataColumnChangeEventArgs args)
        {
            switch (args.Column.ColumnName)
            {
                case "Account":

                    string Values = MyDORVOTRO_Tools.GetValue("[OA_AccountsID]", "[OA_Accounts]", "[Account]=N'" + args.ProposedValue.ToString().Replace("'", "''") + "'",
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans);

                    if (Values=="")
                    {
                        args.Row["OA_AccountsID"] = DBNull.Value;
                        return;
                    }

                    args.Row["OA_AccountsID"] = Values;

                    break;
            }
        }

        /// <summary>
        /// Синхронизация одной записи
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="ViewName"></param>
        /// <param name="ID_FieldName"></param>
        /// <param name="ID_Values"></param>
        public void ListSynchronizeOneRecordSalaryDepartmentAccounts(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName,
            string ID_FieldName, int ID_Values)
        {
            // Refreshes one row of a loaded department-account list by the given key column and
            // value, using the DataBase passed in.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, ID_FieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);
        }



        /// <summary>
        /// Чтение параметров отдельной записи в соответствующие переменные.
        /// </summary>
        /// <param name="pID"></param>
        public bool GetDepartmentAccount(int pID, DataBase pActiveDataBase)
        {
            _OA_SalaryDepartmentAccountsID = pID;
            ActiveDatabase = pActiveDataBase;

            // Loads one department account as an update into the DA working state, leaving the
            // salary-account record untouched apart from the shared fields.
            return GetDepartmentAccountProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// One-record working table for the department account. SetPropertiesDepartmentAccounts
        /// writes to its Rows[0].
        /// </summary>
        DataTable DataTableDA_ = new DataTable();
        /// <summary>
        /// заполнение данными из БД
        /// </summary>
        /// <returns></returns>
        private bool GetDepartmentAccountProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateActionDepartmentAccount = pUpdateAction;
            // Clearing first leaves the shared OA_AccountsID and CreateSubAccounts reset if the
            // load fails.
            ClearDepartmentAccountsPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabaseDA = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableDA = new DataTable[1];
            MySaveDataToDatabaseDA[0].TableName = "OA_SalaryDepartmentAccounts";
            MySaveDataToDatabaseDA[0].ID_FieldName = IDDepartmentFieldName;
            // Builds, for example, "WHERE OA_SalaryDepartmentAccountsID = 5" from the int key.
            MySaveDataToDatabaseDA[0].WHERE_String = "WHERE " + IDDepartmentFieldName + " = " + _OA_SalaryDepartmentAccountsID;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseDA, WorkingDataTableDA,
            ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "GetDepartmentAccountProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTableDA_ = WorkingDataTableDA[0];

            // Unlike GetProperties, a missing row is logged here, with code 51051 and text such as
            // "OA_SalaryDepartmentAccountsID = 5", before returning false.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (WorkingDataTableDA[0].Rows.Count == 0))
            {
                ActiveDatabase.ErrorAdd(51051, "", IDDepartmentFieldName + " = " + _OA_SalaryDepartmentAccountsID, "",
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetDepartmentAccountProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            if (DataTableDA_.Rows.Count > 0)
            {
                // The parent key comes from the row too, so a later UpdateDepartmentAccounts saves
                // under the stored parent unless the caller changes OA_SalaryAccountsID.
                _OA_SalaryDepartmentAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTableDA_.Rows[0][IDDepartmentFieldName].ToString().Trim());
                OA_SalaryAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTableDA_.Rows[0]["OA_SalaryAccountsID"].ToString().Trim());
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTableDA_.Rows[0]["OA_AccountsID"].ToString().Trim());
                OA_EmployeeDepartmentID = MyDORVOTRO_Tools.GetIntValue(DataTableDA_.Rows[0]["OA_EmployeeDepartmentID"].ToString().Trim());

                CreateSubAccounts = MyDORVOTRO_Tools.GetBooleanValue(DataTableDA_.Rows[0]["CreateSubAccounts"].ToString());
            }

            return true;
        }

        /// <summary>
        /// Подготовка к созданию новой сущности
        /// </summary>
        /// <returns></returns>
        public bool AddNewDepartmentAccounts(DataBase pActiveDataBase, int pOA_SalaryAccountsID)
        {
            // The parent key is stored before preparing. ClearDepartmentAccountsPublicVariables
            // leaves it alone, so SetPropertiesDepartmentAccounts links the new row to this
            // parent.
            OA_SalaryAccountsID = pOA_SalaryAccountsID;
            ActiveDatabase = pActiveDataBase;

            return PrepareNewPropertiesDepartmentAccounts();
        }

        /// <summary>
        /// Очистка переменных с данными
        /// </summary>
        private void ClearDepartmentAccountsPublicVariables()
        {
            // Resets only the department-account values. OA_SalaryAccountsID is kept so the parent
            // set by AddNewDepartmentAccounts survives.
            OA_AccountsID = 0; OA_EmployeeDepartmentID = 0;
            CreateSubAccounts = false;
        }


        /// <summary>
        /// заполнение данными по новой записи
        /// </summary>
        /// <returns></returns>
        private bool PrepareNewPropertiesDepartmentAccounts()
        {
            UpdateActionDepartmentAccount = ActionTypeENUM.ActionType_Addnew;
            ClearDepartmentAccountsPublicVariables();


            MySaveDataToDatabaseDA = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableDA = new DataTable[1];
            MySaveDataToDatabaseDA[0].TableName = "OA_SalaryDepartmentAccounts";
            MySaveDataToDatabaseDA[0].ID_FieldName = "OA_SalaryDepartmentAccountsID";
            // Asks for key 0 in Addnew mode. The row SetPropertiesDepartmentAccounts writes to
            // must come from this read.
            MySaveDataToDatabaseDA[0].WHERE_String = "WHERE [OA_SalaryDepartmentAccountsID] = 0";
            MySaveDataToDatabaseDA[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabaseDA,
                WorkingDataTableDA,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "PrepareNewPropertiesDepartmentAccounts", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTableDA_ = WorkingDataTableDA[0];

            return true;
        }

        /// <summary>
        /// Writes the fields into Rows[0] and throws if the table is empty. Each key of 0 becomes
        /// NULL: OA_EmployeeDepartmentID 0 is saved as NULL, and 3 is saved as 3.
        /// </summary>
        private void SetPropertiesDepartmentAccounts()
        {
            if (OA_SalaryAccountsID == 0)
                DataTableDA_.Rows[0]["OA_SalaryAccountsID"] = DBNull.Value;
            else
                DataTableDA_.Rows[0]["OA_SalaryAccountsID"] = OA_SalaryAccountsID;

            if (OA_AccountsID == 0)
                DataTableDA_.Rows[0]["OA_AccountsID"] = DBNull.Value;
            else
                DataTableDA_.Rows[0]["OA_AccountsID"] = OA_AccountsID;

            if (OA_EmployeeDepartmentID == 0)
                DataTableDA_.Rows[0]["OA_EmployeeDepartmentID"] = DBNull.Value;
            else
                DataTableDA_.Rows[0]["OA_EmployeeDepartmentID"] = OA_EmployeeDepartmentID;


            DataTableDA_.Rows[0]["CreateSubAccounts"] = CreateSubAccounts;
        }


        /// <summary>
        /// Key of the department account, updated after load and after a successful save.
        /// </summary>
        public int OA_SalaryDepartmentAccountsID
        {
            get { return _OA_SalaryDepartmentAccountsID; }
        }

        /// <summary>
        /// редактировать данные в БД
        /// </summary>
        /// <returns></returns>
        public bool UpdateDepartmentAccounts()
        {
            // Order: write the fields into the row, check permission against the
            // department-account view and table, run the always-true value check, then save inside
            // a transaction.
            SetPropertiesDepartmentAccounts();

            if (!ActiveDatabase.IsActionEnable(UpdateActionDepartmentAccount, "ViewOA_SalaryDepartmentAccounts", "OA_SalaryDepartmentAccounts", DataTableDA_))
                return false;

            if (!CheckPropertiesDepartmentAccounts(UpdateActionDepartmentAccount))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabaseDA);

            // The key is passed by ref, and the DA struct and table arrays from the preceding load
            // or AddNew are saved.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateActionDepartmentAccount.GetHashCode(),
                ref _OA_SalaryDepartmentAccountsID, -1, "",
                MySaveDataToDatabaseDA, WorkingDataTableDA, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans);

                // The error text starts with RecordVisualizer, the salary-account label, although
                // this saves a department account.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "UpdateDepartmentAccounts", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans);

            // Reads the key back from the row after commit, so OA_SalaryDepartmentAccountsID
            // reflects the saved row.
            _OA_SalaryDepartmentAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTableDA_.Rows[0]["OA_SalaryDepartmentAccountsID"].ToString());

            return true;
        }



        /// <summary>
        /// Удалить данные из БД
        /// </summary>
        /// <returns></returns>
        public bool DeleteDepartmentAccounts(int pID, DataBase pActiveDataBase)
        {
            _OA_SalaryDepartmentAccountsID = pID;
            ActiveDatabase = pActiveDataBase;

            // Loads with the Delete action so the permission check sees the stored row.
            if (!GetDepartmentAccountProperties(ActionTypeENUM.ActionType_Delete))
                return false;

            return RealDeleteDepartmentAccounts();
        }

        /// <summary>
        /// Собственно удаление
        /// </summary>
        /// <returns></returns>
        private bool RealDeleteDepartmentAccounts()
        {
            // Delete order: permission on the loaded row, then a transaction around the save with
            // the Delete code, then commit or rollback. No value check runs on this path.
            UpdateActionDepartmentAccount = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateActionDepartmentAccount, "ViewOA_SalaryDepartmentAccounts", "OA_SalaryDepartmentAccounts", DataTableDA_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateActionDepartmentAccount.GetHashCode(), ref _OA_SalaryDepartmentAccountsID, -1, "Name",
                MySaveDataToDatabaseDA, WorkingDataTableDA, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The error is labelled with the department-account key and the current Name
                // field.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizerDepartmentAccounts() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "RealDeleteDepartmentAccounts", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }


        /// <summary>
        /// Идентификация записи для лога и сообщений об ошибках
        /// </summary>
        /// <returns></returns>
        private string RecordVisualizerDepartmentAccounts()
        {
            // For example, key 5 with Name "Payroll" gives "OA_SalaryDepartmentAccountsID=5
            // [Payroll]\n". Name is whatever the salary-account path last left in that field.
            return IDDepartmentFieldName + "=" + _OA_SalaryDepartmentAccountsID.ToString() + " [" + Name + "]\n";
        }



        /// <summary>
        /// Проверить, корректность значений переменных
        /// </summary>
        /// <param name="UpdateActionDepartmentAccount">Действие: обновление или добавление</param>
        /// <returns></returns>
        private bool CheckPropertiesDepartmentAccounts(ActionTypeENUM UpdateActionDepartmentAccount)
        {
            // Always true, so IsActionEnable alone gates UpdateDepartmentAccounts.
            return true;
        }
    }
}

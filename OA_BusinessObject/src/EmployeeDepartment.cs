/*
 * Reads, edits, saves and deletes one department record (each row points to a parent through
 * ParentID) together with its position-title rows, against a DataBase object that holds either a
 * SQL Server Compact or a SQL Server connection. Lists go through ListFillData, which builds the
 * query descriptors, and then ListRefresh, which applies read permission and fills the table. A
 * single record is read by Get, AddNew or Delete through GetProperties, which fills four working
 * tables and copies the record's columns into public fields. The caller then edits Name, ParentID,
 * Comment and the rows of EmployeePositionTitleView, and calls Update, which writes them back and
 * saves all tables inside one transaction. Update and RealDelete reuse the descriptors and tables
 * that GetProperties left behind, so a successful read must come first.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Marked visible to COM, so its public fields and methods are what COM callers can reach.
    /// </summary>
    [ComVisible(true)]
    public class EmployeeDepartment
    {
        /// <summary>
        /// Shared helper instance; after a failed call its ErrorNumber, ErrorDescription and
        /// ErrorCommand are read at once to build the logged error.
        /// </summary>
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

        /// <summary>
        /// Set by ListFillData, Get, AddNew and Delete; ListRefresh, ListSynchronizeOneRecord and
        /// Update use it without setting it.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Holds the record row (working table 0); SetProperties writes into its first row.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Parent record read by GetProperties (working table 3); FillParentProperties reads its
        /// first row.
        /// </summary>
        private DataTable ParentDataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Set by GetProperties and RealDelete, then passed to the permission check and the save,
        /// so it decides which kind of save runs.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Title rows read from the view (working table 2); callers edit these, and
        /// Fill_EmployeePositionTitleDataTable merges them into the updatable table.
        /// </summary>
        public DataTable EmployeePositionTitleView = new DataTable();
        /// <summary>
        /// Updatable title rows (working table 1) that the save writes; rebuilt from
        /// EmployeePositionTitleView before each Update.
        /// </summary>
        public DataTable EmployeePositionTitleDataTable = new DataTable();

        public string ViewName = "ViewOA_EmployeeDepartment";
        public string TableName = "OA_EmployeeDepartment";
        public string IDFieldName = "OA_EmployeeDepartmentID";
        private Int32 _ID;
        private string _Name;
        public string ParentName;
        /// <summary>
        /// Parent as stored in the record when read; Update passes it with the new ParentID to
        /// SetLeafAndLevelProperties.
        /// </summary>
        public Int32 PreviousParentID;
        /// <summary>
        /// GetProperties sets it from the record, then FillParentProperties replaces it with the
        /// key of the parent row found, or 0 when none is found.
        /// </summary>
        public Int32 ParentID;
        public string Comment;

        /// <summary>
        /// Filled only when a list is read with GetRelatedTableInfo true.
        /// </summary>
        public DataSet ListDataSet;
        /// <summary>
        /// List descriptors are kept apart from the single-record ones, so reading a list does not
        /// disturb a loaded record.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Both adapters go by ref into the list read, so the instance the helper assigns is kept
        /// for later refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Four descriptors (record, title table, title view, parent), created on the first
        /// GetProperties and reused afterwards.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Set by DB_BeginTransaction and handed back to the matching commit or rollback of the
        /// same save.
        /// </summary>
        private bool IsExternalDBTransaction;

        public string Name
        {
            get { return _Name; }
            // Strips every Environment.NewLine, so on Windows "Sales\r\nEast" becomes "SalesEast";
            // a null value throws here.
            set { _Name = value.Replace(Environment.NewLine, ""); }
        }

        /// <summary>
        /// Wraps ListFillData without related tables and drops its success flag, so a failed read
        /// shows only in the errors logged on the DataBase.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        /// <summary>
        /// Sizes the list descriptors to one slot, or two when related title rows are wanted;
        /// ListRefresh relies on that size.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;

            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // This WHERE is replaced in ListRefresh by the permission-based one built from the
            // same filter.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                // Slot 1 reads title rows from the view as read only; its WHERE is built in
                // ListRefresh from slot 0's filter.
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_EmployeePositionTitle";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EmployeePositionTitleID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Can be called again to re-read with a new filter or sort, but needs ListFillData first;
        /// GetRelatedTableInfo true with the one-slot arrays would index past their end.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            //OA_Users can not read this table
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // "1=2" matches no row, so a user who cannot read the table gets an empty list
                // rather than an error; otherwise GetViewPermission supplies the WHERE from the
                // view name and the filter.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);

            if (GetRelatedTableInfo)
            {
                // SQL Server Compact does not support views, so the stored view text is read from
                // [OA_Views] and used as a derived table named like the view.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDefinition = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    // Gives e.g. "WHERE OA_EmployeeDepartmentID IN (SELECT OA_EmployeeDepartmentID
                    // FROM (<view text>) AS ViewOA_EmployeeDepartment <slot 0 filter>)", limiting
                    // title rows to the departments in the list.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewDefinition + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                // Title rows come back ordered by department key.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                                        ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                        ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                // redefine ,becouse error
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                // The read is repeated with "1=2" and no ORDER BY; its result is not checked, the
                // assignment below is wrapped against any exception, and false is returned either
                // way.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                                        ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                        ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { }

                return false;
            }
            // The caller receives slot 0 itself, not a copy.
            ListDataTable = WorkingDataTableForList[0];
            if (GetRelatedTableInfo)
                fillAdditionalFields(ref ListDataTable);
            return true;
        }

        /// <summary>
        /// Copies both working tables into a new ListDataSet, so later reads into the working
        /// tables do not change it; the ref parameter is left as it is.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            ListDataSet = new DataSet();
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }


        /// <summary>
        /// Refreshes the row with key ID_Values in ListDataTable through the helper, using
        /// ActiveDatabase's connections and transactions, so ActiveDatabase must already be set.
        /// </summary>
        public void ListSynchronizeOneRecord(DataTable ListDataTable, string ViewName, string ID_FieldName, Int32 ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                 ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Reads an existing record by key; false when the table is unreadable, the read fails or
        /// no row matches.
        /// </summary>
        public bool Get(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Reads by name; the setter strips line breaks first, and that stripped name is what the
        /// query matches.
        /// </summary>
        public bool Get(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Builds the four descriptors, reads them in one helper call, maps the results to fields
        /// and copies the record's columns into public fields.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            // ClearPublicVariables checks UpdateAction, so the assignment above must come first.
            ClearPublicVariables(GetValueByID);

            //OA_Users can not read this table
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTable = new DataTable[4];
            }

            // для таблицы
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // New records are read by key 0; by name, a quote is doubled, so O'Brien becomes
            // N'O''Brien'.
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            }
            else if (GetValueByID)
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            else
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + Name.Replace("'", "''") + "'";
            // The view whose permissions SetViewPermissionForStruct applies to this slot before a
            // save.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;


            // для таблицы
            MySaveDataToDatabase[1].TableName = "OA_EmployeePositionTitle";
            MySaveDataToDatabase[1].ID_FieldName = "OA_EmployeePositionTitleID";
            // By key the title rows are filtered directly; by name a subquery on the record table
            // finds the key. For AddNew _ID is already 0 here.
            if (GetValueByID)
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            else
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT [" + IDFieldName + "] FROM [" + TableName + "] WHERE [Name]=N'" + Name.Replace("'", "''") + "')";
            MySaveDataToDatabase[1].ViewForPermission = "ViewOA_EmployeePositionTitle";

            // для ViewOA_EmployeePositionTitle
            MySaveDataToDatabase[2].TableName = "ViewOA_EmployeePositionTitle";
            MySaveDataToDatabase[2].ID_FieldName = "OA_EmployeePositionTitleID";
            if (GetValueByID)
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            else
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT [" + IDFieldName + "] FROM [" + TableName + "] WHERE [Name]=N'" + Name.Replace("'", "''") + "')";
            // Slot 2 carries the same filter as slot 1 but reads the view and is marked not for
            // update.
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            // для ParentEmployeeDepartment
            MySaveDataToDatabase[3].TableName = TableName;
            MySaveDataToDatabase[3].ID_FieldName = IDFieldName;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // For a new record the parent is the ParentID the caller passed to AddNew.
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + "=" + ParentID;
            }
            else
            {
                // For record 7 with ParentID 3, the subquery returns 3, so this slot reads row 3.
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
                if (GetValueByID)
                    MySaveDataToDatabase[3].WHERE_String += " WHERE " + IDFieldName + "=" + _ID + ")";
                else
                    MySaveDataToDatabase[3].WHERE_String += " WHERE [Name]=N'" + Name.Replace("'", "''") + "')";
            }
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            // The action is passed as an int alongside the descriptors.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)UpdateAction, MySaveDataToDatabase, WorkingDataTable,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                        ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[3];
            EmployeePositionTitleDataTable = WorkingDataTable[1];
            EmployeePositionTitleView = WorkingDataTable[2];
            // An existing record with no row returns false, with the public fields already
            // cleared.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
                return false;


            // у нового не можем проставить значения
            if (pUpdateAction != ActionTypeENUM.ActionType_Addnew)
                if (DataTable_.Rows.Count != 0)
                {
                    _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                    // PreviousParentID keeps the stored parent; the ParentID read next is replaced
                    // in FillParentProperties.
                    PreviousParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString().Trim());
                    Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                    ParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString().Trim());
                    Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                }

            // заполняем св-ва родителя
            FillParentProperties();

            return true;
        }

        // заполняем св-ва родителя
        private void FillParentProperties()
        {
            // получаем св-ва родителя
            ParentName = "";
            // ParentID and ParentName are reset first, so when no parent row exists they stay 0
            // and empty.
            ParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                ParentName = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
                ParentID = Int32.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }

        /// <summary>
        /// ParentID is set before GetProperties because slot 3 of the read uses it; the record
        /// itself is read with key 0.
        /// </summary>
        public bool AddNew(Int32 pParentID, DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            ParentID = pParentID;

            return GetProperties(ActionTypeENUM.ActionType_Addnew, true);
        }

        /// <summary>
        /// By key: _ID stays and Name clears. By name: Name stays as the search key and _ID clears.
        /// For AddNew both clear. Comment clears each time; ParentID is left alone.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            // сбрасываем данные, если вновь-создаваемая запись
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }

            if (GetValueByID)
            {
                Name = "";
            }
            else
            {
                _ID = 0;
            }
            Comment = "";
        }

        /// <summary>
        /// Copies the public fields into the first record row so the save and the permission check
        /// see the edits.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["ParentID"] = ParentID;
            DataTable_.Rows[0]["Comment"] = Comment;
        }

        /// <summary>
        /// Writes fields back, checks permission, merges title rows, then saves inside one
        /// transaction; a failure rolls back and logs.
        /// </summary>
        public bool Update()
        {
            SetProperties();

            //Check properties permissions 
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            // добавим в таблицу все под-таблицы )
            Fill_EmployeePositionTitleDataTable();
            //------------------------------------


            // открываем транзакцию если собираемся сохранять в базу
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                                                    ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Permissions are applied to the descriptors before the save; _ID goes to the save by
            // ref.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            //сохраняем данные (транзакцию открываем чтобы много табличек сохранить)
            bool IsPropsSaved = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name",
                                                    MySaveDataToDatabase, WorkingDataTable,
                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            // Runs only after a successful save and receives both the new ParentID and
            // PreviousParentID.
            if (IsPropsSaved)
                IsPropsSaved = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, ParentID, PreviousParentID,
                                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Rollback happens before the error is logged, and the record text from
            // RecordVisualizer is prefixed to the helper's description.
            if (!IsPropsSaved)
            {
                // закрываем транзакцию
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            // закрываем транзакцию
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // _ID is taken again from the saved record row, so a new record's ID reflects the key
            // that row now holds.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            // Re-reads the saved title rows of this department to learn the keys they now carry.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseTMP = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTableTMP = new DataTable[1];

            MySaveDataToDatabaseTMP[0].TableName = MySaveDataToDatabase[1].TableName;
            MySaveDataToDatabaseTMP[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            MySaveDataToDatabaseTMP[0].WHERE_String = "[OA_EmployeeDepartmentID]=" + _ID;

            // A false result here comes after the commit, so the saved data stays in the database.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseTMP, WorkingDataTableTMP,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                        ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                                                         MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                         System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            // Pairs rows by SequenceNumber, which Fill_EmployeePositionTitleDataTable set to 1..n
            // on both tables.
            CopyTables(WorkingDataTableTMP[0], EmployeePositionTitleView, "OA_EmployeePositionTitleID");

            return true;
        }

        /// <summary>
        /// For each destination row, finds the source row with the same SequenceNumber and copies
        /// its key; rows with no match keep their value. E.g. view row 2 with SequenceNumber 2
        /// receives key 15 from the source row numbered 2.
        /// </summary>
        private void CopyTables(DataTable SourceTable, DataTable DestTable, string IDFieldName)
        {
            for (int i = 0; i < DestTable.Rows.Count; i++)
            {
                int CurrentRow = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString(), 0);
                if (CurrentRow != -1)
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[CurrentRow][IDFieldName];
            }

            // Marks every destination row unchanged, so the copied keys are not pending edits.
            DestTable.AcceptChanges();
        }

        /// <summary>
        /// Reads the record first so the descriptors and record row exist; false if it cannot be
        /// read or found.
        /// </summary>
        public bool Delete(Int32 pID, DataBase pActiveDataBase)
        {
            //Get the record properties
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!(GetProperties(ActionTypeENUM.ActionType_Delete, true)))
            {
                return false;
            }

            return RealDelete();
        }

        /// <summary>
        /// Expects GetProperties to have just filled the working tables for this record.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            //Check properties permissions check
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            // открываем транзакцию если собираемся сохранять в базу
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                                                    ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Permissions are applied to the descriptors, then the save runs with the delete
            // action inside the transaction.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            //сохраняем данные (транзакцию открываем чтобы много табличек сохранить)
            bool IsPropsSaved = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "LegalName",
                                                    MySaveDataToDatabase, WorkingDataTable,
                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            // On failure the transaction is rolled back and the error is logged with the record
            // text.
            if (!IsPropsSaved)
            {
                // закрываем транзакцию
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            // закрываем транзакцию
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// For record 7 named Sales this gives "OA_EmployeeDepartmentID=7 [Sales]\n".
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]" + "\n";
        }

        /// <summary>
        /// Read-only; changes only through Get, AddNew, Delete and Update.
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Returns the view table itself, so edits to its rows are what the next Update saves.
        /// </summary>
        public DataTable GetDataTableEmployeePositionTitle()
        {
            return EmployeePositionTitleView;
        }

        /// <summary>
        /// Merges the edited view rows into the updatable title table in two passes: first marking
        /// rows for deletion, then updating or adding.
        /// </summary>
        public void Fill_EmployeePositionTitleDataTable()
        {
            DataRow newRow;
            //Delete rows with empty or not selected EmployeePositionTitle
            //or with deleting EmployeePositionTitle
            int i, x;
            // Marks a row deleted when its title key is 0 or no view row carries that key.
            for (i=0; i<EmployeePositionTitleDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(EmployeePositionTitleDataTable.Rows[i]["OA_EmployeePositionTitleID"].ToString()) == 0)
                    EmployeePositionTitleDataTable.Rows[i].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(EmployeePositionTitleView, "OA_EmployeePositionTitleID",
                                    EmployeePositionTitleDataTable.Rows[i]["OA_EmployeePositionTitleID"].ToString(), 0) == -1)
                        EmployeePositionTitleDataTable.Rows[i].Delete();
            }


            // Now update rows or add new
            bool IsNewRow = false;
            // Walks the view rows and finds each one's partner in the updatable table.
            for (i=0; i<EmployeePositionTitleView.Rows.Count; i++)
            {
                IsNewRow = false;
                x = -1;
                // View rows whose key is 0 or less are not searched, so they become new rows.
                if (MyDORVOTRO_Tools.GetIntValue(EmployeePositionTitleView.Rows[i]["OA_EmployeePositionTitleID"].ToString()) > 0)
                    x = MyDORVOTRO_Tools.FindInDataTable(EmployeePositionTitleDataTable, "OA_EmployeePositionTitleID",
                                EmployeePositionTitleView.Rows[i]["OA_EmployeePositionTitleID"].ToString(), 0);
                if (x == -1)
                    IsNewRow = true;

                if (IsNewRow)
                    newRow = EmployeePositionTitleDataTable.NewRow();
                else
                    newRow = EmployeePositionTitleDataTable.Rows[x];

                // Only Name and SequenceNumber are copied; a new row gets no title key here.
                newRow["Name"] = EmployeePositionTitleView.Rows[i]["Name"];
                // Both rows get position+1, e.g. view [key 5 "Clerk", key 0 "Driver"] gives key 5
                // SequenceNumber 1 and a new "Driver" row numbered 2; CopyTables matches on this.
                EmployeePositionTitleView.Rows[i]["SequenceNumber"] = i + 1;
                newRow["SequenceNumber"] = i + 1;


                // New rows are added after their values are set.
                if (IsNewRow)
                    EmployeePositionTitleDataTable.Rows.Add(newRow);
            }
        }
    }
}

/*
 * Stores, lists, loads, creates, saves and deletes rows of OA_SalaryResultFields, where each row's
 * Name is also used as a column name of OA_SalaryResults. Each public entry point
 * (GetDataTable/ListFillData, Get, GetByID, AddNew, Delete) first sets ActiveDatabase, and the
 * later calls (ListRefresh, Update, RealDelete) read it. Get or AddNew must run before Update,
 * because they fill DataTable_, MySaveDataToDatabase and WorkingDataTable, which SetProperties and
 * the save step then use. Deleting a record also drops the matching column and rebuilds the
 * ViewOA_SalaryResults definition, all inside one transaction.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

using System.Runtime.InteropServices;
using GalmeBex;
using OA_BusinessObject;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) exposes the public members of the class to COM clients.
    /// </summary>
    [ComVisible(true)]
    public class SalaryResultFields
    {
        /// <summary>
        /// Shared tool instance that holds the error number, description and command of its last
        /// failed call; the error reports below read them right after each failure.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Holds the single row loaded by GetProperties or prepared by PrepareNewProperties;
        /// SetProperties writes into Rows[0] and Update reads the new ID back from it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Set by each public entry point; ListRefresh and Update have no DataBase parameter and
        /// depend on an earlier call having set it.
        /// </summary>
        DataBase ActiveDatabase;

        public string ViewName = "ViewOA_SalaryResultFields";
        public string TableName = "OA_SalaryResultFields";
        public string IDFieldName = "OA_SalaryResultFieldsID";
        /// <summary>
        /// Action chosen by the last Get, AddNew or Delete. Update passes it to the permission
        /// check and to the save, so Update after Get saves changes and Update after AddNew
        /// inserts.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Comes either from the caller (lookup by ID) or from the loaded row; Update re-reads it
        /// from the row after a save.
        /// </summary>
        int _ID;
        string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Strips Environment.NewLine sequences, so on Windows "Base\r\nPay" becomes
                // "BasePay" while a lone "\n" stays; a null value throws here. The cleaned name is
                // later used as a column name in ALTER TABLE.
                _Name = value.Replace(Environment.NewLine, "");
            }
        }

        public string Declaration;
        public Boolean EnablePrint;
        public int PrintSequenceNumber;

        #region 列表
        /// <summary>
        /// Wrapper that returns a fresh table and drops the Boolean from ListFillData. On failure
        /// the caller gets the fallback table (or an empty one), and the error is only recorded
        /// through ActiveDatabase.ErrorAdd.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase,
            int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable pListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref pListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return pListDataTable;
        }
        /// <summary>
        /// The list query state is kept in fields so ListRefresh can re-run the same query later
        /// with only a new filter and sort.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// The adapters are passed by ref to ReadDataFromDatabase, so the tool can create them and
        /// hand them back for reuse on the next refresh.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Builds a one-entry query description against the view (not the table), then delegates
        /// the actual read to ListRefresh.
        /// </summary>
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable,
            int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // This WHERE string is always replaced in ListRefresh, so Filter_String reaches the
            // query only through GetViewPermission or not at all.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable,
                Filter_String, SORT_String);
        }
        /// <summary>
        /// Can be called again after ListFillData to re-query with a different filter or sort order
        /// without rebuilding the query description.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable,
            string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // If the user may not read the table or view, "1=2" returns zero rows but still yields
            // the column layout.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; //查不出来东西
            }
            else
            {
                // GetViewPermission combines the caller's filter with the user's row permissions
                // for the view.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                //运行一次无用查询，让视图恢复列名
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                // The sort string is cleared as well, so a bad ORDER BY that caused the first
                // failure cannot make the schema-only query fail again.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                    MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // Any exception while taking the result is ignored, so the method still reports
                // false after logging the error.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {}

                return false;
            }
            ListDataTable = WorkingDataTableForList[0];

            #region 此处只是为了取得字段类型，与全局无关
            // Adds a string column "Type"; rows whose Name matches no column of OA_SalaryResults
            // keep DBNull there.
            ListDataTable.Columns.Add("Type");
            DatabaseTools MyDatabaseTools = new DatabaseTools();

            DataTable ColumnsNameTable = new DataTable();
            // Reads the schema of OA_SalaryResults so each field row can be matched to the real
            // column of the same name.
            ColumnsNameTable = MyDatabaseTools.DBTableColumnNames("OA_SalaryResults",
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection);
            if (ColumnsNameTable != null)
            {
                foreach (DataRow w in ListDataTable.Rows)
                {
                    // FindInDataTable returns the matching row index or -1; the lookup key is the
                    // field row's Name.
                    int index = MyDORVOTRO_Tools.FindInDataTable(ColumnsNameTable, "COLUMN_NAME", w["Name"].ToString(), 0);
                    if (index != -1)
                    {
                        // For example, a row with Name "BasePay" and a matching column whose
                        // DATA_TYPE is "int" gets Type "int".
                        w["Type"] = ColumnsNameTable.Rows[index]["DATA_TYPE"].ToString();
                    }
                }
            }
            #endregion

            return true;
        }
        /// <summary>
        /// Refreshes the one row with ID_Values from the view, then recomputes Type for every row
        /// in the table. It uses the IDFieldName field rather than the ID_FieldName parameter, and
        /// it writes to the "Type" column, so the table must come from ListRefresh.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName,
                ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            #region 此处只是为了取得字段类型，与全局无关
            DatabaseTools MyDatabaseTools = new DatabaseTools();

            DataTable ColumnsNameTable = new DataTable();
            ColumnsNameTable = MyDatabaseTools.DBTableColumnNames("OA_SalaryResults",
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection);
            if (ColumnsNameTable != null)
            {
                foreach (DataRow w in ListDataTable.Rows)
                {
                    int index = MyDORVOTRO_Tools.FindInDataTable(ColumnsNameTable, "COLUMN_NAME", w["Name"].ToString(), 0);
                    if (index != -1)
                    {
                        w["Type"] = ColumnsNameTable.Rows[index]["DATA_TYPE"].ToString();
                    }
                }
            }
            #endregion
        }
        #endregion

        #region 对象增删查改
        /// <summary>
        /// 根据Name获取各属性
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="pActiveDataBase"></param>
        /// <returns></returns>
        public Boolean Get(string pName, DataBase pActiveDataBase)
        {

            // The Name setter strips newlines before the value is used in the lookup's WHERE
            // clause.
            Name = pName;

            ActiveDatabase = pActiveDataBase;
            // Loading in update mode means a later Update call writes changes back to this same
            // record.
            return GetProperties(ActionTypeENUM.ActionType_Update,false);
        }
        /// <summary>
        /// 根据id获取各属性
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pActiveDataBase"></param>
        /// <returns></returns>
        public Boolean Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // A lookup by ID keeps _ID and clears Name before the read.
            return GetProperties(ActionTypeENUM.ActionType_Update,true);
        }
        /// <summary>
        /// 显式的根据id获取各属性，id是SalaryResultFields的ID
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pActiveDataBase"></param>
        /// <returns></returns>
        public Boolean GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // Same path as Get(int, DataBase).
            return GetProperties(ActionTypeENUM.ActionType_Update,true);
        }
        /// <summary>
        ///  通过数据表缓存从数据库检索信息
        /// </summary>
        /// <param name="pUpdateAction">操作方法</param>
        /// <param name="GetValueByID">true表示以ID来索引，false表示以Name来索引</param>
        /// <returns></returns>
        private Boolean GetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueByID)
        {
            // Update and RealDelete later rely on this action, so the mode of the last load
            // decides what a save does.
            UpdateAction = pUpdateAction;

            // Clears everything except the key used for the lookup. If the read fails, the object
            // is left holding only that key.
            ClearPublicVariables(GetValueByID);

            // Returns false without adding an error entry when the table is not readable.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;

            if (GetValueByID)
            {
                // For example, _ID 7 gives "WHERE OA_SalaryResultFieldsID = 7".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // Single quotes are doubled inside an N'' literal, so O'Neil becomes N'O''Neil'.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";
            }

            // ViewForPermission names the view whose permission rules the tool applies to this
            // read.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update,
                MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            // In update or delete mode, a missing record is a failure. A name lookup that finds
            // nothing leaves _ID at 0.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0) return false;

            // Only the first row is used; fields are trimmed, and EnablePrint and
            // PrintSequenceNumber are converted by the tool's helpers.
            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                this.Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                this.Declaration = DataTable_.Rows[0]["Declaration"].ToString().Trim();
                this.EnablePrint = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["EnablePrint"].ToString());
                this.PrintSequenceNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["PrintSequenceNumber"].ToString());
            }

            return true;
        }
        /// <summary>
        /// Passes true, so ClearPublicVariables empties Name and the other fields but leaves _ID as
        /// it was. The caller then sets the fields and calls Update.
        /// </summary>
        public Boolean AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }
        /// <summary>
        /// The key that was not used for the lookup is reset (Name when looking up by ID, _ID when
        /// looking up by Name), together with all other fields.
        /// </summary>
        private void ClearPublicVariables(Boolean GetValueByID)
        {
            if (GetValueByID)
            {
                Name = "";
            }
            else
            {
                _ID = 0;
            }
            Declaration = "";
            EnablePrint = false;
            PrintSequenceNumber = 0;
        }
        /// <summary>
        /// Gets a new empty data row from the database
        /// </summary>
        private Boolean PrepareNewProperties(bool GetByID)
        {

            // Marks the object for insert, so the next Update adds a new record.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables(GetByID);

            this.MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            this.WorkingDataTable = new DataTable[1];

            //定义要准备的表

            this.MySaveDataToDatabase[0].TableName = TableName;
            this.MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            this.MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            //What make sure record is a empty record
            this.MySaveDataToDatabase[0].ViewForPermission = this.ViewName;
            //调用函数获取数据:
            if (!this.MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew,
                this.MySaveDataToDatabase, this.WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                //使用工具类型的全局函数报错。
                ActiveDatabase.ErrorAdd(this.MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    this.MyDORVOTRO_Tools.ErrorDescription,
                    this.MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // SetProperties writes to Rows[0] of this table, so the read in add-new mode has to
            // leave a row in it for Update to work.
            this.DataTable_ = this.WorkingDataTable[0];

            return true;
        }
        /// <summary>
        /// Copies the public fields into the first row of DataTable_. It throws if no Get or AddNew
        /// has filled the table.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Declaration"] = Declaration;
            DataTable_.Rows[0]["EnablePrint"] = EnablePrint;

            // A sequence number of 0 is stored as NULL and 3 is stored as 3, so 0 means "no print
            // position".
            if (PrintSequenceNumber == 0)
            {
                DataTable_.Rows[0]["PrintSequenceNumber"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["PrintSequenceNumber"] = PrintSequenceNumber;
            }
        }
        /// <summary>
        /// Order: copy fields into the row, check permission against that modified row, validate,
        /// open a transaction, save, then commit or roll back. If a check fails, it returns before
        /// any transaction is opened.
        /// </summary>
        public Boolean Update()
        {
            SetProperties();
            // IsActionEnable receives the row after SetProperties, so the permission check sees
            // the new values.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;
            if (!CheckProperties(UpdateAction))
                return false;

            //多个表，因此使用事物，确保原子操作。
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // Applies the view's permission rules for this action to the save description before
            // writing.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);//增加权限检查
            // _ID is passed by ref, so the save can update it.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1,
                "Name", MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                // Rolls back before logging, and RecordVisualizer prefixes the error with the
                // record's ID and Name.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                    RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return false;
            }
            //交易完成
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After an insert, this picks up the key written back into the row, so ID reports the
            // new record.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }
        /// <summary>
        /// Deletes by Name (pCode) in delete mode; nothing is removed if the record cannot be
        /// loaded.
        /// </summary>
        public Boolean Delete(string pCode, DataBase pActiveDataBase)
        {
            Name = pCode;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete,false))
                return false;
            return RealDelete();
        }
        /// <summary>
        /// Deletes by ID; the loaded row supplies Name, which RealDelete needs to drop the column.
        /// </summary>
        public Boolean Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete,true))
                return false;
            return RealDelete();
        }
        /// <summary>
        /// Deletes the record, drops its column, removes its view field entry and rebuilds the
        /// view, all in one transaction. Later steps still run after an earlier failure, and any
        /// failure rolls back everything at the end.
        /// </summary>
        private Boolean RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            //多个表，因此使用事物，确保原子操作。
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);//增加权限检查
            // The result is kept rather than returned at once, so the schema steps below still run
            // and share one commit or rollback.
            Boolean Succeeded = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1,
                "Name", MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);


            String EKID;

            #region 删除OA_SalaryResults表中相应字段
            // Closing brackets are doubled in the column identifier, so the name "a]b" becomes
            // [a]]b].
            if (!MyDORVOTRO_Tools.RunSQLCommand("ALTER TABLE [OA_SalaryResults] DROP COLUMN [" + this.Name.Replace("]", "]]") + "]",
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
            {
                //删除失败了，也继续
                Succeeded = false;
            }
            #endregion


            #region 删除相应的视图
            // Looks up the ID of the ViewOA_SalaryResults definition; EKID is then concatenated
            // into the next statements.
            EKID = MyDORVOTRO_Tools.GetValue("SELECT [OA_ViewsID] FROM [OA_Views] WHERE ViewName = 'ViewOA_SalaryResults'",
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // Removes the view field entry that shows the dropped column; the name is escaped with
            // doubled quotes.
            if (!MyDORVOTRO_Tools.RunSQLCommand("DELETE FROM [OA_ViewFields] WHERE Field = N'" + Name.Replace("'", "''") + "' AND OA_ViewsID = " + EKID,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
            {
                Succeeded = false;
            }
            else
            {
                String ViewDeclaration = "";
                DataTable ViewTable = new DataTable();
                // Reloads the remaining field entries of the view to build its new definition.
                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM [OA_ViewFields] WHERE [OA_ViewsID]=" + EKID, ViewTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                {
                    Succeeded = false;
                }
                else
                {
                    // Builds the view SQL over OA_SalaryResults, keyed by OA_SalaryResultsID, from
                    // the remaining field rows.
                    ViewDeclaration = MyDORVOTRO_Tools.ConstructSQLForView("OA_SalaryResults", "OA_SalaryResultsID", ViewTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                    //修改 SalaryResults 视图
                    MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Views] SET [ViewDeclaration] = '" + ViewDeclaration.Replace("'", "''") + "' WHERE [OA_ViewsID]=" + EKID,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                    //修改和删除数据库中的视图
                    //如果是CE数据库就绕过  CE数据库在创建的时候不创建视图
                    if (!ActiveDatabase.isDBCompactEdition)
                    {
                        // On SQL Server, the physical view is dropped if present and created again
                        // from the new definition with newlines removed.
                        MyDORVOTRO_Tools.RunSQLCommand("IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = 'ViewOA_SalaryResults') DROP VIEW [ViewOA_SalaryResults]",
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        MyDORVOTRO_Tools.RunSQLCommand("CREATE VIEW [ViewOA_SalaryResults] AS " + ViewDeclaration.Replace("\n", ""),
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                            ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }

                    // Any nonzero error left in the tool after the view steps marks the whole
                    // delete as failed.
                    if (MyDORVOTRO_Tools.ErrorNumber != 0)
                    {
                        Succeeded = false;
                    }
                }
            }
            #endregion

            // A single rollback here undoes the row delete, the column drop and the view changes
            // together.
            if (!Succeeded)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                    RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            //交易完成
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }
        /// <summary>
        /// For example, ID 7 with Name "BasePay" gives "OA_SalaryResultFieldsID=7 [BasePay]"
        /// followed by a newline, used as the start of an error description.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID + " [" + Name + "]" + "\n";
        }
        /// <summary>
        /// Read-only; _ID can be changed only through Get, Delete or a save.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Set by DB_BeginTransaction and passed to commit and rollback; it tells them whether the
        /// transaction was already open outside this object.
        /// </summary>
        private Boolean IsExternalDBTransaction;
        /// <summary>
        /// Always returns true, so Update performs no field validation of its own.
        /// </summary>
        private Boolean CheckProperties(ActionTypeENUM UpdateAction)
        {
            return true;
        }
        #endregion
    }
}

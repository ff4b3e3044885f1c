/*
 * Reads, lists, edits, deletes and inserts rows of the OA_Log table through the DORVOTRO_Tools
 * helper, using the connections and transactions held by a DataBase object. Single records are
 * read from the table and lists from the ViewOA_Log view. ListFillData sets up a list query that
 * ListRefresh re-reads. Get loads one row into the public fields, and Update copies those fields
 * back into the same row before saving it, so Get must run before Update. AddNew writes a row with
 * its own INSERT statement and ignores the loaded state, and GetMoreDetaledLog swaps numeric IDs
 * inside tagged log text for looked-up names.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

using System.Data.SqlServerCe;
using System.Data.SqlClient;

using GalmeBex;



namespace OA_BusinessObject
{
    /// <summary>
    /// Holds one loaded record and one list side by side; they use separate description arrays and
    /// tables, so refreshing a list does not disturb a loaded record.
    /// </summary>
    [ComVisible(true)]
    public class Log 
    {
        /// <summary>
        /// Set by ListFillData, Get and Delete; ListRefresh, Update and GetMoreDetaledLog use it,
        /// so one of those setters must have run first.
        /// </summary>
        private DataBase ActiveDatabase;
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// After GetProperties succeeds this is the same DataTable object as WorkingDataTable[0],
        /// so rows edited by SetProperties are the rows the save call sees.
        /// </summary>
        System.Data.DataTable DataTable_ = new DataTable();
        System.Data.DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Set by GetProperties (Update through Get, Delete through Delete); it decides whether
        /// ClearPublicVariables zeroes _ID and which action code Update sends.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// ViewName is used for list reads and permission checks, TableName for single-record reads
        /// and saves.
        /// </summary>
        public string ViewName = "ViewOA_Log";

        public string TableName = "OA_Log";
        public string IDFieldName = "OA_LogID";

        /// <summary>
        /// One-element description of the list query; it stays null until ListFillData allocates
        /// it, so calling ListRefresh first throws a NullReferenceException.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to the list read, so the helper can create or replace them and they
        /// persist between refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Single-record description built by GetProperties and reused unchanged by Update and
        /// Delete for the save.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction through ref and passed unchanged to the matching commit or
        /// rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;

    #region " Public Variables"

        /// <summary>
        /// Key of the loaded record: set by the caller before a read, used in the WHERE clause,
        /// then overwritten from the row after the read and after a successful Update.
        /// </summary>
        int _ID;
        public string Action;
        public string Comment;
        public string ActionSource;
        public int RecordID;
        public DateTime Date;
        public string Table_Name;
        #endregion




        /// <summary>
        /// Stores the database, allocates the one-element list arrays and fills in the view, key
        /// column and row limit, then lets ListRefresh build the filter, sort and data.
        /// </summary>
        public Boolean ListFillData(OA_BusinessObject.DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", string SORT_String = "")
        {
            
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// The sort is replaced on every call and the WHERE clause is rebuilt from Filter_String
        /// each time, so a refresh with a new filter needs no second ListFillData call.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the view is not readable, "1=2" is never true, so the read returns no rows
            // instead of exposing data.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList,
                WorkingDataTableForList,
                ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                   MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                   ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                   GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                // After a failed read, the query is repeated with a condition that matches nothing
                // and no ORDER BY, so the list table is refilled with no rows; the result of this
                // second read is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList,
                        WorkingDataTableForList,
                        ActiveDatabase.DBCeConnection,
                        ref DBCeSqlCeDataAdapter,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection,
                        ref DBSqlDataAdapter,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout);

                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { }

                // Returns false even though ListDataTable may already have been replaced by the
                // empty retry result.
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];

            return true;
        }

        /// <summary>
        /// Refreshes a single row of an existing list table by its ID instead of re-reading the
        /// whole list; the parameter ActiveDatabase shadows the field, so this works without
        /// ListFillData.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase,
                                                 DataTable ListDataTable,
                                                 string ViewName,
                                                 string ID_FieldName,
                                                 int ID_Values)
        {
                                                 
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, 
                                        ViewName, 
                                        IDFieldName, 
                                        ID_Values, 
                                        ActiveDatabase.DBCeConnection, 
                                        ActiveDatabase.DBConnection, 
                                        ActiveDatabase.oCeTrans, 
                                        ActiveDatabase.oTrans,
                                        ActiveDatabase.CommandTimeout);

        }


        
        /// <summary>
        /// Loads one record into the public fields; for example, Get(42, db) reads with "WHERE
        /// OA_LogID = 42". Returns false if the view is unreadable, the read fails or no row
        /// exists.
        /// </summary>
        public Boolean Get(int pID, OA_BusinessObject.DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update);
        }


        Boolean GetProperties(ActionTypeENUM pUpdateAction)        
        
        {
            // UpdateAction is set before ClearPublicVariables runs, so for Update or Delete _ID
            // survives the reset and can still build the WHERE clause.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            // A missing read permission returns false without calling ErrorAdd, leaving the fields
            // at their cleared defaults.
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                return false;

            
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // _ID is an int, so the concatenation adds only digits, e.g. "WHERE OA_LogID = 42".
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;          
            MySaveDataToDatabase[0].ViewForPermission = ViewName;


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase,
                        WorkingDataTable,
                        ActiveDatabase.DBCeConnection,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            // Everything below reads Rows[0], so the requested ID must exist. An empty result
            // returns false.
            if (DataTable_ == null || DataTable_.Rows.Count == 0)
                return false;
            // The key is re-read from the row, so _ID reflects what the database returned.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                    
            Action  = DataTable_.Rows[0]["Action"].ToString().Trim();
            Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
            ActionSource = DataTable_.Rows[0]["ActionSource"].ToString().Trim();
            RecordID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RecordID"].ToString());
            // DateTime.Parse reads the column text with the current culture; a DBNull column gives
            // an empty string, which Parse rejects with a FormatException.
            Date = MyDORVOTRO_Tools.GetDateTimeValue( DateTime.Parse(DataTable_.Rows[0]["Date"].ToString()),true);
            // The column TableName maps to the field Table_Name, because the field TableName holds
            // this class's own table name.
            Table_Name = DataTable_.Rows[0]["TableName"].ToString().Trim();

            return true;
        }

        /// <summary>
        /// Works only with its parameters: nothing is loaded, and the parameter TableName shadows
        /// the field. It runs on pActiveDatabase's current connections and transactions, and the
        /// result of RunSQLCommand is discarded, so a failed insert is not reported to the caller.
        /// </summary>
        public void AddNew(OA_BusinessObject.DataBase pActiveDatabase,
                            string Action, 
                            string Comment = "",
                            string ActionSource ="",
                            string TableName ="")
        {
            // Single quotes are doubled, e.g. it's becomes 'it''s'. Only Comment gets an N prefix
            // as a Unicode literal. The date is the current UTC time in the "u" pattern yyyy-MM-dd
            // HH:mm:ssZ, and OA_UsersID goes in unquoted as a number. A null Action throws on
            // Replace.
            string SQLStatement = "INSERT INTO [OA_Log] " +
                                  "([Action],[Comment],[Date],[OA_UsersID],[ActionSource],[TableName])" +
                          "VALUES ('" + Action.Replace("'", "''") + "'," +
                                 "N'" + Comment.Replace("'", "''")+ "'," +
                                 "'" + DateTime.Now.ToUniversalTime().ToString("u") + "'," +
                                 "" + pActiveDatabase.OA_UsersID + "" +
                                 ",'" + ActionSource.Replace("'", "''") + "'" +
                                 ",'" + TableName.Replace("'", "''") + "'" +
                                 ")";

            MyDORVOTRO_Tools.RunSQLCommand(SQLStatement, 
                                        pActiveDatabase.DBCeConnection, 
                                        pActiveDatabase.DBConnection, 
                                        pActiveDatabase.CommandTimeout, 
                                        false, 
                                        pActiveDatabase.oCeTrans, 
                                        pActiveDatabase.oTrans);
        }



        /// <summary>
        /// Resets the fields before a read, so a failed or refused read leaves them at defaults.
        /// Date resets to the local current time, and _ID is zeroed only for ActionType_Addnew.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            Comment = "";
            Action = "";
            Comment = "";
            ActionSource = "";
            RecordID = 0;
            Date = DateTime.Now;
            Table_Name = "";

        }

        /// <summary>
        /// Writes the public fields into the loaded row; _ID is not written, so the key stays as
        /// read. On an instance with no loaded row, Rows[0] throws IndexOutOfRangeException.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["Action"] = Action;
            DataTable_.Rows[0]["ActionSource"] = ActionSource;
            DataTable_.Rows[0]["RecordID"] = RecordID;
            DataTable_.Rows[0]["Date"] = Date;
            DataTable_.Rows[0]["TableName"] = Table_Name;
        }





        /// <summary>
        /// SetProperties runs first so the permission check and the save both see the edited
        /// values. A refusal returns before any transaction opens.
        /// </summary>
        public Boolean Update()
        {
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, this.ViewName, this.TableName, DataTable_))
            {
                return false;
            }
            
            if (!CheckProperties(UpdateAction))
                return false;
            

            // The transaction opens only after both checks pass, so a refused action never needs a
            // rollback.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                                             ActiveDatabase.isDBCompactEdition,
                                             ActiveDatabase.DBCeConnection,
                                             ActiveDatabase.DBConnection,
                                             ref ActiveDatabase.oCeTrans,
                                             ref ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout);
            // The view permission is applied to the single-record description just before it is
            // saved.
            ActiveDatabase.SetViewPermissionForStruct( UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID is passed by ref, so the save may change it.
            Boolean ret = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "ActionSource",
                     MySaveDataToDatabase,
                     WorkingDataTable,
                     ActiveDatabase.DBCeConnection,
                     ActiveDatabase.oCeTrans,
                     ActiveDatabase.DBConnection,
                     ActiveDatabase.oTrans,
                     ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog,
                        ActiveDatabase.OA_UsersID,
                        GetType().Name);

            if (!ret)
            {
                // Rolls back before logging, and prefixes the error text with the record key, e.g.
                // "OA_LogID=42" and a newline.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                        RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // After the commit, the key is re-read from the saved row.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
            
        }

        
        /// <summary>
        /// Builds the key prefix for error messages, e.g. "OA_LogID=42\n".
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n" 
                  ;
        }

        

        /// <summary>
        /// Loads the record first, so the row and save description exist and the permission check
        /// sees its current values; a missing record returns false before any transaction.
        /// </summary>
        public Boolean Delete(Int32 pID,
                             OA_BusinessObject.DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
                return false;
            
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, this.ViewName, this.TableName, DataTable_))
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                                             ActiveDatabase.isDBCompactEdition,
                                             ActiveDatabase.DBCeConnection,
                                             ActiveDatabase.DBConnection,
                                             ref ActiveDatabase.oCeTrans,
                                             ref ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout);

            // Sends the delete action code with the description and row built by GetProperties.
            Boolean ret = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "ActionSource",
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog,
                        ActiveDatabase.OA_UsersID,
                        GetType().Name);
            if (!ret)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                       MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        

        /// <summary>
        /// Always returns true, so the validation step in Update never stops a save.
        /// </summary>
        private Boolean CheckProperties(ActionTypeENUM UpdateAction)
        {
            return true;
        }



        /// <summary>
        /// Replaces the numeric value inside each known tag pair of LogStr with a looked-up name,
        /// one tag type at a time, and returns the rewritten text.
        /// </summary>
        public string GetMoreDetaledLog(string LogStr, string TableName)
        {
            string Change = LogStr;
            string TagValue;
            int curTagValueStart, curTagValueStop;
            // Each row holds the open tag, the close tag, the column to show, the table to look in
            // and that table's key column; the ParentID row is resolved through TableName instead.
            string[,] Tags = new string[12, 5] {
                                      {"<ParentID>","</ParentID>", "???", "???", "???"},
                                      {"<OA_AccountsID>","</OA_AccountsID>", "Account", "OA_Accounts", "OA_AccountsID"}, 
                                      {"<OA_CashflowCategoriesID>","</OA_CashflowCategoriesID>", "Abridgment", "OA_CashflowCategories", "OA_CashflowCategoriesID"}, 
                                      {"<OA_CostCentreID>","</OA_CostCentreID>", "Name", "OA_CostCentre", "OA_CostCentreID"},
                                      {"<OA_CostUnitID>","</OA_CostUnitID>", "Name", "OA_CostUnit", "OA_CostUnitID"},
                                      {"<OA_CurrenciesID>","</OA_CurrenciesID>", "Currency", "OA_Currencies", "OA_CurrenciesID"},
                                      {"<OA_DepartmentsID>","</OA_DepartmentsID>", "Name", "OA_Departments", "OA_DepartmentsID"},
                                      {"<OA_ItemsID>","</OA_ItemsID>", "Name", "OA_Items", "OA_ItemsID"},
                                      {"<OA_DebitorCreditorID>","</OA_DebitorCreditorID>", "Name", "OA_DebitorCreditor", "OA_DebitorCreditorID"},
                                      {"<OA_StockUnitsID>","</OA_StockUnitsID>", "Unit", "OA_StockUnits", "OA_StockUnitsID"},
                                      {"<OA_TransactionTypesID>","</OA_TransactionTypesID>", "Name", "OA_TransactionTypes", "OA_TransactionTypesID"},
                                      {"<OA_UsersID>", "</OA_UsersID>", "UserName", "OA_Users", "OA_UsersID"},
                                      };
            // Each tag type scans the text from the start; replacements made for earlier types are
            // already in Change.
            for (int t = 0; t < Tags.GetLength(0); t++)
            {
                curTagValueStart = 0;
                do
                {
                    curTagValueStart = Change.IndexOf(Tags[t, 0], curTagValueStart);
                    if (curTagValueStart == -1)
                        break;
                    curTagValueStop = Change.IndexOf(Tags[t, 1], curTagValueStart);
                    if (curTagValueStop == -1)
                        break;
                    // Takes the text between the tags, e.g. for "<OA_UsersID>5</OA_UsersID>" the
                    // 12-character open tag is skipped and "5" remains.
                    TagValue = Change.Substring(curTagValueStart + Tags[t, 0].Length, curTagValueStop - curTagValueStart - Tags[t, 0].Length);
                    string TagsLookupValue;
                    int LookupID;
                    // A value that is not an integer gets no lookup and stays in place, so a name
                    // put in by an earlier pass is not looked up again.
                    if (!int.TryParse(TagValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out LookupID))
                        TagsLookupValue = "";
                    else if (Tags[t, 0] == "<ParentID>")
                        TagsLookupValue = ConstruceSQLForLogParent(Tags, TableName, LookupID.ToString(CultureInfo.InvariantCulture));
                    else
                        TagsLookupValue = MyDORVOTRO_Tools.GetValue(Tags[t, 2], Tags[t, 3], Tags[t, 4] + "=" + LookupID.ToString(CultureInfo.InvariantCulture),
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                    if (TagsLookupValue != "")
                    {
                        string TagStr = Tags[t, 0] + TagValue + Tags[t, 1];
                        string NewTagStr = Tags[t, 0] + TagsLookupValue + Tags[t, 1];
                        // TagStr spans exactly from the open tag through the close tag, so the
                        // splice replaces only that tag pair, e.g.
                        // "<OA_CurrenciesID>7</OA_CurrenciesID>" becomes the same tags around the
                        // Currency value of OA_Currencies row 7.
                        Change = Change.Substring(0, curTagValueStart) + NewTagStr + Change.Substring(curTagValueStart + TagStr.Length);
                        // Scanning continues after the new tag, so the inserted name is not
                        // scanned again.
                        curTagValueStart = curTagValueStart + NewTagStr.Length;
                    }
                    else
                        curTagValueStart += curTagValueStop;
                } while (curTagValueStart < Change.Length);
            }
            return Change;
        }


        /// <summary>
        /// Starts at row 1, so the ParentID row never matches. The first row whose table name
        /// equals TableName gives the lookup, e.g. "OA_Departments" with 3 reads Name where
        /// OA_DepartmentsID=3; no match returns "", leaving the tag numeric.
        /// </summary>
        private string ConstruceSQLForLogParent(string[,] Tags, string TableName, string ParentIDValue)
        {
            int ParentID;
            if (!int.TryParse(ParentIDValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out ParentID))
                return "";
            for (int t = 1; t < Tags.GetLength(0); t++)
            {
                if (Tags[t, 3] == TableName)
                {
                    return  MyDORVOTRO_Tools.GetValue(Tags[t, 2], Tags[t, 3], Tags[t, 4] + "=" + ParentID.ToString(CultureInfo.InvariantCulture),
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
            }
            return "";
        }

        /// <summary>
        /// Read-only key of the last loaded or saved record.
        /// </summary>
        public int ID
        {
            get{ return _ID;}
        }

    }


}

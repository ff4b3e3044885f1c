/*
 * Reads and writes the rows of the OA_CashflowCategories table, a tree of cashflow categories in
 * which each row points to its parent through ParentID and carries an abridgment path. List reads
 * go through the view and the read permission, and fill a caller's DataTable. Single-record work
 * loads one row plus its parent row into two working tables, which Get, GetByID or AddNew must
 * fill before Update is called. Update and Delete check permissions and rules, then save inside a
 * transaction that is rolled back on failure. Field state is shared between calls, so one instance
 * holds one record at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM; callers set the public fields after Get or AddNew and then call Update, or
    /// call Delete directly.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CashflowCategories
    {
        /// <summary>
        /// Shared helper whose ErrorNumber, ErrorDescription and ErrorCommand are read right after
        /// a failed call to build the logged error.
        /// </summary>
        private readonly DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by every public entry point; ListRefresh, Update and the checks use whichever
        /// database was passed last.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Picked by GetProperties or PrepareNewProperties and later handed to the permission check
        /// and the save, so it decides whether Update inserts, updates or deletes.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Working table holding the single loaded row; SetProperties writes into its first row.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Holds the parent row, read only to fill ParentAbridgment and CashflowParentID.
        /// </summary>
        private DataTable ParentDataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        // فیلدهای داخلی
        private int _ID;

        /// <summary>
        /// ParentID as read from the database, kept so Update can pass both the old and the new
        /// parent to SetLeafAndLevelProperties.
        /// </summary>
        public int PreviousParentID;

        /// <summary>
        /// Backing field of CashflowComment; it is written directly when loading so the setter does
        /// not rebuild the abridgment.
        /// </summary>
        private string _CashflowComment;
        public string CashflowAlternativeComment;
        public int CashflowParentID;

        public string CashflowAbridgment;
        public bool CashflowIsLeaf;

        /// <summary>
        /// Abridgment of the parent row; the CashflowComment setter builds the child abridgment
        /// from it.
        /// </summary>
        public string ParentAbridgment;

        // View Properties
        public string ViewName = "ViewOA_CashflowCategories";

        /// <summary>
        /// Single-record reads and saves use the table, while list reads use ViewName.
        /// </summary>
        public string TableName = "OA_CashflowCategories";
        public string IDFieldName = "OA_CashflowCategoriesID";

        /// <summary>
        /// The list-side struct and table arrays are kept apart from MySaveDataToDatabase and
        /// WorkingDataTable, so filling a list does not disturb a record loaded for editing.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters are kept as fields because the list read takes them by ref.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        // Data Properties
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;

        /// <summary>
        /// Index 0 is the record itself and index 1 is its parent row.
        /// </summary>
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed back to commit or rollback, so both act on the
        /// same transaction state.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// Convenience wrapper that returns a new table instead of filling one by ref; the bool
        /// result of ListFillData is dropped, so a failed read shows up only as an empty table and
        /// a logged error.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            var List_DataTable_ = new DataTable();
            ListFillData(pActiveDataBase, ref List_DataTable_, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return List_DataTable_;
        }

        /// <summary>
        /// Must run before ListRefresh, because it allocates the one-element list arrays that
        /// ListRefresh uses.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // This filter is replaced in ListRefresh by the permission-filtered version, so it
            // only matters until then.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Rereads the list with the settings from ListFillData; only the sort can change, and the
        /// filter is passed through the view permission again.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Check Table Readable
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // An always-false condition returns the view's columns with no rows, so an
                // unreadable view gives an empty table instead of an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is combined with the view's row permission, so users see
                // only the rows they are allowed to see.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // On a failed read the query is retried with no rows and no sort, to hand the
                // caller at least an empty table; if that also fails, the catch leaves
                // ListDataTable unchanged and false is still returned.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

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
        /// Refreshes one row, picked by ID_Values, inside an already filled list table so the grid
        /// need not reload fully after an edit.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #region Properties Section 

        // GET Properties
        public bool Get(string pAbridgment, DataBase pActiveDataBase)
        {
            // Looks a row up by abridgment; the text is trimmed and its single quotes are doubled
            // before it goes into the query.
            CashflowAbridgment = pAbridgment;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Does the same as Get(int, DataBase).
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        // فراخوانی مشخصات یک سطر از بانک اطلاعاتی
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            // Clears the key that is not used for the lookup, so a stale ID or abridgment from an
            // earlier record cannot mix with the new one.
            ClearPublicVariables(GetValueByID);

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                // Example: for _ID 7 this yields "WHERE OA_CashflowCategoriesID = 7".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Abridgment]=N'" + CashflowAbridgment.Trim().Replace("'", "''") + "'";
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // The parent row is only read for display and is flagged so the save does not write it
            // back.
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            // Subquery that selects the row whose ID equals the loaded row's ParentID; for a root
            // category it finds nothing and the parent table stays empty.
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
            if (GetValueByID)
            {
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE " + IDFieldName + "=" + _ID + ")";
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = MySaveDataToDatabase[1].WHERE_String + " WHERE [Abridgment]=N'" + MyDORVOTRO_Tools.GetStringValue(CashflowAbridgment).Trim().Replace("'", "''") + "')";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];

            // In this file GetProperties is only called with Update or Delete, so a missing row
            // always makes it return false.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }
            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                _CashflowComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                CashflowAlternativeComment = DataTable_.Rows[0]["AlternativeComment"].ToString().Trim();
                // Taken before FillParentProperties overwrites CashflowParentID from the parent
                // table; PreviousParentID keeps the stored value for Update.
                CashflowParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
                PreviousParentID = CashflowParentID;
                CashflowAbridgment = DataTable_.Rows[0]["Abridgment"].ToString().Trim();
                CashflowIsLeaf = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Leaf"].ToString());
            }

            // Runs even when no row was found, so parent fields are reset to blank and 0.
            FillParentProperties();

            return true;
        }

        // فیلدهای مربوط به سطر پدر پر می شوند
        private void FillParentProperties()
        {
            ParentAbridgment = "";
            CashflowParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                ParentAbridgment = ParentDataTable_.Rows[0]["Abridgment"].ToString().Trim();
                // int.Parse throws if the ID cell is not a valid integer, unlike the GetIntValue
                // calls elsewhere.
                CashflowParentID = int.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }

        // فراخوانی مشخصات اولیه برای ایجاد یک سطر جدید در بانک اطلاعاتی، استفاده برای فرم برای ایجاد سطر جدید
        public bool AddNew(string pParentAbridgment, DataBase pActiveDataBase)
        {
            ParentAbridgment = pParentAbridgment;
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(false);
        }

        /// <summary>
        /// Prepares a new record under the parent with this ID; 0 makes a root category.
        /// </summary>
        public bool AddNew(int pCashflowParentID, DataBase pActiveDataBase)
        {
            CashflowParentID = pCashflowParentID;
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// Resets fields before a load; the flag tells which key the caller has just set and must
        /// be kept.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
            {
                CashflowAbridgment = "";
            }
            else
            {
                _ID = 0;
            }

            PreviousParentID = 0;
            CashflowAlternativeComment = "";
        }

        // فراخوانی مشخصات اولیه برای ایجاد یک سطر جدید در بانک اطلاعاتی
        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables(GetAccountInfoByID);
            // Forced to 0 in both paths, since ClearPublicVariables only clears _ID in the
            // by-abridgment path.
            _ID = 0;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            if (GetAccountInfoByID)
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + CashflowParentID;
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE [Abridgment]=N'" + ParentAbridgment.Trim().Replace("'", "''") + "'";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // DataTable, ParentDataTable تخصیص
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];

            // اگر یک ایدی پدر رد شده است که وجود ندارد
            if ((GetAccountInfoByID && CashflowParentID > 0) || (!GetAccountInfoByID && ParentAbridgment != ""))
            {
                if (ParentDataTable_.Rows.Count == 0)
                {
                    // Example message for a missing parent ID 12: "<T>Parent</T> ID [12]"; for an
                    // abridgment it shows the text in brackets.
                    ActiveDatabase.ErrorAdd(51001, "", "<T>Parent</T>" + (GetAccountInfoByID ? (" ID [" + CashflowParentID + "]") : ("[" + ParentAbridgment + "]")), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            FillParentProperties();

            return true;
        }

        /// <summary>
        /// Copies the editable fields into the loaded row; it needs DataTable_ to hold at least one
        /// row. Leaf is not written back here.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Comment"] = CashflowComment;
            DataTable_.Rows[0]["AlternativeComment"] = CashflowAlternativeComment;
            DataTable_.Rows[0]["Abridgment"] = CashflowAbridgment;
            DataTable_.Rows[0]["ParentID"] = CashflowParentID;
        }

        /// <summary>
        /// Saves the current field values as an insert or update, depending on UpdateAction. Fields
        /// are written to the row first so that the permission check and CheckProperties see the
        /// edited values.
        /// </summary>
        public bool Update()
        {
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // The transaction starts only after all checks pass, so a rejected update never opens
            // one.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // SetViewPermissionForStruct
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // GetHashCode on this enum gives its numeric value, which the helper takes as the
            // action code; _ID is passed by ref so an insert can report the new key.
            var SuccessfulReplace = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (SuccessfulReplace)
            {
                // Runs inside the same transaction as the save, with the new and previous parent,
                // so a failure here also rolls back the row change.
                SuccessfulReplace = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, CashflowParentID, PreviousParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }
            if (!SuccessfulReplace)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The record text from RecordVisualizer is put before the helper's description, so
                // the log names the category that failed.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Reread from the saved row so that after an insert ID returns the key the database
            // assigned.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// Example: ID 7 with abridgment "{Ope/Cas}" gives "OA_CashflowCategoriesID=7 [{Ope/Cas}]"
        /// and a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID + " [" + CashflowAbridgment + "]" + "\n";
        }

        /// <summary>
        /// Loads the row first, so a missing or unreadable ID fails before any permission or child
        /// check, and the same structs are then reused for the delete.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Deletion is refused while any row still names this one as its parent, so children
            // must be deleted first.
            if (!CheckSubAccountExistance())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            var SuccessfulReplace = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!SuccessfulReplace)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Read-only key, set by Get, AddNew or a successful Update.
        /// </summary>
        public int ID => _ID;

        /// <summary>
        /// Setting the comment also rebuilds CashflowAbridgment from ParentAbridgment and the
        /// comment's first three characters. Set the parent before the comment, and set a custom
        /// abridgment after it, or it will be overwritten.
        /// </summary>
        public string CashflowComment
        {
            get => _CashflowComment;
            set
            {
                _CashflowComment = value;
                if (ParentAbridgment == null)
                {
                    ParentAbridgment = "";
                }
                // Comments shorter than three characters are used whole; a null comment throws on
                // Length.
                var SubLength = 3;
                if (_CashflowComment.Length < 3)
                {
                    SubLength = _CashflowComment.Length;
                }
                if (ParentAbridgment.Trim() == "")
                {
                    // Root example: comment "Operations" gives "{Ope}".
                    CashflowAbridgment = "{" + _CashflowComment.Substring(0, SubLength) + "}";
                }
                else
                {
                    // Child example: parent "{Ope}" with comment "Cash" drops the parent's closing
                    // brace and gives "{Ope/Cas}".
                    CashflowAbridgment = ParentAbridgment.Replace("}", "").Trim() + "/" + _CashflowComment.Substring(0, SubLength) + "}";
                }
            }
        }

        /// <summary>
        /// Runs the rules Update needs: an abridgment unique in the table, a parent that is not the
        /// record itself and, for updates, a parent that is not one of its descendants.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // Looks for another row with the same abridgment, leaving this record out by ID; a
                // new record has ID 0, so every row is compared.
                var AnotherID = MyDORVOTRO_Tools.GetValue("SELECT [OA_CashflowCategoriesID] FROM [OA_CashflowCategories] WHERE [Abridgment]=N'" + CashflowAbridgment.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (AnotherID != "")
                {
                    // The error shows the clashing row's comment and ID, fetched with a second
                    // query, so the user can find the duplicate.
                    ActiveDatabase.ErrorAdd(51134, "", "<T>Abridgment</T> [" + CashflowAbridgment + "]\n<T>Comment</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Comment] FROM [OA_CashflowCategories] WHERE [OA_CashflowCategoriesID]=" + AnotherID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]" + "\nOA_CashflowCategoriesID [" + AnotherID + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            if (!CheckParent())
            {
                return false;
            }

            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                // Only updates are checked, since a record that is just being inserted cannot have
                // descendants yet.
                if (!CheckParentInProgeny())
                {
                    return false;
                }
            }

            return true;
        }

        private bool CheckParentInProgeny()
        {
            // True when CashflowParentID is found below this record in the tree; moving a node
            // under its own descendant would form a cycle.
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(CashflowParentID, TableName, IDFieldName, _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Parent can not be descendant!</T>\n<T>Parent ID</T> " + CashflowParentID + "\n<T>Cashflow</T> [" + CashflowAbridgment + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        private bool CheckParent()
        {
            // The _ID > 0 test skips new records: a new root has ID 0 and ParentID 0, which would
            // otherwise count as being its own parent.
            if (CashflowParentID == _ID && _ID > 0)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Parent can not be itself.</T>\n ID = " + _ID + " ,  ParentID = " + CashflowParentID + " ", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        private bool CheckSubAccountExistance()
        {
            string SubAccountFound;

            // Compact edition and full SQL Server use different GetValue overloads and query
            // forms; both paths are compared to "1" below.
            if (ActiveDatabase.isDBCompactEdition)
            {
                SubAccountFound = MyDORVOTRO_Tools.GetValue("1", TableName, " [ParentID] =" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                // IF EXISTS returns 1 when any row has this record as its parent, else 0.
                SubAccountFound = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + _ID + " ) SELECT 1 ELSE SELECT 0", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }

            if (SubAccountFound == "1")
            {
                ActiveDatabase.ErrorAdd(51015, "", "[" + CashflowAbridgment.Trim() + "] <T>Category has sub category(s).</T>\n<T>First delete sub category(s).</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        #endregion Properties Section
    }
}

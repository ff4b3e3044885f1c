/*
 * Loads, lists, adds, edits and deletes department rows of a parent/child tree kept in
 * OA_Departments. Every read and write goes through the shared DORVOTRO_Tools helper, and the
 * DataBase object supplies connections, transactions, permission checks and error logging. A
 * caller first loads a record with Get, GetByID or AddNew, which fill DataTable_,
 * ParentDataTable_, the save-struct array and the public fields. It then edits those fields and
 * calls Update, which copies them back into row 0, checks the parent and saves inside a
 * transaction. Delete loads the record itself and refuses while child rows point at it. When the
 * database carries a nonzero DepartmentParentID, both listing and the parent check are limited to
 * the tree around the database's OA_DepartmentsID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using GalmeBex;
namespace OA_BusinessObject
{

///************************************************************************************
/// <summary>
/// Object Of Department
/// </summary>
///************************************************************************************
[System.Runtime.InteropServices.ComVisible(true)]
public class Departments
{
    //----------------------------------------------------------------
    //*****************************************************************
    //----------------------------------------------------------------
    GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

    /// <summary>
    /// Set to WorkingDataTable[0] by each load; row 0 is the record that SetProperties writes to
    /// and that Update saves.
    /// </summary>
    DataTable DataTable_ = new DataTable();     // Departments DataTable
    /// <summary>
    /// Set to WorkingDataTable[1] by each load; it holds at most the parent's row, and
    /// FillParentProperties reads it.
    /// </summary>
    DataTable ParentDataTable_ = new DataTable();       // Parent Departments DataTable
    DataTable DataTableForCheckProps=new DataTable();       // Departments DataTable for Check Properties
    /// <summary>
    /// Set by ListFillData, the Get methods, AddNew and Delete. ListRefresh, Update and
    /// UpdateTreeStructure take no database argument and rely on one of those having run first.
    /// </summary>
    DataBase ActiveDatabase;

    /// <summary>
    /// Set to Update or Delete by GetProperties and to Addnew by PrepareNewProperties. Update reads
    /// it to choose the save action, the permission check and the sequence-number rule.
    /// </summary>
    public ActionTypeENUM UpdateAction; // [در دامنه ثابت های قانونی] فعالیت فعلی روی نوشته موجودیت

    public string ViewName = "ViewOA_Departments";
    public string TableName = "OA_Departments";
    public string IDFieldName = "OA_DepartmentsID";

    /// <summary>
    /// Key of the loaded record. SaveOneToManyDataToDatabase gets it by ref during Update and
    /// Delete, and Update then re-reads it from row 0, so a newly added row ends with its stored ID
    /// here.
    /// </summary>
    private int _ID;
    public string DepartmentComment;
    public Int32 DepartmentParentID;
    public Int32 PreviousParentID;
    private string _DepartmentName;
    public string ParentDepartment;
    public Int32 SequenceNumber;

    /// <summary>
    /// Comma-separated ID list written by FillCombineParenIDs and placed inside the ParentID
    /// IN(...) clause of the list filter.
    /// </summary>
    private string CombineParenIDs = "";

    /// <summary>
    /// Comma-separated ID list written by FillCombineIDs; CheckParent searches it for the chosen
    /// parent.
    /// </summary>
    private string CombineIDs = "";

    public string DepartmentName
    {
        get
        {
            return _DepartmentName;
        }
        set
        {
            // Removes every Environment.NewLine sequence, so a name pasted from several lines is
            // stored as one line. The value must not be null, because Replace is called on it.
            _DepartmentName = value.Replace(Environment.NewLine, "");
        }
    }

    #region "List"

    /// <summary>
    /// Get All Departments in a DataTable
    /// </summary>
    /// <param name="pActiveDataBase">Active Database</param>
    /// <returns>DataTable</returns>
    public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
    {
        // Starts from a fresh table, so the caller always gets a new DataTable, even when the read
        // fails and ListRefresh leaves it untouched.
        DataTable retDataTable = new DataTable();
        ListFillData(pActiveDataBase, ref retDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
        return retDataTable;
    }

    public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
    {
        ActiveDatabase = pActiveDatabase;
        // One-element arrays because a list reads only the view. They are kept in fields so a
        // later ListRefresh can re-run the same read with a new sort.
        MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[0 + 1];
        WorkingDataTableForList = new DataTable[0 + 1];
        MySaveDataToDatabaseForList[0].TableName = ViewName;
        MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
        // A nonzero DepartmentParentID on the database restricts the list to the database's own
        // department plus rows whose ParentID is in the list from GetProgenyParents.
        if (pActiveDatabase.DepartmentParentID != 0)
        {
            FillCombineParenIDs();
            if (Filter_String.Trim() != "")
            {
                // Joins the caller's filter and the restriction with AND, so neither one widens
                // the other; an empty or blank filter gets no connector.
                Filter_String += " AND ";
            }
            // Example: with OA_DepartmentsID 4 and a returned list 4,9, the clause becomes
            // (OA_DepartmentsID=4 OR ParentID IN(4,9)).
            Filter_String += "(" + IDFieldName + "=" + pActiveDatabase.OA_DepartmentsID + " OR ParentID IN(" + CombineParenIDs + "))";
        }

        MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
        MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
        return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
    }

    ///************************************************************************************
    /// <summary>
    /// Fill String Of Parents ID
    /// </summary>
    ///***********************************************************************
    private void FillCombineParenIDs()
    {
        // Cleared first because GetProgenyParents takes the string by ref.
        CombineParenIDs = "";
        // The same helper call is made against the SQL Server Compact connection and transaction
        // or the SQL Server ones, chosen by isDBCompactEdition.
        if (ActiveDatabase.isDBCompactEdition)
        {
            MyDORVOTRO_Tools.GetProgenyParents(ref CombineParenIDs, TableName, IDFieldName, ActiveDatabase.OA_DepartmentsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout);
        }
        else
        {
            MyDORVOTRO_Tools.GetProgenyParents(ref CombineParenIDs, TableName, IDFieldName, ActiveDatabase.OA_DepartmentsID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
    }

    ///************************************************************************************
    public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
    {
        // ORDER BY is set here rather than in ListFillData, so a caller can re-sort a filled list
        // by calling this again with another SORT_String.
        this.MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String.Trim();
        //*************************************
        if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
        {
            // 1=2 matches no row, so an unreadable table yields an empty result that still has the
            // view's columns.
            MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
        }
        else
        {
            // The WHERE clause used by the read is rebuilt here from Filter_String after
            // GetViewPermission applies the view's permissions.
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
        }
        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
            ActiveDatabase.ErrorAdd(51021, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
            // After logging the failure, the read is retried with no filter and no order. The
            // caller's table then gets the view's columns without the clause that failed.
            MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // The retry can fail as well; any exception from the assignment is swallowed so the
            // method still returns false.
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

    ///************************************************
    /// <summary>
    /// همگام سازی جدول
    /// </summary>
    ///***********************************************
    public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, Int32 ID_Values)
    {
        // Refreshes, inside an already filled list table, the single row whose key equals
        // ID_Values. It uses the database passed in, not the stored one.
        MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
    }

    #endregion
    #region "Get"
    public bool Get(string pDepartmentName, DataBase pActiveDataBase)
    {
        // Searching by name: ClearPublicVariables(false) then resets _ID to 0 and keeps this name
        // as the lookup key.
        DepartmentName = pDepartmentName;
        ActiveDatabase = pActiveDataBase;
        return GetProperties(ActionTypeENUM.ActionType_Update, false);
    }


    /// <summary>
    /// Same as GetByID: loads by key, and ClearPublicVariables(true) clears the name while keeping
    /// _ID.
    /// </summary>
    public bool Get(Int32 pID, DataBase pActiveDataBase)
    {
        this._ID = pID;
        ActiveDatabase = pActiveDataBase;
        return GetProperties(ActionTypeENUM.ActionType_Update, true);
    }

    public bool GetByID(Int32 pID, DataBase pActiveDataBase)
    {
        this._ID = pID;
        ActiveDatabase = pActiveDataBase;
        return GetProperties(ActionTypeENUM.ActionType_Update, true);
    }
    /// <summary>
    /// مشخصات نوشته موجودیت را می خواند
    /// </summary>
    /// <param name="GetValueByID">تعیین نحوه دسترسی به خواندن مشخصات</param>
    /// <returns>مشخصات نوشته موجودیت</returns>
    private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
    {
        // Stored before the read so that Update and Delete later act with the action given here.
        UpdateAction = pUpdateAction;
        ClearPublicVariables(GetValueByID);
  
        //********** check Structure ******
        if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
        {
            // Returns false without logging an error when the table or view is not readable.
            return false;
        }
        
        // Two read entries: index 0 is the department itself and index 1 its parent. The parent
        // entry is marked TableIsNotForUpdate so saves leave it alone.
        MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1 + 1];
        WorkingDataTable = new DataTable[1 + 1];

        //********** Bank DataTable ******
        MySaveDataToDatabase[0].TableName = TableName;
        MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
        if (GetValueByID)
        {
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + this._ID;
        }
        else
        {
            // Quotes are doubled and the literal is N-prefixed for Unicode; a name O'Neil becomes
            // [Name]=N'O''Neil'.
            MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + DepartmentName.Trim().Replace("'", "''") + "'";
        }

        // Names the view whose permissions SetViewPermissionForStruct applies to this entry during
        // Update.
        MySaveDataToDatabase[0].ViewForPermission = ViewName;

        //********** ParentBank DataTable ******
        MySaveDataToDatabase[1].TableIsNotForUpdate = true;
        MySaveDataToDatabase[1].TableName = TableName;
        MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
        // Reads the parent through a subquery on the child's ParentID. For ID 7 this is WHERE
        // OA_DepartmentsID IN (SELECT ParentID FROM OA_Departments WHERE OA_DepartmentsID=7).
        MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;

        if (GetValueByID)
        {
            MySaveDataToDatabase[1].WHERE_String += " WHERE " + IDFieldName + "=" + this._ID + ")";
        }
        else
        {
            MySaveDataToDatabase[1].WHERE_String += " WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(DepartmentName).Trim().Replace("'", "''") + "')";
        }

        //*************************************
        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
            ActiveDatabase.ErrorAdd(51021, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
            return false;
        }

        DataTable_ = WorkingDataTable[0];
        ParentDataTable_ = WorkingDataTable[1];

        // A missing record is a plain false with nothing logged, except when adding.
        if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
        {
            return false;
        }

       if (DataTable_.Rows.Count >=0)
        {
            // The public fields are taken from the first returned row; a name lookup that matches
            // several rows uses the first.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            // The loaded ParentID; SetLeafAndLevelProperties later receives it as the old parent.
            PreviousParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
            DepartmentComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
            // This value is replaced by FillParentProperties below, which sets 0 when the parent
            // row cannot be found.
            DepartmentParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString());
            DepartmentName = DataTable_.Rows[0]["Name"].ToString().Trim();
            SequenceNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SequenceNumber"].ToString());
        }
        // Must run after the fields above so ParentDepartment and DepartmentParentID come from the
        // parent row actually read.
        FillParentProperties();
        return true;
    }

    ///************************************************************************************
    /// <summary>
    /// Fill Field ParentBank from read of Parent
    /// </summary>
    ///***********************************************************************
    private void FillParentProperties()
    {
        // Reset first so a root department, or one whose parent row is absent, ends with an empty
        // parent name and a parent ID of 0.
        ParentDepartment = "";
        DepartmentParentID = 0;
        if (ParentDataTable_.Rows.Count > 0)
        {
            ParentDepartment = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
            DepartmentParentID = MyDORVOTRO_Tools.GetIntValue(ParentDataTable_.Rows[0][IDFieldName].ToString().Trim());
        }
    }
    #endregion

    #region "Change"

    ///************************************
    /// <summary>
    /// آماده سازی شروع عضویت با گرفتن مین کد
    /// </summary>
    ///************************************
    public bool AddNew(Int32 pParentID, DataBase pActiveDataBase)
    {
        ActiveDatabase = pActiveDataBase;
        // Set before PrepareNewProperties because its parent read and its existence check both use
        // this ID.
        DepartmentParentID = pParentID;
        return PrepareNewProperties(true);
    }

    ///************************************
    /// <summary>
    /// مشخصاتی که اهمیت برگشت به حالت پیش فرض دارند و همچنین مشخصات عمومی ذخیره نمی شوند و برگشت آنها به پیش فرض لازم است
    /// </summary>
    ///************************************
    private void ClearPublicVariables(bool GetValueByID)
    {
        // Clears whatever is not the lookup key. A load by ID empties the name and keeps _ID, and
        // a load by name zeroes _ID and keeps the name.
        if (GetValueByID)
        {
            // Goes through the property setter, which strips new lines.
            DepartmentName = "";
        }
        else
        {
            this._ID = 0;
        }
        DepartmentComment = "";
  
    }


    /// <summary>
    /// مشخصاتی که خواندن آنها لازم می باشد جهت آغاز شروع به کار عضویت جدید
    /// </summary>
    /// <returns>مشخصات نوشته موجودیت</returns>
    ///************************************
    private bool PrepareNewProperties(bool GetAccountInfoByID)
    {
        // Fixing the action as Addnew makes SetProperties assign a sequence number and makes
        // CheckParent apply the single-root rule.
        UpdateAction = ActionTypeENUM.ActionType_Addnew;
        ClearPublicVariables(GetAccountInfoByID);
        //*************************
        MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1 + 1];
        WorkingDataTable = new DataTable[1 + 1];

        //********** Main DataTable ******
        MySaveDataToDatabase[0].TableName = TableName;
        MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
        // Filters on an ID of 0, so no stored department is loaded and the new row is built in the
        // table this read returns.
        MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
        MySaveDataToDatabase[0].ViewForPermission = ViewName;

        //********** ParentBank DataTable ******
        MySaveDataToDatabase[1].TableIsNotForUpdate = true;
        MySaveDataToDatabase[1].TableName = TableName;
        MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
        // Reads the chosen parent directly by key; with a parent of 0 this table holds no row.
        MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + DepartmentParentID;

        //*************************************
        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
            ActiveDatabase.ErrorAdd(51021, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
            return false;
        }

        DataTable_ = WorkingDataTable[0];
        ParentDataTable_ = WorkingDataTable[1];

        // A positive parent that does not exist stops the add with error 51001. A parent of 0 is
        // allowed and means a top-level department.
        if (DepartmentParentID > 0 && ParentDataTable_.Rows.Count == 0)
        {
            ActiveDatabase.ErrorAdd(51001, "", "<T>Parent</T> ID [" + DepartmentParentID.ToString() + "]", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
            return false;
        }

        FillParentProperties();
        return true;
    }

    ///************************************
    /// <summary>
    /// پر کردن محتویات قبل از ثبت در دیتا تیبل
    /// </summary>
    ///************************************
    private void SetProperties()
    {
        // Copies the public fields into row 0, which Get or AddNew must have prepared; Update
        // calls this first, before any check.
        DataTable_.Rows[0]["Comment"] = DepartmentComment;
        DataTable_.Rows[0]["Name"] = DepartmentName;
        DataTable_.Rows[0]["ParentID"] = DepartmentParentID;
        DataTable_.Rows[0]["SequenceNumber"] = SequenceNumber;

        // For a new row with no sequence number, it takes the highest SequenceNumber among
        // siblings under the same ParentID and adds 1. Siblings numbered 1, 2 and 5 give 6. Only
        // the row gets the number; the SequenceNumber field stays 0.
        if (UpdateAction == ActionTypeENUM.ActionType_Addnew && SequenceNumber == 0)
        {
            System.String strSequenceNumber = MyDORVOTRO_Tools.GetValue("SELECT MAX([SequenceNumber]) FROM [OA_Departments] WHERE [ParentID]=" + DepartmentParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            Int32 iSequenceNumber = MyDORVOTRO_Tools.GetIntValue(strSequenceNumber);
            iSequenceNumber = iSequenceNumber + 1;
            DataTable_.Rows[0]["SequenceNumber"] = iSequenceNumber;
        }
    }


    /// <summary>
    /// ثبت نوشته موجودیت
    /// </summary>
    ///************************************
    public bool Update()
    {
        // Runs before the permission check because IsActionEnable receives DataTable_ and so sees
        // the edited values.
        SetProperties();
        //*************************
        if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
        {
            return false;
        }
        //*************************
        if (!CheckProperties(UpdateAction))
        {
            return false;
        }

        //*************************
        ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
        
        // The flag filled here is passed back to rollback and commit so both act on the
        // transaction state this call found.
        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, (Int32)ActiveDatabase.CommandTimeout);

        // Saves the row with the action from UpdateAction; _ID is passed by ref so the helper can
        // hand back a new key.
        bool RetVal = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", this.MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

        if (RetVal == true)
        {
                // Runs only after a successful save, using the new parent and the one loaded by
                // GetProperties. A failure here rolls back the save as well.
                RetVal = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, DepartmentParentID, PreviousParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

        }
        
        if (RetVal == false)
        {
            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // RecordVisualizer prefixes the message so the log names the department involved.
            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
            return false;
        }
        MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
        // Re-read from the saved row, so after an add the ID property returns the new key.
        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
        return true;
    }
    private string RecordVisualizer()
    {
        // Example: ID 12 named Sales gives OA_DepartmentsID=12 [Sales] followed by a newline.
        return IDFieldName + "=" + _ID + " [" + DepartmentName + "]\n";

    }

    /// <summary>
    /// Saves a whole tree layout from pDatatable. The permission check uses the stored database and
    /// DataTable_, so a record must have been loaded first.
    /// </summary>
    public bool UpdateTreeStructure(DataTable pDatatable)
    {
        //*************************
        if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_))
        {
            return false;
        }
        //*************************

        if (!MyDORVOTRO_Tools.SaveTreeStructure(pDatatable, TableName, IDFieldName, ActiveDatabase.DBCeConnection,null,ActiveDatabase.DBConnection,null, ActiveDatabase.CommandTimeout, ActiveDatabase.OA_UsersID, GetType().Name))
        {
            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "UpdateTreeStructure");
            return false;
        }

        return true;
    }
    #endregion
    #region "Delete"
    public bool Delete(Int32 pID, DataBase pActiveDataBase)
    {
        _ID = pID;
        ActiveDatabase = pActiveDataBase;
        //*************************
        if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
        {
            return false;
        }
        UpdateAction = ActionTypeENUM.ActionType_Delete;
        
        //*************************
        if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
        {
            return false;
        }
        //*************************
        if (!CheckSubAccountExistance())
        {
            return false;
        }

        //*************************
        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,(Int32) ActiveDatabase.CommandTimeout);
        //*************************
        bool RetVal = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", this.MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
        //*************************
        if (RetVal == false)
        {
            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The error is logged under the name RealDelete, not Delete.
            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
            return false;
        }
        MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
        return true;
    }
    /// <summary>
    /// The list read keeps its own struct and table arrays, so listing does not overwrite a record
    /// loaded for editing.
    /// </summary>
    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
    private DataTable[] WorkingDataTableForList;
    /// <summary>
    /// The two adapters are passed by ref to ReadDataFromDatabase and so stay in these fields from
    /// one list read to the next.
    /// </summary>
    private SqlDataAdapter DBSqlDataAdapter;
    private SqlCeDataAdapter DBCeSqlCeDataAdapter;
    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
    private DataTable[] WorkingDataTable;
    private bool IsExternalDBTransaction;

    #endregion
    #region "Check"
    /// <summary>
    /// The parent check is the only validation done before saving.
    /// </summary>
    private bool CheckProperties(ActionTypeENUM UpdateAction)
    {
        if (!CheckParent(UpdateAction))
        {
            return false;
        }

        return true;
    }
    private bool CheckParent(ActionTypeENUM UpdateAction)
    {
        // A department cannot be its own parent; rows with no key yet (_ID 0) skip this test.
        if (DepartmentParentID == _ID && _ID > 0)
        {
            ActiveDatabase.ErrorAdd(51008, "", "<T>Parent can not be itself.</T>\n ID = " + _ID + " ,  ParentID = " + DepartmentParentID + " ", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
            return false;
        }
        // For a database limited to a department, the new parent must be that department or one of
        // the rows listed by GetProgeny.
        if (ActiveDatabase.DepartmentParentID != 0)
        {
            FillCombineIDs();
            // Wrapping both sides in commas keeps matches exact: parent 5 is not found in ,3,8,15,
            // so 5 is rejected, and 1 cannot match 15.
            string SearchStr = "," + DepartmentParentID + ",";
            string Progeny = "," + CombineIDs + ",";
            if (Progeny.IndexOf(SearchStr) == -1)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Parent is not in enabled department list.</T>\n  <T>Enabled IDs</T> = " + CombineIDs + " ", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
                return false;
            }
        }
        else if (DepartmentParentID == 0 && (UpdateAction != ActionTypeENUM.ActionType_Update || PreviousParentID != 0))
        {
            // Holds the total row count, not an ID; any nonzero count stops the save with error
            // 51178.
            string MaxID = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM [OA_Departments]", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (MyDORVOTRO_Tools.GetIntValue(MaxID) != 0)
            {
                ActiveDatabase.ErrorAdd(51178, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Fill String Of IDs
    /// </summary>
    private void FillCombineIDs()
    {
        // Cleared first because GetProgeny takes the string by ref; like FillCombineParenIDs, it
        // picks the Compact or SQL Server connection.
        CombineIDs = "";
        if (ActiveDatabase.isDBCompactEdition)
        {
            MyDORVOTRO_Tools.GetProgeny(ref CombineIDs, TableName, IDFieldName, ActiveDatabase.OA_DepartmentsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout);
        }
        else
        {
            MyDORVOTRO_Tools.GetProgeny(ref CombineIDs, TableName, IDFieldName, ActiveDatabase.OA_DepartmentsID.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
    }

    private bool CheckSubAccountExistance()
    {
        string subAccountExists;
        // Both branches yield the text 1 when a child exists. The SQL Server form uses IF EXISTS
        // to return 1 or 0.
        if (ActiveDatabase.isDBCompactEdition)
        {
            subAccountExists = MyDORVOTRO_Tools.GetValue("1", TableName, " [ParentID] =" + this._ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
        }
        else
        {
            subAccountExists = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + this._ID + " ) SELECT 1 ELSE SELECT 0",ActiveDatabase.DBConnection,ActiveDatabase. CommandTimeout,ActiveDatabase. oTrans);
        }

        // Any result other than 1, including an empty one, counts as having no children.
        if (subAccountExists == "1")
        {
            ActiveDatabase.ErrorAdd(51015, "", "[" + DepartmentName.Trim() + "] <T>Department has sub department(s).</T>\n<T>First delete sub Department(s).</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate");
            return false;

        }
        return true;
    }
    #endregion



    /// <summary>
    /// Read-only key of the current record, set by a load, or by Update after saving.
    /// </summary>
    public Int32 ID
    {
        get
        {
            return _ID;
        }
    }


    public Departments()
    {
    }
}
}

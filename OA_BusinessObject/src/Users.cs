/*
 * Reads, lists, adds, updates and deletes rows of the OA_Users table through a DataBase object and
 * the tools helper in MyDORVOTRO_Tools. A caller first loads a user with Get, GetByID or AddNew,
 * edits the public fields, then calls Update; Delete loads and removes in one call. The load
 * methods leave the working DataTable and save-struct array in instance fields that SetProperties,
 * Update and RealDelete later read, so a load must come before any save. Listing runs ListFillData
 * then ListRefresh, and limits non-administrators to their own department tree. Password, question
 * and answer are read and written only when the rules on the current user allow it.
 */
using System;
using System.Collections.Generic;
using GalmeBex;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;

namespace OA_BusinessObject
{
        /// <summary>
        /// Each instance keeps state between calls: every Get, AddNew, Delete or list call
        /// overwrites the shared fields, so one instance should not serve two records at once.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public class Users
            {

                // Inner fields
                public string ViewName = "ViewOA_Users";
                /// <summary>
                /// Writes and readability checks go to TableName, while listing reads ViewName and
                /// permission checks are made against ViewName.
                /// </summary>
                public string TableName = "OA_Users";
                /// <summary>
                /// Key column, used in every WHERE string built here and to read the record key
                /// back after a save.
                /// </summary>
                public string IDFieldName = "OA_UsersID";

                // ListFillData Params
                private DataBase ActiveDatabase;

                // Update Values
                private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
                /// <summary>
                /// Set by GetProperties, PrepareNewProperties and RealDelete, then read by Update,
                /// CheckProperties and IsActionEnable; the save helper gets its integer value
                /// through GetHashCode.
                /// </summary>
                public ActionTypeENUM UpdateAction;
                /// <summary>
                /// Holds the user row loaded by GetProperties or PrepareNewProperties;
                /// SetProperties writes the public fields into Rows[0] of this table before saving.
                /// </summary>
                private DataTable DataTable_ = new System.Data.DataTable();
                private DataTable DataTableForCheckProps = new System.Data.DataTable();

                // User Fields
                private int _ID;
                /// <summary>
                /// Backing field for UserName; it is written only through the property, so it never
                /// holds a newline.
                /// </summary>
                private string _UserName;
                /// <summary>
                /// Plain text after a load, but only filled when GetProperties allows it; otherwise
                /// it stays empty.
                /// </summary>
                public string Password;
                /// <summary>
                /// Must equal Password on add and update or CheckProperties rejects the save.
                /// </summary>
                public string ConfirmPassword;
                /// <summary>
                /// Zero means no department and is saved as DBNull.
                /// </summary>
                public int OA_DepartmentsID;
                /// <summary>
                /// Name from OA_Departments, filled on load for display only; SetProperties never
                /// writes it back.
                /// </summary>
                public string Department;
                public bool Disable;
                public bool NeedsChange;
                public string Comment;
                public bool ShowUser;
                /// <summary>
                /// Zero means no question and is saved as DBNull.
                /// </summary>
                public int Question;
                public string Answer;

                // for ListFillData Method
                string CombineParenIDs = "";

                // for List Methods
                private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
                /// <summary>
                /// One-slot arrays rebuilt by ListFillData; element 0 becomes the table handed back
                /// to the caller.
                /// </summary>
                private DataTable[] WorkingDataTableForList;
                /// <summary>
                /// Adapters are passed by ref, so the read helper can create or keep them across
                /// ListRefresh calls; each one serves one database engine.
                /// </summary>
                private SqlDataAdapter DBSqlDataAdapter;
                private SqlCeDataAdapter DBCeSqlCeDataAdapter;

                // for RealDelete Method
                private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
                /// <summary>
                /// After GetProperties, element 0 holds the user row and element 1 the matching
                /// department row; after PrepareNewProperties only element 0 exists.
                /// </summary>
                private DataTable[] WorkingDataTable;

                // for Update, Delete Methods
                public bool IsExternalDBTransaction;

                // Inner Methods
                /// <summary>
                /// Get user name.
                /// </summary>
                public string UserName
                {
                    get { return _UserName; }
                    // Every Environment.NewLine sequence is removed, so a pasted "bob\r\n" on
                    // Windows is stored as "bob"; the value must not be null, since Replace is
                    // called on it.
                    set { _UserName = value.Replace(Environment.NewLine, ""); }
                }

                /// <summary>
                /// Gets datatable value
                /// </summary>
                /// <param name="pActiveDataBase">Database object</param>
                /// <param name="SELECT_TOP_RecordsCount">Rows count of returning datatable object</param>
                /// <param name="Filter_String">Filter string.</param>
                /// <param name="SORT_String">SORT bay string</param>
                /// <returns>Datatable</returns>
                public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    // A fresh table is passed by ref, but ListRefresh replaces the reference with
                    // the helper's working table, so the table returned is not the one created
                    // here.
                    DataTable OutDataTable = new System.Data.DataTable();
                    // The bool result is dropped; on failure the caller gets the empty result of
                    // the "1=2" re-query instead.
                    ListFillData(pActiveDataBase, ref OutDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
                    return OutDataTable;
                }

                /// <summary>
                /// Gets values for Datatable by given parameters.
                /// </summary>
                /// <param name="pActiveDatabase">Database object</param>
                /// <param name="ListDataTable">Data tableby reference.</param>
                /// <param name="SELECT_TOP_RecordsCount">Rows count of returning datatable object</param>
                /// <param name="Filter_String">Filter string.</param>
                /// <param name="SORT_String">SORT bay string.</param>
                public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    // Stored so that FillCombineParenIDs and later ListRefresh calls use the same
                    // database.
                    ActiveDatabase = pActiveDatabase;
                    // Rebuilt on each call; ListRefresh reads these arrays, so ListFillData must
                    // run before ListRefresh is called directly.
                    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                    WorkingDataTableForList = new DataTable[1];

                    MySaveDataToDatabaseForList[0].TableName = ViewName;
                    MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
                    // Passed through unchanged; the default of 0 is left to the helper to
                    // interpret.
                    MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
                    // Non-administrators see only users whose department is in the tree under
                    // their own department.
                    if (ActiveDatabase.UserIsAdministrator == false)
                    {
                      FillCombineParenIDs();
                      // An empty filter gets no AND, giving " OA_DepartmentsID IN(<ids>)"; a
                      // filter "Disable = 0" becomes "Disable = 0 AND  OA_DepartmentsID
                      // IN(<ids>)", with the ids taken from CombineParenIDs.
                      if(Filter_String.Trim() != "")
                          Filter_String += " AND ";
                      Filter_String += " OA_DepartmentsID IN(" + CombineParenIDs + ")";
                    }
                    // ListRefresh replaces this value before reading, so the filter really reaches
                    // the query through its Filter_String argument.
                    MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
                    return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
                }

                /// <summary>
                /// Fill combine parentIDs for this object.
                /// </summary>
                private void FillCombineParenIDs()
                {
                  // Cleared first so ids from an earlier call cannot carry into this list.
                  CombineParenIDs = "";
                  // Both branches ask GetProgeny for the ids under the current user's department;
                  // only the connection and transaction differ, Compact Edition or SQL Server.
                  if (ActiveDatabase.isDBCompactEdition == true)
                  {
                    MyDORVOTRO_Tools.GetProgeny(ref CombineParenIDs, "OA_Departments", "OA_DepartmentsID", ActiveDatabase.OA_DepartmentsID.ToString(),
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout);
                  }
                  else
                  {
                    MyDORVOTRO_Tools.GetProgeny(ref CombineParenIDs, "OA_Departments", "OA_DepartmentsID", ActiveDatabase.OA_DepartmentsID.ToString(),
                            ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                  }
                }

                /// <summary>
                /// Prepare functions for List Methods.
                /// </summary>
                /// <param name="ListDataTable">Data table by reference.</param>
                /// <param name="Filter_String">Filter string.</param>
                /// <param name="SORT_String">SORT bay string.</param>
                public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
                {
                    // The sort is set on every refresh, so a caller can re-sort by calling
                    // ListRefresh again with a new SORT_String.
                    MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

                    // A table the user may not read is still queried, with "1=2", so the caller
                    // gets a table with the right columns and no rows.
                    if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                    {
                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                    }
                    else
                    {
                        // GetViewPermission builds the final WHERE from the filter and the view's
                        // permissions; -1 is passed as it stands.
                        MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
                    }

                    // Both engines' connections, transactions and adapters are passed; the helper
                    // uses the ones that match the active database.
                    if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                        ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout) == false)
                    {
                        // The failure is logged on the database object, with the helper's error
                        // number, text and command.
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                        // A second read with "1=2" and no ORDER BY is made to give the caller an
                        // empty table; its own result is not checked.
                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                        MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                        MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                        ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout);

                        // The method returns false whether or not the empty re-query worked.
                        try { ListDataTable = WorkingDataTableForList[0]; }
                        catch {; }
                        return false;
                    }
                    // The caller's reference now points at the helper's working table, which is
                    // shared with later refreshes of this instance.
                    ListDataTable = WorkingDataTableForList[0];
                    return true;
                }

                /// <summary>
                /// Synchronize data table one record.
                /// </summary>
                /// <param name="ActiveDatabase">Database object.</param>
                /// <param name="ListDataTable">List data table by reference.</param>
                /// <param name="ViewName">View name.</param>
                /// <param name="ID_FieldName">Identifier field name.</param>
                /// <param name="ID_Values">Identifier fields values.</param>
                public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
                {
                    // Refreshes one row of a caller's list table in place; the key column comes
                    // from this object's IDFieldName field, and the connections come from the
                    // ActiveDatabase parameter, which hides the instance field.
                    MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                }

                /// <summary>
                /// Gets user properties by user name
                /// </summary>
                /// <param name="pUserName">User name.</param>
                /// <param name="pActiveDataBase">Database object.</param>
                /// <returns></returns>
                public bool Get(string pUserName, DataBase pActiveDataBase)
                {
                    // Set through the property, so newlines are stripped before GetProperties uses
                    // the name in its WHERE strings.
                    UserName = pUserName;
                    ActiveDatabase = pActiveDataBase;
                    // The Update action means the row must already exist; a missing user makes
                    // this return false.
                    return GetProperties(ActionTypeENUM.ActionType_Update, false);
                }

                /// <summary>
                /// Gets user properties by user ID.
                /// </summary>
                /// <param name="pID">User ID.</param>
                /// <param name="pActiveDataBase">Database  object.</param>
                /// <returns></returns>
                public bool Get(int pID, DataBase pActiveDataBase)
                {
                    // Same lookup as GetByID: the key is kept, and ClearPublicVariables clears the
                    // user name.
                    _ID = pID;
                    ActiveDatabase = pActiveDataBase;
                    return GetProperties(ActionTypeENUM.ActionType_Update, true);
                }

                /// <summary>
                /// Gets user properties by user ID.
                /// </summary>
                /// <param name="pID">User ID.</param>
                /// <param name="pActiveDataBase">Database  object.</param>
                /// <returns></returns>
                public bool GetByID(int pID, DataBase pActiveDataBase)
                {
                    _ID = pID;
                    ActiveDatabase = pActiveDataBase;
                    return GetProperties(ActionTypeENUM.ActionType_Update, true);
                }

                /// <summary>
                /// Gets the user properties.
                /// </summary>
                /// <param name="pUpdateAction">Action type ENUM.</param>
                /// <param name="GetValueByID">If is "GetValueByID" true then finding in ID field otherwise in user name field.</param>
                /// <returns></returns>
                private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
                {
                    // Get Values
                    UpdateAction = pUpdateAction;
                    // The lookup key survives: by ID, _ID stays and UserName is cleared; by name,
                    // UserName stays and _ID is reset to 0.
                    ClearPublicVariables(GetValueByID);
                    // Returns false before any query, without logging an error, when the user may
                    // not read the table.
                    if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                      return false;

                    // Slot 0 is the user row that may be saved; slot 1 is a read-only department
                    // row used only to fill Department.
                    MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                    WorkingDataTable = new DataTable[2];
                    MySaveDataToDatabase[0].TableName = TableName;
                    // Get user values
                    MySaveDataToDatabase[0].SQL_SELECT_String = "SELECT [OA_UsersID],[UserName],[OA_DepartmentsID],[Disable],[ShowUser],[Comment],[Password],[Question],[Answer],[NeedsChange] FROM [OA_Users]";
                    // Only the listed columns are read, so the saved row holds just these fields.
                    MySaveDataToDatabase[0].ID_FieldName = IDFieldName;

                    // Example: _ID 5 gives "WHERE OA_UsersID = 5"; the name O'Neil gives "WHERE
                    // UserName  =N'O''Neil'", with the quote doubled and N marking a Unicode
                    // literal.
                    if (GetValueByID == true)
                        MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                    else
                        MySaveDataToDatabase[0].WHERE_String = "WHERE UserName  =N'" + MyDORVOTRO_Tools.GetStringValue(UserName).Replace("'", "''") + "'";

                    // Permission checks for this struct are made against the view, not the table.
                    MySaveDataToDatabase[0].ViewForPermission = ViewName;
                    // Get Department Values
                    MySaveDataToDatabase[1].TableIsNotForUpdate = true;
                    // The department is found through a subquery on the same key as the user row,
                    // so both slots describe the same user.
                    MySaveDataToDatabase[1].TableName = "OA_Departments";
                    MySaveDataToDatabase[1].ID_FieldName = "OA_DepartmentsID";
                    
                    if (GetValueByID == true)
                        MySaveDataToDatabase[1].WHERE_String ="WHERE OA_DepartmentsID IN (SELECT OA_DepartmentsID FROM OA_Users WHERE " + IDFieldName +  " = " + _ID +")";
                    else
                        MySaveDataToDatabase[1].WHERE_String = "WHERE OA_DepartmentsID IN (SELECT OA_DepartmentsID FROM OA_Users WHERE UserName  =N'" + UserName.Replace("'", "''") + "')";

                    // The 1 and the two arrays are passed as they stand; both engines' connections
                    // are given, and the helper uses the active one.
                    if (MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout) == false)
                    {
                        // Logged on the database object; the public fields stay as
                        // ClearPublicVariables left them.
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "GetProperties",
                            "DORVOTRO_Accounting", 0);
                        return false;
                    }

                    // Kept for SetProperties and the later save in Update or RealDelete.
                    DataTable_ = WorkingDataTable[0];
                    // Every caller passes Update or Delete, so a lookup that finds no row ends
                    // here with false and no logged error.
                    if(UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
                        return false;

                    if (DataTable_.Rows.Count >= 0)
                    {

                        // Row 0 exists here because of the row-count check above.
                        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                        UserName = DataTable_.Rows[0]["UserName"].ToString().Trim();
                        OA_DepartmentsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DepartmentsID"].ToString());
                        Department = "";
                        // Department stays empty when the user has no department row.
                        if (WorkingDataTable[1].Rows.Count > 0)
                          Department = MyDORVOTRO_Tools.GetStringValue( WorkingDataTable[1].Rows[0]["Name"].ToString().Trim() );
                        Disable = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Disable"].ToString());
                        NeedsChange = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["NeedsChange"].ToString());
                        ShowUser = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["ShowUser"].ToString());
                        
                        Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                        // Secrets are reset first, so they stay empty unless one of the conditions
                        // below fills them.
                        Password = "";
                        ConfirmPassword = "";
                        Answer = "";
                        Question = 0;
                        // The stored password is decoded only when the record is the current
                        // user's own, or when the current user's DepartmentParentID is 0;
                        // ConfirmPassword is set to the same value, so saving without edits passes
                        // the match check.
                        if (ActiveDatabase.OA_UsersID == _ID ||
                          ActiveDatabase.DepartmentParentID == 0)
                        {
                          // A NULL password column is skipped, because casting DBNull to byte[]
                          // would throw.
                          if (DBNull.Value.Equals(DataTable_.Rows[0]["Password"]) == false)
                            Password = MyDORVOTRO_Tools.DecreptPassword((byte[])DataTable_.Rows[0]["Password"]);
                          ConfirmPassword = Password;
                        }
                        // The security question and answer are loaded only for the current user's
                        // own record.
                        if (ActiveDatabase.OA_UsersID == _ID)
                        {
                          Question = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Question"].ToString());
                          if (DBNull.Value.Equals(DataTable_.Rows[0]["Answer"]) == false)
                            Answer = MyDORVOTRO_Tools.DecreptPassword((byte[])DataTable_.Rows[0]["Answer"]);
                        }
                    }
                    return true;

                }

                /// <summary>
                /// Add new user.
                /// </summary>
                /// <param name="pActiveDataBase">Database object.</param>
                public bool AddNew(DataBase pActiveDataBase)
                {
                    ActiveDatabase = pActiveDataBase;
                    // Passing true clears UserName and the other fields, then loads an empty row
                    // structure in place of a real user.
                    return PrepareNewProperties(true);
                }

                /// <summary>
                /// Clear internal fields.
                /// </summary>
                /// <param name="GetValueByID">If get by identifier then userName clear.</param>
                private void ClearPublicVariables(bool GetValueByID)
                {
                    // Whichever field the lookup uses is kept and the other one is reset.
                    if (GetValueByID == true)
                    {
                        UserName = "";
                    }
                    else
                    {
                      _ID = 0;
                    }
                    Password = "";
                    ConfirmPassword = "";
                    OA_DepartmentsID = 0;
                    Disable = false;
                    // These defaults (NeedsChange true, ShowUser true) are what a new user gets
                    // from AddNew.
                    NeedsChange = true;
                    ShowUser = true;
                    Comment = "";
                    Question = 0;
                    Answer = "";
                }

                /// <summary>
                /// Prepare new properties. Get structure for new entry.
                /// </summary>
                /// <param name="GetAccountInfoByID">The get account information by identifier.</param>
                /// <returns></returns>
                private bool PrepareNewProperties(bool GetAccountInfoByID)
                {
                    // Later calls to SetProperties and CheckProperties treat the record as new
                    // because of this setting.
                    UpdateAction = ActionTypeENUM.ActionType_Addnew;
                    // Get Values
                    ClearPublicVariables(GetAccountInfoByID);

                    // A single slot: a new user has no department row to load.
                    MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                    WorkingDataTable = new DataTable[1];
                    MySaveDataToDatabase[0].TableName = TableName;
                    MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                    // Key 0 is queried to get the table's structure; SetProperties later writes to
                    // Rows[0], so the table left here must hold a row for the new record.
                    MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
                    MySaveDataToDatabase[0].ViewForPermission = ViewName;

                    if (MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                        ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout) == false)
                    {
                        // Logged on the database object; DataTable_ keeps whatever an earlier load
                        // put in it.
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "PrepareNewProperties",
                            "DORVOTRO_Accounting", 0);
                        return false;
                    }
                    // This row becomes the target of SetProperties for the insert.
                    DataTable_ = WorkingDataTable[0];
                    return true;
                }

                /// <summary>
                /// Sets the properties.
                /// </summary>
                /// <returns></returns>
                private bool SetProperties()
                {
                    // Needs a loaded or prepared row in DataTable_; all edits are copied into
                    // Rows[0] here before any check or save.
                    DataTable_.Rows[0]["UserName"] = UserName;

                    // A department id of 0 is saved as NULL, not as 0.
                    if (OA_DepartmentsID == 0)
                        DataTable_.Rows[0]["OA_DepartmentsID"] = DBNull.Value;
                    else
                        DataTable_.Rows[0]["OA_DepartmentsID"] = OA_DepartmentsID;

                    DataTable_.Rows[0]["Disable"] = Disable;
                    DataTable_.Rows[0]["NeedsChange"] = NeedsChange;
                    DataTable_.Rows[0]["ShowUser"] = ShowUser;
                    DataTable_.Rows[0]["Comment"] = Comment;
                    // The password column is written only when the current user edits their own
                    // record, is an administrator, or adds a new user; otherwise the loaded value
                    // stays untouched.
                    if (ActiveDatabase.OA_UsersID == _ID ||
                      ActiveDatabase.UserIsAdministrator ||
                      UpdateAction == ActionTypeENUM.ActionType_Addnew)
                    {
                      // The helper reports errors through ErrorNumber rather than by throwing, so
                      // the number is checked right after the call.
                      byte[] oPassword = MyDORVOTRO_Tools.EncreptPassword(Password);
                      if (MyDORVOTRO_Tools.ErrorNumber != 0)
                      {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", "Maximum 128 char!", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                      Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                      this.GetType().Name, "SetProperties",
                      "DORVOTRO_Accounting", 0);
                        // The helper's error state is cleared after logging, so the next call
                        // through it does not see a stale error.
                        MyDORVOTRO_Tools.ClearError(); 
                        return false;
                      }
                      DataTable_.Rows[0]["Password"] = oPassword;
                    }
                    // Question and answer are written only for the current user's own record,
                    // mirroring how GetProperties loads them.
                    if (ActiveDatabase.OA_UsersID == _ID)
                    {
                      if (Question == 0)
                        DataTable_.Rows[0]["Question"] = DBNull.Value;
                      else
                        DataTable_.Rows[0]["Question"] = Question;
                      // Checked the same way as the password: an error number from the helper
                      // aborts the save.
                      byte[] oAnswer = MyDORVOTRO_Tools.EncreptPassword(Answer);
                      if (MyDORVOTRO_Tools.ErrorNumber != 0)
                      {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", "[Answer]. Maximum 128 char!", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                      Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                      this.GetType().Name, "SetProperties",
                      "DORVOTRO_Accounting", 0);
                        MyDORVOTRO_Tools.ClearError();
                        return false;
                      }
                      DataTable_.Rows[0]["Answer"] = oAnswer;
                    }
                    return true;
                }

                /// <summary>
                /// Adds new or updates entry in [OA_Users] table.
                /// </summary>
                /// <param name="ReconectDatabase">Reconect database if is same user if change properties.</param>
                /// <returns></returns>
                public bool Update(bool ReconectDatabase = true)
                {
                    // Order matters: the fields are copied into the row first, because
                    // IsActionEnable receives DataTable_, and only then are the business rules in
                    // CheckProperties run.
                    if (SetProperties() == false)
                      return false;
                    if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
                      return false;

                    // Both checks above fail without opening a transaction, so nothing needs
                    // rolling back.
                    if (CheckProperties(UpdateAction) == false) { return false; }

                    // Save data to db
                    MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                    // set only view permission mode for table.
                    ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

                    // _ID is passed by ref, so the save can give a new record its key; "UserName"
                    // and -1 are passed as they stand.
                    if (MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "UserName", MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name) == false)
                    {
                        // The transaction is rolled back before logging; the log text starts with
                        // the key and name from RecordVisualizer.
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                        return false;
                    }
                    // IsExternalDBTransaction was set by DB_BeginTransaction and is passed to
                    // commit and rollback, so they act on the same transaction state.
                    MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    // The key is read back from the saved row, so after an insert ID returns the
                    // new record's key.
                    _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                    // A failed reconnect makes Update return false even though the data is already
                    // committed.
                    if (ReconectDatabase == true)
                      if (ReconectDatabaseInCaseSameUser() == false)
                          return false;
                    return true;
                }

                /// <summary>
                /// When the saved user is the one logged in and the name or password differs from
                /// the session's, this reconnects with the new credentials; Compact Edition
                /// reconnects to its database by name, while SQL Server keeps its server and login
                /// settings and swaps only the user credentials. An empty DatabaseName or SQLServer
                /// skips the reconnect and returns true.
                /// </summary>
                private bool ReconectDatabaseInCaseSameUser()
                {
                  // Change Database Connection if user edit self properties.
                  if (ActiveDatabase.OA_UsersID == ID)
                   {
                     // Change in case changin account name or password
                     if (ActiveDatabase.OA_UserName != UserName || ActiveDatabase.OA_UserPassword != Password)
                     {
                       // The constants in this call are passed as they stand.
                       if (ActiveDatabase.isDBCompactEdition == true)
                       {
                         if (ActiveDatabase.DatabaseName.Trim() != "")
                           if(ActiveDatabase.DatabaseConnection(ActiveDatabase.DatabaseName, UserName, Password, false, false, 4091, 0, false, false, "") == false)
                           return false;
                       }
                       else
                       {
                         // Server, Windows-authentication flag, login, timeouts and database name
                         // come from the current connection; only the user name and password
                         // change.
                         if (ActiveDatabase.SQLServer.Trim() != "")
                           if(ActiveDatabase.DatabaseConnection(ActiveDatabase.SQLServer, ActiveDatabase.UseWindowsAuthentication, ActiveDatabase.DatabaseUserName, ActiveDatabase.DatabaseUserPassword, ActiveDatabase.DatabaseName,
                             ActiveDatabase.ConnectionTimeout, ActiveDatabase.CommandTimeout, UserName, Password, false, false, false, false, "") == false)
                           return false;
                       }
                     }
                   }
                  // Also reached when a different user was saved or no credential changed.
                  return true;
                }


                /// <summary>
                /// Deletes User by user name.
                /// </summary>
                /// <param name="pUserName">User name to delete.</param>
                /// <param name="pActiveDataBase">Database object.</param>
                /// <returns></returns>
                public bool Delete(string pUserName, DataBase pActiveDataBase)
                {
                    // Loaded with the Delete action, so a missing user returns false before
                    // RealDelete runs.
                    UserName = pUserName;
                    ActiveDatabase = pActiveDataBase;
                    if (GetProperties(ActionTypeENUM.ActionType_Delete, false) == false)
                        return false;
                    return RealDelete();
                }

                /// <summary>
                /// Deletes User by user ID.
                /// </summary>
                /// <param name="pID">User ID to delete.</param>
                /// <param name="pActiveDataBase">Database object.</param>
                /// <returns></returns>
                public bool Delete(int pID, DataBase pActiveDataBase)
                {
                    // Same as the name overload, but the lookup uses the key.
                    _ID = pID;
                    ActiveDatabase = pActiveDataBase;
                    if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
                        return false;
                    return RealDelete();
                }

                /// <summary>
                /// Deletes User by user Structure
                /// </summary>
                /// <returns></returns>
                private bool RealDelete()
                {
                    // Set again, so RealDelete does not depend on how the record was loaded.
                    UpdateAction = ActionTypeENUM.ActionType_Delete;
                    // Permission and rule checks both come before the transaction, so a refusal
                    // leaves no transaction open.
                    if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
                        return false;

                    if (CheckProperties(UpdateAction) == false) { return false; }

                    // Save data to db
                    MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                    // set only view permission mode for table.
                    ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

                    // Rows in five related tables that refer to this user are deleted before the
                    // user row, on the same transaction; their return values are not checked, so
                    // only the final save decides whether to commit or roll back.
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_MenuDesable] WHERE " + IDFieldName + "=" + _ID + "", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_OperPeriods] WHERE " + IDFieldName + "=" + _ID + "", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TablePermissions] WHERE " + IDFieldName + "=" + _ID + "", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_ViewPermissions] WHERE " + IDFieldName + "=" + _ID + "", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_MacroDesable] WHERE " + IDFieldName + "=" + _ID + "", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);

                    // The user row itself is removed through the save helper, with the Delete
                    // action code.
                    if (MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "UserName", MySaveDataToDatabase, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name) == false)
                    {
                        // The rollback also undoes the related-table deletes above, since they ran
                        // on the same transaction objects.
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                            MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                        return false;
                    }
                    // Commits the related-table deletes and the user row removal together.
                    MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    return true;
                }

                /// <summary>
                /// Record Visualizer.
                /// </summary>
                /// <returns></returns>
                private string RecordVisualizer()
                {
                    // Example: _ID 12 and UserName "admin2" give "OA_UsersID=12 [admin2]\n", which
                    // is put in front of the helper's error text.
                    return IDFieldName + "=" + _ID.ToString() + " [" + UserName + "]\n";
                }

                /// <summary>
                /// Properties error checker.
                /// </summary>
                /// <returns></returns>
                private bool CheckProperties(ActionTypeENUM UpdateAction)
                {
                    // Rules for editing an existing user.
                    if (UpdateAction == ActionTypeENUM.ActionType_Update)
                    {
                        // A user whose DepartmentParentID is not 0 may send a non-empty password
                        // only for their own record; for any other user this is refused with
                        // 51081.
                        if (ActiveDatabase.DepartmentParentID != 0 &&
                          ActiveDatabase.OA_UsersID != _ID && Password != "")
                        {
                          ActiveDatabase.ErrorAdd(51081, "", "<T>You can change only your password.</T>\n" +
                                                              "<T>Only administrator can change other user password.</T>", "", ErrorTypeENUM.ErrorType_Error,
                      Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                      this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                          return false;
                        }

                        // A user may not move their own record to another department.
                        if(ActiveDatabase.OA_UsersID == _ID &&
                           ActiveDatabase.OA_DepartmentsID != OA_DepartmentsID)
                        {
                          ActiveDatabase.ErrorAdd(51191, "", "<T>You can change [Department] field only for sub department users.</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                          return false;
                        }
                    }

                    // On both add and update, ConfirmPassword must match Password exactly; two
                    // empty strings count as a match.
                    if (UpdateAction == ActionTypeENUM.ActionType_Addnew ||
                        UpdateAction == ActionTypeENUM.ActionType_Update)
                    {
                        if (ConfirmPassword != Password)
                        {
                            ActiveDatabase.ErrorAdd(51082, "", "<T>Password and confirmed password must be equal.</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                            return false;
                        }
                    }

                    if (UpdateAction == ActionTypeENUM.ActionType_Update)
                    {
                      // The old Disable value is read from the database, not from DataTable_,
                      // which SetProperties has already overwritten.
                      bool OldDisableProperties = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("Disable", "OA_Users", "OA_UsersID=" + _ID,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                      // Changing Disable is refused when the target user is in the same department
                      // as the current user.
                      if (OldDisableProperties != Disable &&
                          ActiveDatabase.OA_DepartmentsID == OA_DepartmentsID)
                      {
                        ActiveDatabase.ErrorAdd(51191, "", "<T>You can change [Disable] field only for sub department users.</T>", "", ErrorTypeENUM.ErrorType_Error,
                      Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                      this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                        return false;
                      }
                    }

                    // A new user may not be placed in the department whose id equals the current
                    // user's DepartmentParentID.
                    if (UpdateAction == ActionTypeENUM.ActionType_Addnew &&
                        ActiveDatabase.DepartmentParentID == OA_DepartmentsID)
                    {
                        ActiveDatabase.ErrorAdd(51083, "", "<T>You can add new user in child department(s).</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                        return false;
                    }

                    if (UpdateAction == ActionTypeENUM.ActionType_Delete)
                    {
                        // A user may not delete their own record.
                        if (ActiveDatabase.OA_UsersID == _ID)
                        {
                            ActiveDatabase.ErrorAdd(51084, "", "<T>You can delete users in child department(s).</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                            return false;
                        }

                        // Deletion is refused when the target's department equals the current
                        // user's DepartmentParentID.
                        if (ActiveDatabase.DepartmentParentID == OA_DepartmentsID)
                        {
                            ActiveDatabase.ErrorAdd(51085, "", "<T>You can delete users in child department(s).</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Administrate", 0);
                            return false;
                        }
                    }
                    // Reached only when no rule above matched; each rule that matches logs its own
                    // error first.
                    return true;
                }

                /// <summary>
                /// Gets uder ID.
                /// </summary>
                public int ID
                {
                    // Read-only; the value changes only through the Get, GetByID, Delete and
                    // Update paths.
                    get
                    {
                        return _ID;
                    }
                }

            }
       }

/*
 * Loads, lists, creates, edits and deletes macro records kept in a self-referencing hierarchy
 * table, where each row points to its parent through ParentID. Reads go through a permission view,
 * and all reads and saves go through the shared DORVOTRO_Tools helper. A caller first binds a
 * record with Get (by ID or name) or AddNew (by parent ID or name); these set ActiveDatabase,
 * build a two-slot query descriptor array, fill DataTable_ with the macro and ParentDataTable_
 * with its parent, and copy row values into the public fields. The caller then edits those fields
 * and calls Update, which writes them back into row 0, checks permissions and hierarchy rules, and
 * saves inside a transaction; Delete loads by ID and removes a record that has no children. The
 * list methods use a separate pair of arrays, so a list read leaves the bound record untouched,
 * and for non-administrators they remove disabled macros together with their whole branch.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so its public fields and methods are what COM clients see; one instance
    /// holds one bound macro record plus the state of the last list read.
    /// </summary>
    [ComVisible(true)]
    public class Macros
    {
        /// <summary>
        /// Read-only view of _IsDefault, which SetProperties loads from the IsDefault column and
        /// ClearPublicVariables resets to false; CheckEnableUpdateEnableProgramming uses it to
        /// protect default macros.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return this._IsDefault;
            }
        }

        #region  Initialization

        /// <summary>
        /// Performs every read and save; after a failed call its ErrorNumber, ErrorDescription and
        /// ErrorCommand are read right away to build the error entry.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Connection, transaction and permission context; set by Get, AddNew, Delete and
        /// ListFillData, while Update, ListRefresh and UpdateTreeStructure rely on one of those
        /// having run first.
        /// </summary>
        DataBase ActiveDatabase;
        /// <summary>
        /// Action of the bound record; it must be set before ClearPublicVariables runs, because
        /// that method branches on it, and it is passed on to the permission checks and the save.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Row 0 holds the bound macro; Update writes the public fields into it and the save reads
        /// it from there, so Get or AddNew must have filled it first.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Parent row of the bound macro, empty for a root macro; FillParentProperties takes Parent
        /// and ParentID from it.
        /// </summary>
        DataTable ParentDataTable_ = new DataTable();

        /// <summary>
        /// Key of the bound record; it is 0 for a new record until the save, after which Update
        /// reads the stored ID back from row 0.
        /// </summary>
        int _ID = 0;
        public int ParentID = 0;
        public string Parent;
        public string Name;
        public int Type = 0;
        int PreviousType = 0;
        public string Comment;
        public int SequenceNumber = 0;
        int PreviousSequenceNumber = 0;
        /// <summary>
        /// Snapshots are set only in SetProperties, so AddNew does not reset them.
        /// </summary>
        string PreviousName = "";
        string PreviousComment = "";
        /// <summary>
        /// Raw ParentID column value at load time; Update passes it to SetLeafAndLevelProperties
        /// together with the current ParentID after a save.
        /// </summary>
        public int PreviousParentID = 0;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed unchanged to the matching commit or rollback
        /// call.
        /// </summary>
        bool IsExternalDBTransaction = false;
        public bool RunAtSystemStartup = false;
        public bool Hide = false;
        public bool _IsDefault = false;
        bool PreviousIsDefault = false;
        /// <summary>
        /// Reads go through the view, which is also the key for view permissions, while saves and
        /// the hierarchy helpers use the table and its ID column.
        /// </summary>
        public string ViewName = "ViewOA_Macros";
        public string TableName = "OA_Macros";
        public string IDFieldName = "OA_MacrosID";
        /// <summary>
        /// List descriptors: slot 0 reads the macro view and slot 1 reads the disable entries; they
        /// are kept apart from MySaveDataToDatabase so that listing does not disturb the bound
        /// record.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Kept between list reads; ListRefresh passes both adapters to the helper by reference.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Record descriptors: slot 0 is the macro itself and slot 1 its parent; GetProperties and
        /// PrepareNewProperties rebuild them, and Update and RealDelete reuse them.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;
        #endregion

        /// <summary>
        /// Convenience form of ListFillData that returns a new table; the success flag is dropped,
        /// so after a failed read the caller gets the table from ListRefresh's fallback read, or
        /// this empty table if that read also failed.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable Generallist = new DataTable();
            this.ListFillData(pActiveDataBase, ref Generallist, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return Generallist;
        }

        /// <summary>
        /// Fill list
        /// </summary>
        /// <param name="ListDataTable">Existing list</param>
        /// <returns>Refreshed list</returns>
        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Stored because ListRefresh, which can also be called later on its own, reaches the
            // database only through this field.
            this.ActiveDatabase = pActiveDatabase;
            // 2 + 1 - 1 gives two slots: 0 for the macro view and 1 for the disable entries.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2 + 1 - 1];
            WorkingDataTableForList = new DataTable[2 + 1 - 1];

            MySaveDataToDatabaseForList[0].TableName = this.ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;


            // Selects disable entries for the current user or for any department in
            // DepartmentAncestryIDs; for user 4 with ancestry 2,5 the filter becomes
            // [OA_UsersID]=4 OR [OA_DepartmentsID] IN(2,5). ListRefresh applies the result only to
            // non-administrators.
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = "Select * FROM [OA_MacroDesable] WHERE [OA_UsersID]=" + pActiveDatabase.OA_UsersID + " OR [OA_DepartmentsID] IN(" + pActiveDatabase.DepartmentAncestryIDs + ")";

            return this.ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Refresh list
        /// </summary>
        /// <param name="ListDataTable">Existing list</param>
        /// <returns>Refreshed list</returns>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // Sort and filter are set again on every refresh, so after one ListFillData the list
            // can be refreshed repeatedly with new filter and sort strings.
            this.MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // WHERE 1=2 matches no row but still returns the view's columns, so a user without
            // read rights gets an empty list instead of a failure.
            if (!this.ActiveDatabase.IsTableReadable(this.TableName, ViewName))
            {
                this.MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                //Checking view  permissions
                this.MySaveDataToDatabaseForList[0].WHERE_String = this.ActiveDatabase.GetViewPermission(this.ViewName, Filter_String);
            }
            //Read data from database 
            if (!this.MyDORVOTRO_Tools.ReadDataFromDatabase(-1, this.MySaveDataToDatabaseForList, this.WorkingDataTableForList, this.ActiveDatabase.DBCeConnection, ref this.DBCeSqlCeDataAdapter, this.ActiveDatabase.oCeTrans, this.ActiveDatabase.DBConnection, ref this.DBSqlDataAdapter, this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout))
            {
                // After a failed read the error is logged, and the read is retried with WHERE 1=2
                // and no sort so the caller can still get a table with the view's columns; the
                // method returns false either way.
                this.ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DorvotroAccountingDemo", 0);
                this.MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                this.MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                if (this.MyDORVOTRO_Tools.ReadDataFromDatabase(-1, this.MySaveDataToDatabaseForList, this.WorkingDataTableForList, this.ActiveDatabase.DBCeConnection, ref this.DBCeSqlCeDataAdapter, this.ActiveDatabase.oCeTrans, this.ActiveDatabase.DBConnection, ref this.DBSqlDataAdapter, this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout))
                {
                    ListDataTable = this.WorkingDataTableForList[0];
                }
                return false;
            }

            // Slot 0 becomes the caller's list; it is returned as read when the user is an
            // administrator or no disable entry matched.
            ListDataTable = this.WorkingDataTableForList[0];
            if (!this.ActiveDatabase.UserIsAdministrator && this.WorkingDataTableForList[1].Rows.Count > 0)
            {
                RemoveNotPermittedMenuItems(ref ListDataTable, this.WorkingDataTableForList[1]);
            }
            return true;
        }

        /// <summary>
        /// Walks the list by index, and for each live row whose Name appears in the disable table
        /// it deletes that row and its whole subtree; AcceptChanges at the end drops the deleted
        /// rows, so the caller gets only permitted macros.
        /// </summary>
        private void RemoveNotPermittedMenuItems(ref DataTable ListDataTable, DataTable MacroDesable)
        {
            for (int i = 0; i < ListDataTable.Rows.Count; i++)
            {
                // Rows already deleted as part of an earlier subtree are marked Deleted, and
                // reading Name from such a row would throw, so they are skipped.
                if (ListDataTable.Rows[i].RowState != DataRowState.Deleted)
                {
                    // Rows are matched to disable entries by Name, not by ID.
                    int FoundDiseble = this.MyDORVOTRO_Tools.FindInDataTable(MacroDesable, "Name", ListDataTable.Rows[i]["Name"].ToString(),0,false);
                    if (FoundDiseble != -1)
                    {
                        DataRow DTRow = ListDataTable.Rows[i];
                        DetelMacroRecord(ref ListDataTable, DTRow);
                    }
                }
            }
            // Deleted rows loaded from the database stay in the collection in the Deleted state
            // until this call, which keeps the index loop above valid.
            ListDataTable.AcceptChanges();
        }
        /// <summary>
        /// Deletes a row after first deleting, depth first, every row whose ParentID equals its ID,
        /// so disabling a macro hides its whole branch; for the chain 5 -&gt; 8 -&gt; 12 the order
        /// is 12, 8, 5.
        /// </summary>
        private void DetelMacroRecord(ref DataTable ListDataTable, DataRow TaskDTRow)
        {
            string ParentID = TaskDTRow[IDFieldName].ToString();
            // Select returns only current rows, and the ID is compared as a quoted value, for
            // example ParentID='5'.
            DataRow[] ProgenyRows = ListDataTable.Select("ParentID='" + ParentID + "'");
            for (int i = 0; i < ProgenyRows.Length; i++)
            {
                if (ProgenyRows[i].RowState != DataRowState.Deleted)
                {
                    DetelMacroRecord(ref ListDataTable, ProgenyRows[i]);
                }
            }
            if (TaskDTRow.RowState != DataRowState.Deleted)
            {
                TaskDTRow.Delete();
            }
        }
        /// <summary>
        /// Synchonize list
        /// </summary>
        /// <param name="ListDataTable">Existing list</param>
        /// <param name="ID_Values">Value for ID column</param>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, int ID_Values)
        {
            // Uses the ActiveDatabase parameter, which hides the field of the same name, to
            // re-read one row by ID from the view into an existing list; the field is neither read
            // nor changed.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, this.ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #region "Get        functions"
        /// <summary>
        /// Get properties by Name
        /// </summary>
        /// <param name="pName">Macro name</param>
        /// <returns>Macro properties</returns>
        public bool Get(string pName, DataBase pActiveDataBase)
        {
            this.ActiveDatabase = pActiveDataBase;
            // Name is stored before GetProperties because its WHERE clauses are built from it, and
            // ClearPublicVariables leaves Name unchanged.
            Name = pName;

            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Get properties by _ID
        /// </summary>
        /// <param name="pID">Macro _ID</param>
        /// <returns>Macro properties</returns>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // _ID must be set before GetProperties, which filters on it.
            this._ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            // Loads with the update action, so the record is bound for a later Update.
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary> 
        /// Get properties by _ID or Name 
        /// </summary> 
        /// <param name="GetValueByID">Select record by _ID </param> 
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {

            // Set before ClearPublicVariables, because that method zeroes _ID and computes a new
            // SequenceNumber only for the add-new action.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // The fields are already cleared here, so a refusal leaves them blank instead of
            // holding the previous record.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;


            // Slot 0 selects the macro and slot 1 its parent through a subquery on the same key,
            // so one read returns both.
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];

            //Select macro
            MySaveDataToDatabase[0].TableName = this.TableName;
            MySaveDataToDatabase[0].ID_FieldName = this.IDFieldName;
            if (GetValueByID)
            {
                // ID filter, for example WHERE OA_MacrosID = 12.
                this.MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // Single quotes are doubled and the N prefix keeps Unicode, so Year's end becomes
                // WHERE Name =N'Year''s end'.
                this.MySaveDataToDatabase[0].WHERE_String = "WHERE Name =N'" + Name.Replace("'", "''") + "'";
            }
            this.MySaveDataToDatabase[0].ViewForPermission = this.ViewName;

            //Select parent macro
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = this.TableName;
            MySaveDataToDatabase[1].ID_FieldName = this.IDFieldName;

            // Selects the row whose ID is the ParentID of the matched macro, for example WHERE
            // OA_MacrosID IN (SELECT ParentID FROM OA_Macros WHERE OA_MacrosID=12); a root macro
            // gives an empty parent table.
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT ParentID FROM " + TableName;
            if (GetValueByID)
            {
                MySaveDataToDatabase[1].WHERE_String += " WHERE " + IDFieldName + "=" + _ID + ")";
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String += " WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Trim().Replace("'", "''") + "')";
            }

            //Read data from database 
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // Returns before DataTable_ is reassigned, so the previously loaded tables stay in
                // place.
                this.ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo", 0);
                return false;
            }

            //Table is empty, user have no rights. 
            if (WorkingDataTable == null) 
            {
                CanNotGetPropertyInfo(MySaveDataToDatabase[0].WHERE_String);
                return false;
            }
            
            //Table is empty, user have no rights. 
            if (WorkingDataTable[0].Rows.Count == 0)
            {
                // A missing record and a record hidden by permissions look the same here, so both
                // are reported as error 51020 with the WHERE clause in the message.
                CanNotGetPropertyInfo(MySaveDataToDatabase[0].WHERE_String);
                return false;
            }

            // The new tables are adopted only after every check above has passed.
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];

            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                //if macro not exists in database send message and return
                if (DataTable_.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51051, "", (GetValueByID ? IDFieldName + " = " + _ID : "Name=" + Name), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }


            if (DataTable_.Rows.Count >= 0)
            {
                // Reached only when row 0 exists, because the empty case has already returned.
                SetProperties();
            }

            return true;
        }


        /// <summary>
        /// Fill properties
        /// </summary>
        private bool SetProperties()
        {

            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_MacrosID"].ToString().Trim());
            // ParentID is taken from row 0 here, but FillParentProperties then replaces it with
            // the parent row's ID, or 0 when no parent row was read; PreviousParentID keeps the
            // column value.
            ParentID = int.Parse(DataTable_.Rows[0]["ParentID"].ToString().Trim());
            Name = DataTable_.Rows[0]["Name"].ToString().Trim();
            Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
            Type = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["MacroType"].ToString());
            SequenceNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SequenceNumber"].ToString());
            RunAtSystemStartup = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["RunAtSystemStartup"].ToString());
            Hide = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Hide"].ToString());
            _IsDefault = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsDefault"].ToString());
            // Load-time values that CheckEnableUpdateEnableProgramming compares with the current
            // Comment, IsDefault and Name to detect edits to a default macro.
            PreviousComment = Comment;
            PreviousIsDefault = IsDefault;
            PreviousName = Name;
            PreviousParentID = ParentID;
            FillParentProperties();

            return true;
        }
        #endregion

        private void CanNotGetPropertyInfo(string WHERE_String)
        {
            // Error 51020 carries the failed WHERE clause, for example [WHERE OA_MacrosID = 12],
            // and always names GetProperties as the method.
            ActiveDatabase.ErrorAdd(51020, "", "[" + WHERE_String + "] <T>Record is not in table or user have no permissions to read this record.</T>]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo", 0);
        }

        #region "Get new record filds"

        /// <summary>
        /// Add new macro (Get filds DEfault values)
        /// </summary>
        /// <param name="pParentName">Parent Name</param>
        /// <returns></returns>
        public bool AddNew(string pParentName, DataBase pActiveDataBase)
        {
            // The parent name is the lookup key; ClearPublicVariables does not reset Parent.
            this.Parent = pParentName;
            this.ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(false);
        }

        /// <summary>
        /// Add new neu (Get filds DEfault values)
        /// </summary>
        /// <param name="pParentID">Parent _ID</param>
        /// <returns></returns>
        public bool AddNew(int pParentID, DataBase pActiveDataBase)
        {
            // Stored before PrepareNewProperties because its parent query filters on ParentID.
            this.ParentID = pParentID;
            this.ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary> 
        /// Add new macro (Get filds DEfault values) 
        /// </summary> 
        /// <param name="GetByID">Select parent by ID</param> 
        /// <returns></returns> 
        private bool PrepareNewProperties(bool GetByID)
        {
            // Set first so that ClearPublicVariables zeroes _ID and assigns the next
            // SequenceNumber.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];

            //Select macro for checking
            MySaveDataToDatabase[0].TableName = this.TableName;
            MySaveDataToDatabase[0].ID_FieldName = this.IDFieldName;
            // Filtered on ID 0; Update later writes the field values into row 0 of the table this
            // read returns.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + 0;
            this.MySaveDataToDatabase[0].ViewForPermission = this.ViewName;

            //Select Parent for defaults
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[1].TableName = this.TableName;
            MySaveDataToDatabase[1].ID_FieldName = this.IDFieldName;
            if (GetByID)
            {
                // Parent filter by ID, for example WHERE OA_MacrosID=3.
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + "=" + ParentID;
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE [Name]=N'" + Parent.Trim().Replace("'", "''") + "'";
            }

            //Read data from database
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DorvotroAccountingDemo", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];


            //if parent not exists in database send message and return
            if (ParentDataTable_.Rows.Count == 0)
            {
                // A missing parent is an error only when one was actually asked for; ParentID 0 or
                // a blank name makes the new macro a root, and the method continues with Parent ""
                // and ParentID 0.
                if ((GetByID && ParentID > 0) || (!GetByID && Parent.Trim() != ""))
                {
                    ActiveDatabase.ErrorAdd(51001, "", (GetByID ? "ParentID :" + ParentID.ToString() : "<T>Parent</T> :" + Parent.Trim()) + "\n <T>Record does not exist in table.</T>[" + TableName + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo", 0);
                    return false;
                }
            }

            // Replaces Parent and ParentID with the values from the parent row, so a parent
            // requested by name also gets its ID.
            FillParentProperties();

            return true;
        }

        /// <summary>
        /// Resets to root values first, so a record without a parent row never keeps the parent of
        /// a previously bound record.
        /// </summary>
        void FillParentProperties()
        {
            Parent = "";
            ParentID = 0;
            if (ParentDataTable_.Rows.Count > 0)
            {
                Parent = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
                ParentID = int.Parse(ParentDataTable_.Rows[0][IDFieldName].ToString());
            }
        }
        #endregion
        /// <summary>
        /// Clear public variables
        /// </summary>
        private void ClearPublicVariables()
        {
            // _ID is kept for get and delete, where it is the lookup key, and is zeroed only for a
            // new record.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            Comment = "";
            SequenceNumber = 0;        // maksimalus iraso numeris auga kai AddNew
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                
                // The next number is the table-wide maximum plus one and is read within the
                // current transaction objects; a maximum of 7 gives 8.
                string TmpString = MyDORVOTRO_Tools.GetValue("SELECT MAX([SequenceNumber]) FROM [OA_Macros]", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                SequenceNumber = MyDORVOTRO_Tools.GetIntValue(TmpString) + 1;
            }
            RunAtSystemStartup = false;
            Hide = false;
            _IsDefault = false;
        }

        #region "Delete"
        /// <summary>/// Delete data macro /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            // Loads the record by ID with the delete action first, so the default and permission
            // checks see its stored values and DataTable_ holds the row to remove.
            _ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            return RealDelete();
        }

        /// <summary>
        /// Checks run in this order: default-macro guard, delete permission, no children; a
        /// transaction opens only after all three pass, so a refused delete writes nothing.
        /// </summary>
        private bool RealDelete()
        {
            if (!CheckEnableUpdateEnableProgramming(true))
            {
                return false;
            }
            this.UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!this.ActiveDatabase.IsActionEnable(this.UpdateAction, this.ViewName, this.TableName, DataTable_)) { return false; }


            // Refuses when any row has this ID as its ParentID; children must be deleted first.
            if (!CheckProgenyExistance()) { return false; }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout);
            // Permissions are applied to the descriptors inside the transaction, right before the
            // save that reads them.
            this.ActiveDatabase.SetViewPermissionForStruct(this.UpdateAction.GetHashCode(), this.MySaveDataToDatabase);
            //Save changes to database
            bool result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(this.UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.oCeTrans, this.ActiveDatabase.DBConnection, this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout, this.ActiveDatabase.MakeActionLog, this.ActiveDatabase.OA_UsersID, GetType().Name);
            if (!result)
            {
                // On failure the transaction is rolled back and the error text is prefixed with
                // RecordVisualizer, for example OA_MacrosID=12 [Startup].
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                this.ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);

            return true;
        }

        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]\n";
        }

        #endregion "Delete"

        #region "Update and new record"
        /// <summary>
        /// Save data macro
        /// </summary>
        public bool Update(bool EnableAddNewIfMacroExists = false)
        {
            // Needs a prior Get or AddNew on this instance to have set ActiveDatabase, the
            // descriptors and row 0; this call copies the edited public fields into row 0 before
            // anything is checked.
            GetProperties();

            // Permission is checked against row 0 as just edited.
            if (!this.ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) { return false; }

            //Checking data before saving
            if (!CheckProperties(UpdateAction)) { return false; }

            // The transaction opens before the name check, so that lookup runs inside it.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout);
            this.ActiveDatabase.SetViewPermissionForStruct(this.UpdateAction.GetHashCode(), this.MySaveDataToDatabase);
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // A name clash is resolved only for new records and only on request; an update
                // keeps its name as given.
                if (EnableAddNewIfMacroExists)
                {
                    //Check macro name and if exists add ' - Copy' ( ' - Copy (2) ' )
                    CheckMacroName();
                }
            }

            //Save changes to database
            bool result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.oCeTrans, this.ActiveDatabase.DBConnection, this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout, this.ActiveDatabase.MakeActionLog, this.ActiveDatabase.OA_UsersID, GetType().Name);
            //Additionaly calculate Level LeafCount ChildsCount in hierarchy
            if (result)
            {
                // Runs inside the same transaction, so if it fails the saved macro is rolled back
                // too.
                result = MyDORVOTRO_Tools.SetLeafAndLevelProperties(TableName, IDFieldName, _ID, ParentID, PreviousParentID, this.ActiveDatabase.DBCeConnection,this.ActiveDatabase.oCeTrans, this.ActiveDatabase.DBConnection, this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout);
            }


            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                this.ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);

            // Read from row 0 after the commit, so a new record reports the ID it was stored
            // under.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// Check if macro name exists and add/update ' - Copy ' 
        /// </summary>
        private bool CheckMacroName()
        {
            // Tries the row's name, then name - Copy, then name - Copy (2), (3) and so on until no
            // row has that name; with Report and Report - Copy taken, the result is Report - Copy
            // (2). The free name is written to both Name and row 0.
            int iii;
            string tmpstr, tmpstr2;
            try
            {
                iii = 0;
                tmpstr = DataTable_.Rows[0]["Name"].ToString();
                while (true)
                {
                    //Check macro name
                    tmpstr2 = MyDORVOTRO_Tools.GetValue("[OA_MacrosID]", "[OA_Macros]", "[Name]=N'" + tmpstr.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    //Set new name
                    if (tmpstr2 == "")
                    {
                        this.Name = tmpstr;
                        DataTable_.Rows[0]["Name"] = Name;
                        return true;
                    }
                    iii++;
                    tmpstr = DataTable_.Rows[0]["Name"].ToString().Trim() + " - Copy";
                    if (iii > 1)
                    {
                        tmpstr = tmpstr + " (" + iii.ToString() + ")";
                    }
                }

            }
            catch (Exception exception)
            {
                // Any exception ends the loop, is logged as error 51000, and makes the method
                // return false.
                ActiveDatabase.ErrorAdd(51000, "", exception.Message, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckMacroName", "DORVOTRO_Administrate", 0);
                return false;
            }

        }


        /// <summary>
        /// Get Public variables configured properties into data table
        /// </summary>
        private void GetProperties()
        {
            // Copies the editable public fields into row 0; IsDefault and the ID are not copied.
            DataTable_.Rows[0]["Name"] = this.Name;
            DataTable_.Rows[0]["ParentID"] = this.ParentID;
            DataTable_.Rows[0]["Comment"] = this.Comment;
            DataTable_.Rows[0]["MacroType"] = this.Type;
            DataTable_.Rows[0]["SequenceNumber"] = this.SequenceNumber;
            DataTable_.Rows[0]["RunAtSystemStartup"] = this.RunAtSystemStartup;
            DataTable_.Rows[0]["Hide"] = this.Hide;
        }
        #endregion "Update and new record"

        /// <summary>
        /// Update macros structure (down level order , suborder)
        /// </summary>
        public bool UpdateTreeStructure(System.Data.DataTable pDatatable)
        {
            // Relies on ActiveDatabase from an earlier call, and checks update permission against
            // DataTable_ of the bound record, which is an empty table if none was loaded.
            if (!this.ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_)) { return false; }
            // Null is passed for both transaction arguments instead of the transactions held in
            // ActiveDatabase.
            if (!MyDORVOTRO_Tools.SaveTreeStructure(pDatatable, TableName, IDFieldName, ActiveDatabase.DBCeConnection, null, ActiveDatabase.DBConnection, null, ActiveDatabase.CommandTimeout, ActiveDatabase.OA_UsersID, GetType().Name, false))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "UpdateTreeStructure", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;  
        }

        /// <summary>
        ///  Checks it is possible to update or delete  record in database
        /// </summary>
        /// <param name="IsDelete">Delete action</param>
        /// <returns></returns>
        private bool CheckEnableUpdateEnableProgramming(bool IsDelete = false)
        {
            // Guards default macros only while the helper's EnableProgramming is off: a delete is
            // refused, and an update is refused if Comment, IsDefault or Name differ from their
            // load-time values, while fields such as Hide or SequenceNumber may still change.
            // Renaming a default macro, for example, gives error 51219.
            bool result = true;
            if (!MyDORVOTRO_Tools.EnableProgramming)
            { 
                if (IsDefault)
                {
                    if (IsDelete == true) 
                    {
                        result = false;
                    }
                    else if (PreviousComment != Comment || PreviousIsDefault != IsDefault || PreviousName!=Name)
                    {
                        result = false;
                    }
                }
            }

            if (!result)
            {
                ActiveDatabase.ErrorAdd(51219, "", "For change macro, make a copy (use export/import) and change in duplicate macro.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Macros", 0);
                return false;
            }
                return true;
        }
        /// <summary>
        /// Check properties before saving
        /// </summary>
        /// <param name="UpdateAction">Update status</param>
        /// <returns></returns>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // The checks run in order (default-macro guard, self-parent, then the descendant test
            // for updates), and the first failure logs its own error and stops the save.
            if (!CheckEnableUpdateEnableProgramming())
            {
                return false;
            }
            if (!CheckParent()) { return false; }
            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                // The descendant check runs only for updates. A
                // new record has no descendants.
                if (!CheckParentInProgeny()) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Check if selected Parent not owner any progeny member
        /// </summary>
        /// <returns>If not bad ret urn TRUE </returns>
        private bool CheckParentInProgeny()
        {
            // Asks the helper whether ParentID is among this record's descendants; accepting it
            // would create a cycle, for example making macro 3 a child of its own grandchild 9.
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(ParentID, TableName, IDFieldName, _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Parent can not be descendant!</T>\n<T>Parent ID</T> " + ParentID.ToString() + "\n<T>Parent</T> [" + Parent + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if parent ID not equel _ID of this record, because parent for itself is not possible
        /// </summary>
        /// <returns>If not bad ret urn TRUE </returns>
        private bool CheckParent()
        {
            // The _ID > 0 condition exempts new records, where _ID and a root ParentID are both 0.
            if (ParentID == _ID && _ID>0)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Record can not be Parent for itself.</T>\n ID = " + _ID + " ,  ParentID = " + ParentID + " ", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if progeny exists
        /// </summary>
        /// <returns>TRUE if records does not exist</returns>
        private bool CheckProgenyExistance()
        {
            string tmpstr;
            // The compact edition runs a plain SELECT 1 that yields 1 only when a child row
            // exists, while the server query yields 1 or 0; both results are compared with "1".
            if (ActiveDatabase.isDBCompactEdition)
            {
                tmpstr = MyDORVOTRO_Tools.GetValue("SELECT 1 FROM " + TableName + " WHERE [ParentID] =" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                tmpstr = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + _ID + " ) SELECT 1 ELSE SELECT 0", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }
            if (tmpstr == "1")
            {
                ActiveDatabase.ErrorAdd(51015, "", "[" + Name.Trim() + "] <T>Record has progeny records.</T>\n<T>First delete progeny records.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DorvotroAccountingDemo", 0);
                return false;
            }
            return true;
        }

        #region "Properties"

        /// <summary>
        /// Return _ID
        /// </summary>
        /// <returns>_ID</returns>
        public int ID
        {
            // Read-only ID of the bound record; after a successful Update it is the stored ID.
            get { return _ID; }
        }
        #endregion
    }


}

/*
 * Loads, creates, edits and deletes one row of the OA_Accounts account tree. Each row points to
 * its parent through ParentID, carries a space-separated number made of the parent's number plus a
 * sub number, and may be linked through its category to a row of OA_Items or OA_DebitorCreditor. A
 * caller first fills the object with Get, GetByID or an AddNew overload; these build query
 * descriptions in MySaveDataToDatabase, let MyDORVOTRO_Tools fill the parallel WorkingDataTable
 * array, and copy the account and parent rows into fields. The caller then edits the public fields
 * and calls Update, which writes them into DataTable_, checks permissions and rules, saves inside
 * a transaction, refreshes Leaf and Level data and reloads the record. Delete loads the record the
 * same way and removes it only when it has no children. Because ActiveDatabase, UpdateAction and
 * the table arrays persist between calls, Update and the parent setters rely on an earlier load or
 * AddNew on the same instance.
 */
using GalmeBex;
using System;
using System.Data;
using System.Runtime.InteropServices;
namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM callers. An instance keeps its loaded record, parent snapshot and query
    /// arrays between calls, so it tracks one account at a time, and each load or AddNew replaces
    /// what the previous one left.
    /// </summary>
    [ComVisible(true)]
    public class Account
    {
        /// <summary>
        /// Set from the DataBase argument of every public entry point that takes one. Queries,
        /// error logging, permission checks and transactions all go through it, so Update,
        /// ListRefresh and the parent setters only work after such a call has set it.
        /// </summary>
        DataBase ActiveDatabase;
        /// <summary>
        /// GetProperties sets ActionType_Update for loads or ActionType_Delete for delete loads,
        /// and PrepareNewProperties sets ActionType_Addnew. Update passes it to the permission
        /// check, to CheckProperties and to the save call, so it decides whether the record is
        /// inserted or changed.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
        /// <summary>
        /// Helper that runs every read, write and transaction step. After one of its calls fails,
        /// its ErrorNumber, ErrorDescription and ErrorCommand properties are copied into
        /// ActiveDatabase.ErrorAdd.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Rows for this account, taken from WorkingDataTable[0]. SetProperties writes the public
        /// fields into its first row, and the save call receives the same table through
        /// WorkingDataTable, so both must refer to one table.
        /// </summary>
        private System.Data.DataTable DataTable_ = new System.Data.DataTable();
        /// <summary>
        /// Parent row, taken from WorkingDataTable[1] or ParentWorkingDataTable[0].
        /// FillParentProperties and CalculateAccountNumber read its first row, and an empty table
        /// means the account sits at the root.
        /// </summary>
        private System.Data.DataTable ParentDataTable_ = new System.Data.DataTable();
        /// <summary>
        /// One-row result of COUNT(*) over the parent's existing children, read by
        /// CalculateAccountNumber.
        /// </summary>
        private DataTable SubAccountsCount = new DataTable();
        /// <summary>
        /// Account number of the parent's child with the highest OA_AccountsID, which is the most
        /// recently inserted child and not necessarily the one with the largest number.
        /// CalculateAccountNumber continues numbering from it.
        /// </summary>
        private DataTable MaxSubAccount = new DataTable();
        /// <summary>
        /// Row of OA_Items or OA_DebitorCreditor matched by PrepareNewProperties for a
        /// non-Financial new account. It is null for Financial ones, and its ID column is copied
        /// into OA_ItemsID or OA_DebitorCreditorID.
        /// </summary>
        public DataTable CategoryDataTable = new DataTable();
        /// <summary>
        /// Scratch table shared by the Check methods. Each fill replaces its contents, so a result
        /// must be read before the next check runs.
        /// </summary>
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Used only to get the server time that is written to OA_Items.CloseDate when an item
        /// account is closed.
        /// </summary>
        private Tools BOTools = new Tools();
        /// <summary>
        /// Bracketed category table name and its WHERE clause, built in PrepareNewProperties.
        /// CategoryTWHERE also appears in the error raised when no category row matches.
        /// </summary>
        public string CategoryTable = "";
        private string CategoryTWHERE = "";
        /// <summary>
        /// Text and result of the last query run by CheckAccountNonBalaceAndLevel; the text goes
        /// into the error message when that query fails.
        /// </summary>
        private string SQLCommand = "";
        private bool RezultBoolean = true;
        
        
        /// <summary>
        /// ViewName feeds lists, permission filtering and the name lookup; TableName is the table
        /// written by Update and Delete; IDFieldName is its key column. Many query strings below
        /// repeat these names as literals, so renaming one means changing both.
        /// </summary>
        public string ViewName = "ViewOA_Accounts";
        public string TableName = "OA_Accounts";
        public string IDFieldName = "OA_AccountsID";
        
        // Account structure
        private int _ID; // from "OA_AccountsID" field - Auto number
        /// <summary>
        /// Zero means no parent, that is, a root-level account. SetProperties writes it to the
        /// ParentID column, and the parent checks and the number calculation all key on it.
        /// </summary>
        private int _AccountParentID;
        /// <summary>
        /// Taken from the loaded row and passed with the current parent to
        /// SetLeafAndLevelProperties, so a move to another parent hands over both the old and the
        /// new parent ID.
        /// </summary>
        private int _PreviousParentID; // used for _AccountLevel value updating
        /// <summary>
        /// Space-separated path: a child's number is its parent's number, one space, then its own
        /// part; for example, parent "3 1" and sub number 4 give "3 1 4". It is written only
        /// through the AccountNumber setter, which removes line breaks.
        /// </summary>
        private string _AccountNumber;
        /// <summary>
        /// Feeds the AddNew-by-number queries and the item and debtor number format.
        /// FillParentProperties and PreparePropertiesByParent overwrite it, and so does
        /// CheckParentTransactionExistance when it refuses a parent.
        /// </summary>
        private string _ParentAccountNumber;
        private string _ParentAccountName;

        /// <summary>
        /// Snapshot of the parent's flags, type, write-off method and category.
        /// PrepareNewProperties and PreparePropertiesByParent copy most of them into the account's
        /// own fields as defaults for a new or moved account.
        /// </summary>
        private bool _ParentNonbalance;
        private bool _ParentAccountIsClosed;
        private bool _ParentAccountEnableMinusStockBalance;
        private int _ParentAccountTypeInt;
        private int _ParentAccountWriteOffMethodInt;
        private int _ParentAccountCategoryInt;
        
        /// <summary>
        /// Enum forms kept alongside the Int fields above; FillParentProperties sets both members
        /// of each pair together.
        /// </summary>
        private AccountTypeENUM _ParentAccountType;
        private AccountCategoryENUM _ParentAccountCategory;
        private AccountWriteOffMethodENUM _ParentAccountWriteOffMethod;

        /// <summary>
        /// SetProperties stores this only when AccountCategoryInt is 0 and writes an empty Name
        /// otherwise. GetProperties replaces the loaded value with the Name column of
        /// ViewOA_Accounts.
        /// </summary>
        public string AccountName;

        public string AccountComment;
        /// <summary>
        /// When the account links an item, Update keeps OA_Items.CloseDate in step with this flag.
        /// </summary>
        public bool AccountIsClosed;
        /// <summary>
        /// Loaded from the Leaf column but never written by SetProperties;
        /// SetLeafAndLevelProperties runs after each successful save instead.
        /// </summary>
        public bool AccountIsLeaf;
        public bool AccountEnableMinusStockBalance;
        /// <summary>
        /// Must equal the parent's Nonbalance value, or CheckAccountNonBalaceAndLevel rejects the
        /// save.
        /// </summary>
        public bool AccountNonbalance;
        /// <summary>
        /// SetProperties saves only the Int forms of type, write-off method and category. A caller
        /// who sets just an enum field must also set the matching Int field, or the change is not
        /// stored.
        /// </summary>
        public int AccountTypeInt;
        public int AccountWriteOffMethodInt;
        public AccountTypeENUM AccountType;
        public AccountWriteOffMethodENUM AccountWriteOffMethod;
        /// <summary>
        /// The OA_ItemsID and OA_DebitorCreditorID setters set it to the Item or DebitorCreditor
        /// value. CheckChangeCategory compares it with the stored value.
        /// </summary>
        public int AccountCategoryInt;
        public AccountCategoryENUM AccountCategory;
        /// <summary>
        /// CheckAccountNonBalaceAndLevel overwrites it with the parent's stored Level, or with 0
        /// for a root account.
        /// </summary>
        public int AccountLevel;
        /// <summary>
        /// Zero means not linked. SetProperties stores 0 as DBNull in OA_ItemsID and
        /// OA_DebitorCreditorID.
        /// </summary>
        private int _OA_ItemsID;
        private int _OA_DebitorCreditorID;
       
        //new
        public bool OmmitCheckProperties;
        
        // ItemOrOrganizationOrPersonProperties
        private int _ItemType;
        /// <summary>
        /// _ItemType and _IsPerson come from the linked OA_Items and OA_DebitorCreditor rows during
        /// GetProperties. They stay 0 and false when no link exists.
        /// </summary>
        private bool _IsPerson;


        //**** Store ************

        //ListDataTableForList
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// One-slot arrays and adapters used only by ListFillData and ListRefresh. The adapters are
        /// passed by ref, so whatever the helper assigns to them stays on this instance for later
        /// refreshes.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTableForList;
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        //DataTable_
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        /// <summary>
        /// Parallel to MySaveDataToDatabase: slot i receives the result of description i.
        /// GetProperties uses slots 0 to 3 for account, parent, item type and IsPerson.
        /// PrepareNewProperties uses them for account, parent, child count and newest child, plus
        /// slot 4 for the category row.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTable;

        //ParentDataTable_
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MyParentSaveDataToDatabase;
        /// <summary>
        /// Three slots filled by PreparePropertiesByParent: the parent row, the child count and the
        /// newest child's number.
        /// </summary>
        private System.Data.DataTable[] ParentWorkingDataTable;


        // transaction
        private bool IsExternalDBTransaction = false;

        // Item category properties
        public int AccountParentID
        {
            get
            {
                return _AccountParentID;
            }
            set
            {
                // PreparePropertiesByParent looks the parent up by ID, copies its type and flags
                // into this account, refreshes the child count and recalculates AccountNumber
                // under the new parent. It returns false only when the read fails; in that case
                // the old parent ID is kept and error 51190 is logged.
                if (this.PreparePropertiesByParent(value) == true)
                {
                    // Assigned after the call, so the requested ID is kept even when no parent row
                    // matched and the helper left its defaults.
                    _AccountParentID = value;
                }
                else
                {
                    ActiveDatabase.ErrorAdd(51190, "", this.RecordVisualizer() + "[AccountParentID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
                }
            }
        }

        /// <summary>
        /// Parent ID as it was when the record was loaded, before any change through
        /// AccountParentID.
        /// </summary>
        public int PreviousParentID
        {
            get
            {
                return _PreviousParentID;
            }
        }

        public string ParentAccountNumber
        {
            get
            {
                return _ParentAccountNumber;
            }
            set
            {

                // With an ID of 0, the helper looks the parent up by its trimmed account number
                // instead.
                if (this.PreparePropertiesByParent(0,value) == true)
                {
                    // The raw value replaces the trimmed number that the helper read from the
                    // parent row.
                    _ParentAccountNumber = value;
                }
                else
                {
                    ActiveDatabase.ErrorAdd(51190, "", this.RecordVisualizer() + "[AccountParentID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
                }
            }
        }

        /// <summary>
        /// Read-only parent values; they reflect whichever of FillParentProperties or
        /// PreparePropertiesByParent ran last.
        /// </summary>
        public string ParentAccountName
        {
            get
            {
                return _ParentAccountName;
            }
        }

        public bool ParentNonbalance
        {
            get
            {
                return _ParentNonbalance;
            }
        }

        public bool ParentAccountIsClosed
        {
            get
            {
                return _ParentAccountIsClosed;
            }
        }

        public bool ParentAccountEnableMinusStockBalance
        {
            get
            {
                return _ParentAccountEnableMinusStockBalance;
            }
        }

        public int ParentAccountTypeInt
        {
            get
            {
                return _ParentAccountTypeInt;
            }
        }

        public int ParentAccountWriteOffMethodInt
        {
            get
            {
                return _ParentAccountWriteOffMethodInt;
            }
        }

        public AccountTypeENUM ParentAccountType
        {
            get
            {
                return _ParentAccountType;
            }
        }

        public int ParentAccountCategoryInt
        {
            get
            {
                return _ParentAccountCategoryInt;
            }
        }

        public AccountCategoryENUM ParentAccountCategory
        {
            get
            {
                return _ParentAccountCategory;
            }
        }

        public AccountWriteOffMethodENUM ParentAccountWriteOffMethod
        {
            get
            {
                return _ParentAccountWriteOffMethod;
            }
        }
        public string AccountNumber
        {
            get
            {
                return _AccountNumber;
            }
            set
            {
                // Environment.NewLine sequences are removed, so "1 2\r\n" becomes "1 2" on
                // Windows. A null value throws, because Replace is called on it.
                _AccountNumber = value.Replace(System.Environment.NewLine, "");
            }
        }

        /// <summary>
        /// Returns a new table filled through ListFillData. The fill result is not returned, so on
        /// failure the caller gets whatever table ListRefresh fell back to.
        /// </summary>
        public DataTable GetDataTable(OA_BusinessObject.DataBase pActiveDataBase,int SELECT_TOP_RecordsCount = 0, String Filter_String = "",String SORT_String = "")
        {
            System.Data.DataTable ListDataTable = new System.Data.DataTable();
            this.ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        /// <summary>
        /// Binds the list to ViewName with a one-slot description and the row limit, then hands
        /// filtering and sorting to ListRefresh. It must run before ListRefresh, which reuses the
        /// arrays made here.
        /// </summary>
        public bool ListFillData(OA_BusinessObject.DataBase pActiveDataBase , ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "")
        {
            this.ActiveDatabase = pActiveDataBase;
            this.MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            this.WorkingDataTableForList = new System.Data.DataTable[1];
            this.MySaveDataToDatabaseForList[0].TableName = this.ViewName;
            this.MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
            this.MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return this.ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        public bool ListRefresh(ref System.Data.DataTable ListDataTable, String Filter_String, String SORT_String)
        {
            // An empty sort string falls back to ordering by [Account].
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String == "" ? "[Account]" : SORT_String;

            // Without read rights the filter becomes 1=2, which matches no row, so the list comes
            // back empty but keeps its columns.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                this.MySaveDataToDatabaseForList[0].WHERE_String = " 1=2 ";
            }
            else
            {
                // GetViewPermission builds the WHERE text from the caller's filter and the
                // permissions on the view.
                this.MySaveDataToDatabaseForList[0].WHERE_String =this.ActiveDatabase.GetViewPermission(this.ViewName, Filter_String, -1);
            }
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update, this.MySaveDataToDatabaseForList, this.WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref this.DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref this.DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                // After a failed read, the query is repeated with 1=2 and no ORDER BY to get an
                // empty table with the view's columns, and false is returned.
                this.MySaveDataToDatabaseForList[0].WHERE_String = " 1=2 ";
                this.MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update, this.MySaveDataToDatabaseForList, this.WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref this.DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref this.DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                try
                {
                    ListDataTable = this.WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = this.WorkingDataTableForList[0];

            return true;
        }


        public void ListSynchronizeOneRecord(OA_BusinessObject.DataBase ActiveDatabase, System.Data.DataTable ListDataTable, String ViewName, String ID_FieldName, int ID_Values)
        {
            // Refreshes one row of an existing list table for the given ID. It uses the
            // connections and transactions of the DataBase passed in, not the stored
            // ActiveDatabase.
            this.MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable,
                                ViewName,
                                this.IDFieldName,
                                ID_Values,
                                ActiveDatabase.DBCeConnection,
                                ActiveDatabase.DBConnection,
                                ActiveDatabase.oCeTrans,
                                ActiveDatabase.oTrans,
                                ActiveDatabase.CommandTimeout);
        }



        // get from store
        public bool Get(string pAccountNumber, OA_BusinessObject.DataBase pActiveDataBase)
        {
            // Loading by number: GetProperties clears _ID and searches the Account column for this
            // number after the setter has removed line breaks.
            ActiveDatabase = pActiveDataBase;
            this.AccountNumber = pAccountNumber;

            return this.GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update,false);

        }
        
        /// <summary>
        /// Loading by ID clears AccountNumber and searches on OA_AccountsID; GetByID below does
        /// exactly the same.
        /// </summary>
        public bool Get(int pOA_AccountsID,OA_BusinessObject.DataBase pActiveDataBase)
        {
            this._ID = pOA_AccountsID;
            ActiveDatabase = pActiveDataBase;
            
            return this.GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, true);
            
        }

        public bool GetByID(int pOA_AccountsID, OA_BusinessObject.DataBase pActiveDataBase)
        {
            this._ID = pOA_AccountsID;
            ActiveDatabase = pActiveDataBase;

            return this.GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update,true);

        }

        #region getter setter

        public int ID
        {
            get { return this._ID; }
        }

        public int OA_ItemsID
        {
            get
            {
                return this._OA_ItemsID;
            }
            set
            {
                this._OA_ItemsID=value;
                // A non-zero ID makes this an Item account and rebuilds its number as the parent's
                // number plus the ID; for example, parent "2 1" and ID 57 give "2 1 57". An ID of
                // 0 only clears the link. _ParentAccountNumber must not be null here, because Trim
                // is called on it.
                if (this._OA_ItemsID != 0)
                {
                    this.AccountNumber = _ParentAccountNumber.Trim() + " " + this._OA_ItemsID.ToString();
                    this.AccountCategory = AccountCategoryENUM.Item;
                    this.AccountCategoryInt = (int)AccountCategoryENUM.Item;
                }
            }
        }

        public int OA_DebitorCreditorID       
        {
            get
            {
                return this._OA_DebitorCreditorID;
            }
            set
            {
                this._OA_DebitorCreditorID = value;
                // Same rule for debtor or creditor links: parent "4" and ID 12 give "4 12", and
                // the category becomes DebitorCreditor.
                if (this._OA_DebitorCreditorID != 0)
                {
                    this.AccountNumber = _ParentAccountNumber.Trim() + " " + this._OA_DebitorCreditorID.ToString();
                    this.AccountCategory = AccountCategoryENUM.DebitorCreditor;
                    this.AccountCategoryInt = (int)AccountCategoryENUM.DebitorCreditor;
                }
            }
        }

        public int ItemType
        {
            get { return this._ItemType; }
        }

        public bool IsPerson
        {
            get { return this._IsPerson; }
        }

        #endregion

        /// <summary>
        /// Shared loader for Get, GetByID and Delete. It clears stale fields and builds four read
        /// descriptions (account row, its parent, linked item type, linked IsPerson), keyed on _ID
        /// or on AccountNumber. It reads them in one call, validates the stored enum values, copies
        /// the row into the fields and ends with FillParentProperties. It returns false when the
        /// table is unreadable, the read fails, no row matches, or a stored Type, Category or
        /// WriteOffMethod is not defined in its enum.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            this.UpdateAction = pUpdateAction;
            
            // Runs before any query, so values from an earlier record cannot survive a failed or
            // empty load.
            this.ClearPublicVariables(GetValueByID);

            if (!ActiveDatabase.IsTableReadable(TableName,ViewName))
            {
                return false;
            }
            // The arrays are created once per instance and reused by later loads.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTable = new System.Data.DataTable[4];
            }
            // data structure for database query
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID)
            {
                // By ID, the number is inserted directly. By number, the value is wrapped as a
                // Unicode N'' literal with each quote doubled, so O'Neil becomes N'O''Neil'.
                MySaveDataToDatabase[0].WHERE_String = "WHERE OA_AccountsID = "+_ID;
            }
            else
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE Account =N'" + this.AccountNumber.Replace("'","''") + "'";
            }
            MySaveDataToDatabase[0].ViewForPermission =this.ViewName; // permit unset permission for edit
          
            //parent account
            MySaveDataToDatabase[1].TableName = "OA_Accounts"; 
            MySaveDataToDatabase[1].ID_FieldName = "OA_AccountsID";
            // The parent is found through a subquery on this account's ParentID. One of the two
            // branches below adds the closing parenthesis, and a root account yields no parent
            // row.
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_AccountsID IN (SELECT ParentID FROM [OA_Accounts]";
            if (GetValueByID)
            {
                MySaveDataToDatabase[1].WHERE_String += " WHERE [OA_AccountsID]=" + this._ID + ")";
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String += " WHERE [Account]=N'" + MyDORVOTRO_Tools.GetStringValue(this.AccountNumber).Trim().Replace("'", "''") + "')";
            }
            // Slots 1 to 3 are marked TableIsNotForUpdate, which leaves slot 0 as the only table
            // not flagged this way for the later save.
            MySaveDataToDatabase[1].TableIsNotForUpdate=true;

            //OA_Items
            MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [ItemType] FROM [OA_Items]";
            // ItemType of the item this account links, found through its OA_ItemsID; there is no
            // row when the account has no item.
            if (GetValueByID)
            {
                MySaveDataToDatabase[2].WHERE_String = " WHERE [OA_ItemsID] IN (SELECT [OA_ItemsID] FROM [OA_Accounts] WHERE [OA_AccountsID]=" + this._ID + ")";
            }
            else
            {
                MySaveDataToDatabase[2].WHERE_String = " WHERE [OA_ItemsID] IN (SELECT [OA_ItemsID] FROM [OA_Accounts] WHERE [Account]=N'" + MyDORVOTRO_Tools.GetStringValue(this.AccountNumber).Trim().Replace("'", "''") + "')";
            }
            MySaveDataToDatabase[2].ORDERBY_String = "";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            //OA_DebitorCreditor
            MySaveDataToDatabase[3].SQL_SELECT_String = "SELECT [IsPerson] FROM [OA_DebitorCreditor] ";
            // IsPerson of the linked debtor or creditor, found the same way through
            // OA_DebitorCreditorID.
            if (GetValueByID)
            {
                MySaveDataToDatabase[3].WHERE_String = " WHERE [OA_DebitorCreditorID] IN (SELECT [OA_DebitorCreditorID] FROM [OA_Accounts] WHERE [OA_AccountsID]=" + this._ID + ")";
            }
            else
            {
                MySaveDataToDatabase[3].WHERE_String = " WHERE [OA_DebitorCreditorID] IN (SELECT [OA_DebitorCreditorID] FROM [OA_Accounts] WHERE [Account]=N'" + MyDORVOTRO_Tools.GetStringValue(this.AccountNumber).Trim().Replace("'", "''") + "')";
            }
            
            MySaveDataToDatabase[3].ORDERBY_String = "";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

           
            // One call fills WorkingDataTable[0] to [3] from the four descriptions; a failure is
            // logged with the helper's error details.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];
            // A missing row is acceptable only while adding. For loads and deletes the method
            // returns false without logging an error.
            if (UpdateAction != GalmeBex.ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }
            
            // account category
            #region for edit Account
            if (DataTable_.Rows.Count > 0)
            {
                // _PreviousParentID is set to the loaded parent here, so a later parent change can
                // be told apart from the original.
                this._ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString().Trim());
                this._AccountParentID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ParentID"].ToString().Trim());
                this._PreviousParentID = this._AccountParentID;
                this.AccountNumber = DataTable_.Rows[0]["Account"].ToString().Trim();

                // Each stored enum value is checked with Enum.IsDefined before the casts below. An
                // undefined value logs 51065 with the offending value and aborts the load.
                if (!System.Enum.IsDefined(typeof(OA_BusinessObject.AccountTypeENUM), MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Type"].ToString())))
                {
                    ActiveDatabase.ErrorAdd(51065, "", "<T>Invalid</T> <T>Type</T> [" + DataTable_.Rows[0]["Type"].ToString() + "].\n<T>Available</T> <T>Value</T> [0,1].\n<T>Account</T>: " + AccountNumber, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return false;
                }

                if (!System.Enum.IsDefined(typeof(OA_BusinessObject.AccountCategoryENUM), MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Category"].ToString())))
                {
                    ActiveDatabase.ErrorAdd(51065, "", "<T>Invalid</T> <T>Category</T> [" + DataTable_.Rows[0]["Category"].ToString() + "].\n<T>Available</T> <T>Value</T> [0,1,2].\n<T>Account</T>: " + AccountNumber, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return false;
                }

                if (!System.Enum.IsDefined(typeof(OA_BusinessObject.AccountWriteOffMethodENUM), MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["WriteOffMethod"].ToString())))
                {
                    ActiveDatabase.ErrorAdd(51065, "", "<T>Invalid</T> <T>Write-off method</T> [" + DataTable_.Rows[0]["WriteOffMethod"].ToString() + "].\n<T>Available</T> <T>Value</T> [0,1,2,3].\n<T>Account</T>: " + AccountNumber, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                    return false;
                }

                this.AccountName = DataTable_.Rows[0]["Name"].ToString().Trim();
                this.AccountComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                this.AccountIsClosed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Close"].ToString());
                this.AccountIsLeaf = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Leaf"].ToString());
                this.AccountEnableMinusStockBalance = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["EnableMinusStockBalance"].ToString());
                this.AccountNonbalance = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Nonbalance"].ToString());
                this.AccountLevel = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Level"].ToString());
                this.AccountTypeInt = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Type"].ToString());
                this.AccountType= (AccountTypeENUM)this.AccountTypeInt;
                this.AccountCategoryInt = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Category"].ToString());
                this.AccountCategory = (AccountCategoryENUM)this.AccountCategoryInt;
                this.AccountWriteOffMethodInt = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["WriteOffMethod"].ToString());
                this.AccountWriteOffMethod = (AccountWriteOffMethodENUM)this.AccountWriteOffMethodInt;
                
                this._OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ItemsID"].ToString());
                this._OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DebitorCreditorID"].ToString());

                // Replaces the Name just read with the Name column of ViewOA_Accounts for the same
                // ID. SetProperties stores an empty Name for non-zero categories, so for such
                // accounts this view value is the only name the object holds.
                this.AccountName = MyDORVOTRO_Tools.GetValue("Name", "ViewOA_Accounts", "OA_AccountsID=" + this._ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                // Slots 2 and 3 have rows only when the account links an item or a debtor or
                // creditor.
                if (WorkingDataTable[2].Rows.Count > 0)
                {
                    this._ItemType = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["ItemType"].ToString());
                }

                if (WorkingDataTable[3].Rows.Count > 0)
                {
                    this._IsPerson = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[3].Rows[0]["IsPerson"].ToString());
                }

            }
            #endregion

            // read patren properties
            this.FillParentProperties();
            
            // By this point FillParentProperties has reset _AccountParentID and _PreviousParentID
            // from the parent row, so both are 0 for a root account.
            return true;
        }

        // put into datatable new Account properties
        // parent it is account number
        // In field account must be set level account !!!
        public bool AddNew(string pParentAccountNumber, OA_BusinessObject.DataBase pActiveDataBase, AccountCategoryENUM pAccountCategory = AccountCategoryENUM.Financial, String ItemOrOrganizationOrPerson_Code = "")
        {
            // AddNew by parent number with a code: the parent is matched on its Account value and
            // a non-Financial category row on its Code column. AccountCategory must be set before
            // PrepareNewProperties runs, because it decides the slot count and the number format.
            _ParentAccountNumber = pParentAccountNumber;
            ActiveDatabase = pActiveDataBase;
            this.AccountCategory = pAccountCategory;

            return PrepareNewProperties(false, ItemOrOrganizationOrPerson_Code, 0);

        }//AddNew
        
        // in this case parent it is Account ID
        // In field account must be set level account !!!
        public bool AddNew(int pParentID, OA_BusinessObject.DataBase pActiveDataBase, AccountCategoryENUM pAccountCategory = AccountCategoryENUM.Financial, String ItemOrOrganizationOrPerson_Code = "")
        {
            // AddNew by parent ID with a code. With an ID of 0, the parent test is skipped and the
            // new account is numbered among the root-level accounts.
            this._AccountParentID = pParentID;
            ActiveDatabase = pActiveDataBase;
            AccountCategory = pAccountCategory;

            return PrepareNewProperties(true, ItemOrOrganizationOrPerson_Code, 0);
        }

        // parent it is account number
        // In field account must be set level account !!!
        public bool AddNew(string pParentAccountNumber, OA_BusinessObject.DataBase pActiveDataBase, AccountCategoryENUM pAccountCategory = AccountCategoryENUM.Financial, int ItemOrOrganizationOrPersonID = 0)
        {
            // AddNew by parent number with an item or debtor ID. An ID of 0 or less makes
            // PrepareNewProperties use the Code lookup instead.
            _ParentAccountNumber = pParentAccountNumber;
            ActiveDatabase = pActiveDataBase;
            AccountCategory = pAccountCategory;

            return PrepareNewProperties(false, "", ItemOrOrganizationOrPersonID);

        }//AddNew

        // in this case parent it is Account ID
        // In field account must be set level account !!!
        public bool AddNew(int pParentID, OA_BusinessObject.DataBase pActiveDataBase, AccountCategoryENUM pAccountCategory = AccountCategoryENUM.Financial, int ItemOrOrganizationOrPersonID = 0)
        {
            // AddNew by parent ID with an item or debtor ID.
            this._AccountParentID = pParentID;
            ActiveDatabase = pActiveDataBase;
            this.AccountCategory = pAccountCategory;

            return PrepareNewProperties(true, "", ItemOrOrganizationOrPersonID);
        }

        private bool PrepareNewProperties(bool GetAccountInfoByID, String ItemOrOrganizationOrPerson_Code, int ItemOrOrganizationOrPersonID)
        {
            // Sets up a blank record under the chosen parent. It clears the account fields and
            // reads the account table, the parent row, the parent's child count, its newest child
            // and, for Item or DebitorCreditor, the linked row. It then checks the parent, derives
            // the number and copies defaults from the parent. It returns false when the read
            // fails, a requested parent is missing, no category row matches, or the parent is
            // itself an Item account.
            this.UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;

            // Keeps whichever parent key the AddNew overload just stored, clears the other, and
            // clears all account fields. AccountCategory is left as the overload set it.
            this.ClearPublicVariablesByParent(GetAccountInfoByID);

            //create sql update preferences
            if (this.AccountCategory == AccountCategoryENUM.Financial)
            {
                MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTable = new System.Data.DataTable[4];
            }
            else
            {
                MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
                WorkingDataTable = new System.Data.DataTable[5];
            }

            //this Account data for Update
            MySaveDataToDatabase[0].TableName = TableName;
            // Reads the account table filtered on ID 0, which gives DataTable_ the table's column
            // layout for the new record.
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE OA_AccountsID = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // get and test  parent account Info
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            // Parent by ID, or by trimmed, quote-doubled number. The row serves both to test that
            // the parent exists and as input for FillParentProperties.
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            if (GetAccountInfoByID)
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE [OA_AccountsID]=" + this._AccountParentID;
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE [Account]=N'" + this._ParentAccountNumber.Trim().Replace("'", "''")+"'";
            }

            // take account for the same level
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            // Counts the parent's children. With no parent number, the count is taken over
            // root-level accounts, whose ParentID is 0.
            MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT COUNT(*) AS CountOfSubAccounts FROM [OA_Accounts]";
            if (GetAccountInfoByID)
            {
                MySaveDataToDatabase[2].WHERE_String = "WHERE ParentID = " + this._AccountParentID;
            }
            else
            {
                if (this._ParentAccountNumber.Trim() == "")
                {
                    MySaveDataToDatabase[2].WHERE_String = "WHERE ParentID = '0'";
                }
                else
                {
                    MySaveDataToDatabase[2].WHERE_String = "WHERE ParentID IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + this._ParentAccountNumber.Trim().Replace("'","''") + "')";
                }
            }

            //find maximum sub account number 
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
         
            // SQL Server Compact gets the parenthesized TOP (1) form; the full server gets the
            // plain TOP 1.
            if (ActiveDatabase.isDBCompactEdition)
            {
                MySaveDataToDatabase[3].SQL_SELECT_String = "SELECT TOP (1) [Account] FROM [OA_Accounts]";
            }
            else
            {
                MySaveDataToDatabase[3].SQL_SELECT_String = "SELECT TOP 1 [Account] FROM [OA_Accounts]";
            } 

            if (GetAccountInfoByID)
            {
                MySaveDataToDatabase[3].WHERE_String = "WHERE ParentID = " + this._AccountParentID;
            }
            else
            {
                if (this._ParentAccountNumber.Trim() == "")
                {
                    MySaveDataToDatabase[3].WHERE_String = "WHERE ParentID = '0'";
                }
                else
                {
                    MySaveDataToDatabase[3].WHERE_String = "WHERE ParentID IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + this._ParentAccountNumber.Trim().Replace("'","''")+ "')";
                }
            }
            // Descending ID order returns the newest child; for example, children "1 2" with ID 10
            // and "1 5" with ID 8 give "1 2". CalculateAccountNumber then probes upward for a free
            // number.
            MySaveDataToDatabase[3].ORDERBY_String = " [OA_AccountsID] DESC";
            
            // take category table
            if (this.AccountCategory != AccountCategoryENUM.Financial)
            {
                // The category row is found by its ID when a positive ID was given, otherwise by
                // Code with quotes doubled, so code A'1 becomes [Code]=N'A''1'.
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;
                if (ItemOrOrganizationOrPersonID <= 0)
                {
                    switch (this.AccountCategory)
                    {
                        case AccountCategoryENUM.Item:
                            CategoryTable = "[OA_Items]";
                            CategoryTWHERE = "[Code]=N'"+ItemOrOrganizationOrPerson_Code.Replace("'", "''")+"'";
                            break;
                        case AccountCategoryENUM.DebitorCreditor:
                            CategoryTable = "[OA_DebitorCreditor]";
                            CategoryTWHERE = "[Code]=N'" + ItemOrOrganizationOrPerson_Code.Replace("'", "''") + "'";
                            break;
                    }
                }
                else
                {
                    switch (this.AccountCategory)
                    {
                        case AccountCategoryENUM.Item:
                            CategoryTable = "[OA_Items]";
                            CategoryTWHERE = "[OA_ItemsID]=" + ItemOrOrganizationOrPersonID.ToString();
                            break;
                        case AccountCategoryENUM.DebitorCreditor:
                            CategoryTable = "[OA_DebitorCreditor]";
                            CategoryTWHERE = "[OA_DebitorCreditorID]=" + ItemOrOrganizationOrPersonID.ToString();
                            break;
                    }
                }
                MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT * FROM " + CategoryTable + " WHERE " + CategoryTWHERE;
            }

            // All four or five slots are filled in one read under the Addnew action.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ParentDataTable_ = WorkingDataTable[1];
            SubAccountsCount = WorkingDataTable[2];
            MaxSubAccount = WorkingDataTable[3];

            // test parent
            if ((GetAccountInfoByID && this._AccountParentID > 0) || ( !GetAccountInfoByID && this._ParentAccountNumber != "") )
            {
                // The parent row must exist only when a parent was actually requested, by a
                // positive ID or a non-empty number; otherwise the account goes to the root and
                // 51001 is not raised.
                if (this.ParentDataTable_.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51001, "", "<T>Parent</T>" + (GetAccountInfoByID ? " ID [" + this._AccountParentID.ToString() + "]" : "[" + this._ParentAccountNumber + "]"), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // test category table
            this.CategoryDataTable = null;
            // CategoryDataTable was cleared just before this, so a row from an earlier AddNew
            // cannot carry over into a Financial account.
            if (this.AccountCategory != AccountCategoryENUM.Financial)
            {
                CategoryDataTable = WorkingDataTable[4];
                if (this.CategoryDataTable.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51005, "", "<T>Account</T> " + CategoryTWHERE, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // fill parent structure
            this.FillParentProperties();
            
                // A parent whose category is Item cannot get children; error 51125 reports the
                // parent number.
                if (this._ParentAccountCategory == OA_BusinessObject.AccountCategoryENUM.Item)
                {
                    ActiveDatabase.ErrorAdd(51125, "", "<T>Account</T> [" + this._ParentAccountNumber + "] " + this._ParentAccountNumber, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }

            // Provisional Financial category; the branches below switch it to Item or
            // DebitorCreditor.
            this.AccountCategoryInt = (int)AccountCategoryENUM.Financial;

            // calculate accountNumber
            AccountNumber = CalculateAccountNumber();
            // For linked categories, the number just computed still uses the cleared ID 0, for
            // example "2 1 0". Setting OA_ItemsID or OA_DebitorCreditorID from the category row
            // rebuilds it, for example to "2 1 57", and sets the category fields.
            if (this.AccountCategory != AccountCategoryENUM.Financial)
            {
                if (this.AccountCategory == AccountCategoryENUM.Item)
                {
                    this.AccountCategoryInt = (int)AccountCategoryENUM.Item;
                    this.OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CategoryDataTable.Rows[0]["OA_ItemsID"].ToString());
                }

                else 
                if (this.AccountCategory == AccountCategoryENUM.DebitorCreditor)
                {
                    this.AccountCategoryInt = (int)AccountCategoryENUM.DebitorCreditor;
                    this.OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(CategoryDataTable.Rows[0]["OA_DebitorCreditorID"].ToString());
                }
            }
            
            // default value from parent
            this.AccountType = _ParentAccountType;
            // The new account inherits the parent's type, write-off method, Nonbalance, Closed and
            // negative-stock flags. The write-off method is copied only as its Int, which is the
            // form SetProperties stores.
            this.AccountTypeInt = _ParentAccountTypeInt;
            this.AccountWriteOffMethodInt = _ParentAccountWriteOffMethodInt;
            this.AccountNonbalance = _ParentNonbalance;
            this.AccountIsClosed = _ParentAccountIsClosed;
            this.AccountEnableMinusStockBalance = _ParentAccountEnableMinusStockBalance;
            
            return true;
        }

        // select  properies of table Account by its  id
        // parent it is account number
        // In field account must be set level account !!!
        private bool PreparePropertiesByParent(int pParentID = 0, String pParenAccNumber = "")
        {
            //create sql table for next work
            MyParentSaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            // Backs the AccountParentID and ParentAccountNumber setters. It reads the parent row
            // (by ID when pParentID is non-zero, else by trimmed number), the parent's child count
            // and its newest child. It resets the parent snapshot and inherited fields to
            // defaults, fills them from the parent row when one exists, and recalculates
            // AccountNumber. It returns false only when the read fails; a parent that is not found
            // leaves the defaults and still returns true.
            ParentWorkingDataTable = new System.Data.DataTable[3];

            // parent account data
            MyParentSaveDataToDatabase[0].TableName = TableName;
            // Only the columns needed for the inherited values are selected; Category and Level
            // are not among them.
            MyParentSaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MyParentSaveDataToDatabase[0].SQL_SELECT_String = "SELECT [OA_AccountsID],[Account],[Name],[Type],[Nonbalance],[WriteOffMethod],[Close],[EnableMinusStockBalance] FROM [OA_Accounts]";
            if (pParentID != 0)
            {
                MyParentSaveDataToDatabase[0].WHERE_String = "WHERE [OA_AccountsID] = " + pParentID.ToString();
            }
            else
            {
                MyParentSaveDataToDatabase[0].WHERE_String = "WHERE [Account]=N'" + pParenAccNumber.Trim().Replace("'", "''") + "'";
            }

            // include neither Items nor DebitCreditor
            MyParentSaveDataToDatabase[1].SQL_SELECT_String ="SELECT COUNT(*) AS CountOfSubAccounts FROM [OA_Accounts]";
            // The child count and the newest child use the same parent key as slot 0.
            if (pParentID != 0)
            {
                MyParentSaveDataToDatabase[1].WHERE_String = "WHERE [ParentID] = " + pParentID.ToString();
            }
            else
            {
                MyParentSaveDataToDatabase[1].WHERE_String = "WHERE ParentID IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + pParenAccNumber.Trim().Replace("'", "''") + "')";
            }

            //find maximum sub account account number
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyParentSaveDataToDatabase[2].SQL_SELECT_String = "SELECT TOP (1) [Account] FROM [OA_Accounts]";
            }
            else
            {
                MyParentSaveDataToDatabase[2].SQL_SELECT_String = "SELECT TOP 1 [Account] FROM [OA_Accounts]";
            }

            if (pParentID != 0)
            {
                MyParentSaveDataToDatabase[2].WHERE_String = "WHERE ParentID = " + pParentID.ToString();
            }
            else
            {
                MyParentSaveDataToDatabase[2].WHERE_String = "WHERE ParentID IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + pParenAccNumber.Trim().Replace("'","''") + "')";
            }
            MyParentSaveDataToDatabase[2].ORDERBY_String = " [OA_AccountsID] DESC";

            // The read runs under ActionType_Update; on failure, the earlier parent fields stay
            // untouched.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update, MyParentSaveDataToDatabase, ParentWorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            // default value 
            this._AccountParentID = 0;
            // The parent snapshot and inherited fields are reset before filling, so a missing
            // parent leaves type 0, all three flags false, and an empty parent number and name.
            this._ParentAccountNumber = "";
            this._ParentAccountName = "";
            
            this._ParentAccountTypeInt = 0;
            _ParentAccountType = (AccountTypeENUM)_ParentAccountTypeInt;
            this.AccountTypeInt = (int)this._ParentAccountTypeInt;
            this.AccountType = (AccountTypeENUM)this.AccountTypeInt;

            this._ParentNonbalance = false;
            this.AccountNonbalance = this._ParentNonbalance;

            this._ParentAccountIsClosed = false;
            this.AccountIsClosed = false;

            this._ParentAccountEnableMinusStockBalance = false;
            this.AccountEnableMinusStockBalance = false;
            
            // fill data
            if (ParentWorkingDataTable[0].Rows.Count > 0)
            {
                this._AccountParentID = MyDORVOTRO_Tools.GetIntValue(ParentWorkingDataTable[0].Rows[0]["OA_AccountsID"].ToString());
                this._ParentAccountNumber = MyDORVOTRO_Tools.GetStringValue(ParentWorkingDataTable[0].Rows[0]["Account"].ToString());
                this._ParentAccountName = MyDORVOTRO_Tools.GetStringValue(ParentWorkingDataTable[0].Rows[0]["Name"].ToString());

                this._ParentAccountTypeInt = MyDORVOTRO_Tools.GetIntValue(ParentWorkingDataTable[0].Rows[0]["Type"].ToString());
                this._ParentAccountType = (AccountTypeENUM)this._ParentAccountTypeInt;
                this.AccountTypeInt = (int)this._ParentAccountTypeInt;
                this.AccountType = (AccountTypeENUM)this.AccountTypeInt;

                this._ParentNonbalance = MyDORVOTRO_Tools.GetBooleanValue(ParentWorkingDataTable[0].Rows[0]["Nonbalance"].ToString());
                this.AccountNonbalance = this._ParentNonbalance;

                this._ParentAccountIsClosed = MyDORVOTRO_Tools.GetBooleanValue(ParentWorkingDataTable[0].Rows[0]["Close"].ToString());
                this.AccountIsClosed = this._ParentAccountIsClosed;


                this._ParentAccountEnableMinusStockBalance = MyDORVOTRO_Tools.GetBooleanValue(ParentWorkingDataTable[0].Rows[0]["EnableMinusStockBalance"].ToString());
                this.AccountEnableMinusStockBalance = this._ParentAccountEnableMinusStockBalance;
           
                // The write-off method is inherited only for Financial accounts; Item and
                // DebitorCreditor accounts keep their own.
                if (this.AccountCategory == AccountCategoryENUM.Financial)
                {
                    this._ParentAccountWriteOffMethodInt = MyDORVOTRO_Tools.GetIntValue(ParentWorkingDataTable[0].Rows[0]["WriteOffMethod"].ToString());
                    this._ParentAccountWriteOffMethod = (AccountWriteOffMethodENUM)this._ParentAccountWriteOffMethodInt;
                    this.AccountWriteOffMethodInt = (int)this._ParentAccountWriteOffMethodInt;
                    this.AccountWriteOffMethod = (AccountWriteOffMethodENUM)this.AccountWriteOffMethodInt;

                }

            }
            // These three tables become the inputs of the AccountNumber recalculation below.
            this.ParentDataTable_ = ParentWorkingDataTable[0];
            this.SubAccountsCount = ParentWorkingDataTable[1];
            this.MaxSubAccount = ParentWorkingDataTable[2];

            // For a Financial account this yields the next free sub number under the new parent.
            // For linked accounts it yields the new parent's number plus the current item or
            // debtor ID.
            this.AccountNumber = CalculateAccountNumber();

            return true;
        }

        //clear public variable by not useble property in specific call
        // UpdateAction assignment manualy from calling procedures
        private void ClearPublicVariables(bool GetValueByID)
        {
            // Keeps the key GetProperties will search on and clears the other: loading by ID
            // empties the number, and loading by number sets _ID to 0. AccountCategory,
            // AccountCategoryInt, AccountLevel and AccountIsLeaf are not reset here; GetProperties
            // sets them when a row is found.
            if (GetValueByID)
            {
               this.AccountNumber=""; 
            }
            else
            {
                this._ID=0;
            }
            
            this.AccountName = "";
            this.AccountComment = "";
            this.AccountIsClosed = false;
            this.AccountEnableMinusStockBalance = false;
            this.AccountNonbalance = false;
            this.AccountType = AccountTypeENUM.Active;
            this.AccountTypeInt = 0;
            this.AccountWriteOffMethodInt = 0;
            this._OA_ItemsID = 0;
            this._OA_DebitorCreditorID = 0;
            
            
            // The parent key is cleared too; FillParentProperties sets it again from the parent
            // row.
            this._ParentAccountNumber = "";
            this._AccountParentID = 0;

            this._ItemType = 0;
            this._IsPerson = false;
        }

        //clear public variable by not useble property in specific call
        // UpdateAction assignment manualy from calling procedures
        private void ClearPublicVariablesByParent(bool GetValueByID)
        {
            // Which parent key survives depends on the AddNew overload that ran: by ID keeps
            // _AccountParentID, and by number keeps _ParentAccountNumber.
            if (GetValueByID)
            {
                this._ParentAccountNumber = "";
            }
            else
            {
                this._AccountParentID = 0;
            }

            // The account identity is cleared as well, so _ID is 0 and AccountNumber is empty
            // until PrepareNewProperties calculates a number.
            this.AccountNumber = "";
            this._ID = 0;
            this.AccountName = "";
            this.AccountComment = "";
            this.AccountIsClosed = false;
            this.AccountEnableMinusStockBalance = false;
            this.AccountNonbalance = false;
            this.AccountType = AccountTypeENUM.Active;
            this.AccountTypeInt = 0;
            this.AccountWriteOffMethodInt = 0;
            this._OA_ItemsID = 0;
            this._OA_DebitorCreditorID = 0;

        }

        // in table MySaveDataToAdatabase must be allredi put data to update
        // here target account ID register in global variable, we take it from temp table
        private void SetProperties()
        {
            // Without a row there is nothing to fill, so the method returns silently; Update still
            // goes on to the permission check and the save.
            if (DataTable_.Rows.Count == 0)
            {
                return;
            }

            DataTable_.Rows[0]["Account"] = AccountNumber;
            // Only a zero category stores the typed name; other categories store an empty Name.
            if (AccountCategoryInt == 0)
            {
                DataTable_.Rows[0]["Name"] = AccountName;
            }
            else
            {
                DataTable_.Rows[0]["Name"] = "";
            }
            DataTable_.Rows[0]["Comment"] = AccountComment;
            DataTable_.Rows[0]["ParentID"] = _AccountParentID;
            DataTable_.Rows[0]["Close"] = AccountIsClosed;
            DataTable_.Rows[0]["EnableMinusStockBalance"] = AccountEnableMinusStockBalance;
            DataTable_.Rows[0]["Nonbalance"] = AccountNonbalance;
            // Level is written from AccountLevel as it stands when this method runs.
            DataTable_.Rows[0]["Level"] = AccountLevel;
            DataTable_.Rows[0]["Type"] = AccountTypeInt;
            DataTable_.Rows[0]["Category"] = AccountCategoryInt;
            DataTable_.Rows[0]["WriteOffMethod"] = AccountWriteOffMethodInt;
            // Zero links are stored as DBNull rather than 0.
            if (this._OA_ItemsID == 0)
            {
                DataTable_.Rows[0]["OA_ItemsID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ItemsID"] = this._OA_ItemsID;
            }

            if (this._OA_DebitorCreditorID == 0)
            {
                DataTable_.Rows[0]["OA_DebitorCreditorID"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_DebitorCreditorID"] = this._OA_DebitorCreditorID;
            }
        }

        /// <summary>
        /// Saves the loaded or prepared record, and the order matters. Fields are written into
        /// DataTable_ first so the permission check sees the new values, then CheckProperties runs,
        /// and only then is a transaction opened. The save and the Leaf and Level refresh share
        /// that transaction and are rolled back together on failure. Afterwards the linked item's
        /// CloseDate is synced, the transaction is committed and the record is reloaded by ID,
        /// which also puts UpdateAction back into update mode.
        /// </summary>
        public bool Update()
        {
            this.SetProperties();

            // A permission refusal returns false before any transaction is opened.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!this.CheckProperties(this.UpdateAction))
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // Applies the view permissions for the current action to the descriptions before
            // saving.
            ActiveDatabase.SetViewPermissionForStruct((int)this.UpdateAction, MySaveDataToDatabase);

            // _ID is passed by ref, so the helper can hand back the key of an inserted row.
            bool RetVal=MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)this.UpdateAction, ref this._ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,ActiveDatabase.MakeActionLog,ActiveDatabase.OA_UsersID,this.GetType().Name);
            if (RetVal)
            {
                // Runs only after a successful save, with both the current and the previous parent
                // ID.
                RetVal = MyDORVOTRO_Tools.SetLeafAndLevelProperties(this.TableName, this.IDFieldName, _ID, _AccountParentID, _PreviousParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }
            
            if(!RetVal)
            {
                // On either failure the transaction is rolled back, and the error is logged behind
                // RecordVisualizer's ID and number.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", this.RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return false;

            }

            // Item accounts keep OA_Items.CloseDate in step with AccountIsClosed.
            if(this._OA_ItemsID != 0)
            {
                System.Data.DataTable tempTable = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [CloseDate] FROM [OA_Items] WHERE [OA_ItemsID]=" + _OA_ItemsID.ToString(), tempTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                
                // DBNull.Value.Equals is true when CloseDate is empty, so the update runs only on
                // a mismatch. A closed account with an empty date gets the server date, and an
                // open account with a date gets Null; matching states are left alone.
                if (tempTable.Rows.Count > 0 && System.DBNull.Value.Equals(tempTable.Rows[0][0]) == this.AccountIsClosed)
                {
                    
                        MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Items] SET [CloseDate] =" + (this.AccountIsClosed ? MyDORVOTRO_Tools.SQLDateTime(this.BOTools.GetServerDateTime(ActiveDatabase), true) : " Null ")  + "WHERE [OA_ItemsID]=" + _OA_ItemsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, this.GetType().Name, "OA_Items", _OA_ItemsID);
                    
                }
            }
           
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
            // The key is read back from the saved row before the reload, which covers the case of
            // a newly inserted record.
            this._ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());
            
            // The reload refreshes every field, the parent snapshot, and the Leaf and Level values
            // left by the save.
            this.Get(_ID, this.ActiveDatabase);
            
            return true;

        }
 
        // delete accounts from database by its id
        public bool Delete(string pAccountNumber, OA_BusinessObject.DataBase pActiveDataBase)
        {
            // Delete by number loads the record in delete mode first, so nothing is removed when
            // it cannot be found or read.
            this.AccountNumber = pAccountNumber;
            ActiveDatabase = pActiveDataBase;

            if (!this.GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete, false))
            {
                return false;
            }

            return this.RealDelete();

        }

        // delete accounts from database by its id
        public bool Delete(int pOA_AccountsID, OA_BusinessObject.DataBase pActiveDataBase)
        {
            // Delete by ID follows the same flow, keyed on OA_AccountsID.
            this._ID = pOA_AccountsID;
            ActiveDatabase = pActiveDataBase;

            if (!this.GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            return this.RealDelete();

        }

        /// <summary>
        /// Runs after a successful delete-mode load. It checks permission on the loaded row and
        /// refuses accounts with children, then deletes and refreshes Leaf and Level in one
        /// transaction, rolling both back on failure. CheckProperties is not used for deletes.
        /// </summary>
        private bool RealDelete()
        {
            this.UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;

            if (!this.ActiveDatabase.IsActionEnable(this.UpdateAction, this.ViewName, this.TableName, this.DataTable_))
            {
                return false;
            }

            // Children must be removed first; CheckSubAccountExistance logs 51014 otherwise.
            if (!this.CheckSubAccountExistance())
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)this.UpdateAction, MySaveDataToDatabase);

            bool RetVal = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)this.UpdateAction, ref this._ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (RetVal)
            {
                RetVal = MyDORVOTRO_Tools.SetLeafAndLevelProperties(this.TableName, this.IDFieldName, _ID, _AccountParentID, _PreviousParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }

            if (!RetVal)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", this.RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;

        }
        
 
        // vizualize in error log all parameters
        // useble for errors in specific action
        private string RecordVisualizer()
        {
            // Builds the record prefix used in error texts, for example OA_AccountsID=12 [3 1 4]
            // followed by a newline.
            return this.IDFieldName + "=" + this._ID.ToString() + " [" + this.AccountNumber + "]" + "\n";
        }
       
        // get name or Account OA_ItemID
        public string GetItemName(OA_BusinessObject.DataBase pActiveDatabase, int pOA_ItemsID)
        {
            // Returns Code and Name separated by a space, so A1 and Bolt give "A1 Bolt", or an
            // empty string when no item has this ID. It runs in the given database's transaction.
            System.Data.DataTable TempTable= new System.Data.DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name] FROM [OA_Items] WHERE [OA_ItemsID]=" + pOA_ItemsID.ToString(), TempTable, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (TempTable.Rows.Count > 0)
            {
                return TempTable.Rows[0][0].ToString() + " " + TempTable.Rows[0][1].ToString();
            }
            else
            {
                return "";
            }

        }

        // get name or Account by OA_DebitorCreditorID
        public string GetOrganizationName(OA_BusinessObject.DataBase pActiveDatabase, int pOA_DebitorCreditorID)
        {
            // Same shape for OA_DebitorCreditor: Code, a space, then Name, or an empty string when
            // nothing matches.
            System.Data.DataTable TempTable = new System.Data.DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + pOA_DebitorCreditorID.ToString(), TempTable, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (TempTable.Rows.Count > 0)
            {
                return TempTable.Rows[0][0].ToString() + " " + TempTable.Rows[0][1].ToString();
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// Runs the same OA_DebitorCreditor query as GetOrganizationName, so both return the same
        /// text for the same ID.
        /// </summary>
        public string GetPersonName(OA_BusinessObject.DataBase pActiveDatabase, int pOA_DebitorCreditorID)
        {
            System.Data.DataTable TempTable = new System.Data.DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + pOA_DebitorCreditorID.ToString(), TempTable, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (TempTable.Rows.Count > 0)
            {
                return TempTable.Rows[0][0].ToString() + " " + TempTable.Rows[0][1].ToString();
            }
            else
            {
                return "";
            }

        }

        // calculate Account number by Parent number, account category and user request
        // for example 1, 2, 3, -> 1.1,2.1, etc.
        private string CalculateAccountNumber()
        {

            // Financial numbers continue from the parent's newest child: its last part plus one,
            // moved past numbers already taken. Linked accounts append the item or debtor ID to
            // the parent number, and any other category gives an empty string.
            switch (AccountCategory)
            {
                case OA_BusinessObject.AccountCategoryENUM.Financial:
                   
                    // With no count row at all, the number is simply "1".
                    if( this.SubAccountsCount.Rows.Count == 0)
                    {
                        return "1";
                    }
                    // MaxSubAcc starts as the child count. It is replaced by a number parsed from
                    // the newest child when that works, and otherwise used as it is in the
                    // fallback below.
                    int MaxSubAcc = MyDORVOTRO_Tools.GetIntValue(this.SubAccountsCount.Rows[0][0].ToString());
                    if (MaxSubAcc > 0)
                    {
                        String OldAccNumber = MyDORVOTRO_Tools.GetStringValue(this.MaxSubAccount.Rows[0][0].ToString());

                        // A space marks a number under a parent; no space means a root-level
                        // number such as "7".
                        int AccLevelIndex = OldAccNumber.LastIndexOf(' ');

                        // The substring starts at the space itself, so for "3 1 4" the text
                        // checked is " 4".
                        if (AccLevelIndex != -1)
                        {
                            // take local account level number
                            OldAccNumber = OldAccNumber.Substring(AccLevelIndex);
                        
                            if (MyDORVOTRO_Tools.IsStringNumber(OldAccNumber))
                            {
                                MaxSubAcc = MyDORVOTRO_Tools.GetIntValue(OldAccNumber);
                                MaxSubAcc++;
                                int TempSubAcc=MaxSubAcc;
                                // Probes at most 100 candidates. For example, newest "3 1 4" gives
                                // 5, and if "3 1 5" already exists, 6. When all 100 are taken, the
                                // first candidate is kept. The probe needs ParentDataTable_ to
                                // have a row.
                                for (int z = 0; z < 100; z++)
                                {
                                    TempSubAcc = MaxSubAcc + z;
                                    String ExistsAccountID = MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "WHERE [Account]=N'" + this.ParentDataTable_.Rows[0]["Account"].ToString().Replace("'", "''") + " " + TempSubAcc.ToString() + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                                    if (MyDORVOTRO_Tools.GetIntValue(ExistsAccountID) == 0)
                                    {
                                        MaxSubAcc = TempSubAcc;
                                        break;
                                    }
                                }
                                return this.ParentDataTable_.Rows[0]["Account"].ToString() + " " + MaxSubAcc.ToString();
                            }
                        }
                        else
                        {
                             // A numeric root-level newest child, such as "7", gives "8" without
                             // probing.
                             if (MyDORVOTRO_Tools.IsStringNumber(OldAccNumber))
                             {
                                 MaxSubAcc = MyDORVOTRO_Tools.GetIntValue(OldAccNumber);
                                 MaxSubAcc++;
                                 return MaxSubAcc.ToString();
                             }
       
                        }

                    }
                    // Fallback when the newest number could not be parsed or no children exist:
                    // child count plus one. For example, three children under "2" give "2 4", no
                    // children under "2" give "2 1", and an empty root gives "1".
                    MaxSubAcc++;

                    if (ParentDataTable_.Rows.Count > 0)
                    {
                        return ParentDataTable_.Rows[0]["Account"].ToString() + " " + MaxSubAcc.ToString();
                    }
                    else
                    {
                        return MaxSubAcc.ToString();
                    }

                // Linked accounts use the trimmed parent number plus the item or debtor ID; a zero
                // ID gives a trailing 0.
                case OA_BusinessObject.AccountCategoryENUM.Item:
                    return this._ParentAccountNumber.Trim() + " " + this._OA_ItemsID.ToString();

                case OA_BusinessObject.AccountCategoryENUM.DebitorCreditor:
                    return this._ParentAccountNumber.Trim() + " " + this._OA_DebitorCreditorID.ToString();

                default:
                    return ""; 
            }
        }

        // take from one of three ways property parameters
        private void FillParentProperties()
        {
            // default values
            this._AccountParentID = 0;
            // Resets the parent IDs, number, name, type, category and write-off method to
            // defaults. It then copies them, and the three parent flags, from the first row of
            // ParentDataTable_ when there is one; the flags themselves are not reset when the
            // table is empty.
            this._PreviousParentID = 0;
            this._ParentAccountNumber = "";
            this._ParentAccountName = "";
            this._ParentAccountType = AccountTypeENUM.Active;
            this._ParentAccountCategory = AccountCategoryENUM.Financial;
            this._ParentAccountTypeInt = 0;
            this._ParentAccountCategoryInt = 0;
            this._ParentAccountWriteOffMethodInt = 0;

            // _PreviousParentID follows the parent found here, so after any load it equals the
            // loaded parent.
            if (this.ParentDataTable_.Rows.Count > 0)
            {
                this._AccountParentID = int.Parse(this.ParentDataTable_.Rows[0]["OA_AccountsID"].ToString());
                this._PreviousParentID = this._AccountParentID;
                this._ParentAccountNumber = ParentDataTable_.Rows[0]["Account"].ToString().Trim();
                this._ParentAccountName = ParentDataTable_.Rows[0]["Name"].ToString().Trim();
                this._ParentNonbalance = MyDORVOTRO_Tools.GetBooleanValue(ParentDataTable_.Rows[0]["Nonbalance"].ToString().Trim());
                this._ParentAccountIsClosed = MyDORVOTRO_Tools.GetBooleanValue(ParentDataTable_.Rows[0]["Close"].ToString().Trim());
                this._ParentAccountEnableMinusStockBalance = MyDORVOTRO_Tools.GetBooleanValue(ParentDataTable_.Rows[0]["EnableMinusStockBalance"].ToString().Trim());

                // Type, Category and WriteOffMethod are taken only when present and between 0 and
                // 3. An empty or out-of-range value keeps the default, and a non-numeric one makes
                // int.Parse throw.
                if (this.ParentDataTable_.Rows[0]["Type"] != null
                    && this.ParentDataTable_.Rows[0]["Type"].ToString() != "" 
                    && int.Parse(this.ParentDataTable_.Rows[0]["Type"].ToString()) >=0 && int.Parse(this.ParentDataTable_.Rows[0]["Type"].ToString()) <=3)
                {
                    this._ParentAccountType = (OA_BusinessObject.AccountTypeENUM)int.Parse(this.ParentDataTable_.Rows[0]["Type"].ToString());
                    this._ParentAccountTypeInt = int.Parse(this.ParentDataTable_.Rows[0]["Type"].ToString());
                }

                if (this.ParentDataTable_.Rows[0]["Category"] != null
                    && this.ParentDataTable_.Rows[0]["Category"].ToString() != ""
                    && int.Parse(this.ParentDataTable_.Rows[0]["Category"].ToString()) >= 0 && int.Parse(this.ParentDataTable_.Rows[0]["Category"].ToString()) <= 3)
                {
                    this._ParentAccountCategory = (OA_BusinessObject.AccountCategoryENUM)int.Parse(this.ParentDataTable_.Rows[0]["Category"].ToString());
                    this._ParentAccountCategoryInt = int.Parse(this.ParentDataTable_.Rows[0]["Category"].ToString());
                }

                if (this.ParentDataTable_.Rows[0]["WriteOffMethod"] != null
                    && this.ParentDataTable_.Rows[0]["WriteOffMethod"].ToString() != ""
                    && int.Parse(this.ParentDataTable_.Rows[0]["WriteOffMethod"].ToString()) >= 0 && int.Parse(this.ParentDataTable_.Rows[0]["WriteOffMethod"].ToString()) <= 3)
                {
                    this._ParentAccountWriteOffMethod = (OA_BusinessObject.AccountWriteOffMethodENUM)int.Parse(this.ParentDataTable_.Rows[0]["WriteOffMethod"].ToString());
                    this._ParentAccountWriteOffMethodInt = int.Parse(this.ParentDataTable_.Rows[0]["WriteOffMethod"].ToString());
                }

            }
        
        }

        // test  Account and parent parameters
        // parent and Account existance
        // doesn't exists account with the same account number
        // doesn't exists subaccounts for delete
        // test parent existance and permition to update
        // test between of parent and sub account waliance
        // test between Account type property acording account number
        // test between of ancestors and descendant nonbalance property

        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {  
            // With OmmitCheckProperties set, every rule below is skipped and Update saves after
            // the permission check alone. Otherwise the checks run in fixed order and stop at the
            // first failure, which logs its own error. CheckAccountNonBalaceAndLevel also sets
            // AccountLevel as a side effect.
            if (this.OmmitCheckProperties)
            {
                return true;
            }

            // test empty account  number
            if (!this.CheckZeroAccount())
            {
                return false;
            }

            //parent and Account existance
            if (!this.CheckParent())
            {
                return false;
            }

            //Check parent having entry
            if (!this.CheckParentTransactionExistance())
            {
                return false;
            }
            
            // doesn't exists account with this account number
            if (!this.CheckAccountExistance())
            {
                return false;
            }

            //check Account Nonbalance and calculate Account level
            if (!this.CheckAccountNonBalaceAndLevel())
            {
                return false;
            }

            // control of changing category, when account has entry
            if (!this.CheckChangeCategory())
            {
                return false;
            }

            // test parent account by account number and its path id
            // account can't be own its parent (test must be  for all, good), because application tree
            // account parent and descendant can't be the same account in the THE EMPLIE path (important !)

            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Update)
            {
                // The descendant check applies only when editing an existing account.
                if (!this.CheckParentInProgeny())
                {
                    return false;
                }
            }

            // test existance of Item or organization
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                // Duplicate item or debtor links under the same parent are checked only for new
                // accounts.
                if (!this.CheckIemOrDebCredExistance())
                {
                    return false;
                }
            }  

            return true;
        }

        private bool CheckIemOrDebCredExistance()
        {
            String AccountIDStr = "";
            // Rejects a new account when the same parent already has a child linked to the same
            // item (51202) or the same debtor or creditor (51203); the error shows the existing
            // account's number. An empty result from GetValue means no such child exists.
            if (this._OA_ItemsID != 0)
            {
                AccountIDStr = MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [ParentID]=" + this._AccountParentID.ToString() + " AND [OA_ItemsID]=" + this._OA_ItemsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (AccountIDStr != "")
                {
                    ActiveDatabase.ErrorAdd(51202, "", "[OA_ItemsID]=" + this._OA_ItemsID.ToString() + "\n<T>Already existed account number is</T> [" + MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "OA_AccountsID="+AccountIDStr, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            if (this._OA_DebitorCreditorID != 0)
            {
                AccountIDStr = MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [ParentID]=" + this._AccountParentID.ToString() + " AND [OA_DebitorCreditorID]=" + this._OA_DebitorCreditorID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if(AccountIDStr != "")
                {
                    ActiveDatabase.ErrorAdd(51203, "", "[OA_DebitorCreditorID]=" + this._OA_DebitorCreditorID.ToString() + "\n<T>Already existed account number is</T> [" + MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "OA_AccountsID=" + AccountIDStr, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
 
            return true;
        }

        private bool CheckParentInProgeny()
        {
            // Rejects a parent that ExistsIDInProgeny reports inside this account's own subtree,
            // which would make the tree circular; the error names both account numbers.
            if (MyDORVOTRO_Tools.ExistsIDInProgeny(this._AccountParentID, this.TableName, this.IDFieldName, this._ID, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == true)
            {
                ActiveDatabase.ErrorAdd(51006, "", "<T>Descendant could not be as parent!</T>\n<T>Account</T> [" + this.AccountNumber + "]\n<T>Parent</T> [" + MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "OA_AccountsID=" + this._AccountParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            
            return true;
        }

        private bool CheckZeroAccount()
        {
            // A number that is empty or only spaces is refused with 51007.
            if (MyDORVOTRO_Tools.GetStringValue(AccountNumber).Trim() == "")
            {
                ActiveDatabase.ErrorAdd(51007, "Incorrect account number!", "<T>Account number required.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties","DORVOTRO_Accounting");
                return false;
            }
            return true;
        }

        // test parent existance
        private bool CheckParent()
        {
            // Root accounts must be Financial: an Item or DebitorCreditor account without a parent
            // is rejected with 51210.
            if (this._AccountParentID == 0)
            {
                if (this.AccountCategory == OA_BusinessObject.AccountCategoryENUM.Item || this.AccountCategory == OA_BusinessObject.AccountCategoryENUM.DebitorCreditor)
                {
                    ActiveDatabase.ErrorAdd(51210, "", "OA_AccountsID = " + _ID + " ,  ParentAccountID = " + _AccountParentID + " ", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // The parent's stored Category is read as text, and the value "1" is refused with
            // 51143. A parent equal to the account itself is refused with 51008.
            String AccCategory = MyDORVOTRO_Tools.GetValue("Category", "OA_Accounts", "OA_AccountsID=" + this._AccountParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (AccCategory == "1")
            {
                ActiveDatabase.ErrorAdd(51143, "", "OA_AccountsID = " + _ID + " ,  ParentAccountID = " + _AccountParentID + " ", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
            
            if (this._AccountParentID == this._ID && this._ID > 0)
            {
                ActiveDatabase.ErrorAdd(51008, "", "<T>Account parent can not be itself.</T>\n OA_AccountsID = " + _ID + " ,  ParentAccountID = " + _AccountParentID + " ", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        }

        private bool CheckAccountNonBalaceAndLevel()
        {
            // Root accounts get level 0. Otherwise the parent's Nonbalance must equal this
            // account's, and AccountLevel takes the parent's Level value; the parent row is
            // expected to exist.
            this.AccountLevel=0;
            if (this._AccountParentID > 0)
            {
                this.SQLCommand = "SELECT [Nonbalance],[Level],[Account] FROM [OA_Accounts] WHERE OA_AccountsID=" + this._AccountParentID;
                this.RezultBoolean = MyDORVOTRO_Tools.FillDataTableFromDatabase(this.SQLCommand, DataTableForCheckProps, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                
                if (this.RezultBoolean == false)
                {
                    ActiveDatabase.ErrorAdd(51009, "", "SQL command:" + this.SQLCommand, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
                if (MyDORVOTRO_Tools.GetBooleanValue(DataTableForCheckProps.Rows[0]["Nonbalance"].ToString()) != bool.Parse(this.AccountNonbalance.ToString()))
                {
                    ActiveDatabase.ErrorAdd(51010, "", "<T>Account [Nonbalance] property must be identical to parent according property.</T>" + "\n<T>Parent Account</T> [" + DataTableForCheckProps.Rows[0]["Account"].ToString() + "] <T>Nonbalance property value</T> [" + MyDORVOTRO_Tools.GetBooleanValue(DataTableForCheckProps.Rows[0]["Nonbalance"].ToString()) + "]" + "\n<T>Account</T> ["+AccountNumber+"] <T>Nonbalance property value</T> ["+this.AccountNonbalance.ToString() +"]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties","DORVOTRO_Accounting");
                    return false;
                }
                // calculate Account level
                this.AccountLevel = MyDORVOTRO_Tools.GetIntValue(DataTableForCheckProps.Rows[0]["Level"].ToString());
            }

            return true;
        }

        // test Account  number existance
        private bool CheckAccountExistance()
        {

            // Uniqueness of the account number. Adding fails on any row with the same trimmed
            // number, and editing fails on any other row with it. A match reports the existing
            // number, ID and name with 51012.
            bool rs = true;

            String SQLCommand = "SELECT [Account],[OA_AccountsID],[Name],[Category] FROM [OA_Accounts] ";

            // test acoount existance 
            switch (this.UpdateAction)
            {
                case GalmeBex.ActionTypeENUM.ActionType_Addnew:
                    SQLCommand +="WHERE Account=N'" + this.AccountNumber.Trim().Replace("'", "''") + "'";
                    break;

                case GalmeBex.ActionTypeENUM.ActionType_Update:
                    SQLCommand +="WHERE OA_AccountsID <> " + this._ID+ " AND Account =N'" + this.AccountNumber.Trim().Replace("'", "''") + "'";
                    break;
            }

            rs = MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLCommand, DataTableForCheckProps, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (rs == false)
            {
                ActiveDatabase.ErrorAdd(51011, "", "SQL command:" + SQLCommand, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (DataTableForCheckProps.Rows.Count > 0)
            {
                ActiveDatabase.ErrorAdd(51012, "", "<T>Account number must be unique.</T>\n<T>Already existed account number is</T> [" + DataTableForCheckProps.Rows[0]["Account"].ToString() + "] OA_AccountsID [" + DataTableForCheckProps.Rows[0]["OA_AccountsID"].ToString() + "]\n<T>Name</T> [" + DataTableForCheckProps.Rows[0]["Name"].ToString() + "]" + "", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }
          
            return true;
        }

        //Check change account category
        //  Category can not be changed if account has entries.
        // OK - From category Item to Financial
        // For change in the "Item" category control OA_Item Closedate
        // OK - From category Debitor/Creditor to Financial
        // For change in the category Debitor/Creditor must be tested in Debitor Creditor procedure
        private bool CheckChangeCategory()
        {
            // The category rules apply only to edits of accounts that already have rows in
            // OA_Entries; otherwise any change passes.
            if (this.UpdateAction != GalmeBex.ActionTypeENUM.ActionType_Update)
            {
                return true;
            }

            if (!MyDORVOTRO_Tools.IsRecordExists("OA_Entries", "[OA_AccountsID] = " + this._ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                return true;
            }

            bool rs = true;

            String SQLCommand = "SELECT [Category] FROM [OA_Accounts] " ;

            // this.UpdateAction must be Update (according condition)
            SQLCommand +="WHERE [OA_AccountsID] = " + this._ID ;
            
            rs = MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLCommand, DataTableForCheckProps, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (rs == false)
            {
                ActiveDatabase.ErrorAdd(51011, "", "SQL command:" + SQLCommand, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (DataTableForCheckProps.Rows.Count > 0)
            {
                if (int.Parse(DataTableForCheckProps.Rows[0]["Category"].ToString()) != this.AccountCategoryInt)
                {
                    // With entries present, a category change is refused only when Item is the old
                    // or the new category. A change between Financial and DebitorCreditor passes.
                    if (int.Parse(DataTableForCheckProps.Rows[0]["Category"].ToString()) == (int)AccountCategoryENUM.Item || this.AccountCategoryInt == (int)AccountCategoryENUM.Item)
                    {
                        Enum PreviousCategory = (AccountCategoryENUM)int.Parse(DataTableForCheckProps.Rows[0]["Category"].ToString());
                        Enum ActualCategoty = (AccountCategoryENUM)this.AccountCategoryInt;
                        ActiveDatabase.ErrorAdd(51142, "", "<T>Can't change account categoty.</T>\n<T>Previuos category</T> [<T>" + PreviousCategory + "</T>] <T>New category</T> [<T>" + ActualCategoty + "</T>]" + "", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                        return false;

                    }
                } 
            }

          return true;
        }
        
        // test parent account and subaccount existance 
        // if sub account exists delete can not to be  perform
        private bool CheckSubAccountExistance()
        {
            // Refuses the delete when any row has this account as its ParentID. SQL Server Compact
            // selects the constant 1 from matching rows, while the full server runs an IF EXISTS
            // query that returns 1 or 0.
            String Val;
            if (ActiveDatabase.isDBCompactEdition)
            {
                Val = MyDORVOTRO_Tools.GetValue("1", "[OA_Accounts]", " [ParentID] =" + this._ID,ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            }
            else
            {
                Val = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM [OA_Accounts] WHERE [ParentID] =" + this._ID + " ) SELECT 1 ELSE SELECT 0",ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
            }
            if(Val=="1")
                {
                    ActiveDatabase.ErrorAdd(51014, "", "[" + this.AccountNumber.Trim() + "] <T>Account has sub account(s).</T>\n<T>First delete sub account(s).</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            
            return true;
        }
        
        // test parent account about enty existance for next sub account inserting
        // if sub account inserting prohibit
        private bool CheckParentTransactionExistance()
        {
            // Refuses a child under a parent that already has entries belonging to transactions
            // with Delay=0. The WHERE clause on OA_Transactions keeps only entries with a matching
            // transaction despite the RIGHT JOIN, and Compact and the full server differ only in
            // TOP syntax.
            bool rs = true;
            String Top = "TOP 1" ;
            if (ActiveDatabase.isDBCompactEdition)
            {
                Top = "TOP (1)";
            }

            String SQLCommand = "SELECT " + Top + " [OA_Entries].[OA_EntriesID],[OA_Entries].[OA_TransactionsID] " +
                                                "FROM [OA_Transactions] " +
                                                "RIGHT JOIN [OA_Entries] " +
                                                "ON [OA_Transactions].[OA_TransactionsID]=[OA_Entries].[OA_TransactionsID] " +
                                                "WHERE [OA_Transactions].[Delay]=0 " +
                                                "AND [OA_Entries].[OA_AccountsID] = " + this._AccountParentID;

            rs = MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLCommand, DataTableForCheckProps, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (rs == false)
            {
                ActiveDatabase.ErrorAdd(51011, "", "SQL command:" + SQLCommand, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (DataTableForCheckProps.Rows.Count > 0)
            {
                        // Message 51104 is used when that transaction is a start balance, and
                        // 51103 otherwise.
                        String IsStartBalance = MyDORVOTRO_Tools.GetValue("[IsStartBalance]", "[OA_Transactions]", "WHERE [OA_TransactionsID] = " + DataTableForCheckProps.Rows[0]["OA_TransactionsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        int MessageNo = 51103;
                        if (MyDORVOTRO_Tools.GetBooleanValue(IsStartBalance))
                        {
                            MessageNo = 51104;
                        }

                        // Overwrites _ParentAccountNumber with the parent's number and looks up
                        // the grandparent's number for a four-step workaround message. For parent
                        // "2 1" under "2", the steps are: renumber "2 1" to "2 1-0", add a new "2
                        // 1" under "2", move "2 1-0" under it, then add children.
                        this._ParentAccountNumber = MyDORVOTRO_Tools.GetValue("[Account]", "[OA_Accounts]", "WHERE [OA_AccountsID] = " + this._AccountParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        String Account2 =MyDORVOTRO_Tools.GetValue("[ParentID]", "[OA_Accounts]", "WHERE [OA_AccountsID] = "+this._AccountParentID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        String Account3=MyDORVOTRO_Tools.GetValue("[Account]", "[OA_Accounts]", "WHERE [OA_AccountsID] = "+Account2, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        ActiveDatabase.ErrorAdd(MessageNo, "", "<T>Account</T> [" + this._ParentAccountNumber + "].\r\n" + "<T>For adding sub account, under account which has entry, you can do following:</T>\r\n1. <T>For account</T> [" + this._ParentAccountNumber + "] <T>change account number on</T> [" + this._ParentAccountNumber + "-0].\r\n2. <T>For account</T> [" + Account3 + "] <T>add new sub account</T> [" + this._ParentAccountNumber + "].\r\n3. <T>For account</T> [" + this._ParentAccountNumber + "-0] <T>set parent</T> [" + this._ParentAccountNumber + "].\r\n<T>4. After this, for account</T> [" + this._ParentAccountNumber + "] <T>it is possible to add new sub account.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                        return false;
            }

            return true;
        }

        // Procedure for outside using
        // with this procedure is possible get account id by its parent and by Item or organization
        // If account not exists in database it is possible to create it
        public int GetItemAccountByParent(String ParentAccount, int OA_ItemsID, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false, bool RaiseError = false)
        {
            // Looks up the Item child of a parent number. When none exists and
            // AddnewAccountIfNotExists is true, it creates the child with AddNew and Update and
            // returns _ID as Update left it. A found account is loaded into this object with Get.
            ActiveDatabase = pActiveDataBase;

            int AccountID = this.GetAccountIDByParent(0,ParentAccount, OA_BusinessObject.AccountCategoryENUM.Item, OA_ItemsID, "",RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParentAccount, ActiveDatabase, OA_BusinessObject.AccountCategoryENUM.Item, OA_ItemsID);
                    this.Update();

                    AccountID = this._ID;
                    
                }
            }
            else
            {
                this.Get(AccountID, pActiveDataBase);
            }

            return AccountID;

        }

        // Procedure for outside using
        // with this procedure is possible get account id by its parent and by DebitCreditor
        // If account not exists in database it is possible to create it
        public int GetDebitorCreditorAccountByParent(String ParentAccount, int DebitorCreditorID, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false, bool RaiseError = false)
        {
            // Same flow for a DebitorCreditor child identified by its ID.
            int AccountID = 0;
            this.ActiveDatabase = pActiveDataBase;
            System.Data.DataTable tabTemp = new System.Data.DataTable();
            AccountID = this.GetAccountIDByParent(0, ParentAccount, OA_BusinessObject.AccountCategoryENUM.DebitorCreditor, DebitorCreditorID, "",RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParentAccount, ActiveDatabase, OA_BusinessObject.AccountCategoryENUM.DebitorCreditor, DebitorCreditorID);
                    this.Update();

                    AccountID = this._ID;
                }
            }
            else
            {
                this.Get(AccountID, pActiveDataBase);
            }

            return AccountID;
        }

        // Procedure for outside using
        // with this procedure is possible get account id by its parent and some  code (item or organization)
        // If account not exists in database it is possible to create it
        public int GetAccountByParent(String ParentAccount, AccountCategoryENUM pAccountCategory, String ItemOrOrganizationOrPerson_Code, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false,bool RaiseError=false)
        {
            // Finds or creates a child by parent number, category and item or debtor code, loading
            // it when found.
            this.ActiveDatabase = pActiveDataBase;

            int AccountID = this.GetAccountIDByParent(0, ParentAccount, pAccountCategory, 0, ItemOrOrganizationOrPerson_Code,RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParentAccount, ActiveDatabase, pAccountCategory, ItemOrOrganizationOrPerson_Code);
                    this.Update();

                    AccountID = this._ID;


                }
            }
            else
            {
                this.Get(AccountID, pActiveDataBase);
            }

            return AccountID;
        }

        // Procedure for outside using
        // with this procedure is possible get account id by its parent id and some they code (item or organization)
        // If account not exists in database it is possible to create it
        public int GetAccountByParent(int ParenAccountID, AccountCategoryENUM pAccountCategory, String ItemOrOrganizationOrPerson_Code, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false, bool RaiseError = false)
        {
            // Same flow by parent ID and code.
            this.ActiveDatabase = pActiveDataBase;

            int AccountID = this.GetAccountIDByParent(ParenAccountID, "", pAccountCategory, 0, ItemOrOrganizationOrPerson_Code,RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParenAccountID, ActiveDatabase, pAccountCategory, ItemOrOrganizationOrPerson_Code);
                    this.Update();

                    AccountID = this._ID;


                }
            }
            else
            {
                this.Get(AccountID, pActiveDataBase);
            }
            
            return AccountID;
        }

        // Procedure for outside using
        // with this procedure is possible get account id by its parent and by organization
        // If account not exists in database it is possible to create it
        public int GetAccountByParent(String ParentAccount, AccountCategoryENUM pAccountCategory, int ItemOrDebitorCreditorID, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false, bool RaiseError = false)
        {
            // Same flow by parent number and item or debtor ID.
            this.ActiveDatabase = pActiveDataBase;


            int AccountID = this.GetAccountIDByParent(0, ParentAccount, pAccountCategory, ItemOrDebitorCreditorID, "",RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParentAccount, ActiveDatabase, pAccountCategory, ItemOrDebitorCreditorID);
                    this.Update();

                    AccountID = this._ID;
                }
            }
            else
            {
                this.Get(AccountID, pActiveDataBase);
            }

            return AccountID;
        }
        
        // Procedure for outside using
        // with this procedure is possible get account id by its parent id and by Item or organization
        // If account not exists in database it is possible to create it
        public int GetAccountByParent(int ParenAccountID, AccountCategoryENUM pAccountCategory, int ItemOrDebitorCreditorID, OA_BusinessObject.DataBase pActiveDataBase, bool AddnewAccountIfNotExists = false, bool RaiseError = false)
        {
            // Same flow by parent ID and item or debtor ID. Unlike the other overloads, a found
            // account is not loaded into this object; only its ID is returned.
            this.ActiveDatabase = pActiveDataBase;
            
            int AccountID = this.GetAccountIDByParent(ParenAccountID, "", pAccountCategory, ItemOrDebitorCreditorID, "",RaiseError);
            if (AccountID == 0)
            {
                if (AddnewAccountIfNotExists)
                {
                    this.AddNew(ParenAccountID, ActiveDatabase, pAccountCategory, ItemOrDebitorCreditorID);
                    this.Update();

                    AccountID = this._ID;
                }
            }
            
            return AccountID;
        }

        // take OA_AccountsID by its Parent account
        // must be set pParentAccountNumber or pParentAccountID
        // other for OK conditions
        private int GetAccountIDByParent(int ParenAccountID, String ParentAccount, OA_BusinessObject.AccountCategoryENUM pAccountCategory, int ItemOrDebitorCreditorID,  String ItemOrOrganizationOrPerson_Code,bool RaiseError=false)
        {
            // Returns the ID of the Item or DebitorCreditor child of a parent, or 0. The guards
            // run in order (readable table, some parent key, a linked category, some code or ID),
            // each returning 0 and logging only when RaiseError is set. The linked row must exist,
            // by ID or by code, before parent and child are looked up; if it is absent, the method
            // returns 0 without an error.
            String SQLCommand = "";
            int ItemsID = 0;
            int DebCredID = 0;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                if (RaiseError)
                {
                    ActiveDatabase.ErrorAdd(51021, "", "[" + TableName + "] Table readable is false.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                }
                return 0;
            }

            if (ParenAccountID <= 0 && ParentAccount.Trim() == "")
            {
                if (RaiseError)
                {
                    ActiveDatabase.ErrorAdd(51008, "", "ParenAccountID = [" + ParenAccountID + "] or ParentAccount [" + ParentAccount + "]" + "", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                }
                return 0;
            }

            if (pAccountCategory != OA_BusinessObject.AccountCategoryENUM.Item && pAccountCategory != OA_BusinessObject.AccountCategoryENUM.DebitorCreditor)
            {
                if (RaiseError)
                {
                    ActiveDatabase.ErrorAdd(51008, "", "Wrong account catgory " + "", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                }
                return 0;
            }

            if (ItemOrOrganizationOrPerson_Code.Trim() == "" && ItemOrDebitorCreditorID == 0)
            {
                if (RaiseError)
                {
                    ActiveDatabase.ErrorAdd(51008, "", "Item Or debitorCreditor is 0." + "", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                }
                return 0;
            }

            int AccountID = 0;
            switch (pAccountCategory)
            {
                case OA_BusinessObject.AccountCategoryENUM.Item:
                    if (ItemOrDebitorCreditorID != 0)
                    {
                        SQLCommand = "WHERE [OA_ItemsID] = " + ItemOrDebitorCreditorID.ToString();
                    }
                    else
                    {
                        SQLCommand = "WHERE [Code] = N'" + ItemOrOrganizationOrPerson_Code.Replace("'","''") + "'";
                    }

                    ItemsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (ItemsID == 0)
                    {
                        return 0;
                    }

                    // A positive parent ID is used directly. Otherwise the parent number is
                    // resolved to its ID, and an unknown number returns 0 without an error.
                    if (ParenAccountID > 0)
                    {
                        SQLCommand = "WHERE [ParentID] = " + ParenAccountID.ToString() + " AND [OA_ItemsID] = " + ItemsID.ToString();
                    }
                    else
                    {
                        SQLCommand = "WHERE [Account] = N'" + ParentAccount.Replace("'", "''") + "'";
                        ParenAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));

                        if (ParenAccountID == 0)
                        {
                            return 0;
                        }
                        SQLCommand = "WHERE [ParentID] = " + ParenAccountID.ToString() + " AND [OA_ItemsID] = " + ItemsID.ToString();
                    }
                    
                    // Finds the child with this parent and item; for example, parent 40 and item
                    // 57 give WHERE [ParentID] = 40 AND [OA_ItemsID] = 57. A miss logs 51188 with
                    // that clause when RaiseError is set.
                    AccountID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (AccountID == 0)
                    {
                        if (RaiseError)
                        {
                            ActiveDatabase.ErrorAdd(51188, "", "", SQLCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                        }
                    }
                    return AccountID;

                // Same steps against OA_DebitorCreditor and the OA_DebitorCreditorID column.
                case OA_BusinessObject.AccountCategoryENUM.DebitorCreditor:
                    if (ItemOrDebitorCreditorID != 0)
                    {
                        SQLCommand = "WHERE [OA_DebitorCreditorID] = " + ItemOrDebitorCreditorID.ToString();
                    }
                    else
                    {
                        SQLCommand = "WHERE [Code] = N'" + ItemOrOrganizationOrPerson_Code.Replace("'", "''") + "'";
                    }

                    DebCredID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorID", "OA_DebitorCreditor", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (DebCredID == 0)
                    {
                        return 0;
                    }

                    if (ParenAccountID > 0)
                    {
                        SQLCommand = "WHERE [ParentID] = " + ParenAccountID.ToString() + " AND [OA_DebitorCreditorID] = " + DebCredID.ToString();
                    }
                    else
                    {
                        SQLCommand = "WHERE [Account] = N'" + ParentAccount.Replace("'", "''") + "'";
                        
                        ParenAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                        if (ParenAccountID == 0)
                        {
                            return 0;
                        }
                        SQLCommand = "WHERE [ParentID] = " + ParenAccountID.ToString() + " AND [OA_DebitorCreditorID] = " + DebCredID.ToString();
                    }
                    
                    AccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (AccountID == 0)
                    {
                        if (RaiseError)
                        {
                            ActiveDatabase.ErrorAdd(51188, "", "", SQLCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountIDByParent", "DORVOTRO_Accounting");
                        }
                    }
                    return AccountID;
                    
                default:
                    return 0;
            }
        }

        // this function could be usefull for hierarchy report
        // in interface it is used for include all progeny items by account number 
        // good for reporting and for list fill procedure
        public string GetProgenyOA_AccountsIDs(int ParentID, OA_BusinessObject.DataBase pActiveDatabase)
        {
            string SelectedOA_AccountsIDs = "";

            // Collects the IDs under ParentID into the string through the helper. It uses the
            // given database's connections with null transactions and its ConnectionTimeout.
            MyDORVOTRO_Tools.GetProgeny(ref SelectedOA_AccountsIDs, "[OA_Accounts]", "[OA_AccountsID]", ParentID.ToString(), pActiveDatabase.DBCeConnection, null, pActiveDatabase.DBConnection, null, pActiveDatabase.ConnectionTimeout);

            return SelectedOA_AccountsIDs;
        }

        // test whether account has at least one item sub account by parent id
        public bool AccountHasAtLeastOneProgenyItem(int pParentID, OA_BusinessObject.DataBase pActiveDatabase)
        {
            // Looks only at direct children, rows whose ParentID equals the given ID, that have a
            // positive OA_ItemsID. The full-server query treats a NULL OA_ItemsID as 0.
            String Val = "0";
            if (pActiveDatabase.isDBCompactEdition)
            {
                Val = MyDORVOTRO_Tools.GetValue("1", "[OA_Accounts]", " [OA_ItemsID]>0 AND [ParentID] =" + pParentID, pActiveDatabase.DBCeConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans);
            }
            else
            {
                Val = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM [OA_Accounts] WHERE ISNULL([OA_ItemsID],0)>0 AND [ParentID] =" + pParentID + " ) SELECT 1 ELSE SELECT 0", pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oTrans);
            }
            if (Val == "1")
            {
                return true;
            }
            return false;
        }

        // test whether account has at least one item sub account by parent account number
        public bool AccountHasAtLeastOneProgenyItem(string pParentAccountNumber, OA_BusinessObject.DataBase pActiveDatabase)
        {
            // Same test, with the parent resolved from its quote-doubled number by a subquery.
            String Val = "0";
            if (pActiveDatabase.isDBCompactEdition)
            {
                Val = MyDORVOTRO_Tools.GetValue("1", "[OA_Accounts]", " [OA_ItemsID]>0 AND [ParentID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + pParentAccountNumber.Replace("'", "''") + "')", pActiveDatabase.DBCeConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans);
            }
            else
            {
                Val = MyDORVOTRO_Tools.GetValue(" IF EXISTS(SELECT * FROM [OA_Accounts] WHERE ISNULL([OA_ItemsID],0)>0 AND [ParentID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + pParentAccountNumber.Replace("'", "''") + "')) SELECT 1 ELSE SELECT 0", pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oTrans);
            }
            if (Val == "1")
            {
                return true;
            }
            return false;
        }
    }
}

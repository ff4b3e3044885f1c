/*
 * Loads, edits, saves and deletes bank-transfer records kept as rows of the transactions table,
 * and keeps a linked accounting Transaction object in step with each record. A caller first fills
 * the object with Get/GetByID, AddNew or Duplicate, which read three query slots into
 * WorkingDataTable and copy row 0 into the fields. The caller then changes fields and calls
 * Update, which writes the fields back into that row and saves the Transaction and the row inside
 * one database transaction. Delete reloads the record and removes it, its Transaction and its
 * links. Most property setters look up related names or IDs through ActiveDatabase, so one of the
 * loading calls must run before any setter is used.
 */
using System;
using System.Linq;
using System.IO;
using GalmeBex;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Runtime.InteropServices;


namespace OA_BusinessObject
{
     /// <summary>
     /// Holds one bank transfer at a time: the working tables and the fields describe the same
     /// record, but they are synchronised only by GetProperties (table to fields) and SetProperties
     /// (fields to table), so field changes reach the database only through Update.
     /// </summary>
     [ComVisible(true)]
    public class BankTransfers
    {

        #region "Private members"

        /// <summary>
        /// Set by every public entry point (Get, GetByID, AddNew, Duplicate, Delete, ListFillData);
        /// the property setters and numbering methods dereference it, so using them before it is
        /// set throws a NullReferenceException.
        /// </summary>
        private  DataBase ActiveDatabase;
        /// <summary>
        /// Decides how the DocumentDate setter numbers the document and which permission check
        /// Update and RealDelete ask for; GetProperties, PrepareNewProperties, Duplicate and
        /// RealDelete set it.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Used as the lookup key for this kind of transaction in OA_TransactionTypes and handed to
        /// BOTransaction as its type GUID in CreateTransactionEntries.
        /// </summary>
        private string GUID = "1C4345B5-D0C3-448C-BF64-CA76E5E124EE";

        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// After a read this refers to WorkingDataTable[0], so the values SetProperties writes into
        /// it are the ones SaveOneToManyDataToDatabase stores.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Reads for lists and permission checks go through this view, while saving goes to
        /// TableName.
        /// </summary>
        public string ViewName = "ViewOA_BankTransfers";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// The accounting transaction that shares this record's ID; Update saves it first and then
        /// takes over its ID.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        /// <summary>
        /// Used only by CreateTransactionEntries to find the receiver's account under the receiver
        /// parent account.
        /// </summary>
        Account MyAccount=new Account();
        /// <summary>
        /// Loaded from its own read-only query slot and exposed only through a getter.
        /// </summary>
        private bool _DocumentalConfirm;
        private int _ID;
        private string _TaxPayerCode;
        private string _PayerCode;
        private string _PayerBankCode;
        private string _ReceiverCode;
        private string _ReceiverBankCode;
        private int _OA_CostCentreID;
        private string _CostCentreName;
        private string _BankAccount;
        /// <summary>
        /// Filled from the "Receiver parent account" system option when FillAccountsProps runs for
        /// a new record, or by the ReceiverParentAccount/ReceiverParentAccountsID setters.
        /// </summary>
        private string _ReceiverParentAccount;
        private int _BankAccountsID;
        private int _ReceiverParentAccountsID;

        /// <summary>
        /// The column list must match the columns GetProperties reads and SetProperties writes; a
        /// new stored field has to be added here and in both methods.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT OA_TransactionsID,PayerID,Payer,PayerCode,PayerBankID,PayerBankCode,PayerBankName,PayerBankAccount," +
            "TaxPayerCode,TaxPayerName,ReceiverID,Receiver,ReceiverCode,ReceiverBankID,ReceiverBankCode,ReceiverBankName,ReceiverBankAccount,TreasuryCode,Amount," +
            "DocumentComment,AdditionalInfo,OA_TransactionTypesID,NumericDocumentNumber,BankAccountsID,ReceiverParentAccountsID," +
            "OA_CostCentreID,DocumentDate,TransactionDate" +
            " FROM OA_Transactions";

        /// <summary>
        /// Supplies the payer code and the owner's bank accounts when a new record is prepared.
        /// </summary>
        Owner MyOwner = new Owner();

        /// <summary>
        /// Provides the database server's date used as the default document date.
        /// </summary>
        Tools MyTools = new Tools();

        /// <summary>
        /// Several methods assign this directly, which skips the numbering logic in the
        /// DocumentDate setter.
        /// </summary>
        private DateTime _DocumentDate;

        /// <summary>
        /// InitDocumentDate and InitDocumentNumber keep the values as loaded, so moving an existing
        /// record's date away and back to its loaded year restores the loaded number.
        /// </summary>
        private DateTime InitDocumentDate;
        private int InitDocumentNumber;


        #endregion
       
        #region "Public members"
            /// <summary>
            /// Numbered per calendar year within the bank-transfer transaction type; the
            /// DocumentDate setter, Duplicate and PrepareNewProperties assign it.
            /// </summary>
            public int DocumentNumber;

            /// <summary>
            /// A value of 0 is written to the database as NULL by SetProperties; the same holds for
            /// the other ID fields.
            /// </summary>
            public int PayerID;
            public string Payer ;
            public int PayerBankID;
            public string PayerBankName;
            public string PayerBankAccount ;

            /// <summary>
            /// Filled by the TaxPayerCode setter from the debtor/creditor table.
            /// </summary>
            public string TaxPayerName ;

            public int ReceiverID;
            public string Receiver;
            public int ReceiverBankID;
            public string ReceiverBankName ;
            public string ReceiverBankAccount  ;
            /// <summary>
            /// Filled by the BankAccount and BankAccountsID setters, and by PrepareNewProperties
            /// from the owner's bank account.
            /// </summary>
            public string BankAccountName;
            public string ReceiverParentAccountName;

            public string TreasuryCode  ;
            

            /// <summary>
            /// Setting the date can change DocumentNumber: if a record was loaded with number 17 in
            /// year Y, a date in year Y+1 takes a fresh number for Y+1, and a date back in year Y
            /// restores 17.
            /// </summary>
            public DateTime DocumentDate 
            { 
                get { return _DocumentDate; }
                set {
                    // For a new record only a change of year renumbers; any date within the
                    // current year keeps the number already chosen.
                    if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                    {
                        if (_DocumentDate.Year != value.Year)
                        {
                         
                            // The number is computed from the incoming value, not from
                            // _DocumentDate, because the backing field is only updated below.
                            DocumentNumber = GetNewNumericDocumentNumber(value) ; 
                        }
                    }
                    else
                    {
                        //ako pri update-e promenja godinata na dokumenta prvoto write trabva da stopne
                        if (InitDocumentDate.Year == value.Year)
                        {
                            // Same year as loaded, so the record keeps the number it was stored
                            // with even if an earlier assignment in this session had renumbered
                            // it.
                            DocumentNumber = InitDocumentNumber;
                        }
                        else
                        {
                            // A move to another year needs a number that is free in that year.
                            DocumentNumber = GetNewNumericDocumentNumber(value);
                        }
                    }
                // Assigned last so the year comparisons above still see the previous date.
                _DocumentDate = value; 
                }
            }
            /// <summary>
            /// Written as both the credit and the debit amount of the entries built in
            /// CreateTransactionEntries.
            /// </summary>
            public double Amount  ;
            public string Comment  ;          
            public string AdditionalInfo  ;
            /// <summary>
            /// Overwritten by GetTransactionTypeForBanktransfer whenever a number is computed or
            /// the record is saved, so the stored row always gets the bank-transfer type.
            /// </summary>
            public int OA_TransactionTypesID  ;

            /// <summary>
            /// Read from the bank-transfer system options by FillAccountsProps; this class only
            /// exposes the value.
            /// </summary>
            public bool ReflectInformationInEntries;

        

            /// <summary>
            /// Three query slots read and saved together: 0 is the editable transaction row, 1 the
            /// DocumentalConfirm value, 2 the bank-transfer system options; WorkingDataTable holds
            /// each slot's result at the same index.
            /// </summary>
            private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            private DataTable[] WorkingDataTable = new DataTable[3];


            /// <summary>
            /// Single-slot counterparts for list reads, recreated by every ListFillData call.
            /// </summary>
            private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
            private DataTable[] WorkingDataTableForList;


            /// <summary>
            /// Passed by ref to ReadDataFromDatabase in ListRefresh, one for SQL Server and one for
            /// SQL Server Compact.
            /// </summary>
            private SqlDataAdapter DBSqlDataAdapter;
            private SqlCeDataAdapter DBCeSqlCeDataAdapter;


         /// <summary>
         /// Filled by DB_BeginTransaction through ref and handed back to the commit and rollback
         /// calls so they act according to how the transaction was begun.
         /// </summary>
         private bool IsExternalDBTransaction = false;
         #endregion
         #region Src_Base
                /// <summary>
                /// Function for loading all banktransfers to a datatabale
                /// </summary>
                /// <param name="SELECT_TOP_RecordsCount">If set to 0, take all records</param>
                /// <param name="Filter_String">Filter string wothout WHERE</param>
                /// <param name="SORT_String">Sort string without ORDER BY</param>
                /// <returns></returns>
                /// 
                [ComVisible(true)]
                public DataTable GetDataTable(DataBase pActiveDataBase,int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    // The bool result of ListFillData is dropped, so on failure the caller gets
                    // whatever table the fallback read left and sees no error flag.
                    DataTable dataTable = new DataTable();
                    ListFillData(pActiveDataBase, ref dataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
                    return dataTable;
                }

                /// <summary>
                /// Function that fill a datatable with banktransfers
                /// </summary>
                public bool ListFillData(DataBase pActiveDataBase,ref DataTable ListDataTable,  int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    // Stored so later ListRefresh calls on this instance reuse the same database.
                    ActiveDatabase = pActiveDataBase;

                    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                    WorkingDataTableForList = new DataTable[1];

                    MySaveDataToDatabaseForList[0].TableName = ViewName;
                    MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
                    MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

                    // ListRefresh replaces this WHERE_String before reading, so Filter_String
                    // reaches the query only through GetViewPermission.
                    MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
                    MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;


                    // Sorting is applied in ListRefresh, which can also be called again later with
                    // a new sort.
                    return ListRefresh(ref ListDataTable,Filter_String, SORT_String);
                }

                /// <summary>
                /// Requires an earlier ListFillData call, because that is where the list slot
                /// arrays and ActiveDatabase are created.
                /// </summary>
                public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
                {
                    MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

                    // Without read permission the filter becomes "1=2", which matches no row, so
                    // the caller gets the view's columns with no data.
                    if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                    {
                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                    }
                    else
                    {                        
                        // GetViewPermission combines the caller's filter with the user's view
                        // permissions into the WHERE clause actually used.
                        MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
                        
                    }

                    // On a failed read the error is logged and the read is repeated with a filter
                    // that matches nothing.
                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Update), MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                        MethodBase.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);
                        //Clear filter
                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                        // The sort is dropped too, so the fallback read does not depend on the
                        // SORT_String that may have caused the failure.
                        MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                        MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Update), MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                        // Whatever the fallback read left in the slot is handed back, and false
                        // tells the caller that the filtered read failed.
                        try
                        {
                            ListDataTable = this.WorkingDataTableForList[0];
                        }
                        catch
                        {
                        }

                        return false;
                    }
                    // The caller receives the same DataTable object held in the list slot.
                    ListDataTable = this.WorkingDataTableForList[0];
                    return true;
                }

                /// <summary>
                /// Re-reads the one record with ID_Values from the given view into ListDataTable,
                /// using the database passed in instead of the stored one.
                /// </summary>
                public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
                {
                    MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                }

                /// <summary>
                /// Loads an existing record by ID, including its accounting transaction, and puts
                /// the object into update mode.
                /// </summary>
                [ComVisible(true)]   
                public bool Get(int pID, DataBase pActiveDataBase)
                {
                    
                    _ID = pID;
                    ActiveDatabase = pActiveDataBase;
                    return GetProperties(ActionTypeENUM.ActionType_Update);
                }
                /// <summary>
                /// Does the same as Get but is hidden from COM.
                /// </summary>
                [ComVisible(false)]
                public bool GetByID(int pID,DataBase pActiveDataBase)
                {
                    _ID = pID;
                    ActiveDatabase = pActiveDataBase;
                    
                    return GetProperties(ActionTypeENUM.ActionType_Update);
                }
                /// <summary>
                /// Looks up the bank-transfer type ID by GUID and stores it in
                /// OA_TransactionTypesID; a result of 0 is logged as an error and returns false.
                /// </summary>
                private bool GetTransactionTypeForBanktransfer()
                {
                    OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'",
                                                                                  ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                    //ako management entries-to ne sa syotvetstvie
                    if (OA_TransactionTypesID == 0)
                    {
                        ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for bank transfers ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand,
                                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                    "GetProperties", "DORVOTRO_Accounting", 0);

                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Order matters: the linked transaction is loaded first (skipped by Duplicate and
                /// RealDelete), then the mode is set and fields cleared, read permission checked,
                /// the three slots read, the fields copied from row 0, and finally the options
                /// applied; _ID must be set beforehand.
                /// </summary>
                private bool GetProperties(ActionTypeENUM pUpdateAction,bool GetBOTransaction = true)
                {

                    if (GetBOTransaction)
                    {
                        if (!this.BOTransaction.Get(_ID, ActiveDatabase))
                        {
                            return false;
                        }
                    }

                    // The mode is set before ClearPublicVariables because that method resets _ID
                    // only for add-new; in update or delete mode _ID survives for the WHERE clause
                    // built below.
                    UpdateAction = pUpdateAction;
                    ClearPublicVariables();

                    // Returns false without logging an error, unlike the read failure below.
                    if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                    {
                        return false;
                    }
                    //DBPrepareCommand:
                    MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
                    MySaveDataToDatabase[0].TableName = TableName;
                    MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                    MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
                    // The filter is built from the integer _ID, so it selects at most one row by
                    // primary key.
                    MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                    MySaveDataToDatabase[0].ViewForPermission = ViewName;

                    MySaveDataToDatabase[1].TableName = TableName;
                    // DocumentalConfirm is read in its own slot, marked not for update, so it
                    // comes back to the fields without being part of the editable row.
                    MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT DocumentalConfirm FROM OA_Transactions";
                    MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

                    MySaveDataToDatabase[1].TableIsNotForUpdate = true;


                    // The RIGHT JOIN yields one row per option under the "Bank transfers" section,
                    // or a single row of NULLs when the section has no options; no rows at all
                    // means the section itself is missing.
                    MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] " +
                                                             "RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] " +
                                                             "WHERE [B].[SectionName]='Bank transfers'";

                    MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                    //DBReadData:
                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Update), MySaveDataToDatabase, WorkingDataTable,
                                                           ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                         ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                         "GetProperties", "DORVOTRO_Accounting", 0);


                        return false;
                    }

                    // From here DataTable_ and WorkingDataTable[0] are the same table, which is
                    // why SetProperties can write into DataTable_ and Update saves
                    // WorkingDataTable.
                    DataTable_ = WorkingDataTable[0];

                    // An existing record that no longer exists yields false without an error
                    // entry; in add-new mode an empty table is accepted.
                    if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
                    {
                        return false;
                    }

                    // PutInPublicVariables:
                    #region

                    //documentalConfirm
                    //Ostava ne publichna poneje ne bi trqbvalo da se promenq ot vun
                    if (WorkingDataTable[1].Rows.Count > 0)
                    {
                        _DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[1].Rows[0]["DocumentalConfirm"].ToString().Trim());
                    }



                    if (DataTable_.Rows.Count > 0)
                    {
                        // _ID is taken again from the row so it matches the stored key exactly.
                        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                        // A NULL document date leaves the server date set by ClearPublicVariables
                        // in both _DocumentDate and InitDocumentDate.
                        if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
                        {
                            _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                            InitDocumentDate = _DocumentDate;
                        }

                        // Values go into public fields or backing fields directly, so the lookups
                        // in the property setters do not run for these columns.
                        PayerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["PayerID"].ToString().Trim());
                        Payer = DataTable_.Rows[0]["Payer"].ToString().Trim();
                        _PayerCode = DataTable_.Rows[0]["PayerCode"].ToString().Trim();

                        PayerBankID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["PayerBankID"].ToString().Trim());
                        _PayerBankCode = DataTable_.Rows[0]["PayerBankCode"].ToString().Trim();
                        PayerBankName = DataTable_.Rows[0]["PayerBankName"].ToString().Trim();
                        PayerBankAccount = DataTable_.Rows[0]["PayerBankAccount"].ToString().Trim();

                        _TaxPayerCode = DataTable_.Rows[0]["TaxPayerCode"].ToString().Trim();

                        TaxPayerName = DataTable_.Rows[0]["TaxPayerName"].ToString().Trim();

                        ReceiverID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverID"].ToString().Trim());
                        Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
                        _ReceiverCode = DataTable_.Rows[0]["ReceiverCode"].ToString().Trim();


                        ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverBankID"].ToString().Trim());
                        _ReceiverBankCode = DataTable_.Rows[0]["ReceiverBankCode"].ToString().Trim();
                        ReceiverBankName = DataTable_.Rows[0]["ReceiverBankName"].ToString().Trim();
                        ReceiverBankAccount = DataTable_.Rows[0]["ReceiverBankAccount"].ToString().Trim();

                        TreasuryCode = DataTable_.Rows[0]["TreasuryCode"].ToString().Trim();

                        Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim(), 8);

                        Comment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
                        AdditionalInfo = DataTable_.Rows[0]["AdditionalInfo"].ToString().Trim();

                        OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());

                        // The loaded number is also kept in InitDocumentNumber for the
                        // DocumentDate setter.
                        DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
                        InitDocumentNumber = DocumentNumber;

                        // These three go through their property setters, so each one triggers
                        // database lookups that refresh the related account numbers, account names
                        // or cost centre name.
                        BankAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["BankAccountsID"].ToString().Trim());
                        ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverParentAccountsID"].ToString().Trim());

                        OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                    }


                    // Existing records pass true, so the receiver parent account loaded from the
                    // row is kept and only ReflectInformationInEntries is read from the options; a
                    // missing options section still makes the whole load fail.
                    if (!FillAccountsProps(WorkingDataTable[2], true))
                    {
                        return false;
                    }
                    #endregion
                    return true;
                }

                /// <summary>
                /// pBankAccount selects which owner bank account becomes the payer account; an
                /// empty string takes the first one.
                /// </summary>
                [ComVisible(true)]
                public bool AddNew(DataBase pActiveDataBase,string pBankAccount="")
                {
                    ActiveDatabase = pActiveDataBase;
                    return PrepareNewProperties(true,pBankAccount);
                }

                /// <summary>
                /// Loads an existing record without its transaction, starts a new empty
                /// transaction, then resets identity, date, number, amount and confirmation so that
                /// Update stores a new record; payer, receiver, accounts and texts are kept.
                /// </summary>
                public bool Duplicate(DataBase pActiveDataBase, int pID)
                {
                    ActiveDatabase = pActiveDataBase;
                    _ID = pID;
                    if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
                    {
                        return false;
                    }

                    BOTransaction.AddNew(ActiveDatabase,false);
                    //s chisti polqta koito kakto BankAccountsID veche je e nastroen
                    
                    _ID = 0;
                    // Assigned to the backing field, so the setter's renumbering is bypassed and
                    // the number is computed explicitly below.
                    _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
                    
                    Amount = 0;
                    DocumentNumber = this.GetNewNumericDocumentNumber(_DocumentDate);
                    _DocumentalConfirm = false;
                    // Set last, because GetProperties left the object in update mode.
                    this.UpdateAction = ActionTypeENUM.ActionType_Addnew;

                    return true;
                }


                /// <summary>
                /// Resets every field to zero or empty and the date to the server date; _ID is
                /// reset only in add-new mode.
                /// </summary>
                private void ClearPublicVariables()
                {
                    if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                    {
                        _ID = 0;
                    }
                    // A new record defaults to the database server's date, not the local clock.
                    _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
                    InitDocumentDate = _DocumentDate;
                    Payer = "";
                    
                    PayerID = 0;
                    _PayerCode = "";

                    PayerBankID = 0;
                    _PayerBankCode = "";
                    PayerBankName = "";
                    PayerBankAccount = "";

                    PayerBankID=0;
                    // These lines go through the PayerBankCode property, which also runs a bank
                    // name lookup for the empty code.
                    PayerBankCode="";
                    PayerBankName="";
                    PayerBankAccount="";
                    _TaxPayerCode = "";

                    ReceiverID = 0;
                    Receiver = "";
                    _ReceiverCode = "";

                    ReceiverBankID = 0;
                    _ReceiverBankCode = "";
                    ReceiverBankName = "";
                    ReceiverBankAccount = "";
                    TreasuryCode = "";
                    Amount = 0;
                    Comment = "";
                    AdditionalInfo = "";
                    OA_TransactionTypesID = 0;
                    DocumentNumber = 0;

                    // These assignments go through the property setters, so each runs a lookup by
                    // ID 0 and overwrites the related account number, account name or cost centre
                    // name with its result.
                    BankAccountsID = 0;
                    ReceiverParentAccountsID = 0;
                    OA_CostCentreID = 0;


                    _DocumentalConfirm = false;

                }

                /// <summary>
                /// Order: a new transaction is started, the mode set and fields cleared, owner and
                /// payer bank filled, the number computed, then the three slots are read and the
                /// options applied.
                /// </summary>
                private bool PrepareNewProperties(bool GetByID, string pBankAccount)
                {

                    //zadava zadavkite na ucharda  , v konstruktora na BO-TO
                    BOTransaction.AddNew(ActiveDatabase, false);
                   
                    UpdateAction = ActionTypeENUM.ActionType_Addnew;
                    

                    ClearPublicVariables();

                    // MyOwner must be loaded before its Code and bank accounts are used; the
                    // PayerCode setter then looks up the payer name.
                    MyOwner.Get(ActiveDatabase);
                    PayerCode = MyOwner.Code;
                    // With a requested account, the owner's bank account view is replaced by only
                    // the rows with that account number.
                    if(pBankAccount!="" && MyOwner.OwnerBankAccountsView.Rows.Count != 0)
                    {
                        MyOwner.OwnerBankAccountsView = MyOwner.OwnerBankAccountsView.Select("Account='" + pBankAccount + "'").CopyToDataTable();
                    }
                    // The first remaining owner account becomes the payer bank; with none, the
                    // payer bank fields stay empty from ClearPublicVariables.
                    if (MyOwner.OwnerBankAccountsView.Rows.Count > 0)
                    {
                        PayerBankID = MyDORVOTRO_Tools.GetIntValue(MyOwner.OwnerBankAccountsView.Rows[0]["OA_OwnerBankAccountsID"].ToString());
                        // The PayerBankCode setter also looks up a bank name, which the next line
                        // replaces with the name from the owner's view.
                        PayerBankCode =MyDORVOTRO_Tools.GetStringValue(MyOwner.OwnerBankAccountsView.Rows[0]["Bank code"].ToString());
                        PayerBankName =MyDORVOTRO_Tools.GetStringValue( MyOwner.OwnerBankAccountsView.Rows[0]["Bank name"].ToString());
                        PayerBankAccount =MyDORVOTRO_Tools.GetStringValue( MyOwner.OwnerBankAccountsView.Rows[0]["Account"].ToString());
                        _BankAccountsID = MyDORVOTRO_Tools.GetIntValue(MyOwner.OwnerBankAccountsView.Rows[0]["OA_AccountsID"].ToString());
                        // The BankAccount setter looks up the account ID again by account number,
                        // so _BankAccountsID ends up with that lookup's result rather than the
                        // value set on the line above.
                        BankAccount = MyDORVOTRO_Tools.GetStringValue(MyOwner.OwnerBankAccountsView.Rows[0]["Related accounting account"].ToString());
                        BankAccountName = MyDORVOTRO_Tools.GetStringValue(MyOwner.OwnerBankAccountsView.Rows[0]["Related accounting name"].ToString());
                    }

                    // Uses the server date just set by ClearPublicVariables, so the number is the
                    // next free one in the current year.
                    DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
                    
                   
                    //DBPrepareCommand:
                    MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
                    MySaveDataToDatabase[0].TableName = TableName;
                    MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                    MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
                    // Asking for ID 0 instead of an existing record gives slot 0 the table's
                    // columns without loading a stored transaction.
                    MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
                    MySaveDataToDatabase[0].ViewForPermission = ViewName;

                    // Slot 1 gets no query for a new record; it is only marked not for update
                    // after the clear call above.
                    MySaveDataToDatabase[1].TableIsNotForUpdate = true;

                    MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] " +
                                                             "RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] " + 
                                                             "WHERE [B].[SectionName]='Bank transfers'";
                    MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                                                          

                    //DBReadData:
                    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(((int)ActionTypeENUM.ActionType_Addnew), MySaveDataToDatabase, WorkingDataTable,
                                                           ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                         ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                         "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                    DataTable_ = WorkingDataTable[0];
                    
                    // New records pass false, so the receiver parent account is read from the
                    // options and its ID resolved.
                    if(!FillAccountsProps(WorkingDataTable[2],false))
                    {
                        return false;
                    }
                    return true;
                }
                
                /// <summary>
                /// Walks the bank-transfer option rows matching keys by exact text; with duplicate
                /// keys the last row wins; OmmitAccount true skips the receiver parent account and
                /// its ID lookup.
                /// </summary>
                private bool FillAccountsProps(DataTable ParDT,bool OmmitAccount=false)
                {
                    // No rows means the "Bank transfers" options section is missing, which is
                    // logged and makes loading fail.
                    if (ParDT.Rows.Count == 0)
                    {
                        ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[2].SQL_SELECT_String,
                                                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                    "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                    foreach (DataRow oneRow in ParDT.Rows)
                    {
                        if(!OmmitAccount)
                        {
                            if (oneRow["KeyName"].ToString() == "Receiver parent account")
                            {
                                _ReceiverParentAccount = oneRow["ValueString"].ToString();
                            }
                        }
                        // The option's text value is converted with GetBooleanValue.
                        if (oneRow["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                        {
                       
                            ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(oneRow["ValueString"].ToString());
                        }
                    }
                    // Existing records stop here, keeping the account IDs loaded from their row.
                    if(OmmitAccount)
                    {
                        return true;
                    }
                    DataTable tmpDataTable = new DataTable();
                    // The account number is trimmed and its quotes doubled by SQLText before being
                    // placed in the query.
                    if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] " + 
                            "WHERE [Account] IN (N'" + SQLText(_ReceiverParentAccount.Trim()) + "')",
                                                  tmpDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                    {
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                                                "PrepareNewProperties", "DORVOTRO_Accounting", 0);

                        return false;
                    }
                    // The untrimmed option value must equal the stored account number exactly;
                    // without a match _ReceiverParentAccountsID keeps its previous value.
                    foreach (DataRow oneRow in tmpDataTable.Rows)
                    {
                        if (oneRow["Account"].ToString() == _ReceiverParentAccount)
                        {
                            _ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(oneRow["OA_AccountsID"].ToString());
                        }
                       
                    }
                    return true;
                }



                /// <summary>
                /// Returns one more than the highest number used this calendar year by bank
                /// transfers, for example 42 when the year's highest is 41; it returns 0 when the
                /// transaction type cannot be found and also stores the type ID in
                /// OA_TransactionTypesID.
                /// </summary>
                public int GetNewNumericDocumentNumber(DateTime DocumentDate)
                {
                    Int32 Tmp_Year = DocumentDate.Year;

                    if (!GetTransactionTypeForBanktransfer())
                    {
                        return 0;
                    }
                    // The two bounds cover the whole calendar year of DocumentDate, including
                    // times on its last day, because the upper bound is the first day of the next
                    // year exclusive.
                    var SQLString = "SELECT MAX(NumericDocumentNumber) " +
                                   " FROM [OA_Transactions] " +
                                   " WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString()+
                                   " AND [DocumentDate]>='" + Tmp_Year.ToString() + "-1-1' " +
                                   "   AND [DocumentDate]<'" + (Tmp_Year + 1).ToString() + "-1-1'";

                                   return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue (SQLString,
                                                                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
                }
                /// <summary>
                /// Counts other bank transfers in the same calendar year that carry the given
                /// number; ExcludeOA_TransactionsID of 0 excludes nothing, and a missing
                /// transaction type returns false.
                /// </summary>
                public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID,DateTime DocumentDate, int NumericDocumentNumber)
                {

                    Int32 Tmp_Year = DocumentDate.Year;

                    if (!GetTransactionTypeForBanktransfer())
                    {
                        return false;
                    }

                    var SQLString = "SELECT COUNT(*) AS CNT " +
                                    " FROM [OA_Transactions] " +
                                    " WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() +
                                    " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                                    " AND [DocumentDate]>='" + Tmp_Year.ToString() + "-1-1' " +
                                    "   AND [DocumentDate]<'" + (Tmp_Year + 1).ToString() + "-1-1'" +
                                    (ExcludeOA_TransactionsID != 0 ? "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() : "");


                    int Tmp_Count = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLString,
                                                                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                    // Any count above zero means the number is taken.
                    if (Tmp_Count > 0)
                    {
                        return true;
                    }


                    return false;
                }

                /// <summary>
                /// Copies the fields into row 0 of the working table just before saving: zero IDs
                /// become NULL, TransactionDate follows DocumentDate, and the type ID is refreshed
                /// from the GUID.
                /// </summary>
                private bool SetProperties()
                {
                    // PutInPublicVariables:
                    if (DataTable_.Rows.Count == 0)
                    {
                        // No row to write into, so saving is refused and the record's ID and
                        // number are logged.
                        ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "",
                                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                "GetProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }

                    

                    // Refreshing the type here means the row is saved with the bank-transfer type
                    // even if OA_TransactionTypesID was changed from outside.
                    if (!GetTransactionTypeForBanktransfer())
                    {
                        return false;
                    }

                    DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
                    DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
                    // The transaction's date follows the document date only while it has no
                    // entries; once entries exist their transaction date is left alone.
                    if (this.BOTransaction.EntriesListView.Rows.Count == 0) 
                    {
                        BOTransaction.TransactionDate = _DocumentDate;
                    }

                    if (PayerID == 0)
                    {
                        DataTable_.Rows[0]["PayerID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["PayerID"] = PayerID;
                    }
                    DataTable_.Rows[0]["Payer"] = Payer;
                    DataTable_.Rows[0]["PayerCode"] = _PayerCode;

                    if (PayerBankID == 0)
                    {
                        DataTable_.Rows[0]["PayerBankID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["PayerBankID"] = PayerBankID;
                    }
                    DataTable_.Rows[0]["PayerBankCode"] = _PayerBankCode;
                    DataTable_.Rows[0]["PayerBankName"] = PayerBankName;
                    DataTable_.Rows[0]["PayerBankAccount"] = PayerBankAccount;


                    DataTable_.Rows[0]["TaxPayerCode"] = _TaxPayerCode;
                    DataTable_.Rows[0]["TaxPayerName"] = TaxPayerName;

                    if (ReceiverID == 0)
                    {
                        DataTable_.Rows[0]["ReceiverID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["ReceiverID"] = ReceiverID;
                    }
                    DataTable_.Rows[0]["Receiver"] = Receiver;
                    DataTable_.Rows[0]["ReceiverCode"] = _ReceiverCode;

                    if (ReceiverBankID == 0)
                    {
                        DataTable_.Rows[0]["ReceiverBankID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["ReceiverBankID"] = ReceiverBankID;
                    }
                    DataTable_.Rows[0]["ReceiverBankCode"] = _ReceiverBankCode;
                    DataTable_.Rows[0]["ReceiverBankName"] = ReceiverBankName;
                    DataTable_.Rows[0]["ReceiverBankAccount"] = ReceiverBankAccount;


                    DataTable_.Rows[0]["TreasuryCode"] = TreasuryCode; 
                    
                    DataTable_.Rows[0]["Amount"] = Amount;
                    DataTable_.Rows[0]["DocumentComment"] = Comment;
                    DataTable_.Rows[0]["AdditionalInfo"] = AdditionalInfo;
                    DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
                    DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
                    // The backing fields are used, so no setter lookups run while saving.
                    if (_BankAccountsID == 0)
                    {
                        DataTable_.Rows[0]["BankAccountsID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["BankAccountsID"] = _BankAccountsID;
                    }
                    if (_ReceiverParentAccountsID == 0)
                    {
                        DataTable_.Rows[0]["ReceiverParentAccountsID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["ReceiverParentAccountsID"] = _ReceiverParentAccountsID;
                    }
                    if (_OA_CostCentreID == 0)
                    {
                        DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
                    }
                    else
                    {
                        DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
                    }


                        return true;
                }

                /// <summary>
                /// Order: fields to row, action permission, evaluation limit, begin transaction,
                /// save the accounting transaction, take its ID into the row, save the row, commit;
                /// any failure after the begin rolls back.
                /// </summary>
                [ComVisible(true)]  
                public bool Update()
                {
                   if(!SetProperties())
                    {
                        return false;
                    }
                    if(!ActiveDatabase.IsActionEnable(UpdateAction,ViewName, TableName, DataTable_))
                    {
                        return false;
                    }


                    // CheckProperties is always passed ActionType_Update here, so its limit test
                    // uses the "more than 200" branch for new and existing records alike.
                    if(!CheckProperties(ActionTypeENUM.ActionType_Update))
                    {
                        return false;
                    }

                    
                    // The transaction objects on ActiveDatabase are passed by ref, so
                    // BOTransaction.Update and the row save below run inside the same transaction.
                    MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                    this.BOTransaction.ActionSource=GetType().Name;
                    // The accounting transaction is saved first because its ID becomes this
                    // record's ID.
                    if(!BOTransaction.Update(true, true))
                    {
                         MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                         return false;
                    }

                    _ID = BOTransaction.ID;
                    // WorkingDataTable[0] is the same table as DataTable_, so the row being saved
                    // gets the transaction's ID.
                    WorkingDataTable[0].Rows[0][IDFieldName] = _ID;


                    // The action is passed as an integer through GetHashCode, which for an
                    // int-based enum is its value.
                    ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

                    bool Tmp_OK;
                    
                    Tmp_OK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)ActionTypeENUM.ActionType_Update, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable,
                                                                      ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
                    if (!Tmp_OK)
                    {
                        // Rolled back before logging, and the logged text starts with the
                        // RecordVisualizer line.
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                                "DBUpdateAction", "DORVOTRO_Administrate", 0);

                        return false;
                    }
                    MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                    return true;
                }
   
                /// <summary>
                /// Deletes the record with ID pID through RealDelete.
                /// </summary>
                public bool Delete(int pID, DataBase pActiveDataBase)
                {
                    _ID=pID;
                    ActiveDatabase = pActiveDataBase;
                    return RealDelete();
                }
                /// <summary>
                /// Order: reload the row without its transaction, check delete permission, begin
                /// transaction, run the delete save for the slots, delete the accounting
                /// transaction, remove links, commit; failures before the link removal roll back.
                /// </summary>
                private bool RealDelete()
                {                    
                    // Delete mode keeps _ID through ClearPublicVariables, so the row is read by
                    // the requested ID.
                    if (!GetProperties(ActionTypeENUM.ActionType_Delete,false))
                    {
                        return false;
                    }
                    UpdateAction = ActionTypeENUM.ActionType_Delete;

                    if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                    {
                        return false;
                    }
                    


                    //Update from Src_Administrate
                    MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);



                    ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
                    // Slot 0 is marked to have only its permissions checked in this save.
                    MySaveDataToDatabase[0].OnlyCheckPermissions = true;

                    bool Tmp_OK;

                    Tmp_OK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)ActionTypeENUM.ActionType_Delete, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable,
                                                                      ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
                    if (!Tmp_OK)
                    {
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                                MethodBase.GetCurrentMethod().Name, "DORVOTRO_Administrate", 0);


                        return false;
                    }
                    this.BOTransaction.ActionSource = GetType().Name;
                    // The accounting transaction is deleted after the record's own delete step,
                    // inside the same transaction.
                    if(!BOTransaction.Delete(_ID, ActiveDatabase))
                    {
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                        return false;
                    }

                    // Removes links in both directions, where this record is either the linking or
                    // the linked transaction.
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID +
                            " OR [OA_TransactionsID]=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout,
                            false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);


                    MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);


                    return true;
                }



                /// <summary>
                /// Builds a one-line label for error messages, for example "OA_TransactionsID=15
                /// [42]" followed by a newline for ID 15 and number 42.
                /// </summary>
                private string RecordVisualizer()
                {
                    return IDFieldName + "=" + _ID + " [" + DocumentNumber + "]" + "\n";
                }

                /// <summary>
                /// Doubles single quotes so a value can sit inside a SQL string literal, turning
                /// it's into it''s; null becomes an empty string.
                /// </summary>
                private static string SQLText(string Value)
                {
                    return Value == null ? "" : Value.Replace("'", "''");
                }

                /// <summary>
                /// Only evaluation copies are limited: with 200 counted transactions adding is
                /// refused but updating is allowed, and with 201 both are refused; deletes are
                /// never checked.
                /// </summary>
                private bool CheckProperties(ActionTypeENUM UpdateAction)
                {
                        if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
                        {
                            // Counts every transaction that is not a start balance, of any type,
                            // not just bank transfers.
                            var Tmp_TransactionsCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0",ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                            if (((UpdateAction == ActionTypeENUM.ActionType_Addnew) &
                                (MyDORVOTRO_Tools.GetIntValue(Tmp_TransactionsCount) >= 200))
                                ||
                                ((UpdateAction == ActionTypeENUM.ActionType_Update) &
                                (MyDORVOTRO_Tools.GetIntValue(Tmp_TransactionsCount) > 200)))
                            {
                                ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "",
                                                            ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
                                                            MethodBase.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);

                                return false;
                            }

                        }

                    return true;
                }
        #endregion

                /// <summary>
                /// Removes all entries of the linked transaction in memory and clears its comment;
                /// nothing is stored until Update saves the transaction.
                /// </summary>
                public bool  ClearTransactionEntries()
                {
                        // Rows are deleted from the end so the remaining indexes stay valid while
                        // the loop runs.
                        for (int i = this.BOTransaction.EntriesListView.Rows.Count - 1; i >= 0; i--)
                        {
                            this.BOTransaction.EntriesListView.Rows[i].Delete();
                        }
                        // AcceptChanges makes the deletions final in the table, so the deleted
                        // rows no longer appear as pending changes.
                        this.BOTransaction.EntriesListView.AcceptChanges();
                        this.BOTransaction.TransactionComment = "";
                        return true;
                }

                /// <summary>
                /// Builds the two-entry posting for the transfer in memory: the bank account is
                /// credited with Amount and the receiver's account under the receiver parent
                /// account is debited with the same Amount; Update stores it.
                /// </summary>
                public bool  CreateTransactionEntries()
                {
                    // The table is emptied first so the new entries sit at indexes 0 and 1, which
                    // the lines below rely on.
                    if(this.BOTransaction.EntriesListView.Rows.Count>0)
                    {
                        this.BOTransaction.EntriesListView.Clear();
                    }
                    // Comment and AdditionalInfo are joined with one space, so "Rent" and "" give
                    // "Rent " with a trailing space.
                    this.BOTransaction.TransactionComment = this.Comment.Trim() + " " + this.AdditionalInfo.Trim();
                    this.BOTransaction.TransactionDocumentNumber = this.DocumentNumber.ToString();
                    this.BOTransaction.TransactionTypeGUID = this.GUID;
                    this.BOTransaction.TransactionDelay = false;
                    DataRow Tmp_NewRow = this.BOTransaction.EntriesListView.NewRow();
                    this.BOTransaction.EntriesListView.Rows.Add(Tmp_NewRow);
                    // The first entry is the bank side and carries the cost centre.
                    this.BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = this._BankAccountsID;
                    this.BOTransaction.EntriesListView.Rows[0]["Credit amount"] = this.Amount;
                    this.BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = this._OA_CostCentreID;
                    Tmp_NewRow = this.BOTransaction.EntriesListView.NewRow();
                    this.BOTransaction.EntriesListView.Rows.Add(Tmp_NewRow);
                    // The debit account is found from the receiver parent account ID, the
                    // debtor/creditor category and ReceiverID.
                    this.BOTransaction.EntriesListView.Rows[1]["OA_AccountsID"] = MyAccount.GetAccountByParent(this._ReceiverParentAccountsID, AccountCategoryENUM.DebitorCreditor, this.ReceiverID, ActiveDatabase, true, false);
                    this.BOTransaction.EntriesListView.Rows[1]["Debit amount"] = this.Amount;
                    
                    return true;
                }


                #region "Public properties"
                /// <summary>
                /// Read-only; it changes only through loading, Update (which takes the
                /// transaction's ID) and Duplicate (which resets it to 0).
                /// </summary>
                public int ID
                {
                    get { return _ID; }
                }

                /// <summary>
                /// Read-only outside the class, loaded from its own query slot.
                /// </summary>
                public bool DocumentalConfirm
                {
                    get { return _DocumentalConfirm; }
                }

                /// <summary>
                /// Setting the code also looks up the tax payer name by that code; an unknown code
                /// gives whatever the lookup returns for no match.
                /// </summary>
                public string TaxPayerCode
                {
                    get { return _TaxPayerCode; }
                    set 
                    {
                        _TaxPayerCode = value;
                        TaxPayerName = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor", "[Code]=N'" + SQLText(value) + "'",ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }

                }

                /// <summary>
                /// Setting the code also looks up the payer name from the owner parameters.
                /// </summary>
                public string PayerCode
                {
                    get { return _PayerCode; }
                    set
                    {
                        _PayerCode = value;
                        Payer = MyDORVOTRO_Tools.GetValue("OwnerName", "OA_Parameters", "[OwnerCode]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }

                }

                /// <summary>
                /// Setting the code also looks up the payer bank name.
                /// </summary>
                public string PayerBankCode
                {
                    get { return _PayerBankCode; }
                    set
                    {
                        _PayerBankCode = value;

                        PayerBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }

                }

                /// <summary>
                /// Setting the code runs two lookups, one for the receiver's ID and one for its
                /// name.
                /// </summary>
                public string ReceiverCode
                {
                    get { return _ReceiverCode; }
                    set
                    {
                        _ReceiverCode = value;
                        ReceiverID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorID", "OA_DebitorCreditor", "[Code]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                        Receiver = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor", "[Code]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }

                }
                /// <summary>
                /// Setting the code runs two lookups, one for the receiver bank's ID and one for
                /// its name.
                /// </summary>
                public string ReceiverBankCode
                {
                    get { return _ReceiverBankCode; }
                    set
                    {
                        _ReceiverBankCode = value;
                        ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_BanksID", "OA_Banks", "[Code]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                        ReceiverBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                    
                }

                /// <summary>
                /// Setting the ID also looks up the cost centre name; SetProperties stores the ID.
                /// </summary>
                public int OA_CostCentreID
                {
                    get { return _OA_CostCentreID; }

                    set
                    {
                        _OA_CostCentreID = value;
                        _CostCentreName = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "[OA_CostCentreID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                

                }

                /// <summary>
                /// Setting the name looks up the cost centre ID by that name, the reverse of the
                /// OA_CostCentreID setter.
                /// </summary>
                public string CostCentreName
                {
                    get { return _CostCentreName; }
                    set
                    {
                        _CostCentreName = value;
                        _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "[Name]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                    }
                }

                /// <summary>
                /// Setting the account number looks up its account ID and name, keeping
                /// _BankAccountsID consistent with it.
                /// </summary>
                public string BankAccount
                {
                    get { return _BankAccount; }
                    set
                    {
                        _BankAccount = value;
                        _BankAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                        BankAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                }

                /// <summary>
                /// Setting the account number looks up its account ID and name, so
                /// CreateTransactionEntries and SetProperties use the matching ID.
                /// </summary>
                public string ReceiverParentAccount
                {
                    get { return _ReceiverParentAccount; }
                    set
                    {
                        _ReceiverParentAccount = value;
                        _ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                        ReceiverParentAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SQLText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                }




                /// <summary>
                /// Setting the ID looks up the account number and name, the reverse of the
                /// BankAccount setter.
                /// </summary>
                public int BankAccountsID
                {
                    get { return _BankAccountsID; }
                    set 
                    {
                        _BankAccountsID = value;
                        _BankAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        BankAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                }
                /// <summary>
                /// Setting the ID looks up the account number and name, the reverse of the
                /// ReceiverParentAccount setter.
                /// </summary>
                public int ReceiverParentAccountsID
                {
                    get { return _ReceiverParentAccountsID; }
                    set
                    {
                        _ReceiverParentAccountsID = value;
                        _ReceiverParentAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        ReceiverParentAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    }
                }
          
                #endregion
    }
}

/*
 * Loads, edits, saves and deletes one cash income order row in OA_Transactions, and reads lists of
 * such orders from a view. Get, GetByID, AddNew and Duplicate set ActiveDatabase and fill the
 * private fields, through GetProperties or PrepareNewProperties, into the three-slot
 * MySaveDataToDatabase and WorkingDataTable arrays. Callers then set properties and call Update,
 * which copies the fields into DataTable_, saves BOTransaction first to get the shared ID, and
 * then saves the order row inside one database transaction. Delete reloads the record and removes
 * the order row, its transaction and its link rows in one transaction. Many setters query the
 * database to keep an ID and its display text in step, so ActiveDatabase must be set before they
 * are used.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so the public fields, properties and methods below are what COM clients can
    /// reach.
    /// </summary>
    [ComVisible(true)]
    public class CashIncomeOrder
    {
        /// <summary>
        /// Assigned by every entry method (ListFillData, Get, GetByID, AddNew, Duplicate, Delete);
        /// the lookup setters and the numbering methods dereference it, so it must be set before
        /// they run.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Matched against OA_TransactionTypes.[GUID] to find this document type's ID, and copied
        /// into BOTransaction.TransactionTypeGUID when entries are built.
        /// </summary>
        private string GUID = "E37A63A5-4A78-4A8A-870F-1D59AC9DC0AD";
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// The single order row being edited; after a load it refers to the same table as
        /// WorkingDataTable[0], and SetProperties writes into its Rows[0].
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// ViewName is used for reading and permission checks, TableName for the row that is
        /// written; IDFieldName is the key column in both.
        /// </summary>
        public string ViewName = "ViewOA_CashIncomeOrders";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// Mode chosen by the load method: Addnew after AddNew or Duplicate, Update after Get or
        /// GetByID, Delete after Delete; the DocumentDate setter, ClearPublicVariables and Update
        /// all branch on it.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
        /// <summary>
        /// The accounting transaction that shares its key with the order; Update saves it before
        /// the order row, and RealDelete deletes it after the order row.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        private Account MyAccount = new Account();

        /// <summary>
        /// Selects the same columns that SetProperties writes; the WHERE clause is kept separately
        /// in the struct slot.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[OA_CashflowCategoriesID],[AdditionalInfo],[PayerID],[OA_AccountsID],[OA_CurrenciesID],[OA_CostCentreID],[NumericDocumentNumber],[Payer],[PurposeCode],[TransactionReceiverCashAccountInRegisterCurrencyID],[TransactionReceiverCashAccountInOtherCurrencyID],[Amount],[DocumentComment],[DocumentalConfirm],[Delay],[IsStartBalance] FROM OA_Transactions";

        private bool _DocumentalConfirm;
        private int _ID;
        private int _PayerID;
        private string _Payer;
        private int _OA_CurrenciesID;
        private string _Currency;
        private int _OA_CostCentreID;
        private string _CostCentreName;
        private int _CashAccountInRegisterCurrencyID;
        private string _CashAccountInRegisterCurrency;
        private int _CashAccountInOtherCurrencyID;
        private string _CashAccountInOtherCurrency;
        private int _OA_CashflowCategoriesID;
        private string _CashflowCategories;
        private int _OA_AccountsID;
        private string _CorrAccount;
        private string _CorrAccountName;
        private DateTime _DocumentDate;
        private Tools MyTools = new Tools();
        /// <summary>
        /// InitDocumentDate and InitDocumentNumber keep the values as loaded, so the DocumentDate
        /// setter can restore the original number when an edited order is moved back into its
        /// loaded year.
        /// </summary>
        private DateTime InitDocumentDate;
        private int InitDocumentNumber;

        /// <summary>
        /// Setting this resolves the account through Account.Get and fills the account number and
        /// name with it; if the lookup fails, all three fields keep their previous values.
        /// </summary>
        public int OA_AccountsID
        {
            get { return _OA_AccountsID; }
            set
            {
                Account LoadAccounts = new Account();
                if (LoadAccounts.Get(value, this.ActiveDatabase))
                {
                    _OA_AccountsID = LoadAccounts.ID;
                    _CorrAccount = LoadAccounts.AccountNumber;
                    _CorrAccountName = LoadAccounts.AccountName;
                }
            }
        }

        public string CorrAccountName
        {
            get { return _CorrAccountName; }
        }


        public DateTime DocumentDate
        {
            get { return _DocumentDate; }
            // Numbers restart each calendar year, so a year change renumbers the order. For a new
            // order numbered 15 in year Y, another date in Y keeps 15, while a date in Y+1 asks
            // for the next free Y+1 number. For a loaded order numbered 7 in year Y, a date in Y+1
            // gets a new number, and any later date back in Y restores 7. The comparison uses the
            // old _DocumentDate, so _DocumentDate is assigned only after the number is chosen.
            set
            {
                if (this.UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                }
                else
                {
                    if (InitDocumentDate.Year == value.Year)
                        DocumentNumber = InitDocumentNumber;
                    else
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                }
                _DocumentDate = value;
            }
        }



        /// <summary>
        /// Wraps ListFillData with a fresh table; on failure the returned table is whatever
        /// ListRefresh left in it.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }


        /// <summary>
        /// Prepares the one-slot list read against the view and stores the database; it must run
        /// before ListRefresh, which dereferences MySaveDataToDatabaseForList. The WHERE_String set
        /// here is replaced in ListRefresh by the permission-filtered one.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            this.ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];


            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }




        /// <summary>
        /// The list path has its own struct and table arrays, so reading a list does not disturb a
        /// record loaded through MySaveDataToDatabase and WorkingDataTable.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;




        /// <summary>
        /// Builds the WHERE clause from permissions: if the view is not readable it becomes "1=2",
        /// which matches no rows and so yields an empty table that still has the view's columns;
        /// otherwise GetViewPermission combines the caller's filter with the view's permission. The
        /// adapters are passed by ref and kept in fields between refreshes.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;


            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                // After a failed read, the error is logged and the view is read again with "1=2"
                // and no ORDER BY, so the caller still gets an empty table of the right shape
                // while false is returned.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                try { ListDataTable = WorkingDataTableForList[0]; }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];

            return true;
        }




        /// <summary>
        /// Refreshes the one list row whose key is ID_Values from the database; the ActiveDatabase
        /// and ViewName parameters shadow the fields, and the key column passed down is this
        /// class's IDFieldName field.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }



        /// <summary>
        /// Looks up the type ID by GUID and stores it in the public OA_TransactionTypesID; a result
        /// of 0 means the type row is missing, which is logged and returns false. Numbering, the
        /// duplicate-number check and SetProperties each call this first.
        /// </summary>
        private bool GetTransactionTypeForCashDeskInOrder()
        {
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + this.GUID + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for cash desk in orders ([GUID]='" + this.GUID + "') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads an existing order in Update mode, including its BOTransaction; false means the
        /// transaction, the permission check or the order row failed.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            this._ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }


        /// <summary>
        /// Runs the same steps as Get.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            this._ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }


        /// <summary>
        /// Set on every load from the "Always reflect information in accounting entries after
        /// performing a managerial operation" option in FillAccountsProps and exposed for callers.
        /// </summary>
        public bool ReflectInformationInEntries;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed to the matching commit or rollback, so both
        /// calls see the same value.
        /// </summary>
        private bool IsExternalDBTransaction = false;


        /// <summary>
        /// Order matters: BOTransaction is loaded first (Duplicate skips it), then the mode is set
        /// and fields reset, then three slots are read: 0 is the editable order row, 1 a read-only
        /// copy of DocumentalConfirm, and 2 the system options of the "Cash income orders" section.
        /// Outside Addnew a missing row returns false without an error being logged.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetBOTransaction = true)
        {
            if (GetBOTransaction)
                if (!BOTransaction.Get(_ID, ActiveDatabase)) return false;


            // UpdateAction must be set before ClearPublicVariables, which keeps _ID only when the
            // mode is not Addnew, so the requested ID survives the reset.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            // MySaveDataToDatabase is shared by every load and by RealDelete, which sets
            // OnlyCheckPermissions on slot 0; this call comes before the slots are refilled.
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            this.MySaveDataToDatabase[0].TableName = TableName;
            this.MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            this.MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // Built from the integer _ID, so only digits enter the SQL text.
            this.MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + this._ID.ToString();
            this.MySaveDataToDatabase[0].ViewForPermission = ViewName;

            this.MySaveDataToDatabase[1].TableName = TableName;
            this.MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT DocumentalConfirm FROM OA_Transactions";
            this.MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + this._ID.ToString();
            this.MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            // The RIGHT JOIN keeps each section row B even when it has no child options, with null
            // KeyName and ValueString in that case, so FillAccountsProps can see rows without
            // finding any known key.
            this.MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Cash income orders'";
            this.MySaveDataToDatabase[2].TableIsNotForUpdate = true;


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0) return false;


            // With no stored row, DocumentalConfirm stays false from ClearPublicVariables.
            if (WorkingDataTable[1].Rows.Count > 0)
                this._DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[1].Rows[0]["DocumentalConfirm"].ToString().Trim());


            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                // A null DocumentDate keeps the server time set by ClearPublicVariables as both
                // the current and the initial date.
                if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
                {
                    _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                    InitDocumentDate = _DocumentDate;

                }
                _OA_CashflowCategoriesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CashflowCategoriesID"].ToString().Trim());
                Appendix = DataTable_.Rows[0]["AdditionalInfo"].ToString().Trim();
                Base = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
                _PayerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["PayerID"].ToString().Trim());
                // This and the currency, cost centre and cash account assignments below go through
                // property setters, which also run lookups to fill the matching names; the
                // underscored fields are assigned directly and skip them.
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());
                OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
                // A stored currency of 0 or null falls back to the database's register currency.
                if (OA_CurrenciesID == 0) OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
                OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                // DocumentNumber is a plain field, so loading it does not trigger the year logic
                // of DocumentDate; its value is kept as InitDocumentNumber for that setter.
                DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
                InitDocumentNumber = DocumentNumber;
                _Payer = DataTable_.Rows[0]["Payer"].ToString().Trim();
                PurposeCode = DataTable_.Rows[0]["PurposeCode"].ToString().Trim();
                CashAccountInRegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"].ToString().Trim());
                CashAccountInOtherCurrencyID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"].ToString().Trim());
                Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim(), 8);
             }

            // With OmmitAccount true, only ReflectInformationInEntries is taken from the options,
            // so the cash account IDs just read from the row are kept; an empty options table
            // still fails the load.
            if (!FillAccountsProps(WorkingDataTable[2], true)) return false;

            return true;

        }


        /// <summary>
        /// Starts a new unsaved order; see PrepareNewProperties for the defaults.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            this.ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties();
        }

        /// <summary>
        /// Copies an existing order into a new one: the source is loaded without its BOTransaction,
        /// then a new transaction is started and the ID, date (server time), amount, number (next
        /// in the server date's year) and DocumentalConfirm are reset, while payer, accounts,
        /// currency and texts are kept. DataTable_ still holds the source row; with _ID at 0,
        /// SetProperties later resets DocumentalConfirm, Delay and IsStartBalance in it.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            this.ActiveDatabase = pActiveDataBase;

            this._ID = pID;

            if (!GetProperties(ActionTypeENUM.ActionType_Update, false)) return false;

            this.BOTransaction.AddNew(this.ActiveDatabase, false);
            this._ID = 0;
            this._DocumentDate = MyTools.GetServerDateTime(this.ActiveDatabase);
            this.Amount = 0;
            this.DocumentNumber = GetNewNumericDocumentNumber(this._DocumentDate);
            this._DocumentalConfirm = false;

            this.UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }


        /// <summary>
        /// Resets every editable value before a load or a new order. _ID is kept unless the mode is
        /// Addnew, and the date becomes the server time. OA_CurrenciesID, OA_CostCentreID and both
        /// cash account IDs are assigned through their setters, which run lookups for 0, so
        /// ActiveDatabase must already be set. OA_TransactionTypesID is zeroed so it is looked up
        /// again.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                _ID = 0;
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            InitDocumentDate = _DocumentDate;
            _OA_CashflowCategoriesID = 0;
            Appendix = "";
            Base = "";
            _OA_AccountsID = 0;
            _CorrAccount = "";
            _CorrAccountName = "";
            OA_CurrenciesID = 0;
            OA_CostCentreID = 0;
            DocumentNumber = 0;
            _Payer = "";
            _PayerID = 0;
            PurposeCode = "";
            CashAccountInRegisterCurrencyID = 0;
            CashAccountInOtherCurrencyID = 0;
            OA_TransactionTypesID = 0;
            Amount = 0;
            _DocumentalConfirm = false;
        }

        /// <summary>
        /// Order matters: BOTransaction is started anew, the mode becomes Addnew before
        /// ClearPublicVariables so _ID becomes 0, and the first number is taken for the server
        /// date's year. Slot 0 selects WHERE ID = 0, which matches no stored order; slot 1 is
        /// marked read-only with no query; slot 2 reads the options, and FillAccountsProps then
        /// fills the default cash accounts from them.
        /// </summary>
        private bool PrepareNewProperties()
        {
            this.BOTransaction.AddNew(this.ActiveDatabase, false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;


            ClearPublicVariables();
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            this.MySaveDataToDatabase[0].TableName = TableName;
            this.MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            this.MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            this.MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            this.MySaveDataToDatabase[0].ViewForPermission = ViewName;

            this.MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            this.MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Cash income orders'";
            this.MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }


            DataTable_ = WorkingDataTable[0];

            if (!FillAccountsProps(WorkingDataTable[2], false)) return false;

            return true;

        }

        /// <summary>
        /// An empty options table logs error 51208 and returns false. Keys are matched by exact
        /// text, and a key that appears twice leaves its last value. Unless OmmitAccount is set,
        /// both option values are then resolved to account IDs with one IN query; e.g. values A1
        /// and A2 give IN (N'A1',N'A2'), and a returned row whose Account equals A1 sets the
        /// register-currency ID.
        /// </summary>
        private bool FillAccountsProps(DataTable ParDT, bool OmmitAccount = false)
        {
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[2].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            foreach (DataRow mDR in ParDT.Rows)
            {
                if (!OmmitAccount)
                {
                    if (mDR["KeyName"].ToString() == "Cash desk account in register currency")
                    {
                        _CashAccountInRegisterCurrency = mDR["ValueString"].ToString();
                    }
                    if (mDR["KeyName"].ToString() == "Cash account in other currency")
                    {
                        _CashAccountInOtherCurrency = mDR["ValueString"].ToString();
                    }
                }
                if (mDR["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                {
                    ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(mDR["ValueString"].ToString());
                }

            }

            if (OmmitAccount) return true;


            {
                DataTable mDT = new DataTable();
                // SqlText doubles single quotes, so a value such as O'B is sent as O''B and stays
                // inside the string literal.
                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" + SqlText(_CashAccountInRegisterCurrency.Trim()) + "',N'" + SqlText(_CashAccountInOtherCurrency.Trim()) + "')", mDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                    return false;
                }

                foreach (DataRow mDR in mDT.Rows)
                {
                    // A returned account matching neither stored value leaves both IDs as they
                    // were.
                    if (mDR["Account"].ToString() == _CashAccountInRegisterCurrency) _CashAccountInRegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(mDR["OA_AccountsID"].ToString());
                    if (mDR["Account"].ToString() == _CashAccountInOtherCurrency) _CashAccountInOtherCurrencyID = MyDORVOTRO_Tools.GetIntValue(mDR["OA_AccountsID"].ToString());
                }
            }
            return true;
        }




        /// <summary>
        /// Returns the highest number already used by this document type in the date's calendar
        /// year plus one: if year Y's maximum is 41, the result is 42. The range &gt;= 'Y-1-1' and
        /// &lt; 'Y+1-1-1' covers the whole of year Y. Returns 0 when the type cannot be found, and
        /// leaves OA_TransactionTypesID set as a side effect.
        /// </summary>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            var CurrentYear = DocumentDate.Year;
            if (!GetTransactionTypeForCashDeskInOrder()) return 0;

            var SQL = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]="
                + OA_TransactionTypesID.ToString() + " AND [DocumentDate]>='"
                + CurrentYear.ToString() + "-1-1' AND [DocumentDate]<'"
                + (CurrentYear + 1).ToString() + "-1-1'";

            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>
        /// Counts orders of this type in the date's calendar year that already use
        /// NumericDocumentNumber. A non-zero ExcludeOA_TransactionsID leaves that row out, so a
        /// saved order numbered 42 does not clash with itself; 0 adds no exclusion, for unsaved
        /// orders. Returns false when the type cannot be found.
        /// </summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            var CurrentYear = DocumentDate.Year;
            if (!GetTransactionTypeForCashDeskInOrder()) return false;

            var SQL = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() + " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString()
                + " AND [DocumentDate]>='" + CurrentYear.ToString() + "-1-1' AND [DocumentDate]<'" + (CurrentYear + 1).ToString() + "-1-1'"
                + (ExcludeOA_TransactionsID != 0 ? "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() : "");

            var cnt = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (cnt > 0) return true;

            return false;
        }



        /// <summary>
        /// Copies the fields into DataTable_.Rows[0]; with no row it logs error 51146 and returns
        /// false, and a missing transaction type also stops it. Nullable keys with value 0 are
        /// written as DBNull, while OA_AccountsID is written as is.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (!GetTransactionTypeForCashDeskInOrder()) return false;


            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            // TransactionDate always mirrors DocumentDate; BOTransaction's date follows it only
            // while that transaction has no entries.
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            if (this.BOTransaction.EntriesListView.Rows.Count == 0)
                this.BOTransaction.TransactionDate = _DocumentDate;


            if (_OA_CashflowCategoriesID == 0)
                DataTable_.Rows[0]["OA_CashflowCategoriesID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CashflowCategoriesID"] = _OA_CashflowCategoriesID;
            DataTable_.Rows[0]["AdditionalInfo"] = Appendix;
            DataTable_.Rows[0]["DocumentComment"] = Base;
            if (_PayerID == 0)
                DataTable_.Rows[0]["PayerID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["PayerID"] = _PayerID;
            DataTable_.Rows[0]["Payer"] = _Payer;
            DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;
            if (_OA_CurrenciesID == 0)
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;

            if (_OA_CostCentreID == 0)
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;

            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            DataTable_.Rows[0]["PurposeCode"] = PurposeCode;
            if (_CashAccountInRegisterCurrencyID == 0)
                DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"] = _CashAccountInRegisterCurrencyID;

            if (_CashAccountInOtherCurrencyID == 0)
                DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"] = _CashAccountInOtherCurrencyID;

            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            DataTable_.Rows[0]["Amount"] = Amount;

            // Defaults are written only for an unsaved order, so editing keeps the stored
            // DocumentalConfirm, Delay and IsStartBalance.
            if (_ID == 0)
            {
                DataTable_.Rows[0]["DocumentalConfirm"] = false;
                DataTable_.Rows[0]["Delay"] = false;
                DataTable_.Rows[0]["IsStartBalance"] = 0;
            }

            return true;
        }




        /// <summary>
        /// Runs SetProperties, the permission check and CheckProperties, then opens a transaction.
        /// BOTransaction is saved first because its ID becomes the order's key; the order row is
        /// saved next, and any failure rolls everything back. A BOTransaction failure returns false
        /// without an error being logged here.
        /// </summary>
        public bool Update()
        {
            // SetProperties runs before the permission check so that IsActionEnable sees the row
            // as it will be saved. A failure there stops the save before anything is written.
            if (!SetProperties()) return false;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            if (!CheckProperties(UpdateAction)) return false;

            this.MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout);

            this.BOTransaction.ActionSource = this.GetType().Name;
            if (!this.BOTransaction.Update(true, true))
            {
                this.MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                return false;
            }

            // The order and its transaction share one key; for a new order this is where the row
            // gets its ID. WorkingDataTable[0] is the same table as DataTable_.
            _ID = BOTransaction.ID;
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;


            // Applies the view permission for the current action code to the struct slots before
            // the save.
            this.ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            var mResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (!mResult)
            {
                this.MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            // Commits only after both the transaction and the order row are saved.
            this.MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Reloads the order in Delete mode, including its BOTransaction, so the permission check
        /// in RealDelete sees the stored row; an unreadable or missing row stops before anything is
        /// removed.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            this._ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete)) return false;

            return RealDelete();
        }



        /// <summary>
        /// Inside one transaction, the order row is removed first through the struct save with
        /// OnlyCheckPermissions set on slot 0, then BOTransaction with the same ID, then the link
        /// rows; any failure before the link step rolls back and returns false.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            this.MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans, this.ActiveDatabase.CommandTimeout);

            this.ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            this.MySaveDataToDatabase[0].OnlyCheckPermissions = true;

            var mResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (!mResult)
            {
                this.MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }


            this.BOTransaction.ActionSource = this.GetType().Name;
            if (!this.BOTransaction.Delete(_ID, this.ActiveDatabase))
            {
                this.MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);
                return false;
            }

            // Removes links where this ID is on either side of the link.
            this.MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + this._ID + " OR [OA_TransactionsID]=" + this._ID, this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, this.ActiveDatabase.ConnectionTimeout, false, this.ActiveDatabase.oCeTrans, this.ActiveDatabase.oTrans, 0, "", "");

            this.MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, this.ActiveDatabase.isDBCompactEdition, ref this.ActiveDatabase.oCeTrans, ref this.ActiveDatabase.oTrans);

            return true;
        }



        /// <summary>
        /// Builds the prefix for error texts: _ID 17 with DocumentNumber 42 gives
        /// "OA_TransactionsID=17 [42]" and a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + this._ID.ToString() + " [" + this.DocumentNumber + "]\n";
        }


        /// <summary>
        /// Doubles each single quote for use inside an N'...' literal; null is returned as null.
        /// </summary>
        private string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }



        /// <summary>
        /// Applies only to an evaluation copy and not to deletes: transactions that are not start
        /// balances are counted, a new order is refused at 200 or more (199 still allows one more),
        /// and an edit only above 200. In all other cases it returns true.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string cnt = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(cnt) >= 200) ||
                    (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(cnt) > 200))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Deletes from the last row to the first so the indexes still to be visited stay valid,
        /// and AcceptChanges then removes the deleted rows from the table. Always returns true.
        /// </summary>
        public bool ClearTransactionEntries()
        {
            for (int i = this.BOTransaction.EntriesListView.Rows.Count - 1; i >= 0; i--)
                this.BOTransaction.EntriesListView.Rows[i].Delete();
            this.BOTransaction.EntriesListView.AcceptChanges();

            this.BOTransaction.TransactionComment = "";
            return true;
        }


        /// <summary>
        /// Rebuilds the entry list as exactly two rows: row 0 debits Amount to a cash account
        /// chosen by currency, and row 1 carries the order's account with no amount set here. The
        /// comment is both texts trimmed and joined by a space, so "A" and "B" give "A B", and two
        /// empty texts give a single space.
        /// </summary>
        public bool CreateTransactionEntries()
        {
            if (this.BOTransaction.EntriesListView.Rows.Count > 0)
                this.BOTransaction.EntriesListView.Clear();

            this.BOTransaction.TransactionComment = Appendix.Trim() + " " + Base.Trim();
            this.BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            this.BOTransaction.TransactionTypeGUID = GUID;
            this.BOTransaction.TransactionDelay = false;

            DataRow newTransactionRow = this.BOTransaction.EntriesListView.NewRow();
            this.BOTransaction.EntriesListView.Rows.Add(newTransactionRow);
            this.BOTransaction.EntriesListView.Rows[0]["Debit amount"] = Amount;
            // The currency code is looked up again from _OA_CurrenciesID; only the code "GEL"
            // selects the register-currency cash account, any other code selects the
            // other-currency one.
            if (MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "OA_CurrenciesID=" + _OA_CurrenciesID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) == "GEL")
                this.BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _CashAccountInRegisterCurrencyID;
            else
                this.BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _CashAccountInOtherCurrencyID;
            this.BOTransaction.EntriesListView.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            this.BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            if (_OA_CashflowCategoriesID == 0)
                this.BOTransaction.EntriesListView.Rows[0]["OA_CashflowCategoriesID"] = DBNull.Value;
            else
                this.BOTransaction.EntriesListView.Rows[0]["OA_CashflowCategoriesID"] = _OA_CashflowCategoriesID;

            newTransactionRow = this.BOTransaction.EntriesListView.NewRow();
            this.BOTransaction.EntriesListView.Rows.Add(newTransactionRow);
            this.BOTransaction.EntriesListView.Rows[1]["OA_AccountsID"] = OA_AccountsID;

            return true;
        }



        /// <summary>
        /// Set by loads and by Update once the transaction has its ID; 0 for an unsaved order.
        /// </summary>
        public int ID { get { return _ID; } }

        /// <summary>
        /// Read from the stored row on load; a new or duplicated order starts with false.
        /// </summary>
        public bool DocumentalConfirm { get { return _DocumentalConfirm; } }

        /// <summary>
        /// Setting Payer alone leaves PayerID unchanged.
        /// </summary>
        public string Payer
        {
            get { return _Payer; }
            set { _Payer = value; }
        }

        public int PayerID
        {
            get { return _PayerID; }
            // Also fills Payer from OA_DebitorCreditor.Name, so ActiveDatabase must be set first.
            set
            {
                _PayerID = value;
                _Payer = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor", "[OA_DebitorCreditorID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string Currency
        {
            get { return _Currency; }
            // Currency and OA_CurrenciesID form a pair: each setter stores its value and looks up
            // the other side. The text is escaped with SqlText before it is put in the query.
            set
            {
                _Currency = value;
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            // Looks up the currency code for the ID and stores it in _Currency.
            set
            {
                _OA_CurrenciesID = value;
                _Currency = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            // Also looks up the cost centre name; CostCentreName below does the reverse lookup by
            // name.
            set
            {
                _OA_CostCentreID = value;
                _CostCentreName = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "[OA_CostCentreID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CostCentreName
        {
            get { return _CostCentreName; }
            // Looks up the ID by name, escaping the text with SqlText.
            set
            {
                _CostCentreName = value;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "[Name]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public string CashAccountInRegisterCurrency
        {
            get { return _CashAccountInRegisterCurrency; }
            // Resolves the account number to its ID and its name with two separate queries.
            set
            {
                _CashAccountInRegisterCurrency = value;
                _CashAccountInRegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashAccountNameInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int CashAccountInRegisterCurrencyID
        {
            get { return _CashAccountInRegisterCurrencyID; }
            // Resolves the ID to its account number and name; the loaded row's ID reaches this
            // setter in GetProperties.
            set
            {
                _CashAccountInRegisterCurrencyID = value;
                _CashAccountInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashAccountNameInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CashAccountInOtherCurrency
        {
            get { return _CashAccountInOtherCurrency; }
            // Same as the register-currency version, for the other-currency cash account.
            set
            {
                _CashAccountInOtherCurrency = value;
                _CashAccountInOtherCurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashAccountNameInOtherCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int CashAccountInOtherCurrencyID
        {
            get { return _CashAccountInOtherCurrencyID; }
            // Same as the register-currency ID setter, for the other-currency account.
            set
            {
                _CashAccountInOtherCurrencyID = value;
                _CashAccountInOtherCurrency = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashAccountNameInOtherCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CashflowCategories
        {
            get { return _CashflowCategories; }
            // Matches on the category's Abridgment and fills both its ID and its Comment as the
            // display name.
            set
            {
                _CashflowCategories = value;
                _OA_CashflowCategoriesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CashflowCategoriesID", "OA_CashflowCategories", "[Abridgment]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashflowCategoriesName = MyDORVOTRO_Tools.GetValue("Comment", "OA_CashflowCategories", "[Abridgment]=N'" + SqlText(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }



        public int OA_CashflowCategoriesID
        {
            get { return _OA_CashflowCategoriesID; }
            // Resolves the ID to the Abridgment and the Comment.
            set
            {
                _OA_CashflowCategoriesID = value;
                _CashflowCategories = MyDORVOTRO_Tools.GetValue("Abridgment", "OA_CashflowCategories", "[OA_CashflowCategoriesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashflowCategoriesName = MyDORVOTRO_Tools.GetValue("Comment", "OA_CashflowCategories", "[OA_CashflowCategoriesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CorrAccount
        {
            get { return _CorrAccount; }
            // Counterpart of the OA_AccountsID setter, looking the account up by number; an
            // unknown number leaves all three fields unchanged.
            set
            {
                Account LoadAccounts = new Account();
                if (LoadAccounts.Get(MyDORVOTRO_Tools.GetStringValue(value), ActiveDatabase))
                {
                    _OA_AccountsID = LoadAccounts.ID;
                    _CorrAccount = LoadAccounts.AccountNumber;
                    _CorrAccountName = LoadAccounts.AccountName;
                }
            }
        }


        /// <summary>
        /// Appendix and Base are saved as AdditionalInfo and DocumentComment, and together they
        /// form the transaction comment in CreateTransactionEntries.
        /// </summary>
        public string Appendix;
        public string Base;
        /// <summary>
        /// A plain field: assigning it directly skips the per-year renumbering done by the
        /// DocumentDate setter.
        /// </summary>
        public int DocumentNumber;
        public string PurposeCode;
        public string CashAccountNameInRegisterCurrency;
        public string CashAccountNameInOtherCurrency;
        public string CashflowCategoriesName;
        /// <summary>
        /// Overwritten by each type lookup, so a value set by a caller does not survive
        /// SetProperties.
        /// </summary>
        public int OA_TransactionTypesID;
        public double Amount;

        /// <summary>
        /// Passed by ref into each list read and kept between ListRefresh calls.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Shared by loads, Update and RealDelete: slot 0 is the order row, slot 1 the
        /// DocumentalConfirm read, slot 2 the system options.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
        private DataTable[] WorkingDataTable = new DataTable[3];
    }

}

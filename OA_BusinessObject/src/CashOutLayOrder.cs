/*
 * Loads, edits, saves and deletes one cash outlay order, which is a row in OA_Transactions,
 * together with the accounting Transaction held in BOTransaction; it also fills list tables from
 * ViewOA_CashOutlayOrders. Get, GetByID, Delete and Duplicate go through GetProperties, and AddNew
 * goes through PrepareNewProperties. Both fill WorkingDataTable from the three query slots in
 * MySaveDataToDatabase and copy row 0 into the fields. Callers then change the public properties,
 * many of whose setters query the database, so ActiveDatabase must be set by one of those entry
 * methods first. Update copies the fields back through SetProperties, saves BOTransaction and then
 * the order row inside one database transaction. Document numbers run per transaction type and per
 * calendar year.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so the public fields, properties and methods below are also what COM callers
    /// see.
    /// </summary>
    [ComVisible(true)]
    public class CashOutLayOrder
    {
        /// <summary>
        /// Used as the key into OA_TransactionTypes to find OA_TransactionTypesID, and stamped on
        /// BOTransaction as its TransactionTypeGUID when entries are built.
        /// </summary>
        private readonly string GUID = "FB8EB091-B40A-459E-986B-336C4EEC0E48";
        private readonly DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by GetProperties, PrepareNewProperties, Duplicate and RealDelete. The DocumentDate
        /// setter reads it to choose how numbering works, and Update and RealDelete pass it to the
        /// permission checks.
        /// </summary>
        public ActionTypeENUM UpdateAction = default(ActionTypeENUM);
        /// <summary>
        /// The editable order row set. After a read it is the same object as WorkingDataTable[0],
        /// so SetProperties writes into Rows[0] of the table the save helper later stores.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Stays null until Get, GetByID, AddNew, Duplicate, Delete or ListFillData sets it.
        /// Property setters that look values up dereference it, so setting them earlier throws.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// The view is used for listing and for permission checks, the table for writes, and
        /// IDFieldName names the key column in both.
        /// </summary>
        public string ViewName = "ViewOA_CashOutlayOrders";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// Owns the accounting entries of this order. Update saves it first and uses its ID as the
        /// order's ID, and RealDelete deletes it by the same ID.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        private Account MyAccount = new Account();

        /// <summary>
        /// Columns of the editable row. SetProperties assigns every one of these by name, so adding
        /// a write there needs the column here too, or the DataRow indexer throws for an unknown
        /// column.
        /// </summary>
        private string SQLSelectForUpdate =
            "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[OA_CashflowCategoriesID],[AdditionalInfo],[ReceiverID],[OA_AccountsID],[OA_CurrenciesID],[OA_CostCentreID],[NumericDocumentNumber],[Receiver],[PurposeCode],[TransactionReceiverCashAccountInRegisterCurrencyID],[TransactionReceiverCashAccountInOtherCurrencyID],[Amount],[DocumentComment],[DocumentalConfirm],[Delay],[IsStartBalance],[Document],[DateAndPlace]  FROM OA_Transactions";

        private Tools MyTools = new Tools();

        /// <summary>
        /// Slot 0 is the order row, slot 1 the separate DocumentalConfirm read, and slot 2 the
        /// option settings. Each slot index lines up with the same index in WorkingDataTable.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase =
            new DORVOTRO_Tools.SaveDataToDatabasestruct[3];

        private DataTable[] WorkingDataTable = new DataTable[3];
        /// <summary>
        /// Read-only to callers. It comes from slot 1 on load and is forced to false for new and
        /// duplicated orders.
        /// </summary>
        private bool _DocumentalConfirm;

        private int _ID;

        /// <summary>
        /// Set only as a trio by the OA_AccountsID and CorrAccount setters, which keep the ID,
        /// account number and account name in step.
        /// </summary>
        private int _OA_AccountsID;
        private string _CorrAccount;
        private string _CorrAccountName;

        private int _ReceiverID;
        private string _Receiver;

        /// <summary>
        /// Each ID field below has a text partner. The public setter on either side looks the other
        /// up in the database, so assigning one refreshes both.
        /// </summary>
        private int _OA_CashflowCategoriesID;
        private string _CashflowCategories;

        private int _OA_CostCentreID;
        private string _CostCentreName;

        private int _OA_CurrenciesID;
        private string _Currency;

        /// <summary>
        /// The two cash account IDs decide which account gets the credit line in
        /// CreateTransactionEntries, and they are written to the order row as nullable references.
        /// </summary>
        private int _CashAccountInRegisterCurrencyID;
        private string _CashAccountInRegisterCurrency;

        private int _CashAccountInOtherCurrencyID;
        private string _CashAccountInOtherCurrency;

        /// <summary>
        /// InitDocumentDate keeps the date as loaded, so the DocumentDate setter can give back the
        /// original number when the year is moved back.
        /// </summary>
        private System.DateTime _DocumentDate;
        private System.DateTime InitDocumentDate;

        public string Appendix;
        public string Base;
        public string CashflowCategoriesName;
        public string CashAccountNameInRegisterCurrency;
        public string CashAccountNameInOtherCurrency;
        /// <summary>
        /// A per-year counter for this transaction type. GetProperties loads it, and AddNew,
        /// Duplicate and the DocumentDate setter recompute it.
        /// </summary>
        public int DocumentNumber;
        /// <summary>
        /// Number as loaded. The DocumentDate setter restores it when an existing order returns to
        /// its original year.
        /// </summary>
        private int InitDocumentNumber;
        public string PurposeCode;
        public int OA_TransactionTypesID;
        public double Amount;
        public string Document;
        public string DateAndPlace;
        /// <summary>
        /// Filled from the option settings by FillAccountsProps. Nothing in this class acts on it,
        /// so it is there for callers to read.
        /// </summary>
        public bool ReflectInformationInEntries;

        /// <summary>
        /// Read-only. It is filled by the OA_AccountsID and CorrAccount setters.
        /// </summary>
        public string CorrAccountName
        {
            get { return _CorrAccountName; }
        }

        public int OA_AccountsID
        {
            get { return _OA_AccountsID; }
            // Loads the account through Account.Get and takes its ID, number and name. If Get
            // fails, all three fields keep their previous values, so an unknown ID is ignored
            // without error.
            set
            {
                Account ac = new Account();
                if (ac.Get(value, ActiveDatabase))
                {
                    _OA_AccountsID = ac.ID;
                    _CorrAccount = ac.AccountNumber;
                    _CorrAccountName = ac.AccountName;
                }
            }
        }

        public System.DateTime DocumentDate
        {
            get { return _DocumentDate; }
            // The number is recomputed before the new date is stored. For a new order only a
            // change of year against the current date triggers GetNewNumericDocumentNumber. For an
            // existing order the year is compared with the loaded date: an order loaded with
            // number 7 and moved to another year gets that year's maximum plus one, and moved back
            // it gets 7 again. A number of 0 means the transaction type lookup failed.
            set
            {
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    if (InitDocumentDate.Year == value.Year)
                    {
                        DocumentNumber = InitDocumentNumber;
                    }
                    else
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                _DocumentDate = value;
            }
        }


        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// The adapters are passed by ref to ReadDataFromDatabase for list reads and are kept
        /// between calls to ListRefresh.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed to the matching commit or rollback in Update
        /// and RealDelete.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// Wraps ListFillData and drops its bool result. On failure the caller still gets a table,
        /// but it may hold no rows.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ListDataTable;
        }

        /// <summary>
        /// Builds the one-slot read description for the list and then runs ListRefresh. The WHERE
        /// text set here is replaced in ListRefresh by the permission-filtered one.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName; //Код читаемого для списка представления
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName; //Поле ID списка 
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Can be called again on its own after ListFillData to re-sort or re-filter, because the
        /// slot and ActiveDatabase are kept in fields.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            //Проверка доступа к представлению
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // 1=2 matches no row, so an unreadable view still returns a table with its columns
                // but no data.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The filter the caller passed is combined with the record permissions by
                // GetViewPermission. The -1 argument is passed through unchanged.
                MySaveDataToDatabaseForList[0].WHERE_String =
                    ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // On a failed read the error is logged, then the view is read again with 1=2 and
                // no ordering, so the caller still receives a column layout. The method then
                // reports false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                    "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // The fallback read can also fail. The empty catch then keeps whatever table the
                // caller already had.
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
        /// The ActiveDatabase and ViewName parameters shadow the fields, so this works without a
        /// prior Get. It reloads the single row with ID_Values inside the given list table.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName,
            string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Stores the type ID in OA_TransactionTypesID as a side effect. A result of 0, meaning no
        /// row or a value GetIntValue cannot read, is logged and reported as false. Numbering, the
        /// duplicate-number check and SetProperties all depend on it.
        /// </summary>
        private bool GetTransactionTypeForOutlayOrder()
        {
            OA_TransactionTypesID =
                MyDORVOTRO_Tools.GetIntValue(
                    MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'",
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!",
                    "Unable to define transaction type for cash desk in orders ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }
       
        /// <summary>
        /// Loads an existing order for editing. GetByID below behaves the same way.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Order matters here. BOTransaction is loaded first (Duplicate skips it), UpdateAction is
        /// set before ClearPublicVariables so that _ID survives for updates and deletes, and the
        /// readability check runs before any read. For actions other than Addnew a missing row
        /// means false. Several values are assigned through property setters, which run further
        /// lookups to fill names.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetBOTransaction = true)
        {
            if (GetBOTransaction && !BOTransaction.Get(_ID, ActiveDatabase))
            {
                return false;
            }

            UpdateAction = pUpdateAction;

            // Resets the fields to defaults, including the server date, so columns that are NULL
            // in the row keep those defaults.
            ClearPublicVariables();

            //Проверка доступа к представлению
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // The WHERE text is built from the integer _ID, so it only ever holds digits.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName; //читаемое представление
            
            MySaveDataToDatabase[1].TableName = TableName; //Таблица
            // A separate read-only slot. TableIsNotForUpdate keeps the save helper from writing
            // this copy back.
            MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT DocumentalConfirm FROM OA_Transactions";
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            // A self-join: B is the row named Cash outlay orders and A are its children through
            // ParentID. Because of the RIGHT JOIN, a section with no children still yields one row
            // with NULL key and value, which FillAccountsProps matches against no key. A missing
            // section yields zero rows.
            MySaveDataToDatabase[2].SQL_SELECT_String =
                "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Cash outlay orders'";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];

            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
            {
                return false;
            }

            if (WorkingDataTable[1].Rows.Count >= 0)
            {
                _DocumentalConfirm =
                    MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[1].Rows[0]["DocumentalConfirm"].ToString().Trim());
            }

            if (DataTable_.Rows.Count > 0)
            {
                // _ID is taken back from the row as read, as text parsed by GetIntValue.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                // A NULL DocumentDate keeps the server date that ClearPublicVariables set, and
                // InitDocumentDate is then left at that date too.
                if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
                {
                    _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime) DataTable_.Rows[0]["DocumentDate"], true);
                    InitDocumentDate = _DocumentDate;
                }
                // Assigned straight to the field, so the category abridgment and name are not
                // looked up on load.
                _OA_CashflowCategoriesID =
                    MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CashflowCategoriesID"].ToString().Trim());
                Appendix = DataTable_.Rows[0]["AdditionalInfo"].ToString().Trim();
                Base = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
                // The backing fields are used for the receiver, so the stored Receiver text is
                // kept instead of being replaced by a lookup from ReceiverID.
                _ReceiverID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverID"].ToString().Trim());
                // Goes through the property setter, so the account number and name are loaded
                // through Account.Get.
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());

                OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
                // A NULL or 0 currency falls back to ActiveDatabase.RegisterCurrenciesID, and the
                // setter then looks up its currency code.
                if (OA_CurrenciesID == 0)
                {
                    OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
                }
                OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
                // Kept so the DocumentDate setter can restore this number.
                InitDocumentNumber = DocumentNumber;
                _Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
                PurposeCode = DataTable_.Rows[0]["PurposeCode"].ToString().Trim();

                // Through the setters, so the account number and name are fetched for each ID.
                // FillAccountsProps below is called with true and leaves these stored accounts
                // alone instead of overwriting them with defaults.
                CashAccountInRegisterCurrencyID =
                    MyDORVOTRO_Tools.GetIntValue(
                        DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"].ToString().Trim());
                CashAccountInOtherCurrencyID =
                    MyDORVOTRO_Tools.GetIntValue(
                        DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"].ToString().Trim());
                Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim(), 8);
                Document = DataTable_.Rows[0]["Document"].ToString().Trim();
                DateAndPlace = DataTable_.Rows[0]["DateAndPlace"].ToString().Trim();
            }

            // With true only ReflectInformationInEntries is read from the options. A missing
            // options section still makes the load fail.
            if (!FillAccountsProps(WorkingDataTable[2], true))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prepares an unsaved order with a fresh number and the default cash accounts. Update
        /// inserts it.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties();
        }

        /// <summary>
        /// Loads the source order without its accounting transaction, gives it a fresh empty
        /// BOTransaction, and resets the identity fields: ID 0, today's server date, amount 0, a
        /// new number and no documental confirm. Receiver, accounts, currency, cost centre and
        /// texts are carried over. UpdateAction becomes Addnew so numbering and saving treat it as
        /// new.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;

            _ID = pID;
            if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
            {
                return false;
            }
            BOTransaction.AddNew(ActiveDatabase, false);
            _ID = 0;
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            Amount = 0;
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            _DocumentalConfirm = false;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }

        /// <summary>
        /// _ID is cleared only for new orders. Several resets go through setters with 0, which
        /// query the database, so ActiveDatabase must already be set. _CashflowCategories and
        /// CashflowCategoriesName are not reset here.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            // The server's clock, not the local one, sets the default date. InitDocumentDate is
            // matched to it so the DocumentDate setter starts from a consistent state.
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
            // The Receiver setter only stores the text, so ReceiverID is cleared here as well.
            Receiver = "";
            _ReceiverID = 0;
            PurposeCode = "";

            CashAccountInRegisterCurrencyID = 0;
            CashAccountInOtherCurrencyID = 0;
            OA_TransactionTypesID = 0;
            Amount = 0;
            Document = "";
            DateAndPlace = "";

            _DocumentalConfirm = false;
        }

        /// <summary>
        /// Starts a new BOTransaction, switches to Addnew, clears the fields, then numbers the
        /// order from the server date that the clear just set. Slot 0 is read with ID 0 to get the
        /// column layout. Slot 2 supplies the option settings, and FillAccountsProps with false
        /// turns them into the default cash accounts.
        /// </summary>
        private bool PrepareNewProperties()
        {
            BOTransaction.AddNew(ActiveDatabase, false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // ID 0 matches no saved order, so the read returns the columns of the editable row but
            // no data.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // Slot 1 has no SQL for a new order. It is only marked read-only so the save helper
            // skips it.
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            MySaveDataToDatabase[2].SQL_SELECT_String =
                "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Cash outlay orders'";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                   MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                  "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];

            if (!FillAccountsProps(WorkingDataTable[2], false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the option rows from slot 2. Zero rows is logged as error 51208 and fails. When
        /// several rows carry the same key, the last one wins. With OmmitAccount it stops after
        /// reading the entries flag. Otherwise it resolves both configured cash account numbers to
        /// IDs with one IN query.
        /// </summary>
        private bool FillAccountsProps(DataTable ParDT, bool OmmitAccount = false)
        {
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[2].SQL_SELECT_String,
                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties",
                    "DORVOTRO_Accounting");
                return false;
            }
            foreach (DataRow drr in ParDT.Rows)
            {
                if (!OmmitAccount)
                {
                    // Key texts must match exactly, including case and spacing, because a plain
                    // string comparison is used.
                    if (drr["KeyName"].ToString() == "Cash desk account in register currency")
                    {
                        _CashAccountInRegisterCurrency = drr["ValueString"].ToString();
                    }
                    if (drr["KeyName"].ToString() == "Cash account in other currency")
                    {
                        _CashAccountInOtherCurrency = drr["ValueString"].ToString();
                    }
                }
                if (drr["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                {
                    ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(drr["ValueString"].ToString());
                }
            }
            if (OmmitAccount)
            {
                return true;
            }
            DataTable DataTable1 = new DataTable();
            // Both account numbers go through QuoteSqlString before being placed in the N'...'
            // literals of the IN list.
            if (
             !MyDORVOTRO_Tools.FillDataTableFromDatabase(
               "SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" +
               QuoteSqlString(_CashAccountInRegisterCurrency.Trim()) + "',N'" + QuoteSqlString(_CashAccountInOtherCurrency.Trim()) + "')", DataTable1,
               ActiveDatabase.DBCeConnection,
               ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
               ActiveDatabase.oTrans))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name,
                    "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            // A configured number with no matching account leaves its ID unchanged, which is 0
            // after ClearPublicVariables. If both options name the same account, both IDs get that
            // row.
            foreach (DataRow dr in DataTable1.Rows)
            {
                if (dr["Account"].ToString() == _CashAccountInRegisterCurrency)
                {
                    _CashAccountInRegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(dr["OA_AccountsID"].ToString());
                }
                if (dr["Account"].ToString() == _CashAccountInOtherCurrency)
                {
                    _CashAccountInOtherCurrencyID = MyDORVOTRO_Tools.GetIntValue(dr["OA_AccountsID"].ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the largest NumericDocumentNumber of this transaction type within the calendar
        /// year of the date, plus one. For year Y the filter is DocumentDate &gt;= 'Y-1-1' and &lt;
        /// 'Y+1-1-1', so a maximum of 41 gives 42. A year with no orders yields MAX = NULL, and the
        /// result is GetIntValue of that plus one. It returns 0 when the transaction type cannot be
        /// found.
        /// </summary>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            int dd = DocumentDate.Year;
            if (!GetTransactionTypeForOutlayOrder())
            {
                return 0;
            }
            string SQLComm = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                             " AND [DocumentDate]>='" + dd.ToString() + "-1-1' AND [DocumentDate]<'" + (dd + 1).ToString() +
                             "-1-1'";
            return
                MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLComm,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>
        /// Counts orders of this type in the same calendar year with the given number. A nonzero
        /// ExcludeOA_TransactionsID leaves that row out, so editing order 57 numbered 12 passes 57
        /// and does not count itself. Passing 0 excludes nothing. It also returns false when the
        /// transaction type cannot be found.
        /// </summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int dd = DocumentDate.Year;
            if (!GetTransactionTypeForOutlayOrder())
            {
                return false;
            }
            string SQLComm = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() +
                             " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                             " AND [DocumentDate]>='" + dd.ToString() + "-1-1' AND [DocumentDate]<'" + (dd + 1).ToString() + "-1-1'" +
                               ((ExcludeOA_TransactionsID!=0) ? ("  AND [OA_TransactionsID]<>"+ ExcludeOA_TransactionsID) : "");
            int res = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLComm,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (res > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the fields into Rows[0] of the editable table. It fails with error 51146 when
        /// there is no row or when the transaction type is missing, which also refreshes
        /// OA_TransactionTypesID before it is written.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            if (!GetTransactionTypeForOutlayOrder())
            {
                return false;
            }

            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            // TransactionDate always mirrors DocumentDate. The accounting transaction's date only
            // follows when it has no entries yet.
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            if (BOTransaction.EntriesListView.Rows.Count == 0)
            {
                BOTransaction.TransactionDate = _DocumentDate;
            }
            // For the optional references an ID of 0 is stored as NULL. OA_AccountsID is the
            // exception and is written as it is, including 0.
            if (_OA_CashflowCategoriesID == 0)
            {
                DataTable_.Rows[0]["OA_CashflowCategoriesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CashflowCategoriesID"] = _OA_CashflowCategoriesID;
            }
            DataTable_.Rows[0]["AdditionalInfo"] = Appendix;
            DataTable_.Rows[0]["DocumentComment"] = Base;
            if (_ReceiverID == 0)
            {
                DataTable_.Rows[0]["ReceiverID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ReceiverID"] = _ReceiverID;
            }
            DataTable_.Rows[0]["Receiver"] = _Receiver;
            DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;
            if (_OA_CurrenciesID == 0)
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            }
            if (_OA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            }
            
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            DataTable_.Rows[0]["PurposeCode"] = PurposeCode;
            if (_CashAccountInRegisterCurrencyID == 0)
            {
                DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["TransactionReceiverCashAccountInRegisterCurrencyID"] = _CashAccountInRegisterCurrencyID;
            }
            if (_CashAccountInOtherCurrencyID == 0)
            {
                DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["TransactionReceiverCashAccountInOtherCurrencyID"] = _CashAccountInOtherCurrencyID;
            }
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            DataTable_.Rows[0]["Amount"] = Amount;
            DataTable_.Rows[0]["Document"] = Document;
            DataTable_.Rows[0]["DateAndPlace"] = DateAndPlace;

            // Only a new order, with _ID 0, gets the default flags, so saving an existing order
            // keeps its stored DocumentalConfirm, Delay and IsStartBalance.
            if (_ID == 0)
            {
                DataTable_.Rows[0]["DocumentalConfirm"] = false;
                DataTable_.Rows[0]["Delay"] = false;
                DataTable_.Rows[0]["IsStartBalance"] = 0;
            }
            return true;
        }

        /// <summary>
        /// Order of steps: copy fields into the row, check action permission, apply the evaluation
        /// limit, begin the database transaction, save BOTransaction, give its ID to the order row,
        /// save the row, commit. A failure after the transaction starts rolls it back, so neither
        /// the accounting transaction nor the order is kept.
        /// </summary>
        public bool Update()
        {
            if (!SetProperties())
            {
                return false;
            }

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                 ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            BOTransaction.ActionSource = GetType().Name;
            if (!BOTransaction.Update(true, true))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            // The order row shares its key with the accounting transaction, so the ID comes from
            // BOTransaction after it is saved.
            _ID = BOTransaction.ID;
            // WorkingDataTable[0] is the same table as DataTable_ after a read, so this sets the
            // key of the row about to be saved.
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;

            //Устанавливаем разрешения на уровень записей
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "Comment", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID,
                GetType().Name);
            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update",
                    "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The ID is read back from the saved row once the commit has finished.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// Loads the order with the Delete action first, which also loads BOTransaction and puts
        /// the row into DataTable_ for the permission checks in RealDelete.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }

            return RealDelete();
        }

        /// <summary>
        /// After the action permission check it runs one database transaction: a permissions-only
        /// pass of the save helper, then the BOTransaction delete, then removal of link rows. Any
        /// failure before the commit rolls everything back.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            MySaveDataToDatabase[0].OnlyCheckPermissions = true; //Только чтобы проверить права перез удалением!
            bool result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2, ref _ID, -1, "Name", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID,
                GetType().Name);

            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete",
                    "DORVOTRO_Administrate");
                return false;
            }

            BOTransaction.ActionSource = GetType().Name;
            if (!BOTransaction.Delete(_ID, ActiveDatabase))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            // Link rows are removed whether this order is on the linking side or the linked side.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection,
                ActiveDatabase.ConnectionTimeout,
                false,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.oTrans);
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Labels a record in error texts. For example ID 57 with number 12 gives
        /// "OA_TransactionsID=57 [12]" followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]" + "\n";
        }

        /// <summary>
        /// Doubles each apostrophe so the value fits inside an N'...' literal, for example a'b
        /// becomes a''b. Null becomes an empty string.
        /// </summary>
        private static string QuoteSqlString(string Value)
        {
            return Value == null ? "" : Value.Replace("'", "''");
        }

        /// <summary>
        /// Only evaluation copies are limited, and deletes never are. The count excludes
        /// start-balance rows. At 200 counted transactions a new order is refused, while updating
        /// an existing one is still allowed until the count exceeds 200.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            //Evaluation copy
            if (ActiveDatabase.EvaluationCopy && (UpdateAction != ActionTypeENUM.ActionType_Delete))
            {
                string RecordsCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && (MyDORVOTRO_Tools.GetIntValue(RecordsCount) >= 200)) ||
                    (UpdateAction == ActionTypeENUM.ActionType_Update &&
                     (MyDORVOTRO_Tools.GetIntValue(RecordsCount) > 200)))
                {
                    ActiveDatabase.ErrorAdd(51205, "",
                        "<T>You have reached the maximum number of transactions allowed.</T> (200)", "",
                        ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties",
                        "DORVOTRO_Accounting");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes from the last row down so the remaining indexes stay valid. AcceptChanges then
        /// drops rows marked deleted, leaving the entries table empty.
        /// </summary>
        public bool ClearTransactionEntries()
        {
            for (int r = BOTransaction.EntriesListView.Rows.Count - 1; r >= 0; r--)
            {
                BOTransaction.EntriesListView.Rows[r].Delete();
            }
            BOTransaction.EntriesListView.AcceptChanges();
            BOTransaction.TransactionComment = "";
            return true;
        }

        public bool CreateTransactionEntries()
        {
            if (BOTransaction.EntriesListView.Rows.Count > 0)
            {
                BOTransaction.EntriesListView.Clear();
            }
            BOTransaction.TransactionComment = Appendix.Trim() + " " + Base.Trim();
            BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            BOTransaction.TransactionTypeGUID = GUID;
            BOTransaction.TransactionDelay = false;
            DataRow dr = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(dr);
            BOTransaction.EntriesListView.Rows[0]["Credit amount"] = Amount;
            // The register-currency cash account is used only when the currency code read for
            // _OA_CurrenciesID is exactly "GEL". Any other code, including a failed lookup for ID
            // 0, selects the other-currency account.
            if (MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "OA_CurrenciesID=" + _OA_CurrenciesID,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) == "GEL")
            {
                BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _CashAccountInRegisterCurrencyID;
            }
            else
            {
                BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _CashAccountInOtherCurrencyID;
            }
            BOTransaction.EntriesListView.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            if (_OA_CashflowCategoriesID == 0)
            {
                BOTransaction.EntriesListView.Rows[0]["OA_CashflowCategoriesID"] = DBNull.Value;
            }
            else
            {
                BOTransaction.EntriesListView.Rows[0]["OA_CashflowCategoriesID"] = _OA_CashflowCategoriesID;
            }
            dr = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(dr);
            BOTransaction.EntriesListView.Rows[1]["OA_AccountsID"] = OA_AccountsID;
            return true;
        }

        #region Public Properties
        /// <summary>
        /// Stays 0 for a new or duplicated order until Update saves it.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        public bool DocumentalConfirm
        {
            get { return _DocumentalConfirm; }
        }

        public string Receiver
        {
            get { return _Receiver; }
            set
            {
                _Receiver = value;
            }
        }

        /// <summary>
        /// Stores the ID and replaces the receiver text with the Name from OA_DebitorCreditor, so
        /// setting the ID after the text overwrites the text.
        /// </summary>
        public int ReceiverID
        {
            get { return _ReceiverID; }
            set
            {
                _ReceiverID = value;
                _Receiver = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditor",
                    "[OA_DebitorCreditorID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CashflowCategories
        {
            get { return _CashflowCategories; }
            // Looks up the category by its Abridgment, and from that row sets both the ID and the
            // descriptive Comment.
            set
            {
                _CashflowCategories = value;
                _OA_CashflowCategoriesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CashflowCategoriesID", "OA_CashflowCategories", "[Abridgment]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashflowCategoriesName = MyDORVOTRO_Tools.GetValue("Comment", "OA_CashflowCategories", "[Abridgment]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int OA_CashflowCategoriesID
        {
            get { return _OA_CashflowCategoriesID; }
            // Sets the ID and fetches the matching Abridgment and Comment. Both are queried again
            // on every assignment.
            set
            {
                _OA_CashflowCategoriesID = value;
                _CashflowCategories = MyDORVOTRO_Tools.GetValue("Abridgment", "OA_CashflowCategories", "[OA_CashflowCategoriesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashflowCategoriesName = MyDORVOTRO_Tools.GetValue("Comment", "OA_CashflowCategories", "[OA_CashflowCategoriesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            // Refreshes the cost centre name from OA_CostCentre for the new ID.
            set
            {
                _OA_CostCentreID = value;
                _CostCentreName = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "[OA_CostCentreID]=N'" + value + "'",
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CostCentreName
        {
            get { return _CostCentreName; }
            // Finds the ID by exact Name. The ID is whatever GetIntValue makes of the lookup
            // result when no name matches.
            set
            {
                _CostCentreName = value;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "[Name]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public string Currency
        {
            get { return _Currency; }
            // Resolves the currency code to its OA_CurrenciesID. CreateTransactionEntries later
            // compares the code with "GEL" to choose the cash account.
            set
            {
                _Currency = value;
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            set
            {
                _OA_CurrenciesID = value;
                _Currency = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CashAccountInRegisterCurrency
        {
            get { return _CashAccountInRegisterCurrency; }
            // Looks up the account number twice, once for its ID and once for its Name, keeping
            // ID, number and display name in step.
            set
            {
                _CashAccountInRegisterCurrency = value;
                _CashAccountInRegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashAccountNameInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int CashAccountInRegisterCurrencyID
        {
            get { return _CashAccountInRegisterCurrencyID; }
            // Fetches the account number and name for the ID. GetProperties relies on this to fill
            // the names of a loaded order.
            set
            {
                _CashAccountInRegisterCurrencyID = value;
                _CashAccountInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashAccountNameInRegisterCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CashAccountInOtherCurrency
        {
            get { return _CashAccountInOtherCurrency; }
            // Same paired lookup as for the register-currency account, but for the other-currency
            // cash account.
            set
            {
                _CashAccountInOtherCurrency = value;
                _CashAccountInOtherCurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                CashAccountNameInOtherCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + QuoteSqlString(value) + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int CashAccountInOtherCurrencyID
        {
            get { return _CashAccountInOtherCurrencyID; }
            // Fetches the account number and name for the other-currency cash account ID.
            set
            {
                _CashAccountInOtherCurrencyID = value;
                _CashAccountInOtherCurrency = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                CashAccountNameInOtherCurrency = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CorrAccount
        {
            get { return _CorrAccount; }
            // Resolves an account number through Account.Get and takes its ID, number and name
            // together. If Get fails, the previous values stay and the text passed in is not
            // stored.
            set
            {
                Account ac = new Account();
                if (ac.Get(MyDORVOTRO_Tools.GetStringValue(value), ActiveDatabase))
                {
                    _OA_AccountsID = ac.ID;
                    _CorrAccount = ac.AccountNumber;
                    _CorrAccountName = ac.AccountName;
                }
            }
        }
        #endregion
    }
}

/*
 * Loads, creates, duplicates, saves and deletes one foreign-currency bank transfer, stored as a
 * row of OA_Transactions, and lists such records through a view. A single record is read through
 * three query slots into DataTable_: the record itself, its DocumentalConfirm flag and the
 * section's system options. It is then copied into fields, edited through properties whose setters
 * run lookups against ActiveDatabase, and copied back by SetProperties before Update saves it. The
 * record is tied to a general Transaction object, BOTransaction; Update saves that object first
 * and takes its ID as this record's ID, and CreateTransactionEntries builds its entries.
 * ActiveDatabase must be assigned by Get, GetByID, AddNew, Duplicate, Delete or ListFillData
 * before any property setter that runs a lookup, or any save. Document numbers run per transaction
 * type and per calendar year.
 */
using System;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using System.IO;
using System.Data.SqlServerCe;
using GalmeBex;
using System.Linq;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
	    /// <summary>
	    /// Exposes the class to COM clients, so its public methods, properties and fields can be
	    /// reached from code outside .NET.
	    /// </summary>
	    [ComVisible(true)]
    public class BankTransferForeign
    {
        /// <summary>
        /// Key of the transaction type row in OA_TransactionTypes that marks these transfers.
        /// GetTransactionTypeForPaymentOrders looks the type ID up by it, and
        /// CreateTransactionEntries hands it to BOTransaction as the transaction type.
        /// </summary>
        private string GUID = "229D16CA-96C9-4AB2-8BE9-C61FA8B724E6";

        /// <summary>
        /// Shared helper for every query and save here. After a failed call, its ErrorNumber,
        /// ErrorDescription and ErrorCommand are read to build the error report, so those reads
        /// must come before the next call on it.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
		
		/// <summary>
		/// Holds the single row being loaded or edited. After a load it is the same object as
		/// WorkingDataTable[0], so SetProperties writes into the table that the save step uses.
		/// </summary>
		private DataTable DataTable_ = new DataTable();
		
		private DataTable DataTableForCheckProps = new DataTable();
		
		/// <summary>
		/// Connection, transaction and permission context for every call. Each public entry method
		/// sets it, and the property setters read it, so it has to be assigned before those setters
		/// run.
		/// </summary>
		private DataBase ActiveDatabase;
		
        /// <summary>
        /// Mode of the current record: add new, update or delete. The DocumentDate setter,
        /// ClearPublicVariables and the permission checks all branch on it.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
		
		/// <summary>
		/// Lists and permission checks read through this view, while single-record loads and saves
		/// go to TableName.
		/// </summary>
		public string ViewName = "ViewOA_BankTransferForeign";
		
		public string TableName = "OA_Transactions";
		
		public string IDFieldName = "OA_TransactionsID";
		
		/// <summary>
		/// General transaction that owns the accounting entries. Update saves it before this record
		/// and takes its ID, and RealDelete deletes it after the permission-checked save pass.
		/// </summary>
		public Transaction BOTransaction = new Transaction();

        /// <summary>
        /// Used only by CreateTransactionEntries to find the receiver's account under the receiver
        /// parent account.
        /// </summary>
        private Account MyAccount = new Account();

		// Private properties
		private bool _DocumentalConfirm;
		/// <summary>
		/// Backing fields for the properties near the end of the class; several are paired with an
		/// ID or a name that the matching setter keeps in step.
		/// </summary>
		private int _ID;
        private string _Payer;
        private string _PayerBankCode;
        private string _Receiver;
        private string _ReceiverBankCode;
        private int _OA_CostCentreID;
        private string _CostCentreName;
        private string _BankAccount;
        private int _BankAccountsID;
        private string _ReceiverParentAccount;
        private int _ReceiverParentAccountsID;
        private string _Currency;
        private int _CurrencyID;
        private DateTime _DocumentDate;
        /// <summary>
        /// Date and number as they stood after the last load or reset. The DocumentDate setter
        /// restores InitDocumentNumber when an edited record is moved back into its original year.
        /// </summary>
        private DateTime InitDocumentDate;
        private int InitDocumentNumber;

        // Public properties
        public DateTime DocumentDate 
		{ 
			get 
			{ 
				return _DocumentDate; 
			} 
			// Compares the year of the new value with the year held before the assignment, because
			// _DocumentDate is updated only on the last line. A new record draws a number only
			// when the year changes: one numbered 42 keeps 42 for another date in the same year,
			// and gets the next free number of the following year if moved there. A loaded record
			// numbered 17 gets 17 back for any date in its original year, and a fresh number for
			// any other year.
			set
            {
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (this._DocumentDate.Year != value.Year)
                        this.DocumentNumber = this.GetNewNumericDocumentNumber(value);
                }
                else if (this.InitDocumentDate.Year == value.Year)
                    this.DocumentNumber = this.InitDocumentNumber;
                else
                    this.DocumentNumber = this.GetNewNumericDocumentNumber(value);
                this._DocumentDate = value;
            }	    
	    }
        /// <summary>
        /// Per-year sequence number of the document. It is stored as NumericDocumentNumber and
        /// handed to the general transaction as its document number.
        /// </summary>
        public int DocumentNumber;
        public int PayerID;
        public string PayerCode;
        public string PayerAddress;
        public int PayerBankID;
        public string PayerBankName;
        public string TaxPayerCode;
        public string TaxPayerName;
        public int ReceiverID;
        public int ReceiverBankID;
	    public string ReceiverBankName;
        public string ReceiverBankAccount;
        public string BankAccountName;
        public string ReceiverParentAccountName;
        public string TreasuryCode;
        public double Amount;
        public string Comment;
        public string AdditionalInfo;
        public string BeneficiaryBankSWIFT;
        public string ReceiverAddress;
        public string IntermediateBankName;
        public string IntermediateBankSWIFT;
        public string IntermediateBankServiceType;
        public string DebitAmountAccount;
        public string DebitTransferAccount;
        public string RegistrationCountryCode;
        public string CountryCode;
        public string City;
        public string ReportingValue;
        public int OA_TransactionTypesID;
		
		// Private data objects
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[3];
        /// <summary>
        /// The three parallel slots are used this way: 0 is the editable OA_Transactions row, 1 is
        /// a read-only query of DocumentalConfirm, and 2 is a read-only query of the section's
        /// system options. Each struct describes a query, and the table at the same index receives
        /// its result.
        /// </summary>
        private DataTable[] WorkingDataTable = new DataTable[3];

        /// <summary>
        /// A separate one-slot set for lists, so listing does not disturb the record loaded into
        /// the slots above.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		
        private DataTable[] WorkingDataTableForList;
		
		private SqlDataAdapter DBSqlDataAdapter;
		
		private SqlCeDataAdapter DBCeSqlCeDataAdapter;
		
		/// <summary>
		/// Filled by DB_BeginTransaction and passed unchanged to the matching rollback or commit,
		/// which ties both ends of one save together.
		/// </summary>
		private bool IsExternalDBTransaction;
		
		private Tools MyTools = new Tools();

        /// <summary>
        /// Column list read for a single record. SetProperties writes back the same column names,
        /// so a column added to one side must be added to the other.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT OA_TransactionsID,PayerID,Payer,PayerAddress,PayerCode,PayerBankID,PayerBankCode,PayerBankName,TaxPayerCode,TaxPayerName,ReceiverID,Receiver,ReceiverBankID,ReceiverBankCode,ReceiverBankName,ReceiverBankAccount,TreasuryCode,Amount,Currency,DocumentComment,AdditionalInfo,OA_TransactionTypesID,NumericDocumentNumber,BankAccountsID,ReceiverParentAccountsID,OA_CostCentreID,ReceiverBankSWIFT,ReceiverAddress,IntermediateBankName,IntermediateBankSWIFT,IntermediateBankServiceType,DebitAmountAccount,DebitTransfersAccount,DocumentDate,TransactionDate,RegistrationCountryCode,CountryCode,City,ReportingValue FROM OA_Transactions";

        /// <summary>
        /// Taken in FillAccountsProps from the option whose key starts with "Always reflect
        /// information in accounting entries". It keeps its previous value when that option row is
        /// absent.
        /// </summary>
        public bool ReflectInformationInEntries;

        /// <summary>
        /// This function return DataTable, containing list of BankTransferForeign objects
        /// </summary>
        /// <param name="SELECT_TOP_RecordsCount">Use to limit number of records. "SELECT_TOP_RecordsCount" is effective only with 
        /// ADO.NET Data Provider for Microsoft SQL Server 2005 or later</param>
        /// <param name="Filter_String">The criteria to select the rows. See DataColumn.Expression property.</param>
        /// <param name="SORT_String">The column (and sort order) to sort on. See DataColumn.Expression property.</param>
        /// <returns></returns>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Fills a fresh table through ListFillData and returns it. The boolean result is
            // dropped, so a failure shows only in ActiveDatabase's error list.
            DataTable OutputDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref OutputDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return OutputDataTable;
        }

        /// <summary>
        /// This function fiils a DataTable with list of BankTransferForeign objects
        /// </summary>
        /// <param name="ListDataTable"></param>
        /// <param name="SELECT_TOP_RecordsCount">Use to limit number of records. "SELECT_TOP_RecordsCount" is effective only with 
        /// ADO.NET Data Provider for Microsoft SQL Server 2005 or later</param>
        /// <param name="Filter_String">The criteria to select the rows. See DataColumn.Expression property.</param>
        /// <param name="SORT_String">The column (and sort order) to sort on. See DataColumn.Expression property.</param>
        /// <returns></returns>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, 
                                int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Kept for later ListRefresh calls, which reuse this database and the struct built
            // here.
            ActiveDatabase = pActiveDataBase;
            // Each call makes a new one-slot struct and table array, which replaces any earlier
            // list state.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // ListRefresh replaces the WHERE filter set above with a permission-filtered one built
            // from Filter_String.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        // Refresh existing list
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            // The sort order and the filter are rebuilt on every refresh. ListRefresh must follow
            // ListFillData, which creates the slot written here.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the view is not readable, the always-false condition 1=2 makes the query return
            // the columns with no rows, instead of failing.
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);

            // On a failed read the error is logged and a second read is made with 1=2, so the
            // caller still gets a table; false is then returned.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try { ListDataTable = WorkingDataTableForList[0]; } catch { };
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }


        public void ListSynchronizeOneRecord(DataBase pActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes, in an existing list table, just the row whose IDFieldName value equals
            // ID_Values, using the given database's connections and transactions.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection,
                                                        pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, pActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// This function gets one object 
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="pID"></param>
        /// <returns></returns>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID do the same thing: store the ID and the database, then load the
            // record and its general transaction in update mode.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// This function gets one object 
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="pID"></param>
        /// <returns></returns>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Resolves the transaction type by GUID into the OA_TransactionTypesID field, overwriting
        /// any value loaded from the record. A result of 0 is treated as not found: it is logged
        /// and false is returned. Document numbering, the duplicate-number check and SetProperties
        /// all call this first.
        /// </summary>
        private bool GetTransactionTypeForPaymentOrders()
        {
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'", 
                                                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, 
                                                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!",
                                          "Unable to define transaction type for bank transfers ([GUID]='" + GUID + "') !",
                                          MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads record _ID into DataTable_ and the fields; the general transaction is fetched
        /// first unless GetBOTransaction is false, as in Duplicate and the delete path. It returns
        /// false when the transaction cannot be read, the table is not readable, a record that is
        /// not new has no row, or the section options are missing.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetBOTransaction = true)
        {
            if ((GetBOTransaction) && (!BOTransaction.Get(_ID, ActiveDatabase)))
                return false;

            // The mode is set before ClearPublicVariables, which keeps _ID in every mode except
            // add new.
            UpdateAction = pUpdateAction;

            // Clearing runs several setters that query ActiveDatabase, such as Currency and
            // BankAccountsID, so the database must already be assigned.
            ClearPublicVariables();

	        // Without read rights the load stops here with false, and the fields stay cleared.
	        if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
        		return false;
		
	        // The slots are cleared before being refilled, because the same array is reused across
	        // loads, new records and deletes.
	        MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // The int ID is joined straight into the filter; for example, ID 15 gives WHERE
            // OA_TransactionsID = 15.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT DocumentalConfirm FROM OA_Transactions";
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            // The RIGHT JOIN keeps the section row itself, so a section with no child options
            // still yields one row with null KeyName and ValueString. The result is empty only
            // when the section does not exist.
            MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Bank transfers (foreign currency)'";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            // A read failure is logged but does not stop the method; the row checks below then
            // decide the outcome.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties");
            }
 
        	DataTable_ = WorkingDataTable[0];
        	
            // Add-new mode accepts an empty result; any other mode with no matching row fails.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
                return false;

            // If its query returned no row, DocumentalConfirm stays false from the clear step.
            if (WorkingDataTable[1].Rows.Count > 0)
            {
                _DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[1].Rows[0]["DocumentalConfirm"].ToString().Trim());
            }

            if (DataTable_.Rows.Count > 0)
            {
                // _ID is read back from the row as stored.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

                // A null DocumentDate leaves the server date set by ClearPublicVariables in both
                // _DocumentDate and InitDocumentDate.
                if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
                {
                    _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                    this.InitDocumentDate = this._DocumentDate;
                }

                this.PayerID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["PayerID"].ToString().Trim());
                // Payer, PayerBankCode, Receiver and ReceiverBankCode are written to their backing
                // fields, which skips the setters' lookups. The code, address, bank name and ID
                // values stored in the row are therefore kept as read.
                this._Payer = this.DataTable_.Rows[0]["Payer"].ToString().Trim();
                this.PayerAddress = this.DataTable_.Rows[0]["PayerAddress"].ToString().Trim();
                this.PayerCode = this.DataTable_.Rows[0]["PayerCode"].ToString().Trim();
                this.PayerBankID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["PayerBankID"].ToString().Trim());
                this._PayerBankCode = this.DataTable_.Rows[0]["PayerBankCode"].ToString().Trim();
                this.PayerBankName = this.DataTable_.Rows[0]["PayerBankName"].ToString().Trim();
                this.TaxPayerCode = this.DataTable_.Rows[0]["TaxPayerCode"].ToString().Trim();
                this.TaxPayerName = this.DataTable_.Rows[0]["TaxPayerName"].ToString().Trim();
                this.ReceiverID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["ReceiverID"].ToString().Trim());
                this._Receiver = this.DataTable_.Rows[0]["Receiver"].ToString().Trim();
                this.ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["ReceiverBankID"].ToString().Trim());
                this._ReceiverBankCode = this.DataTable_.Rows[0]["ReceiverBankCode"].ToString().Trim();
                this.ReceiverBankName = this.DataTable_.Rows[0]["ReceiverBankName"].ToString().Trim();
                this.ReceiverBankAccount = this.DataTable_.Rows[0]["ReceiverBankAccount"].ToString().Trim();
                this.TreasuryCode = this.DataTable_.Rows[0]["TreasuryCode"].ToString().Trim();
                this.Amount = MyDORVOTRO_Tools.GetDoubleValue(this.DataTable_.Rows[0]["Amount"].ToString().Trim());
                // Currency, BankAccountsID, ReceiverParentAccountsID and OA_CostCentreID go
                // through their setters, which look up the matching ID, account or name. An empty
                // stored currency falls back to the database's register currency.
                this.Currency = this.DataTable_.Rows[0]["Currency"].ToString().Trim();
                if (this.Currency == "")
                    this.Currency = ActiveDatabase.RegisterCurrency;
                this.Comment = this.DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
                this.AdditionalInfo = this.DataTable_.Rows[0]["AdditionalInfo"].ToString().Trim();
                this.OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());
                // InitDocumentNumber records the stored number so the DocumentDate setter can
                // restore it.
                this.DocumentNumber = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
                this.InitDocumentNumber = this.DocumentNumber;
                this.BankAccountsID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["BankAccountsID"].ToString().Trim());
                this.ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["ReceiverParentAccountsID"].ToString().Trim());
                this.OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(this.DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                this.BeneficiaryBankSWIFT = this.DataTable_.Rows[0]["ReceiverBankSWIFT"].ToString().Trim();
                this.ReceiverAddress = this.DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
                this.IntermediateBankName = this.DataTable_.Rows[0]["IntermediateBankName"].ToString().Trim();
                this.IntermediateBankSWIFT = this.DataTable_.Rows[0]["IntermediateBankSWIFT"].ToString().Trim();
                this.IntermediateBankServiceType = this.DataTable_.Rows[0]["IntermediateBankServiceType"].ToString().Trim();
                this.DebitAmountAccount = this.DataTable_.Rows[0]["DebitAmountAccount"].ToString().Trim();
                this.DebitTransferAccount = this.DataTable_.Rows[0]["DebitTransfersAccount"].ToString().Trim();
                this.RegistrationCountryCode = this.DataTable_.Rows[0]["RegistrationCountryCode"].ToString().Trim();
                this.CountryCode = this.DataTable_.Rows[0]["CountryCode"].ToString().Trim();
                this.City = this.DataTable_.Rows[0]["City"].ToString().Trim();
                this.ReportingValue = this.DataTable_.Rows[0]["ReportingValue"].ToString().Trim();
            }

            // Passing true reads only the reflect-entries option and leaves the stored receiver
            // parent account untouched.
            if (!FillAccountsProps(WorkingDataTable[2], true))
                return false;

            return true;
        }

        /// <summary>
        /// This function prepare new, empty object and fill it with selected values
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="pDebitAmountAccount"></param>
        /// <param name="pDebitTransferChargesAccount"></param>
	    /// <returns></returns>
        public bool AddNew(DataBase pActiveDataBase, string pDebitAmountAccount = "", string pDebitTransferChargesAccount = "")
        {
            // Stores the database and prepares a blank record in add-new mode. An empty account
            // string selects the owner's first bank account row.
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true, pDebitAmountAccount, pDebitTransferChargesAccount);
        }

	        public bool Duplicate(DataBase pActiveDataBase, int pID)
	        {
	        	ActiveDatabase = pActiveDataBase;
        		_ID = pID;
                // The source record is loaded without its general transaction, which is then
                // replaced by a fresh one.
                if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
                    return false;

                BOTransaction.AddNew(ActiveDatabase, false);
                // Resetting the ID, date, amount, number and confirmation turns the loaded copy
                // into a new record; the payer, receiver, bank and account fields carry over.
                _ID = 0;
	        	// The backing field is set directly, which bypasses the DocumentDate setter, so
	        	// the number is drawn explicitly two lines below from the server date.
	        	_DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
                Amount = 0;
                DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
                _DocumentalConfirm = false;
	        	UpdateAction = ActionTypeENUM.ActionType_Addnew;
	        	return true;
	        }
		
        /// <summary>
        /// Resets every field to empty or zero and the date to server time. _ID survives in every
        /// mode except add new, so a load can still use it. Currency, OA_CostCentreID,
        /// BankAccountsID and ReceiverParentAccountsID are reset through their setters, and each of
        /// those runs a lookup.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                _ID = 0;
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            // InitDocumentDate is set to the same reset date, so later date edits compare against
            // it.
            InitDocumentDate = _DocumentDate;
            _Payer = "";
            PayerID = 0;
            _Payer = "";
            PayerCode = "";
            PayerBankID = 0;
            _PayerBankCode = "";
            PayerBankName = "";
            TaxPayerCode = "";
            TaxPayerName = "";
            ReceiverID = 0;
            _Receiver = "";
            ReceiverBankID = 0;
            _ReceiverBankCode = "";
            ReceiverBankName = "";
            ReceiverBankAccount = "";
            TreasuryCode = "";
            Amount = 0;
            Currency = "";
            Comment = "";
            AdditionalInfo = "";
            OA_TransactionTypesID = 0;
            DocumentNumber = 0;
            BankAccountsID = 0;
            ReceiverParentAccountsID = 0;
            OA_CostCentreID = 0;
            BeneficiaryBankSWIFT = "";
            ReceiverAddress = "";
            PayerAddress = "";
            IntermediateBankName = "";
            IntermediateBankSWIFT = "";
            IntermediateBankServiceType = "";
            DebitAmountAccount = "";
            DebitTransferAccount = "";
            RegistrationCountryCode = "";
            CountryCode = "";
            City = "";
            ReportingValue = "";
            _DocumentalConfirm = false;
        }
		
        private bool PrepareNewProperties(bool GetByID,string pDebitAmountAccount,string pDebitTransferChargesAccount)
        {
            // A fresh general transaction is prepared and the mode is set before clearing, so
            // ClearPublicVariables also resets _ID to 0.
            BOTransaction.AddNew(ActiveDatabase, false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
            Owner MYOwner = new Owner();
            MYOwner.Get(ActiveDatabase);
            // Assigning Payer runs its setter, which fills PayerCode and PayerAddress from
            // OA_Parameters by the owner name.
            Payer = MYOwner.Name;
            DataRow[] pDataRows;
            // The debit-charges account comes from the owner's bank accounts: the row whose
            // Account equals pDebitTransferChargesAccount, or the first row when none is given. No
            // match leaves DebitTransferAccount empty.
            if (MYOwner.OwnerBankAccountsView.Rows.Count > 0)
            {
                if (pDebitTransferChargesAccount != "")
                    pDataRows = MYOwner.OwnerBankAccountsView.Select("Account='" + SqlQuote(pDebitTransferChargesAccount) + "'");
                else
                {
                    // A one-element array holds the first row, so the code below treats both cases
                    // alike.
                    pDataRows = new DataRow[1];
                    pDataRows[0] = MYOwner.OwnerBankAccountsView.Rows[0];
                }
                if (pDataRows.Length > 0)
                    DebitTransferAccount = MyDORVOTRO_Tools.GetStringValue(pDataRows[0]["Account"].ToString());
            }
            // The same selection, driven by pDebitAmountAccount, fills the payer bank and the
            // related accounting account.
            if (MYOwner.OwnerBankAccountsView.Rows.Count > 0)
            {
                if (pDebitAmountAccount != "")
                    pDataRows = MYOwner.OwnerBankAccountsView.Select("Account='" + SqlQuote(pDebitAmountAccount) + "'");
                else
                {
                    pDataRows = new DataRow[1];
                    pDataRows[0] = MYOwner.OwnerBankAccountsView.Rows[0];
                }
                if (pDataRows.Length > 0)
                {
                    PayerBankID = MyDORVOTRO_Tools.GetIntValue(pDataRows[0]["OA_OwnerBankAccountsID"].ToString());
                    // The PayerBankCode setter looks up the bank name, which the next line
                    // replaces with the view's own Bank name value.
                    PayerBankCode = pDataRows[0]["Bank code"].ToString();
                    PayerBankName = pDataRows[0]["Bank name"].ToString();
                    DebitAmountAccount = MyDORVOTRO_Tools.GetStringValue(pDataRows[0]["Account"].ToString());
                    _BankAccountsID = MyDORVOTRO_Tools.GetIntValue(pDataRows[0]["OA_AccountsID"].ToString());
                    // The BankAccount setter looks up _BankAccountsID and BankAccountName again
                    // from the related account text. The ID assigned just above is therefore
                    // replaced by that lookup, and the name is then set again from the view.
                    BankAccount = MyDORVOTRO_Tools.GetStringValue(pDataRows[0]["Related accounting account"].ToString());
                    BankAccountName = MyDORVOTRO_Tools.GetStringValue(pDataRows[0]["Related accounting name"].ToString());
                }
            }


            // The number is drawn for the server date set by the clear step; for example, a
            // highest stored number of 41 for this type and year gives 42.
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(this.MySaveDataToDatabase);
            this.MySaveDataToDatabase[0].TableName = this.TableName;
            this.MySaveDataToDatabase[0].ID_FieldName = this.IDFieldName;
            this.MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // Filtering on ID 0 loads the SQLSelectForUpdate columns into slot 0; SetProperties
            // later writes into row 0 of this table.
            this.MySaveDataToDatabase[0].WHERE_String = "WHERE " + this.IDFieldName + " = 0";
            this.MySaveDataToDatabase[0].ViewForPermission = this.ViewName;

            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            this.MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Bank transfers (foreign currency)'";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, this.MySaveDataToDatabase, this.WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, 
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties");
                return false;
            }

            this.DataTable_ = this.WorkingDataTable[0];

            // Passing false also reads the default receiver parent account from the options and
            // resolves its ID.
            if (!FillAccountsProps(WorkingDataTable[2], false))
                return false;

            return true;
        }

        /// <summary>
        /// This function fill account properties
        /// </summary>
        /// <param name="ParDT"></param>
        /// <param name="OmmitAccount"></param>
        /// <returns></returns>
        private bool FillAccountsProps(DataTable ParDT, bool OmmitAccount = false)
        {
            // Error 51208 is raised when the options query returned no rows, which, given the
            // RIGHT JOIN, means the section is absent. Loading and new-record preparation both
            // fail in that case.
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[2].SQL_SELECT_String,
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties");
                return false;
            }
            else
            {
                // Rows are matched on their exact KeyName text; other keys, and the null row that
                // a section without options yields, change nothing.
                foreach (DataRow row in ParDT.Rows)
                {
                    if (!OmmitAccount && row["KeyName"].ToString() == "Receiver parent account")
                        _ReceiverParentAccount = row["ValueString"].ToString();
                    if (row["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                        ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(row["ValueString"].ToString());
                }
            }

            // The receiver parent account ID is resolved only for new records; with no matching
            // account row, _ReceiverParentAccountsID keeps the 0 set by the clear step.
            if (!OmmitAccount)
            {
                DataTable AuxDT = new DataTable();
                // The account text is trimmed and its quotes are doubled before it goes into the
                // N'...' literal.
                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" + SqlQuote(_ReceiverParentAccount.Trim()) + "')",
                                                            AuxDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties");
                    return false;
                }

                // Only a row whose Account equals the untrimmed option text exactly sets the ID.
                foreach(DataRow row in AuxDT.Rows)
                {
                    if (row["Account"].ToString() == this._ReceiverParentAccount)
                        _ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(row["OA_AccountsID"].ToString());
                }

            }

            return true;
        }

        /// <summary>
        /// This function return new document number for transactions
        /// </summary>
        /// <param name="TransactionDate"></param>
        /// <returns></returns>
        public int GetNewNumericDocumentNumber(DateTime TransactionDate)
        {
            // Returns one more than the highest NumericDocumentNumber of this transaction type
            // within the calendar year of TransactionDate, or 0 when the type cannot be resolved.
            // For year Y the filter spans DocumentDate from Y-1-1 inclusive to (Y+1)-1-1
            // exclusive.
            int DocYear = TransactionDate.Year;
            if (!GetTransactionTypeForPaymentOrders())
                return 0;
            string SQLSelect = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                                " AND [DocumentDate]>='" + DocYear.ToString() + "-1-1' AND [DocumentDate]<'" + (DocYear + 1).ToString() + "-1-1'";

            // This only reads; nothing is written, and the +1 is applied to whatever GetIntValue
            // returns for the maximum.
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLSelect, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                        ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>
        /// This function check if TransactionDate and NumericDocumentNumber already exist in Transactions table
        /// </summary>
        /// <param name="ExcludeOA_TransactionsID"></param>
        /// <param name="TransactionDate"></param>
        /// <param name="NumericDocumentNumber"></param>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime TransactionDate, int NumericDocumentNumber)
        {
            // Counts records of this transaction type that have the same number in the same
            // calendar year as TransactionDate. A nonzero ExcludeOA_TransactionsID leaves that
            // record out, so an edited record does not match itself; for example, checking number
            // 42 for record 15 counts only other rows numbered 42 that year. False is also
            // returned when the type cannot be resolved.
            int DocYear = TransactionDate.Year;
            if (!GetTransactionTypeForPaymentOrders())
                return false;
            string SQLSelect = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() + " AND " +
                                "[OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() + " AND [DocumentDate]>='" + DocYear.ToString() + "-1-1' AND " +
                                "[DocumentDate]<'" + (DocYear + 1).ToString() + "-1-1'" + (ExcludeOA_TransactionsID != 0 ?
                                "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() :
                                "");

            int RecordsFound = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLSelect, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                                              ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (RecordsFound > 0)
                return true;
            else
                return false;
        }

        private bool SetProperties()
        {
            // An empty DataTable_ means no row was loaded or prepared; this is reported as error
            // 51146 with the record description.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146,
                                            "",RecordVisualizer(),
                                            "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties");
                return false;
            }
            // Refreshes OA_TransactionTypesID by GUID, so the saved row is stamped with the
            // transfer type whatever was loaded.
            if (!GetTransactionTypeForPaymentOrders())
                return false;
            // The document date also becomes the transaction date. The general transaction takes
            // it too, but only while it has no entries.
            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            if (BOTransaction.EntriesListView.Rows.Count == 0)
                BOTransaction.TransactionDate = _DocumentDate;
            // ID columns receive DBNull for 0, so an unset reference is stored as null rather than
            // as ID 0.
            if (PayerID == 0)
                DataTable_.Rows[0]["PayerID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["PayerID"] = PayerID;
            DataTable_.Rows[0]["Payer"] = _Payer;
            DataTable_.Rows[0]["PayerAddress"] = PayerAddress;
            if (PayerBankID == 0)
                DataTable_.Rows[0]["PayerBankID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["PayerBankID"] = PayerBankID;
            DataTable_.Rows[0]["PayerCode"] = PayerCode;
            DataTable_.Rows[0]["PayerBankCode"] = _PayerBankCode;
            DataTable_.Rows[0]["PayerBankName"] = PayerBankName;
            DataTable_.Rows[0]["TaxPayerCode"] = TaxPayerCode;
            DataTable_.Rows[0]["TaxPayerName"] = TaxPayerName;
            if (ReceiverID == 0)
                DataTable_.Rows[0]["ReceiverID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["ReceiverID"] = ReceiverID;
            DataTable_.Rows[0]["Receiver"] = _Receiver;
            if (ReceiverBankID == 0)
                DataTable_.Rows[0]["ReceiverBankID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["ReceiverBankID"] = ReceiverBankID;
            DataTable_.Rows[0]["ReceiverBankCode"] = _ReceiverBankCode;
            DataTable_.Rows[0]["ReceiverBankName"] = ReceiverBankName;
            DataTable_.Rows[0]["ReceiverBankAccount"] = ReceiverBankAccount;
            DataTable_.Rows[0]["TreasuryCode"] = TreasuryCode;
            DataTable_.Rows[0]["Amount"] = Amount;
            // Currency is written as text from _Currency; _CurrencyID is not stored in this row.
            DataTable_.Rows[0]["Currency"] = _Currency;
            DataTable_.Rows[0]["DocumentComment"] = Comment;
            DataTable_.Rows[0]["AdditionalInfo"] = AdditionalInfo;
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            DataTable_.Rows[0]["ReceiverBankSWIFT"] = BeneficiaryBankSWIFT;
            DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
            DataTable_.Rows[0]["IntermediateBankName"] = IntermediateBankName;
            DataTable_.Rows[0]["IntermediateBankSWIFT"] = IntermediateBankSWIFT;
            DataTable_.Rows[0]["IntermediateBankServiceType"] = IntermediateBankServiceType;
            DataTable_.Rows[0]["DebitAmountAccount"] = DebitAmountAccount;
            DataTable_.Rows[0]["DebitTransfersAccount"] = DebitTransferAccount;
            DataTable_.Rows[0]["RegistrationCountryCode"] = RegistrationCountryCode;
            DataTable_.Rows[0]["CountryCode"] = CountryCode;
            DataTable_.Rows[0]["City"] = City;
            DataTable_.Rows[0]["ReportingValue"] = ReportingValue;
            // These three use the backing fields, which the setters and PrepareNewProperties keep
            // in step with the account and cost centre names.
            if (_BankAccountsID == 0)
                DataTable_.Rows[0]["BankAccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["BankAccountsID"] = _BankAccountsID;
            if (_ReceiverParentAccountsID == 0)
                DataTable_.Rows[0]["ReceiverParentAccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["ReceiverParentAccountsID"] = _ReceiverParentAccountsID;
            if (_OA_CostCentreID == 0)
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            return true;
            
        }

        /// <summary>
        /// This function update tansaction in database
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Order matters here. The row is filled first because the permission check receives
            // DataTable_, and both checks run before any database transaction opens, so a rejected
            // save has nothing to roll back.
            if (!SetProperties()) return false;

            // Checks
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;
            // Applies the evaluation-copy limit with the update threshold.
            if (!CheckProperties(ActionTypeENUM.ActionType_Update)) return false;

            // Begin transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                                        ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Marks the general transaction's save as coming from this class.
            BOTransaction.ActionSource = this.GetType().Name;
            
            // The general transaction is saved first so that its ID exists. On failure the
            // database transaction is rolled back and false is returned.
            if (!BOTransaction.Update(true, true))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            _ID = BOTransaction.ID;
            // The record shares the general transaction's ID. WorkingDataTable[0] is the same
            // table as DataTable_, so the row about to be saved carries that ID.
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;

            // Add new dependet record 
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), this.MySaveDataToDatabase);
            // Permissions for the current mode are applied to the slots, which are then saved
            // inside the open transaction, with action logging and the user ID taken from the
            // database settings.
            bool AreSaved = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1,
                                                                    ref _ID, -1, "Comment", this.MySaveDataToDatabase,
                                                                    this.WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                                                                    ActiveDatabase.OA_UsersID, this.GetType().Name); // Save data

            // On failure the rollback happens before the error is logged, and the message starts
            // with the record description.
            if (!AreSaved)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DBUpdateAction");
                return false;
            }

            // Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The ID is read back from the saved row after the commit.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }
		
        /// <summary>
        /// Loads the record in delete mode without its general transaction, then hands over to
        /// RealDelete, which loads it again itself.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
        	_ID = pID;
        	ActiveDatabase = pActiveDataBase;
        	if (!GetProperties(ActionTypeENUM.ActionType_Delete, false)) return false;
        	return RealDelete();
        }

        private bool RealDelete()
        {
            // Reloads the record, so DataTable_ and the slots hold current data for the permission
            // check and the save pass below.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false)) return false;

            UpdateAction = ActionTypeENUM.ActionType_Delete;

        	// The permission check runs before the transaction opens, so a refusal needs no
        	// rollback.
        	if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            // Begin transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            MySaveDataToDatabase[0].OnlyCheckPermissions = true;              
            // The slots are saved inside the open transaction with slot 0 flagged
            // OnlyCheckPermissions. A failure rolls back and logs with the record description.
            bool AreSaved = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2,
                                                                    ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, 
                                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, 
                                                                    ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name); // Save data
            if (!AreSaved)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, 
                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), 
                                        this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            BOTransaction.ActionSource = this.GetType().Name;
            // The general transaction with the same ID is deleted inside the same database
            // transaction, so a failure here also undoes the step above.
            if (!BOTransaction.Delete(_ID, ActiveDatabase))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            // Links are removed in both directions, whether this record is the source or the
            // target of the link.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, false,
                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
		
		private string RecordVisualizer()
        {
			// Builds a short identifier for error messages; for example, ID 15 with number 42
			// gives OA_TransactionsID=15 [42] followed by a newline.
			return IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]\n";
    	}

        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
    		// Applies only to evaluation copies and never to deletes, and counts transactions that
    		// are not start balances. Adding is refused at 200 or more, updating only above 200:
    		// with exactly 200, an existing record can still be saved but no new one can be added.
    		if ((ActiveDatabase.EvaluationCopy )&& (UpdateAction != ActionTypeENUM.ActionType_Delete))
    		{
    			string Result = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0",ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
    			if (((UpdateAction == ActionTypeENUM.ActionType_Addnew) && (MyDORVOTRO_Tools.GetIntValue(Result) >= 200))||((UpdateAction == ActionTypeENUM.ActionType_Update) && (MyDORVOTRO_Tools.GetIntValue(Result) > 200)))
    			{
    				ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                    return false;
    			}
    		}
    		return true;
    		}

        /// <summary>
        /// This function clear all transaction entries
        /// </summary>
        /// <returns></returns>
        public bool ClearTransactionEntries()
        {
            // Rows are deleted from the last index down, so removing a row does not shift the ones
            // still to visit. AcceptChanges then drops every row marked deleted.
            for (int i = BOTransaction.EntriesListView.Rows.Count-1; i >=0; i--)
            {
                BOTransaction.EntriesListView.Rows[i].Delete();
            }
            BOTransaction.EntriesListView.AcceptChanges();
            // The comment is cleared too, so CreateTransactionEntries can rebuild both.
            BOTransaction.TransactionComment = "";
            return true;
        }

        /// <summary>
        /// This functione create banl transfer's transaction entries
        /// </summary>
        /// <returns></returns>
        public bool CreateTransactionEntries()
        {
            // Existing entries are cleared, so the two new rows land at indexes 0 and 1.
            if (BOTransaction.EntriesListView.Rows.Count > 0)
                BOTransaction.EntriesListView.Clear();

            // Joins Comment and AdditionalInfo with one space: "Invoice 7" and "urgent" give
            // "Invoice 7 urgent", while an empty AdditionalInfo leaves a trailing space.
            BOTransaction.TransactionComment = Comment.Trim() + " " + AdditionalInfo.Trim();
            BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            BOTransaction.TransactionTypeGUID = GUID;    // PAYMENT ORDERS
            BOTransaction.TransactionDelay = false;

            // First entry: the payer's bank accounting account, credited with Amount in the
            // record's currency and cost centre.
            DataRow NewDataRow = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewDataRow);
            BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _BankAccountsID;
            BOTransaction.EntriesListView.Rows[0]["Credit amount"] = Amount;
            BOTransaction.EntriesListView.Rows[0]["Currency"] = _Currency;
            BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;

            NewDataRow = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewDataRow);
            // Second entry: the account under the receiver parent account for this receiver, found
            // by GetAccountByParent with the debtor/creditor category. No amount or currency is
            // set on this row here.
            BOTransaction.EntriesListView.Rows[1]["OA_AccountsID"] = this.MyAccount.GetAccountByParent(this._ReceiverParentAccountsID, AccountCategoryENUM.DebitorCreditor, 
                                                                                                        ReceiverID, ActiveDatabase, true);

            return true;
        }

        /// <summary>
        /// Read-only; it is set by loads and Duplicate, and by Update from the general
        /// transaction's ID.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }


        /// <summary>
        /// Read-only; it is loaded by a separate query and reset to false for new and duplicated
        /// records.
        /// </summary>
        public bool DocumentalConfirm
        {
            get { return _DocumentalConfirm; }
        }
        
        public string Payer
        {
            get { return _Payer; }
            // Each setter below stores the value and then queries ActiveDatabase to fill related
            // fields, so each assignment costs one or two lookups. Here the owner name selects
            // PayerCode and PayerAddress in OA_Parameters.
            set
            {
                _Payer = value;
                PayerCode = MyDORVOTRO_Tools.GetValue("OwnerCode","OA_Parameters", "[OwnerName]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                    ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                PayerAddress = MyDORVOTRO_Tools.GetValue("OwnerAddress", "OA_Parameters", "[OwnerName]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                    ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
	    }

        public string PayerBankCode
        {
            get { return _PayerBankCode; }
            // The bank code selects the bank name in OA_Banks.
            set
            {
                _PayerBankCode = value;
                PayerBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                    ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string Receiver
        {
            get { return _Receiver; }
            set
            {
                // The receiver name selects ReceiverID and ReceiverAddress in OA_DebitorCreditor.
                _Receiver = value;
                ReceiverID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorID", "OA_DebitorCreditor", "[Name]=N'" + SqlQuote(value) + "'", 
                                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, 
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                ReceiverAddress = MyDORVOTRO_Tools.GetValue("Address", "OA_DebitorCreditor", "[Name]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection, 
                                                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string ReceiverBankCode
        {
            get { return _ReceiverBankCode; }
            set
            {
                // The bank code fills ReceiverBankID and ReceiverBankName from OA_Banks.
                _ReceiverBankCode = value;
                ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_BanksID", "OA_Banks", "[Code]=N'" + SqlQuote(value) + "'",
                                                          ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                          ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                ReceiverBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection, 
                                                            ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
                // OA_CostCentreID and CostCentreName are kept in step, since setting either looks
                // up the other; here the name is found by ID.
                _OA_CostCentreID = value;
                _CostCentreName = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "[OA_CostCentreID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string CostCentreName
        {
            get { return _CostCentreName; }
            set
            {
                // Setting the name looks up the cost centre ID, which SetProperties and
                // CreateTransactionEntries use.
                _CostCentreName = value;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "[Name]=N'" + SqlQuote(value) + "'",
                                                          ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                          ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public string BankAccount
        {
            get { return _BankAccount; }
            set
            {
                // Setting the account text looks up _BankAccountsID and BankAccountName.
                // BankAccountsID does the reverse, so the ID used by SetProperties and
                // CreateTransactionEntries follows whichever side was set last.
                _BankAccount = value;
                _BankAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SqlQuote(value) + "'",
                                                          ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                          ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                BankAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection,
                                                            ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int BankAccountsID
        {
            get { return _BankAccountsID; }
            set
            {
                // Setting the ID looks up both the account text and its name.
                _BankAccountsID = value;
                _BankAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                BankAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string ReceiverParentAccount
        {
            get { return _ReceiverParentAccount; }
            set
            {
                // The same pairing for the receiver parent account, which selects the account
                // CreateTransactionEntries uses for the receiver.
                _ReceiverParentAccount = value;
                _ReceiverParentAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + SqlQuote(value) + "'",
                                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                ReceiverParentAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[Account]=N'" + SqlQuote(value) + "'", ActiveDatabase.DBCeConnection,
                                                                ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public int ReceiverParentAccountsID
        {
            get { return _ReceiverParentAccountsID; }
            set
            {
                // Setting the ID looks up the account text and its name.
                _ReceiverParentAccountsID = value;
                _ReceiverParentAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                                ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                ReceiverParentAccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "[OA_AccountsID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                                ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string Currency
        {
            get { return _Currency; }
            set
            {
                // The currency text and _CurrencyID are kept in step; only the text is written by
                // SetProperties and used in the entries.
                _Currency = value;
                _CurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + SqlQuote(value) + "'", 
                                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            }
        }

        public int CurrencyID
        {
            get { return _CurrencyID; }
            set
            {
                // Setting the ID looks up the currency text.
                _CurrencyID = value;
                _Currency = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=N'" + value + "'", ActiveDatabase.DBCeConnection,
                                                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        // Doubles single quotes so that a value can be placed inside a quoted literal
        private static string SqlQuote(string Value)
        {
            // Null becomes empty and each quote is doubled, so "Bank's" becomes "Bank''s" and fits
            // inside a quoted SQL literal.
            return Value == null ? "" : Value.Replace("'", "''");
        }
	}
}

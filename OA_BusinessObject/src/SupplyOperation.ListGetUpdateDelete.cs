/*
 * Lists, loads, creates, saves and deletes a supply document together with its item rows and its
 * accounting transaction. ListFillData and ListRefresh read a permission-filtered list into their
 * own one-slot arrays. Get, GetByID and Delete go through GetProperties, and AddNew goes through
 * PrepareNewProperties. Both fill slots 0 to 5 of MySaveDataToDatabase, read WorkingDataTable in
 * one call, keep slots 0 to 2 as DataTable_, ItemsView and ItemsDataTable, and hook the item-row
 * events. Update writes the fields back with SetProperties, saves BOTransaction first to obtain
 * the ID, links write-off rows to their entries and saves every table inside one database
 * transaction. So Get or AddNew must come before Update on the same instance.
 */
using GalmeBex;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OA_BusinessObject
{
    // The document's life cycle (list, AddNew, Get, Update, Delete) in the shape of ReturnFromCustomer.
    public partial class SupplyOperation
    {
        /// <summary>
        /// Set to Update or Delete by GetProperties and to Addnew by PrepareNewProperties. Update
        /// passes it to IsActionEnable, CheckProperties and SetViewPermissionForStruct. It must be
        /// set before ClearPublicVariables runs, because that method zeroes _ID only for Addnew.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Kept apart from MySaveDataToDatabase and WorkingDataTable, so filling a list leaves a
        /// loaded document's tables untouched; only ActiveDatabase is shared and reassigned.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>Currency of the document; its rate for the document date comes with it.</summary>
        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            // A value is taken only when MyCurrency.Get finds that currency. GetCurrencyRate runs
            // first, and the register currency then overrides its result with rate 1, not fixed.
            // An unknown nonzero ID logs error 51190 with the record text and keeps the previous
            // currency. A value of 0 that is not found is ignored without an error.
            set
            {
                if (MyCurrency.Get(value, ActiveDatabase))
                {
                    _OA_CurrenciesID = value;
                    GetCurrencyRate(MyCurrency.Currency_);
                    if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
                    {
                        _IsRateFixed = false;
                        _Rate = 1;
                    }
                }
                else if (value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }

        /// <summary>Currency rate. If the currency is the register currency then Rate = 1.</summary>
        public double Rate
        {
            // GetProperties, SetProperties and the OA_CurrenciesID setter all reset this to 1 for
            // the register currency, so any other value set here for that currency is replaced at
            // save.
            get { return _Rate; }
            set { _Rate = value; }
        }

        public bool IsRateFixed
        {
            get { return _IsRateFixed; }
            set { _IsRateFixed = value; }
        }

        /// <summary>Fills the list from the view.</summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Works the same way as the StockUnits list, except that GetViewPermission in
            // ListRefresh gets a third argument of -1.
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>Rereads the list from the database.</summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // An unreadable table yields no rows through the always-false 1=2 condition rather
            // than an error. Otherwise Filter_String passes through GetViewPermission.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            // After a failed read the error is logged and the read is repeated with 1=2 and no
            // ORDER BY, so the caller can still get an empty table; the method returns false.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }

        /// <summary>
        /// Sets _ID and the database before GetProperties, which builds every WHERE condition from
        /// _ID. Opening with ActionType_Update lets a later Update save changes to this existing
        /// document.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Same result as Get, under a second name.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            return Get(pID, pActiveDataBase);
        }

        /// <summary>Fills the document, its item rows and its transaction from the database.</summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            // The document shares its ID with its transaction: Update sets _ID from
            // BOTransaction.ID, and the entries are read by OA_TransactionsID = _ID. If no
            // transaction is found, the method returns false before any field is cleared.
            if (!BOTransaction.Get(_ID, ActiveDatabase))
            {
                return false;
            }

            UpdateAction = pUpdateAction;

            // Clears every field before reading. Because UpdateAction is Update or Delete here,
            // _ID is kept, which the WHERE conditions below need.
            ClearPublicVariables();

            // Returns false without logging an error itself.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // Slot layout: 0 is the document row for saving, 1 is the item view (read only), 2 is
            // the entries table saved under its own permission view, and 3 is the document's view
            // row, read for display fields. For example, _ID 57 gives "WHERE " + IDFieldName + " =
            // 57" for slots 0 and 3, and "WHERE OA_TransactionsID = 57" for slots 1 and 2.
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "ViewOA_SupplyOperationItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";
            MySaveDataToDatabase[3].TableName = ViewName;
            MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            // Slots 4 and 5 are unused on a saved document (its accounts are on its row) but
            // marked read only, so the save routine never writes them.
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            // Handlers are attached to the ItemsView just read, so OnTableNewRow, OnColumnChanging
            // and OnRowDelete respond to edits of the item rows.
            ItemsView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new DataRowChangeEventHandler(OnRowDelete);

            // A missing document row returns false even though the tables and handlers are already
            // in place.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }

            DataRow Row = DataTable_.Rows[0];
            // NULL dates are skipped, so they keep the server date that ClearPublicVariables set.
            if (!DBNull.Value.Equals(Row["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)Row["DocumentDate"], true);
            }
            if (!DBNull.Value.Equals(Row["DueDate"]))
            {
                DueDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)Row["DueDate"], true);
            }
            _Rate = MyDORVOTRO_Tools.GetDoubleValue(Row["Rate"].ToString().Trim(), 8);
            _IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(Row["IsRateFixed"].ToString().Trim());
            _Amount = MyDORVOTRO_Tools.GetDoubleValue(Row["Amount"].ToString().Trim(), 8);
            _VAT = MyDORVOTRO_Tools.GetDoubleValue(Row["VAT"].ToString().Trim(), 8);
            _Excise = MyDORVOTRO_Tools.GetDoubleValue(Row["Excise"].ToString().Trim(), 8);
            DocumentComment = Row["DocumentComment"].ToString().Trim();
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(Row["NumericDocumentNumber"].ToString().Trim());
            _ID = MyDORVOTRO_Tools.GetIntValue(Row[IDFieldName].ToString().Trim());
            _BuyerID = MyDORVOTRO_Tools.GetIntValue(Row["BuyerID"].ToString().Trim());
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(Row["OA_CostCentreID"].ToString().Trim());
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(Row["OA_CurrenciesID"].ToString().Trim());
            // A NULL currency counts as the register currency, which then forces rate 1, not
            // fixed, whatever is stored. For example, a NULL currency with a stored rate of 0
            // loads as the register currency with rate 1.
            if (_OA_CurrenciesID == 0)
            {
                _OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
            }
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                _IsRateFixed = false;
                _Rate = 1;
            }
            _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(Row["OA_SalePriceTypesID"].ToString());
            _OA_ParentForBuyerAccountsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_ParentForBuyerAccountsID"].ToString());
            _OA_IncomesAccountForSupplyID = MyDORVOTRO_Tools.GetIntValue(Row["OA_IncomesAccountForSupplyID"].ToString());
            _OA_IncomesAccountForZeroVATID = MyDORVOTRO_Tools.GetIntValue(Row["OA_IncomeAccountForZeroVATID"].ToString());
            _OA_IncomesAccountForUntaxedID = MyDORVOTRO_Tools.GetIntValue(Row["OA_IncomeAccountForUntaxedID"].ToString());
            _OA_ExpenseAccountForFreeSupplyID = MyDORVOTRO_Tools.GetIntValue(Row["OA_ExpenseAccountForFreeSupplyID"].ToString());
            _OA_ExpenseAccountForFixedAssetWriteOffID = MyDORVOTRO_Tools.GetIntValue(Row["OA_ExpenseAccountForFixedAssetWriteOffID"].ToString());
            OA_ExpenseForWriteOffAccountsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_ExpenseForWriteOffAccountsID"].ToString());
            OA_PayableVATAccountsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_PayableVATAccountsID"].ToString());
            OA_PayableExciseAccountsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_PayableExciseAccountsID"].ToString());
            _OwnerVATType = MyDORVOTRO_Tools.GetIntValue(Row["OwnerVATType"].ToString().Trim());
            _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(Row["DebitorCreditorVATType"].ToString().Trim());
            // The display fields come from the view row only when it exists; otherwise they keep
            // their cleared values, false and an empty string.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[3].Rows[0]["Documental confirm"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Price type"].ToString().Trim());
            }
            return true;
        }

        /// <summary>A new document: today, the parameters' cost centre and currency, the accounts of the options.</summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties();
        }

        private void ClearPublicVariables()
        {
            // Loads the owner so that _OwnerVATType can take its VAT type at the end of this
            // method.
            MyOwner.Get(ActiveDatabase);
            // Only a new document loses its ID. Get and Delete keep the ID that their read depends
            // on.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            _BuyerID = 0;
            _OA_CostCentreID = 0;
            _OA_CurrenciesID = 0;
            _OA_SalePriceTypesID = 0;
            _SalePriceType = "";
            _OA_ParentForBuyerAccountsID = 0;
            _OA_IncomesAccountForSupplyID = 0;
            _OA_IncomesAccountForZeroVATID = 0;
            _OA_IncomesAccountForUntaxedID = 0;
            _OA_ExpenseAccountForFreeSupplyID = 0;
            _OA_ExpenseAccountForFixedAssetWriteOffID = 0;
            OA_ExpenseForWriteOffAccountsID = 0;
            OA_PayableVATAccountsID = 0;
            OA_PayableExciseAccountsID = 0;
            _IsRateFixed = false;
            // Rate starts at 0. PrepareNewProperties sets it to 1 when the parameters row exists,
            // and GetProperties reads it from the row.
            _Rate = 0;
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;
            DocumentComment = "";
            DocumentNumber = 0;
            // The due date defaults to the document date but is flagged NULL, so SetProperties
            // writes NULL unless IsDueDateNULL is cleared.
            DueDate = _DocumentDate;
            IsDueDateNULL = true;
            _DocumentalConfirm = false;
            _OwnerVATType = (int)MyOwner.VATType;
            _DebitorCreditorVATType = 0;
        }

        private bool PrepareNewProperties()
        {
            // Prepares a new transaction, which Update saves before the document so the document
            // can take its ID.
            BOTransaction.AddNew(ActiveDatabase, false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // Filtering on ID 0 gives the new document its tables. SetProperties fails with 51146
            // until DataTable_ holds a row.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "ViewOA_SupplyOperationItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";
            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            // The parameters row with ID 1 supplies the default cost centre and the register
            // currency.
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            // The options of the section with the ID of the account each one names.
            MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString],[C].[OA_AccountsID] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] LEFT JOIN [OA_Accounts] AS [C] ON [C].[Account] = [A].[ValueString] WHERE [B].[SectionName]='Supply operations'";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            ItemsView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new DataRowChangeEventHandler(OnRowDelete);

            // Without a parameters row, the cost centre and currency stay 0 and the rate stays 0.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["RegisterCurrenciesID"].ToString());
                _Rate = 1;
            }
            // AddNew succeeds only if the options were read; the row checks and key matching are
            // in FillAccountsProps.
            return FillAccountsProps(WorkingDataTable[4]);
        }

        /// <summary>Fills in the accounts the supply posts to from its options.</summary>
        private bool FillAccountsProps(DataTable ParDT)
        {
            // An empty option table logs 51208, with the options query as the command, and fails
            // AddNew.
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[4].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Keys must match exactly, since the string switch is case-sensitive. Unknown keys are
            // ignored, and for a duplicate key the last row wins.
            foreach (DataRow Row in ParDT.Rows)
            {
                int AccountsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                switch (Row["KeyName"].ToString())
                {
                    case "Parent account for buyer": _OA_ParentForBuyerAccountsID = AccountsID; break;
                    case "Incomes account for supply": _OA_IncomesAccountForSupplyID = AccountsID; break;
                    case "Incomes account for zero VAT supply": _OA_IncomesAccountForZeroVATID = AccountsID; break;
                    case "Incomes account for untaxed supply": _OA_IncomesAccountForUntaxedID = AccountsID; break;
                    case "Expense account for free supply": _OA_ExpenseAccountForFreeSupplyID = AccountsID; break;
                    case "Expense account for item write off": OA_ExpenseForWriteOffAccountsID = AccountsID; break;
                    case "Expense account for fixed asset write off": _OA_ExpenseAccountForFixedAssetWriteOffID = AccountsID; break;
                    case "Payable VAT account": OA_PayableVATAccountsID = AccountsID; break;
                    case "Payable excise account": OA_PayableExciseAccountsID = AccountsID; break;
                }
            }
            return true;
        }

        /// <summary>Takes the document's state into its row; an ID of 0 is saved as NULL.</summary>
        private bool SetProperties()
        {
            // Without a document row there is nothing to write into, so the method logs 51146 with
            // the record text.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // The class's own transaction type (GUID); a missing one is reported by BOTransaction.
            BOTransaction.TransactionTypeGUID = GUID;
            // A transaction type that could not be resolved stops the save here.
            if (BOTransaction.OA_TransactionTypesID == 0)
            {
                return false;
            }
            // The transaction date follows the document date only while the transaction has no
            // entries; otherwise it keeps its own date.
            if (BOTransaction.EntriesListView.Rows.Count == 0)
            {
                BOTransaction.TransactionDate = _DocumentDate;
            }
            // Repeats the register-currency rule so that the saved row always has rate 1, not
            // fixed, for that currency.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                _IsRateFixed = false;
                _Rate = 1;
            }
            DataRow Row = DataTable_.Rows[0];
            // IsStartBalance is always written as 0, and TransactionDate takes the document date.
            Row["OA_TransactionTypesID"] = BOTransaction.OA_TransactionTypesID;
            Row["IsStartBalance"] = 0;
            Row["DocumentDate"] = _DocumentDate;
            Row["TransactionDate"] = _DocumentDate;
            Row["DocumentComment"] = DocumentComment;
            Row["NumericDocumentNumber"] = DocumentNumber;
            Row["BuyerID"] = _BuyerID == 0 ? (object)DBNull.Value : _BuyerID;
            Row["OA_CostCentreID"] = _OA_CostCentreID == 0 ? (object)DBNull.Value : _OA_CostCentreID;
            Row["OA_CurrenciesID"] = _OA_CurrenciesID == 0 ? (object)DBNull.Value : _OA_CurrenciesID;
            Row["Rate"] = _Rate;
            Row["IsRateFixed"] = _IsRateFixed;
            Row["Amount"] = _Amount;
            Row["VAT"] = _VAT;
            Row["Excise"] = _Excise;
            Row["OA_SalePriceTypesID"] = _OA_SalePriceTypesID == 0 ? (object)DBNull.Value : _OA_SalePriceTypesID;
            Row["OA_ParentForBuyerAccountsID"] = _OA_ParentForBuyerAccountsID == 0 ? (object)DBNull.Value : _OA_ParentForBuyerAccountsID;
            Row["OA_IncomesAccountForSupplyID"] = _OA_IncomesAccountForSupplyID == 0 ? (object)DBNull.Value : _OA_IncomesAccountForSupplyID;
            Row["OA_IncomeAccountForZeroVATID"] = _OA_IncomesAccountForZeroVATID == 0 ? (object)DBNull.Value : _OA_IncomesAccountForZeroVATID;
            Row["OA_IncomeAccountForUntaxedID"] = _OA_IncomesAccountForUntaxedID == 0 ? (object)DBNull.Value : _OA_IncomesAccountForUntaxedID;
            Row["OA_ExpenseAccountForFreeSupplyID"] = _OA_ExpenseAccountForFreeSupplyID == 0 ? (object)DBNull.Value : _OA_ExpenseAccountForFreeSupplyID;
            Row["OA_ExpenseAccountForFixedAssetWriteOffID"] = _OA_ExpenseAccountForFixedAssetWriteOffID == 0 ? (object)DBNull.Value : _OA_ExpenseAccountForFixedAssetWriteOffID;
            Row["OA_ExpenseForWriteOffAccountsID"] = OA_ExpenseForWriteOffAccountsID == 0 ? (object)DBNull.Value : OA_ExpenseForWriteOffAccountsID;
            Row["OA_PayableVATAccountsID"] = OA_PayableVATAccountsID == 0 ? (object)DBNull.Value : OA_PayableVATAccountsID;
            Row["OA_PayableExciseAccountsID"] = OA_PayableExciseAccountsID == 0 ? (object)DBNull.Value : OA_PayableExciseAccountsID;
            Row["DebitorCreditorVATType"] = _DebitorCreditorVATType;
            Row["OwnerVATType"] = _OwnerVATType;
            // The due date is saved only when IsDueDateNULL has been cleared.
            Row["DueDate"] = IsDueDateNULL ? (object)DBNull.Value : _DueDate;
            return true;
        }

        /// <summary>Saves the document, its item rows and its transaction, or nothing of them.</summary>
        public bool Update()
        {
            // CalculateTotals runs first, so whatever it changes in the fields reaches the row
            // through SetProperties.
            CalculateTotals();
            if (!SetProperties())
            {
                return false;
            }
            // The permission check and CheckProperties both run before a database transaction is
            // opened, so failing here leaves nothing to roll back.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // IsExternalDBTransaction is passed by reference here, and both the rollback and the
            // commit below receive it.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            BOTransaction.ActionSource = GetType().Name;
            // The transaction is saved before the document. On success its ID becomes the
            // document's ID and is written into row 0, so the document row is saved under the
            // transaction's ID.
            if (!BOTransaction.Update(true, false))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            _ID = BOTransaction.ID;
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;
            // CreateTransactionEntries numbers the write-off entries (ManagerialEntriesIndex) over
            // the stock rows and then the fixed-asset rows; each such row takes its entry's ID.
            if (BOTransaction.EntriesListView.Columns.Contains("ManagerialEntriesIndex"))
            {
                // Stock rows (type 0) come first, then fixed-asset rows (type 1), matching the
                // entry index. For example, two stock rows and one fixed-asset row give [stock 0,
                // stock 1, asset 0], so the entry with ManagerialEntriesIndex 2 goes to the asset
                // row. A row without a matching entry keeps its OA_EntriesID.
                DataRow[] WriteOffRows = ItemsView.Select("[Item type]=0").Concat(ItemsView.Select("[Item type]=1")).ToArray();
                for (int x = 0; x < WriteOffRows.Length; x++)
                {
                    DataRow[] currentr = BOTransaction.EntriesListView.Select("[ManagerialEntriesIndex] = " + x.ToString());
                    if (currentr.Length > 0)
                    {
                        WriteOffRows[x]["OA_EntriesID"] = currentr[0]["OA_EntriesID"];
                    }
                }
            }
            // Runs after the entry IDs are set on the item rows and before the save, so slot 2 is
            // saved with what it fills in.
            Fill_ItemsDataTable("OA_ManagerialEntriesID");

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // Saves the slots with _ID passed by reference. A failure rolls back the transaction
            // save as well, then logs the error with the record text.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting", 0);
                return false;
            }

            // The commit is reached only when the transaction and every table have been saved.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Loads the document with ActionType_Delete so that RealDelete works on its tables. If the
        /// load fails, false is returned and nothing is deleted.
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
    }
}

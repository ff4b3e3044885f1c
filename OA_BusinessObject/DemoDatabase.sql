-- DemoDatabase.sql: schema and starting rows of the demo database (Default.sdf), in SQLite SQL.
-- The SQL Server Compact stand-in (stubs/SqlServerCe) hands all work on to SQLite, so the demo
-- database is a SQLite file made from this script:
--     sqlite3 <folder>/Default.sdf < OA_BusinessObject/DemoDatabase.sql
-- Only the tables, columns and views that the program's jobs read and write are here: login
-- (DataBase.DatabaseConnection), cash transaction (Transaction, Entries) and supply operation
-- (DebitorCreditor, Item, Account, AcceptOperation).
-- SQL Server Compact has no views: on that path the code reads each view's SELECT from
-- OA_Views.ViewDeclaration and runs it as "(declaration) AS ViewName", so the views are rows of
-- OA_Views below and not CREATE VIEW statements.
-- Column types use the SQL Server Compact names (int, bit, float, datetime, nvarchar, ntext,
-- image) so that Mono.Data.Sqlite gives the DataTable columns the types the code expects
-- (bit -> Boolean, which GetBooleanValue needs; datetime -> DateTime for (DateTime) casts).
-- IDs are INTEGER PRIMARY KEY AUTOINCREMENT, the stand-in's @@IDENTITY.
-- Starting rows: user sa with no password (Password NULL: CheckUserAndPassword compares the
-- given password with "" then), the administrators' department, parameters with the register
-- currency GEL and cost centre, an open operation period, accounts 1110, 1210, 1610 and the
-- accounts the accept operation needs, a stock unit, the accept operation transaction type and
-- its system options. The evaluation-copy limits (200 transactions, 30 items, 30
-- debitors/creditors) stay in force: no rows are seeded that count against them.

-- Users, departments, permissions, operation periods, log --------------------------------------

CREATE TABLE [OA_Departments] (
  [OA_DepartmentsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [Name] nvarchar(100),
  [Leaf] bit,
  [Level] int,
  [SequenceNumber] int,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_Users] (
  [OA_UsersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UserName] nvarchar(100),
  [Password] image,
  [OA_DepartmentsID] int REFERENCES [OA_Departments]([OA_DepartmentsID]),
  [Question] int,
  [Answer] image,
  [Disable] bit,
  [ShowUser] bit,
  [NeedsChange] bit,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_ViewPermissions] (
  [OA_ViewPermissionsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [ViewName] nvarchar(100),
  [XML_WHERE] ntext,
  [XML_InsertCondition] ntext,
  [XML_UpdateCondition] ntext,
  [XML_DeleteCondition] ntext,
  [DenyRead] bit,
  [DenyInsert] bit,
  [DenyUpdate] bit,
  [DenyDelete] bit
);

CREATE TABLE [OA_TablePermissions] (
  [OA_TablePermissionsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [TableName] nvarchar(100),
  [XML_InsertCondition] ntext,
  [XML_UpdateCondition] ntext,
  [XML_DeleteCondition] ntext,
  [DenyRead] bit,
  [DenyInsert] bit,
  [DenyUpdate] bit,
  [DenyDelete] bit
);

CREATE TABLE [OA_OperPeriods] (
  [OA_OperPeriodsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [Type] nvarchar(1),
  [DateFrom] datetime,
  [DateTo] datetime,
  [ProgPeriodSQLStart] nvarchar(500),
  [ProgPeriodSQLEnd] nvarchar(500),
  [CanChangeOperationPeriod] bit,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_Log] (
  [OA_LogID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Action] nvarchar(50),
  [Date] datetime,
  [OA_UsersID] int,
  [ActionSource] nvarchar(100),
  [TableName] nvarchar(100),
  [RecordID] int,
  [Comment] ntext
);

-- Parameters (also the owner), currencies, cost centres, system options, views -----------------

CREATE TABLE [OA_Parameters] (
  [OA_ParametersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [RegisterCurrenciesID] int,
  [RegisterCurrenciesID2] int,
  [OA_CostCentreID] int,
  [OA_CostUnitID] int,
  [MakeActionLog] bit,
  [SetTransactionCreateAndLastUpdateDateTime] bit,
  [ComboButtonListItemsCount] int,
  [Major] int,
  [Minor] int,
  [Revision] int,
  [BuildNumber] int,
  [DatabaseType] int,
  [DatabaseLanguage] int,
  [WOBConvertorStatus] bit,
  [OwnerCode] nvarchar(50),
  [OwnerName] nvarchar(255),
  [OwnerAddress] nvarchar(255),
  [OwnerFirstPerson] nvarchar(100),
  [OwnerSecondPerson] nvarchar(100),
  [OwnerZip] nvarchar(20),
  [OA_CityID] int REFERENCES [OA_City]([OA_CityID]),
  [OA_CountryID] int REFERENCES [OA_Country]([OA_CountryID]),
  [VATType] int
);

CREATE TABLE [OA_Currencies] (
  [OA_CurrenciesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Currency] nvarchar(10),
  [Name] nvarchar(100),
  [Image] image
);

CREATE TABLE [OA_Rates] (
  [OA_RatesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_CurrenciesID] int,
  [Date] datetime,
  [Rate] float,
  [NumberOfUnits] float,
  [Rate2] float,
  [NumberOfUnits2] float,
  [BuyRate] float,
  [SaleRate] float
);

CREATE TABLE [OA_CostCentre] (
  [OA_CostCentreID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [OA_CostCentreGroupID] int REFERENCES [OA_CostCentreGroup]([OA_CostCentreGroupID]),
  [ParentID] int,
  [Leaf] bit,
  [Level] int,
  [Comment] nvarchar(255),
  [Address] nvarchar(255),
  [OA_CityID] int REFERENCES [OA_City]([OA_CityID]),
  [Zip] nvarchar(20),
  [OA_SalePriceTypesID] int REFERENCES [OA_SalePriceTypes]([OA_SalePriceTypesID])
);

CREATE TABLE [OA_CostUnit] (
  [OA_CostUnitID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [ParentID] int,
  [Leaf] bit,
  [Level] int,
  [Comment] nvarchar(255)
);

-- FieldInteger, FieldDouble and FieldBoolean stay NULL: Cashflow reads them as typed empty
-- columns of its report.
CREATE TABLE [OA_CashflowCategories] (
  [OA_CashflowCategoriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [Level] int,
  [Leaf] bit,
  [Abridgment] nvarchar(50),
  [Comment] nvarchar(255),
  [AlternativeComment] nvarchar(255),
  [FieldInteger] int,
  [FieldDouble] float,
  [FieldBoolean] bit
);

CREATE TABLE [OA_SystemOptions] (
  [OA_SystemOptionsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [SectionName] nvarchar(100),
  [KeyName] nvarchar(255),
  [ValueString] nvarchar(255),
  [OA_UsersID] int,
  [Level] int
);

CREATE TABLE [OA_Views] (
  [OA_ViewsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ViewName] nvarchar(100),
  [TableName] nvarchar(100),
  [Description] nvarchar(255),
  [DLL] nvarchar(100),
  [ViewDeclaration] ntext
);

CREATE TABLE [OA_ViewFields] (
  [OA_ViewFieldsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ViewsID] int,
  [ParentID] int,
  [SequenceNumber] int,
  [Field] nvarchar(100),
  [Description] nvarchar(100),
  [RelatedTable] nvarchar(255),
  [RelatedField] nvarchar(100),
  [RelationCriteria] nvarchar(500),
  [IsCustom] bit,
  [IsAttachedDocument] bit
);

-- Places, banks --------------------------------------------------------------------------------

CREATE TABLE [OA_Country] (
  [OA_CountryID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [CountryCode] nvarchar(10),
  [NumericCode] int
);

CREATE TABLE [OA_City] (
  [OA_CityID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [OA_CountryID] int REFERENCES [OA_Country]([OA_CountryID])
);

CREATE TABLE [OA_Banks] (
  [OA_BanksID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255)
);

CREATE TABLE [OA_OwnerBankAccounts] (
  [OA_OwnerBankAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ParametersID] int REFERENCES [OA_Parameters]([OA_ParametersID]),
  [SequenceNumber] int,
  [Account] nvarchar(50),
  [OA_BanksID] int REFERENCES [OA_Banks]([OA_BanksID]),
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_OwnerPhones] (
  [OA_OwnerPhonesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ParametersID] int REFERENCES [OA_Parameters]([OA_ParametersID]),
  [SequenceNumber] int,
  [Phone] nvarchar(50),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_OwnerAddresses] (
  [OA_OwnerAddressesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ParametersID] int REFERENCES [OA_Parameters]([OA_ParametersID]),
  [SequenceNumber] int,
  [Address] nvarchar(255),
  [OA_CityID] int REFERENCES [OA_City]([OA_CityID]),
  [OA_CountryID] int REFERENCES [OA_Country]([OA_CountryID]),
  [Zip] nvarchar(20),
  [Comment] nvarchar(255)
);

-- Debitors / creditors -------------------------------------------------------------------------

CREATE TABLE [OA_DebitorCreditorGroup] (
  [OA_DebitorCreditorGroupID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100)
);

CREATE TABLE [OA_SalePriceTypes] (
  [OA_SalePriceTypesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Description] nvarchar(100),
  [IsClosed] bit
);

CREATE TABLE [OA_DebitorCreditor] (
  [OA_DebitorCreditorID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255),
  [IsPerson] bit,
  [IsForeigner] bit,
  [OA_DebitorCreditorGroupID] int REFERENCES [OA_DebitorCreditorGroup]([OA_DebitorCreditorGroupID]),
  [OA_SalePriceTypesID] int REFERENCES [OA_SalePriceTypes]([OA_SalePriceTypesID]),
  [OA_CityID] int REFERENCES [OA_City]([OA_CityID]),
  [OA_CountryID] int REFERENCES [OA_Country]([OA_CountryID]),
  [BirthDay] datetime,
  [ClockNumber] nvarchar(50),
  [Address] nvarchar(255),
  [Zip] nvarchar(20),
  [SWIFT_Code] nvarchar(50),
  [FirstPerson] nvarchar(100),
  [SecondPerson] nvarchar(100),
  [TreasuryCode] nvarchar(50),
  [Comment] nvarchar(255),
  [VATType] int,
  [FieldDouble] float,
  [FieldBoolean] bit
);

CREATE TABLE [OA_DebitorCreditorBankAccounts] (
  [OA_DebitorCreditorBankAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SequenceNumber] int,
  [Account] nvarchar(50),
  [OA_BanksID] int,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_DebitorCreditorAddresses] (
  [OA_DebitorCreditorAddressesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SequenceNumber] int,
  [Address] nvarchar(255),
  [OA_CityID] int REFERENCES [OA_City]([OA_CityID]),
  [OA_CountryID] int REFERENCES [OA_Country]([OA_CountryID]),
  [Zip] nvarchar(20),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_DebitorCreditorPhones] (
  [OA_DebitorCreditorPhonesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SequenceNumber] int,
  [Phone] nvarchar(50),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_LegalIdentifiers] (
  [OA_LegalIdentifiersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SequenceNumber] int,
  [Number] nvarchar(50),
  [Date] datetime,
  [IssuedBy] nvarchar(255),
  [Comment] nvarchar(255)
);

-- Items ----------------------------------------------------------------------------------------

CREATE TABLE [OA_StockUnits] (
  [OA_StockUnitsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Unit] nvarchar(20)
);

CREATE TABLE [OA_ItemGroup] (
  [OA_ItemGroupID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100)
);

CREATE TABLE [OA_Manufacturers] (
  [OA_ManufacturersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100)
);

-- Item.Update inserts with the table's defaulted columns (GetTableDefaultColumns), so ItemType
-- and WrittenOff carry defaults; both are set before the insert.
CREATE TABLE [OA_Items] (
  [OA_ItemsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255),
  [CodeContainsWeight] bit,
  [HasDoubleRegisterUnit] bit,
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ItemGroupID] int REFERENCES [OA_ItemGroup]([OA_ItemGroupID]),
  [OA_ManufacturersID] int REFERENCES [OA_Manufacturers]([OA_ManufacturersID]),
  [OA_CurrenciesID] int REFERENCES [OA_Currencies]([OA_CurrenciesID]),
  [OA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [OA_StockUnitsID_SaleUnit] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [OA_StockUnitsID_ExciseUnit] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [InventoryNumber] nvarchar(50),
  [ManufacturerNumber] nvarchar(50),
  [Comment] nvarchar(255),
  [SalePrice] float,
  [ExciseRate] float,
  [ItemType] int DEFAULT 0,
  [WrittenOff] bit DEFAULT 0,
  [VATType] int,
  [CloseDate] datetime,
  [DateOfExpiration] datetime,
  [DepreciationAccrueMethod] int,
  [ProductionDate] datetime,
  [IncomeDate] datetime,
  [DateFunctioningBegan] datetime,
  [Transmetted] datetime,
  [BalanceCost] float,
  [Quantity] float,
  [LiquidationValue] float,
  [ServiceLife] float,
  [ProductionQuantityServiceLife] float,
  [ProductionQuantityChargingPeriod] float,
  [RemainedMonthsQuantityServiceLife] float,
  [YearDepreciationCoefficient] float,
  [ChargingMonthsQuantity] float,
  [DepreciationCost] float,
  [DepreciationAccrueAmount] float,
  [TotalWearRevaluationAmount] float,
  [TotalWear] float,
  [BalanceCostRevaluationAmount] float,
  [TotalWearByPurchaseDocument] float,
  [VAT] float,
  [ClosedByDesintegration] bit,
  [ClosedByIntegration] bit,
  [NotValuable] bit,
  [TotalWearOA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_EmployeeDepartmentID] int REFERENCES [OA_EmployeeDepartment]([OA_EmployeeDepartmentID]),
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [OA_CostCentreID] int REFERENCES [OA_CostCentre]([OA_CostCentreID]),
  [TechnicalDatas] ntext,
  [FieldBoolean] bit,
  [FieldDouble] float,
  [FieldCurrency] nvarchar(20)
);

CREATE TABLE [OA_ItemStockUnits] (
  [OA_ItemStockUnitsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [SequenceNumber] int,
  [RelatedOA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [RelatedUnitQuantity] float,
  [Measure] float,
  [StockRegisterRate] float
);

-- Accounts -------------------------------------------------------------------------------------

CREATE TABLE [OA_Accounts] (
  [OA_AccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Account] nvarchar(50),
  [Name] nvarchar(255),
  [Comment] nvarchar(255),
  [ParentID] int,
  [Level] int,
  [Leaf] bit,
  [Type] int,
  [Category] int,
  [WriteOffMethod] int,
  [Close] bit,
  [Nonbalance] bit,
  [EnableMinusStockBalance] bit,
  [OA_ItemsID] int,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID])
);

-- Transactions and entries ---------------------------------------------------------------------

CREATE TABLE [OA_TransactionTypes] (
  [OA_TransactionTypesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [GUID] nvarchar(50),
  [ContainsManagerialInformation] bit,
  [Comment] nvarchar(255),
  [Image] image
);

CREATE TABLE [OA_Transactions] (
  [OA_TransactionsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [TransactionDate] datetime,
  [Comment] nvarchar(255),
  [DocumentNumber] nvarchar(50),
  [DocumentalConfirm] bit,
  [Delay] bit,
  [IsStartBalance] bit,
  [HasEntries] bit,
  [Amount] float,
  [OA_CurrenciesID] int REFERENCES [OA_Currencies]([OA_CurrenciesID]),
  [OA_TransactionTypesID] int REFERENCES [OA_TransactionTypes]([OA_TransactionTypesID]),
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [CreateDate] datetime,
  [LastUpdateDate] datetime,
  [DocumentDate] datetime,
  [DueDate] datetime,
  [NumericDocumentNumber] int,
  [DocumentComment] nvarchar(255),
  [SellerID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SupplierID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [SupplierAddress] nvarchar(255),
  [SupplierAddressID] int,
  [Receiver] nvarchar(255),
  [ReceiverAddress] nvarchar(255),
  [ReceiverAddressID] int,
  [OA_CostCentreID] int REFERENCES [OA_CostCentre]([OA_CostCentreID]),
  [Rate] float,
  [IsRateFixed] bit,
  [VAT] float,
  [Excise] float,
  [RedistributableInvoiceExpense] float,
  [OA_ParentAccountForSellerID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PayedVATAccountID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PayedExciseAccountID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_IncomeAccountForFreeSupplyID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ExpenseForWriteOffAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [ToOA_CostCentreID] int REFERENCES [OA_CostCentre]([OA_CostCentreID]),
  [OA_SalePriceTypesID] int REFERENCES [OA_SalePriceTypes]([OA_SalePriceTypesID]),
  [BuyerID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [ReceiverID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [Supplier] nvarchar(255),
  [OA_ParentAccountForBuyerID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_IncomeAccountForEqualizeID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_IncomeAccountForZeroVATID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_IncomeAccountForUntaxedID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ReturnedGoodLossAccountID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ParentAccountOfSupplierID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PurchasedItemReturnAccountID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PayedExciseAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ExpenseAccountForFixedAssetWriteOffID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ParentForBuyerAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_IncomesAccountForSupplyID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_ExpenseAccountForFreeSupplyID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PayableVATAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_PayableExciseAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [DebitorCreditorVATType] int,
  [OwnerVATType] int,
  [RS_Waybill_ID] int,
  [RS_Waybill_Number] nvarchar(50),
  [RS_VAT_ID] int,
  [RS_VAT_Number] nvarchar(50),
  [RS_TaxDocument_ID] int,
  [RS_TaxDocument_Number] nvarchar(50),
  [SupplierCode] nvarchar(50),
  [SupplierBankID] int,
  [SupplierBankCode] nvarchar(50),
  [SupplierBankName] nvarchar(255),
  [SupplierBankAccount] nvarchar(50),
  [ReceiverCode] nvarchar(50),
  [ReceiverName] nvarchar(255),
-- Cash orders and bank transfers (B10).
  [OA_CashflowCategoriesID] int REFERENCES [OA_CashflowCategories]([OA_CashflowCategoriesID]),
  [AdditionalInfo] nvarchar(255),
  [PayerID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [Payer] nvarchar(255),
  [PayerCode] nvarchar(50),
  [PayerAddress] nvarchar(255),
  [PayerBankID] int,
  [PayerBankCode] nvarchar(50),
  [PayerBankName] nvarchar(255),
  [PayerBankAccount] nvarchar(50),
  [TaxPayerCode] nvarchar(50),
  [TaxPayerName] nvarchar(255),
  [ReceiverBankID] int,
  [ReceiverBankCode] nvarchar(50),
  [ReceiverBankName] nvarchar(255),
  [ReceiverBankAccount] nvarchar(50),
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [OA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [Quantity] float,
  [OA_ManufacturingExecutionOrderID] int REFERENCES [OA_ManufacturingExecutionOrder]([OA_ManufacturingExecutionOrderID]),
  [ReceiverBankSWIFT] nvarchar(50),
  [IntermediateBankName] nvarchar(255),
  [IntermediateBankSWIFT] nvarchar(50),
  [IntermediateBankServiceType] nvarchar(50),
  [OA_AccountsID] int,
  [BankAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [ReceiverParentAccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [TransactionReceiverCashAccountInRegisterCurrencyID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [TransactionReceiverCashAccountInOtherCurrencyID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [PurposeCode] nvarchar(50),
  [TreasuryCode] nvarchar(50),
  [Document] nvarchar(255),
  [DateAndPlace] nvarchar(255),
  [Currency] nvarchar(10),
  [DebitAmountAccount] nvarchar(50),
  [DebitTransfersAccount] nvarchar(50),
  [RegistrationCountryCode] nvarchar(10),
  [CountryCode] nvarchar(10),
  [City] nvarchar(100),
  [ReportingValue] nvarchar(50)
);

-- Amounts, equivalents, quantities and stock are signed: debit positive, credit negative, and
-- the other way round when IsReverseEntry is set (Transaction.SetEntryOneRow).
CREATE TABLE [OA_Entries] (
  [OA_EntriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int REFERENCES [OA_Transactions]([OA_TransactionsID]),
  [SequenceNumber] int,
  [MainEntry] bit,
  [MainEntryID] int,
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [OA_CurrenciesID] int REFERENCES [OA_Currencies]([OA_CurrenciesID]),
  [Rate] float,
  [Rate2] float,
  [IsRateFixed] bit,
  [Amount] float,
  [Equivalent] float,
  [Equivalent2] float,
  [Quantity] float,
  [Stock] float,
  [StockAvailable] float,
  [StockRegisterRate] float,
  [OA_StockUnitsID] int,
  [IsReverseEntry] bit,
  [Memorial] int,
  [Comment] nvarchar(255),
  [OA_CostCentreID] int,
  [OA_CostUnitID] int,
  [OA_CashflowCategoriesID] int REFERENCES [OA_CashflowCategories]([OA_CashflowCategoriesID]),
  [RelatedOA_EntriesID] int,
  [RelatedOA_TransactionsID] int,
  [RelatedSequenceNumber] int,
  [AmountCalculationType] int,
  [ActionInCaseDisbalance] int,
  [OA_SalaryResultsID] int,
  [InternalTurnOver] bit,
  [TransferWithinCostCentreGroup] bit,
  [FieldBoolean] bit,
  [FieldInt] int
);

CREATE TABLE [OA_EntriesAudit] (
  [OA_EntriesAuditID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int,
  [OA_AccountsID] int,
  [OA_CostCentreID] int,
  [Stock] float,
  [IsReverseEntry] bit
);

CREATE TABLE [OA_TransactionLinks] (
  [OA_TransactionLinksID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int,
  [OA_TransactionsIDLink] int,
  [PaidAmount] float
);

CREATE TABLE [OA_FIFOLIFO] (
  [OA_FIFOLIFOID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int,
  [OA_EntriesID] int,
  [SequenceNumber] int,
  [InvoiceOA_EntriesID] int,
  [InvoiceSequenceNumber] int,
  [Stock] float,
  [Equivalent] float,
  [Equivalent2] float
);

-- Item rows of managerial operations (accept operation).
CREATE TABLE [OA_ManagerialEntries] (
  [OA_ManagerialEntriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int REFERENCES [OA_Transactions]([OA_TransactionsID]),
  [SequenceNumber] int,
  [OA_ItemsID] int,
  [OA_StockUnitsID] int,
  [OA_AccountsID] int,
  [OA_EntriesID] int,
  [Quantity] float,
  [QuantityInRegisterUnit] float,
  [Price] float,
  [Amount] float,
  [VATRate] float,
  [VAT] float,
  [ExciseRate] float,
  [Excise] float,
  [ItemType] int,
  [ItemVATType] int,
  [SupplierItemVATType] int,
  [IsInvoiceExpense] bit,
  [FreeSupply] bit,
  [UnitPrimeCost] float,
  [OA_AccountsIDTo] int,
  [PrimeCost] float,
  [RSItemVATType] int,
  [ItemCode] nvarchar(50),
  [Item] nvarchar(255),
  [Unit] nvarchar(20),
  [ItemSalePrice] float,
  [ItemSalePriceOA_CurrenciesID] int,
  [ItemSalePriceOA_StockUnitsID] int,
  [ItemSalePriceInSaleCurrencyAndUnit] float,
  [OA_CostCentreID] int,
  [OA_CostDriverID] int,
  [QuantityForOneProduct] float
);

CREATE TABLE [OA_InvoiceExpensesItems] (
  [OA_InvoiceExpensesItemsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int,
  [Related_OA_TransactionsID] int,
  [OA_EntriesID] int,
  [OA_AccountsID] int,
  [OA_StockUnitsID] int,
  [ManagerialEntrySequenceNumber] int,
  [ExpenseAmount] float,
  [InvoiceNo] nvarchar(50),
  [InvoiceDate] datetime,
  [InvoiceQuantity] float,
  [InvoiceAmount] float,
  [OA_InvoiceCurrenciesID] int,
  [InvoiceEquivalent] float,
  [InvoiceEquivalent2] float,
  [InvoiceStock] float,
  [OA_InvoiceStockUnitsID] int
);

-- Views (SELECTs stored in OA_Views, see the top of the file) -----------------------------------

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_ParametersBrief','OA_Parameters','Parameters',
 'SELECT [P].[OA_ParametersID],[P].[RegisterCurrenciesID],[C1].[Currency] AS [Register currency],[P].[RegisterCurrenciesID2],[C2].[Currency] AS [Register currency2],[P].[OA_CostCentreID],[CC].[Name] AS [Cost centre name],[CC].[OA_CostCentreGroupID],[P].[OA_CostUnitID],[CU].[Name] AS [Cost unit name],[P].[OwnerName] AS [Owner name],[P].[OwnerAddress] AS [Owner Address] FROM [OA_Parameters] AS [P] LEFT JOIN [OA_Currencies] AS [C1] ON [C1].[OA_CurrenciesID]=[P].[RegisterCurrenciesID] LEFT JOIN [OA_Currencies] AS [C2] ON [C2].[OA_CurrenciesID]=[P].[RegisterCurrenciesID2] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[P].[OA_CostCentreID] LEFT JOIN [OA_CostUnit] AS [CU] ON [CU].[OA_CostUnitID]=[P].[OA_CostUnitID]'),
('ViewOA_Currencies','OA_Currencies','Currencies',
 'SELECT [C].[OA_CurrenciesID],[C].[Currency],[C].[Name],[R].[Date],[R].[Rate],[R].[NumberOfUnits],[R].[Rate2],[R].[NumberOfUnits2] FROM [OA_Currencies] AS [C] LEFT JOIN [OA_Rates] AS [R] ON [R].[OA_CurrenciesID]=[C].[OA_CurrenciesID] AND [R].[Date]=(SELECT MAX([R2].[Date]) FROM [OA_Rates] AS [R2] WHERE [R2].[OA_CurrenciesID]=[C].[OA_CurrenciesID])'),
('ViewOA_Accounts','OA_Accounts','Accounts',
 'SELECT [A].[OA_AccountsID],[A].[Account],[A].[Name],[A].[Comment],[A].[ParentID],[A].[Level],[A].[Leaf],[A].[Type],[A].[Category],[A].[WriteOffMethod] AS [WriteOff Method],[A].[Close],[A].[Nonbalance],[A].[EnableMinusStockBalance],[A].[OA_ItemsID],[I].[ItemType] AS [Item type],[A].[OA_DebitorCreditorID],[D].[IsPerson] AS [Is person] FROM [OA_Accounts] AS [A] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID] LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[A].[OA_DebitorCreditorID]'),
('ViewOA_Transactions','OA_Transactions','Transactions',
 'SELECT [T].[OA_TransactionsID],[T].[TransactionDate] AS [Transaction date],[T].[DocumentNumber] AS [Document number],[T].[Comment],[T].[Amount],[C].[Currency],[T].[OA_CurrenciesID],[TT].[Name] AS [Transaction type],[T].[OA_TransactionTypesID],[T].[Delay],[T].[DocumentalConfirm] AS [Documental confirm],[T].[IsStartBalance] AS [Is start balance],[T].[HasEntries] AS [Has entries],[U].[UserName] AS [User],[T].[OA_UsersID],[T].[OA_DepartmentsID],[T].[CreateDate] AS [Create date],[T].[LastUpdateDate] AS [Last update date] FROM [OA_Transactions] AS [T] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[T].[OA_CurrenciesID] LEFT JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID] LEFT JOIN [OA_Users] AS [U] ON [U].[OA_UsersID]=[T].[OA_UsersID]'),
('ViewOA_TransactionEntries','OA_Entries','Transaction entries',
 'SELECT [E].[OA_EntriesID],[E].[OA_TransactionsID],[E].[SequenceNumber] AS [Sequence number],[E].[MainEntry] AS [Main entry],[E].[MainEntryID],[A].[Account],[E].[OA_AccountsID],[A].[Name] AS [Account name],[A].[Close] AS [Account close],[A].[Leaf] AS [Account leaf],[A].[Type] AS [Account type],[A].[Category] AS [Account category],[A].[Nonbalance] AS [Account nonbalance],[A].[WriteOffMethod] AS [Account writeOff method],[A].[OA_ItemsID],[I].[ItemType] AS [Item type],[A].[OA_DebitorCreditorID],[D].[IsPerson] AS [Is person],[C].[Currency],[E].[OA_CurrenciesID],[E].[Rate],[E].[Rate2],[E].[IsRateFixed] AS [Is rate fixed],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Amount]>0) THEN [E].[Amount] ELSE 0 END AS [Debit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Amount]<0) THEN -[E].[Amount] ELSE 0 END AS [Credit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Equivalent]>0) THEN [E].[Equivalent] ELSE 0 END AS [Debit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Equivalent]<0) THEN -[E].[Equivalent] ELSE 0 END AS [Credit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Equivalent2]>0) THEN [E].[Equivalent2] ELSE 0 END AS [Debit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Equivalent2]<0) THEN -[E].[Equivalent2] ELSE 0 END AS [Credit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Quantity]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Quantity]>0) THEN [E].[Quantity] ELSE 0 END AS [Debit quantity],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Quantity]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Quantity]<0) THEN -[E].[Quantity] ELSE 0 END AS [Credit quantity],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Stock]>0) THEN [E].[Stock] ELSE 0 END AS [Debit stock],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[Stock]<0) THEN -[E].[Stock] ELSE 0 END AS [Credit stock],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[StockAvailable]<0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[StockAvailable]>0) THEN [E].[StockAvailable] ELSE 0 END AS [Debit stock available],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[StockAvailable]>0) OR (COALESCE([E].[IsReverseEntry],0)=0 AND [E].[StockAvailable]<0) THEN -[E].[StockAvailable] ELSE 0 END AS [Credit stock available],'
 || '[E].[IsReverseEntry] AS [Is reverse entry],[E].[OA_StockUnitsID],[S].[Unit],[SR].[Unit] AS [Register unit],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[E].[StockRegisterRate] AS [Stock register rate],[E].[AmountCalculationType] AS [Amount calculation type],[E].[ActionInCaseDisbalance] AS [Action in case disbalance],[E].[Memorial],[E].[Comment],[CC].[Name] AS [Cost centre],[E].[OA_CostCentreID],[CC].[OA_CostCentreGroupID],[CU].[Name] AS [Cost unit],[E].[OA_CostUnitID],[CF].[Abridgment] AS [Cash flow],[E].[OA_CashflowCategoriesID],[E].[RelatedOA_EntriesID] AS [Related OA_EntriesID],[E].[RelatedOA_TransactionsID] AS [Related OA_TransactionsID],[RT].[DocumentNumber] AS [Related document number],[E].[RelatedSequenceNumber] AS [Related sequence number],[E].[OA_SalaryResultsID] '
 || 'FROM [OA_Entries] AS [E] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[E].[OA_AccountsID] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID] LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[A].[OA_DebitorCreditorID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[E].[OA_CurrenciesID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[E].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[E].[OA_CostCentreID] LEFT JOIN [OA_CostUnit] AS [CU] ON [CU].[OA_CostUnitID]=[E].[OA_CostUnitID] LEFT JOIN [OA_CashflowCategories] AS [CF] ON [CF].[OA_CashflowCategoriesID]=[E].[OA_CashflowCategoriesID] LEFT JOIN [OA_Transactions] AS [RT] ON [RT].[OA_TransactionsID]=[E].[RelatedOA_TransactionsID]'),
('ViewOA_DebitorCreditors','OA_DebitorCreditor','Debitors/creditors',
 'SELECT [D].[OA_DebitorCreditorID],[D].[Code],[D].[Name],[D].[IsPerson] AS [Is person],[D].[IsForeigner] AS [Is foreigner],[G].[Name] AS [Group],[D].[Address],[CI].[Name] AS [City],[CO].[Name] AS [Country],[D].[VATType] AS [VAT type],[D].[Comment] FROM [OA_DebitorCreditor] AS [D] LEFT JOIN [OA_DebitorCreditorGroup] AS [G] ON [G].[OA_DebitorCreditorGroupID]=[D].[OA_DebitorCreditorGroupID] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[D].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[D].[OA_CountryID]'),
('ViewOA_DebitorCreditorBankAccounts','OA_DebitorCreditorBankAccounts','Debitor/creditor bank accounts',
 'SELECT [BA].[OA_DebitorCreditorBankAccountsID],[BA].[OA_DebitorCreditorID],[BA].[SequenceNumber],[BA].[Account],[BA].[OA_BanksID],[B].[Code] AS [Bank code],[B].[Name] AS [Bank name],[BA].[Comment] FROM [OA_DebitorCreditorBankAccounts] AS [BA] LEFT JOIN [OA_Banks] AS [B] ON [B].[OA_BanksID]=[BA].[OA_BanksID]'),
('ViewOA_DebitorCreditorAddresses','OA_DebitorCreditorAddresses','Debitor/creditor addresses',
 'SELECT [AD].[OA_DebitorCreditorAddressesID],[AD].[OA_DebitorCreditorID],[AD].[SequenceNumber],[AD].[Address],[AD].[OA_CityID],[CI].[Name] AS [City],[AD].[OA_CountryID],[CO].[Name] AS [Country],[AD].[Zip],[AD].[Comment] FROM [OA_DebitorCreditorAddresses] AS [AD] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[AD].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[AD].[OA_CountryID]'),
('ViewOA_DebitorCreditorPhones','OA_DebitorCreditorPhones','Debitor/creditor phones',
 'SELECT [P].[OA_DebitorCreditorPhonesID],[P].[OA_DebitorCreditorID],[P].[SequenceNumber],[P].[Phone],[P].[Comment] FROM [OA_DebitorCreditorPhones] AS [P]'),
('ViewOA_LegalIdentifiers','OA_LegalIdentifiers','Legal identifiers',
 'SELECT [L].[OA_LegalIdentifiersID],[L].[OA_DebitorCreditorID],[L].[SequenceNumber],[L].[Number],[L].[Date],[L].[IssuedBy] AS [Issued by],[L].[Comment] FROM [OA_LegalIdentifiers] AS [L]'),
('ViewOA_OwnerBankAccounts','OA_OwnerBankAccounts','Owner bank accounts',
 'SELECT [BA].[OA_OwnerBankAccountsID],[BA].[SequenceNumber],[BA].[Account],[BA].[OA_BanksID],[B].[Code] AS [Bank code],[B].[Name] AS [Bank name],[BA].[OA_AccountsID],[A].[Account] AS [Related accounting account],[A].[Name] AS [Related accounting name],[BA].[Comment] FROM [OA_OwnerBankAccounts] AS [BA] LEFT JOIN [OA_Banks] AS [B] ON [B].[OA_BanksID]=[BA].[OA_BanksID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[BA].[OA_AccountsID]'),
('ViewOA_OwnerPhones','OA_OwnerPhones','Owner phones',
 'SELECT [P].[OA_OwnerPhonesID],[P].[SequenceNumber],[P].[Phone],[P].[Comment] FROM [OA_OwnerPhones] AS [P]'),
('ViewOA_OwnerAddresses','OA_OwnerAddresses','Owner addresses',
 'SELECT [AD].[OA_OwnerAddressesID],[AD].[SequenceNumber],[AD].[Address],[AD].[OA_CityID],[CI].[Name] AS [City],[AD].[OA_CountryID],[CO].[Name] AS [Country],[AD].[Zip],[AD].[Comment] FROM [OA_OwnerAddresses] AS [AD] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[AD].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[AD].[OA_CountryID]'),
('ViewOA_Items','OA_Items','Items',
 'SELECT [I].[OA_ItemsID],[I].[Code],[I].[Name],[S].[Unit],[A].[Account] AS [Register parent account],[G].[Name] AS [Group],[I].[ItemType] AS [Item type],[I].[SalePrice] AS [Sale price],[C].[Currency],[I].[Comment] FROM [OA_Items] AS [I] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[I].[OA_AccountsID] LEFT JOIN [OA_ItemGroup] AS [G] ON [G].[OA_ItemGroupID]=[I].[OA_ItemGroupID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[I].[OA_CurrenciesID]'),
('ViewOA_ItemStockUnits','OA_ItemStockUnits','Item stock units',
 'SELECT [U].[OA_ItemStockUnitsID],[U].[OA_ItemsID],[U].[SequenceNumber],[U].[RelatedOA_StockUnitsID],[S].[Unit] AS [Related unit],[U].[RelatedUnitQuantity] AS [Related unit quantity],[U].[Measure],[U].[StockRegisterRate] AS [Stock register rate],[I].[Code] FROM [OA_ItemStockUnits] AS [U] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[U].[RelatedOA_StockUnitsID] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[U].[OA_ItemsID]'),
-- AcceptOperation swaps the GUID below for the transaction type's own and may append
-- " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL", so the declaration ends in that WHERE.
('ViewOA_AcceptOperations','OA_Transactions','Accept operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[S].[Code] AS [Seller code],[S].[Name] AS [Seller],[SP].[Code] AS [Supplier code],[SP].[Name] AS [Supplier],[CC].[Name] AS [Cost centre],[C].[Currency],[A1].[Account] AS [Parent account for seller],[A2].[Account] AS [Payed VAT account],[A3].[Account] AS [Incomes account for free accept],[A4].[Account] AS [Payed excise account],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [S] ON [S].[OA_DebitorCreditorID]=[OA_Transactions].[SellerID] LEFT JOIN [OA_DebitorCreditor] AS [SP] ON [SP].[OA_DebitorCreditorID]=[OA_Transactions].[SupplierID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[OA_Transactions].[OA_ParentAccountForSellerID] LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[OA_Transactions].[OA_PayedVATAccountID] LEFT JOIN [OA_Accounts] AS [A3] ON [A3].[OA_AccountsID]=[OA_Transactions].[OA_IncomeAccountForFreeSupplyID] LEFT JOIN [OA_Accounts] AS [A4] ON [A4].[OA_AccountsID]=[OA_Transactions].[OA_PayedExciseAccountID] WHERE [OA_TransactionTypes].[GUID]=''DBE6D069-453E-4DB5-A010-D528DD66227D'''),
('ViewOA_AcceptOperationItems','OA_ManagerialEntries','Accept operation items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[M].[IsInvoiceExpense] AS [Is invoice expense],[M].[FreeSupply] AS [Free accept],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_EntriesID],[M].[ItemCode] AS [Supplier item code],[M].[Item] AS [Supplier item name],[M].[Unit] AS [Supplier item unit],[M].[SupplierItemVATType] AS [Supplier item VAT type] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]'),
('ViewOA_InvoiceExpensesItems','OA_InvoiceExpensesItems','Invoice expenses items',
 'SELECT [X].[OA_InvoiceExpensesItemsID],[X].[OA_TransactionsID],[X].[Related_OA_TransactionsID],[X].[OA_EntriesID],[X].[OA_AccountsID],[A].[ParentID] AS [OA_ParentAccountsID],[A].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[X].[OA_StockUnitsID],[SU].[Unit],[X].[ManagerialEntrySequenceNumber],[X].[ExpenseAmount] AS [Expense amount],[X].[InvoiceNo] AS [Invoice number],[X].[InvoiceDate] AS [Invoice date],[X].[InvoiceQuantity] AS [Invoice quantity],[X].[InvoiceAmount] AS [Invoice amount],[X].[OA_InvoiceCurrenciesID],[C].[Currency] AS [Invoice currency],[X].[InvoiceEquivalent] AS [Invoice equivalent],[X].[InvoiceEquivalent2] AS [Invoice equivalent2],[X].[InvoiceStock] AS [Invoice stock],[X].[OA_InvoiceStockUnitsID],[S].[Unit] AS [Invoice unit] FROM [OA_InvoiceExpensesItems] AS [X] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[X].[OA_AccountsID] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[X].[OA_InvoiceCurrenciesID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[X].[OA_InvoiceStockUnitsID] LEFT JOIN [OA_StockUnits] AS [SU] ON [SU].[OA_StockUnitsID]=[X].[OA_StockUnitsID]');

-- Starting rows --------------------------------------------------------------------------------

-- ParentID 0 makes the department's users administrators (DataBase.SetProperties).
INSERT INTO [OA_Departments] ([OA_DepartmentsID],[ParentID],[Name],[Leaf],[Level]) VALUES (1,0,'Administrators',1,0);
-- No password: Password stays NULL, which CheckUserAndPassword reads as "". ShowUser lists it at login (GetOA_Users).
INSERT INTO [OA_Users] ([OA_UsersID],[UserName],[Password],[OA_DepartmentsID],[Question],[Answer],[Disable],[ShowUser]) VALUES (1,'sa',NULL,1,0,NULL,0,1);
-- Open operation period of the user, from 2000 to 2100 (Type F = fixed dates).
INSERT INTO [OA_OperPeriods] ([OA_UsersID],[OA_DepartmentsID],[Type],[DateFrom],[DateTo],[CanChangeOperationPeriod],[Comment]) VALUES (1,NULL,'F','2000-01-01 00:00:00','2100-01-01 00:00:00',1,'Open period');

INSERT INTO [OA_Currencies] ([OA_CurrenciesID],[Currency],[Name]) VALUES (1,'GEL','Georgian lari');
INSERT INTO [OA_Rates] ([OA_CurrenciesID],[Date],[Rate],[NumberOfUnits],[Rate2],[NumberOfUnits2]) VALUES (1,'2000-01-01 00:00:00',1,1,0,1);
INSERT INTO [OA_CostCentre] ([OA_CostCentreID],[Name],[OA_CostCentreGroupID],[ParentID],[Leaf],[Level]) VALUES (1,'Main warehouse',NULL,0,1,0);
INSERT INTO [OA_StockUnits] ([OA_StockUnitsID],[Unit]) VALUES (1,'pcs');

-- WOBConvertorStatus stays NULL (not converted); the version is the system version 7.0.0.6835.
INSERT INTO [OA_Parameters] ([OA_ParametersID],[RegisterCurrenciesID],[RegisterCurrenciesID2],[OA_CostCentreID],[OA_CostUnitID],[MakeActionLog],[SetTransactionCreateAndLastUpdateDateTime],[ComboButtonListItemsCount],[Major],[Minor],[Revision],[BuildNumber],[DatabaseType],[DatabaseLanguage],[WOBConvertorStatus],[OwnerCode],[OwnerName],[OwnerAddress],[VATType])
VALUES (1,1,NULL,1,NULL,1,1,10,7,0,0,6835,0,0,NULL,'','Demo company','',0);

-- Chart of accounts: Type 0 active / 1 passive, Category 0 financial, WriteOffMethod 1 FIFO.
-- Item and supplier accounts are created below 1610 and 3110 by the accept operation.
INSERT INTO [OA_Accounts] ([OA_AccountsID],[Account],[Name],[Comment],[ParentID],[Level],[Leaf],[Type],[Category],[WriteOffMethod],[Close],[Nonbalance],[EnableMinusStockBalance]) VALUES
(1,'1110','Cash in national currency','',0,0,1,0,0,0,0,0,0),
(2,'1210','Bank account in national currency','',0,0,1,0,0,0,0,0,0),
(3,'1610','Goods','',0,0,1,0,0,1,0,0,0),
(4,'3110','Payables to suppliers','',0,0,1,1,0,0,0,0,0),
(5,'3340','VAT paid','',0,0,1,0,0,0,0,0,0);

-- The accept operation's transaction type (AcceptOperation.GUID) and its options.
INSERT INTO [OA_TransactionTypes] ([OA_TransactionTypesID],[Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES (1,'Accept operation','DBE6D069-453E-4DB5-A010-D528DD66227D',1,'');
INSERT INTO [OA_SystemOptions] ([OA_SystemOptionsID],[ParentID],[SectionName],[KeyName],[ValueString]) VALUES
(1,NULL,'Accept operations',NULL,NULL),
(2,1,NULL,'Parent account for seller','3110'),
(3,1,NULL,'Payed VAT account','3340'),
(4,1,NULL,'Incomes account for free accept',''),
(5,1,NULL,'Payed excise account',''),
(6,1,NULL,'Always reflect information in accounting entries after performing a managerial operation','True');

-- Database session, administration, recalculation (B1, B15, B16) -------------------------------

-- Task menu (DataBase.ReadTaskMenu, TaskMenu) and macros (Macros, Macro); entries disabled for a
-- user or department (OA_MenuDesable by GUID, OA_MacroDesable by name, written by Permissions).
CREATE TABLE [OA_TaskMenu] (
  [OA_TaskMenuID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [MenuText] nvarchar(255),
  [DLL] nvarchar(255),
  [FormName] nvarchar(255),
  [ViewName] nvarchar(100),
  [SequenceNumber] int,
  [GUID] nvarchar(50),
  [Image] image,
  [Level] int,
  [Leaf] bit,
  [OA_StylesID] int,
  [OA_MacrosID] int REFERENCES [OA_Macros]([OA_MacrosID]),
  [IsDefault] bit,
  [FormOptionType] int
);

CREATE TABLE [OA_Macros] (
  [OA_MacrosID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [Name] nvarchar(255),
  [Comment] ntext,
  [MacroType] int,
  [SequenceNumber] int,
  [RunAtSystemStartup] bit,
  [Hide] bit,
  [IsDefault] bit,
  [MacroCode] image,
  [Level] int,
  [Leaf] bit
);

CREATE TABLE [OA_MenuDesable] (
  [OA_MenuDesableID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [GUID] nvarchar(50)
);

CREATE TABLE [OA_MacroDesable] (
  [OA_MacroDesableID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [Name] nvarchar(255)
);

-- Comments, diary, binary documents.
CREATE TABLE [OA_Comments] (
  [OA_CommentsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_UsersID] int,
  [Comment] ntext
);

CREATE TABLE [OA_Diary] (
  [OA_DiaryID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Date] datetime,
  [Done] bit,
  [Task] ntext,
  [OA_UsersID] int
);

CREATE TABLE [OA_DiaryDedicatedDays] (
  [OA_DiaryDedicatedDaysID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Date] datetime
);

CREATE TABLE [OA_BinaryDocuments] (
  [OA_BinaryDocumentsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Comment] nvarchar(255),
  [Type] nvarchar(50),
  [OA_DebitorCreditorID] int,
  [OA_ItemsID] int,
  [OA_TransactionsID] int,
  [Image] image
);

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_Users','OA_Users','Users',
 'SELECT [U].[OA_UsersID],[U].[UserName],[U].[OA_DepartmentsID],[D].[Name] AS [Department],[U].[Disable],[U].[ShowUser],[U].[Comment] FROM [OA_Users] AS [U] LEFT JOIN [OA_Departments] AS [D] ON [D].[OA_DepartmentsID]=[U].[OA_DepartmentsID]'),
('ViewOA_OperPeriods','OA_OperPeriods','Operation periods',
 'SELECT [OA_OperPeriodsID],[OA_UsersID],[OA_DepartmentsID],[Type],[DateFrom],[DateTo],[ProgPeriodSQLStart],[ProgPeriodSQLEnd],[CanChangeOperationPeriod],[Comment] FROM [OA_OperPeriods]'),
('ViewOA_Parameters','OA_Parameters','Parameters',
 'SELECT [P].[OA_ParametersID],[C1].[Currency] AS [Register currency],[C1].[Name] AS [Register currency name],[C1].[Image] AS [Register currency image],[C2].[Currency] AS [Register currency2],[C2].[Name] AS [Register currency name2],[C2].[Image] AS [Register currency image2],[CC].[Name] AS [Cost centre],[CU].[Name] AS [Cost unit] FROM [OA_Parameters] AS [P] LEFT JOIN [OA_Currencies] AS [C1] ON [C1].[OA_CurrenciesID]=[P].[RegisterCurrenciesID] LEFT JOIN [OA_Currencies] AS [C2] ON [C2].[OA_CurrenciesID]=[P].[RegisterCurrenciesID2] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[P].[OA_CostCentreID] LEFT JOIN [OA_CostUnit] AS [CU] ON [CU].[OA_CostUnitID]=[P].[OA_CostUnitID]'),
('ViewOA_Log','OA_Log','Log',
 'SELECT [L].[OA_LogID],[L].[Date],[L].[Action],[U].[UserName] AS [User],[L].[OA_UsersID],[L].[ActionSource] AS [Action source],[L].[TableName] AS [Table name],[L].[RecordID] AS [Record ID],[L].[Comment] FROM [OA_Log] AS [L] LEFT JOIN [OA_Users] AS [U] ON [U].[OA_UsersID]=[L].[OA_UsersID]'),
('ViewOA_TaskMenu','OA_TaskMenu','Task menu',
 'SELECT [T].[OA_TaskMenuID],[T].[ParentID],[T].[MenuText],[T].[DLL],[T].[FormName],[T].[ViewName],[T].[SequenceNumber],[T].[GUID],[T].[Level],[T].[Leaf],[T].[OA_MacrosID],[M].[Name] AS [Macro],[T].[IsDefault] FROM [OA_TaskMenu] AS [T] LEFT JOIN [OA_Macros] AS [M] ON [M].[OA_MacrosID]=[T].[OA_MacrosID]'),
('ViewOA_Macros','OA_Macros','Macros',
 'SELECT [OA_MacrosID],[ParentID],[Name],[Comment],[MacroType],[SequenceNumber],[RunAtSystemStartup],[Hide],[IsDefault],[Level],[Leaf] FROM [OA_Macros]'),
('ViewOA_Comments','OA_Comments','Comments',
 'SELECT [OA_CommentsID],[OA_UsersID],[Comment] FROM [OA_Comments]'),
('ViewOA_Diary','OA_Diary','Diary',
 'SELECT [OA_DiaryID],[Date],[Done],[Task],[OA_UsersID] FROM [OA_Diary]'),
('ViewOA_DiaryDedicatedDays','OA_DiaryDedicatedDays','Diary dedicated days',
 'SELECT [OA_DiaryDedicatedDaysID],[Date] FROM [OA_DiaryDedicatedDays]'),
('ViewOA_BinaryDocuments','OA_BinaryDocuments','Binary documents',
 'SELECT [OA_BinaryDocumentsID],[Comment],[Type],[OA_DebitorCreditorID],[OA_ItemsID],[OA_TransactionsID] FROM [OA_BinaryDocuments]');




-- Accounts, transactions, accounting reports (B2, B3, B4) ---------------------------------------

-- Report views. The report classes fill the balance and result columns themselves, so the views
-- hand them over empty (NULL). Debit/credit columns split the signed amounts of OA_Entries as
-- ViewOA_TransactionEntries does. An entry's correspondent is its main entry (MainEntryID), or for
-- a main entry the first entry that names it as main.
INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewBalances','OA_Accounts','Balances',
 'SELECT [A].[OA_AccountsID],[A].[Account],[A].[Name],[A].[ParentID],[A].[Level],[A].[Leaf],[A].[Type],[A].[Category],[A].[WriteOffMethod],[A].[Close],'
 || '[A].[Nonbalance],[A].[OA_ItemsID],[A].[OA_DebitorCreditorID],[S].[Unit],NULL AS [ParentIDs],NULL AS [IsRoot],NULL AS [HasResult],'
 || 'NULL AS [Debit balance],NULL AS [Credit balance],NULL AS [Debit equivalent],NULL AS [Credit equivalent],NULL AS [Debit equivalent2],'
 || 'NULL AS [Credit equivalent2],NULL AS [Stock balance],NULL AS [Unit cost],NULL AS [Unit cost by equivalent],NULL AS [Unit cost by equivalent2]'
 || ' FROM [OA_Accounts] AS [A] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID]'
 || ' LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID]'),
('ViewAccountBalances','OA_Accounts','Account balances',
 'SELECT [A].[OA_AccountsID],[A].[Account],[A].[Name],[A].[ParentID],[A].[Level],[A].[Leaf],[A].[Type],[A].[Category],[A].[WriteOffMethod],[A].[Close],'
 || '[A].[Nonbalance],[A].[OA_ItemsID],[A].[OA_DebitorCreditorID],[S].[Unit],[A].[OA_DebitorCreditorID] AS [OA_DebitorCreditor],NULL AS [OA_CurrenciesID],'
 || 'NULL AS [OA_CostCentreID],NULL AS [OA_CostUnitID],NULL AS [Currency],NULL AS [Cost centre],NULL AS [Cost unit],NULL AS [Balance],NULL AS [Equivalent],'
 || 'NULL AS [Equivalent2],NULL AS [HasResult],NULL AS [Debit balance],NULL AS [Credit balance],NULL AS [Debit equivalent],NULL AS [Credit equivalent],'
 || 'NULL AS [Debit equivalent2],NULL AS [Credit equivalent2],NULL AS [Stock balance],NULL AS [Unit cost],NULL AS [Unit cost by equivalent],'
 || 'NULL AS [Unit cost by equivalent2] FROM [OA_Accounts] AS [A] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID]'
 || ' LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID]'),
('ViewOA_Entries','OA_Entries','Entries',
 'SELECT [E].[OA_EntriesID],[E].[OA_TransactionsID],[E].[SequenceNumber] AS [Sequence number],[E].[OA_AccountsID],[A].[Account],'
 || '[A].[Name] AS [Account name],[A].[Level] AS [Account level],[T].[TransactionDate] AS [Transaction date],[T].[DocumentNumber] AS [Document number],'
 || '[T].[Comment],[T].[Delay],[T].[DocumentalConfirm] AS [Documental confirm],[T].[IsStartBalance] AS [Is start balance],[E].[MainEntry] AS [Main entry],'
 || '[E].[Memorial],[E].[OA_CurrenciesID],[C].[Currency],[E].[OA_CostCentreID],[E].[OA_CostUnitID],[E].[Comment] AS [Entry comment],'
 || '[KA].[OA_AccountsID] AS [CorrAccountID],[KA].[Account] AS [Correspondent account],[KA].[Name] AS [Correspondent account name],'
 || '[KA].[Level] AS [Correspondent account level],[A].[ParentID],[A].[Category],[A].[OA_ItemsID],[A].[OA_DebitorCreditorID],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Amount]>0) THEN [E].[Amount] ELSE 0 END AS [Debit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Amount]<0) THEN -[E].[Amount] ELSE 0 END AS [Credit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent]>0) THEN [E].[Equivalent] ELSE 0 END AS [Debit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent]<0) THEN -[E].[Equivalent] ELSE 0 END AS [Credit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent2]>0) THEN [E].[Equivalent2] ELSE 0 END AS [Debit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent2]<0) THEN -[E].[Equivalent2] ELSE 0 END AS [Credit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Stock]>0) THEN [E].[Stock] ELSE 0 END AS [Debit stock],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Stock]<0) THEN -[E].[Stock] ELSE 0 END AS [Credit stock] FROM [OA_Entries] AS [E]'
 || ' JOIN [OA_Transactions] AS [T] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]'
 || ' LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[E].[OA_AccountsID]'
 || ' LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[E].[OA_CurrenciesID]'
 || ' LEFT JOIN [OA_Entries] AS [K] ON [K].[OA_EntriesID]=COALESCE([E].[MainEntryID],(SELECT MIN([X].[OA_EntriesID]) FROM [OA_Entries] AS [X]'
 || ' WHERE [X].[MainEntryID]=[E].[OA_EntriesID])) LEFT JOIN [OA_Accounts] AS [KA] ON [KA].[OA_AccountsID]=[K].[OA_AccountsID]'),
('ViewOA_AccountStatement','OA_Entries','Account statement',
 'SELECT [E].[OA_EntriesID],[E].[OA_TransactionsID],[E].[SequenceNumber] AS [Sequence number],[E].[OA_AccountsID],[A].[Account],'
 || '[A].[Name] AS [Account name],[A].[Level] AS [Account level],[T].[TransactionDate] AS [Transaction date],[T].[DocumentNumber] AS [Document number],'
 || '[T].[Comment],[T].[Delay],[T].[DocumentalConfirm] AS [Documental confirm],[T].[IsStartBalance] AS [Is start balance],[E].[MainEntry] AS [Main entry],'
 || '[E].[Memorial],[E].[OA_CurrenciesID],[C].[Currency],[E].[OA_CostCentreID],[E].[OA_CostUnitID],[E].[Comment] AS [Entry comment],'
 || '[KA].[OA_AccountsID] AS [CorrAccountID],[KA].[Account] AS [Correspondent account],[KA].[Name] AS [Correspondent account name],'
 || '[KA].[Level] AS [Correspondent account level],[KA].[ParentID],[KA].[Category],[KA].[OA_ItemsID],[KA].[OA_DebitorCreditorID],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Amount]>0) THEN [E].[Amount] ELSE 0 END AS [Debit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Amount]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Amount]<0) THEN -[E].[Amount] ELSE 0 END AS [Credit amount],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent]>0) THEN [E].[Equivalent] ELSE 0 END AS [Debit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent]<0) THEN -[E].[Equivalent] ELSE 0 END AS [Credit equivalent],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent2]>0) THEN [E].[Equivalent2] ELSE 0 END AS [Debit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Equivalent2]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Equivalent2]<0) THEN -[E].[Equivalent2] ELSE 0 END AS [Credit equivalent2],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]<0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Stock]>0) THEN [E].[Stock] ELSE 0 END AS [Debit stock],'
 || 'CASE WHEN ([E].[IsReverseEntry]=1 AND [E].[Stock]>0) OR (COALESCE([E].[IsReverseEntry],'
 || '0)=0 AND [E].[Stock]<0) THEN -[E].[Stock] ELSE 0 END AS [Credit stock],NULL AS [Debit balance],NULL AS [Credit balance],'
 || 'NULL AS [Debit equivalent balance],NULL AS [Credit equivalent balance],NULL AS [Debit equivalent2 balance],NULL AS [Credit equivalent2 balance],'
 || 'NULL AS [Stock balance],NULL AS [Unit cost],NULL AS [Unit cost by equivalent],NULL AS [Unit cost by equivalent2],NULL AS [SortType]'
 || ' FROM [OA_Entries] AS [E] JOIN [OA_Transactions] AS [T] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]'
 || ' LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[E].[OA_AccountsID]'
 || ' LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[E].[OA_CurrenciesID]'
 || ' LEFT JOIN [OA_Entries] AS [K] ON [K].[OA_EntriesID]=COALESCE([E].[MainEntryID],(SELECT MIN([X].[OA_EntriesID]) FROM [OA_Entries] AS [X]'
 || ' WHERE [X].[MainEntryID]=[E].[OA_EntriesID])) LEFT JOIN [OA_Accounts] AS [KA] ON [KA].[OA_AccountsID]=[K].[OA_AccountsID]'),
('ViewOA_TransactionTypes','OA_TransactionTypes','Transaction types',
 'SELECT [OA_TransactionTypesID],[Name],[GUID],[ContainsManagerialInformation] AS [Contains managerial information],[Comment] FROM [OA_TransactionTypes]'),
('ViewOA_TransactionsLinks','OA_Transactions','Transactions links',
 'SELECT NULL AS [ID],0 AS [Level],0 AS [ParentID],[T].[OA_TransactionsID],[T].[TransactionDate] AS [Transaction date],'
 || '[T].[DocumentNumber] AS [Document number],[T].[Comment],[T].[Amount],[C].[Currency],[TT].[Name] AS [Transaction type] FROM [OA_Transactions] AS [T]'
 || ' LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[T].[OA_CurrenciesID]'
 || ' LEFT JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID]'),
('ViewTurnover','OA_Accounts','Turnover',
 'SELECT [A].[OA_AccountsID],[A].[Account],[A].[Name],[A].[ParentID],[A].[Level],[A].[Leaf],[A].[Type],[A].[Category],[A].[WriteOffMethod],[A].[Close],'
 || '[A].[Nonbalance],[A].[OA_ItemsID],[A].[OA_DebitorCreditorID],[S].[Unit],NULL AS [ParentIDs],NULL AS [HasResult],NULL AS [IsRoot],'
 || 'NULL AS [Start debit balance],NULL AS [Start credit balance],NULL AS [Turnover debit],NULL AS [Turnover credit],NULL AS [Debit balance],'
 || 'NULL AS [Credit balance],NULL AS [Start stock balance],NULL AS [Turnover stock debit],NULL AS [Turnover stock credit],NULL AS [Stock balance],'
 || 'NULL AS [Start debit equivalent],NULL AS [Start credit equivalent],NULL AS [Turnover debit equivalent],NULL AS [Turnover credit equivalent],'
 || 'NULL AS [Debit equivalent],NULL AS [Credit equivalent],NULL AS [Start debit equivalent2],NULL AS [Start credit equivalent2],'
 || 'NULL AS [Turnover debit equivalent2],NULL AS [Turnover credit equivalent2],NULL AS [Debit equivalent2],NULL AS [Credit equivalent2]'
 || ' FROM [OA_Accounts] AS [A] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID]'
 || ' LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID]'),
('ViewOA_ActiveTrialBalanceAccounts','OA_TrialBalanceAccounts','Active trial balance accounts',
 'SELECT [TB].[OA_TrialBalanceAccountsID],[TB].[SequenceNumber],[TB].[Type],[TB].[OA_AccountsID],[A].[Account],[A].[Name],[TB].[Comment1],'
 || '[TB].[Comment2] FROM [OA_TrialBalanceAccounts] AS [TB] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[TB].[OA_AccountsID] WHERE [TB].[Type]=0'),
('ViewOA_PassiveTrialBalanceAccounts','OA_TrialBalanceAccounts','Passive trial balance accounts',
 'SELECT [TB].[OA_TrialBalanceAccountsID],[TB].[SequenceNumber],[TB].[Type],[TB].[OA_AccountsID],[A].[Account],[A].[Name],[TB].[Comment1],'
 || '[TB].[Comment2] FROM [OA_TrialBalanceAccounts] AS [TB] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[TB].[OA_AccountsID] WHERE [TB].[Type]=1'),
('ViewOA_TrialBalanceAccountsRelations','OA_TrialBalanceAccountsRelations','Trial balance accounts relations',
 'SELECT [R].[OA_TrialBalanceAccountsRelationsID],[R].[MainAccountID],[MA].[Account] AS [Main account],[R].[CorrAccountID],'
 || '[CA].[Account] AS [Correspondent account],[R].[DebitCredit],CAST([R].[DebitCredit] AS int) AS [Debit] FROM [OA_TrialBalanceAccountsRelations] AS [R]'
 || ' LEFT JOIN [OA_Accounts] AS [MA] ON [MA].[OA_AccountsID]=[R].[MainAccountID]'
 || ' LEFT JOIN [OA_Accounts] AS [CA] ON [CA].[OA_AccountsID]=[R].[CorrAccountID]'),
('ViewOA_TrialBalanceCategories','OA_TrialBalanceCategories','Trial balance categories',
 'SELECT [TC].[OA_TrialBalanceCategoriesID],[TC].[AccountsID1],[A1].[Account] AS [Account1],[TC].[AccountsID2],[A2].[Account] AS [Account2],[TC].[Note]'
 || ' FROM [OA_TrialBalanceCategories] AS [TC] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[TC].[AccountsID1]'
 || ' LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[TC].[AccountsID2]'),
('ViewOA_CashflowCategories','OA_CashflowCategories','Cash flow categories',
 'SELECT [OA_CashflowCategoriesID],[ParentID],[Level],[Leaf],[Abridgment],[Comment],[AlternativeComment] FROM [OA_CashflowCategories]'),
('ViewOA_CashFlowAccounts','OA_CashFlowAccounts','Cash flow accounts',
 'SELECT [CA].[OA_CashFlowAccountsID],[CA].[OA_AccountsID],[A].[Account],[A].[Name],[CA].[NotMoneyAccount] FROM [OA_CashFlowAccounts] AS [CA]'
 || ' LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[CA].[OA_AccountsID]'),
('ViewPaymentAnalize','OA_Transactions','Payment analysis',
 'SELECT NULL AS [ID],0 AS [Level],0 AS [ParentID],[T].[OA_TransactionsID],[T].[TransactionDate] AS [Transaction date],'
 || '[T].[DocumentNumber] AS [Document number],[OA_TransactionTypes1].[Name] AS [Transaction type],[D].[Code] AS [Debitor/creditor code],'
 || '[D].[Name] AS [Debitor/creditor],[OA_Accounts1].[Account],[E].[OA_CurrenciesID],[C].[Currency],[E].[Amount],[E].[Equivalent],[E].[Equivalent2],'
 || 'NULL AS [Paid amount],[E].[Amount] AS [Amount to be paid],[T].[DueDate] AS [Due date],NULL AS [Days overdue] FROM [OA_Entries] AS [E]'
 || ' JOIN [OA_Transactions] AS [T] ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]'
 || ' JOIN [OA_Accounts] AS [OA_Accounts1] ON [OA_Accounts1].[OA_AccountsID]=[E].[OA_AccountsID]'
 || ' LEFT JOIN [OA_TransactionTypes] AS [OA_TransactionTypes1] ON [OA_TransactionTypes1].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID]'
 || ' LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[OA_Accounts1].[OA_DebitorCreditorID]'
 || ' LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[E].[OA_CurrenciesID]');

-- The memorial and the statement views read the same rows as the entries and statement views.
INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration])
SELECT 'ViewOA_Memorial','OA_Entries','Memorial',[ViewDeclaration] FROM [OA_Views] WHERE [ViewName]='ViewOA_Entries'
UNION ALL SELECT 'ViewOA_AccountStatementDetailed','OA_Entries','Account statement detailed',[ViewDeclaration] FROM [OA_Views] WHERE [ViewName]='ViewOA_AccountStatement'
UNION ALL SELECT 'ViewOA_AccountStatementDetailedStock','OA_Entries','Account statement detailed (stock)',[ViewDeclaration] FROM [OA_Views] WHERE [ViewName]='ViewOA_AccountStatement';

-- Balances lists the branches of the account tree it sums in these two tables for a moment.
CREATE TABLE [OA_TreeBranchesIdentity] (
  [OA_TreeBranchesIdentityID] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE [OA_TreeBranches] (
  [ID] int,
  [OA_TreeBranchesIdentityID] int
);

-- Trial balance layout: the lines of the active (Type 0) and passive (Type 1) side, relations that
-- move one account's balance onto another, and pairs of parent accounts netted per debitor.
CREATE TABLE [OA_TrialBalanceAccounts] (
  [OA_TrialBalanceAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Type] int,
  [SequenceNumber] int,
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [Comment1] nvarchar(255),
  [Comment2] nvarchar(255)
);

CREATE TABLE [OA_TrialBalanceAccountsRelations] (
  [OA_TrialBalanceAccountsRelationsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [MainAccountID] int,
  [CorrAccountID] int,
  [DebitCredit] bit
);

CREATE TABLE [OA_TrialBalanceCategories] (
  [OA_TrialBalanceCategoriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [AccountsID1] int,
  [AccountsID2] int,
  [Note] nvarchar(255)
);

-- Accounts whose money movements the cash flow report follows.
CREATE TABLE [OA_CashFlowAccounts] (
  [OA_CashFlowAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_AccountsID] int,
  [NotMoneyAccount] bit
);

-- Cashflow builds its category list from the stored fields of its view.
INSERT INTO [OA_ViewFields] ([OA_ViewsID],[ParentID],[SequenceNumber],[Field],[Description],[RelatedTable],[RelatedField],[RelationCriteria],[IsCustom],[IsAttachedDocument])
SELECT [V].[OA_ViewsID],0,[F].[N],[F].[Field],[F].[Field],'','','',0,0 FROM [OA_Views] AS [V],
 (SELECT 1 AS [N],'OA_CashflowCategoriesID' AS [Field] UNION ALL SELECT 2,'ParentID' UNION ALL SELECT 3,'Level' UNION ALL SELECT 4,'Leaf'
  UNION ALL SELECT 5,'Abridgment' UNION ALL SELECT 6,'Comment' UNION ALL SELECT 7,'AlternativeComment') AS [F]
WHERE [V].[ViewName]='ViewOA_CashflowCategories';

-- Cashflow lays its report out on the category rows, so one category ships with the database.
INSERT INTO [OA_CashflowCategories] ([ParentID],[Level],[Leaf],[Abridgment],[Comment],[AlternativeComment]) VALUES (0,0,1,'{Ope}','Operating activities','');


-- Items and stock documents (B5, B6) ------------------------------------------------------------

CREATE TABLE [OA_SalePrices] (
  [OA_SalePricesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int,
  [OA_SalePriceTypesID] int,
  [SalePrice] float,
  [OA_CurrenciesID] int
);

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_ItemGroup','OA_ItemGroup','Item groups',
 'SELECT [G].[OA_ItemGroupID],[G].[Name] FROM [OA_ItemGroup] AS [G]'),
('ViewOA_Manufacturers','OA_Manufacturers','Manufacturers',
 'SELECT [M].[OA_ManufacturersID],[M].[Name] FROM [OA_Manufacturers] AS [M]'),
('ViewOA_SalePriceTypes','OA_SalePriceTypes','Sale price types',
 'SELECT [T].[OA_SalePriceTypesID],[T].[Description],[T].[IsClosed] AS [Is closed] FROM [OA_SalePriceTypes] AS [T]'),
('ViewOA_SalePrices','OA_SalePrices','Sale prices',
 'SELECT [P].[OA_SalePricesID],[P].[OA_ItemsID],[P].[OA_SalePriceTypesID],[T].[Description],[P].[SalePrice] AS [Sale price],[P].[OA_CurrenciesID],[C].[Currency] FROM [OA_SalePrices] AS [P] LEFT JOIN [OA_SalePriceTypes] AS [T] ON [T].[OA_SalePriceTypesID]=[P].[OA_SalePriceTypesID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[P].[OA_CurrenciesID]'),
('ViewOA_Service','OA_Items','Services',
 'SELECT [I].[OA_ItemsID],[I].[Code],[I].[Name],[I].[OA_AccountsID],[A].[Account] AS [Expense account for service purchase],[I].[ItemType] AS [Item type],[G].[Name] AS [Group],[I].[OA_ItemGroupID],[I].[Comment],[S].[Unit],[I].[OA_StockUnitsID],[I].[SalePrice] AS [Sale price],[I].[OA_CurrenciesID],[C].[Currency],[I].[VATType] AS [VAT type] FROM [OA_Items] AS [I] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[I].[OA_AccountsID] LEFT JOIN [OA_ItemGroup] AS [G] ON [G].[OA_ItemGroupID]=[I].[OA_ItemGroupID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[I].[OA_CurrenciesID] WHERE [I].[ItemType]=2');
-- The field list of ViewOA_Items that the stock reports and the sale price list build their
-- SELECT from (DORVOTRO_Tools.ConstructSQLForView), with the report columns appended.
INSERT INTO [OA_ViewFields] ([OA_ViewsID],[Field],[SequenceNumber],[Description],[RelatedTable],[RelatedField],[RelationCriteria],[ParentID],[IsCustom],[IsAttachedDocument])
SELECT [OA_ViewsID],[F],[N],[D],'','','',0,0,0 FROM [OA_Views],
 (SELECT 'OA_ItemsID' AS [F],1 AS [N],'OA_ItemsID' AS [D] UNION ALL SELECT 'Code',2,'Code' UNION ALL SELECT 'Name',3,'Name')
 WHERE [ViewName]='ViewOA_Items';

-- Write-off operations: transaction type, options and expense account 7110.
INSERT INTO [OA_Accounts] ([Account],[Name],[Comment],[ParentID],[Level],[Leaf],[Type],[Category],[WriteOffMethod],[Close],[Nonbalance],[EnableMinusStockBalance]) VALUES
('7110','Cost of goods written off','',0,0,1,0,0,0,0,0,0);
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Write off operation','D8EBEA85-FF7A-4459-8293-6F280D17A818',1,'');
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) VALUES (NULL,'Write off operations',NULL,NULL);
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) SELECT [OA_SystemOptionsID],NULL,[K],[V] FROM [OA_SystemOptions],
 (SELECT 'Expense account for item write off' AS [K],'7110' AS [V] UNION ALL SELECT 'Expense account for fixed asset write off','7110'
  UNION ALL SELECT 'Always reflect information in accounting entries after performing a managerial operation','True')
 WHERE [SectionName]='Write off operations';

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_WriteOffOperations','OA_Transactions','Write off operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[CC].[Name] AS [Cost centre],[A1].[Account] AS [Expense account for item write off],[A2].[Account] AS [Expense account for fixed asset write off],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[OA_Transactions].[OA_ExpenseForWriteOffAccountsID] LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[OA_Transactions].[OA_ExpenseAccountForFixedAssetWriteOffID] WHERE [OA_TransactionTypes].[GUID]=''D8EBEA85-FF7A-4459-8293-6F280D17A818'''),
('ViewOA_WriteOffOperationItems','OA_ManagerialEntries','Write off operation items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemType] AS [Item type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_EntriesID] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]');

-- Return to supplier operations: transaction type, options; the price difference goes to 7120.
INSERT INTO [OA_Accounts] ([Account],[Name],[Comment],[ParentID],[Level],[Leaf],[Type],[Category],[WriteOffMethod],[Close],[Nonbalance],[EnableMinusStockBalance]) VALUES
('7120','Result of returns to suppliers','',0,0,1,0,0,0,0,0,0);
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Return to supplier operation','BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8',1,'');
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) VALUES (NULL,'Return to supplier operations',NULL,NULL);
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) SELECT [OA_SystemOptionsID],NULL,[K],[V] FROM [OA_SystemOptions],
 (SELECT 'Parent account of supplier' AS [K],'3110' AS [V] UNION ALL SELECT 'Purchased item return account','7120' UNION ALL SELECT 'Expense account for item write off','7110'
  UNION ALL SELECT 'Expense account for fixed asset write off','7110' UNION ALL SELECT 'Payed VAT account','3340' UNION ALL SELECT 'Payed excise account',''
  UNION ALL SELECT 'Always reflect information in accounting entries after performing a managerial operation','True')
 WHERE [SectionName]='Return to supplier operations';

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_ReturnToSupplierOperations','OA_Transactions','Return to supplier operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[S].[Code] AS [Seller code],[S].[Name] AS [Seller],[SP].[Code] AS [Supplier code],[SP].[Name] AS [Supplier],[CC].[Name] AS [Cost centre],[C].[Currency],[A1].[Account] AS [Parent account of supplier],[A2].[Account] AS [Purchased item return account],[A3].[Account] AS [Expense account for item write off],[A4].[Account] AS [Expense account for fixed asset write off],[A5].[Account] AS [Payed VAT account],[A6].[Account] AS [Payed excise account],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [S] ON [S].[OA_DebitorCreditorID]=[OA_Transactions].[SellerID] LEFT JOIN [OA_DebitorCreditor] AS [SP] ON [SP].[OA_DebitorCreditorID]=[OA_Transactions].[SupplierID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[OA_Transactions].[OA_ParentAccountOfSupplierID] LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[OA_Transactions].[OA_PurchasedItemReturnAccountID] LEFT JOIN [OA_Accounts] AS [A3] ON [A3].[OA_AccountsID]=[OA_Transactions].[OA_ExpenseForWriteOffAccountsID] LEFT JOIN [OA_Accounts] AS [A4] ON [A4].[OA_AccountsID]=[OA_Transactions].[OA_ExpenseAccountForFixedAssetWriteOffID] LEFT JOIN [OA_Accounts] AS [A5] ON [A5].[OA_AccountsID]=[OA_Transactions].[OA_PayedVATAccountID] LEFT JOIN [OA_Accounts] AS [A6] ON [A6].[OA_AccountsID]=[OA_Transactions].[OA_PayedExciseAccountsID] WHERE [OA_TransactionTypes].[GUID]=''BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8'''),
('ViewOA_ReturnToSupplierOperationItems','OA_ManagerialEntries','Return to supplier operation items',
 (SELECT [ViewDeclaration] FROM [OA_Views] WHERE [ViewName]='ViewOA_AcceptOperationItems'));

-- Return from customer operations: transaction type, options, buyers' account 1410, revenue 6110.
INSERT INTO [OA_Accounts] ([Account],[Name],[Comment],[ParentID],[Level],[Leaf],[Type],[Category],[WriteOffMethod],[Close],[Nonbalance],[EnableMinusStockBalance]) VALUES
('1410','Receivables from buyers','',0,0,1,0,0,0,0,0,0),
('6110','Revenue from sales','',0,0,1,1,0,0,0,0,0);
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Return from customer operation','D535E216-9A2E-4049-AF77-70B03859F948',1,'');
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) VALUES (NULL,'Return from customer operations',NULL,NULL);
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) SELECT [OA_SystemOptionsID],NULL,[K],[V] FROM [OA_SystemOptions],
 (SELECT 'Parent account for buyer' AS [K],'1410' AS [V] UNION ALL SELECT 'Income account for equalize','6110' UNION ALL SELECT 'Incomes account for zero VAT return','6110'
  UNION ALL SELECT 'Incomes account for untaxed return','6110' UNION ALL SELECT 'Returned good loss account','7110' UNION ALL SELECT 'Payed VAT account','3340'
  UNION ALL SELECT 'Payed excise account','' UNION ALL SELECT 'Always reflect information in accounting entries after performing a managerial operation','True')
 WHERE [SectionName]='Return from customer operations';

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_ReturnFromCustomerOperations','OA_Transactions','Return from customer operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[B].[Code] AS [Buyer code],[B].[Name] AS [Buyer name],[R].[Code] AS [Receiver code],[R].[Name] AS [Receiver name],[CC].[Name] AS [Cost centre],[C].[Currency],[A1].[Account] AS [Parent account for a buyer],[A2].[Account] AS [Income account for equalize],[A3].[Account] AS [Incomes account for zero VAT return],[A4].[Account] AS [Incomes account for untaxed return],[A5].[Account] AS [Returned good loss account],[A6].[Account] AS [Payed VAT account],[A7].[Account] AS [Payed excise account],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [B] ON [B].[OA_DebitorCreditorID]=[OA_Transactions].[BuyerID] LEFT JOIN [OA_DebitorCreditor] AS [R] ON [R].[OA_DebitorCreditorID]=[OA_Transactions].[ReceiverID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[OA_Transactions].[OA_ParentAccountForBuyerID] LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[OA_Transactions].[OA_IncomeAccountForEqualizeID] LEFT JOIN [OA_Accounts] AS [A3] ON [A3].[OA_AccountsID]=[OA_Transactions].[OA_IncomeAccountForZeroVATID] LEFT JOIN [OA_Accounts] AS [A4] ON [A4].[OA_AccountsID]=[OA_Transactions].[OA_IncomeAccountForUntaxedID] LEFT JOIN [OA_Accounts] AS [A5] ON [A5].[OA_AccountsID]=[OA_Transactions].[OA_ReturnedGoodLossAccountID] LEFT JOIN [OA_Accounts] AS [A6] ON [A6].[OA_AccountsID]=[OA_Transactions].[OA_PayedVATAccountID] LEFT JOIN [OA_Accounts] AS [A7] ON [A7].[OA_AccountsID]=[OA_Transactions].[OA_PayedExciseAccountID] WHERE [OA_TransactionTypes].[GUID]=''D535E216-9A2E-4049-AF77-70B03859F948'''),
('ViewOA_ReturnFromCustomerOperationItems','OA_ManagerialEntries','Return from customer operation items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[UnitPrimeCost] AS [Unit prime cost],[M].[PrimeCost] AS [Prime cost],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_EntriesID],[M].[ItemCode] AS [RS item code],[M].[Item] AS [RS item name],[M].[Unit] AS [RS item unit],[M].[RSItemVATType] AS [RS item VAT type] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]');

-- Supply (sale) operations: transaction type, options (payable VAT to 3330) and views.
INSERT INTO [OA_Accounts] ([Account],[Name],[Comment],[ParentID],[Level],[Leaf],[Type],[Category],[WriteOffMethod],[Close],[Nonbalance],[EnableMinusStockBalance]) VALUES
('3330','VAT payable','',0,0,1,1,0,0,0,0,0);
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Supply operation','51FB3A8D-1B84-4668-B7F9-1F69D269E9B6',1,'');
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) VALUES (NULL,'Supply operations',NULL,NULL);
INSERT INTO [OA_SystemOptions] ([ParentID],[SectionName],[KeyName],[ValueString]) SELECT [OA_SystemOptionsID],NULL,[K],[V] FROM [OA_SystemOptions],
 (SELECT 'Parent account for buyer' AS [K],'1410' AS [V] UNION ALL SELECT 'Incomes account for supply','6110' UNION ALL SELECT 'Incomes account for zero VAT supply','6110'
  UNION ALL SELECT 'Incomes account for untaxed supply','6110' UNION ALL SELECT 'Expense account for free supply','7110' UNION ALL SELECT 'Expense account for item write off','7110'
  UNION ALL SELECT 'Expense account for fixed asset write off','7110' UNION ALL SELECT 'Payable VAT account','3330' UNION ALL SELECT 'Payable excise account','')
 WHERE [SectionName]='Supply operations';

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_SupplyOperations','OA_Transactions','Supply operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[B].[Code] AS [Buyer code],[B].[Name] AS [Buyer name],[P].[Description] AS [Price type],[CC].[Name] AS [Cost centre],[C].[Currency],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DueDate] AS [Due date],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [B] ON [B].[OA_DebitorCreditorID]=[OA_Transactions].[BuyerID] LEFT JOIN [OA_SalePriceTypes] AS [P] ON [P].[OA_SalePriceTypesID]=[OA_Transactions].[OA_SalePriceTypesID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] WHERE [OA_TransactionTypes].[GUID]=''51FB3A8D-1B84-4668-B7F9-1F69D269E9B6'''),
('ViewOA_SupplyOperationItems','OA_ManagerialEntries','Supply operation items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[M].[FreeSupply] AS [Free supply],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_EntriesID],[M].[ItemSalePrice] AS [Item sale price],[M].[ItemSalePriceOA_CurrenciesID],[SC].[Currency] AS [Item sale price currency],[M].[ItemSalePriceOA_StockUnitsID],[SU].[Unit] AS [Item sale price unit],[M].[ItemSalePriceInSaleCurrencyAndUnit] AS [Item sale price in sale currency and unit],[M].[ItemCode] AS [RS item code],[M].[Item] AS [RS item name],[M].[Unit] AS [RS item unit],[M].[RSItemVATType] AS [RS item VAT type],0 AS [ErrorPointer] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID] LEFT JOIN [OA_Currencies] AS [SC] ON [SC].[OA_CurrenciesID]=[M].[ItemSalePriceOA_CurrenciesID] LEFT JOIN [OA_StockUnits] AS [SU] ON [SU].[OA_StockUnitsID]=[M].[ItemSalePriceOA_StockUnitsID]');

-- Orders of transfers (between cost centres): transaction type and views.
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Order of transfer','C996BECD-7441-4D07-988D-4A1C2190383D',1,'');
INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_OrdersOfTransfers','OA_Transactions','Orders of transfers',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[CF].[Name] AS [Cost centre from],[CT].[Name] AS [Cost centre to],[OA_Transactions].[Amount],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_CostCentre] AS [CF] ON [CF].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_CostCentre] AS [CT] ON [CT].[OA_CostCentreID]=[OA_Transactions].[ToOA_CostCentreID] WHERE [OA_TransactionTypes].[GUID]=''C996BECD-7441-4D07-988D-4A1C2190383D'''),
('ViewOA_OrdersOfTransfersItems','OA_ManagerialEntries','Orders of transfers items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[OA_AccountsIDTo],[AT].[Account] AS [Parent account for destination item],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID] LEFT JOIN [OA_Accounts] AS [AT] ON [AT].[OA_AccountsID]=[M].[OA_AccountsIDTo]');



-- Orders and manufacturing (B7, B8) -------------------------------------------------------------
-- Orders (from buyers, to suppliers, proforma invoices) are OA_Transactions rows of their own
-- transaction types with item rows in OA_ManagerialEntries; a manufacturing execution is an
-- OA_Transactions row (product, quantity, execution order) with its materials there too.

CREATE TABLE [OA_ManufacturingExecutionOrder] (
  [OA_ManufacturingExecutionOrderID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Date] datetime,
  [NumericDocumentNumber] int,
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [RedistributeTotalCost] bit,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_ManufacturingAccounts] (
  [OA_ManufacturingAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [OA_AccountsID] int
);

CREATE TABLE [OA_ManufacturingDesign] (
  [OA_ManufacturingDesignID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [OA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [Quantity] float,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_ManufacturingDesignBOM] (
  [OA_ManufacturingDesignBOMID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ManufacturingDesignID] int REFERENCES [OA_ManufacturingDesign]([OA_ManufacturingDesignID]),
  [SequenceNumber] int,
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [OA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [Quantity] float,
  [OA_CostDriverID] int REFERENCES [OA_CostDriver]([OA_CostDriverID])
);

-- FieldDouble: ManufacturingExecution.CreateTransaction reads it as the driver's working columns.
CREATE TABLE [OA_CostDriver] (
  [OA_CostDriverID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [Description] nvarchar(255),
  [FieldDouble] float
);

CREATE TABLE [OA_CostDriverProducts] (
  [OA_CostDriverProductsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_CostDriverID] int REFERENCES [OA_CostDriver]([OA_CostDriverID]),
  [SequenceNumber] int,
  [OA_ItemsID] int REFERENCES [OA_Items]([OA_ItemsID]),
  [OA_StockUnitsID] int REFERENCES [OA_StockUnits]([OA_StockUnitsID]),
  [Quantity] float,
  [Coefficient] float
);

-- The header views end in the WHERE on their transaction type's GUID (ForceGetProperties swaps it).
INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_OrdersFromByuers','OA_Transactions','Orders from buyers',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[B].[Code] AS [Buyer code],[B].[Name] AS [Buyer name],[B].[OA_DebitorCreditorGroupID],[R].[Code] AS [Receiver code],[R].[Name] AS [Receiver name],[P].[Description] AS [Price type],[CC].[Name] AS [Cost centre],[C].[Currency],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DueDate] AS [Due date],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [B] ON [B].[OA_DebitorCreditorID]=[OA_Transactions].[BuyerID] LEFT JOIN [OA_DebitorCreditor] AS [R] ON [R].[OA_DebitorCreditorID]=[OA_Transactions].[ReceiverID] LEFT JOIN [OA_SalePriceTypes] AS [P] ON [P].[OA_SalePriceTypesID]=[OA_Transactions].[OA_SalePriceTypesID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] WHERE [OA_TransactionTypes].[GUID]=''7C1CFD45-8B15-4D7B-9752-4B11CE5CA7B3'''),
('ViewOA_OrdersFromByuersItems','OA_ManagerialEntries','Orders from buyers items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[I].[OA_AccountsID],[M].[ItemSalePrice] AS [Item sale price],[M].[ItemSalePriceOA_CurrenciesID],[SC].[Currency] AS [Item sale price currency],[M].[ItemSalePriceOA_StockUnitsID],[SU].[Unit] AS [Item sale price unit],[M].[ItemSalePriceInSaleCurrencyAndUnit] AS [Item sale price in sale currency and unit],[M].[ItemCode] AS [RS item code],[M].[Item] AS [RS item name],[M].[Unit] AS [RS item unit],[M].[RSItemVATType] AS [RS item VAT type],0 AS [ErrorPointer] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Currencies] AS [SC] ON [SC].[OA_CurrenciesID]=[M].[ItemSalePriceOA_CurrenciesID] LEFT JOIN [OA_StockUnits] AS [SU] ON [SU].[OA_StockUnitsID]=[M].[ItemSalePriceOA_StockUnitsID]'),
('ViewOA_OrdersToSupplyers','OA_Transactions','Orders to suppliers',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[SL].[Code] AS [Seller code],[SL].[Name] AS [Seller],[SP].[Code] AS [Supplier code],[SP].[Name] AS [Supplier],[CC].[Name] AS [Cost centre],[C].[Currency],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DueDate] AS [Due date],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [SL] ON [SL].[OA_DebitorCreditorID]=[OA_Transactions].[SellerID] LEFT JOIN [OA_DebitorCreditor] AS [SP] ON [SP].[OA_DebitorCreditorID]=[OA_Transactions].[SupplierID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] WHERE [OA_TransactionTypes].[GUID]=''BCF7EFDB-4A3A-44AC-8387-738F9C3A86F9'''),
('ViewOA_OrdersToSupplyersItems','OA_ManagerialEntries','Orders to suppliers items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemCode] AS [Supplier item code],[M].[Item] AS [Supplier item name],[M].[Unit] AS [Supplier item unit],[M].[SupplierItemVATType] AS [Supplier item VAT type] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]'),
('ViewOA_ProformaInvoices','OA_Transactions','Proforma invoices',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[ReceiverCode] AS [Receiver code],[OA_Transactions].[ReceiverName] AS [Receiver name],[P].[Description] AS [Price type],[CC].[Name] AS [Cost centre],[C].[Currency],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DueDate] AS [Due date],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_SalePriceTypes] AS [P] ON [P].[OA_SalePriceTypesID]=[OA_Transactions].[OA_SalePriceTypesID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] WHERE [OA_TransactionTypes].[GUID]=''34B0FE1C-94A0-4F47-8266-29FF87F10EE6'''),
('ViewOA_ProformaInvoicesItems','OA_ManagerialEntries','Proforma invoices items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[ItemSalePrice] AS [Item sale price],[M].[ItemSalePriceOA_CurrenciesID],[SC].[Currency] AS [Item sale price currency],[M].[ItemSalePriceOA_StockUnitsID],[SU].[Unit] AS [Item sale price unit],[M].[ItemSalePriceInSaleCurrencyAndUnit] AS [Item sale price in sale currency and unit] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Currencies] AS [SC] ON [SC].[OA_CurrenciesID]=[M].[ItemSalePriceOA_CurrenciesID] LEFT JOIN [OA_StockUnits] AS [SU] ON [SU].[OA_StockUnitsID]=[M].[ItemSalePriceOA_StockUnitsID]'),
('ViewOA_ManufacturingDesign','OA_ManufacturingDesign','Manufacturing designs',
 'SELECT [D].[OA_ManufacturingDesignID],[D].[OA_ItemsID],[I].[Code],[I].[Name] AS [Product name],[D].[OA_StockUnitsID],[S].[Unit],[D].[Quantity],[D].[Comment] FROM [OA_ManufacturingDesign] AS [D] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[D].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[D].[OA_StockUnitsID]'),
('ViewOA_ManufacturingDesignBOM','OA_ManufacturingDesignBOM','Manufacturing design materials',
 'SELECT [B].[OA_ManufacturingDesignBOMID],[B].[OA_ManufacturingDesignID],[B].[SequenceNumber],[B].[OA_ItemsID],[I].[Code],[I].[Name] AS [Material name],[B].[OA_StockUnitsID],[S].[Unit],[B].[Quantity],[B].[OA_CostDriverID],[CD].[Description] AS [Cost driver] FROM [OA_ManufacturingDesignBOM] AS [B] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[B].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[B].[OA_StockUnitsID] LEFT JOIN [OA_CostDriver] AS [CD] ON [CD].[OA_CostDriverID]=[B].[OA_CostDriverID]'),
('ViewOA_CostDriver','OA_CostDriver','Cost drivers',
 'SELECT [CD].[OA_CostDriverID],[CD].[OA_ItemsID],[I].[Code],[I].[Name] AS [Material name],[CD].[Description] FROM [OA_CostDriver] AS [CD] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[CD].[OA_ItemsID]'),
('ViewOA_CostDriverProducts','OA_CostDriverProducts','Cost driver products',
 'SELECT [P].[OA_CostDriverProductsID],[P].[OA_CostDriverID],[P].[SequenceNumber],[P].[OA_ItemsID],[I].[Code],[I].[Name] AS [Product name],[P].[OA_StockUnitsID],[S].[Unit],[P].[Quantity],[P].[Coefficient] FROM [OA_CostDriverProducts] AS [P] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[P].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[P].[OA_StockUnitsID]'),
('ViewOA_ManufacturingExecutionOrder','OA_ManufacturingExecutionOrder','Manufacturing execution orders',
 'SELECT [O].[OA_ManufacturingExecutionOrderID],[O].[Date],[O].[NumericDocumentNumber] AS [Document number],[O].[OA_AccountsID],[A].[Account] AS [Work in process account],[O].[RedistributeTotalCost] AS [Redistribute total cost],[O].[Comment] FROM [OA_ManufacturingExecutionOrder] AS [O] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[O].[OA_AccountsID]'),
('ViewOA_ManufacturingAccounts','OA_ManufacturingAccounts','Manufacturing accounts',
 'SELECT [M].[OA_ManufacturingAccountsID],[M].[Name],[M].[OA_AccountsID],[A].[Account] FROM [OA_ManufacturingAccounts] AS [M] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]'),
('ViewOA_ManufacturingExecution','OA_Transactions','Manufacturing executions',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[TransactionDate] AS [Date],[OA_Transactions].[OA_ItemsID],[I].[Code],[I].[Name] AS [Product name],[OA_Transactions].[OA_StockUnitsID],[S].[Unit],[OA_Transactions].[Quantity] AS [Produced quantity],[OA_Transactions].[OA_CostCentreID],[CC].[Name] AS [Cost centre name],[OA_Transactions].[OA_ManufacturingExecutionOrderID],[O].[Date] AS [Execution order date],[O].[NumericDocumentNumber] AS [Execution order document number],[O].[OA_AccountsID] AS [WorkInProcessOA_AccountsID],[A].[Account] AS [Work in process account],[OA_Transactions].[HasEntries] AS [Has entries],[OA_Transactions].[Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[OA_Transactions].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[OA_Transactions].[OA_StockUnitsID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_ManufacturingExecutionOrder] AS [O] ON [O].[OA_ManufacturingExecutionOrderID]=[OA_Transactions].[OA_ManufacturingExecutionOrderID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[O].[OA_AccountsID] WHERE [OA_TransactionTypes].[GUID]=''B5D522B1-79EE-432C-BAB3-FA42A677128E'''),
('ViewOA_ManufacturingExecutionBOM','OA_ManagerialEntries','Manufacturing execution materials',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Material name],[M].[OA_StockUnitsID],[S].[Unit],[M].[QuantityForOneProduct] AS [Quantity for one product],[M].[Quantity] AS [Used quantity],[M].[OA_CostCentreID],[CC].[Name] AS [Cost centre name],[M].[OA_CostDriverID],[CD].[Description] AS [Cost driver] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[M].[OA_CostCentreID] LEFT JOIN [OA_CostDriver] AS [CD] ON [CD].[OA_CostDriverID]=[M].[OA_CostDriverID]');

-- The transaction types the orders and the manufacturing execution look up by GUID.
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Order from buyer','7C1CFD45-8B15-4D7B-9752-4B11CE5CA7B3',1,''),
('Order to supplier','BCF7EFDB-4A3A-44AC-8387-738F9C3A86F9',1,''),
('Proforma invoice','34B0FE1C-94A0-4F47-8266-29FF87F10EE6',1,''),
('Manufacturing execution','B5D522B1-79EE-432C-BAB3-FA42A677128E',1,'');



-- Parties, cash and bank, currencies (B9, B10, B11) ---------------------------------------------

-- Cash orders and bank transfers: their transaction types (each class's GUID) and the system
-- option sections they read before they can run (cash accounts, receiver parent account).
INSERT INTO [OA_TransactionTypes] ([Name],[GUID],[ContainsManagerialInformation],[Comment]) VALUES
('Cash income order','E37A63A5-4A78-4A8A-870F-1D59AC9DC0AD',1,''),
('Cash outlay order','FB8EB091-B40A-459E-986B-336C4EEC0E48',1,''),
('Bank transfer','1C4345B5-D0C3-448C-BF64-CA76E5E124EE',1,''),
('Bank transfer (foreign currency)','229D16CA-96C9-4AB2-8BE9-C61FA8B724E6',1,'');
INSERT INTO [OA_SystemOptions] ([OA_SystemOptionsID],[ParentID],[SectionName],[KeyName],[ValueString]) VALUES
(101,NULL,'Cash income orders',NULL,NULL),
(102,101,NULL,'Cash desk account in register currency','1110'),
(103,101,NULL,'Cash account in other currency','1110'),
(104,101,NULL,'Always reflect information in accounting entries after performing a managerial operation','True'),
(111,NULL,'Cash outlay orders',NULL,NULL),
(112,111,NULL,'Cash desk account in register currency','1110'),
(113,111,NULL,'Cash account in other currency','1110'),
(114,111,NULL,'Always reflect information in accounting entries after performing a managerial operation','True'),
(121,NULL,'Bank transfers',NULL,NULL),
(122,121,NULL,'Receiver parent account','3110'),
(123,121,NULL,'Always reflect information in accounting entries after performing a managerial operation','True'),
(131,NULL,'Bank transfers (foreign currency)',NULL,NULL),
(132,131,NULL,'Receiver parent account','3110'),
(133,131,NULL,'Always reflect information in accounting entries after performing a managerial operation','True');

CREATE TABLE [OA_BankTransfersTreasuryCodes] (
  [OA_BankTransfersTreasuryCodesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255),
  [BackTaxation] bit
);

CREATE TABLE [OA_BankTransfersTaxDepartCodes] (
  [OA_BankTransfersTaxDepartCodesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255)
);

CREATE TABLE [OA_BankTransfersTransitCodes] (
  [OA_BankTransfersTransitCodesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255)
);

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_Country','OA_Country','Countries',
 'SELECT [OA_CountryID],[Name],[CountryCode] AS [Country code],[NumericCode] AS [Numeric code] FROM [OA_Country]'),
('ViewOA_City','OA_City','Cities',
 'SELECT [CI].[OA_CityID],[CI].[Name],[CI].[OA_CountryID],[CO].[Name] AS [Country] FROM [OA_City] AS [CI] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[CI].[OA_CountryID]'),
('ViewOA_Banks','OA_Banks','Banks',
 'SELECT [OA_BanksID],[Code],[Name] FROM [OA_Banks]'),
('ViewOA_DebitorCreditorGroup','OA_DebitorCreditorGroup','Debitor/creditor groups',
 'SELECT [OA_DebitorCreditorGroupID],[Name] FROM [OA_DebitorCreditorGroup]'),
('ViewOA_BankTransfersTreasuryCodes','OA_BankTransfersTreasuryCodes','Treasury codes',
 'SELECT [OA_BankTransfersTreasuryCodesID],[Code],[Name],[BackTaxation] AS [Back taxation] FROM [OA_BankTransfersTreasuryCodes]'),
('ViewOA_BankTransfersTaxDepartCodes','OA_BankTransfersTaxDepartCodes','Tax department codes',
 'SELECT [OA_BankTransfersTaxDepartCodesID],[Code],[Name] FROM [OA_BankTransfersTaxDepartCodes]'),
('ViewOA_BankTransfersTransitCodes','OA_BankTransfersTransitCodes','Transit codes',
 'SELECT [OA_BankTransfersTransitCodesID],[Code],[Name] FROM [OA_BankTransfersTransitCodes]'),
('ViewOA_Organizations','OA_DebitorCreditor','Organizations',
 'SELECT [D].[OA_DebitorCreditorID],[D].[Code],[D].[Name],[D].[IsForeigner] AS [Is foreigner],[G].[Name] AS [Group],[D].[Address],[CI].[Name] AS [City],[CO].[Name] AS [Country],[D].[VATType] AS [VAT type],[D].[Comment] FROM [OA_DebitorCreditor] AS [D] LEFT JOIN [OA_DebitorCreditorGroup] AS [G] ON [G].[OA_DebitorCreditorGroupID]=[D].[OA_DebitorCreditorGroupID] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[D].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[D].[OA_CountryID] WHERE [D].[IsPerson]=0'),
('ViewOA_Person','OA_DebitorCreditor','Persons',
 'SELECT [D].[OA_DebitorCreditorID],[D].[Code],[D].[Name],[D].[BirthDay] AS [Birth day],[D].[ClockNumber] AS [Clock number],[D].[IsForeigner] AS [Is foreigner],[G].[Name] AS [Group],[D].[Address],[CI].[Name] AS [City],[CO].[Name] AS [Country],[D].[VATType] AS [VAT type],[D].[Comment] FROM [OA_DebitorCreditor] AS [D] LEFT JOIN [OA_DebitorCreditorGroup] AS [G] ON [G].[OA_DebitorCreditorGroupID]=[D].[OA_DebitorCreditorGroupID] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[D].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[D].[OA_CountryID] WHERE [D].[IsPerson]=1'),
('ViewOA_CashIncomeOrders','OA_Transactions','Cash income orders',
 'SELECT [T].[OA_TransactionsID],[T].[DocumentDate] AS [Document date],[T].[NumericDocumentNumber] AS [Document number],[T].[Payer],[A].[Account] AS [Corresponding account],[C].[Currency],[T].[Amount],[T].[DocumentComment] AS [Base],[T].[AdditionalInfo] AS [Appendix],[T].[DocumentalConfirm] AS [Documental confirm] FROM [OA_Transactions] AS [T] JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[T].[OA_AccountsID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[T].[OA_CurrenciesID] WHERE [TT].[GUID]=''E37A63A5-4A78-4A8A-870F-1D59AC9DC0AD'''),
('ViewOA_CashOutlayOrders','OA_Transactions','Cash outlay orders',
 'SELECT [T].[OA_TransactionsID],[T].[DocumentDate] AS [Document date],[T].[NumericDocumentNumber] AS [Document number],[T].[Receiver],[A].[Account] AS [Corresponding account],[C].[Currency],[T].[Amount],[T].[DocumentComment] AS [Base],[T].[AdditionalInfo] AS [Appendix],[T].[Document],[T].[DocumentalConfirm] AS [Documental confirm] FROM [OA_Transactions] AS [T] JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[T].[OA_AccountsID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[T].[OA_CurrenciesID] WHERE [TT].[GUID]=''FB8EB091-B40A-459E-986B-336C4EEC0E48'''),
('ViewOA_BankTransfers','OA_Transactions','Bank transfers',
 'SELECT [T].[OA_TransactionsID],[T].[DocumentDate] AS [Document date],[T].[NumericDocumentNumber] AS [Document number],[T].[Payer],[T].[PayerBankAccount] AS [Payer bank account],[T].[Receiver],[T].[ReceiverCode] AS [Receiver code],[T].[ReceiverBankAccount] AS [Receiver bank account],[T].[Amount],[T].[DocumentComment] AS [Comment] FROM [OA_Transactions] AS [T] JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID] WHERE [TT].[GUID]=''1C4345B5-D0C3-448C-BF64-CA76E5E124EE'''),
('ViewOA_BankTransferForeign','OA_Transactions','Bank transfers (foreign currency)',
 'SELECT [T].[OA_TransactionsID],[T].[DocumentDate] AS [Document date],[T].[NumericDocumentNumber] AS [Document number],[T].[Payer],[T].[Receiver],[T].[ReceiverBankAccount] AS [Receiver bank account],[T].[Currency],[T].[Amount],[T].[DocumentComment] AS [Comment] FROM [OA_Transactions] AS [T] JOIN [OA_TransactionTypes] AS [TT] ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID] WHERE [TT].[GUID]=''229D16CA-96C9-4AB2-8BE9-C61FA8B724E6'''),
('ViewOA_Rates','OA_Rates','Currency rates',
 'SELECT [R].[OA_RatesID],[R].[OA_CurrenciesID],[C].[Currency],[C].[Name],[R].[Date],[R].[NumberOfUnits] AS [Number of units],[R].[Rate],[R].[NumberOfUnits2] AS [Number of units2],[R].[Rate2],[R].[BuyRate] AS [Buy rate],[R].[SaleRate] AS [Sale rate] FROM [OA_Rates] AS [R] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[R].[OA_CurrenciesID]');

-- The debitor/creditor balance and turnover lists build their SELECT from these field rows
-- (DORVOTRO_Tools.ConstructSQLForView) and add their result columns typed by FieldDouble and
-- FieldBoolean.
INSERT INTO [OA_ViewFields] ([OA_ViewsID],[SequenceNumber],[ParentID],[Field],[Description],[RelatedTable],[RelatedField],[RelationCriteria],[IsCustom],[IsAttachedDocument])
SELECT [OA_ViewsID],1,0,'OA_DebitorCreditorID','OA_DebitorCreditorID','','','',0,0 FROM [OA_Views] WHERE [ViewName]='ViewOA_DebitorCreditors' UNION ALL
SELECT [OA_ViewsID],2,0,'Code','Code','','','',0,0 FROM [OA_Views] WHERE [ViewName]='ViewOA_DebitorCreditors' UNION ALL
SELECT [OA_ViewsID],3,0,'Name','Name','','','',0,0 FROM [OA_Views] WHERE [ViewName]='ViewOA_DebitorCreditors';



-- Staff and payroll, fixed assets, cost accounting (B12, B13, B14) ------------------------------

-- Cost accounting (B14): cost centre groups; cost centres and cost units are trees (ParentID,
-- Leaf, Level as DORVOTRO_Tools.SetLeafAndLevelProperties keeps them).
CREATE TABLE [OA_CostCentreGroup] (
  [OA_CostCentreGroupID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [Comment] nvarchar(255)
);

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_CostCentreGroup','OA_CostCentreGroup','Cost centre groups',
 'SELECT [G].[OA_CostCentreGroupID],[G].[Name],[G].[Comment] FROM [OA_CostCentreGroup] AS [G]'),
('ViewOA_CostCentre','OA_CostCentre','Cost centres',
 'SELECT [CC].[OA_CostCentreID],[CC].[ParentID],[CC].[Name],[G].[Name] AS [Cost centre group],[CC].[OA_CostCentreGroupID],[CC].[Address],[CI].[Name] AS [City],[CC].[Zip],[SP].[Description] AS [Sale price type],[CC].[Leaf],[CC].[Level],[CC].[Comment] FROM [OA_CostCentre] AS [CC] LEFT JOIN [OA_CostCentreGroup] AS [G] ON [G].[OA_CostCentreGroupID]=[CC].[OA_CostCentreGroupID] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[CC].[OA_CityID] LEFT JOIN [OA_SalePriceTypes] AS [SP] ON [SP].[OA_SalePriceTypesID]=[CC].[OA_SalePriceTypesID]'),
('ViewOA_CostUnit','OA_CostUnit','Cost units',
 'SELECT [CU].[OA_CostUnitID],[CU].[ParentID],[CU].[Name],[CU].[Leaf],[CU].[Level],[CU].[Comment] FROM [OA_CostUnit] AS [CU]');

-- Staff and payroll (B12): the staff departments form a tree (as cost centres do) with their
-- position titles; an employee is a debitor/creditor (a person) placed in a department.
-- Salary keeps one period (OA_SalaryParameters row 1) that Employee and Salary read before they
-- can run: its MonthWorkingDaysColumnInAccruedTable and WorkedDaysColumnInAccruedTable name
-- columns of OA_SalaryAccrueds (AA month working days, J worked days); adding an employee
-- inserts its twelve months (OA_SalaryMonthList) of accrued rows for the period's year.
-- SalaryAccounts inserts a department account with the table's defaulted columns
-- (GetTableDefaultColumns), so CreateSubAccounts carries a default.
CREATE TABLE [OA_EmployeeDepartment] (
  [OA_EmployeeDepartmentID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [Name] nvarchar(100),
  [Leaf] bit,
  [Level] int,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_EmployeePositionTitle] (
  [OA_EmployeePositionTitleID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_EmployeeDepartmentID] int REFERENCES [OA_EmployeeDepartment]([OA_EmployeeDepartmentID]),
  [SequenceNumber] int,
  [Name] nvarchar(100)
);

CREATE TABLE [OA_Employee] (
  [OA_EmployeeID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int REFERENCES [OA_DebitorCreditor]([OA_DebitorCreditorID]),
  [OA_EmployeeDepartmentID] int REFERENCES [OA_EmployeeDepartment]([OA_EmployeeDepartmentID]),
  [OA_EmployeePositionTitleID] int REFERENCES [OA_EmployeePositionTitle]([OA_EmployeePositionTitleID]),
  [OA_DebitorCreditorPhonesID] int REFERENCES [OA_DebitorCreditorPhones]([OA_DebitorCreditorPhonesID]),
  [OA_DebitorCreditorBankAccountsID] int REFERENCES [OA_DebitorCreditorBankAccounts]([OA_DebitorCreditorBankAccountsID]),
  [OA_LegalIdentifiersID] int REFERENCES [OA_LegalIdentifiers]([OA_LegalIdentifiersID]),
  [OA_CostCentreID] int REFERENCES [OA_CostCentre]([OA_CostCentreID]),
  [ValidFrom] datetime,
  [CloseDate] datetime,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_SalaryParameters] (
  [OA_SalaryParametersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Year] int,
  [Month] int,
  [MonthWorkingDays] int,
  [MonthWorkingDaysColumnInAccruedTable] nvarchar(100),
  [WorkedDaysColumnInAccruedTable] nvarchar(100),
  [OA_MacrosID] int,
  [ReportNumber] nvarchar(50)
);

CREATE TABLE [OA_SalaryMonthList] (
  [MonthNumber] int
);

CREATE TABLE [OA_SalaryAccruedFields] (
  [OA_SalaryAccruedFieldsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [Declaration] nvarchar(255),
  [RepeatableField] bit
);

CREATE TABLE [OA_SalaryAccrueds] (
  [OA_SalaryAccruedsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_EmployeeID] int REFERENCES [OA_Employee]([OA_EmployeeID]),
  [Year] int,
  [Month] int,
  [AA] float,
  [J] float
);

CREATE TABLE [OA_SalaryResultFields] (
  [OA_SalaryResultFieldsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [Declaration] nvarchar(255),
  [EnablePrint] bit,
  [PrintSequenceNumber] int
);

CREATE TABLE [OA_SalaryResults] (
  [OA_SalaryResultsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_EmployeeID] int,
  [Year] int,
  [Month] int,
  [OA_MacrosID] int,
  [ReportNumber] nvarchar(50)
);

CREATE TABLE [OA_SalaryAccounts] (
  [OA_SalaryAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [Description] nvarchar(255),
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [CreateSubAccounts] bit,
  [IsDefault] bit
);

CREATE TABLE [OA_SalaryDepartmentAccounts] (
  [OA_SalaryDepartmentAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_SalaryAccountsID] int REFERENCES [OA_SalaryAccounts]([OA_SalaryAccountsID]),
  [OA_EmployeeDepartmentID] int REFERENCES [OA_EmployeeDepartment]([OA_EmployeeDepartmentID]),
  [OA_AccountsID] int REFERENCES [OA_Accounts]([OA_AccountsID]),
  [CreateSubAccounts] bit DEFAULT 0
);

INSERT INTO [OA_SalaryParameters] ([OA_SalaryParametersID],[Year],[Month],[MonthWorkingDays],[MonthWorkingDaysColumnInAccruedTable],[WorkedDaysColumnInAccruedTable],[OA_MacrosID]) VALUES
(1,2026,1,21,'AA','J',NULL);
INSERT INTO [OA_SalaryMonthList] ([MonthNumber]) VALUES (1),(2),(3),(4),(5),(6),(7),(8),(9),(10),(11),(12);
-- Deleting a salary accrued/result field drops its column and rebuilds the view's declaration
-- from the view's fields (DORVOTRO_Tools.ConstructSQLForView), so these two views list theirs.
INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_SalaryAccrueds','OA_SalaryAccrueds','Salary accrueds',
 'SELECT [OA_SalaryAccruedsID],[OA_EmployeeID],[Year],[Month],[AA],[J] FROM [OA_SalaryAccrueds]'),
('ViewOA_SalaryResults','OA_SalaryResults','Salary results',
 'SELECT [OA_SalaryResultsID],[OA_EmployeeID],[Year],[Month],[OA_MacrosID],[ReportNumber] FROM [OA_SalaryResults]');
INSERT INTO [OA_ViewFields] ([OA_ViewsID],[SequenceNumber],[Field],[Description])
SELECT [V].[OA_ViewsID],[F].[N],[F].[Field],[F].[Field] FROM [OA_Views] AS [V] JOIN (
 SELECT 'ViewOA_SalaryAccrueds' AS [ViewName],1 AS [N],'OA_SalaryAccruedsID' AS [Field] UNION ALL SELECT 'ViewOA_SalaryAccrueds',2,'OA_EmployeeID'
 UNION ALL SELECT 'ViewOA_SalaryAccrueds',3,'Year' UNION ALL SELECT 'ViewOA_SalaryAccrueds',4,'Month' UNION ALL SELECT 'ViewOA_SalaryAccrueds',5,'AA' UNION ALL SELECT 'ViewOA_SalaryAccrueds',6,'J'
 UNION ALL SELECT 'ViewOA_SalaryResults',1,'OA_SalaryResultsID' UNION ALL SELECT 'ViewOA_SalaryResults',2,'OA_EmployeeID' UNION ALL SELECT 'ViewOA_SalaryResults',3,'Year'
 UNION ALL SELECT 'ViewOA_SalaryResults',4,'Month' UNION ALL SELECT 'ViewOA_SalaryResults',5,'OA_MacrosID' UNION ALL SELECT 'ViewOA_SalaryResults',6,'ReportNumber'
) AS [F] ON [F].[ViewName]=[V].[ViewName];

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_Departments','OA_Departments','Departments',
 'SELECT [D].[OA_DepartmentsID],[D].[ParentID],[D].[Name],[D].[SequenceNumber],[D].[Leaf],[D].[Level],[D].[Comment] FROM [OA_Departments] AS [D]'),
('ViewOA_EmployeeDepartment','OA_EmployeeDepartment','Staff departments',
 'SELECT [ED].[OA_EmployeeDepartmentID],[ED].[ParentID],[ED].[Name],[ED].[Leaf],[ED].[Level],[ED].[Comment] FROM [OA_EmployeeDepartment] AS [ED]'),
('ViewOA_EmployeePositionTitle','OA_EmployeePositionTitle','Position titles',
 'SELECT [P].[OA_EmployeePositionTitleID],[P].[OA_EmployeeDepartmentID],[P].[SequenceNumber],[P].[Name] FROM [OA_EmployeePositionTitle] AS [P]'),
('ViewOA_EmployeePositions','OA_EmployeePositionTitle','Positions',
 'SELECT [P].[OA_EmployeePositionTitleID],[P].[OA_EmployeeDepartmentID],[ED].[Name] AS [Department],[P].[SequenceNumber],[P].[Name] FROM [OA_EmployeePositionTitle] AS [P] LEFT JOIN [OA_EmployeeDepartment] AS [ED] ON [ED].[OA_EmployeeDepartmentID]=[P].[OA_EmployeeDepartmentID]'),
('ViewOA_Employee','OA_Employee','Employees',
 'SELECT [E].[OA_EmployeeID],[E].[OA_DebitorCreditorID],[D].[Code] AS [Identity number],[D].[Name] AS [Legal name],[D].[BirthDay] AS [Birth day],[D].[ClockNumber] AS [Clock number],[D].[Address],[CI].[Name] AS [City],[CO].[Name] AS [Country],'
 || '[E].[OA_EmployeeDepartmentID],[ED].[Name] AS [Department],[E].[OA_EmployeePositionTitleID],[P].[Name] AS [Position title],[E].[OA_DebitorCreditorPhonesID],[PH].[Phone],[E].[OA_LegalIdentifiersID],[L].[Number] AS [ID card number],[L].[Date] AS [ID card date],[L].[IssuedBy] AS [ID card issued by],'
 || '[E].[OA_DebitorCreditorBankAccountsID],[BA].[Account] AS [Bank account],[BA].[OA_BanksID],[B].[Code] AS [Bank code],[B].[Name] AS [Bank name],[E].[OA_CostCentreID],[CC].[Name] AS [Cost centre],[E].[ValidFrom] AS [Valid from],[E].[CloseDate] AS [Close date],[E].[Comment] '
 || 'FROM [OA_Employee] AS [E] LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[E].[OA_DebitorCreditorID] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[D].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[D].[OA_CountryID] LEFT JOIN [OA_EmployeeDepartment] AS [ED] ON [ED].[OA_EmployeeDepartmentID]=[E].[OA_EmployeeDepartmentID] LEFT JOIN [OA_EmployeePositionTitle] AS [P] ON [P].[OA_EmployeePositionTitleID]=[E].[OA_EmployeePositionTitleID] LEFT JOIN [OA_DebitorCreditorPhones] AS [PH] ON [PH].[OA_DebitorCreditorPhonesID]=[E].[OA_DebitorCreditorPhonesID] LEFT JOIN [OA_LegalIdentifiers] AS [L] ON [L].[OA_LegalIdentifiersID]=[E].[OA_LegalIdentifiersID] LEFT JOIN [OA_DebitorCreditorBankAccounts] AS [BA] ON [BA].[OA_DebitorCreditorBankAccountsID]=[E].[OA_DebitorCreditorBankAccountsID] LEFT JOIN [OA_Banks] AS [B] ON [B].[OA_BanksID]=[BA].[OA_BanksID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[E].[OA_CostCentreID]'),
('ViewOA_EmployeeSalaryCalculation','OA_Employee','Employees for salary calculation',
 'SELECT [E].[OA_EmployeeID],[D].[Code] AS [Identity number],[D].[Name] AS [Legal name],[ED].[Name] AS [Department],[E].[CloseDate] AS [Close date] FROM [OA_Employee] AS [E] LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[E].[OA_DebitorCreditorID] LEFT JOIN [OA_EmployeeDepartment] AS [ED] ON [ED].[OA_EmployeeDepartmentID]=[E].[OA_EmployeeDepartmentID]'),
('ViewOA_SalaryParameters','OA_SalaryParameters','Salary parameters',
 'SELECT [S].[OA_SalaryParametersID],[S].[Year],[S].[Month],[S].[MonthWorkingDays],[S].[MonthWorkingDaysColumnInAccruedTable],[S].[WorkedDaysColumnInAccruedTable],[S].[OA_MacrosID] FROM [OA_SalaryParameters] AS [S]'),
('ViewOA_SalaryAccruedFields','OA_SalaryAccruedFields','Salary accrued fields',
 'SELECT [F].[OA_SalaryAccruedFieldsID],[F].[Name],[F].[Declaration],[F].[RepeatableField] FROM [OA_SalaryAccruedFields] AS [F]'),
('ViewOA_SalaryResultFields','OA_SalaryResultFields','Salary result fields',
 'SELECT [F].[OA_SalaryResultFieldsID],[F].[Name],[F].[Declaration],[F].[EnablePrint],[F].[PrintSequenceNumber] FROM [OA_SalaryResultFields] AS [F]'),
('ViewOA_SalaryAccounts','OA_SalaryAccounts','Salary accounts',
 'SELECT [S].[OA_SalaryAccountsID],[S].[Name],[S].[Description],[S].[OA_AccountsID],[A].[Account],[S].[CreateSubAccounts],[S].[IsDefault] FROM [OA_SalaryAccounts] AS [S] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[S].[OA_AccountsID]'),
('ViewOA_SalaryDepartmentAccounts','OA_SalaryDepartmentAccounts','Salary department accounts',
 'SELECT [S].[OA_SalaryDepartmentAccountsID],[S].[OA_SalaryAccountsID],[S].[OA_EmployeeDepartmentID],[ED].[Name] AS [Department],[S].[OA_AccountsID],[A].[Account],[S].[CreateSubAccounts] FROM [OA_SalaryDepartmentAccounts] AS [S] LEFT JOIN [OA_EmployeeDepartment] AS [ED] ON [ED].[OA_EmployeeDepartmentID]=[S].[OA_EmployeeDepartmentID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[S].[OA_AccountsID]');

-- Fixed assets (B13): a fixed asset is a row of OA_Items with ItemType 1 (FixedAsset); its
-- depreciation formulas are one row a depreciation method (OA_FixedAssetsFormulaID = the method,
-- 1 Taxation .. 6 Budgetary), which FixedAssetsFormula reads and updates but never adds, so the
-- six rows are here (letters: see FixedAssets.Calculate; A balance cost, R liquidation value,
-- J service life, K/L production quantity of the service life/of the charging period, M remained
-- months, B year coefficient, C charging months, G total wear, E depreciation accrue amount).
CREATE TABLE [OA_FixedAssetsFormula] (
  [OA_FixedAssetsFormulaID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [E] nvarchar(255),
  [G] nvarchar(255),
  [S] nvarchar(255)
);

CREATE TABLE [OA_Vehicles] (
  [OA_VehiclesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Number] nvarchar(50),
  [Mark] nvarchar(100),
  [Trailer] nvarchar(50),
  [Comment] nvarchar(255)
);

INSERT INTO [OA_FixedAssetsFormula] ([OA_FixedAssetsFormulaID],[Name],[E],[G],[S]) VALUES
(1,'Taxation','(A-G)*B/100/12*C','G+E','A-G-E'),
(2,'Linear','(A-R)/J*C','G+E','A-G-E'),
(3,'With production','(A-R)/K*L','G+E','A-G-E'),
(4,'Sum of numbers','(A-R)*M/(J*(J+1)/2)*C','G+E','A-G-E'),
(5,'Doubled','(A-G)*2/J*C','G+E','A-G-E'),
(6,'Budgetary','A*B/100/12*C','G+E','A-G-E');

INSERT INTO [OA_Views] ([ViewName],[TableName],[Description],[ViewDeclaration]) VALUES
('ViewOA_FixedAssets','OA_Items','Fixed assets',
 'SELECT [I].[OA_ItemsID],[I].[Code],[I].[Name],[I].[ItemType] AS [Item type],[I].[DepreciationAccrueMethod] AS [Depreciation accrue method],[G].[Name] AS [Item groups],[I].[OA_ItemGroupID],[M].[Name] AS [Manufacturer],[I].[OA_ManufacturersID],[I].[InventoryNumber] AS [Inventory number],[I].[ManufacturerNumber] AS [Manufacturer number],'
 || '[I].[ProductionDate] AS [Production date],[I].[DateOfExpiration] AS [Date of expiration],[I].[IncomeDate] AS [Income date],[I].[DateFunctioningBegan] AS [Date functioning began],[I].[CloseDate] AS [Close date],[I].[Transmetted],'
 || '[I].[BalanceCost] AS [Balance cost],[I].[Quantity],[I].[LiquidationValue] AS [Liquidation value],[I].[ServiceLife] AS [Service life],[I].[ProductionQuantityServiceLife] AS [Production quantity service life],[I].[ProductionQuantityChargingPeriod] AS [Production quantity charging period],[I].[RemainedMonthsQuantityServiceLife] AS [Remained months quantity service life],[I].[YearDepreciationCoefficient] AS [Year depreciation coefficient],[I].[ChargingMonthsQuantity] AS [Charging months quantity],[I].[DepreciationCost] AS [Depreciation cost],[I].[DepreciationAccrueAmount] AS [Depreciation accrue amount],[I].[TotalWearRevaluationAmount] AS [Total wear revaluation amount],[I].[TotalWear] AS [Total wear],[I].[BalanceCostRevaluationAmount] AS [Balance cost revaluation amount],[I].[TotalWearByPurchaseDocument] AS [Total wear by purchase document],[I].[VAT],[I].[VATType] AS [VAT type],[I].[SalePrice] AS [Sale price],'
 || '[A].[Account] AS [Balance cost parent account],[I].[OA_AccountsID],[W].[Account] AS [Wear accrue parent account],[I].[TotalWearOA_AccountsID],[ED].[Name] AS [Department],[I].[OA_EmployeeDepartmentID],[S].[Unit],[I].[OA_StockUnitsID],[D].[Name] AS [Responsible person],[I].[OA_DebitorCreditorID],[C].[Currency],[I].[OA_CurrenciesID],[CC].[Name] AS [Cost centre],[I].[OA_CostCentreID],'
 || '[I].[WrittenOff] AS [Written off],[I].[ClosedByDesintegration] AS [Closed by desintegration],[I].[ClosedByIntegration] AS [Closed by integration],[I].[NotValuable] AS [Not valuable],[I].[Comment] '
 || 'FROM [OA_Items] AS [I] LEFT JOIN [OA_ItemGroup] AS [G] ON [G].[OA_ItemGroupID]=[I].[OA_ItemGroupID] LEFT JOIN [OA_Manufacturers] AS [M] ON [M].[OA_ManufacturersID]=[I].[OA_ManufacturersID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[I].[OA_AccountsID] LEFT JOIN [OA_Accounts] AS [W] ON [W].[OA_AccountsID]=[I].[TotalWearOA_AccountsID] LEFT JOIN [OA_EmployeeDepartment] AS [ED] ON [ED].[OA_EmployeeDepartmentID]=[I].[OA_EmployeeDepartmentID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_DebitorCreditor] AS [D] ON [D].[OA_DebitorCreditorID]=[I].[OA_DebitorCreditorID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[I].[OA_CurrenciesID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[I].[OA_CostCentreID]'),
('ViewOA_FixedAssetsFormula','OA_FixedAssetsFormula','Fixed assets formulas',
 'SELECT [F].[OA_FixedAssetsFormulaID],[F].[Name],[F].[E],[F].[G],[F].[S] FROM [OA_FixedAssetsFormula] AS [F]'),
('ViewOA_Vehicles','OA_Vehicles','Vehicles',
 'SELECT [V].[OA_VehiclesID],[V].[Number],[V].[Mark],[V].[Trailer],[V].[Comment] FROM [OA_Vehicles] AS [V]');

-- DemoDatabase.sql: schema and starting rows of the demo database (Default.sdf), in SQLite SQL.
-- The SQL Server Compact stand-in (stubs/SqlServerCe) hands all work on to SQLite, so the demo
-- database is a SQLite file made from this script:
--     sqlite3 <folder>/Default.sdf < 003_OABusinessObject/DemoDatabase.sql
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
  [Level] int
);

CREATE TABLE [OA_Users] (
  [OA_UsersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UserName] nvarchar(100),
  [Password] image,
  [OA_DepartmentsID] int,
  [Question] int,
  [Answer] image,
  [Disable] bit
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
  [OA_CityID] int,
  [OA_CountryID] int,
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
  [OA_CostCentreGroupID] int,
  [ParentID] int,
  [Leaf] bit,
  [Level] int,
  [Comment] nvarchar(255),
  [Address] nvarchar(255),
  [OA_CityID] int,
  [Zip] nvarchar(20),
  [OA_SalePriceTypesID] int
);

CREATE TABLE [OA_CostUnit] (
  [OA_CostUnitID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100)
);

CREATE TABLE [OA_CashflowCategories] (
  [OA_CashflowCategoriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Abridgment] nvarchar(50),
  [Name] nvarchar(255)
);

CREATE TABLE [OA_SystemOptions] (
  [OA_SystemOptionsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentID] int,
  [SectionName] nvarchar(100),
  [KeyName] nvarchar(255),
  [ValueString] nvarchar(255)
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
  [Field] nvarchar(100)
);

-- Places, banks --------------------------------------------------------------------------------

CREATE TABLE [OA_Country] (
  [OA_CountryID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100)
);

CREATE TABLE [OA_City] (
  [OA_CityID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar(100),
  [OA_CountryID] int
);

CREATE TABLE [OA_Banks] (
  [OA_BanksID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Code] nvarchar(50),
  [Name] nvarchar(255)
);

CREATE TABLE [OA_OwnerBankAccounts] (
  [OA_OwnerBankAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [SequenceNumber] int,
  [Account] nvarchar(50),
  [OA_BanksID] int,
  [OA_AccountsID] int,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_OwnerPhones] (
  [OA_OwnerPhonesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [SequenceNumber] int,
  [Phone] nvarchar(50),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_OwnerAddresses] (
  [OA_OwnerAddressesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [SequenceNumber] int,
  [Address] nvarchar(255),
  [OA_CityID] int,
  [OA_CountryID] int,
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
  [OA_DebitorCreditorGroupID] int,
  [OA_SalePriceTypesID] int,
  [OA_CityID] int,
  [OA_CountryID] int,
  [BirthDay] datetime,
  [ClockNumber] nvarchar(50),
  [Address] nvarchar(255),
  [Zip] nvarchar(20),
  [SWIFT_Code] nvarchar(50),
  [FirstPerson] nvarchar(100),
  [SecondPerson] nvarchar(100),
  [TreasuryCode] nvarchar(50),
  [Comment] nvarchar(255),
  [VATType] int
);

CREATE TABLE [OA_DebitorCreditorBankAccounts] (
  [OA_DebitorCreditorBankAccountsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int,
  [SequenceNumber] int,
  [Account] nvarchar(50),
  [OA_BanksID] int,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_DebitorCreditorAddresses] (
  [OA_DebitorCreditorAddressesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int,
  [SequenceNumber] int,
  [Address] nvarchar(255),
  [OA_CityID] int,
  [OA_CountryID] int,
  [Zip] nvarchar(20),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_DebitorCreditorPhones] (
  [OA_DebitorCreditorPhonesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int,
  [SequenceNumber] int,
  [Phone] nvarchar(50),
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_LegalIdentifiers] (
  [OA_LegalIdentifiersID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_DebitorCreditorID] int,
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
  [OA_AccountsID] int,
  [OA_ItemGroupID] int,
  [OA_ManufacturersID] int,
  [OA_CurrenciesID] int,
  [OA_StockUnitsID] int,
  [OA_StockUnitsID_SaleUnit] int,
  [OA_StockUnitsID_ExciseUnit] int,
  [InventoryNumber] nvarchar(50),
  [ManufacturerNumber] nvarchar(50),
  [Comment] nvarchar(255),
  [SalePrice] float,
  [ExciseRate] float,
  [ItemType] int DEFAULT 0,
  [WrittenOff] bit DEFAULT 0,
  [VATType] int,
  [CloseDate] datetime,
  [DateOfExpiration] datetime
);

CREATE TABLE [OA_ItemStockUnits] (
  [OA_ItemStockUnitsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int,
  [SequenceNumber] int,
  [RelatedOA_StockUnitsID] int,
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
  [OA_DebitorCreditorID] int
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
  [OA_CurrenciesID] int,
  [OA_TransactionTypesID] int,
  [OA_UsersID] int,
  [OA_DepartmentsID] int,
  [CreateDate] datetime,
  [LastUpdateDate] datetime,
  [DocumentDate] datetime,
  [DueDate] datetime,
  [NumericDocumentNumber] int,
  [DocumentComment] nvarchar(255),
  [SellerID] int,
  [SupplierID] int,
  [SupplierAddress] nvarchar(255),
  [SupplierAddressID] int,
  [Receiver] nvarchar(255),
  [ReceiverAddress] nvarchar(255),
  [ReceiverAddressID] int,
  [OA_CostCentreID] int,
  [Rate] float,
  [IsRateFixed] bit,
  [VAT] float,
  [Excise] float,
  [RedistributableInvoiceExpense] float,
  [OA_ParentAccountForSellerID] int,
  [OA_PayedVATAccountID] int,
  [OA_PayedExciseAccountID] int,
  [OA_IncomeAccountForFreeSupplyID] int,
  [DebitorCreditorVATType] int,
  [OwnerVATType] int,
  [RS_Waybill_ID] int,
  [RS_Waybill_Number] nvarchar(50),
  [RS_VAT_ID] int,
  [RS_VAT_Number] nvarchar(50),
  [RS_TaxDocument_ID] int,
  [RS_TaxDocument_Number] nvarchar(50),
  [Supplier] nvarchar(255),
  [SupplierCode] nvarchar(50),
  [SupplierBankID] int,
  [SupplierBankCode] nvarchar(50),
  [SupplierBankName] nvarchar(255),
  [SupplierBankAccount] nvarchar(50),
  [BuyerID] int,
  [ReceiverID] int,
  [ReceiverCode] nvarchar(50),
  [ReceiverName] nvarchar(255),
  [ReceiverBankID] int,
  [ReceiverBankCode] nvarchar(50),
  [ReceiverBankName] nvarchar(255),
  [ReceiverBankAccount] nvarchar(50),
  [OA_SalePriceTypesID] int,
  [OA_ItemsID] int,
  [OA_StockUnitsID] int,
  [Quantity] float,
  [OA_ManufacturingExecutionOrderID] int
);

-- Amounts, equivalents, quantities and stock are signed: debit positive, credit negative, and
-- the other way round when IsReverseEntry is set (Transaction.SetEntryOneRow).
CREATE TABLE [OA_Entries] (
  [OA_EntriesID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_TransactionsID] int,
  [SequenceNumber] int,
  [MainEntry] bit,
  [MainEntryID] int,
  [OA_AccountsID] int,
  [OA_CurrenciesID] int,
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
  [Memorial] bit,
  [Comment] nvarchar(255),
  [OA_CostCentreID] int,
  [OA_CostUnitID] int,
  [OA_CashflowCategoriesID] int,
  [RelatedOA_EntriesID] int,
  [RelatedOA_TransactionsID] int,
  [RelatedSequenceNumber] int,
  [AmountCalculationType] int,
  [ActionInCaseDisbalance] int,
  [OA_SalaryResultsID] int,
  [InternalTurnOver] bit,
  [TransferWithinCostCentreGroup] bit,
  [FieldBoolean] bit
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
  [OA_TransactionsIDLink] int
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
  [OA_TransactionsID] int,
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
  [ItemCode] nvarchar(50),
  [Item] nvarchar(255),
  [Unit] nvarchar(20),
  [RSItemVATType] int,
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
 'SELECT [BA].[OA_OwnerBankAccountsID],[BA].[SequenceNumber],[BA].[Account],[BA].[OA_BanksID],[B].[Code] AS [Bank code],[B].[Name] AS [Bank name],[BA].[OA_AccountsID],[BA].[Comment] FROM [OA_OwnerBankAccounts] AS [BA] LEFT JOIN [OA_Banks] AS [B] ON [B].[OA_BanksID]=[BA].[OA_BanksID]'),
('ViewOA_OwnerPhones','OA_OwnerPhones','Owner phones',
 'SELECT [P].[OA_OwnerPhonesID],[P].[SequenceNumber],[P].[Phone],[P].[Comment] FROM [OA_OwnerPhones] AS [P]'),
('ViewOA_OwnerAddresses','OA_OwnerAddresses','Owner addresses',
 'SELECT [AD].[OA_OwnerAddressesID],[AD].[SequenceNumber],[AD].[Address],[AD].[OA_CityID],[CI].[Name] AS [City],[AD].[OA_CountryID],[CO].[Name] AS [Country],[AD].[Zip],[AD].[Comment] FROM [OA_OwnerAddresses] AS [AD] LEFT JOIN [OA_City] AS [CI] ON [CI].[OA_CityID]=[AD].[OA_CityID] LEFT JOIN [OA_Country] AS [CO] ON [CO].[OA_CountryID]=[AD].[OA_CountryID]'),
('ViewOA_Items','OA_Items','Items',
 'SELECT [I].[OA_ItemsID],[I].[Code],[I].[Name],[S].[Unit],[A].[Account] AS [Register parent account],[G].[Name] AS [Group],[I].[ItemType] AS [Item type],[I].[SalePrice] AS [Sale price],[C].[Currency],[I].[Comment] FROM [OA_Items] AS [I] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[I].[OA_AccountsID] LEFT JOIN [OA_ItemGroup] AS [G] ON [G].[OA_ItemGroupID]=[I].[OA_ItemGroupID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[I].[OA_CurrenciesID]'),
('ViewOA_ItemStockUnits','OA_ItemStockUnits','Item stock units',
 'SELECT [U].[OA_ItemStockUnitsID],[U].[OA_ItemsID],[U].[SequenceNumber],[U].[RelatedOA_StockUnitsID],[S].[Unit] AS [Related unit],[U].[RelatedUnitQuantity] AS [Related unit quantity],[U].[Measure],[U].[StockRegisterRate] AS [Stock register rate] FROM [OA_ItemStockUnits] AS [U] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[U].[RelatedOA_StockUnitsID]'),
-- AcceptOperation swaps the GUID below for the transaction type's own and may append
-- " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL", so the declaration ends in that WHERE.
('ViewOA_AcceptOperations','OA_Transactions','Accept operations',
 'SELECT [OA_Transactions].[OA_TransactionsID],[OA_Transactions].[DocumentDate] AS [Document date],[OA_Transactions].[NumericDocumentNumber] AS [Document number],[OA_Transactions].[DocumentalConfirm] AS [Documental confirm],[S].[Code] AS [Seller code],[S].[Name] AS [Seller],[SP].[Code] AS [Supplier code],[SP].[Name] AS [Supplier],[CC].[Name] AS [Cost centre],[C].[Currency],[A1].[Account] AS [Parent account for seller],[A2].[Account] AS [Payed VAT account],[A3].[Account] AS [Incomes account for free accept],[A4].[Account] AS [Payed excise account],[OA_Transactions].[Amount],[OA_Transactions].[VAT],[OA_Transactions].[Excise],[OA_Transactions].[DocumentComment] AS [Comment] FROM [OA_Transactions] LEFT JOIN [OA_TransactionTypes] ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID] LEFT JOIN [OA_DebitorCreditor] AS [S] ON [S].[OA_DebitorCreditorID]=[OA_Transactions].[SellerID] LEFT JOIN [OA_DebitorCreditor] AS [SP] ON [SP].[OA_DebitorCreditorID]=[OA_Transactions].[SupplierID] LEFT JOIN [OA_CostCentre] AS [CC] ON [CC].[OA_CostCentreID]=[OA_Transactions].[OA_CostCentreID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[OA_Transactions].[OA_CurrenciesID] LEFT JOIN [OA_Accounts] AS [A1] ON [A1].[OA_AccountsID]=[OA_Transactions].[OA_ParentAccountForSellerID] LEFT JOIN [OA_Accounts] AS [A2] ON [A2].[OA_AccountsID]=[OA_Transactions].[OA_PayedVATAccountID] LEFT JOIN [OA_Accounts] AS [A3] ON [A3].[OA_AccountsID]=[OA_Transactions].[OA_IncomeAccountForFreeSupplyID] LEFT JOIN [OA_Accounts] AS [A4] ON [A4].[OA_AccountsID]=[OA_Transactions].[OA_PayedExciseAccountID] WHERE [OA_TransactionTypes].[GUID]=''DBE6D069-453E-4DB5-A010-D528DD66227D'''),
('ViewOA_AcceptOperationItems','OA_ManagerialEntries','Accept operation items',
 'SELECT [M].[OA_ManagerialEntriesID],[M].[OA_TransactionsID],[M].[SequenceNumber],[M].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[M].[OA_StockUnitsID],[S].[Unit],[M].[Quantity],[M].[Price],[M].[Amount],[M].[VATRate],[M].[VAT],[M].[ExciseRate],[M].[Excise],[M].[OA_AccountsID],[A].[Account] AS [Register parent account],[M].[ItemType] AS [Item type],[M].[ItemVATType] AS [Item VAT type],[M].[IsInvoiceExpense] AS [Is invoice expense],[M].[FreeSupply] AS [Free accept],[I].[HasDoubleRegisterUnit] AS [Has a double registration unit],[SR].[Unit] AS [Register unit],[I].[OA_StockUnitsID] AS [OA_StockUnitsIDRegisterUnit],[M].[QuantityInRegisterUnit] AS [Quantity in register unit],[M].[OA_EntriesID],[M].[ItemCode] AS [Supplier item code],[M].[Item] AS [Supplier item name],[M].[Unit] AS [Supplier item unit],[M].[SupplierItemVATType] AS [Supplier item VAT type] FROM [OA_ManagerialEntries] AS [M] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[M].[OA_ItemsID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[M].[OA_StockUnitsID] LEFT JOIN [OA_StockUnits] AS [SR] ON [SR].[OA_StockUnitsID]=[I].[OA_StockUnitsID] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[M].[OA_AccountsID]'),
('ViewOA_InvoiceExpensesItems','OA_InvoiceExpensesItems','Invoice expenses items',
 'SELECT [X].[OA_InvoiceExpensesItemsID],[X].[OA_TransactionsID],[X].[Related_OA_TransactionsID],[X].[OA_EntriesID],[X].[OA_AccountsID],[A].[ParentID] AS [OA_ParentAccountsID],[A].[OA_ItemsID],[I].[Code],[I].[Name] AS [Item],[X].[OA_StockUnitsID],[X].[ManagerialEntrySequenceNumber],[X].[ExpenseAmount] AS [Expense amount],[X].[InvoiceNo] AS [Invoice number],[X].[InvoiceDate] AS [Invoice date],[X].[InvoiceQuantity] AS [Invoice quantity],[X].[InvoiceAmount] AS [Invoice amount],[X].[OA_InvoiceCurrenciesID],[C].[Currency] AS [Invoice currency],[X].[InvoiceEquivalent] AS [Invoice equivalent],[X].[InvoiceEquivalent2] AS [Invoice equivalent2],[X].[InvoiceStock] AS [Invoice stock],[X].[OA_InvoiceStockUnitsID],[S].[Unit] AS [Invoice unit] FROM [OA_InvoiceExpensesItems] AS [X] LEFT JOIN [OA_Accounts] AS [A] ON [A].[OA_AccountsID]=[X].[OA_AccountsID] LEFT JOIN [OA_Items] AS [I] ON [I].[OA_ItemsID]=[A].[OA_ItemsID] LEFT JOIN [OA_Currencies] AS [C] ON [C].[OA_CurrenciesID]=[X].[OA_InvoiceCurrenciesID] LEFT JOIN [OA_StockUnits] AS [S] ON [S].[OA_StockUnitsID]=[X].[OA_InvoiceStockUnitsID]');

-- Starting rows --------------------------------------------------------------------------------

-- ParentID 0 makes the department's users administrators (DataBase.SetProperties).
INSERT INTO [OA_Departments] ([OA_DepartmentsID],[ParentID],[Name],[Leaf],[Level]) VALUES (1,0,'Administrators',1,0);
-- No password: Password stays NULL, which CheckUserAndPassword reads as "".
INSERT INTO [OA_Users] ([OA_UsersID],[UserName],[Password],[OA_DepartmentsID],[Question],[Answer],[Disable]) VALUES (1,'sa',NULL,1,0,NULL,0);
-- Open operation period of the user, from 2000 to 2100 (Type F = fixed dates).
INSERT INTO [OA_OperPeriods] ([OA_UsersID],[OA_DepartmentsID],[Type],[DateFrom],[DateTo],[CanChangeOperationPeriod],[Comment]) VALUES (1,NULL,'F','2000-01-01 00:00:00','2100-01-01 00:00:00',1,'Open period');

INSERT INTO [OA_Currencies] ([OA_CurrenciesID],[Currency],[Name]) VALUES (1,'GEL','Georgian lari');
INSERT INTO [OA_Rates] ([OA_CurrenciesID],[Date],[Rate],[NumberOfUnits]) VALUES (1,'2000-01-01 00:00:00',1,1);
INSERT INTO [OA_CostCentre] ([OA_CostCentreID],[Name],[OA_CostCentreGroupID]) VALUES (1,'Main warehouse',NULL);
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



-- Accounts, transactions, accounting reports (B2, B3, B4) ---------------------------------------



-- Items and stock documents (B5, B6) ------------------------------------------------------------



-- Orders and manufacturing (B7, B8) -------------------------------------------------------------
-- Orders (from buyers, to suppliers, proforma invoices) are OA_Transactions rows of their own
-- transaction types with item rows in OA_ManagerialEntries; a manufacturing execution is an
-- OA_Transactions row (product, quantity, execution order) with its materials there too.

CREATE TABLE [OA_ManufacturingExecutionOrder] (
  [OA_ManufacturingExecutionOrderID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Date] datetime,
  [NumericDocumentNumber] int,
  [OA_AccountsID] int,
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
  [OA_ItemsID] int,
  [OA_StockUnitsID] int,
  [Quantity] float,
  [Comment] nvarchar(255)
);

CREATE TABLE [OA_ManufacturingDesignBOM] (
  [OA_ManufacturingDesignBOMID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ManufacturingDesignID] int,
  [SequenceNumber] int,
  [OA_ItemsID] int,
  [OA_StockUnitsID] int,
  [Quantity] float,
  [OA_CostDriverID] int
);

-- FieldDouble: ManufacturingExecution.CreateTransaction reads it as the driver's working columns.
CREATE TABLE [OA_CostDriver] (
  [OA_CostDriverID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_ItemsID] int,
  [Description] nvarchar(255),
  [FieldDouble] float
);

CREATE TABLE [OA_CostDriverProducts] (
  [OA_CostDriverProductsID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [OA_CostDriverID] int,
  [SequenceNumber] int,
  [OA_ItemsID] int,
  [OA_StockUnitsID] int,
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



-- Staff and payroll, fixed assets, cost accounting (B12, B13, B14) ------------------------------

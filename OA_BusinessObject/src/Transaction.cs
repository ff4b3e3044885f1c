/*
 * Loads transactions, either as a filtered list or as one record with its entries, from SQL Server
 * or SQL Server Compact, and writes edited header values back into the loaded row. The list path
 * runs GetDataTable, then ListFillData, which sets up read slots, then ListRefresh, which builds
 * the WHERE clause and reads. The single-record path runs Get, AddNew or Duplicate, which set
 * ActiveDatabase and _ID and then call GetProperties. GetProperties resets the fields, reads ten
 * slots into WorkingDataTable and hooks the entry events. SetProperties later copies the private
 * fields into row 0 of DataTable_. ActiveDatabase must be assigned before any query runs.
 */
#region using

using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GalmeBex;
using static GalmeBex.DORVOTRO_Tools;

#endregion

/*
 * Start date of the period of last entry must be greater or equal than transaction date !!!
 * Линка ЕМ-а, трябва да е в същият диапазон от дати в които се намира ДЦ-то на осчетоводяването !!!
*/
namespace OA_BusinessObject
{
  [ComVisible(true)]
  public partial class Transaction
  {
    #region Private fields

    /// <summary>
    /// Connection wrapper assigned by each public entry point; every later query takes its
    /// connections, open transactions and timeout from here.
    /// </summary>
    private DataBase ActiveDatabase;
    /// <summary>
    /// Mode chosen by GetProperties, or switched to add-new by Duplicate; it decides which read
    /// slots return rows and which header columns SetProperties writes.
    /// </summary>
    public ActionTypeENUM UpdateAction;
    /// <summary>
    /// Rebuilt only when ListRefresh is asked for related info; it holds copies of the list view
    /// table and of the related entries table.
    /// </summary>
    public DataSet ListDataSet;
    private string _TransactionType;
    private string _TransactionTypeGUID;
    private int _OA_TransactionTypesID;
    private bool _ContainsManagerialInformation;
    private int _ID;
    private DateTime _TransactionDate;
    /// <summary>
    /// The Previous* values are snapshots taken at load time; SetProperties checks
    /// PreviousTransactionDocumentalConfirm to decide whether only the confirmation flag may be
    /// written.
    /// </summary>
    public DateTime PreviousTransactionDate;
    private bool _TransactionDelay;
    public bool PreviousTransactionDelay;
    private bool _TransactionDocumentalConfirm;
    public bool PreviousTransactionDocumentalConfirm;
    private string _TransactionComment;
    private string _TransactionDocumentNumber;
    /// <summary>
    /// Amount and OA_CurrenciesID reach the header row only when AutoFillAmountAndOA_CurrenciesID
    /// is false; otherwise SetProperties takes them from the first entry.
    /// </summary>
    public double Amount;
    public int OA_CurrenciesID;
    public bool AutoFillAmountAndOA_CurrenciesID;
    public bool EnableChangeEquivalents;
    /// <summary>
    /// True when the loaded transaction had at least one row in the editable OA_Entries table.
    /// </summary>
    private bool _PreviouseTransactionHasEntries;
    private int _EntryIndex;
    /// <summary>
    /// List read settings and result tables, sized 1 or 2 by ListFillData; they are kept apart from
    /// MySaveDataToDatabase, so a list read leaves a loaded record untouched.
    /// </summary>
    private SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
    private DataTable[] WorkingDataTableForList;
    private SqlDataAdapter DBSqlDataAdapter;
    private SqlCeDataAdapter DBCeSqlCeDataAdapter;
    /// <summary>
    /// Ten-slot read setup used by GetProperties, created on the first load and reused afterwards;
    /// each slot index is mapped to a named table after the read, so the order of the slots
    /// matters.
    /// </summary>
    private SaveDataToDatabasestruct[] MySaveDataToDatabase;
    private DataTable[] WorkingDataTable;
    private bool IsExternalDBTransaction;
    /// <summary>
    /// Set to true while GetProperties seeds the default first entry; AnalizeEntriesColumnUpdates
    /// exposes its negation.
    /// </summary>
    private bool SecondSetValue;
    private bool ExistsRateFixInNonMaimEntry;
    private bool isDiffCurrency;
    private int MainDebitMustBeExists;
    private int SaveOA_CurrenciesID;
    private double DebitAmount;
    private double CreditAmount;
    private double DebitEquivalente;
    private double CreditEquivalente;
    private double DebitEquivalente2;
    private double CreditEquivalente2;
    private double MainDebitEquivalente;
    private double MainCreditEquivalente;
    private double MainDebitEquivalente2;
    private double MainCreditEquivalente2;
    private int ForUpdateEntriesMainEntryID;
    private int ForUpdateEntriesOA_AccountsID;
    /// <summary>
    /// Top-N limit stored by ListFillData and read again by ListRefresh when it requests the view's
    /// SELECT text.
    /// </summary>
    private int SELECT_TOP_RecordsCount;
    private int OA_CostCentreGroupIDInMain;
    private int OA_CostCentreIDInMain;
    private bool IsTransferWithinCostCentreGroup;
    private bool IsInternalTurnOver;
    private bool CheckStockAfterTransaction;
    public bool ForceCheckStockBalance;

    #endregion

    #region AfterTransactionComplete event

    public event AfterTransactionCompleteEventHandler AfterTransactionComplete;

    /// <summary>
    /// Raises AfterTransactionComplete and does nothing when no handler is attached.
    /// </summary>
    protected virtual void OnAfterTransactionComplete(AfterTransactionCompleteEventArgs e)
    {
      if (AfterTransactionComplete != null)
      {
        AfterTransactionComplete(this, e);
      }
    }

    #endregion

    #region Public properties
    /// <summary>
    /// Inverted view of SecondSetValue: the getter returns true when SecondSetValue is false, and
    /// the setter stores the negation of the value it receives.
    /// </summary>
    public bool AnalizeEntriesColumnUpdates
    {
      get
      {
        return !(SecondSetValue);
      }
      set
      {
        SecondSetValue = !(value);
      }
    }
    #endregion

    #region Public methods (GetDataTable, Get, AddNew)

    /// <summary>
    /// GetDataTable
    /// </summary>
    /// <returns></returns>
    public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool ReadStartBalanceRecord = false)
    {
      // Fills a new table through ListFillData without related info; the success flag is dropped,
      // so a read failure shows up only in ActiveDatabase's error list and as an empty table.
      DataTable DataTable_ = new DataTable();
      ListFillData(pActiveDataBase, ref DataTable_, pDPCC.Structure, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false, ReadStartBalanceRecord);
      return DataTable_;
    }
    /// <summary>
    /// ListFillData
    /// </summary>
    /// <param name="ListDataTable"></param> 
    /// <param name="pSELECT_TOP_RecordsCount"></param>
    /// <param name="Filter_String"></param>
    /// <param name="SORT_String"></param>
    public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int pSELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false, bool ReadStartBalanceRecord = false)
    {
      // Kept in fields because ListRefresh reads them, and ListRefresh can also be called directly
      // later for a refresh.
      ActiveDatabase = pActiveDataBase;
      SELECT_TOP_RecordsCount = pSELECT_TOP_RecordsCount;

      // Slot 1 is reserved for the related entries and exists only when they are requested.
      if (GetRelatedTableInfo)
      {
        MySaveDataToDatabaseForList = new SaveDataToDatabasestruct[2];
        WorkingDataTableForList = new DataTable[2];
      }
      else
      {
        MySaveDataToDatabaseForList = new SaveDataToDatabasestruct[1];
        WorkingDataTableForList = new DataTable[1];
      }

      // Slot 0 reads the class's view; ListRefresh recomputes the ORDER BY and WHERE set here
      // before it reads.
      MySaveDataToDatabaseForList[0].TableName = ViewName;
      MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
      MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
      MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
      MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

      if (GetRelatedTableInfo)
      {
        // The related entries are read-only; ListRefresh fills in their WHERE and ORDER BY.
        MySaveDataToDatabaseForList[1].TableName = "ViewOA_TransactionEntries";
        MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
        MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
      }

      return ListRefresh(ref ListDataTable, Filter_String, SORT_String, pDPCCstruct, GetRelatedTableInfo, ReadStartBalanceRecord);
    }
    /// <summary>
    /// ListReFresh
    /// </summary>
    /// <returns></returns>
    public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, DPCCstruct pDPCCstruct, bool GetRelatedTableInfo = false, bool ReadStartBalanceRecord = false)
    {
      // With no sort given, rows are ordered by date and then by ID, so transactions on the same
      // date keep a stable order.
      if (SORT_String.Trim() == "")
      {
        MySaveDataToDatabaseForList[0].ORDERBY_String = "[Transaction date],[OA_TransactionsID]";
      }
      else
      {
        MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
      }

      // The SELECT text comes from the stored view description, already limited by
      // SELECT_TOP_RecordsCount.
      MySaveDataToDatabaseForList[0].SQL_SELECT_String = MyDORVOTRO_Tools.GetViewDescription(ViewName, SELECT_TOP_RecordsCount, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout);
      // The period in pDPCCstruct is combined with the caller's filter; the steps below then
      // either replace this condition or extend it.
      MySaveDataToDatabaseForList[0].WHERE_String = ConstrucesEntriesSELECT(pDPCCstruct, Filter_String, ReadStartBalanceRecord);

      // A "1=2" condition returns no rows but keeps the table's columns, so the caller gets an
      // empty list instead of a failed read.
      if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
      {
        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
      }
      else
      {
        Tools MyTools = new Tools();

        // When the period starts before the configured start date, error 51123 is logged with both
        // dates and the list is emptied the same way.
        if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
        {
          ActiveDatabase.ErrorAdd(51123, "",
                                        "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>" + "\n" +
                                        "<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>",
                                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name, MethodBase.GetCurrentMethod().Name,
                                        "DORVOTRO_Accounting", 0);
          MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
        }
        else
        {
          // Unless start-balance records are wanted, a condition excluding them is appended;
          // GetViewPermission then combines the condition with the user's view permission.
          if (!ReadStartBalanceRecord)
          {
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, MySaveDataToDatabaseForList[0].WHERE_String + " AND" + " [" + ViewName + "].[Is start balance]=0");
          }
          else
          {
            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, MySaveDataToDatabaseForList[0].WHERE_String);
          }
        }
      }

      // The related entries are limited to transactions that match the same filter inside the
      // period; the start date is inclusive and the end date exclusive, so a transaction dated
      // exactly at DiapazonEndDate is left out.
      if (GetRelatedTableInfo)
      {
        string VieName_ = "";

        // On Compact edition the view's declaration text is read from OA_Views and placed inline
        // as a derived table aliased with the view name, so the subquery selects from that text
        // instead of from a named view.
        if (ActiveDatabase.isDBCompactEdition)
        {
          string ViewDeclaration_ = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
          VieName_ = " (" + ViewDeclaration_ + ")" + " AS " + ViewName;
        }
        else
        {
          VieName_ = ViewName;
        }

        // The ternary chooses " WHERE" when Filter_String is blank and " AND" otherwise, so the
        // date range either opens the clause or extends the filter that GlueWHERE adds.
        MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName +
                                                                        " IN (" +
                                                                         "SELECT " + IDFieldName +
                                                                          " FROM " +
                                                                           VieName_ +
                                                                           " " +
                                                                           MyDORVOTRO_Tools.GlueWHERE(Filter_String) +
                                                                           (Filter_String.Trim() == "" ? " WHERE" : " AND") +
                                                                           " [ViewOA_Transactions].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                                                                           " AND "+
                                                                           "[ViewOA_Transactions].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
                                                                        ")";

        // Ordering by transaction ID and then by sequence number keeps each transaction's entries
        // together and in order.
        MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName + ",[Sequence number]");
      }

      // Action code -1 is passed for this read-only list read, unlike GetProperties, which passes
      // the update action.
      if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
      {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name, MethodBase.GetCurrentMethod().Name,
                                "DORVOTRO_Accounting", 0);

        // On failure the read is repeated with a condition that returns no rows, so the caller
        // still receives a table with the right columns while the method returns false.
        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";  //  Брой записи - "0"; - за да не засича промени при затваряне на формата !!!

        MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

        try
        {
          ListDataTable = WorkingDataTableForList[0];
        }
        catch
        { }

        return false;
      }

      // On success the caller's reference is replaced by the table just read, not filled in place.
      ListDataTable = WorkingDataTableForList[0];

      if (GetRelatedTableInfo)
      {
        // ListDataSet is rebuilt only when related info was read, because slot 1 exists only in
        // that case.
        fillAdditionalFields(ref ListDataTable);
      }

      return true;
    }

    private void fillAdditionalFields(ref DataTable ListDataTable)
    {
      // Copies are stored, so later reads into WorkingDataTableForList do not change ListDataSet.
      ListDataSet = new DataSet();
      ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());   //  ViewData
      ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());   //  RelatedData
    }

    /// <summary>
    /// Refreshes the single row whose key equals ID_Values, with the class's IDFieldName as the key
    /// column; the ActiveDatabase parameter shadows the field of the same name and supplies the
    /// connections.
    /// </summary>
    public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
    {
      MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable,
                                               ViewName,
                                               IDFieldName,
                                               ID_Values,
                                               ActiveDatabase.DBCeConnection,
                                               ActiveDatabase.DBConnection,
                                               ActiveDatabase.oCeTrans,
                                               ActiveDatabase.oTrans,
                                               ActiveDatabase.CommandTimeout);
    }

    /// <summary>
    /// Get
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public bool Get(int pID, DataBase pActiveDataBase)
    {
      // Loads an existing transaction in update mode together with its links.
      _ID = pID;
      ActiveDatabase = pActiveDataBase;
      return GetProperties(ActionTypeENUM.ActionType_Update, true);
    }
    /// <summary>
    /// GetProperties
    /// </summary>
    /// <param name="pUpdateAction"></param>
    /// <param name="GetValueByID"></param>
    /// <param name="CreateFirstEntry"></param>
    /// <returns></returns>
    private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID, bool CreateFirstEntry = true, bool GetTransactionLinks = true)
    {
      // Links are loaded first, and a failure here returns before any field is reset; with
      // GetTransactionLinks false, 0 is passed instead of _ID, which is the case for Duplicate.
      if (!TransactionLinks.GetByID((GetTransactionLinks ? _ID : 0), ActiveDatabase))
      {
        return false;
      }

      UpdateAction = pUpdateAction;
      // Resets the header fields so nothing is carried over from an earlier load; for add-new
      // these defaults are the starting values.
      ClearPublicVariables();

      if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
      {
        return false;
      }

      if (MySaveDataToDatabase == null)
      {
        MySaveDataToDatabase = new SaveDataToDatabasestruct[10];
        WorkingDataTable = new DataTable[10];
      }

      MySaveDataToDatabase[0].TableName = TableName;

      // In delete mode slot 0 gets no explicit column list; otherwise the fifteen header columns
      // used below are named.
      if (pUpdateAction == ActionTypeENUM.ActionType_Delete)
      {
        MySaveDataToDatabase[0].SQL_SELECT_String = "";
      }
      else
      {
        MySaveDataToDatabase[0].SQL_SELECT_String = "SELECT OA_TransactionsID,Comment,DocumentalConfirm,Delay,DocumentNumber,TransactionDate,CreateDate,LastUpdateDate,OA_UsersID,OA_TransactionTypesID,OA_DepartmentsID,IsStartBalance,Amount,OA_CurrenciesID,HasEntries FROM OA_Transactions ";
      }

      MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
      // Every per-transaction slot filters on IDFieldName = _ID; for add-new _ID is 0.
      MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
      MySaveDataToDatabase[0].ViewForPermission = ViewName;

      // Placeholder query that returns no rows and keeps the slot positions aligned with the table
      // mapping below.
      MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT 1 WHERE 1=2";
      // Slot 2 is the editable entry table, ordered by SequenceNumber; slot 3 reads the same
      // entries through the view as a read-only table, which becomes EntriesListView.
      MySaveDataToDatabase[2].TableName = "OA_Entries";
      MySaveDataToDatabase[2].ID_FieldName = "OA_EntriesID";
      MySaveDataToDatabase[2].ORDERBY_String = "SequenceNumber";
      MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
      MySaveDataToDatabase[2].ViewForPermission = "ViewOA_TransactionEntries";

      MySaveDataToDatabase[3].TableName = "ViewOA_TransactionEntries";
      MySaveDataToDatabase[3].ID_FieldName = "OA_EntriesID";
      MySaveDataToDatabase[3].ORDERBY_String = "[Sequence number]";
      MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
      MySaveDataToDatabase[3].TableIsNotForUpdate = true;

      // Slot 4 holds the field definitions of the entries view; slot 5 has no filter, and its row
      // 0 supplies the defaults for the first entry.
      MySaveDataToDatabase[4].TableName = "OA_ViewFields";
      MySaveDataToDatabase[4].ID_FieldName = "OA_ViewFieldsID";
      MySaveDataToDatabase[4].WHERE_String = "OA_ViewsID in (SELECT OA_ViewsID FROM OA_Views WHERE ViewName ='ViewOA_TransactionEntries')";
      MySaveDataToDatabase[4].TableIsNotForUpdate = true;

      MySaveDataToDatabase[5].TableName = "ViewOA_ParametersBrief";
      MySaveDataToDatabase[5].ID_FieldName = "OA_ParametersID";
      MySaveDataToDatabase[5].TableIsNotForUpdate = true;

      MySaveDataToDatabase[6].TableName = "OA_FIFOLIFO";
      MySaveDataToDatabase[6].ID_FieldName = "OA_FIFOLIFOID";
      MySaveDataToDatabase[6].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

      // Not used
      MySaveDataToDatabase[7].SQL_SELECT_String = "SELECT 1 WHERE 1=2";

      // Managerial entries and invoice expense items get their rows only for delete; otherwise
      // "WHERE 1=2" gives empty, updatable tables.
      MySaveDataToDatabase[8].TableName = "OA_ManagerialEntries";
      MySaveDataToDatabase[8].ID_FieldName = "OA_ManagerialEntriesID";

      if (pUpdateAction == ActionTypeENUM.ActionType_Delete)
      {
        MySaveDataToDatabase[8].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
      }
      else
      {
        MySaveDataToDatabase[8].WHERE_String = "WHERE 1=2";
        MySaveDataToDatabase[8].TableIsNotForUpdate = false;
      }

      MySaveDataToDatabase[9].TableName = "OA_InvoiceExpensesItems";
      MySaveDataToDatabase[9].ID_FieldName = "OA_InvoiceExpensesItemsID";

      if (pUpdateAction == ActionTypeENUM.ActionType_Delete)
      {
        MySaveDataToDatabase[9].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
      }
      else
      {
        MySaveDataToDatabase[9].WHERE_String = "WHERE 1=2";
        MySaveDataToDatabase[9].TableIsNotForUpdate = false;
      }

      // For an enum, GetHashCode returns the underlying integer, so the action's numeric code is
      // what gets passed to the reader.
      if (!MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
      {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name, MethodBase.GetCurrentMethod().Name,
                                "DORVOTRO_Accounting", 0);
        return false;
      }

      // Maps slots to named tables; these indices must match the slot setup above.
      DataTable_ = WorkingDataTable[0];
      EntriesDataTable = WorkingDataTable[2];
      EntriesListView = WorkingDataTable[3];
      EntriesFieldsDataTable = WorkingDataTable[4];
      ParametersView = WorkingDataTable[5];
      FIFOLIFODataTable = WorkingDataTable[6];

      // REgister events
      EntriesListView.ColumnChanging += OnColumnChanging;
      // From here on, edits, new rows and deletions in EntriesListView pass through this class's
      // handlers; the first-entry seeding below runs after they are attached.
      EntriesListView.TableNewRow += OnTableNewRow;
      EntriesListView.RowDeleted += OnRowDeleting;

      if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
      {
        // Any mode other than add-new needs the header row, so a missing ID returns false.
        if (DataTable_.Rows.Count == 0)
        {
          return false;
        }

        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

        // A null date leaves the value that ClearPublicVariables set, which is the current server
        // or local time.
        if (!Convert.IsDBNull(DataTable_.Rows[0]["TransactionDate"]))
        {
          _TransactionDate = DateTime.Parse(DataTable_.Rows[0]["TransactionDate"].ToString());
        }

        // Previous* snapshots are taken right after each value is read, so they match the stored
        // values.
        PreviousTransactionDate = _TransactionDate;
        _TransactionDelay = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["Delay"].ToString().Trim());
        PreviousTransactionDelay = _TransactionDelay;
        _TransactionDocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["DocumentalConfirm"].ToString().Trim());
        PreviousTransactionDocumentalConfirm = _TransactionDocumentalConfirm;
        _TransactionComment = DataTable_.Rows[0]["Comment"].ToString().Trim();
        _TransactionDocumentNumber = DataTable_.Rows[0]["DocumentNumber"].ToString().Trim();
        Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString(), 8);
        OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString());
        _OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString());
        // Derived from the rows read into the editable entry table, not from the HasEntries
        // column.
        _PreviouseTransactionHasEntries = (EntriesDataTable.Rows.Count == 0 ? false : true);

        _TransactionType = "";
        _TransactionTypeGUID = "";
        _ContainsManagerialInformation = false;

        // Type name, GUID and managerial flag are looked up only for a positive type ID; they stay
        // empty or false when the ID is 0 or the lookup fails.
        if (_OA_TransactionTypesID > 0)
        {
          DataTable TransactionTypesLink_ = new DataTable();

          if (MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT Name,GUID,ContainsManagerialInformation FROM OA_TransactionTypes WHERE OA_TransactionTypesID=" + _OA_TransactionTypesID, TransactionTypesLink_, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
          {
            _TransactionType = TransactionTypesLink_.Rows[0]["Name"].ToString();
            _TransactionTypeGUID = TransactionTypesLink_.Rows[0]["GUID"].ToString();
            _ContainsManagerialInformation = MyDORVOTRO_Tools.GetBooleanValue(TransactionTypesLink_.Rows[0]["ContainsManagerialInformation"].ToString());
          }
        }
      }

      // The currency list is filled for _TransactionDate, so this call has to come after the date
      // is loaded.
      FillCurrencyList();

      if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
      {
        if (CreateFirstEntry)
        {
          // SecondSetValue stays true while the default row is filled and is set back to false at
          // the end.
          SecondSetValue = true;
          EntriesListView.Rows.Add();   //  Първи запис по подразбиране!
          // Cost centre, cost unit and currency defaults come from the first parameters row, with
          // rate 1, main entry flag 1 and sequence number 1.
          EntriesListView.Rows[0]["Cost centre"] = ParametersView.Rows[0]["Cost centre name"];
          EntriesListView.Rows[0]["OA_CostCentreID"] = ParametersView.Rows[0]["OA_CostCentreID"];
          EntriesListView.Rows[0]["Cost unit"] = ParametersView.Rows[0]["Cost unit name"];
          EntriesListView.Rows[0]["OA_CostUnitID"] = ParametersView.Rows[0]["OA_CostUnitID"];
          EntriesListView.Rows[0]["Currency"] = ParametersView.Rows[0]["Register currency"];
          EntriesListView.Rows[0]["OA_CurrenciesID"] = ParametersView.Rows[0]["RegisterCurrenciesID"];
          EntriesListView.Rows[0]["Rate"] = 1;
          EntriesListView.Rows[0]["Main entry"] = 1;
          EntriesListView.Rows[0]["Sequence number"] = 1;
          EntriesListView.Rows[0]["Action in case disbalance"] = 0;   //  0 - Debit; 1 - Credit

          if (!Convert.IsDBNull(ParametersView.Rows[0]["OA_CostCentreGroupID"]))
          {
            EntriesListView.Rows[0]["OA_CostCentreGroupID"] = ParametersView.Rows[0]["OA_CostCentreGroupID"];
          }

          // The register currency is applied through SetOA_CurrenciesID, which works on the new
          // row.
          SetOA_CurrenciesID(ParametersView.Rows[0]["RegisterCurrenciesID"].ToString(), EntriesListView.Rows[0]);  //  Автоматично връща новата стойност за курса!
          ClearStockFields(EntriesListView.Rows[0]);
          SecondSetValue = false;
        }
      }

      return true;
    }

    private void FillCurrencyList()
    {
      // Only Date is set on the struct; its other members keep their default values.
      GalmeBex.DPCCstruct pDPCCstruct = default(GalmeBex.DPCCstruct);
      pDPCCstruct.Date = _TransactionDate;

      MyCurrency.ListFillData(ActiveDatabase, ref CurrencyList,
                                                     pDPCCstruct,  //  Date,Period,CostCenterID, CostUnitID
                                                     0, "", "");   //  Дата на фиксиране !!!
    }

    /// <summary>
    /// Writes each row's currency ID back to itself, which raises ColumnChanging so
    /// OnColumnChanging can run; rows whose ID is not positive are skipped, and AcceptChanges then
    /// marks every row unchanged.
    /// </summary>
    public void RecalculateEquivalents()
    {
      for (int i = 0; i < EntriesListView.Rows.Count; i++)
      {
        if (MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[i]["OA_CurrenciesID"].ToString()) > 0)
        {
          EntriesListView.Rows[i]["OA_CurrenciesID"] = EntriesListView.Rows[i]["OA_CurrenciesID"];
        }
      }

      EntriesListView.AcceptChanges();
    }

    /// <summary>
    /// For item rows, writes the credit quantity back to itself when it is positive and the
    /// calculation type is 0, otherwise the debit quantity when it is positive and the type is 1;
    /// for example, type 1 with credit 5 and debit 0 touches nothing.
    /// </summary>
    public void RecalculateItemWriteOff()
    {
      for (int i = 0; i < EntriesListView.Rows.Count; i++)
      {
        if (MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[i]["OA_ItemsID"].ToString()) > 0)
        {
          if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[i]["Credit quantity"].ToString(), 8) > 0 && MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[i]["Amount calculation type"].ToString()) == 0)
          {
            EntriesListView.Rows[i]["Credit quantity"] = EntriesListView.Rows[i]["Credit quantity"];
          }
          else if (MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[i]["Debit quantity"].ToString(), 8) > 0 && MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[i]["Amount calculation type"].ToString()) == 1)
          {
            EntriesListView.Rows[i]["Debit quantity"] = EntriesListView.Rows[i]["Debit quantity"];
          }
        }
      }

      // Accepting changes keeps these rewrites from counting as pending edits.
      EntriesListView.AcceptChanges();
    }

    /// <summary>
    /// AddNew
    /// </summary>
    /// <returns></returns>
    public bool AddNew(DataBase pActiveDataBase, bool CreateFirstEntry = true)
    {
      // ID 0 and add-new mode produce empty header and entry tables; CreateFirstEntry decides
      // whether a default entry is added.
      ActiveDatabase = pActiveDataBase;
      _ID = 0;
      return GetProperties(ActionTypeENUM.ActionType_Addnew, true, CreateFirstEntry);
    }
    /// <summary>
    /// Duplicate
    /// </summary>
    /// <returns></returns>
    public bool Duplicate(DataBase pActiveDataBase, int pID, bool SetNullValues = true)
    {
      // Loads the source in update mode without its links and then turns the loaded copy into a
      // new record.
      ActiveDatabase = pActiveDataBase;
      _ID = pID;

      if (!GetProperties(ActionTypeENUM.ActionType_Update, true, true, false))
      {
        return false;
      }

      // ID, type and confirmation are cleared, while comment, document number, delay, amount and
      // entries are kept.
      _ID = 0;
      _OA_TransactionTypesID = 0;    //  Новият нов запис няма да бъде от същият тип!
      _TransactionType = "";
      _TransactionTypeGUID = "";
      _TransactionDocumentalConfirm = false;
      UpdateAction = ActionTypeENUM.ActionType_Addnew;

      // With SetNullValues the date is reset to server time, falling back to local time on any
      // exception, and all quantities and amounts become 0; without it the source date and figures
      // stay.
      if (SetNullValues)    //  Да занулим ли всички коректни числа в записите!
      {
        if (ActiveDatabase.isDBCompactEdition)
        {
          _TransactionDate = DateTime.Now;
        }
        else
        {
          try
          {
            _TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
          }
          catch
          {
            _TransactionDate = DateTime.Now;
          }
        }

        foreach (DataRow Row in EntriesListView.Rows)
        {
          Row["Debit quantity"] = 0;
          Row["Credit quantity"] = 0;
          Row["Debit amount"] = 0;
          Row["Credit amount"] = 0;
        }

        // The zeroed values are accepted so they do not show as pending edits.
        EntriesListView.AcceptChanges();
      }

      return true;
    }
    #endregion

    #region Private methods (ClearPublicVariables, SetProperties)

    /// <summary>
    /// ClearPublicVariables
    /// </summary>
    private void ClearPublicVariables()
    {
      // Compact edition uses the local clock; SQL Server asks for GETDATE and falls back to local
      // time on any exception.
      if (ActiveDatabase.isDBCompactEdition)
      {
        _TransactionDate = DateTime.Now;
      }
      else
      {
        try
        {
          _TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
        }
        catch
        {
          _TransactionDate = DateTime.Now;
        }
      }

      PreviousTransactionDate = _TransactionDate;
      _TransactionDelay = false;
      PreviousTransactionDelay = false;
      _TransactionDocumentalConfirm = false;
      _TransactionComment = "";
      _TransactionDocumentNumber = "";
      _ContainsManagerialInformation = false;
      Amount = 0;
      OA_CurrenciesID = 0;
      // Auto-fill is turned back on at every load, so a manual Amount must be set again after each
      // Get or AddNew.
      AutoFillAmountAndOA_CurrenciesID = true;
      _PreviouseTransactionHasEntries = false;
    }
    /// <summary>
    /// SetProperties
    /// </summary>
    private void SetProperties()
    {
      // For an existing, already confirmed transaction only the confirmation flag is written, and
      // Fill_EntriesDataTable is not called.
      if (UpdateAction != ActionTypeENUM.ActionType_Addnew && PreviousTransactionDocumentalConfirm)
      {
        DataTable_.Rows[0]["DocumentalConfirm"] = _TransactionDocumentalConfirm;   //  Само това е възможно да се извърши след прикачване на документа !!!
      }
      else
      {
        // In every other case all header fields are written, and IsStartBalance is always 0.
        DataTable_.Rows[0]["IsStartBalance"] = 0;
        DataTable_.Rows[0]["TransactionDate"] = _TransactionDate;
        DataTable_.Rows[0]["Delay"] = _TransactionDelay;
        DataTable_.Rows[0]["DocumentalConfirm"] = _TransactionDocumentalConfirm;
        DataTable_.Rows[0]["Comment"] = _TransactionComment;
        DataTable_.Rows[0]["DocumentNumber"] = _TransactionDocumentNumber;

        // A type ID of 0 is stored as NULL rather than 0.
        if (_OA_TransactionTypesID == 0)
        {
          DataTable_.Rows[0]["OA_TransactionTypesID"] = DBNull.Value;
        }
        else
        {
          DataTable_.Rows[0]["OA_TransactionTypesID"] = _OA_TransactionTypesID;
        }

        // The owning user and department are set only when the transaction is created.
        if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
        {
          DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
          DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;
        }

        // LastUpdateDate is set to the current time when that setting is on, and to NULL
        // otherwise.
        if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)  //  Записваме датата и часа на създаване / промяна от програмата, ТОЧНО СЕГА !!!
        {
          if (ActiveDatabase.isDBCompactEdition)
          {
            DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
          }
          else
          {
            try
            {
              DataTable_.Rows[0]["LastUpdateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
            }
            catch
            {
              DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
            }
          }
        }
        else
        {
          DataTable_.Rows[0]["LastUpdateDate"] = DBNull.Value;
        }

        // The amount is zeroed unless the type carries managerial information, and the branch
        // below may overwrite it.
        if (!_ContainsManagerialInformation)
        {
          DataTable_.Rows[0]["Amount"] = 0;
        }

        DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;   //  При осчетоводяване без ГЛИ!

        if (AutoFillAmountAndOA_CurrenciesID)
        {
          // Auto-fill applies only with more than one entry: row 0 with debit 100 and credit 0
          // gives Amount 100; with zero or one entry Amount stays 0 and the currency stays NULL.
          if (EntriesListView.Rows.Count > 1)
          {
            if (!_ContainsManagerialInformation)
            {
              DataTable_.Rows[0]["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[0]["Debit amount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[0]["Credit amount"].ToString(), 8);  //  При осчетоводяване без ГЛИ !
            }

            DataTable_.Rows[0]["OA_CurrenciesID"] = EntriesListView.Rows[0]["OA_CurrenciesID"];   //  При осчетоводяване без ГЛИ!
          }
        }
        else
        {
          if (!_ContainsManagerialInformation)
          {
            DataTable_.Rows[0]["Amount"] = Amount;
          }

          // A currency ID of 0 is stored as NULL.
          if (OA_CurrenciesID == 0)
          {
            DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
          }
          else
          {
            DataTable_.Rows[0]["OA_CurrenciesID"] = OA_CurrenciesID;
          }
        }

        if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
        {
          if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)  //  Записваме датата и часа на създаване / промяна от програмата, ТОЧНО СЕГА !!!
          {
            // CreateDate copies the LastUpdateDate just written, so the two values are equal on
            // creation.
            DataTable_.Rows[0]["CreateDate"] = DataTable_.Rows[0]["LastUpdateDate"];
          }
          else
          {
            DataTable_.Rows[0]["CreateDate"] = DBNull.Value;
          }
        }

        // HasEntries follows the current row count of EntriesListView, not the snapshot taken at
        // load.
        if (EntriesListView.Rows.Count > 0)
        {
          DataTable_.Rows[0]["HasEntries"] = true;
        }
        else
        {
          DataTable_.Rows[0]["HasEntries"] = false;
        }

        // Entries are copied last, after the header row is complete.
        Fill_EntriesDataTable();
      }
    }
    #endregion
  }
}

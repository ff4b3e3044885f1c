/*
 * Recalculates stored accounting entries for a date range inside database transactions, on either
 * SQL Server or SQL Server Compact as ActiveDatabase selects. Equivalents reloads each listed
 * currency's non-main, non-fixed-rate entries of the period and rewrites their Rate, Equivalent
 * and Equivalent2 from the currency's rate history. PrimeCost reloads one stock account and
 * re-prices its write-off entries by FIFO, LIFO or average cost. To do that it replays pre-period
 * history into an in-memory receipt queue and per-cost-centre running balances, and keeps the
 * OA_FIFOLIFO link table in step. Both paths queue UPDATE and INSERT text in the shared SQLCommand
 * field and then reset every touched main entry to balance its dependents. Loaders must run before
 * the calculators, because they fill the shared DataTable fields that the calculators read and
 * change; a false result or an exception inside a transaction rolls it back, and the log row is
 * written only on success.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Data.SqlServerCe;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. The working tables and pending SQL live in instance fields that each public
    /// entry point overwrites, so one instance carries one recalculation at a time.
    /// </summary>
    [ComVisible(true)]
    public class Recalculate
    {
        /// <summary>
        /// Shared helper for every read, write and transaction call; after a failed call the code
        /// reads its ErrorNumber, ErrorDescription and ErrorCommand to build the error report.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Second register currency ID read from OA_Parameters as text and compared as a string
        /// with an entry's OA_CurrenciesID to decide whether Amount is taken from Equivalent2; it
        /// keeps its previous value when OA_Parameters returns no row.
        /// </summary>
        string SecondRegisterCurrency = "";

        /// <summary>
        /// Query descriptors and the tables they fill form parallel arrays: ReadDataFromDatabase
        /// puts the result of descriptor i into WorkingDataTableForList[i]. Each loader allocates
        /// both anew, so an index only has meaning inside that loader.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Starts as pre-period sums per cost centre and is turned into a running balance by
        /// ReflactOnBalances as the period is walked, so at any moment it holds the balance up to
        /// the entry being priced.
        /// </summary>
        DataTable BalancesOnStartPeriod;//Остатки на начало периода по центрам учета
        /// <summary>
        /// Rows are changed in memory as entries are recalculated, so later steps read corrected
        /// Equivalent values rather than the stored ones; the NeedsDisbalanceCorrection column
        /// marks rows whose stored values were rewritten.
        /// </summary>
        DataTable EntriesInPeriod;//проводки в периоде
        /// <summary>
        /// Map from OA_CostCentreID to OA_CostCentreGroupID for every cost centre; cost centres in
        /// one group share one stock pool for pricing.
        /// </summary>
        DataTable CostCentresForGroupDetection;
        /// <summary>
        /// Existing OA_FIFOLIFO links of the account and period; only the FIFO and LIFO loaders set
        /// it, so for the average method it keeps its earlier value, null on a fresh instance.
        /// </summary>
        DataTable FIFOLIFOInPeriod;
        /// <summary>
        /// Receipt queue: each row holds the remaining Stock, the receipt's InvoiceQuantity and its
        /// cost ActualAmount and ActualAmount2; the unit cost of a slice is ActualAmount /
        /// InvoiceQuantity.
        /// </summary>
        DataTable Invoices;
        /// <summary>
        /// Reverse receipts dated before the period, folded into the receipts they reference before
        /// the period walk starts.
        /// </summary>
        DataTable InvoicesReverse;
        /// <summary>
        /// Zero-quantity entries before the period whose equivalents are added to the cost of the
        /// receipt they reference.
        /// </summary>
        DataTable Expences;
        /// <summary>
        /// Write-offs before the period, replayed against Invoices to find the stock left at period
        /// start; one summed row per cost centre for FIFO, one row per entry for LIFO.
        /// </summary>
        DataTable PreviousWriteoffs;
        /// <summary>
        /// Rate history of the currency being recalculated, sorted by Date; each row's rate applies
        /// from its date up to the next row's date.
        /// </summary>
        DataTable RatesForRecalcEquivalens;
        /// <summary>
        /// Filled by GetAccountProperties; only its first row is read.
        /// </summary>
        DataTable AccountProperties = new DataTable();

        /// <summary>
        /// Adapters handed by reference to the reader overloads that take them.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Used only for the open-period check before any data is read.
        /// </summary>
        OperationPeriod MyCheckOperationPeriod = new OperationPeriod();
        /// <summary>
        /// Reloaded and re-saved for disassembly and return-of-goods entries so that its own update
        /// logic recomputes their amounts.
        /// </summary>
        Transaction MyTransaction = new Transaction();

        /// <summary>
        /// Connection, transaction handles, options and error list; assigned first in each public
        /// entry point and read by every helper.
        /// </summary>
        DataBase ActiveDatabase;

        /// <summary>
        /// Account number shown in error texts by ConstrErr and written to the prime-cost log; the
        /// currency loader empties it so its warnings carry no account line.
        /// </summary>
        string pAccountNumber = "";
        /// <summary>
        /// Pending SQL text. Every statement appended here is followed by
        /// UpdateDatabaseCompactEdition, which runs and clears it on Compact Edition or appends a
        /// separator on SQL Server; UpdateDatabaseMSSQL later runs the collected batch.
        /// </summary>
        string SQLCommand = "";
        /// <summary>
        /// Comma-separated currency IDs of the current Equivalents call; the whole list is written
        /// into each currency's log row.
        /// </summary>
        string CurrenciesIDs = "";
        /// <summary>
        /// Filled by DB_BeginTransaction through ref and handed unchanged to the matching rollback
        /// or commit call.
        /// </summary>
        bool IsExternalDBTransaction;

        /// <summary>
        /// Account ID and write-off method set by GetAccountProperties; WriteOffMethod picks both
        /// the loader and the pricing branch.
        /// </summary>
        int lOA_AccountsID;
        int WriteOffMethod;
        /// <summary>
        /// Period bounds kept for the log text only; the queries read their dates from the
        /// DPCCstruct and treat the end as exclusive.
        /// </summary>
        DateTime StartDate;
        DateTime EndDate;
        /// <summary>
        /// Comma-separated IDs of write-offs that took more stock than their cost centre held at
        /// that point; appended to by CheckCurenctStockByCostCentre and not reset anywhere in this
        /// class.
        /// </summary>
        public string MinusSadoOA_EntriesIDs = "";

/// <summary>
/// Rewrites rates and equivalents of the period's entries for each currency ID given, or for
/// pDPCC.CurrenciesIDs when OA_CurrenciesID is empty. Each currency is loaded, recalculated, has
/// its main entries rebalanced and is logged in its own transaction, committed before the next
/// currency starts. A failure rolls back only the current currency and ends the loop. Example:
/// "3,7" commits currency 3; if 7 then fails, its changes are rolled back while 3 stays committed.
/// </summary>
public void Equivalents(DataBase pActiveDataBase,DPCC pDPCC, String OA_CurrenciesID = "")
{
    ActiveDatabase = pActiveDataBase;
    // Clears any batch left over from an earlier call on this instance.
    SQLCommand = "";

    // These two fields feed only the log text; the queries take their dates from pDPCC.Structure.
    StartDate = pDPCC.DiapazonStartDate;
    EndDate = pDPCC.DiapazonEndDate;
    // A period the check rejects ends the call before anything is read.
    if (!CheckOperPeriod(pDPCC.Structure)) return;

    // An explicit currency list replaces the one carried by pDPCC; the list chosen is kept in
    // CurrenciesIDs for the log.
    if (OA_CurrenciesID!="")
         CurrenciesIDs = OA_CurrenciesID;
    else
    CurrenciesIDs = pDPCC.CurrenciesIDs;
    string[] arrCurrenciesIDs = CurrenciesIDs.Split(',');
    for (int i = 0; i < arrCurrenciesIDs.Length; i++)
    {
        int CurrencyID;
        // A non-numeric item, such as the empty one produced by a trailing comma in "3,7,", ends
        // the whole call; currencies already handled stay committed.
        if (!int.TryParse(arrCurrenciesIDs[i], out CurrencyID))
            return;
        // A failed load, including the DocumentalConfirm probe finding a row, returns before this
        // currency's transaction is opened.
        if (!GetInitValuesForRecalcequivalens(CurrencyID.ToString(), pDPCC.Structure))
            return;
    
        // Each currency gets its own transaction.
        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                                         ActiveDatabase.isDBCompactEdition,
                                         ActiveDatabase.DBCeConnection,
                                         ActiveDatabase.DBConnection,
                                         ref ActiveDatabase.oCeTrans,
                                         ref ActiveDatabase.oTrans,
                                         ActiveDatabase.CommandTimeout);
        try
        {
        // On Compact Edition some UPDATEs may already have run inside the transaction; the
        // rollback covers them, and break skips the remaining currencies.
        if (!ReCalculateEquivalens())
        {
            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                                ActiveDatabase.isDBCompactEdition, 
                                                ref ActiveDatabase.oCeTrans,
                                                ref ActiveDatabase.oTrans);
            break;
        }
        // Flushes the SQL Server batch and rebalances the main entries of every flagged entry.
        if (!CorrectEntriesAndDisbalances())
        {
            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                                ActiveDatabase.isDBCompactEdition,
                                                ref ActiveDatabase.oCeTrans,
                                                ref ActiveDatabase.oTrans);
            break;
        }
        
        // The log is written inside the try, so an exception while logging also rolls back this
        // currency.
        SaveRecalculateEquivalensLog();
        }
        catch
        {
            // Any exception from the steps above lands here; it is dropped after the rollback
            // without adding an error entry.
            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, 
                                                ActiveDatabase.isDBCompactEdition,
                                                ref ActiveDatabase.oCeTrans,
                                                ref ActiveDatabase.oTrans);
            break;
        }
        // Reached only when every step succeeded; this currency is committed before the next
        // iteration.
        MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                                          ActiveDatabase.isDBCompactEdition,
                                          ref ActiveDatabase.oCeTrans,
                                          ref ActiveDatabase.oTrans);
    }
}        
/// <summary>
/// Re-prices the write-off entries of one stock account over the period by the account's
/// WriteOffMethod. Inside one transaction it recalculates entries, rebalances main entries, deletes
/// OA_FIFOLIFO rows the recalculation no longer produced and writes a log row. It returns nothing:
/// failures appear as entries in ActiveDatabase's error list, while an exception is swallowed after
/// the rollback.
/// </summary>
public void PrimeCost(DataBase pActiveDataBase, string AccountNumber, DPCC pDPCC)
{
    ActiveDatabase = pActiveDataBase;
    pAccountNumber = AccountNumber;
    // Clears any batch left over from an earlier call on this instance.
    SQLCommand = "";

    StartDate = pDPCC.DiapazonStartDate;
    EndDate = pDPCC.DiapazonEndDate;
    // The checks run in this order because GetAccountProperties sets WriteOffMethod and
    // lOA_AccountsID, which GetInitValues needs; any failure returns before a transaction is
    // opened.
    if (!CheckOperPeriod(pDPCC.Structure)) return;
    if (!GetAccountProperties(AccountNumber)) return;
    if (!GetInitValues(AccountNumber, pDPCC.Structure)) return;

    // One transaction covers the whole prime-cost run.
    MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                                     ActiveDatabase.isDBCompactEdition,                    
                                     ActiveDatabase.DBCeConnection,
                                     ActiveDatabase.DBConnection,
                                     ref ActiveDatabase.oCeTrans,
                                     ref ActiveDatabase.oTrans,
                                     ActiveDatabase.CommandTimeout);
    try
    {

    // Walks the period in chronological order; on Compact Edition its statements have already run
    // inside the transaction when a later step fails.
    if (!ReCalculateWriteOffValues())
    {
        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                            ActiveDatabase.isDBCompactEdition,
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans);
        return;
    }
    // Flushes the UPDATEs still pending from the last entries and rebalances the main entries they
    // touched.
    if (!CorrectEntriesAndDisbalances())
    {
        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, 
                                            ActiveDatabase.isDBCompactEdition, 
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans);
        return;
    }
    // Must follow the recalculation, which restores OA_TransactionsID on every link it reproduces;
    // links still at zero are deleted here.
    if (!RemoveRedundentFIFOLIFO())
    {
        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                            ActiveDatabase.isDBCompactEdition,
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans);
        return;
    }
    
    // Written only after every step succeeded, inside the same transaction.
    SaveRecalculateWriteoffLog();
    }
    catch
    {
        // The exception is dropped after the rollback; no error entry is added here.
        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                            ActiveDatabase.isDBCompactEdition,
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans);
        return ;
    }
    // Reached only when every step succeeded.
    MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                                      ActiveDatabase.isDBCompactEdition,
                                      ref ActiveDatabase.oCeTrans,
                                      ref ActiveDatabase.oTrans);
}

/// <summary>
/// Loads in one read the currency's period entries, the rates dated inside the period, the newest
/// rate on or before the period start, the second register currency and a one-row probe for entries
/// of transactions with DocumentalConfirm=1. A probe row adds warning 51173 and returns false.
/// Otherwise it keeps the entries in EntriesInPeriod and builds a date-sorted
/// RatesForRecalcEquivalens for ReCalculateEquivalens to walk.
/// </summary>
private bool GetInitValuesForRecalcequivalens(String OA_CurrecniesIDi, DPCCstruct pDPCCstruct)
{
    //**********************************************************************************
    //**** Читаем из базы сведения о проводках по валюте 
    //**** в текущем периоде
    //*******************************************************
    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[5];
    WorkingDataTableForList = new DataTable[5];

    // Index 0 holds the period entries of this currency and becomes EntriesInPeriod.
    MySaveDataToDatabaseForList[0].TableName = "OA_Entries";//0 Выборка проводок с формы 
    MySaveDataToDatabaseForList[0].ID_FieldName = "OA_EntriesID";
    MySaveDataToDatabaseForList[0].SQL_SELECT_String = ConstrucesEntriesSELECTForRecalcEquivalens();
    MySaveDataToDatabaseForList[0].WHERE_String = GetEntriesWHEREStringForRecalcEquivalens(OA_CurrecniesIDi, pDPCCstruct);
    MySaveDataToDatabaseForList[0].TableIsNotForUpdate = true;

    // Index 1: rates dated inside the half-open period, oldest first.
    MySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [Date],[Rate],[Rate2],[NumberOfUnits],[NumberOfUnits2] FROM [OA_Rates] " +
                                                                  " WHERE [OA_CurrenciesID]=" + OA_CurrecniesIDi +                                                                  
                                           " AND [Date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                                           " AND [Date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) + " ORDER BY [Date]";
    // The two forms that follow differ only in TOP syntax for Compact Edition and SQL Server; both
    // return at most one row, the newest rate dated on or before the period start.
    MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
    //запрос на получение последнего курса перед началом периода
    if (ActiveDatabase.isDBCompactEdition)
        MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT TOP (1) [Date],[Rate],[Rate2],[NumberOfUnits],[NumberOfUnits2] FROM [OA_Rates] " +
                                            " WHERE [OA_CurrenciesID]=" + OA_CurrecniesIDi +                                                                            
                                            " AND [Date]<=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " ORDER BY [Date] DESC";
    else
        MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT TOP 1 [Date],[Rate],[Rate2],[NumberOfUnits],[NumberOfUnits2] FROM [OA_Rates] " +
                                            " WHERE [OA_CurrenciesID]=" + OA_CurrecniesIDi +                                                                            
                                            " AND [Date]<=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " ORDER BY [Date] DESC";
    MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true;
    // Index 3: only the first column of the first row is read.
    MySaveDataToDatabaseForList[3].SQL_SELECT_String = "SELECT [RegisterCurrenciesID2] FROM [OA_Parameters]";
    MySaveDataToDatabaseForList[3].TableIsNotForUpdate = true;
    //Проверим не ввелись ли проводки по непроведенным документам
    if (ActiveDatabase.isDBCompactEdition)
        MySaveDataToDatabaseForList[4].SQL_SELECT_String = "SELECT TOP (1) [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    else
        MySaveDataToDatabaseForList[4].SQL_SELECT_String = "SELECT TOP 1 [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    // The probe reuses the entries filter and adds DocumentalConfirm=1, so it finds any such entry
    // of this currency in the period.
    MySaveDataToDatabaseForList[4].WHERE_String = GetEntriesWHEREStringForRecalcEquivalens(OA_CurrecniesIDi, pDPCCstruct) +
                                                      " AND [T].[DocumentalConfirm]=1";
    // All five queries run in one call; on failure the helper's error fields describe the failing
    // command.
    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                           MySaveDataToDatabaseForList,
                                           WorkingDataTableForList,
                                           ActiveDatabase.DBCeConnection,
                                           ref DBCeSqlCeDataAdapter,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.DBConnection,
                                           ref DBSqlDataAdapter,
                                           ActiveDatabase.oTrans,
                                           ActiveDatabase.CommandTimeout))
    {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);

        return false;
    }
    // A single probe row is enough to refuse the recalculation; the warning names that entry's
    // transaction and entry.
    if (WorkingDataTableForList[4].Rows.Count != 0)
    {
        pAccountNumber = "";//Чтобы не показалась лішняя информация
        ActiveDatabase.ErrorAdd(51173,
                                "",
                                ConstrErr(WorkingDataTableForList[4].Rows[0]["OA_TransactionsID"].ToString(),
                                          WorkingDataTableForList[4].Rows[0]["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    // Index 0 is the entries and index 1 the in-period rates; both are kept in fields for
    // ReCalculateEquivalens.
    EntriesInPeriod = WorkingDataTableForList[0];
    RatesForRecalcEquivalens = WorkingDataTableForList[1];
    //Вторая валюта    
    if (WorkingDataTableForList[3].Rows.Count>0)
    SecondRegisterCurrency = WorkingDataTableForList[3].Rows[0][0].ToString();

    //Начало периода
    if (WorkingDataTableForList[2].Rows.Count != 0)
    {
        // The newest earlier rate is re-dated to the period start so that it covers entries from
        // the start up to the first in-period rate. Example: an earlier rate and one dated day 10
        // of the period give rows dated the period start and day 10.
        DataRow StartPeriodRate = RatesForRecalcEquivalens.NewRow();
        StartPeriodRate["Date"] = pDPCCstruct.DiapazonStartDate;
        StartPeriodRate["Rate"] = WorkingDataTableForList[2].Rows[0]["Rate"];
        StartPeriodRate["Rate2"] = WorkingDataTableForList[2].Rows[0]["Rate2"];
        StartPeriodRate["NumberOfUnits"] = WorkingDataTableForList[2].Rows[0]["NumberOfUnits"];
        StartPeriodRate["NumberOfUnits2"] = WorkingDataTableForList[2].Rows[0]["NumberOfUnits2"];              
        RatesForRecalcEquivalens.Rows.Add(StartPeriodRate);
        // A row dated DateTime.MaxValue with zero rates closes the last range:
        // ReCalculateEquivalens treats it as the end of the final rate's range and skips its own
        // trailing call. Without an earlier rate no such row is added and that trailing call
        // covers the last range instead.
        DataRow EndPeriodRate = RatesForRecalcEquivalens.NewRow();
        EndPeriodRate["Date"] = DateTime.MaxValue;
        EndPeriodRate["Rate"] = 0;
        EndPeriodRate["Rate2"] = 0;
        EndPeriodRate["NumberOfUnits"] = 0;
        EndPeriodRate["NumberOfUnits2"] = 0;
        RatesForRecalcEquivalens.Rows.Add(EndPeriodRate);
    }
    // Sorting puts the two added rows in date order; ToTable turns the sorted view into the table
    // whose Rows the calculator indexes by position.
    RatesForRecalcEquivalens.DefaultView.Sort = "[Date]";
    RatesForRecalcEquivalens = RatesForRecalcEquivalens.DefaultView.ToTable();

    return true;
}

/// <summary>
/// Walks the sorted rates and applies each row's per-unit rate to the entries dated from that row's
/// date up to the next row's date, then runs the SQL Server batch. Entries dated before the first
/// rate row are not touched. Example: rows dated day 1 at 2.75 and day 15 at 2.8 per unit price
/// days 1 to 14 at 2.75 and day 15 onward at 2.8.
/// </summary>
private bool ReCalculateEquivalens()
{
    // No rates means nothing to change; the caller still rebalances and logs.
    if (RatesForRecalcEquivalens.Rows.Count == 0)
    return true;

    // These starting values are replaced in the first iteration before any range is applied,
    // because ranges are applied only from m = 1 on.
    DateTime PeriodStartDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)RatesForRecalcEquivalens.Rows[0]["Date"], true);
    DateTime PeriodEndDate = DateTime.MaxValue;
    // Per-unit rate: a quote for NumberOfUnits units is divided down. Example: 27.5 for 10 units
    // gives 2.75.
    double CurrentRate = MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[0]["Rate"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[0]["NumberOfUnits"].ToString(), 8);
    double CurrentRate2 = MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[0]["Rate2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[0]["NumberOfUnits2"].ToString(), 8);

    for (int m = 0; m < RatesForRecalcEquivalens.Rows.Count; m++)
    {
        //Вычистение курсов
        if (m > 0)
        {
            // Row m's date ends the previous rate's range, which is applied with the rates still
            // held from row m-1.
            PeriodEndDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)RatesForRecalcEquivalens.Rows[m]["Date"], true);
            if (!RecalcEquivalensInPeriod(PeriodStartDate,PeriodEndDate,CurrentRate,CurrentRate2)) return false;
        }
        //Смена курса
        CurrentRate = MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[m]["Rate"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[m]["NumberOfUnits"].ToString(), 8);
        // The second rate is scaled the same way by NumberOfUnits2.
        CurrentRate2 = MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[m]["Rate2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(RatesForRecalcEquivalens.Rows[m]["NumberOfUnits2"].ToString(),8);
        // The next range starts at this row's date.
        PeriodStartDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)RatesForRecalcEquivalens.Rows[m]["Date"], true);
    }
    // When the last row is the MaxValue row its range was already closed inside the loop;
    // otherwise the last rate applies to every entry on or after its date.
    if ((DateTime)RatesForRecalcEquivalens.Rows[RatesForRecalcEquivalens.Rows.Count - 1]["Date"] != DateTime.MaxValue)
    {
        PeriodEndDate = DateTime.MaxValue;
        if (!RecalcEquivalensInPeriod(PeriodStartDate, PeriodEndDate, CurrentRate, CurrentRate2))
            return false;
    }
    // On Compact Edition the updates already ran, so this only does work on SQL Server.
    if (!UpdateDatabaseMSSQL()) return false;
    return true;
}
/// <summary>
/// Recomputes Equivalent = Amount × Rate and Equivalent2 = Amount × Rate2, rounded to 8 places, for
/// entries whose TransactionDate lies in [PeriodStartDate, PeriodEndDate). Only entries whose
/// stored Rate or either equivalent differs get an UPDATE and the rebalancing flag. Example: Amount
/// 100 at rate 2.75 gives 275; if 275 is stored with rate 2.75 and the second equivalent also
/// matches, nothing is written.
/// </summary>
private bool RecalcEquivalensInPeriod(DateTime PeriodStartDate, DateTime PeriodEndDate, double Rate,double Rate2)
{
    // Half-open range: an entry dated exactly on the next rate's date belongs to the next range.
    DataRow[] CurrentPeriodEntries = EntriesInPeriod.Select(" [TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(PeriodStartDate, ActiveDatabase.isDBCompactEdition) +
                                                                 " AND [TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(PeriodEndDate, ActiveDatabase.isDBCompactEdition));
    for (int k = 0; k < CurrentPeriodEntries.Length; k++)
    {
        double NewEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentPeriodEntries[k]["Amount"].ToString(), 8) * Rate, 8);
        double NewEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentPeriodEntries[k]["Amount"].ToString(), 8) * Rate2, 8);
        if (Rate != MyDORVOTRO_Tools.GetDoubleValue(CurrentPeriodEntries[k]["Rate"].ToString(), 8) ||
            NewEquivalent != MyDORVOTRO_Tools.GetDoubleValue(CurrentPeriodEntries[k]["Equivalent"].ToString(), 8) ||
            NewEquivalent2 != MyDORVOTRO_Tools.GetDoubleValue(CurrentPeriodEntries[k]["Equivalent2"].ToString(), 8))
        {
            SQLCommand += "UPDATE OA_Entries SET " +
                                                " Rate=" + MyDORVOTRO_Tools.SQLNumber(Rate.ToString()) +
                                                ",Rate2=" + MyDORVOTRO_Tools.SQLNumber(Rate2.ToString()) +
                                                ",Equivalent=" + MyDORVOTRO_Tools.SQLNumber(NewEquivalent.ToString()) +
                                                ",Equivalent2=" + MyDORVOTRO_Tools.SQLNumber(NewEquivalent2.ToString()) +
                                         " WHERE OA_EntriesID=" + MyDORVOTRO_Tools.SQLNumber(CurrentPeriodEntries[k]["OA_EntriesID"].ToString());
            // The flag, set only in memory, tells CorrectDisbalances which main entries need
            // rebalancing.
            CurrentPeriodEntries[k]["NeedsDisbalanceCorrection"] = 1;//Признак того что была корректировка
            // Runs the statement now on Compact Edition or appends a separator on SQL Server; a
            // failure aborts the recalculation.
            if (!UpdateDatabaseCompactEdition()) return false;
        }
    }
    return true;
}
/// <summary>
/// Deletes the period's OA_FIFOLIFO links that the recalculation no longer produced.
/// PrepareFIFOLIFOTable zeroed OA_TransactionsID on every loaded link and ReflactInFIFOLIFOTable
/// set it back on each link it matched, so links still at zero are stale. Returns true in every
/// path, and the DELETE's own result is not checked.
/// </summary>
private bool RemoveRedundentFIFOLIFO()
{
    //Может случиться что проведение было удалено а запись о том,что проводка была проведена осталась

    if (FIFOLIFOInPeriod == null) return true;
    // Comma-separated OA_FIFOLIFOID list for a single DELETE ... IN statement.
    string FIFOLIFOForDelete = "";
    foreach (DataRow FIFOLIFORow in FIFOLIFOInPeriod.Rows)
    {
        // Zero means no write-off reproduced this link during the walk.
        if (MyDORVOTRO_Tools.GetIntValue(FIFOLIFORow["OA_TransactionsID"].ToString()) == 0)
            FIFOLIFOForDelete += FIFOLIFORow["OA_FIFOLIFOID"].ToString() + ",";
    }
    if (FIFOLIFOForDelete!="")
    {
    // Drops the trailing comma; the list is not empty here.
    FIFOLIFOForDelete = FIFOLIFOForDelete.Substring(0, FIFOLIFOForDelete.Length - 1);
    // Runs with the active transaction handles, like the other statements of the run.
    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_FIFOLIFO] " +
                                   " WHERE [OA_FIFOLIFOID] IN (" + FIFOLIFOForDelete + ")",
                                  ActiveDatabase.DBCeConnection,
                                  ActiveDatabase.DBConnection,
                                  ActiveDatabase.ConnectionTimeout,
                                  true,
                                  ActiveDatabase.oCeTrans,
                                  ActiveDatabase.oTrans,
                                  0, "", "", 0);
   }
   return true;
}
/// <summary>
/// Looks up the account by number, doubling apostrophes for the N'' literal, and keeps its
/// OA_AccountsID and WriteOffMethod. A missing account adds error 51023 and returns false, which
/// stops PrimeCost before a transaction is opened.
/// </summary>
private bool GetAccountProperties(string AccountNumber)
{
    //Узнаем это аналитика или счет
    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Type],[WriteOffMethod] FROM [OA_Accounts] WHERE Account =N'" + AccountNumber.Replace("'", "''") + "'",
                                           AccountProperties,
                                           ActiveDatabase.DBCeConnection,
                                           ActiveDatabase.DBConnection,
                                           ActiveDatabase.ConnectionTimeout,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.oTrans);
    if (AccountProperties.Rows.Count == 0)
    {
        ActiveDatabase.ErrorAdd(51023,
                                "",
                                "[<T>Account</T>]" + AccountNumber,
                                "",
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "SetEntryOA_StockUnitsID",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    // Only the first matching row is used.
    lOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(AccountProperties.Rows[0]["OA_AccountsID"].ToString());
    WriteOffMethod = MyDORVOTRO_Tools.GetIntValue(AccountProperties.Rows[0]["WriteOffMethod"].ToString());
    return true;
}
/// <summary>
/// The queries treat DiapazonEndDate as exclusive, so the last day checked is the day before it.
/// Example: a range ending on the first day of the next month is checked up to the last day of the
/// current month.
/// </summary>
private bool CheckOperPeriod(DPCCstruct pDPCCstruct)
{
    // Если период закрыт то выходим с сообщением        
    if (!MyCheckOperationPeriod.Check(false, false, pDPCCstruct.DiapazonStartDate, pDPCCstruct.DiapazonEndDate.AddDays(-1), ActiveDatabase, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)) return false;
    return true;
}
/// <summary>
/// Picks the loader for the account's write-off method: the FIFO and LIFO loaders also build the
/// receipt queue, while the average loader reads only balances and entries. Any other method value
/// loads nothing and returns true.
/// </summary>
private bool GetInitValues(string AccountNumber, DPCCstruct pDPCCstruct)
{
    switch (WriteOffMethod)
    {
        case (int)AccountWriteOffMethodENUM.FIFO:
            return GetFIFOPropertiesInvoicesAndEntries(lOA_AccountsID, AccountNumber, pDPCCstruct);
        case (int)AccountWriteOffMethodENUM.LIFO:
            return GetLIFOPropertiesInvoicesAndEntries(lOA_AccountsID, AccountNumber, pDPCCstruct);            
        case (int)AccountWriteOffMethodENUM.Avarage:
            return GetAvaragePropertiesBalancesAndEntries(lOA_AccountsID, AccountNumber, pDPCCstruct);
    }
    return true;
}

/// <summary>
/// Loads everything LIFO pricing needs in one read and replays pre-period history. Reverse receipts
/// and added costs are folded into their receipts before past write-offs consume receipt stock, so
/// the queue starts the period with the right remaining quantities and costs. Past write-offs come
/// one row per entry with date and transaction ID, because a LIFO write-off may only consume
/// receipts that came before it. Returns false after reporting when the read fails or the probe
/// finds a row.
/// </summary>
private bool GetLIFOPropertiesInvoicesAndEntries(int OA_AccountsID, string AccountNumber, DPCCstruct pDPCCstruct)
{
    //**********************************************************************************
    //**** Читаем из базы остаток по счетам по счетам 90 ,91,92 на начало периода,
    //**** список проводок в текущем периоде и сведения о центрах учетах
    //***************************************************************
    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[10];
    WorkingDataTableForList = new DataTable[10];
                        
    // Indexes 0 to 3 read receipts, reverse receipts, zero-quantity cost entries and past
    // write-offs, all from non-delayed transactions dated before the period.
    MySaveDataToDatabaseForList[0].SQL_SELECT_String = FIFO_LIFOSQLCommand_InvoicesFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    MySaveDataToDatabaseForList[1].SQL_SELECT_String = FIFO_SQLCommand_ReverceIncomeFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    MySaveDataToDatabaseForList[2].SQL_SELECT_String = FIFO_LIFOSQLCommand_ExpensesFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    MySaveDataToDatabaseForList[3].SQL_SELECT_String = LIFO_SQLCommand_WriteOfFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    
    // Index 4 reads the account's period entries and becomes EntriesInPeriod.
    MySaveDataToDatabaseForList[4].TableName = "OA_Entries";//Выборка проводок с формы 
    MySaveDataToDatabaseForList[4].ID_FieldName = "OA_EntriesID";
    MySaveDataToDatabaseForList[4].SQL_SELECT_String = ConstructEntriesSELECTString(AccountNumber, pDPCCstruct);
    MySaveDataToDatabaseForList[4].WHERE_String = GetEntriesWHEREString(AccountNumber, pDPCCstruct);
    // У нас выполняется запрос объединяюший несколько таблиц,без этой строки  EntriesInPeriod теряет соответстве с запросом 
   //На одни же Id смотрели и одна попадала на другую  
    MySaveDataToDatabaseForList[4].ORDERBY_String = " ORDER BY [T].[TransactionDate],[T].[OA_TransactionsID],[E].[SequenceNumber]";
    
    // Index 5 reads the existing OA_FIFOLIFO links, 6 the cost-centre groups, 7 the second
    // register currency, 8 the opening balances per cost centre and 9 the probe for write-offs of
    // transactions with DocumentalConfirm=1.
    MySaveDataToDatabaseForList[5].SQL_SELECT_String = ConstructFIFOLIFOSELECTString(AccountNumber, pDPCCstruct);
    
    MySaveDataToDatabaseForList[6].SQL_SELECT_String = "SELECT [OA_CostCentreID],[OA_CostCentreGroupID] FROM [OA_CostCentre]";    
    MySaveDataToDatabaseForList[7].SQL_SELECT_String = "SELECT [RegisterCurrenciesID2] FROM [OA_Parameters]";            
    MySaveDataToDatabaseForList[8].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(AccountNumber, pDPCCstruct);

    //Проверим не ввелись ли проводки по непроведенным документам
    if (ActiveDatabase.isDBCompactEdition)
        MySaveDataToDatabaseForList[9].SQL_SELECT_String = "SELECT TOP (1) [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    else
        MySaveDataToDatabaseForList[9].SQL_SELECT_String = "SELECT TOP 1 [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    MySaveDataToDatabaseForList[9].WHERE_String = GetEntriesWHEREStringForRecalcPrimeCost(OA_AccountsID, pDPCCstruct);
    // All ten queries run in one call; on failure the helper's error fields describe the failing
    // command.
    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                           MySaveDataToDatabaseForList,
                                           WorkingDataTableForList,
                                           ActiveDatabase.DBCeConnection,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.DBConnection,
                                           ActiveDatabase.oTrans,
                                           ActiveDatabase.CommandTimeout))
    {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "FIFO_Calc",
                                "DORVOTRO_Accounting",
                                0);

        return false;
    }
    // Any probe row refuses the recalculation with warning 51173.
    if (WorkingDataTableForList[9].Rows.Count != 0)
    {
        ActiveDatabase.ErrorAdd(51173,
                                "",
                                ConstrErr(WorkingDataTableForList[9].Rows[0]["OA_TransactionsID"].ToString(),
                                          WorkingDataTableForList[9].Rows[0]["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    // Table order follows the descriptor indexes above.
    Invoices = WorkingDataTableForList[0];
    InvoicesReverse = WorkingDataTableForList[1];
    Expences = WorkingDataTableForList[2];
    PreviousWriteoffs = WorkingDataTableForList[3];

    EntriesInPeriod = WorkingDataTableForList[4];

    FIFOLIFOInPeriod = WorkingDataTableForList[5];

    CostCentresForGroupDetection = WorkingDataTableForList[6];

    // Keeps the previous SecondRegisterCurrency when OA_Parameters has no row.
    if (WorkingDataTableForList[7].Rows.Count>0)
    SecondRegisterCurrency = WorkingDataTableForList[7].Rows[0][0].ToString();

    // Opening balances per cost centre; the period walk turns them into running balances.
    BalancesOnStartPeriod = WorkingDataTableForList[8];

    // Corrections must reach the receipts before past write-offs consume their stock; a reverse
    // applied after a receipt was emptied would push its Stock below zero.
    ReflectPrevoiousReverseInvoise();

    ReflectPrevoiousExpences();

    LIFOReflectPrevoiousWriteOff();

    PrepareFIFOLIFOTable();
    
    return true;
}

/// <summary>
/// Same as the LIFO loader except for index 3: FIFO reads past write-offs summed per cost centre,
/// because consuming the oldest receipts first does not depend on when each write-off happened.
/// </summary>
private bool GetFIFOPropertiesInvoicesAndEntries(int OA_AccountsID, string AccountNumber, DPCCstruct pDPCCstruct)
{
    //**********************************************************************************
    //**** Читаем из базы остаток по счетам по счетам 90 ,91,92 на начало периода,
    //**** список проводок в текущем периоде и сведения о центрах учетах
    //***************************************************************
    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[10];
    WorkingDataTableForList = new DataTable[10];
    
    MySaveDataToDatabaseForList[0].SQL_SELECT_String = FIFO_LIFOSQLCommand_InvoicesFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    MySaveDataToDatabaseForList[1].SQL_SELECT_String = FIFO_SQLCommand_ReverceIncomeFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    MySaveDataToDatabaseForList[2].SQL_SELECT_String = FIFO_LIFOSQLCommand_ExpensesFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);
    // Index 3 differs from the LIFO loader: one summed row per cost centre.
    MySaveDataToDatabaseForList[3].SQL_SELECT_String = FIFO_SQLCommand_WriteOfFromPrevTrnsactionString(OA_AccountsID, pDPCCstruct);

    MySaveDataToDatabaseForList[4].TableName = "OA_Entries";//Выборка проводок с формы 
    MySaveDataToDatabaseForList[4].ID_FieldName = "OA_EntriesID";
    MySaveDataToDatabaseForList[4].SQL_SELECT_String = ConstructEntriesSELECTString(AccountNumber, pDPCCstruct);
    MySaveDataToDatabaseForList[4].WHERE_String = GetEntriesWHEREString(AccountNumber, pDPCCstruct);
    // У нас выполняется запрос объединяюший несколько таблиц,без этой строки и EntriesInPeriod теряет соответстве с запросом 
    //На одни же Id смотрели и одна попадала на другую
    MySaveDataToDatabaseForList[4].ORDERBY_String = " ORDER BY [T].[TransactionDate],[T].[OA_TransactionsID],[E].[SequenceNumber]";
    
    MySaveDataToDatabaseForList[5].SQL_SELECT_String = ConstructFIFOLIFOSELECTString(AccountNumber, pDPCCstruct);
    
    MySaveDataToDatabaseForList[6].SQL_SELECT_String = "SELECT [OA_CostCentreID],[OA_CostCentreGroupID] FROM [OA_CostCentre]";    
    MySaveDataToDatabaseForList[7].SQL_SELECT_String = "SELECT [RegisterCurrenciesID2] FROM [OA_Parameters]";            
    MySaveDataToDatabaseForList[8].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(AccountNumber, pDPCCstruct);

    //Проверим не ввелись ли проводки по непроведенным документам
    if (ActiveDatabase.isDBCompactEdition)
        MySaveDataToDatabaseForList[9].SQL_SELECT_String = "SELECT TOP (1) [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    else
        MySaveDataToDatabaseForList[9].SQL_SELECT_String = "SELECT TOP 1 [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    MySaveDataToDatabaseForList[9].WHERE_String = GetEntriesWHEREStringForRecalcPrimeCost(OA_AccountsID, pDPCCstruct);
    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                           MySaveDataToDatabaseForList,
                                           WorkingDataTableForList,
                                           ActiveDatabase.DBCeConnection,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.DBConnection,
                                           ActiveDatabase.oTrans,
                                           ActiveDatabase.CommandTimeout))
    {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "FIFO_Calc",
                                "DORVOTRO_Accounting",
                                0);

        return false;
    }
    // Any probe row refuses the recalculation with warning 51173.
    if (WorkingDataTableForList[9].Rows.Count != 0)
    {
        ActiveDatabase.ErrorAdd(51173,
                                "",
                                ConstrErr(WorkingDataTableForList[9].Rows[0]["OA_TransactionsID"].ToString(),
                                          WorkingDataTableForList[9].Rows[0]["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    Invoices = WorkingDataTableForList[0];
    InvoicesReverse = WorkingDataTableForList[1];
    Expences = WorkingDataTableForList[2];
    PreviousWriteoffs = WorkingDataTableForList[3];

    EntriesInPeriod = WorkingDataTableForList[4];

    FIFOLIFOInPeriod = WorkingDataTableForList[5];

    CostCentresForGroupDetection = WorkingDataTableForList[6];

    if (WorkingDataTableForList[7].Rows.Count>0)
    SecondRegisterCurrency = WorkingDataTableForList[7].Rows[0][0].ToString();

    BalancesOnStartPeriod = WorkingDataTableForList[8];

    ReflectPrevoiousReverseInvoise();

    ReflectPrevoiousExpences();

    // Consumes each cost centre's summed past write-offs from the oldest receipts of its group.
    FIFOReflectPrevoiousWriteOff();

    PrepareFIFOLIFOTable();
    
    return true;
}
/// <summary>
/// Zeroing OA_TransactionsID is the first half of a mark-and-sweep: ReflactInFIFOLIFOTable restores
/// the ID on each link it reproduces and RemoveRedundentFIFOLIFO deletes the links that stay zero.
/// </summary>
private void PrepareFIFOLIFOTable()
{
    //Пометим в таблице ОА_FIFOLIFO проводки как еще не проведенные
    //номера правильно прочитанных проводок потом сотрем
    foreach (DataRow FIFOLIFORow in FIFOLIFOInPeriod.Rows)
    {
        FIFOLIFORow["OA_TransactionsID"] = 0;
    }
    // Marks the edited rows unchanged.
    FIFOLIFOInPeriod.AcceptChanges();
}

/// <summary>
/// Replays each past write-off in turn, passing its date and transaction ID so only receipts that
/// came before it are consumed.
/// </summary>
private void LIFOReflectPrevoiousWriteOff()
{
    foreach(DataRow PreviousWriteoffRow in PreviousWriteoffs.Rows )
    {
        // Stock arrives negative; the replay negates it.
        LIFOReflectPrevoiousWriteOffByCostCentre(MyDORVOTRO_Tools.GetDoubleValue(PreviousWriteoffRow["Stock"].ToString(), 8),
                                               MyDORVOTRO_Tools.GetIntValue(PreviousWriteoffRow["OA_CostCentreID"].ToString()),
                                               MyDORVOTRO_Tools.GetDateTimeValue((DateTime)PreviousWriteoffRow["TransactionDate"],true),
                                               MyDORVOTRO_Tools.GetIntValue(PreviousWriteoffRow["OA_TransactionsID"].ToString()));
    }
    Invoices.AcceptChanges();
}
/// <summary>
/// Replays each cost centre's summed past write-offs against the receipt queue.
/// </summary>
private void FIFOReflectPrevoiousWriteOff()
{
    foreach (DataRow PreviousWriteoffRow in PreviousWriteoffs.Rows)
    {
        FIFOReflectPrevoiousWriteOffByCostCentre(MyDORVOTRO_Tools.GetDoubleValue(PreviousWriteoffRow["Stock"].ToString(), 8),
                                                 MyDORVOTRO_Tools.GetIntValue(PreviousWriteoffRow["OA_CostCentreID"].ToString()));
    }
    Invoices.AcceptChanges();
}
/// <summary>
/// Takes a past write-off's quantity out of its group's receipts from newest to oldest, skipping
/// receipts dated after the write-off and same-day receipts whose transaction ID is not lower.
/// Receipts change in place through the selected DataRow references. Example: a write-off of 5
/// against earlier receipts holding 4 and then 3 empties the 3 and leaves 2 of the 4. Any quantity
/// left when receipts run out is not reported here.
/// </summary>
private void LIFOReflectPrevoiousWriteOffByCostCentre(double Stock, int OA_CostCentreID, DateTime WrieOffDate, int WriOffOA_TransactionsID)
{
    string CostCentresIDsForQuery = GetCostCentreIDsByGroup(OA_CostCentreID);
    // Sorting by date and transaction ID puts the newest receipt last, where the reverse loop
    // starts.
    DataRow[] CurrentCostCentreInvoices = Invoices.Select("[OA_CostCentreID] IN (" + CostCentresIDsForQuery + ")","[TransactionDate],[OA_TransactionsID]");
    // Write-off Stock is negative; negating it gives the quantity to take.
    double RemainStock = Stock * -1;
    for (int k = CurrentCostCentreInvoices.Length-1; k >= 0; k--)
    {
        // Once the quantity is covered the remaining iterations do nothing.
        if (RemainStock > 0)
        {
            // The receipt date is read back through its string form and compared with the
            // write-off date.
            int i = DateTime.Compare(DateTime.Parse(CurrentCostCentreInvoices[k]["TransactionDate"].ToString()), WrieOffDate);            
            if (i < 0 ||
                (i == 0 && MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()) < WriOffOA_TransactionsID))
            {
                // A receipt smaller than what remains is emptied; otherwise it covers the rest and
                // the loop ends, and an exact match takes that branch and leaves the receipt at
                // zero.
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) < RemainStock)
                {
                    RemainStock -= MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(),8);
                    // Rounded to 8 places, the precision used throughout, so the RemainStock > 0
                    // test is not kept true by floating-point residue.
                    RemainStock = Math.Round(RemainStock, 8);
                    CurrentCostCentreInvoices[k]["Stock"] = 0;
                }
                else
                {
                    CurrentCostCentreInvoices[k]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) - RemainStock;
                    break;
                }
            }
        }
    }
    Invoices.AcceptChanges();
}
/// <summary>
/// Same consumption as the LIFO replay, but oldest receipts first and with no date test. Example: 5
/// against receipts of 4 and then 3 empties the 4 and leaves 2 of the 3.
/// </summary>
private void FIFOReflectPrevoiousWriteOffByCostCentre(double Stock,int OA_CostCentreID)
{
    string CostCentresIDsForQuery = GetCostCentreIDsByGroup(OA_CostCentreID);
    DataRow[] CurrentCostCentreInvoices = Invoices.Select("[OA_CostCentreID] IN (" + CostCentresIDsForQuery + ")","[TransactionDate],[OA_TransactionsID]");
    double RemainStock = Stock * -1;
    for (int k = 0; k < CurrentCostCentreInvoices.Length; k++)
    {
        if (RemainStock > 0)
        {
            if (MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) < RemainStock)
            {
                RemainStock -= MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8);
                RemainStock = Math.Round(RemainStock, 8);
                CurrentCostCentreInvoices[k]["Stock"] = 0;
            }
            else
            {
                CurrentCostCentreInvoices[k]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) - RemainStock;
                break;
            }
        }
    }
    Invoices.AcceptChanges();
}
/// <summary>
/// Returns the comma-separated IDs of every cost centre in the same group as OA_CostCentreID, for
/// use in an IN list of DataTable.Select; a cost centre whose group lookup returns an empty string
/// stands alone. Example: centre 7 in group 2, whose members are 5, 7 and 9, gives "5,7,9".
/// </summary>
private string GetCostCentreIDsByGroup(int OA_CostCentreID)
{
    string OA_CostCentreGroupID = MyDORVOTRO_Tools.GetValueFromDataTable(CostCentresForGroupDetection, "OA_CostCentreGroupID", "OA_CostCentreID", OA_CostCentreID.ToString(), 0);
    if (OA_CostCentreGroupID == "")
        return OA_CostCentreID.ToString();

    string CostCenterIDInQuery = "";
    // The looked-up centre's own row carries this group ID, so it is among the matches and the
    // list is not empty when the trailing comma is trimmed.
    DataRow[] CurrentGroupCC = CostCentresForGroupDetection.Select("[OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
    for (int i = 0; i < CurrentGroupCC.Length; i++)
    {
        CostCenterIDInQuery += CurrentGroupCC[i]["OA_CostCentreID"].ToString() + ",";
    }
    CostCenterIDInQuery = CostCenterIDInQuery.Substring(0, CostCenterIDInQuery.Length - 1);
    return CostCenterIDInQuery;
}
/// <summary>
/// Adds each reverse receipt's amounts, Stock and InvoiceQuantity onto the receipt named by its
/// RelatedOA_EntriesID. Reverse rows carry negative values, so receipts shrink: 10 units for 100
/// reversed by -2 and -20 becomes 8 units for 80, leaving the unit cost at 10. A reverse row whose
/// receipt is not in Invoices only adds warning 51063, and the loop continues.
/// </summary>
private void ReflectPrevoiousReverseInvoise()
{
    if (InvoicesReverse.Rows.Count == 0) return;

    int InvoiceIndex;
    foreach (DataRow ReverseInvoiceData in InvoicesReverse.Rows)
    {
        // -1 means the referenced receipt is not in the queue.
        InvoiceIndex = MyDORVOTRO_Tools.FindInDataTable(Invoices, "OA_EntriesID", ReverseInvoiceData["RelatedOA_EntriesID"].ToString(), 0, false);
        if (InvoiceIndex != -1)
        {
            Invoices.Rows[InvoiceIndex]["ActualAmount"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["ActualAmount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ReverseInvoiceData["ActualAmount"].ToString(), 8);
            Invoices.Rows[InvoiceIndex]["ActualAmount2"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["ActualAmount2"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ReverseInvoiceData["ActualAmount2"].ToString(), 8);
            Invoices.Rows[InvoiceIndex]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["Stock"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ReverseInvoiceData["Stock"].ToString(), 8);
            Invoices.Rows[InvoiceIndex]["InvoiceQuantity"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["InvoiceQuantity"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ReverseInvoiceData["InvoiceQuantity"].ToString(), 8);
        }
        else
        {
            ActiveDatabase.ErrorAdd(51063,
                                "",
                                ConstrErr(ReverseInvoiceData["OA_TransactionsID"].ToString(),
                                          ReverseInvoiceData["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);

        }
    }
    Invoices.AcceptChanges();
}
/// <summary>
/// Adds the equivalents of zero-quantity entries to the cost of the receipt they reference without
/// changing its quantity, which raises its unit cost. Example: 10 units costing 100 plus an entry
/// of 20 make 120, or 12 per unit. A missing receipt only adds warning 51063.
/// </summary>
private void ReflectPrevoiousExpences()
{
    if (Expences.Rows.Count == 0) return;

    int InvoiceIndex;
    foreach (DataRow ExpenceData in Expences.Rows)
    {
        InvoiceIndex = MyDORVOTRO_Tools.FindInDataTable(Invoices, "OA_EntriesID", ExpenceData["RelatedOA_EntriesID"].ToString(), 0, false);
        if (InvoiceIndex != -1)
        {
            Invoices.Rows[InvoiceIndex]["ActualAmount"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["ActualAmount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ExpenceData["Equivalent"].ToString(), 8);//"Equivalent" !!!!!!!
            Invoices.Rows[InvoiceIndex]["ActualAmount2"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[InvoiceIndex]["ActualAmount2"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(ExpenceData["Equivalent2"].ToString(), 8);
        }
        else
        {
            ActiveDatabase.ErrorAdd(51063,
                                "",
                                ConstrErr(ExpenceData["OA_TransactionsID"].ToString(),
                                          ExpenceData["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);

        }
    }
    Invoices.AcceptChanges();
}

/// <summary>
/// Receipts of the account before the period (Stock &gt; 0). Stock is read twice: Stock is the
/// remaining quantity that write-offs reduce, while InvoiceQuantity stays the receipt's quantity
/// and divides ActualAmount to give the unit cost.
/// </summary>
private string FIFO_LIFOSQLCommand_InvoicesFromPrevTrnsactionString(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return "SELECT " +
                 "[T].[TransactionDate]," +
                 "[T].[OA_TransactionsID]," +
                 "[E].[OA_EntriesID]," +
                 "[E].[Stock] AS [InvoiceQuantity]," +//При сложных операциях получается что списание больше оприходования
                 "[E].[Stock] AS [Stock]," +
                 "[E].[Equivalent] AS [ActualAmount]," +
                 "[E].[Equivalent2] AS [ActualAmount2]," +
                 "[E].[OA_CostCentreID] AS [OA_CostCentreID]," +
                 "[E].[SequenceNumber] AS [SequenceNumber]" +
           "FROM [OA_Transactions] AS [T] " +
                 "INNER JOIN [OA_Entries] AS [E] " +
                 GetTransactionJoin(pDPCCstruct) +
           " WHERE [E].[Stock]>0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
}
/// <summary>
/// Zero-quantity entries before the period, with the receipt they reference through
/// RelatedOA_EntriesID.
/// </summary>
private string FIFO_LIFOSQLCommand_ExpensesFromPrevTrnsactionString(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return "SELECT [T].[OA_TransactionsID],[E].[Equivalent] as [Equivalent],[E].[Equivalent2] as [Equivalent2],[E].[RelatedOA_EntriesID] AS [RelatedOA_EntriesID],[E].[OA_EntriesID] " +
           "FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
           GetTransactionJoin(pDPCCstruct) +
           "WHERE [E].[Stock]=0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
}

/// <summary>
/// Reverse entries with negative Stock before the period: the receipt columns plus
/// RelatedOA_EntriesID.
/// </summary>
private string FIFO_SQLCommand_ReverceIncomeFromPrevTrnsactionString(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return "SELECT " +
                 "[T].[TransactionDate]," +
                 "[T].[OA_TransactionsID]," +
                 "[E].[OA_EntriesID]," +                 
                 "[E].[Stock] AS [InvoiceQuantity]," +
                 "[E].[Stock] AS [Stock]," +
                 "[E].[Equivalent] AS [ActualAmount]," +
                 "[E].[Equivalent2] AS [ActualAmount2]," +
                 "[E].[OA_CostCentreID] AS [OA_CostCentreID]," +
                 "[E].[SequenceNumber] AS [SequenceNumber]," +
                 "[E].[RelatedOA_EntriesID] AS [RelatedOA_EntriesID] " +
           "FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
           GetTransactionJoin(pDPCCstruct) +
           "WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]<>0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
}
/// <summary>
/// Non-reverse write-offs before the period summed per cost centre; the sums are negative.
/// </summary>
private string FIFO_SQLCommand_WriteOfFromPrevTrnsactionString(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return "SELECT SUM([E].[Stock]) as [Stock]," +
                  "[E].[OA_CostCentreID] AS [OA_CostCentreID]" +
           "FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
           GetTransactionJoin(pDPCCstruct) +
           "WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]=0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " GROUP BY [E].[OA_CostCentreID] ";
}
/// <summary>
/// Non-reverse write-offs before the period, one row per entry, with the date and transaction ID
/// that the LIFO replay compares.
/// </summary>
private string LIFO_SQLCommand_WriteOfFromPrevTrnsactionString(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return "SELECT [E].[Stock],[E].[OA_CostCentreID],[E].[OA_TransactionsID],[T].[TransactionDate] " +
           "FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
           GetTransactionJoin(pDPCCstruct) +
           "WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]=0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
}
/// <summary>
/// Puts the period filter into the ON clause; with the INNER JOIN only entries of non-delayed
/// transactions dated before the period start remain.
/// </summary>
private string GetTransactionJoin(DPCCstruct pDPCCstruct)
{
    return " ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] " +
           "AND [T].[Delay]=0  " +
           "AND [T].[TransactionDate]<" +
                   MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition);
}

/// <summary>
/// Loads opening balances per cost centre, the period entries with their cost-centre group, the
/// group map, the second register currency and the probe for write-offs of transactions with
/// DocumentalConfirm=1. No receipt queue or link table is read, because average pricing uses only
/// the running balances.
/// </summary>
private bool GetAvaragePropertiesBalancesAndEntries(int OA_AccountsID, string AccountNumber, DPCCstruct pDPCCstruct)
{
    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[5];
    WorkingDataTableForList = new DataTable[5];

    // Index 0: opening balances; 1: period entries in chronological order; 2: group map; 3: second
    // register currency; 4: probe.
    MySaveDataToDatabaseForList[0].SQL_SELECT_String = ConstrucesEntriesSELECTForBalances(AccountNumber,pDPCCstruct);
    MySaveDataToDatabaseForList[0].TableIsNotForUpdate = true; 

    MySaveDataToDatabaseForList[1].TableName = "OA_Entries";//Выборка проводок с формы 
    MySaveDataToDatabaseForList[1].ID_FieldName = "OA_EntriesID";
    MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstructEntriesSELECTString(AccountNumber, pDPCCstruct);
    MySaveDataToDatabaseForList[1].WHERE_String = GetEntriesWHEREString(AccountNumber, pDPCCstruct);
    // У нас выполняется запрос объединяюший несколько таблиц,без этой строки  EntriesInPeriod теряет соответстве с запросом 
    //На одни же Id смотрели и одна попадала на другую    
    MySaveDataToDatabaseForList[1].ORDERBY_String = " ORDER BY [T].[TransactionDate],[T].[OA_TransactionsID],[E].[SequenceNumber]";
    MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true; 

    MySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT [OA_CostCentreID],[OA_CostCentreGroupID] FROM [OA_CostCentre]";
    MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true; 
    MySaveDataToDatabaseForList[3].SQL_SELECT_String = "SELECT [RegisterCurrenciesID2] FROM [OA_Parameters]";
    MySaveDataToDatabaseForList[3].TableIsNotForUpdate = true; 

    //Проверим не ввелись ли проводки по непроведенным документам
    if (ActiveDatabase.isDBCompactEdition)
        MySaveDataToDatabaseForList[4].SQL_SELECT_String = "SELECT TOP (1) [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    else
        MySaveDataToDatabaseForList[4].SQL_SELECT_String = "SELECT TOP 1 [T].[OA_TransactionsID],[E].[OA_EntriesID] " +
                                                              "FROM   [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                                                              "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    MySaveDataToDatabaseForList[4].WHERE_String = GetEntriesWHEREStringForRecalcPrimeCost(OA_AccountsID, pDPCCstruct)+
                                                      " AND [T].[DocumentalConfirm]=1";
    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                           MySaveDataToDatabaseForList,
                                           WorkingDataTableForList,
                                           ActiveDatabase.DBCeConnection,
                                           ref DBCeSqlCeDataAdapter,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.DBConnection,
                                           ref DBSqlDataAdapter,
                                           ActiveDatabase.oTrans,
                                           ActiveDatabase.CommandTimeout))
    {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                "Can not get data!",
                                MyDORVOTRO_Tools.ErrorDescription,
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    // Any probe row refuses the recalculation with warning 51173.
    if (WorkingDataTableForList[4].Rows.Count!=0)
    {
        ActiveDatabase.ErrorAdd(51173, 
                                "", 
                                ConstrErr(WorkingDataTableForList[4].Rows[0]["OA_TransactionsID"].ToString(),
                                          WorkingDataTableForList[4].Rows[0]["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);
        return false;
    }
    
    // Only the average method's state is set; the queue fields keep whatever they held.
    BalancesOnStartPeriod = WorkingDataTableForList[0];
    EntriesInPeriod = WorkingDataTableForList[1];
    CostCentresForGroupDetection = WorkingDataTableForList[2];
    if (WorkingDataTableForList[3].Rows.Count>0)
    SecondRegisterCurrency = WorkingDataTableForList[3].Rows[0][0].ToString();
    return true;    
}

/// <summary>
/// Walks the period entries in order, re-prices each write-off from the state built so far and then
/// applies the entry to the running balances; for FIFO and LIFO, receipts are added to the queue.
/// Each step reads EntriesInPeriod rows that earlier steps may have corrected in memory, so the row
/// order and the order of these calls must be kept. Returns false as soon as any step fails.
/// </summary>
private bool ReCalculateWriteOffValues()
{
    for (int i = 0; i < EntriesInPeriod.Rows.Count; i++)
    {
        // A write-off is a non-reverse entry with negative Stock; reverse entries with negative
        // Stock take the receipt path below.
        if (MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[i]["Stock"].ToString(), 8) < 0 &&
            !MyDORVOTRO_Tools.GetBooleanValue(EntriesInPeriod.Rows[i]["IsReverseEntry"].ToString()))
        {//Это проводка со списанием
            // A main write-off entry is not priced here; only the disassembly case is allowed, and
            // any other gives error 51170.
            if (MyDORVOTRO_Tools.GetBooleanValue(EntriesInPeriod.Rows[i]["MainEntry"].ToString()))
            {
                //************ Разукомпаниовка ******************
                if (EntriesInPeriod.Rows[i]["ActionInCaseDisbalance"].ToString() == "1")
                {
                    // Pending updates are written and main entries rebalanced first, so the
                    // database holds the corrected values before the transaction is loaded and
                    // re-saved.
                    if (!CorrectEntriesAndDisbalances()) return false;
                    if (!CorrentDesintagrationTransaction(MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[i]["OA_TransactionsID"].ToString()),
                                                          EntriesInPeriod.Rows[i]["OA_EntriesID"].ToString()))
                    { 
                        return false;
                    }
                }
                else
                {//Проводка по разукомпамнктовке нсписанию, при этом  запрет (ActionInCaseDisbalance<>0)
                    // Если проводка установлена как разукомпамнктовке по списанию то и проводка по списанию дожна быть установлена как разукомпамнктовка по списанию
                    ActiveDatabase.ErrorAdd(51170,
                                            "",
                                            ConstrErr(EntriesInPeriod.Rows[i]["OA_TransactionsID"].ToString(),
                                                      EntriesInPeriod.Rows[i]["OA_EntriesID"].ToString()),
                                            "",
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            GetType().Name,
                                            "SetEntryOA_StockUnitsID",
                                            "DORVOTRO_Accounting",
                                            0);

                    return false;
                }
            }
            else
            {
                // These receive the entry's equivalents from before the recalculation, while the
                // row itself receives the new ones.
                double CurrentEquivalent = 0;
                double CurrentEquivalent2 = 0;
                if (!CalculateWriteOffValue(i, ref CurrentEquivalent, ref CurrentEquivalent2))
                    return false;
                    // Moves the difference between the old and new cost onto the balance of the
                    // main entry's cost centre.
                    ReflectCorrectedRezultOnMainEntryBalance(i, CurrentEquivalent, CurrentEquivalent2);
            }
            
            // The row now holds the recalculated cost, so the running balance reflects it.
            ReflactOnBalances(i);
        }
        else
        {//Это проводка на оприходование или коррекция проводки со списанием
            if (EntriesInPeriod.Rows[i]["AmountCalculationType"].ToString() == "1")
            {//Это была проводка со списанием возвращенная в основное состояние                
                // Writes pending updates and rebalances before the returned write-off's
                // transaction is loaded and re-saved.
                if(!CorrectEntriesAndDisbalances()) return false;
                if (!CorrentReturnTheGoodsTransaction(MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[i]["OA_TransactionsID"].ToString()),
                                                      EntriesInPeriod.Rows[i]["OA_EntriesID"].ToString())) 
                { 
                    return false;
                }
            }
            //Помещение проводки в список Invoices
            switch (WriteOffMethod)
            {
                // Only the queue methods track receipts; the average method relies on balances
                // alone.
                case (int)AccountWriteOffMethodENUM.FIFO:
                case (int)AccountWriteOffMethodENUM.LIFO:
                    AddNewInvoiceOrExpence(i);
                break;
            }
            // Receipts and reverse entries change the running balance that average pricing
            // divides.
            ReflactOnBalances(i);

        }
    }
    return true;
}
/// <summary>
/// Applies the change in a write-off's cost to the balance of its main entry's cost centre, when
/// the main entry is among this account's period entries and that cost centre has a balance row.
/// CurrentEquivalent holds the write-off's old value and the row its new one, so the balance moves
/// by old minus new. Example: a write-off going from -50 to -60 adds 10 to that balance.
/// </summary>
private void ReflectCorrectedRezultOnMainEntryBalance(int EntriesIndex, double CurrentEquivalent, double CurrentEquivalent2)
{
    int MainEntryID = MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["MainEntryID"].ToString());
    int CurrentMainEntryIndex = MyDORVOTRO_Tools.FindInDataTable(EntriesInPeriod,"OA_EntriesID",MainEntryID.ToString(),EntriesIndex,true);
    if (CurrentMainEntryIndex != -1)
    {
       // Corrent on balance
       DataRow BalancesRow;
        // The balance row is found by the main entry's cost centre, not the write-off's.
        int BalancesIndex = MyDORVOTRO_Tools.FindInDataTable(BalancesOnStartPeriod, "OA_CostCentreID", EntriesInPeriod.Rows[CurrentMainEntryIndex]["OA_CostCentreID"].ToString(), 0, false);
        if (BalancesIndex != -1)
        {
            BalancesRow = BalancesOnStartPeriod.Rows[BalancesIndex];
            BalancesRow["Equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(BalancesRow["Equivalent"].ToString(), 8) +
                                                     CurrentEquivalent -
                                                     MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8), 8);
            BalancesRow["Equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue( BalancesRow["Equivalent2"].ToString(), 8) +
                                                     CurrentEquivalent2 -
                                                     MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8), 8);
            BalancesOnStartPeriod.AcceptChanges();
        }
    }
}
/// <summary>
/// Builds the detail text for an error about one entry: an account line when pAccountNumber is set,
/// then three values fetched from the database by ID, then the raw IDs. Each call runs three
/// single-value queries with the active transaction handles.
/// </summary>
private string ConstrErr(string OA_TransactionsID,string OA_EntriesID)
{
    return (pAccountNumber != "" ? "[<T>Account</T>]=" + pAccountNumber + "\n" : "") +
           "[<T>Transaction date</T>]=<D>" + MyDORVOTRO_Tools.GetValue("[TransactionDate]", "[OA_Transactions]", "[OA_TransactionsID]=" + OA_TransactionsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) +
                                   "</D>" +
            "\n[<T>Document number</T>]=" + MyDORVOTRO_Tools.GetValue("[TransactionsDate]", "[OA_Transactions]", "[OA_TransactionsID]=" + OA_TransactionsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) +
            "\n[<T>Entry number</T>]=" + MyDORVOTRO_Tools.GetValue("[SequenceNumber]", "[OA_Entries]", "[OA_EntriesID]=" + OA_EntriesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) +
            "\n[OA_TransactionsID]=" + OA_TransactionsID +
            "\n[OA_EntriesID]=" + OA_EntriesID;
}
/// <summary>
/// Reloads the transaction holding the disassembly entry, assigns its Credit stock cell to itself
/// and forces the stock check so that Update reruns the transaction's own amount calculation. The
/// equivalents it saves are then copied into the matching EntriesInPeriod rows for the later
/// balance and queue steps. Returns true without saving when the entry is not in EntriesListView,
/// and false when loading or saving fails.
/// </summary>
private bool CorrentDesintagrationTransaction(int OA_TransactionsID, string pOA_EntriesID)
{
    // A load failure ends the prime-cost run.
    if (!MyTransaction.Get(OA_TransactionsID, ActiveDatabase)) return false;
    int i = MyDORVOTRO_Tools.FindInDataTable(MyTransaction.EntriesListView, "OA_EntriesID", pOA_EntriesID, 0, false);
    if (i == -1) return true;
    //Записать без изменений чтобы вызвать коррекцию списания под разукомплектов 
    MyTransaction.EntriesListView.Rows[i]["Credit stock"] = MyTransaction.EntriesListView.Rows[i]["Credit stock"];
    MyTransaction.ForceCheckStockBalance = true;

    if (!MyTransaction.Update(true,false)) return false;
    // В результате перезаписи проводки по списанию или возврату в ней корректируется сумма.
    // Надо эту сумму откорректировать в таблице роводок. Но зачем ее там корректировать,
    // ведь в декомплетации она и не бет использоваться
    for (int k = 0; k < MyTransaction.EntriesDataTable.Rows.Count; k++)
    {
        // Entries of the transaction that are not in this account's period list are skipped.
        string ID = MyTransaction.EntriesDataTable.Rows[k]["OA_EntriesID"].ToString();
        int CurrentEntryIndex = MyDORVOTRO_Tools.FindInDataTable(EntriesInPeriod,"OA_EntriesID",ID,0,false);
        if (CurrentEntryIndex != -1)
        {
            // Later steps read these copied values instead of the ones loaded at the start.
            EntriesInPeriod.Rows[CurrentEntryIndex]["Equivalent"] = MyTransaction.EntriesDataTable.Rows[k]["Equivalent"];
            EntriesInPeriod.Rows[CurrentEntryIndex]["Equivalent2"] = MyTransaction.EntriesDataTable.Rows[k]["Equivalent2"];
        }
        EntriesInPeriod.AcceptChanges();
    }
    return true;
}
/// <summary>
/// Same re-save as for disassembly, but touching Debit stock; used for write-offs with
/// AmountCalculationType 1, and the saved equivalents are copied back into EntriesInPeriod.
/// </summary>
private bool CorrentReturnTheGoodsTransaction(int OA_TransactionsID, string pOA_EntriesID)
{
    if (!MyTransaction.Get(OA_TransactionsID, ActiveDatabase)) return false;
    int i = MyDORVOTRO_Tools.FindInDataTable(MyTransaction.EntriesListView, "OA_EntriesID", pOA_EntriesID, 0, false);
    if (i == -1) return true;
    //Записать без изменений чтобы вызвать коррекцию списания под разукомплектов 
    MyTransaction.EntriesListView.Rows[i]["Debit stock"] = MyTransaction.EntriesListView.Rows[i]["Debit stock"];
    MyTransaction.ForceCheckStockBalance = true;
    if (!MyTransaction.Update(true,false)) return false;
    for (int k = 0; k < MyTransaction.EntriesDataTable.Rows.Count; k++)
    {
        string ID = MyTransaction.EntriesDataTable.Rows[k]["OA_EntriesID"].ToString();
        int CurrentEntryIndex = MyDORVOTRO_Tools.FindInDataTable(EntriesInPeriod,"OA_EntriesID",ID,0,false);
        if (CurrentEntryIndex != -1)
        {
            EntriesInPeriod.Rows[CurrentEntryIndex]["Equivalent"] = MyTransaction.EntriesDataTable.Rows[k]["Equivalent"];
            EntriesInPeriod.Rows[CurrentEntryIndex]["Equivalent2"] = MyTransaction.EntriesDataTable.Rows[k]["Equivalent2"];
        }
    }
    EntriesInPeriod.AcceptChanges();
    return true;
}

/// <summary>
/// Puts a non-write-off entry into the receipt queue. A zero-quantity entry adds its equivalents to
/// the cost of its related receipt, a non-reverse entry with quantity becomes a new receipt, and a
/// reverse entry adjusts its related receipt. A zero-quantity entry whose receipt is not found only
/// adds warning 51063. Returns true in every path, and the caller ignores the result.
/// </summary>
private bool AddNewInvoiceOrExpence(int EntriesIndex)
{
    //Проверим есть ли такая проводка в таблице
           
    if (MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(),8) == 0)
    {//Это еще не созданная проводка в формате OA_Entries.OA_TransactionsID<>0 приходная проводка стание чего либо но это не сторно

        string RelatedOA_EntriesID = EntriesInPeriod.Rows[EntriesIndex]["RelatedOA_EntriesID"].ToString();
        // An empty RelatedOA_EntriesID goes straight to the warning.
        if (RelatedOA_EntriesID != "")
        {
            int Index = MyDORVOTRO_Tools.FindInDataTable(Invoices, "OA_EntriesID", EntriesInPeriod.Rows[EntriesIndex]["RelatedOA_EntriesID"].ToString(), 0, false);
            if (Index != -1)
            {
                //Recalculate equivalent on Balance Amount is right calculated. Not need to change
                //yet recalculete equivalrnt on Window.If flag forceCheckBalance is set and NewRecord is equal to false and amount calculation is free
                Invoices.Rows[Index]["ActualAmount"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[Index]["ActualAmount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8);
                Invoices.Rows[Index]["ActualAmount2"] = MyDORVOTRO_Tools.GetDoubleValue(Invoices.Rows[Index]["ActualAmount2"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8);
                return true;
            }
        }
        ActiveDatabase.ErrorAdd(51063,
                                "",
                                ConstrErr(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString(),
                                          EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                MyDORVOTRO_Tools.ErrorCommand,
                                ErrorTypeENUM.ErrorType_Warning,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "ListRefresh",
                                "DORVOTRO_Accounting",
                                0);            
    }
    else
    {
        // A non-reverse entry with quantity becomes a new receipt.
        if (!MyDORVOTRO_Tools.GetBooleanValue(EntriesInPeriod.Rows[EntriesIndex]["IsReverseEntry"].ToString()))
        {
            AddNewInvoice(EntriesIndex);           
        }
        else
        {
            CorrectInvoice(EntriesIndex);
        }
    }
    Invoices.AcceptChanges();
    return true;
}
/// <summary>
/// Appends the entry as a new receipt whose remaining Stock and InvoiceQuantity both start at the
/// entry's Stock. Its position in the table does not matter, because every consumer selects with
/// its own sort by date and transaction ID.
/// </summary>
private void AddNewInvoice(int EntriesIndex)
{
    // Rows.Add() appends an empty row that is then filled column by column.
    Invoices.Rows.Add();
    int InvoicesIndex = Invoices.Rows.Count - 1;
    Invoices.Rows[InvoicesIndex]["TransactionDate"] = EntriesInPeriod.Rows[EntriesIndex]["TransactionDate"];
    Invoices.Rows[InvoicesIndex]["OA_EntriesID"] = EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"];
    Invoices.Rows[InvoicesIndex]["OA_TransactionsID"] = EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"];
    Invoices.Rows[InvoicesIndex]["OA_CostCentreID"] = EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"];
    Invoices.Rows[InvoicesIndex]["InvoiceQuantity"] = EntriesInPeriod.Rows[EntriesIndex]["Stock"];
    Invoices.Rows[InvoicesIndex]["Stock"] = EntriesInPeriod.Rows[EntriesIndex]["Stock"];
    Invoices.Rows[InvoicesIndex]["ActualAmount"] = EntriesInPeriod.Rows[EntriesIndex]["Equivalent"];
    Invoices.Rows[InvoicesIndex]["ActualAmount2"] = EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"];
}
/// <summary>
/// Adds a reverse entry's equivalents and quantity onto the receipt named by RelatedOA_EntriesID,
/// changing the remaining Stock and InvoiceQuantity by the same amount. Example: a receipt with 6
/// of 10 units left costing 100, corrected by -2 and -20, becomes 4 of 8 costing 80. With no
/// receipts at all it returns without a warning; otherwise an unmatched entry adds warning 51063.
/// </summary>
private void CorrectInvoice(int EntriesIndex)
{
    if (Invoices.Rows.Count == 0) return ;
    string RelatedOA_EntriesID = EntriesInPeriod.Rows[EntriesIndex]["RelatedOA_EntriesID"].ToString();
    if (RelatedOA_EntriesID != "")
    {
        int InvoicesIndex = MyDORVOTRO_Tools.FindInDataTable(Invoices, "OA_EntriesID", RelatedOA_EntriesID, 0, false);
        if (InvoicesIndex != -1)
        {
            //Корректируем проводку с партией уже создана
            double Amount = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8);
            double Amount2 = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8);
            double Stock = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8);
            // InvoiceQuantity changes by the same Stock as the remaining quantity.
            double InvoiceQuantity = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8);

            DataRow InvoicesRow = Invoices.Rows[InvoicesIndex];
            InvoicesRow["ActualAmount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesRow["ActualAmount"].ToString(), 8) + Amount, 8);
            InvoicesRow["ActualAmount2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesRow["ActualAmount2"].ToString(), 8) + Amount2, 8);
            InvoicesRow["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesRow["Stock"].ToString(), 8) + Stock, 8);
            InvoicesRow["InvoiceQuantity"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesRow["InvoiceQuantity"].ToString(), 8) + InvoiceQuantity, 8);
            Invoices.AcceptChanges();
            return;
        }
    }
        ActiveDatabase.ErrorAdd(51063,
                            "",
                            ConstrErr(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString(),
                                      EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                            MyDORVOTRO_Tools.ErrorCommand,
                            ErrorTypeENUM.ErrorType_Warning,
                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                            GetType().Name,
                            "ListRefresh",
                            "DORVOTRO_Accounting",
                            0);            
}


/// <summary>
/// Adds an entry's Stock, Equivalent and Equivalent2 to its cost centre's running balance, creating
/// the row when the cost centre had no opening balance, with rounding to 8 places after each
/// addition. Example: 10 units costing 150 and a write-off of -4 costing -60 leave 6 units costing
/// 90. Returns true in every path.
/// </summary>
private bool ReflactOnBalances(int EntriesIndex)
{
    DataRow NewBalanceRow;
    int BalancesIndex = MyDORVOTRO_Tools.FindInDataTable(BalancesOnStartPeriod, "OA_CostCentreID", EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"].ToString(), 0, false);
    if (BalancesIndex == -1)
    {
        NewBalanceRow = BalancesOnStartPeriod.NewRow();
        NewBalanceRow["OA_CostCentreID"] = EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"];
    }
    else
    {
        NewBalanceRow = BalancesOnStartPeriod.Rows[BalancesIndex];
    }
    NewBalanceRow["Equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewBalanceRow["Equivalent"].ToString(), 8) +
                                             MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8), 8);
    NewBalanceRow["Equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewBalanceRow["Equivalent2"].ToString(), 8) +
                                             MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8), 8);
    NewBalanceRow["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewBalanceRow["Stock"].ToString(), 8) +
                                         MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8), 8);
    // A new row is added only after its values are filled.
    if (BalancesIndex == -1) BalancesOnStartPeriod.Rows.Add(NewBalanceRow);
    BalancesOnStartPeriod.AcceptChanges();
    return true;
}
/// <summary>
/// Compares the write-off quantity with the running stock of the entry's own cost centre, not its
/// group, and records the entry ID in MinusSadoOA_EntriesIDs when the quantity is larger. Example:
/// stock 3 and Stock -5 give 5 &gt; 3, so the ID is added.
/// </summary>
private bool CheckCurenctStockByCostCentre(int EntriesIndex)
{
    string CurrentStock = MyDORVOTRO_Tools.GetValueFromDataTable(BalancesOnStartPeriod, "Stock", "OA_CostCentreID", EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"].ToString(), 0);
    if (MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8) * -1 > MyDORVOTRO_Tools.GetDoubleValue(CurrentStock, 8))
    {
        // The comma is added before every ID except the first.
        MinusSadoOA_EntriesIDs += (MinusSadoOA_EntriesIDs == "" ? "" : ",") + EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString();
        return false;
    }
    return true;
}
/// <summary>
/// Re-prices one write-off from the current queue or balances and writes the result both to the
/// database and to the in-memory row. On return the ref parameters hold the entry's equivalents
/// from before the recalculation, not the new ones. Returns false when the queue cannot cover the
/// quantity or a statement fails.
/// </summary>
private bool CalculateWriteOffValue(int EntriesIndex, ref double PrevEntryEquivalent, ref double PrevEntryEquivalent2)
{
    //"Equivalent" и "Stock" имеют отрицательный знак
    
    PrevEntryEquivalent = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8);
    PrevEntryEquivalent2 = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8);
    
    // Only records a shortfall; the result is not used and pricing goes on.
    CheckCurenctStockByCostCentre(EntriesIndex);

    double CurrentStock = 0;
    double CurrentEquivalent = 0;
    double CurrentEquivalent2 = 0;
    double Equivalent = 0;
    double Equivalent2 = 0;
    switch (WriteOffMethod)
    {
        case (int)AccountWriteOffMethodENUM.FIFO:
            // The negative Stock goes in and a negative cost comes back.
            CurrentStock = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8);
            if (!GetFIFOBalanceByGroup(EntriesIndex, ref CurrentStock, ref CurrentEquivalent, ref CurrentEquivalent2)) 
                return false;
            Equivalent = CurrentEquivalent;
            Equivalent2 = CurrentEquivalent2;
            break;
        case (int)AccountWriteOffMethodENUM.LIFO:
            CurrentStock = MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8);
            // The LIFO routine needs the write-off's transaction ID and date to pick only receipts
            // that came before it.
            int WriOffOA_TransactionsID = MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString());
            DateTime WrieOffDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)EntriesInPeriod.Rows[EntriesIndex]["TransactionDate"],true);
            if (!GetLIFOBalanceByGroup(EntriesIndex, WriOffOA_TransactionsID, WrieOffDate, ref CurrentStock, ref CurrentEquivalent, ref CurrentEquivalent2)) 
                return false;
            Equivalent = CurrentEquivalent;
            Equivalent2 = CurrentEquivalent2;
            break;
        case (int)AccountWriteOffMethodENUM.Avarage:
            GetAVARAGEBalanceByGroup(EntriesIndex, ref CurrentStock, ref CurrentEquivalent, ref CurrentEquivalent2);
            //Равновесие между через проводку меняется всегда
            if (CurrentStock != 0)
            {                
                // Average cost: the write-off takes the same share of the pooled cost as of the
                // pooled stock. Example: a pool of 10 units costing 150 and Stock -4 give -60. An
                // empty pool leaves both equivalents at 0.
                Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8) * CurrentEquivalent / CurrentStock, 8);
                Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Stock"].ToString(), 8) * CurrentEquivalent2 / CurrentStock, 8);
            }
            break;
    }
    double Amount = 0;
    // In the second register currency Amount is Equivalent2; otherwise it is Equivalent divided by
    // the entry's stored Rate. Example: Equivalent -60 at Rate 2 gives Amount -30.
    if (EntriesInPeriod.Rows[EntriesIndex]["OA_CurrenciesID"].ToString() == SecondRegisterCurrency)
    {
        Amount = Equivalent2;
    }
    else
    {
        Amount = Equivalent / MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Rate"].ToString(),8);
    }
    // Only changed entries are written and flagged for main-entry rebalancing.
    if (Equivalent != MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent"].ToString(), 8) ||
        Equivalent2 != MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"].ToString(), 8) ||
        Amount !=  MyDORVOTRO_Tools.GetDoubleValue(EntriesInPeriod.Rows[EntriesIndex]["Amount"].ToString(), 8))
    {
        EntriesInPeriod.Rows[EntriesIndex]["NeedsDisbalanceCorrection"] = 1;//Признак того что была корректировка
        SQLCommand += "UPDATE OA_Entries SET " +                            
                                          "Amount=" + MyDORVOTRO_Tools.SQLNumber(Amount.ToString()) +
                                          ",Equivalent=" + MyDORVOTRO_Tools.SQLNumber(Equivalent.ToString()) +
                                          ",Equivalent2=" + MyDORVOTRO_Tools.SQLNumber(Equivalent2.ToString()) +
                                     " WHERE OA_EntriesID=" + MyDORVOTRO_Tools.SQLNumber(EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString());
        
        if (!UpdateDatabaseCompactEdition()) return false;
    }
    // The new values are stored in memory in every case, because ReflactOnBalances and the
    // main-entry adjustment read them next.
    EntriesInPeriod.Rows[EntriesIndex]["Equivalent"] = Equivalent;
    EntriesInPeriod.Rows[EntriesIndex]["Equivalent2"] = Equivalent2;
    EntriesInPeriod.AcceptChanges();
    return true;

}
/// <summary>
/// Prices a write-off by taking its quantity from the newest receipts of the cost-centre group that
/// came before it: receipts dated earlier, or on the same date with a lower transaction ID. Each
/// slice costs the receipt's unit cost times its quantity, rounded to 8 places, and is recorded in
/// OA_FIFOLIFO. Example: -5 against an older receipt with 2 of 10 units left costing 100 and a
/// newer one with 4 of 4 costing 60 takes 60 plus 10 and returns -70. Too little stock adds error
/// 51042, zeroes the results and returns false.
/// </summary>
private bool GetLIFOBalanceByGroup(int EntriesIndex, int WriOffOA_TransactionsID, DateTime WrieOffDate, ref double CurrentStock, ref double CurrentEquivalent, ref double CurrentEquivalent2)
{    
    // Receipts of every cost centre in the entry's group form one pool.
    string CostCentresIDsForQuery = GetCostCentreIDsByGroup(MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"].ToString()));
    // Only receipts with stock left are considered, sorted so the newest is last.
    DataRow[] CurrentCostCentreInvoices = Invoices.Select("[Stock]>0 AND [OA_CostCentreID] IN (" + CostCentresIDsForQuery + ")","[TransactionDate],[OA_TransactionsID]");
    // RemainStock is the positive quantity still to price; Equivalent's starting value is replaced
    // before use.
    double RemainStock = CurrentStock * -1;
    double Equivalent = CurrentEquivalent * -1;
    double Equivalent2 = CurrentEquivalent2 * -1;
    for (int k = CurrentCostCentreInvoices.Length-1; k >= 0; k--)
    {
        if (RemainStock > 0)
        {
            int i = DateTime.Compare(DateTime.Parse(CurrentCostCentreInvoices[k]["TransactionDate"].ToString()), WrieOffDate);
            
            if (i < 0 ||
                (i == 0 && MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()) < WriOffOA_TransactionsID))
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) < RemainStock)
                {
                    // A receipt smaller than what remains is used up whole, so its whole remaining
                    // Stock is priced and linked.
                    Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8), 8);
                    Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8), 8);
                        // Each slice is linked to its write-off in OA_FIFOLIFO; a failed statement
                        // ends the pricing.
                        if (!ReflactInFIFOLIFOTable(MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_EntriesID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["SequenceNumber"].ToString()),
                                                MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8),
                                                Equivalent,
                                                Equivalent2,
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["SequenceNumber"].ToString()))) return false; 
                    // CurrentEquivalent accumulates positive slice costs.
                    CurrentEquivalent += Equivalent;
                    CurrentEquivalent2 += Equivalent2;
                    RemainStock -= MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8);
                    RemainStock = Math.Round(RemainStock, 8);
                    // Emptying the receipt in place makes later write-offs skip it.
                    CurrentCostCentreInvoices[k]["Stock"] = 0;
                }
                else
                {
                    // The last slice takes only the remaining quantity and leaves the rest on the
                    // receipt.
                    Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * RemainStock, 8);
                    Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * RemainStock, 8);
                    if (!ReflactInFIFOLIFOTable(MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_EntriesID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["SequenceNumber"].ToString()),
                                                RemainStock,
                                                Equivalent,
                                                Equivalent2,
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                                MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["SequenceNumber"].ToString()))) return false; 
                    CurrentEquivalent += Equivalent;
                    CurrentEquivalent2 += Equivalent2;
                    CurrentCostCentreInvoices[k]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) - RemainStock;
                    RemainStock = 0;
                    break;
                }
            }
            
        }
    }

    // Quantity left over means the group lacked stock for this write-off.
    if (RemainStock > 0)
    {
        CurrentEquivalent = 0;
        CurrentEquivalent2 = 0;
        ActiveDatabase.ErrorAdd(51042,
                                "",
                                ConstrErr(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString(),
                                          EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                "",
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "SetEntryOA_StockUnitsID",
                                "DORVOTRO_Accounting",
                                0);

        return false;
    }
    // Costs were summed as positive amounts; the sign is flipped to match the negative write-off.
    CurrentEquivalent = CurrentEquivalent * -1;
    CurrentEquivalent2 = CurrentEquivalent2 * -1;
    Invoices.AcceptChanges();
    return true;
}
/// <summary>
/// Same slicing as the LIFO routine, but from the oldest receipt of the group forward and with no
/// date test; receipts of the period join the queue only as their entries are reached. Example: -5
/// against an older receipt with 2 of 10 units left costing 100 and a newer one with 4 of 4 costing
/// 60 takes 2 at 10 and 3 at 15 and returns -65. Too little stock adds error 51042 and returns
/// false.
/// </summary>
private bool GetFIFOBalanceByGroup(int EntriesIndex, ref double CurrentStock, ref double CurrentEquivalent, ref double CurrentEquivalent2)
{    
    string CostCentresIDsForQuery = GetCostCentreIDsByGroup(MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"].ToString()));
    // Only receipts with stock left, oldest first.
    DataRow[] CurrentCostCentreInvoices = Invoices.Select("[Stock]>0 AND [OA_CostCentreID] IN (" + CostCentresIDsForQuery + ")","[TransactionDate],[OA_TransactionsID]");
    double RemainStock = CurrentStock * -1;
    double Equivalent = CurrentEquivalent * -1;
    double Equivalent2 = CurrentEquivalent2 * -1;
    //Есть еще один кейс который мы пока игнорируем это операции приходов и расходов от разных дат, в
    //корректировках.Так бывать не должно,да и по логике деньги должны за один день поступать за, скажем, январь,
    //а обратно возвращаться за март.Но в случае если возникнет необходимость
    //потребуется развести по группа корректирующие проводки отсортированные по началу периода и по концу и заняться этим. 
    
    for (int k = 0; k < CurrentCostCentreInvoices.Length; k++)
    {
        if (RemainStock > 0)
        {

            if (MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8) < RemainStock)
            {
                // A whole remaining receipt costs unit cost times its remaining Stock.
                Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8), 8);
                Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8), 8);

                if (!ReflactInFIFOLIFOTable(MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_EntriesID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["SequenceNumber"].ToString()),
                                            MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8),
                                            Equivalent,
                                            Equivalent2,
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["SequenceNumber"].ToString()))) return false; 

                // A receipt whose InvoiceQuantity is not positive still gives up stock and is
                // linked in OA_FIFOLIFO, but adds no cost.
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(),8)>0)//Задача этого извратного условия отсечь из FIFO queue возвратные проводки
                {
                    CurrentEquivalent += Equivalent;
                    CurrentEquivalent2 += Equivalent2;
                }
                RemainStock -= MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(), 8);
                RemainStock = Math.Round(RemainStock, 8);
                CurrentCostCentreInvoices[k]["Stock"] = 0;
            }
            else
            {
                Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * RemainStock, 8);
                Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["ActualAmount2"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["InvoiceQuantity"].ToString(), 8) * RemainStock, 8);
                if (!ReflactInFIFOLIFOTable(MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_TransactionsID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["OA_EntriesID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(CurrentCostCentreInvoices[k]["SequenceNumber"].ToString()),
                                            RemainStock,
                                            Equivalent,
                                            Equivalent2,
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                            MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["SequenceNumber"].ToString()))) return false;

                if (RemainStock > 0)//Задача этого извратного условия отсечь из FIFO queue возвратные проводки
                {
                    CurrentEquivalent += Equivalent;
                    CurrentEquivalent2 += Equivalent2;
                }
                // The receipt keeps what is left after the last slice.
                CurrentCostCentreInvoices[k]["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentCostCentreInvoices[k]["Stock"].ToString(),8) - RemainStock;
                RemainStock = 0;
                break;
            }
        }
    }

    // Leftover quantity gives error 51042, and the caller aborts the run.
    if (RemainStock > 0)
    {
        CurrentEquivalent = 0;
        CurrentEquivalent2 = 0;
        ActiveDatabase.ErrorAdd(51042,
                                "",
                                ConstrErr(EntriesInPeriod.Rows[EntriesIndex]["OA_TransactionsID"].ToString(),
                                          EntriesInPeriod.Rows[EntriesIndex]["OA_EntriesID"].ToString()),
                                "",
                                ErrorTypeENUM.ErrorType_Error,
                                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                GetType().Name,
                                "SetEntryOA_StockUnitsID",
                                "DORVOTRO_Accounting",
                                0);

        return false;
    }
    CurrentEquivalent = CurrentEquivalent * -1 ;
    CurrentEquivalent2 = CurrentEquivalent2 * -1;
    Invoices.AcceptChanges();
    return true;
}
/// <summary>
/// Keeps one OA_FIFOLIFO link per write-off entry and receipt entry. An existing link gets its
/// OA_TransactionsID back, marking it as still produced, and is updated only when Stock or an
/// equivalent changed; a missing link is inserted. InvoiceSequenceNumber is stored only when the
/// receipt and the write-off share a transaction, otherwise NULL. Returns false only when running a
/// statement fails.
/// </summary>
private bool ReflactInFIFOLIFOTable(int InvoiceOA_TransactionsID, int InvoiceOA_EntriesID, int InvoiceSequenceNumber,double Stock,double Equivalent,double Equivalent2,int OA_TransactionsID,int OA_EntriesID,int SequenceNumber)
{
    // Matches by write-off entry and receipt entry; only the first match is used.
    DataRow[] FIFOLIFORows = FIFOLIFOInPeriod.Select("[OA_EntriesID]='" + OA_EntriesID + "' AND [InvoiceOA_EntriesID]='" + InvoiceOA_EntriesID + "'");
    if (FIFOLIFORows.Length > 0)
    {
        // Restoring the ID keeps RemoveRedundentFIFOLIFO from deleting this link.
        FIFOLIFORows[0]["OA_TransactionsID"] = OA_TransactionsID;
        FIFOLIFOInPeriod.AcceptChanges();
        //Надо проверить не изменились ли суммы ранее сохраненной записи 
        if (MyDORVOTRO_Tools.GetDoubleValue(FIFOLIFORows[0]["Stock"].ToString(), 8) != Stock ||
            MyDORVOTRO_Tools.GetDoubleValue(FIFOLIFORows[0]["Equivalent"].ToString(), 8) != Equivalent ||
            MyDORVOTRO_Tools.GetDoubleValue(FIFOLIFORows[0]["Equivalent2"].ToString(), 8) != Equivalent2)
        {
            // An UPDATE is queued only when the stored slice differs.
            SQLCommand += "UPDATE OA_FIFOLIFO SET Stock=" + MyDORVOTRO_Tools.SQLNumber(Stock.ToString()) +
                                              " ,Equivalent=" + MyDORVOTRO_Tools.SQLNumber(Equivalent.ToString()) +
                                              " ,Equivalent2=" + MyDORVOTRO_Tools.SQLNumber(Equivalent2.ToString()) +
                                         " WHERE OA_FIFOLIFOID=" + MyDORVOTRO_Tools.SQLNumber(FIFOLIFORows[0]["OA_FIFOLIFOID"].ToString());
            if (!UpdateDatabaseCompactEdition()) return false; 
        }
        return true;
    }
    // A new link for a slice not seen before.
    SQLCommand += "INSERT INTO OA_FIFOLIFO (InvoiceOA_EntriesID,InvoiceSequenceNumber,Stock,Equivalent,Equivalent2,OA_TransactionsID,OA_EntriesID,SequenceNumber) " +
                           "VALUES (" + MyDORVOTRO_Tools.SQLNumber(InvoiceOA_EntriesID.ToString()) + "," +
                                        (InvoiceOA_TransactionsID == OA_TransactionsID ? MyDORVOTRO_Tools.SQLNumber(InvoiceSequenceNumber.ToString()) : "NULL") + "," +  //для случая если это декомпанентка по возрату
                                        MyDORVOTRO_Tools.SQLNumber(Stock.ToString()) + "," +
                                        MyDORVOTRO_Tools.SQLNumber(Equivalent.ToString()) + "," +
                                        MyDORVOTRO_Tools.SQLNumber(Equivalent2.ToString()) + "," +
                                        MyDORVOTRO_Tools.SQLNumber(OA_TransactionsID.ToString()) + "," +
                                        MyDORVOTRO_Tools.SQLNumber(OA_EntriesID.ToString()) + "," +
                                        MyDORVOTRO_Tools.SQLNumber(SequenceNumber.ToString())  + ") ";
    if (!UpdateDatabaseCompactEdition()) return false;                                        
    return true;
}
/// <summary>
/// Adds the running balances of every cost centre in the entry's group, or of its own cost centre
/// when the group ID is not positive, into the ref totals, which the caller starts at zero.
/// </summary>
private void GetAVARAGEBalanceByGroup(int EntriesIndex, ref double CurrentStock, ref double CurrentEquivalent, ref double CurrentEquivalent2)
{
    if (MyDORVOTRO_Tools.GetIntValue(EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreGroupID"].ToString()) > 0)
    {
        DataRow[] GroupCCIDs = CostCentresForGroupDetection.Select("[OA_CostCentreGroupID]='" + EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreGroupID"].ToString() + "'");
        for (int i = 0; i < GroupCCIDs.Length; i++)
        {
            GetAVARAGEBalance(GroupCCIDs[i]["OA_CostCentreID"].ToString(), ref CurrentStock, ref CurrentEquivalent, ref CurrentEquivalent2);
        }
    }
    else
    {
        GetAVARAGEBalance(EntriesInPeriod.Rows[EntriesIndex]["OA_CostCentreID"].ToString(), ref CurrentStock, ref CurrentEquivalent, ref CurrentEquivalent2);
    }
}

/// <summary>
/// Adds one cost centre's running balance to the totals; a cost centre without a balance row adds
/// nothing.
/// </summary>
private void GetAVARAGEBalance(string pOA_CostCentreID, ref double CurrentStock, ref double CurrentEquivalent, ref double CurrentEquivalent2)
{
    int BalancesIndex = MyDORVOTRO_Tools.FindInDataTable(BalancesOnStartPeriod, "OA_CostCentreID", pOA_CostCentreID, 0, false);
    if (BalancesIndex != -1)
    {
        CurrentStock += MyDORVOTRO_Tools.GetDoubleValue(BalancesOnStartPeriod.Rows[BalancesIndex]["Stock"].ToString(), 8);
        CurrentEquivalent += MyDORVOTRO_Tools.GetDoubleValue(BalancesOnStartPeriod.Rows[BalancesIndex]["Equivalent"].ToString(), 8);
        CurrentEquivalent2 += MyDORVOTRO_Tools.GetDoubleValue(BalancesOnStartPeriod.Rows[BalancesIndex]["Equivalent2"].ToString(), 8);
    }
}

/// <summary>
/// Columns for the currency recalculation; FieldInt is read under the name
/// NeedsDisbalanceCorrection and serves as the in-memory rebalancing flag.
/// </summary>
private string ConstrucesEntriesSELECTForRecalcEquivalens()
{
    string SQLCommand =
       "SELECT " +
       "[T].[TransactionDate]," +
       "[T].[OA_TransactionsID]," +
       "[E].[OA_EntriesID]," +
       "[E].[MainEntry]," +
       "[E].[Rate]," +
       "[E].[Rate2]," +
       "[E].[MainEntryID]," +
       "[E].[ActionInCaseDisbalance]," +
       "[E].[AmountCalculationType]," +
       "[E].[IsRateFixed]," +
       "[E].[FieldInt] AS [NeedsDisbalanceCorrection]," +
       "[E].[Amount]," +
       "[E].[Equivalent]," +
       "[E].[Equivalent2] " +
   " FROM [OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                 "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID] ";
    return SQLCommand;
}
/// <summary>
/// Limits the currency recalculation to non-main entries whose rate is not fixed, from non-delayed
/// transactions in the half-open period; main entries are rebuilt afterwards from their dependents.
/// </summary>
private string GetEntriesWHEREStringForRecalcEquivalens(String OA_CurrecniesIDi, DPCCstruct pDPCCstruct)
{
    return " WHERE [E].[OA_CurrenciesID]=" + OA_CurrecniesIDi + 
                          " AND [E].[MainEntry]=0" +
                          " AND [E].[IsRateFixed]=0" +                            
                               " AND [T].[Delay]=0 " +
                        " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
}
/// <summary>
/// Probe filter: write-off entries of the account from non-delayed transactions with
/// DocumentalConfirm=1 inside the period.
/// </summary>
private string GetEntriesWHEREStringForRecalcPrimeCost(int OA_AccountsID, DPCCstruct pDPCCstruct)
{
    return " WHERE [E].[OA_AccountsID]=" + OA_AccountsID.ToString() +
                          " AND [T].[DocumentalConfirm]=1" +
                          " AND [E].[Stock]<0" +
                               " AND [T].[Delay]=0 " +
                        " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
}
/// <summary>
/// Opening balance per cost centre: sums of Stock and both equivalents over the account's leaf row
/// of type 0, for non-delayed transactions dated before the period start.
/// </summary>
private string ConstrucesEntriesSELECTForBalances(string AccountNumber, DPCCstruct pDPCCstruct)
{
    string SQLCommand =
     "SELECT " +
                 "SUM([E].[Stock]) AS [Stock]," +
                 "SUM([E].[Equivalent]) AS Equivalent," +
                 "SUM([E].[Equivalent2]) AS [Equivalent2],E.OA_CostCentreID " +
             "FROM [OA_Accounts] AS [A] " +
             "RIGHT JOIN " +
                 "([OA_Transactions] AS [T] " +
                 "RIGHT JOIN [OA_Entries] AS [E] " +
                 "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) " +
                 "ON [A].[OA_AccountsID] = [E].[OA_AccountsID] " +
             "WHERE [A].[Account]=N'" + AccountNumber.Replace("'", "''") + "'" +
                   " AND [A].[Type]=0 AND [A].[Leaf]=1 " +
                   " AND [T].[Delay]=0 " +
                   " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                   " GROUP BY [E].[OA_CostCentreID]";
    return SQLCommand;
}
/// <summary>
/// Columns of the period entries, with the cost-centre group joined in for average pricing; the
/// loaders supply the WHERE and ORDER BY separately.
/// </summary>
private string ConstructEntriesSELECTString(string AccountNumber, DPCCstruct pDPCCstruct)
{
    string SQLCommand =
       "SELECT " +
       "[T].[TransactionDate]," +
       "[T].[OA_TransactionsID]," +
       "[E].[OA_EntriesID]," +
       "[E].[MainEntry]," +
       "[E].[Rate]," +
       "[E].[Rate2]," +
       "[E].[MainEntryID]," +
       "[E].[OA_TransactionsID]," +
       "[E].[ActionInCaseDisbalance]," +
       "[E].[AmountCalculationType]," +
       "[E].[OA_CurrenciesID]," +
       "[E].[OA_CostCentreID]," +
       "[C].[OA_CostCentreGroupID]," +
       "[E].[AmountCalculationType]," +
       "[E].[SequenceNumber]," +
       "[E].[RelatedOA_EntriesID]," +
       "[E].[FieldInt] AS [NeedsDisbalanceCorrection]," +
       "[E].[Amount]," +
       "[E].[Equivalent]," +
       "[E].[Equivalent2]," +
       "[E].[Stock]," +
       "[E].[RelatedOA_EntriesID] AS [RelatedOA_EntriesID]," +
       "[E].[IsReverseEntry] AS [IsReverseEntry] " +
      " FROM [OA_CostCentre] AS [C] RIGHT JOIN ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  " +
                "ON [T].[OA_TransactionsID] = [E].[OA_TransactionsID]) " +
                "ON [C].[OA_CostCentreID] = [E].[OA_CostCentreID] ";
    return SQLCommand;
}
/// <summary>
/// Existing OA_FIFOLIFO links whose write-off entry belongs to the account and to a non-delayed
/// transaction inside the period.
/// </summary>
private string ConstructFIFOLIFOSELECTString(string AccountNumber, DPCCstruct pDPCCstruct)
{
    string SQLCommand = "SELECT [F].[OA_FIFOLIFOID],[F].[Stock],[F].[Equivalent],[F].[Equivalent2],[F].[InvoiceOA_EntriesID],[F].[SequenceNumber],[F].[OA_EntriesID],[F].[OA_TransactionsID],[F].[InvoiceSequenceNumber] " +
                        " FROM [OA_Transactions] AS [T] " +
                               "RIGHT JOIN " +
                              "([OA_Accounts] AS [A] " +
                               "RIGHT JOIN " +
                               "([OA_Entries] AS [E] " +
                               "RIGHT JOIN [OA_FIFOLIFO] AS [F]  " +
                               "ON [E].[OA_EntriesID]=[F].[OA_EntriesID])  " +
                               "ON [A].[OA_AccountsID]=[E].[OA_AccountsID]) " +
                               "ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]" +
                        "WHERE [T].[Delay]=0  " +
                        " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [A].[Account]=N'" + AccountNumber.Replace("'", "''") + "' ";
    return SQLCommand;
}

/// <summary>
/// Period entries of the account's leaf row of type 0 from non-delayed transactions; the account
/// number is quoted for the N'' literal.
/// </summary>
private string GetEntriesWHEREString(string AccountNumber, DPCCstruct pDPCCstruct)
{
    return " WHERE [E].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + AccountNumber.Replace("'", "''") + "' AND [Type]=0 AND [Leaf]=1) " +                         
                               " AND [T].[Delay]=0 " +
                        " AND [T].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
}
/// <summary>
/// The batch must run before rebalancing, because CorrectDisbalances reads the dependents' sums
/// from the database and then clears SQLCommand.
/// </summary>
private bool CorrectEntriesAndDisbalances()
{
    if (!CorrectEntries()) return false;
    if (!CorrectDisbalances()) return false;
    return true;
}
/// <summary>
/// On Compact Edition the statements already ran one by one, so this only flushes on SQL Server.
/// </summary>
private bool CorrectEntries()
{
    if (!UpdateDatabaseMSSQL()) return false;
    return true;
}

/// <summary>
/// Writes one OA_Log row per currency transaction, with the time, user, lOA_AccountsID as RecordID
/// and the whole CurrenciesIDs list and period as comment. Quotes are stripped from the SQL date
/// literals so that they fit inside the quoted comment; the command's result is not checked.
/// </summary>
private void SaveRecalculateEquivalensLog()
{
    MyDORVOTRO_Tools.RunSQLCommand("INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])VALUES " +
                            "('Recalculate Equivalens','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + ActiveDatabase.OA_UsersID + ",'RecalculateWriteOff','OA_Accounts'," +
                            MyDORVOTRO_Tools.SQLNumber(lOA_AccountsID.ToString()) + ",'[OA_CurrenciesID]="+CurrenciesIDs.Replace("'", "''")+". [Period]=" + MyDORVOTRO_Tools.SQLDateTime(StartDate, ActiveDatabase.isDBCompactEdition).Replace("'", "") +
                            " - " + MyDORVOTRO_Tools.SQLDateTime(EndDate, ActiveDatabase.isDBCompactEdition).Replace("'", "") + "')",
                            ActiveDatabase.DBCeConnection,
                            ActiveDatabase.DBConnection,
                            ActiveDatabase.ConnectionTimeout,
                            true,
                            ActiveDatabase.oCeTrans,
                            ActiveDatabase.oTrans,
                            0, "", "", 0);
}
/// <summary>
/// Same log row for the prime-cost run, with the account number inside a Unicode comment literal.
/// </summary>
private void SaveRecalculateWriteoffLog()
{
    MyDORVOTRO_Tools.RunSQLCommand("INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])VALUES " +
                            "('Recalculate writeoff','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + ActiveDatabase.OA_UsersID + ",'RecalculateWriteOff','OA_Accounts'," +
                            MyDORVOTRO_Tools.SQLNumber(lOA_AccountsID.ToString()) + ",N'[Account]=" + pAccountNumber.Replace("'", "''")+". [Period]=" + MyDORVOTRO_Tools.SQLDateTime(StartDate, ActiveDatabase.isDBCompactEdition).Replace("'", "") +
                            " - " + MyDORVOTRO_Tools.SQLDateTime(EndDate, ActiveDatabase.isDBCompactEdition).Replace("'", "") + "')",
                            ActiveDatabase.DBCeConnection,
                            ActiveDatabase.DBConnection,
                            ActiveDatabase.ConnectionTimeout,
                            true,
                            ActiveDatabase.oCeTrans,
                            ActiveDatabase.oTrans,
                            0, "", "", 0);

}
/// <summary>
/// Resets each main entry touched by a correction to balance its dependents: Equivalent and
/// Equivalent2 become the negated sums over the entries carrying that MainEntryID, Amount follows
/// from the main entry's currency and stored rate, and Rate and Rate2 are derived from them.
/// Example: dependents costing -60 and -40 give the main entry 100, and at a stored rate of 2.5 its
/// Amount becomes 40. Returns true at once when no flagged entry names a main entry.
/// </summary>
private bool CorrectDisbalances()
{
    int MainEntryID=0;
    string MainEntryIDs="";
    // Sorting by MainEntryID lets one remembered ID skip repeats of the same main entry; because
    // it starts at 0 and the sort puts 0 before positive IDs, flagged entries whose MainEntryID
    // reads as 0 are not collected.
    DataRow[] CurrentPeriodEntries = EntriesInPeriod.Select("", "MainEntryID");
    for (int i = 0; i < CurrentPeriodEntries.Length; i++)
    {
        if (MyDORVOTRO_Tools.GetIntValue(CurrentPeriodEntries[i]["NeedsDisbalanceCorrection"].ToString()) == 1 &&
            MainEntryID != MyDORVOTRO_Tools.GetIntValue(CurrentPeriodEntries[i]["MainEntryID"].ToString()))
        {
            MainEntryID = MyDORVOTRO_Tools.GetIntValue(CurrentPeriodEntries[i]["MainEntryID"].ToString());
            MainEntryIDs += CurrentPeriodEntries[i]["MainEntryID"].ToString() + ",";
            string CorrectedEntryOA_EntriesID = CurrentPeriodEntries[i]["OA_EntriesID"].ToString();
            int Index = MyDORVOTRO_Tools.FindInDataTable(EntriesInPeriod,
                                                     "OA_EntriesID",
                                                     CorrectedEntryOA_EntriesID,
                                                     0, false);
            if (Index != -1)
            {
                // Clears the flag of the entry that introduced this main entry ID.
                EntriesInPeriod.Rows[Index]["NeedsDisbalanceCorrection"] = 0;
            }
        }
    }
    // Nothing flagged: no reads or writes are done.
    if (MainEntryIDs=="") return true;
    EntriesInPeriod.AcceptChanges();  
    MainEntryIDs = MainEntryIDs.Substring(0, MainEntryIDs.Length - 1);
    DORVOTRO_Tools.SaveDataToDatabasestruct[] ReadEntriesForRecalc = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
    DataTable[] ReadedEntriesForRecalc = new DataTable[2];
    // The sums come from the database, so every pending update must already have run;
    // CorrectEntries does that just before.
    ReadEntriesForRecalc[0].SQL_SELECT_String = "SELECT SUM([Equivalent]) AS [Equivalent],SUM([Equivalent2]) AS [Equivalent2],[MainEntryID] FROM [OA_Entries] " +
                                                " WHERE [MainEntryID] IN (" + MainEntryIDs + ")" +
                                                " GROUP BY [MainEntryID]";
    // The main entries themselves supply currency and stored rate.
    ReadEntriesForRecalc[1].SQL_SELECT_String = "SELECT [OA_EntriesID],[OA_CurrenciesID],[Rate] FROM [OA_Entries] WHERE [OA_EntriesID] IN (" + MainEntryIDs + ")";
    MainEntryIDs="";
    if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                           ReadEntriesForRecalc,
                                           ReadedEntriesForRecalc,
                                           ActiveDatabase.DBCeConnection,
                                            ref DBCeSqlCeDataAdapter,
                                           ActiveDatabase.oCeTrans,
                                           ActiveDatabase.DBConnection,
                                            ref DBSqlDataAdapter,
                                           ActiveDatabase.oTrans,
                                           ActiveDatabase.CommandTimeout))
    {
        // A failed read with an empty ErrorCommand is not reported, and processing goes on.
        if (MyDORVOTRO_Tools.ErrorCommand != "")
        {
            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                    MyDORVOTRO_Tools.ErrorDescription,
                                    "",
                                    MyDORVOTRO_Tools.ErrorCommand,
                                    ErrorTypeENUM.ErrorType_Error,
                                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                    GetType().Name,
                                    "SetEntryOA_StockUnitsID",
                                    "DORVOTRO_Accounting",
                                    0);

            return false;
        }
    }
    // CorrectEntries already ran the batch, so clearing it drops nothing pending.
    SQLCommand = "";
    for (int j = 0; j < ReadedEntriesForRecalc[0].Rows.Count; j++)
    {
        double Rate = 0;
        double Rate2 = 0;
        // The main entry carries the opposite of its dependents' total, hence the negation.
        double Equivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ReadedEntriesForRecalc[0].Rows[j]["Equivalent"].ToString(), 8) * -1, 8);
        double Equivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ReadedEntriesForRecalc[0].Rows[j]["Equivalent2"].ToString(), 8) * -1, 8);
        double Amount = 0;
        string CurrenceID = "1";
        int RateIndex = MyDORVOTRO_Tools.FindInDataTable(ReadedEntriesForRecalc[1],"OA_EntriesID",ReadedEntriesForRecalc[0].Rows[j]["MainEntryID"].ToString(), 0, false);
        // A main entry missing from the second table is left unchanged.
        if (RateIndex != -1)
        {
            CurrenceID = ReadedEntriesForRecalc[1].Rows[RateIndex]["OA_CurrenciesID"].ToString();
            // In the second register currency Amount is Equivalent2; otherwise Equivalent is
            // divided by the stored Rate, and a zero rate leaves Amount at 0.
            if (CurrenceID == SecondRegisterCurrency)
            {
                Amount = Equivalent2;
            }
            else
            {
                Rate = MyDORVOTRO_Tools.GetDoubleValue(ReadedEntriesForRecalc[1].Rows[RateIndex]["Rate"].ToString(), 8);
                if (Rate != 0)
                {
                    Amount = Equivalent / MyDORVOTRO_Tools.GetDoubleValue(Rate.ToString(), 8);
                }
            }
            // Rates are rederived from the new Amount; with Amount 0 they keep the values set
            // above.
            if (Amount != 0)
            {
                // Example: Equivalent 100 and Amount 40 give Rate 2.5.
                Rate = Equivalent / Amount;
                Rate2 = Equivalent2 / Amount;
            }
            SQLCommand += "UPDATE OA_Entries SET " +
                                  "Amount=" + MyDORVOTRO_Tools.SQLNumber(Amount.ToString()) +
                                  ",Rate=" + MyDORVOTRO_Tools.SQLNumber(Rate.ToString()) +
                                  ",Rate2=" + MyDORVOTRO_Tools.SQLNumber(Rate2.ToString()) +
                                  ",Equivalent=" + MyDORVOTRO_Tools.SQLNumber(Equivalent.ToString()) +
                                  ",Equivalent2=" + MyDORVOTRO_Tools.SQLNumber(Equivalent2.ToString()) +
                            " WHERE OA_EntriesID=" + ReadedEntriesForRecalc[0].Rows[j]["MainEntryID"].ToString();       
            // Runs now on Compact Edition, or joins the batch that runs just below on SQL Server.
            if (!UpdateDatabaseCompactEdition()) return false;
        }
    }
    if (!UpdateDatabaseMSSQL()) return false;  
    return true;
}

    /// <summary>
    /// Must follow every statement appended to SQLCommand. On Compact Edition it runs that single
    /// statement at once and clears the text; on SQL Server it only appends a separator so
    /// UpdateDatabaseMSSQL can run everything as one batch. A failed run clears the text, adds the
    /// error and returns false.
    /// </summary>
    private bool UpdateDatabaseCompactEdition()
    {
        if (ActiveDatabase.isDBCompactEdition)
        {
            //Результаты доделочных операций обновляем сразу
            if (!MyDORVOTRO_Tools.RunSQLCommand(SQLCommand,
                                            ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.CommandTimeout,
                                            ActiveDatabase.MakeActionLog,
                                            ActiveDatabase.oCeTrans,
                                            0, "", "", 0))
            {
                // Clearing on failure keeps the failed text out of later runs.
                SQLCommand = "";
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                        "",
                                        MyDORVOTRO_Tools.ErrorDescription,
                                        MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name,
                                        "PostUpdateActionStageII",
                                        "DORVOTRO_Accounting",
                                        0);

                return false;
            }
            SQLCommand = "";
        }
        else
        {
            // The separator keeps the next appended statement apart from this one.
            SQLCommand += " ; ";
        }
        return true;
    }
    /// <summary>
    /// Runs the accumulated batch on SQL Server and clears it; on Compact Edition there is nothing
    /// left to run, because each statement ran when it was queued.
    /// </summary>
    private bool UpdateDatabaseMSSQL()
    {
        if (!ActiveDatabase.isDBCompactEdition)
        {
            // Everything queued since the last flush runs as one command with the active
            // transaction handle.
            if (!MyDORVOTRO_Tools.RunSQLCommand(SQLCommand,
                                            ActiveDatabase.DBConnection,
                                            ActiveDatabase.CommandTimeout,
                                            ActiveDatabase.MakeActionLog,
                                            ActiveDatabase.oTrans,
                                            0, "", "", 0))
            {
                SQLCommand = "";
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                        "",
                                        MyDORVOTRO_Tools.ErrorDescription,
                                        MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        GetType().Name,
                                        "PostUpdateActionStageII",
                                        "DORVOTRO_Accounting",
                                        0);

                return false;
            }
            SQLCommand = "";
        }
        return true;
    }

}
}

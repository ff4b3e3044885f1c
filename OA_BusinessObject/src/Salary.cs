/*
 * Loads and saves the salary period and the monthly accrual and result rows of employees, and sums
 * or averages earlier salary results. Most methods take a DataBase and store it in ActiveDatabase.
 * They describe their queries as arrays of DORVOTRO_Tools.SaveDataToDatabasestruct and have
 * MyDORVOTRO_Tools fill a DataTable array of the same size, which later update methods hand back
 * for saving. GetSalaryPeriod or GetSalaryCalculateProperties fills the period state: Year, Month,
 * MonthWorkDays and the accrued column names. SetSalaryPeriod then uses that state to save the
 * parameter row and to create and fill the OA_SalaryAccrueds month rows in one transaction.
 * Per-employee work follows get-then-use pairs: GetEmployeeYearAccrueds before
 * UpdateEmployeeYearAccrueds, and GetEmployeeMonthAccruedsAndResults before
 * UpdateEmployeeMonthAccruedsAndResults, SUM and AVARAGE.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;
using System.Linq;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) exposes the public members of this class to COM clients. Instances hold
    /// state between calls, so a get method must run before the update or calculation method that
    /// depends on it.
    /// </summary>
    [ComVisible(true)]
    public class Salary
    {
        #region Structures
        /// <summary>
        /// Set by every public entry point that takes a DataBase. The private helpers
        /// (AddMonthesForEmployees, SetMonthWorkingDays, SetWorkedDays, the checks) read only this
        /// field, so one of those entry points must have run first on the same instance.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// One helper instance serves the whole object. After a failed call the code reads its
        /// ErrorNumber, ErrorDescription and ErrorCommand, so the error reported is the one left by
        /// the most recent call on it.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        //SqlDataAdapter
        private SqlDataAdapter DBSqlDataAdapter;
        /// <summary>
        /// These two adapters are passed by reference only by GetDatatableEmployeeList, through the
        /// ReadDataFromDatabase overload that accepts adapters. The other reads use the overload
        /// without them.
        /// </summary>
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        //Create and Update
        public DataTable SalaryReportResult = new DataTable();
        /// <summary>
        /// Receives WorkingDataTable[0] in RelGetProperties, the OA_SalaryParameters row.
        /// SetProperties writes into its row 0 and SetSalaryPeriod saves it. SetSalaryPeriod and
        /// UpdateEmployeeMonthAccruedsAndResults also pass it to IsActionEnable.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Query descriptions for the period read. Index i here pairs with index i of
        /// WorkingDataTable. Both arrays are kept after RelGetProperties so that SetSalaryPeriod
        /// can save the same tables.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        //EmployeeYearAccrueds
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseEA;
        /// <summary>
        /// Filled by GetEmployeeYearAccrueds and kept for UpdateEmployeeYearAccrueds.
        /// CheckProperties reads WorkingDataTableEA[0] again to verify the year of every row.
        /// </summary>
        private DataTable[] WorkingDataTableEA;
        //EmployeeList
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseEL;
        /// <summary>
        /// Rebuilt on every GetDatatableEmployeeList call. Its single table is returned to the
        /// caller with an extra Checked column.
        /// </summary>
        private DataTable[] WorkingDataTableEL;
        //EmployeeMonthAccruedsAndResults
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseEAR;
        /// <summary>
        /// Kept between GetEmployeeMonthAccruedsAndResults and
        /// UpdateEmployeeMonthAccruedsAndResults. The update toggles TableIsNotForUpdate on index 0
        /// before saving.
        /// </summary>
        private DataTable[] WorkingDataTableEAR;
        //SalaryReportResults of all employees
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseSRR;
        /// <summary>
        /// Rebuilt by GetDataTableReportResult for each request.
        /// </summary>
        private DataTable[] WorkingDataTableSRR;
        //All reports info for filter
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseASR;
        /// <summary>
        /// Filled by GetDataTableReportNumbers. GetYearMonthMacrosReport declares locals with these
        /// names, so it leaves these fields untouched.
        /// </summary>
        private DataTable[] WorkingDataTableASR;
        //Salary accounts
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseSA;
        /// <summary>
        /// Rebuilt by GetDataTableSalaryAccounts for each request.
        /// </summary>
        private DataTable[] WorkingDataTableSA;
        #endregion

        #region "Public variables"
        //EmployeeYearAccrueds
        public DataTable DataTableEmployeeAccrueds = new DataTable();
        /// <summary>
        /// Set by GetEmployeeMonthAccruedsAndResults to the OA_SalaryAccrueds rows of one employee,
        /// year and month. Stays null until that method succeeds.
        /// </summary>
        public DataTable EmployeeMonthAccrueds;
        /// <summary>
        /// The OA_SalaryResults row of that employee, macro, period and report number. If none
        /// exists, it holds one new row prefilled with those keys, so a later save inserts it.
        /// </summary>
        public DataTable EmployeeResults;
        /// <summary>
        /// ViewName, TableName and IDFieldName identify the salary parameter view, table and key
        /// column. Several queries here read the parameter row whose key is 1.
        /// </summary>
        public string ViewName = "ViewOA_SalaryParameters";
        public string TableName = "OA_SalaryParameters";
        public string IDFieldName = "OA_SalaryParametersID";
        //Public mirrors
        private int _ID;
        /// <summary>
        /// Key of the loaded result row, 0 when EmployeeResults holds a new row. SUM and AVARAGE
        /// use it so that, for the current month, they only count results with a smaller key.
        /// </summary>
        private int _OA_SalaryResultsID;
        /// <summary>
        /// Taken from OA_Employee for the loaded employee. SUM with SUM_ByPerson totals every
        /// employee that shares this value.
        /// </summary>
        private int _OA_DebitorCreditorID;
        /// <summary>
        /// Year and Month form the working period used by most WHERE clauses. RelGetProperties,
        /// GetEmployeeYearAccrueds and GetEmployeeMonthAccruedsAndResults overwrite them.
        /// CheckPropertiesSalaryPeriod requires Month to be in 1..12.
        /// </summary>
        public int Year;
        public int Month;
        /// <summary>
        /// Set from the last report-number row in RelGetProperties, or from the argument of
        /// GetEmployeeMonthAccruedsAndResults.
        /// </summary>
        public int OA_MacrosID;
        public int OA_EmployeeID;
        /// <summary>
        /// The Comment of the OA_Macros row joined to the parameter row. It is empty when the RIGHT
        /// JOIN finds no macro.
        /// </summary>
        private string _MacroName;
        /// <summary>
        /// The distinct OA_MacrosID and ReportNumber pairs recorded in OA_SalaryResults for the
        /// parameter period, ordered by macro and then by report number.
        /// </summary>
        public DataTable CurrenctReportNumbers;
        /// <summary>
        /// Number of working days written into the accrued rows. It starts from MonthWorkingDays in
        /// the parameter row, and GetSalaryCalculateProperties may replace it from an accrued row
        /// or from Tools.GetWorkDays.
        /// </summary>
        public int MonthWorkDays;
        /// <summary>
        /// Names of the OA_SalaryAccrueds columns that receive the month's working days and worked
        /// days, read from the parameter row. They are put into SQL as bracketed identifiers after
        /// SQLName.
        /// </summary>
        public string MonthWorkDaysColumnInAccruedTable;
        public string MonthWorkedDaysColumnInAccruedTable;
        /// <summary>
        /// String key of a salary report within a macro and period. It is compared as an N'...'
        /// literal in the result queries.
        /// </summary>
        public string ReportNumber;
        /// <summary>
        /// Filter values for FillSalaryResult. The first call loads them from the parameter row;
        /// after that the method uses whatever values callers have set.
        /// </summary>
        public string SelectedYear;
        public string SelectedMonth;
        public string SelectedNumber;
        public string SelectedMacro;
        public string SelectedMacroID;
        //DBtransactions
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Read-only mirror of _ID; callers cannot set the key directly.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }
        /// <summary>
        /// Read-only mirror of _OA_SalaryResultsID, which is 0 while the result row is new.
        /// </summary>
        public int OA_SalaryResultsID
        {
            get { return _OA_SalaryResultsID; }
        }
        /// <summary>
        /// Read-only mirror of _OA_DebitorCreditorID from the last
        /// GetEmployeeMonthAccruedsAndResults call.
        /// </summary>
        public int OA_DebitorCreditorID
        {
            get { return _OA_DebitorCreditorID; }
        }
        /// <summary>
        /// Read-only mirror of the macro comment read with the parameter row.
        /// </summary>
        public string MacroName
        {
            get { return _MacroName; }
        }
        #endregion

        #region Main functions
        #region Salary period
        //GetProperties
        public bool GetSalaryPeriod(DataBase pActiveDataBase)
        {
            // Reads only the parameter row and the column names, so MonthWorkDays stays the stored
            // MonthWorkingDays value.
            return RelGetProperties(pActiveDataBase, false);
        }
        public bool GetSalaryCalculateProperties(DataBase pActiveDataBase)
        {
            // Also loads the report numbers of the period. It may replace MonthWorkDays with a
            // value from the accrued table or from the work-day calendar.
            return RelGetProperties(pActiveDataBase, true);
        }
        /// <summary>
        /// Builds two or four query descriptions, reads them in a single ReadDataFromDatabase call
        /// and copies the first row of each table into the public fields. It returns false only
        /// when the read fails. An empty result leaves the cleared values in place and still
        /// returns true. The ORDER BY and the TOP (1) read only make sense together with the branch
        /// at the end that uses them.
        /// </summary>
        private bool RelGetProperties(DataBase pActiveDataBase, bool GetSalaryCalculateProperties = true)
        {
            ActiveDatabase = pActiveDataBase;

            // Cleared first, so that a read with no parameter row leaves zeros and an empty
            // ReportNumber instead of values from an earlier call. The column-name strings and
            // _MacroName are not reset here.
            ClearPublicVariables();

            // Two descriptions for a plain period read, four when the report numbers and the
            // sample accrued row are needed. Later code only touches indexes 2 and 3 under the
            // same flag.
            if (!GetSalaryCalculateProperties)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTable = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTable = new DataTable[4];
            }

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = "SELECT " + IDFieldName + ",Year,Month,MonthWorkingDays FROM " + TableName;
            // When the user may not read the table, WHERE becomes 1=2. That returns the column
            // layout without rows, so the Rows.Count checks below skip the copy and the cleared
            // values remain.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabase[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabase[0].WHERE_String = ActiveDatabase.GetViewPermission(TableName);

            // The RIGHT JOIN keeps every parameter row even without a matching macro, in which
            // case Comment comes back empty. Only row 0 is used below. The description is marked
            // not-for-update because a save cannot write a join.
            MySaveDataToDatabase[1].TableName = TableName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT [S].[MonthWorkingDaysColumnInAccruedTable],[S].[WorkedDaysColumnInAccruedTable],[M].[Comment] FROM [OA_Macros] AS [M] RIGHT JOIN " +
                                                         " [OA_SalaryParameters] AS [S] ON [M].[OA_MacrosID] = [S].[OA_MacrosID]";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            if (GetSalaryCalculateProperties)
            {
                MySaveDataToDatabase[2].TableName = "OA_SalaryResults";
                MySaveDataToDatabase[2].ID_FieldName = "OA_SalaryResultsID";
                MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT DISTINCT [OA_MacrosID],[ReportNumber] FROM [OA_SalaryResults]";
                // Both subqueries pin the period to the parameter row with key 1, so only report
                // numbers of the configured period are listed.
                MySaveDataToDatabase[2].WHERE_String = " WHERE [Year] IN (SELECT [Year] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1) AND " +
                                                       "       [Month] IN (SELECT [Month] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1)";
                // This ordering puts the highest OA_MacrosID, and within it the highest
                // ReportNumber, in the last row, which the code below takes as the current pair.
                MySaveDataToDatabase[2].ORDERBY_String = "[OA_MacrosID],[ReportNumber]";
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;
                if (!ActiveDatabase.IsTableReadable("OA_SalaryResults", "ViewOA_SalaryResults"))
                    MySaveDataToDatabase[2].WHERE_String = "1=2";
                else
                    MySaveDataToDatabase[2].WHERE_String = ActiveDatabase.GetViewPermission("OA_SalaryResults", MySaveDataToDatabase[2].WHERE_String);

                MySaveDataToDatabase[3].TableName = "OA_SalaryAccrueds";
                MySaveDataToDatabase[3].ID_FieldName = "OA_SalaryAccruedsID";
                // One row is enough. It only tells whether accrued rows already exist for the
                // period and supplies the working-days column of one of them.
                MySaveDataToDatabase[3].SQL_SELECT_String = "SELECT TOP (1) * FROM OA_SalaryAccrueds";
                MySaveDataToDatabase[3].WHERE_String = " WHERE [Year] IN (SELECT [Year] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1) AND " +
                                                       "       [Month] IN (SELECT [Month] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1)";
                MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // DataTable_ now refers to the same table object that SetSalaryPeriod later saves
            // through WorkingDataTable. Edits made by SetProperties therefore reach that save.
            DataTable_ = WorkingDataTable[0];
            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                Year = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Year"].ToString());
                Month = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Month"].ToString());
                MonthWorkDays = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["MonthWorkingDays"].ToString());
            }
            if (WorkingDataTable[1].Rows.Count > 0)
            {
                MonthWorkDaysColumnInAccruedTable = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["MonthWorkingDaysColumnInAccruedTable"].ToString());
                MonthWorkedDaysColumnInAccruedTable = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["WorkedDaysColumnInAccruedTable"].ToString());
                _MacroName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["Comment"].ToString());
            }

            if (GetSalaryCalculateProperties)
            {
                CurrenctReportNumbers = WorkingDataTable[2];
                if (WorkingDataTable[2].Rows.Count > 0)
                {
                    // Takes the last row of the ordered result. For example, rows (1,"1"),
                    // (2,"1"), (2,"2") give OA_MacrosID 2 and ReportNumber "2".
                    OA_MacrosID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[WorkingDataTable[2].Rows.Count - 1]["OA_MacrosID"].ToString());
                    ReportNumber = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[WorkingDataTable[2].Rows.Count - 1]["ReportNumber"].ToString());
                }
                if (WorkingDataTable[3].Rows.Count > 0)
                {
                    // The column name comes from the parameter row, so it is looked up among the
                    // table's columns before indexing. If it is missing, MonthWorkDays keeps the
                    // value from the parameter row.
                    bool FieldExists = false;
                    foreach (DataColumn Column in WorkingDataTable[3].Columns)
                    {
                        if (Column.ColumnName == MonthWorkDaysColumnInAccruedTable)
                        {
                            FieldExists = true;
                            break;
                        }
                    }
                    if (FieldExists)
                        MonthWorkDays = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0][MonthWorkDaysColumnInAccruedTable].ToString());
                }
                else
                {
                    // No accrued rows exist for the period yet, so working days are counted from
                    // day 1 of Month up to day 1 of the next month. For Month 12 the end is month
                    // 1 of Year + 1. This requires the parameter row to have supplied a Year and a
                    // Month that DateTime accepts.
                    Tools MyTools = new Tools();
                    DateTime FromDate = new DateTime(Year, Month, 1);
                    DateTime ToDate;
                    if (Month >= 12)
                        ToDate = new DateTime(Year + 1, 1, 1);
                    else
                        ToDate = new DateTime(Year, Month + 1, 1);
                    MonthWorkDays = MyTools.GetWorkDays(FromDate, ToDate);
                }
            }

            return true;
        }
        private void ClearPublicVariables()
        {
            _ID = 0;
            Year = 0;
            Month = 0;
            OA_MacrosID = 0;
            MonthWorkDays = 0;
            ReportNumber = "";
        }
        /// <summary>
        /// Copies the public period fields back into the loaded parameter row so that the save in
        /// SetSalaryPeriod writes them. It does nothing when no row was read.
        /// </summary>
        private void SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
                return;
            DataTable_.Rows[0]["Year"] = Year;
            DataTable_.Rows[0]["Month"] = Month;
            DataTable_.Rows[0]["MonthWorkingDays"] = MonthWorkDays;
        }
        /// <summary>
        /// Doubles single quotes for use inside '...' or N'...' literals, for example a'b becomes
        /// a''b. null becomes an empty string.
        /// </summary>
        private static string SQLText(string Value)
        {
            return Value == null ? "" : Value.Replace("'", "''");
        }
        /// <summary>
        /// Doubles closing brackets for use inside [...] identifiers, for example a]b becomes a]]b.
        /// null becomes an empty string.
        /// </summary>
        private static string SQLName(string Value)
        {
            return Value == null ? "" : Value.Replace("]", "]]");
        }

        /// <summary>
        /// The Year and Month parameters hide the fields of the same names, so this method neither
        /// reads nor changes the instance period. First it reads the configured column name from
        /// parameter row 1. Then it reads that column from the accrued rows of the given period.
        /// </summary>
        public int GetMotnWorkDays(DataBase pActiveDatabase, int Year, int Month)
        {
            string SQL;
            SQL = "SELECT [MonthWorkingDaysColumnInAccruedTable] FROM [" + TableName + "] WHERE [" + IDFieldName + "]=1";
            string MotnWorkDaysColumnInAccruedTable = MyDORVOTRO_Tools.GetValue(SQL, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection,
                                                                            pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            SQL = "SELECT [" + SQLName(MotnWorkDaysColumnInAccruedTable) + "] FROM [OA_SalaryAccrueds] WHERE [Year]=" + Year.ToString() + " AND [Month]=" + Month.ToString();
            string MotnWorkDays = MyDORVOTRO_Tools.GetValue(SQL, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection,
                                                                            pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            // An empty result means no accrued value was found. The method then counts working
            // days over the calendar month instead, with month 12 running into month 1 of the next
            // year.
            if (MotnWorkDays == "")
            {
                Tools MyTools = new Tools();
                DateTime FromDate = new DateTime(Year, Month, 1);
                DateTime ToDate = FromDate;
                if (Month >= 12)
                    ToDate = new DateTime(Year + 1, 1, 1);
                else
                    ToDate = new DateTime(Year, Month + 1, 1);
                MotnWorkDays = MyTools.GetWorkDays(FromDate, ToDate).ToString();
            }
            // Both paths end as a string, and GetIntValue turns it back into an int.
            return MyDORVOTRO_Tools.GetIntValue(MotnWorkDays);
        }
        /// <summary>
        /// Saves the edited period and prepares the accrued rows for it. GetSalaryPeriod or
        /// GetSalaryCalculateProperties must have run first, because that call sets ActiveDatabase,
        /// the save arrays and the column names. The permission check and
        /// CheckPropertiesSalaryPeriod run before the transaction opens, so a rejected request
        /// leaves the database untouched.
        /// </summary>
        public bool SetSalaryPeriod(bool FillWorkedDays = false)
        {
            //Set Properties
            SetProperties();

            //Test user permissions
            if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_))
                return false;

            //If "Testing" is on, false
            if (!CheckPropertiesSalaryPeriod(ActionTypeENUM.ActionType_Update))
                return false;

            //Start or join transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            //Save data
            bool result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "Year", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                                                                       ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                                       ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            // Each step runs only if the previous one succeeded: save the parameter row, then add
            // missing month rows for all employees, then set the month's working days, and
            // optionally fill worked days. A failure anywhere rolls back all of them together.
            if (result)
            {
                result = AddMonthesForEmployees();
                if (result)
                {
                    result = SetMonthWorkingDays();
                    if (result)
                        if (FillWorkedDays)
                            result = SetWorkedDays();
                }
            }
            // ErrorAdd is given the last error from MyDORVOTRO_Tools, whichever step failed.
            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting", 0);
                return false;
            }

            //Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            //Get ID
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// Selects the employees whose J value in the current Year and Month is greater than
        /// MonthWorkDays. It returns false when at least one such row comes back, leaving the rows
        /// in AAJTable for the caller to show. It depends on the period fields that a property read
        /// has already loaded.
        /// </summary>
        public bool CheckAALessThanJEmployees(DataTable AAJTable)
        {
            string SQL = "SELECT [OA_DebitorCreditor].[Name], [OA_DebitorCreditor].[Code], [OA_SalaryAccrueds].[J], [OA_SalaryAccrueds].[AA] " +
                         "  FROM [OA_SalaryAccrueds]" +
                         "  RIGHT JOIN [OA_Employee]" +
                         "  RIGHT JOIN [OA_DebitorCreditor] ON [OA_DebitorCreditor].[OA_DebitorCreditorID] = [OA_Employee].[OA_DebitorCreditorID]" +
                         " ON [OA_Employee].[OA_EmployeeID] = [OA_SalaryAccrueds].[OA_EmployeeID] " +
                         " WHERE [Year]=" + Year + " AND [Month]=" + Month +
                         " AND " + MonthWorkDays.ToString() + " < [J]";
            // The joins run from OA_SalaryAccrueds through OA_Employee to OA_DebitorCreditor, so
            // each returned row carries the name and code next to J and AA.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(SQL, AAJTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (AAJTable.Rows.Count > 0)
                return false;
            return true;
        }

        /// <summary>
        /// Runs the all-employee month insert and the working-days update in one transaction. It
        /// relies on Year, Month, MonthWorkDays and MonthWorkDaysColumnInAccruedTable from an
        /// earlier property read. The working-days update is skipped when the insert fails.
        /// </summary>
        public bool AddMonthesForEmployeeAndSetMonthWorkingDays(DataBase pActiveDataBase, int OA_EmployeeID)
        {
            ActiveDatabase = pActiveDataBase;

            //Start or join transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            //Add employees and set MonthWorkDays
            bool result = AddMonthesForEmployees();
            if (result)
                result = SetMonthWorkingDays();

            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "AddMonthesForEmployeeAndSetMonthWorkingDays", "DORVOTRO_Accounting", 0);
                return false;
            }

            //Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Adds missing month rows for one employee and fills the working days of the current
        /// month. It first calls GetSalaryPeriod, so MonthWorkDays is the stored MonthWorkingDays
        /// value, not a recomputed one. No transaction is opened here, so the two commands run
        /// under whatever transaction ActiveDatabase already holds.
        /// </summary>
        public bool AddMonthesForEmployee(DataBase pActiveDatabase, int OA_EmployeeID)
        {
            GetSalaryPeriod(pActiveDatabase);

            // Inserts one row for each month in OA_SalaryMonthList that the employee does not yet
            // have for Year. Running it again for an employee who already has all months inserts
            // nothing.
            string SQL = " INSERT INTO [OA_SalaryAccrueds] ([Year],[OA_EmployeeID],[Month]) " +
                         " SELECT " + Year + "," + OA_EmployeeID.ToString() + ",[OA_SalaryMonthList].[MonthNumber] " +
                         "FROM [OA_SalaryMonthList]" +
                         "WHERE [OA_SalaryMonthList].[MonthNumber] " +
                         "   NOT IN (SELECT [Month]" +
                         "           FROM [OA_SalaryAccrueds] AS [A]" +
                         "           WHERE [A].[OA_EmployeeID]=" + OA_EmployeeID.ToString() + " AND [A].[Year] = " + Year + ")";
            bool result = MyDORVOTRO_Tools.RunSQLCommand(SQL, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.MakeActionLog, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans,
                    pActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
            if (!result)
                return false;

            // Only fills rows where the working-days column is NULL or 0, so a value already
            // entered for that employee and month is kept.
            SQL = "UPDATE [OA_SalaryAccrueds] SET [" + SQLName(MonthWorkDaysColumnInAccruedTable.Trim()) + "]=" + MonthWorkDays.ToString() +
                  " WHERE ([" + SQLName(MonthWorkDaysColumnInAccruedTable.Trim()) + "] IS NULL OR [" + SQLName(MonthWorkDaysColumnInAccruedTable.Trim()) + "]=0) AND [Year]=" + Year +
                  " AND [Month]=" + Month + " AND [OA_EmployeeID]=" + OA_EmployeeID.ToString();
            result = MyDORVOTRO_Tools.RunSQLCommand(SQL, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.MakeActionLog, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans,
                    pActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
            if (!result)
                return false;

            return true;
        }
        /// <summary>
        /// Creates the accrued rows of Year for every employee, then copies the repeatable fields
        /// from each employee's December row of the latest earlier year into the rows just created.
        /// The maximum ID is read before the insert, so rows created by this call can be told apart
        /// from existing ones.
        /// </summary>
        private bool AddMonthesForEmployees()
        {
            string SQL = "";

            // Snapshot of the highest accrued ID before inserting. The UPDATE below touches only
            // rows whose ID is greater, i.e. the rows this call adds, and leaves months that
            // already existed unchanged.
            string SelectedMaxSalaryAccruedsID = MyDORVOTRO_Tools.GetValue("SELECT MAX([OA_SalaryAccruedsID]) FROM [OA_SalaryAccrueds]",
                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                            ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // The latest year before Year that has accrued rows; its December rows are the source
            // of the copied values.
            string SelectedMaxSalaryPastYear = MyDORVOTRO_Tools.GetValue("SELECT MAX([Year]) FROM [OA_SalaryAccrueds] WHERE [Year] < " + Year, ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            DataTable FieldsTable = new DataTable();
            // Names of the fields flagged as repeatable. These become the column list of the
            // December query.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_SalaryAccruedFields] WHERE [RepeatableField] = 'TRUE'", FieldsTable,
                                      ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                      ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            string[] columns = FieldsTable.AsEnumerable().Select(f => f.Field<string>("Name")).ToArray();
            string employeeField = string.Join(",", columns);
            // Reset clears both rows and columns, so the same DataTable can take the December
            // result with its own column layout.
            FieldsTable.Reset();
            // Column 0 of this result is OA_EmployeeID; every later column is a repeatable field.
            // The update loop depends on that order.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_EmployeeID]," + employeeField + " FROM [OA_SalaryAccrueds] WHERE [Year] = " + SelectedMaxSalaryPastYear + " AND [Month] = 12",
                                                   FieldsTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                                   ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // Insert months & years for employees
            SQL = " INSERT INTO [OA_SalaryAccrueds] ([Year],[OA_EmployeeID],[Month]) " +
                         " SELECT " + Year + ",[OA_Employee].[OA_EmployeeID],[OA_SalaryMonthList].[MonthNumber] " +
                         "FROM [OA_Employee],[OA_SalaryMonthList]" +
                         "WHERE [OA_SalaryMonthList].[MonthNumber] " +
                         "   NOT IN (SELECT [Month]" +
                         "           FROM [OA_SalaryAccrueds] AS [A]" +
                         "           WHERE [A].[OA_EmployeeID]=[OA_Employee].[OA_EmployeeID] AND [A].[Year]=" + Year + ")";
            // The insert pairs every employee with every month in OA_SalaryMonthList and skips
            // months that employee already has for Year. Employees whose months are complete get
            // no new rows.
            bool result = MyDORVOTRO_Tools.RunSQLCommand(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                    ActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
            if (!result)
                return false;

            // One UPDATE for each employee found in the earlier December. Employees without such a
            // row keep the columns of their new rows empty.
            foreach (DataRow row in FieldsTable.Rows)
            {
                String fieldsStatetments = String.Empty;
                // Starts at 1 to skip OA_EmployeeID. The trailing comma is added only while
                // another column follows. For example, fields X and Y with values 5 and empty give
                // X=5,Y=NULL.
                for (int i = 1; i < row.ItemArray.Length; i++)
                {
                    string columnName = FieldsTable.Columns[i].ToString();
                    // Empty values become NULL. Other values go through SQLNumber before being
                    // written as numeric literals.
                    fieldsStatetments += columnName + "=" + (row[columnName].ToString() != "" ? MyDORVOTRO_Tools.SQLNumber(row[columnName].ToString()) : "NULL") + ((i + 1 < row.ItemArray.Length) ? "," : "");
                }
                // Limited to this employee, to Year and to IDs above the snapshot, so only the
                // month rows created by this call receive the copied values.
                SQL = "UPDATE [OA_SalaryAccrueds] SET " + fieldsStatetments + " WHERE [OA_EmployeeID] = " + row["OA_EmployeeID"] + " AND [Year] = " + Year + " AND [OA_SalaryAccruedsID] > " + SelectedMaxSalaryAccruedsID;

                result = MyDORVOTRO_Tools.RunSQLCommand(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                        ActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
                if (!result)
                    return false;
            }


            return true;
        }
        /// <summary>
        /// Overwrites the working-days column with MonthWorkDays for every accrued row of the
        /// current Year and Month, including values entered earlier.
        /// </summary>
        private bool SetMonthWorkingDays()
        {
            //Update month days
            string SQL = "UPDATE [OA_SalaryAccrueds] SET [" + SQLName(MonthWorkDaysColumnInAccruedTable.Trim()) + "]=" + MonthWorkDays.ToString() +
                         " WHERE [Year]=" + Year + " AND [Month]=" + Month;
            bool result = MyDORVOTRO_Tools.RunSQLCommand(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                                             ActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
            if (!result)
                return false;

            return true;
        }
        /// <summary>
        /// Copies MonthWorkDays into the worked-days column for the current period, but only where
        /// that column is NULL or 0, so worked days already entered stay.
        /// </summary>
        private bool SetWorkedDays()
        {
            //Update Worked days
            string SQL = "UPDATE [OA_SalaryAccrueds] SET [" + SQLName(MonthWorkedDaysColumnInAccruedTable.Trim()) + "]=" + MonthWorkDays.ToString() +
                         " WHERE [Year]=" + Year + " AND [Month]=" + Month +
                         " AND ([" + SQLName(MonthWorkedDaysColumnInAccruedTable.Trim()) + "] IS NULL OR [" + SQLName(MonthWorkedDaysColumnInAccruedTable.Trim()) + "]=0)";
            bool result = MyDORVOTRO_Tools.RunSQLCommand(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                                             ActiveDatabase.OA_UsersID, "Salaty", "OA_Salary", 0);
            if (!result)
                return false;

            return true;
        }

        /// <summary>
        /// Runs every check and reports each failure through ErrorAdd before returning, so several
        /// problems can be reported in one call. A Year of 0, a Month outside 1..12, an empty
        /// working-days column name or zero working days each make the result false.
        /// </summary>
        private bool CheckPropertiesSalaryPeriod(ActionTypeENUM UpdateAction)
        {
            bool Result = true;

            if (Year == 0)
            {
                ActiveDatabase.ErrorAdd(51151, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                Result = false;
            }
            if (Month < 1 || Month > 12)
            {
                ActiveDatabase.ErrorAdd(51152, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                Result = false;
            }
            if (MonthWorkDaysColumnInAccruedTable == "")
            {
                ActiveDatabase.ErrorAdd(51153, "", "Fill salary parameters.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                Result = false;
            }
            if (MonthWorkDays == 0)
            {
                ActiveDatabase.ErrorAdd(51154, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                Result = false;
            }

            return Result;
        }
        #endregion
        #region "EmployeeList"......................
        /// <summary>
        /// Convenience wrapper: returns null when the read fails, otherwise the same
        /// DataTableEmployeeAccrueds object that later edits and UpdateEmployeeYearAccrueds use.
        /// </summary>
        public DataTable GetDataTableEmployeeYearAccrueds(DataBase pActiveDataBase, int OA_EmployeeID)
        {
            if (!GetEmployeeYearAccrueds(pActiveDataBase, OA_EmployeeID))
                return null;
            return DataTableEmployeeAccrueds;
        }

        /// <summary>
        /// Loads all accrued rows of one employee for the parameter year, ordered by month, and the
        /// period from parameter row 1. It then attaches OnColumnChanging to the loaded table, so
        /// edits to J and AA are checked as the caller makes them.
        /// </summary>
        public bool GetEmployeeYearAccrueds(DataBase pActiveDatabase, int OA_EmployeeID)
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseEA = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableEA = new DataTable[2];

            // With month ordering and a full year of rows, row index i holds month i + 1.
            // SetRepeatableFields relies on that mapping.
            MySaveDataToDatabaseEA[0].TableName = "OA_SalaryAccrueds";
            MySaveDataToDatabaseEA[0].ID_FieldName = "OA_SalaryAccruedsID";
            MySaveDataToDatabaseEA[0].WHERE_String = " WHERE [Year] IN (SELECT [Year] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1) AND [OA_EmployeeID] = " + OA_EmployeeID.ToString();
            MySaveDataToDatabaseEA[0].ORDERBY_String = "[Month]";

            // Read-only description used only to refresh Year and Month. TableIsNotForUpdate keeps
            // it out of the save.
            MySaveDataToDatabaseEA[1].TableName = TableName;
            MySaveDataToDatabaseEA[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseEA[1].SQL_SELECT_String = "SELECT Year,Month FROM " + TableName;
            MySaveDataToDatabaseEA[1].WHERE_String = "[OA_SalaryParametersID]=1";
            MySaveDataToDatabaseEA[1].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseEA, WorkingDataTableEA, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTableEmployeeAccrueds = WorkingDataTableEA[0];
            // The handler is attached to the table just read, which replaces the previous one.
            // Each call therefore guards its own new table.
            DataTableEmployeeAccrueds.ColumnChanging += OnColumnChanging;
            if (WorkingDataTableEA[1].Rows.Count > 0)
            {
                Year = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableEA[1].Rows[0]["Year"].ToString());
                Month = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableEA[1].Rows[0]["Month"].ToString());
            }

            return true;
        }

        /// <summary>
        /// Validates edits to AA and J for each row. It first loads the employee's legal name for
        /// the error text, so every column change, not only AA or J, costs one Employee lookup.
        /// When a check fails, an error is recorded and the proposed value becomes DBNull.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            Employee EmployeeINFO = new Employee();
            EmployeeINFO.GetByID(int.Parse(args.Row["OA_EmployeeID"].ToString()), ActiveDatabase);
            string EmployeeName = EmployeeINFO.LegalName;

            try
            {
                switch (args.Column.ColumnName)
                {
                    case "AA":
                        int AANorm = 0;
                        // TryParse leaves 0 when J is empty, so AA is then compared with 0.
                        // Example: J is 22 and the proposed AA is 20; 20 < 22, so AA becomes
                        // DBNull and error 51204 is recorded.
                        int.TryParse(args.Row["J"].ToString(), out AANorm);
                        // int.Parse throws for values that are not whole numbers, including
                        // DBNull. The empty catch then swallows the exception and the proposed
                        // value is kept unchanged.
                        if (int.Parse(args.ProposedValue.ToString()) < AANorm)
                        {
                            // The message uses the instance Month, which comes from the parameter
                            // row, not the month of the edited row.
                            ActiveDatabase.ErrorAdd(51204, "", "[" + EmployeeName + "] [" + args.ProposedValue.ToString() + " < " + AANorm + "]" + '\n' + "[OA_EmployeeID=" + args.Row["OA_EmployeeID"] + "], [Month=" + Month + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OnColumnChanging", "DORVOTRO_Accounting", 0);
                            args.ProposedValue = DBNull.Value;
                        }
                        break;

                    case "J":
                        // The mirror check: a proposed J greater than the row's AA, or greater
                        // than 0 when AA is empty, is replaced by DBNull.
                        int JNorm = 0;
                        int.TryParse(args.Row["AA"].ToString(), out JNorm);
                        if (int.Parse(args.ProposedValue.ToString()) > JNorm)
                        {
                            ActiveDatabase.ErrorAdd(51204, "", "[" + EmployeeName + "] [" + args.ProposedValue.ToString() + " > " + JNorm + "]" + '\n' + "[OA_EmployeeID=" + args.Row["OA_EmployeeID"] + "], [Month=" + Month + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OnColumnChanging", "DORVOTRO_Accounting", 0);
                            args.ProposedValue = DBNull.Value;
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// After a repeatable field changes in one month row, copies that value forward into later
        /// month rows up to the first month that already has a salary result.
        /// ExistsSalaryResultInArchive returns that result month, or 0 when there is none. The
        /// method returns true in every case.
        /// </summary>
        public bool SetRepeatableFields(DataTable EmployeeAccruedsDT, int EmployeeID, string ColumnName, int pCurrentRowForMonth, ref int ExistsSalaryResultInArchive)
        {
            //Set ExistsSalaryResultInArchive = 0, if Month has no result in salary archive
            ExistsSalaryResultInArchive = 0;

            //Check field property
            bool DataExists = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[RepeatableField]", "[OA_SalaryAccruedFields]", "WHERE [Name]=N'" + SQLText(ColumnName) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
            // Row index 11 is the last month, so there is nothing to copy forward from it.
            // Non-repeatable fields are left as they are.
            if (pCurrentRowForMonth <= (12 - 1) && DataExists)
            {
                // Looks for the earliest result month of this employee and year after the month
                // following the current row. For row 2 (month 3) it searches for months greater
                // than 4.
                ExistsSalaryResultInArchive = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT Top(1) " +
                                                                "      [Month]" +
                                                                "  FROM [OA_SalaryResults] " +
                                                                "  WHERE OA_EmployeeID = " + EmployeeID + " AND Year = '" + Year + "'" +
                                                                "    AND Month > " + (pCurrentRowForMonth + 1) +
                                                                " ORDER BY [Month]", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                // Example: current row 2 and a first result in month 6 give LastRowToFill 5, so
                // rows 3 and 4 (months 4 and 5) are filled. With no result, rows 3 to 11 are
                // filled.
                int LastRowToFill = ExistsSalaryResultInArchive == 0 ? 12 : ExistsSalaryResultInArchive - 1;

                // Indexing past the loaded rows throws, and the empty catch ends the copy
                // silently.
                try
                {
                    //Actual month value is copied to all not calculated future months records
                    for (int i = pCurrentRowForMonth + 1; i < LastRowToFill; i++)
                        EmployeeAccruedsDT.Rows[i][ColumnName] = EmployeeAccruedsDT.Rows[pCurrentRowForMonth][ColumnName];
                    //Field to archive table automatically accept after saving
                    EmployeeAccruedsDT.AcceptChanges();
                }
                catch
                { }
            }
            return true;
        }

        /// <summary>
        /// Saves the rows loaded by GetEmployeeYearAccrueds. The permission check uses the Addnew
        /// action against the accrued view and table. CheckProperties runs before the transaction
        /// opens, so a year mismatch writes nothing.
        /// </summary>
        public bool UpdateEmployeeYearAccrueds()
        {
            //Test user permissions
            ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, "ViewOA_SalaryAccrueds", "OA_SalaryAccrueds", DataTableEmployeeAccrueds))
                return false;

            //If "Testing" is on, false
            if (!CheckProperties(UpdateAction))
                return false;

            //Start or join transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                       ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            //Set permission for user
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabaseEA);

            //Save data
            bool result = MyDORVOTRO_Tools.SaveDataToDatabase(MySaveDataToDatabaseEA, WorkingDataTableEA, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                             ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                             ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting", 0);
                return false;
            }

            //Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Compares the Year of every loaded accrued row, as a string, with the Year of parameter
        /// row 1. The first mismatch records error 51211 and stops the save.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            string SalaryYear = MyDORVOTRO_Tools.GetValue("SELECT Year FROM " + TableName + " WHERE [OA_SalaryParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                       ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            foreach (DataRow row in WorkingDataTableEA[0].Rows)
            {
                if (row["Year"].ToString() != SalaryYear)
                {
                    ActiveDatabase.ErrorAdd(51211, "", "<T>Year</T> [" + row["Year"].ToString() + "] <T>Accrued year</T> [" + SalaryYear + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            return true;
        }
        #endregion
        #region "Employee List".....................
        /// <summary>
        /// Returns the employee view for salary calculation with an added Checked column.
        /// Filter_String is passed to GetViewPermission together with the user's view permission.
        /// When the read fails, the method returns an empty table with the same layout instead of
        /// null.
        /// </summary>
        public DataTable GetDatatableEmployeeList(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", int Year = 0, int Month = 0)
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseEL = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableEL = new DataTable[1];

            MySaveDataToDatabaseEL[0].TableName = "ViewOA_EmployeeSalaryCalculation";
            MySaveDataToDatabaseEL[0].ID_FieldName = "OA_EmployeeID";
            MySaveDataToDatabaseEL[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseEL[0].ORDERBY_String = SORT_String;
            // Readability is checked against OA_Employee, and 1=2 returns an empty table with the
            // view's columns.
            if (!ActiveDatabase.IsTableReadable("OA_Employee", "ViewOA_EmployeeSalaryCalculation"))
                MySaveDataToDatabaseEL[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseEL[0].WHERE_String = ActiveDatabase.GetViewPermission("ViewOA_EmployeeSalaryCalculation", Filter_String);

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseEL, WorkingDataTableEL, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                             ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // After a failed read the error is recorded, and the query runs again with 1=2 and
                // no ORDER BY. A filter or sort value that broke the first read therefore cannot
                // break the second.
                MySaveDataToDatabaseEL[0].WHERE_String = "1=2";
                MySaveDataToDatabaseEL[0].ORDERBY_String = "";
                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseEL, WorkingDataTableEL, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                                             ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout))
                {
                    // Checked is a client-only bool column that holds the user's selection. It is
                    // not part of the view.
                    WorkingDataTableEL[0].Columns.Add("Checked", typeof(bool));
                    return (WorkingDataTableEL[0]);
                }
            }
            WorkingDataTableEL[0].Columns.Add("Checked", typeof(bool));
            return (WorkingDataTableEL[0]);
        }
        #endregion
        #region "EmployeeMonthAccruedsAndResults"....
        /// <summary>
        /// Sets the working employee, period, macro and report number, then reads that employee's
        /// accrued rows, the matching result row and the employee's OA_DebitorCreditorID in one
        /// call. This is the setup that UpdateEmployeeMonthAccruedsAndResults, SUM and AVARAGE
        /// expect.
        /// </summary>
        public bool GetEmployeeMonthAccruedsAndResults(DataBase pActiveDataBase, int pOA_EmployeeID, int pYear, int pMonth, int pOA_MacrosID, string pReportNumber)
        {
            ActiveDatabase = pActiveDataBase;

            //Set parameters
            OA_EmployeeID = pOA_EmployeeID;
            Year = pYear;
            Month = pMonth;
            OA_MacrosID = pOA_MacrosID;
            ReportNumber = pReportNumber;
            // Reset before reading, so that a failed read leaves 0 rather than the previous
            // employee's keys.
            _OA_SalaryResultsID = 0;
            _OA_DebitorCreditorID = 0;

            MySaveDataToDatabaseEAR = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            WorkingDataTableEAR = new DataTable[3];
            MySaveDataToDatabaseEAR[0].TableName = "OA_SalaryAccrueds";
            MySaveDataToDatabaseEAR[0].ID_FieldName = "OA_SalaryAccruedsID";
            MySaveDataToDatabaseEAR[0].WHERE_String = " WHERE [OA_EmployeeID]=" + pOA_EmployeeID.ToString() + " AND [Year] =" + pYear.ToString() + " AND [Month]=" + pMonth.ToString();

            MySaveDataToDatabaseEAR[1].TableName = "OA_SalaryResults";
            MySaveDataToDatabaseEAR[1].ID_FieldName = "OA_SalaryResultsID";
            // The report number goes in as an N'...' literal after SQLText, so quotes inside it
            // are doubled.
            MySaveDataToDatabaseEAR[1].WHERE_String = " WHERE [OA_EmployeeID]=" + pOA_EmployeeID.ToString() + " AND [OA_MacrosID]=" + pOA_MacrosID + " AND [Year] =" + pYear.ToString() + " AND [Month]=" + pMonth.ToString() +
                                                      " AND [ReportNumber]=N'" + SQLText(pReportNumber) + "'";

            // Read-only lookup used only to get OA_DebitorCreditorID, which SUM_ByPerson needs.
            MySaveDataToDatabaseEAR[2].TableName = "OA_Employee";
            MySaveDataToDatabaseEAR[2].ID_FieldName = "OA_EmployeeID";
            MySaveDataToDatabaseEAR[2].SQL_SELECT_String = "SELECT [OA_DebitorCreditorID] FROM [OA_Employee] ";
            MySaveDataToDatabaseEAR[2].WHERE_String = " WHERE [OA_EmployeeID]=" + pOA_EmployeeID.ToString();
            MySaveDataToDatabaseEAR[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseEAR, WorkingDataTableEAR, pActiveDataBase.DBCeConnection, pActiveDataBase.oCeTrans, pActiveDataBase.DBConnection, pActiveDataBase.oTrans,
                                             pActiveDataBase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            EmployeeMonthAccrueds = WorkingDataTableEAR[0];
            EmployeeResults = WorkingDataTableEAR[1];

            // When no result exists yet, a new row keyed by employee, macro, period and report
            // number is added, and _OA_SalaryResultsID stays 0. The row is then saved as an
            // insert, and SUM counts all current-month results.
            if (EmployeeResults.Rows.Count == 0)
            {
                EmployeeResults.Rows.Add();
                EmployeeResults.Rows[0]["OA_EmployeeID"] = pOA_EmployeeID;
                EmployeeResults.Rows[0]["OA_MacrosID"] = pOA_MacrosID;
                EmployeeResults.Rows[0]["Year"] = pYear;
                EmployeeResults.Rows[0]["Month"] = pMonth;
                EmployeeResults.Rows[0]["ReportNumber"] = pReportNumber;
                _OA_SalaryResultsID = 0;
            }
            else
                _OA_SalaryResultsID = MyDORVOTRO_Tools.GetIntValue(EmployeeResults.Rows[0]["OA_SalaryResultsID"].ToString());

            if (WorkingDataTableEAR[2].Rows.Count > 0)
                _OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableEAR[2].Rows[0]["OA_DebitorCreditorID"].ToString());

            return true;
        }

        /// <summary>
        /// Returns the accrued table loaded by GetEmployeeMonthAccruedsAndResults, or null before
        /// that call.
        /// </summary>
        public DataTable GetDataTableEmployeeMonthAccrueds()
        { return EmployeeMonthAccrueds; }

        /// <summary>
        /// Returns the result table loaded by GetEmployeeMonthAccruedsAndResults, or null before
        /// that call.
        /// </summary>
        public DataTable GetDataTableEmployeeResults()
        { return EmployeeResults; }

        /// <summary>
        /// Saves the result row and, when SaveAccrueds is true, also the employee's accrued rows.
        /// GetEmployeeMonthAccruedsAndResults must have run first, because it builds
        /// MySaveDataToDatabaseEAR.
        /// </summary>
        public bool UpdateEmployeeMonthAccruedsAndResults(bool SaveAccrueds = false)
        {
            // Setting TableIsNotForUpdate on index 0 switches the accrued save on or off for this
            // call. The employee description at index 2 stays read-only either way.
            MySaveDataToDatabaseEAR[0].TableIsNotForUpdate = !SaveAccrueds;

            //Test user permissions
            if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, ViewName, TableName, DataTable_))
                return false;

            //Start or join transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                       ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            //Save data
            bool result = MyDORVOTRO_Tools.SaveDataToDatabase(MySaveDataToDatabaseEAR, WorkingDataTableEAR, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                          ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                          ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting", 0);
                return false;
            }

            //Commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Deletes one OA_SalaryResults row by key, within whatever transaction ActiveDatabase
        /// holds. The name DeleteEmployeeResults and the key are passed on to RunSQLCommand along
        /// with the statement.
        /// </summary>
        public bool DeleteResult(int pOA_SalaryResultsID)
        {
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_SalaryResults] WHERE [OA_SalaryResultsID]=" + pOA_SalaryResultsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                       ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                                       ActiveDatabase.OA_UsersID, "DeleteEmployeeResults", "OA_SalaryResults", pOA_SalaryResultsID);
            return true;
        }
        /// <summary>
        /// Returns SUM of a result column over a window of earlier months plus earlier results of
        /// the current month. The window is NumberOfPreviousMonths before Month, or the earlier
        /// months of Year when it is 0. It relies on OA_EmployeeID, Year, Month and the keys set by
        /// GetEmployeeMonthAccruedsAndResults.
        /// </summary>
        public double SUM(DataBase pActiveDatabase, string SalaryResultFieldName, int NumberOfPreviousMonths = 0, string CheckResultFieldName = "", bool SUM_ByPerson = false)
        {
            // SUM_ByPerson widens the filter to every employee linked to the same
            // OA_DebitorCreditorID, so results of several employee records of one person are added
            // together.
            string whereOA_EmployeeID = SUM_ByPerson ? " [OA_EmployeeID] IN (SELECT [OA_EmployeeID] FROM [OA_Employee] WHERE [OA_DebitorCreditorID]=" + _OA_DebitorCreditorID + ")" :
                                                      "[OA_EmployeeID]=" + OA_EmployeeID;
            // When a check column is given, only rows where that column is non-NULL and non-zero
            // are included.
            string whereCheckResult = MyDORVOTRO_Tools.GetStringValue(CheckResultFieldName) == "" ? "" : " AND [" + SQLName(MyDORVOTRO_Tools.GetStringValue(CheckResultFieldName)) + "] IS NOT NULL AND [" + SQLName(MyDORVOTRO_Tools.GetStringValue(CheckResultFieldName)) + "]<>0 ";

            string periodWhere = "";
            // With 0 the window is all earlier months of Year. For Month 1 there are none, so only
            // the current month is used below.
            if (NumberOfPreviousMonths == 0)
            {
                if (Month > 1)
                    periodWhere = "([Year]=" + Year.ToString() + " AND [Month]<" + Month.ToString() + ")";
            }
            else if (Month > NumberOfPreviousMonths)
            {
                // The window fits inside Year. Example: NumberOfPreviousMonths 3 and Month 5 give
                // [Month] IN (2,3,4).
                periodWhere = "([Year]=" + Year.ToString() + " AND [Month] IN ";
                string firstComma = "(";
                for (int i = Month - NumberOfPreviousMonths; i < Month; i++)
                {
                    periodWhere += firstComma + i.ToString();
                    firstComma = ",";
                }
                periodWhere += "))";
            }
            else
            {
                // The window reaches into earlier years. It splits into whole past years plus a
                // tail of months at the end of the oldest year. Example: NumberOfPreviousMonths 5
                // and Month 3 give 3 months before the year, PastYears 0 and a tail of 3. The
                // result is months 10..12 of Year-1, then months 1..2 of Year, i.e. five months.
                int TotalPreviousMonths = NumberOfPreviousMonths - Month + 1;
                int PastYears = TotalPreviousMonths / 12;
                int LastMonthCount_ = NumberOfPreviousMonths - Month + 1 - PastYears * 12;
                string firstComma = "(";
                if (LastMonthCount_ > 0)
                {
                    // The oldest partial year is Year - PastYears - 1, and the tail starts at
                    // month 12 - LastMonthCount_ + 1. Example: NumberOfPreviousMonths 14 and Month
                    // 3 give PastYears 1 and tail 0, so this part is skipped. All of Year-1 is
                    // added below, plus months 1 and 2 of Year.
                    periodWhere += "([Year]=" + (Year - PastYears - 1).ToString() + " AND [Month] IN ";
                    for (int i = 12 - LastMonthCount_ + 1; i <= 12; i++)
                    {
                        periodWhere += firstComma + i.ToString();
                        firstComma = ",";
                    }
                    periodWhere += "))";
                }
                // Each whole past year is matched without a month filter. When no tail was added,
                // the first year gets no leading OR.
                for (int i = Year - PastYears; i < Year; i++)
                    periodWhere += (periodWhere == "" ? "" : " OR ") + " [Year]=" + i.ToString();
                if (Month > 1)
                {
                    periodWhere += " OR ([Year]=" + Year.ToString() + " AND [Month] IN ";
                    firstComma = "(";
                    for (int i = 1; i < Month; i++)
                    {
                        periodWhere += firstComma + i.ToString();
                        firstComma = ",";
                    }
                    periodWhere += "))";
                }
            }
            // Only results of the current month with a key below the loaded result are included,
            // so the total excludes the current row and any later ones. For a new row (key 0) the
            // key test is dropped and the whole current month counts.
            string whereID = _OA_SalaryResultsID == 0 ? "" : " AND [OA_SalaryResultsID]<" + _OA_SalaryResultsID.ToString();

            if (periodWhere == "")
                periodWhere = "[Year]=" + Year.ToString() + " AND [Month]=" + Month.ToString() + whereID;
            else
                periodWhere = periodWhere + (periodWhere == "" ? "" : " OR ") + "([Year]=" + Year.ToString() + " AND [Month]=" + Month.ToString() + whereID + ")";

            string SQL = "SELECT SUM([" + SQLName(SalaryResultFieldName.Trim()) + "]) FROM [OA_SalaryResults] WHERE " + whereOA_EmployeeID + whereCheckResult + " AND (" + periodWhere + ")";
            // The second argument 8 goes to GetDoubleValue together with the fetched value. An
            // empty SUM result is converted by that call as well.
            double result = MyDORVOTRO_Tools.GetDoubleValue(MyDORVOTRO_Tools.GetValue(SQL, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans), 8);
            return result;
        }
        /// <summary>
        /// Average of a result column over the same period window as SUM, for OA_EmployeeID only.
        /// Zero values do not count toward the divisor. The method returns 0 when the read fails or
        /// no row is non-zero. Example: values 300, 0, 0 and 300 give 600 / 2 = 300.
        /// </summary>
        public double AVARAGE(DataBase pActiveDataBase, string SalaryResultFieldName, int NumberOfPreviousMonths = 0)
        {
            string whereOA_EmployeeID = "[OA_EmployeeID]=" + OA_EmployeeID;

            string periodWhere = "";
            if (NumberOfPreviousMonths == 0)
            {
                if (Month > 1)
                    periodWhere = "([Year]=" + Year.ToString() + " AND [Month]<" + Month.ToString() + ")";
            }
            else if (Month > NumberOfPreviousMonths)
            {
                periodWhere = "([Year]=" + Year.ToString() + " AND [Month] IN ";
                string firstComma = "(";
                for (int i = Month - NumberOfPreviousMonths; i < Month; i++)
                {
                    periodWhere += firstComma + i.ToString();
                    firstComma = ",";
                }
                periodWhere += "))";
            }
            else
            {
                int TotalPreviousMonths = NumberOfPreviousMonths - Month + 1;
                int PastYears = TotalPreviousMonths / 12;
                int LastMonthCount_ = NumberOfPreviousMonths - Month + 1 - PastYears * 12;
                string firstComma = "(";
                if (LastMonthCount_ > 0)
                {
                    periodWhere += "([Year]=" + (Year - PastYears - 1).ToString() + " AND [Month] IN ";
                    for (int i = 12 - LastMonthCount_ + 1; i <= 12; i++)
                    {
                        periodWhere += firstComma + i.ToString();
                        firstComma = ",";
                    }
                    periodWhere += "))";
                }
                for (int i = Year - PastYears; i < Year; i++)
                    periodWhere += (periodWhere == "" ? "" : " OR ") + " [Year]=" + i.ToString();
                if (Month > 1)
                {
                    periodWhere += " OR ([Year]=" + Year.ToString() + " AND [Month] IN ";
                    firstComma = "(";
                    for (int i = 1; i < Month; i++)
                    {
                        periodWhere += firstComma + i.ToString();
                        firstComma = ",";
                    }
                    periodWhere += "))";
                }
            }

            // Unlike SUM, the key test is always added here. With _OA_SalaryResultsID 0, the
            // current month contributes only rows whose key is below 0.
            if (periodWhere == "")
                periodWhere = "[Year]=" + Year.ToString() + " AND [Month]=" + Month.ToString() + " AND [OA_SalaryResultsID]<" + _OA_SalaryResultsID.ToString();
            else
                periodWhere = periodWhere + (periodWhere == "" ? "" : " OR ") + "([Year]=" + Year.ToString() + " AND [Month]=" + Month.ToString() + " AND [OA_SalaryResultsID]<" + _OA_SalaryResultsID.ToString() + ")";

            // Two scalar queries, total and count of non-zero rows, are read together through the
            // same helper. The descriptions give no table name and are used for reading only.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseAVG = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            DataTable[] WorkingDataTableAVG = new DataTable[2];

            MySaveDataToDatabaseAVG[0].SQL_SELECT_String = "SELECT SUM([" + SQLName(SalaryResultFieldName.Trim()) + "]) FROM [OA_SalaryResults] WHERE " + whereOA_EmployeeID + " AND (" + periodWhere + ")";
            MySaveDataToDatabaseAVG[1].SQL_SELECT_String = "SELECT COUNT(*) FROM [OA_SalaryResults] WHERE [" + SQLName(SalaryResultFieldName.Trim()) + "] <>0 AND " + whereOA_EmployeeID + " AND (" + periodWhere + ")";
            // The read uses ActiveDatabase, while the pActiveDataBase argument is not used here,
            // so an earlier call must have set the field.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseAVG, WorkingDataTableAVG, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                             ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "AVARAGE", "DORVOTRO_Accounting", 0);
                return 0D;
            }
            double result = 0;
            // The division runs only when both tables have a row and the count is above 0, which
            // avoids dividing by zero.
            if (WorkingDataTableAVG[0].Rows.Count > 0 && WorkingDataTableAVG[1].Rows.Count > 0 && MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableAVG[1].Rows[0][0].ToString(), 8) > 0)
                result = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableAVG[0].Rows[0][0].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableAVG[1].Rows[0][0].ToString(), 8);
            return result;
        }
        #endregion
        #region "SalaryResultsArchive"...............
        /// <summary>
        /// The parameters hide the fields of the same names, so the instance period, macro and
        /// report are left unchanged. It returns every row of ViewOA_SalaryResults for the given
        /// macro, period and report number, or null on failure.
        /// </summary>
        public DataTable GetDataTableReportResult(DataBase pActiveDatabase, int Year, int Month, int OA_MacrosID, string ReportNumber)
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseSRR = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableSRR = new DataTable[1];

            MySaveDataToDatabaseSRR[0].TableName = "ViewOA_SalaryResults";
            MySaveDataToDatabaseSRR[0].ID_FieldName = "OA_SalaryResultsID";
            MySaveDataToDatabaseSRR[0].WHERE_String = " WHERE [OA_MacrosID]=" + OA_MacrosID + " AND [Year] =" + Year.ToString() + " AND [Month]=" + Month.ToString() +
                                                      " AND [ReportNumber]=N'" + SQLText(ReportNumber) + "'";
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseSRR, WorkingDataTableSRR, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDataTableReportResult", "DORVOTRO_Accounting", 0);
                return null;
            }

            return WorkingDataTableSRR[0];
        }
        /// <summary>
        /// Returns the distinct period, macro and report combinations in OA_SalaryResults through
        /// the ref parameter. The caller's table has its columns cleared first and is then replaced
        /// by the new table on success. On failure the caller keeps a table without columns.
        /// </summary>
        public bool GetYearMonthMacrosReport(DataBase pActiveDatabase, ref DataTable table)
        {
            ActiveDatabase = pActiveDatabase;

            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseASR = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTableASR = new DataTable[1];

            MySaveDataToDatabaseASR[0].TableName = "OA_SalaryResults";
            MySaveDataToDatabaseASR[0].ID_FieldName = "OA_SalaryResultsID";
            MySaveDataToDatabaseASR[0].SQL_SELECT_String = "SELECT DISTINCT Year,Month,OA_MacrosID,ReportNumber FROM OA_SalaryResults";
            table.Columns.Clear();
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseASR, WorkingDataTableASR, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetYearMonthMacrosReport", "DORVOTRO_Accounting", 0);
                return false;
            }

            table = WorkingDataTableASR[0];

            return true;
        }
        /// <summary>
        /// Fills SalaryReportResult with the rows of ViewOA_SalaryResults for the selected period,
        /// macro and report number, narrowed by Filter_String and sorted by SORT_String. The
        /// Selected values are loaded from the parameter table only while SalaryReportResult has no
        /// columns, i.e. before the first successful call. After that, callers can change them
        /// between calls.
        /// </summary>
        public bool FillSalaryResult(DataBase pActiveDatabase, string Filter_String = "", string SORT_String = "")
        {
            if (SalaryReportResult.Columns.Count == 0)
            {
                DataTable dt_Filter = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM [OA_SalaryParameters]", dt_Filter, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection,
                            pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
                // Takes the first parameter row as the default filter.
                SelectedYear = dt_Filter.Rows[0]["Year"].ToString();
                SelectedMonth = dt_Filter.Rows[0]["Month"].ToString();
                SelectedMacroID = dt_Filter.Rows[0]["OA_MacrosID"].ToString();
                SelectedNumber = dt_Filter.Rows[0]["ReportNumber"].ToString();
            }

            // Local arrays with the same names as the fields, so the arrays built by
            // RelGetProperties and used by SetSalaryPeriod are left untouched.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTable = new DataTable[1];

            // The caller's filter is joined to the fixed conditions with AND.
            if (Filter_String != "")
                Filter_String = " AND " + Filter_String;

            MySaveDataToDatabase[0].TableName = "ViewOA_SalaryResults";
            // The values are compared as quoted literals after SQLText, and ReportNumber as an
            // N'...' literal.
            MySaveDataToDatabase[0].WHERE_String = "Year = '" + SQLText(SelectedYear) + "' AND Month = '" + SQLText(SelectedMonth) + "' AND OA_MacrosID = '" + SQLText(SelectedMacroID) + "' AND ReportNumber = N'" + SQLText(SelectedNumber) + "'" + Filter_String;
            MySaveDataToDatabase[0].ORDERBY_String = SORT_String;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetYearMonthMacrosReport", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Each call replaces SalaryReportResult with a new table. Adding "Month name" here
            // therefore never meets an existing column of that name.
            SalaryReportResult = WorkingDataTable[0];
            SalaryReportResult.Columns.Add("Month name");
            return true;
        }
        /// <summary>
        /// Returns ViewOA_SalaryResults rows filtered by Filter_String and sorted by SORT_String
        /// exactly as given, with an empty string column "Month name" for the caller to fill. It
        /// returns null on failure.
        /// </summary>
        public DataTable GetDataTableSalaryResultArchive(DataBase pActiveDatabase, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDatabase;

            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabasesrs = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTablesrs = new DataTable[1];

            MySaveDataToDatabasesrs[0].TableName = "ViewOA_SalaryResults";
            MySaveDataToDatabasesrs[0].WHERE_String = Filter_String;
            MySaveDataToDatabasesrs[0].ORDERBY_String = SORT_String;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabasesrs, WorkingDataTablesrs, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDataTableSalaryResultArchive", "DORVOTRO_Accounting", 0);
                return null;
            }
            // The column is added only if the view does not already supply one, since adding a
            // duplicate name would throw.
            if (!WorkingDataTablesrs[0].Columns.Contains("Month name"))
                WorkingDataTablesrs[0].Columns.Add("Month name");
            return WorkingDataTablesrs[0];
        }
        /// <summary>
        /// Same as GetDataTableSalaryResultArchive, but for ViewOA_SalaryAccrueds, with the same
        /// conditional "Month name" column.
        /// </summary>
        public DataTable GetDataTableSalaryAccruedsArchive(DataBase pActiveDatabase, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDatabase;
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = "ViewOA_SalaryAccrueds";
            MySaveDataToDatabase[0].WHERE_String = Filter_String;
            MySaveDataToDatabase[0].ORDERBY_String = SORT_String;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDataTableSalaryAccruedsArchive", "DORVOTRO_Accounting", 0);
                return null;
            }
            if (!WorkingDataTable[0].Columns.Contains("Month name"))
                WorkingDataTable[0].Columns.Add("Month name");
            return WorkingDataTable[0];
        }
        #endregion

        #region "SalaryReportNumbers"
        /// <summary>
        /// Lists every period, macro and report number in OA_SalaryResults, newest first, with the
        /// macro's Comment added to each row. The macros are read from OA_Macros rows with
        /// MacroType 4, in the same call. It returns null on failure.
        /// </summary>
        public DataTable GetDataTableReportNumbers(DataBase pActiveDatabase)
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseASR = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableASR = new DataTable[2];

            MySaveDataToDatabaseASR[0].SQL_SELECT_String = "SELECT DISTINCT [Year],[Month],[OA_MacrosID],[ReportNumber] FROM [OA_SalaryResults] ORDER BY [Year] DESC,[Month] DESC,[OA_MacrosID] DESC,[ReportNumber] DESC ";
            MySaveDataToDatabaseASR[1].SQL_SELECT_String = "SELECT [OA_MacrosID],[Comment] FROM [OA_Macros] WHERE [MacroType]=4";
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseASR, WorkingDataTableASR, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDataTableAllSalaryReportNames", "DORVOTRO_Accounting", 0);
                return null;
            }

            // Comment is added on the client because the distinct query cannot carry it. It is
            // filled by looking up the second table.
            WorkingDataTableASR[0].Columns.Add("Comment", typeof(string));
            if (WorkingDataTableASR[0].Rows.Count > 0)
            {
                int OA_MacrosID = 0;
                string Comment = "";
                foreach (DataRow row in WorkingDataTableASR[0].Rows)
                {
                    int OA_MacrosID_ = MyDORVOTRO_Tools.GetIntValue(row["OA_MacrosID"].ToString());
                    // A lookup runs only when the macro differs from the previous row, so runs of
                    // the same OA_MacrosID reuse the Comment already found.
                    if (OA_MacrosID_ != OA_MacrosID)
                    {
                        OA_MacrosID = OA_MacrosID_;
                        // FindInDataTable returns -1 when the macro is not in the MacroType 4
                        // list. Comment is then left as it was.
                        int Row_ = MyDORVOTRO_Tools.FindInDataTable(WorkingDataTableASR[1], "OA_MacrosID", OA_MacrosID_.ToString(), 0);
                        if (Row_ != -1)
                            Comment = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableASR[1].Rows[Row_]["Comment"].ToString());
                    }
                    row["Comment"] = Comment;
                }
            }

            return WorkingDataTableASR[0];
        }
        #endregion

        #region "Salary accounts"
        /// <summary>
        /// Returns the salary accounts with their booking accounts, one row for each
        /// department-specific assignment and one for each general salary account. It returns null
        /// on failure.
        /// </summary>
        public DataTable GetDataTableSalaryAccounts(DataBase pActiveDatabase)
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseSA = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableSA = new DataTable[1];

            // The first SELECT's RIGHT JOIN chain keeps every OA_SalaryDepartmentAccounts row,
            // even without a matching account, department or salary account. The second keeps
            // every OA_SalaryAccounts row and fills in 0 and '' for the department. UNION then
            // removes rows that are identical in both parts.
            MySaveDataToDatabaseSA[0].SQL_SELECT_String = "SELECT [SA].[Name],[DA].[OA_EmployeeDepartmentID],[D].[Name] AS [Department],[A].[Account] AS [Account],[DA].[CreateSubAccounts]" +
                                   "FROM [OA_SalaryAccounts] AS [SA] " +
                                   "RIGHT JOIN ([OA_Accounts] AS [A] " +
                                   "RIGHT JOIN ([OA_EmployeeDepartment] AS [D] " +
                                   "RIGHT JOIN [OA_SalaryDepartmentAccounts] AS [DA]" +
                                   "ON [D].[OA_EmployeeDepartmentID]=[DA].[OA_EmployeeDepartmentID])" +
                                   "ON [A].[OA_AccountsID]=[DA].[OA_AccountsID])" +
                                   "ON [SA].[OA_SalaryAccountsID]=[DA].[OA_SalaryAccountsID] "+
                                   "UNION "+
                                   "SELECT [SA].[Name],0,'',[A].[Account],[SA].[CreateSubAccounts]" +
                                   "FROM [OA_Accounts] AS [A] "+
                                   "RIGHT JOIN [OA_SalaryAccounts] AS [SA]"+
                                   "ON [A].[OA_AccountsID]=[SA].[OA_AccountsID]";
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseSA, WorkingDataTableSA, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans,
                                             pActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDataTableAllSalaryReportNames", "DORVOTRO_Accounting", 0);
                return null;
            }

            return WorkingDataTableSA[0];
        }
        #endregion
        #endregion
    }
}

/*
 * Loads, edits, checks, saves and deletes one employee record with its salary accrual rows, and
 * fills employee lists, all through a shared DataBase object and the DORVOTRO_Tools helpers. Lists
 * run through ListFillData and ListRefresh, plus fillAdditionalFields when salary rows are wanted.
 * Get, GetByID, Duplicate and Delete load through GetProperties, and AddNew loads through
 * PrepareNewProperties. Both loaders fill the MySaveDataToDatabase and WorkingDataTable arrays, in
 * different index layouts, and Update and RealDelete later save from those arrays inside one
 * transaction. The lookup property setters query through ActiveDatabase, so a loader must run
 * first.
 */
using System;
using System.Linq;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data;

using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// Marks the class as visible to COM clients, so its public fields, properties and methods can
    /// be reached through COM interop.
    /// </summary>
    [ComVisible(true)]
    public class Employee
    {

        //===============================================================================================
        public string ViewName = "ViewOA_Employee";
        /// <summary>
        /// This is the table that SetProperties writes and that Update and RealDelete change.
        /// ViewName is its read-only counterpart, used for lists, permission checks and the extra
        /// display columns.
        /// </summary>
        public string TableName = "OA_Employee";
        /// <summary>
        /// Key column name shared by the table, the view and the list subqueries. ListRefresh uses
        /// it both inside the IN subquery and as the sort order of the salary rows.
        /// </summary>
        public string IDFieldName = "OA_EmployeeID";

        /// <summary>
        /// Set by every public entry point before any query runs. The lookup property setters and
        /// ClearPublicVariables also read it, so an entry point must have set it before they are
        /// used.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Helper instance that performs reads, saves, lookups and transactions. It also holds
        /// ErrorNumber, ErrorDescription and ErrorCommand of its last call, which the error reports
        /// here read right after a failed call.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools(); // -->>Common clas
        /// <summary>
        /// Action that the next Update performs: ActionType_Update after Get or GetByID,
        /// ActionType_Addnew after AddNew or Duplicate, and ActionType_Delete while Delete runs.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;

        /// <summary>
        /// Row 0 of OA_Employee as read for editing. SetProperties copies the keys, dates and
        /// comment into it, and Update saves it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Row 0 of the view for the same ID, used read-only. GetProperties copies the display
        /// fields, such as names, city and bank data, from it.
        /// </summary>
        private DataTable DataView_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        // DataTableForSalary สำหรับ Employees Accrueds tabpage เท่านั้น
        public DataTable SalaryView = new DataTable();
        /// <summary>
        /// Editable OA_SalaryAccrueds rows of the employee. Fill_SalaryDataTable brings them in
        /// line with SalaryView before Update saves them.
        /// </summary>
        public DataTable SalaryDataTable = new DataTable();


        /// <summary>
        /// PrepareNewProperties calls AddNew on this object before it resets the record.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        Account MyAccount = new Account();
        Tools MyTools = new Tools();

        /// <summary>
        /// Set only by fillAdditionalFields. It keeps its previous value, possibly null, after a
        /// list is loaded without related info.
        /// </summary>
        public DataSet ListDataSet;
        /// <summary>
        /// Read definitions for list loading. Entry 0 is the employee view and entry 1, when
        /// present, is the salary accrual view; WorkingDataTableForList holds the matching result
        /// tables at the same indexes.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by ref to ReadDataFromDatabase in ListRefresh and kept here between
        /// refreshes. One serves SQL Server, the other SQL Server Compact.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Read and save definitions of the single-record path. GetProperties builds five entries
        /// and PrepareNewProperties builds six, with the salary tables at different indexes, so
        /// code that reads WorkingDataTable by index depends on which loader ran.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed back unchanged to the commit or rollback call
        /// of the same Update or RealDelete.
        /// </summary>
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Salary period read from OA_SalaryParameters by both loaders. Both values stay 0 when
        /// that table returns no row.
        /// </summary>
        public int CurrentYear;
        public int CurrentMonth;
        /// <summary>
        /// Month found by RepeateFieldValues; 0 means no archived salary result exists after
        /// CurrentMonth.
        /// </summary>
        public int SalaryResultMonthInArchive;

        //===============================================================================================
        private int _ID;
        /// <summary>
        /// Foreign key values in which 0 means no link. SetProperties stores DBNull for each key
        /// that is 0.
        /// </summary>
        public int OA_DebitorCreditorID;
        public int OA_EmployeeDepartmentID;
        public int OA_EmployeePositionTitleID;
        public int OA_DebitorCreditorPhonesID;
        public int OA_DebitorCreditorBankAccountsID;
        public int OA_LegalIdentifiersID;
        public int OA_BanksID;
        /// <summary>
        /// Backing field of OA_CostCentreID. PrepareNewProperties and the CostCentre setter write
        /// it directly, without the name lookup that the OA_CostCentreID setter performs.
        /// </summary>
        private int _OA_CostCentreID;

        /// <summary>
        /// ValidFrom only counts when IsValidFromNULL is false; otherwise SetProperties writes
        /// DBNull to the ValidFrom column.
        /// </summary>
        public DateTime ValidFrom;
        public bool IsValidFromNULL;

        /// <summary>
        /// Comment is the only text field that SetProperties writes back. The other text fields are
        /// either filled from the view or turned into IDs by the property setters.
        /// </summary>
        public string Comment;

        /// <summary>
        /// Each of these private text values is paired with an ID field. The matching setter clears
        /// both and fills them only when its lookup finds a row.
        /// </summary>
        private String _IdentityNumber;
        public String LegalName;
        /// <summary>
        /// Kept as trimmed text exactly as the view returns it, and never written back.
        /// </summary>
        public String BirthDay;
        public String ClockNumber;
        public String Address;
        private String _City;
        private String _Country;
        private String _Phone;
        private String _Department;
        private String _PositionTitle;
        private String _IDCardNumber;
        public String IDCardDate;
        public String IDCardIssuedBy;
        private String _BankAccount;
        public String BankCode;
        /// <summary>
        /// CloseDate only counts when IsCloseDateNULL is false. A NULL column leaves
        /// DateTime.MinValue here.
        /// </summary>
        public DateTime CloseDate;
        public bool IsCloseDateNULL;
        public String BankName;
        private String _CostCentre;

        //===============================================================================================
        public DataTable GetDataTable(DataBase pActiveDataBase,
            int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            string SORT_String = "")
        {

            // Fills a new table for a plain list without salary rows. A SELECT_TOP_RecordsCount of
            // 0 and empty filter or sort strings are passed through to ListFillData unchanged.
            DataTable ListDataTable = new DataTable();

            ListFillData(pActiveDataBase,
                ref ListDataTable,
                SELECT_TOP_RecordsCount,
                Filter_String,
                SORT_String,
                false);

            // If the read failed, this is an empty table, and the error has already been recorded
            // in the DataBase object.
            return ListDataTable;
        }//public System.Data.DataTable GetDataTable()
        //-------------------------------------------------------------------------------------------------
        public bool ListFillData(DataBase pActiveDataBase,
            ref DataTable ListDataTable,
            int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            String SORT_String = "",
            bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase; // share DB with other classes

            // The arrays get one entry for the employee view, or two when salary accrual rows are
            // also wanted. ListRefresh touches entry 1 only in the second case, so a later refresh
            // must pass the same GetRelatedTableInfo value.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2]; //тільки для ListFillData
            }
            else
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1]; //тільки для ListFillData
            }

            // Filter_String is stored here, but ListRefresh rebuilds WHERE_String from it with the
            // view permission applied, so the list always uses the permission-checked form.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                //Застосовую без WHERE
                //  тому, що для список IsNotForUpdate==true
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_SalaryAccrueds";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_SalaryAccruedsID";
                // Flagged TableIsNotForUpdate, like every view entry in this class.
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            // ListRefresh performs the read itself. Later refreshes can call it directly because
            // it reuses the arrays built here.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }//public bool ListFillData()
        //-------------------------------------------------------------------------------------------------
        public bool ListRefresh(ref DataTable ListDataTable,
                    string Filter_String,
                    String SORT_String,
                    bool GetRelatedTableInfo = false)
        {
            // The sort order is replaced on every refresh, so a refresh with an empty SORT_String
            // drops the previous order.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read permission the WHERE becomes 1=2, which no row meets. The read still
            // returns the view's columns, but no rows.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                //Neu je permission from User - vysledok je 1=1
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            // Builds the salary filter from the employee filter. Salary rows are kept only for
            // employees that the same filtered view returns, limited to the current year and
            // month.
            if (GetRelatedTableInfo)
            {
                // GlueWHERE turns the permission-checked condition into the clause that follows
                // the view inside the IN subquery.
                string l_MyFilter_String = MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String);

                // Stays empty when OA_SalaryParameters has no row, and then salary rows of every
                // period are listed. Otherwise only the Year and Month of the first row are used.
                string salaryFilter = "";
                DataTable dt = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Year],[Month] FROM [OA_SalaryParameters]", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count != 0)
                    salaryFilter = " AND [ViewOA_SalaryAccrueds].[Year]=" + dt.Rows[0]["Year"].ToString() + " AND [ViewOA_SalaryAccrueds].[Month]=" + dt.Rows[0]["Month"].ToString();

                // SQL Server Compact does not support views. The view's SQL text is therefore read
                // from OA_Views and placed inline as a derived table aliased with the view's name,
                // so the same filter text still applies.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string l_SQL = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);

                    // The result reads WHERE OA_EmployeeID IN (SELECT OA_EmployeeID FROM (view
                    // SQL) AS ViewOA_Employee filter), followed by the Year and Month conditions
                    // when they were found.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE "
                        + IDFieldName + " IN (SELECT "
                        + IDFieldName + " FROM (" + l_SQL + ") AS " + ViewName + " " + l_MyFilter_String + ")"
                        +salaryFilter;

                }
                else
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE "
                        + IDFieldName + " IN (SELECT "
                        + IDFieldName + " FROM " + ViewName + " " + l_MyFilter_String + ")"
                        + salaryFilter;

                // Salary rows are ordered by employee ID.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // Reads every entry in one call: the employee view into WorkingDataTableForList[0]
            // and, when present, the salary rows into [1].
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update,
                MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "ListRefresh", "DORVOTRO_Accounting");

                // Retries with 1=2 so that, if this read succeeds, the caller receives the view's
                // columns without rows. The result of the retry is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";

                MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update,
                    MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // Any exception from this assignment is swallowed; the method returns false in
                // either case.
                try { ListDataTable = WorkingDataTableForList[0]; }
                catch { }

                return false;
            }

            // The caller's table becomes the working table itself, not a copy, so renaming or
            // editing one also changes the other.
            ListDataTable = WorkingDataTableForList[0];

            // ListDataSet is rebuilt only when the salary rows were read as well.
            if (GetRelatedTableInfo)
                fillAdditionalFields(ref ListDataTable);

            return true;
        }//ListRefresh

        /// <summary>
        /// Builds ListDataSet from copies of both working tables, named Employee and
        /// SalaryAccrueds. Using copies avoids the exception Tables.Add raises for a table that
        /// already belongs to another DataSet, and keeps the data set apart from later edits to the
        /// list table. The renaming is done on the originals, so the caller's ListDataTable is also
        /// named Employee afterwards.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            ListDataSet = new DataSet();

            WorkingDataTableForList[0].TableName = "Employee";
            WorkingDataTableForList[1].TableName = "SalaryAccrueds";
            
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
            
        }//private void fillAdditionalFields()
        
        
        //-------------------------------------------------------------------------------------------------
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase,
            DataTable ListDataTable,
            string ViewName, string ID_FieldName, int ID_Values)
        {
            // Passes the key ID_Values to SynchronizeDataTableOneRecord for ListDataTable. The
            // view name comes from the ViewName argument, which hides the field of that name,
            // while the key column comes from the class field IDFieldName.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable,
                ViewName,
                IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }//public void ListSynchronizeOneRecord(...ID_Values)
        //-------------------------------------------------------------------------------------------------
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase; // share DB with other classes

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update);
        } //public bool GetProperties(int pID, DataBase pActiveDataBase)
        //-------------------------------------------------------------------------------------------------
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            // Runs the same steps as Get.
            _ID = pID;
            ActiveDatabase = pActiveDataBase; // share DB with other classes

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update);
        } //public bool GetProperties(int pID, DataBase pActiveDataBase)
        //-------------------------------------------------------------------------------------------------
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction)
        {
            // UpdateAction is set before ClearPublicVariables, because that method zeroes _ID only
            // for ActionType_Addnew. For Update and Delete, the ID set by the caller therefore
            // survives into the WHERE strings below.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // Without read permission nothing is read, and no error is recorded here.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            // Five entries: 0 is the editable employee row, 1 the view row, 2 the salary accrual
            // view rows, 3 the editable salary accrual rows, and 4 the salary period.
            // CheckProperties relies on entry 2 being the salary view in this layout.
            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
            WorkingDataTable = new DataTable[5];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // _ID is an int, so it is formatted straight into the SQL; for example, ID 42 gives
            // WHERE OA_EmployeeID = 42.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            // Selects the employee's salary rows for the year stored in row 1 of
            // OA_SalaryParameters, ordered by month. This view copy is only read, while entry 3 is
            // the one that gets saved.
            MySaveDataToDatabase[2].TableName = "ViewOA_SalaryAccrueds";
            MySaveDataToDatabase[2].ID_FieldName = "OA_SalaryAccruedsID";
            MySaveDataToDatabase[2].WHERE_String = " WHERE [Year] IN (SELECT [Year] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1) AND [OA_EmployeeID] = " + _ID;
            MySaveDataToDatabase[2].ORDERBY_String = "[Month]";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            
            MySaveDataToDatabase[3].TableName = "OA_SalaryAccrueds";
            MySaveDataToDatabase[3].ID_FieldName = "OA_SalaryAccruedsID";
            MySaveDataToDatabase[3].WHERE_String = " WHERE [Year] IN (SELECT [Year] FROM [OA_SalaryParameters] WHERE [OA_SalaryParametersID]=1) AND [OA_EmployeeID] = " + _ID;
            MySaveDataToDatabase[3].ORDERBY_String = "[Month]";
            MySaveDataToDatabase[3].ViewForPermission = "ViewOA_SalaryAccrueds";
            
            // Uses a full SELECT instead of a table name and WHERE, and gives no ID field.
            MySaveDataToDatabase[4].TableName = "OA_SalaryParameters";
            MySaveDataToDatabase[4].SQL_SELECT_String = @"SELECT [Year],[Month] FROM [OA_SalaryParameters]";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Update,
                MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting");

                return false;
            }

            // Pri Edit/Delete vsetky DataTable - include/obsahuju len 1 Row;
            DataTable_ = WorkingDataTable[0];
            // The working tables themselves are kept, so Update later saves exactly the tables
            // that SetProperties and Fill_SalaryDataTable changed.
            DataView_ = WorkingDataTable[1];
            SalaryView = WorkingDataTable[2];
            SalaryDataTable = WorkingDataTable[3];

            #region nakopirovanie properties
            // No employee row means either the ID does not exist or the permission filter hid it.
            // Error 51150 carries the WHERE text, for example [WHERE OA_EmployeeID = 42].
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51150,
                    "", "[" + MySaveDataToDatabase[0].WHERE_String.ToString() + "] <T>Record is not in table or user have no permissions to read this record.</T>",
                    "", ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            // A missing view row ends the load without recording an error.
            if (DataView_.Rows.Count == 0)
                return false;

            // _ID and every key below are re-read from the view row through their trimmed text
            // form and GetIntValue.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0][IDFieldName].ToString().Trim());
            OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_DebitorCreditorID"].ToString().Trim());
            OA_EmployeeDepartmentID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_EmployeeDepartmentID"].ToString().Trim());
            OA_EmployeePositionTitleID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_EmployeePositionTitleID"].ToString().Trim());
            OA_DebitorCreditorPhonesID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_DebitorCreditorPhonesID"].ToString().Trim());
            OA_DebitorCreditorBankAccountsID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_DebitorCreditorBankAccountsID"].ToString().Trim());
            OA_LegalIdentifiersID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_LegalIdentifiersID"].ToString().Trim());
            OA_BanksID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_BanksID"].ToString().Trim());

            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataView_.Rows[0]["OA_CostCentreID"].ToString().Trim());
            // DBNull converts to an empty string, so a NULL Valid from sets IsValidFromNULL to
            // true. ValidFrom then gets the local current time instead of the minimum date that
            // ClearPublicVariables left.
            if (string.IsNullOrEmpty(DataView_.Rows[0]["Valid from"].ToString()))
            {
                IsValidFromNULL = true;
                this.ValidFrom = DateTime.Now;
            }
            else
            {
                IsValidFromNULL = false;
                // The column is cast straight to DateTime; the empty case has already been handled
                // above.
                ValidFrom = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView_.Rows[0]["Valid from"], true);
            }

            Comment = DataView_.Rows[0]["Comment"].ToString().Trim();
            _IdentityNumber = DataView_.Rows[0]["Identity number"].ToString().Trim();
            LegalName = DataView_.Rows[0]["Legal name"].ToString().Trim();
            BirthDay = DataView_.Rows[0]["Birth day"].ToString().Trim();
            ClockNumber = DataView_.Rows[0]["Clock number"].ToString().Trim();
            Address = DataView_.Rows[0]["Address"].ToString().Trim();
            _City = DataView_.Rows[0]["City"].ToString().Trim();
            _Country = DataView_.Rows[0]["Country"].ToString().Trim();
            _Phone = DataView_.Rows[0]["Phone"].ToString().Trim();
            _Department = DataView_.Rows[0]["Department"].ToString().Trim();
            _PositionTitle = DataView_.Rows[0]["Position title"].ToString().Trim();
            _IDCardNumber = DataView_.Rows[0]["ID card number"].ToString().Trim();
            IDCardDate = DataView_.Rows[0]["ID card date"].ToString().Trim();
            IDCardIssuedBy = DataView_.Rows[0]["ID card issued by"].ToString().Trim();
            _BankAccount = DataView_.Rows[0]["Bank account"].ToString().Trim();
            BankCode = DataView_.Rows[0]["Bank code"].ToString().Trim();
            BankName = DataView_.Rows[0]["Bank name"].ToString().Trim();

            // Cost centre is kept untrimmed, unlike the other text columns.
            _CostCentre = DataView_.Rows[0]["Cost centre"].ToString();

            // A NULL Close date keeps CloseDate at DateTime.MinValue and sets the flag, so
            // SetProperties writes DBNull back.
            if (DataView_.Rows[0]["Close date"].ToString() == "")
            {
                IsCloseDateNULL = true;
                CloseDate = new DateTime(); //Min 01.01.01 00:00
            }
            else
            {
                IsCloseDateNULL = false;
                this.CloseDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataView_.Rows[0]["Close date"], true);
            }

            // Without a parameters row, CurrentYear and CurrentMonth stay 0 from
            // ClearPublicVariables, and RepeateFieldValues and SetRepeatableFields then work with
            // month 0.
            if (WorkingDataTable[4].Rows.Count != 0)
            {
                CurrentYear = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[4].Rows[0]["Year"].ToString());
                CurrentMonth = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[4].Rows[0]["Month"].ToString());
            }

            #endregion

            return true;
        }//public bool GetProperties(int pID)
        //-------------------------------------------------------------------------------------------------
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            // Prepares an empty record with defaults. Nothing is written to the database until
            // Update.
            return PrepareNewProperties(true);

        }//public bool AddNew()
        //-------------------------------------------------------------------------------------------------
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            // Loads the source record with the normal five-entry layout. With that layout, the
            // Addnew branch of CheckProperties checks WorkingDataTable[3], which holds the
            // editable salary rows of the source employee.
            this._ID = pID;
            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update))
                return false;

            // Only the ID and the action change. Every field, DataTable_ and both salary tables
            // still hold the source employee's data when Update saves them as a new record.
            this._ID = 0;
            this.UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;

            return true;
        }//public bool Duplicate(DataBase pActiveDataBase, int pID)
        //-------------------------------------------------------------------------------------------------

        private void ClearPublicVariables()
        {
            // _ID is cleared only for a new record. Loaders for existing records set UpdateAction
            // first, so the ID they were given is kept.
            if (this.UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
                _ID = 0;
            OA_DebitorCreditorID = 0;
            OA_EmployeeDepartmentID = 0;
            OA_EmployeePositionTitleID = 0;
            OA_DebitorCreditorPhonesID = 0;
            OA_DebitorCreditorBankAccountsID = 0;
            OA_LegalIdentifiersID = 0;
            _OA_CostCentreID = 0;
            OA_BanksID = 0;

            this.ValidFrom = MyTools.GetServerDateTime(ActiveDatabase);
            this.Comment = "";
            this._IdentityNumber = "";
            this.LegalName = "";
            this.BirthDay = "";
            this.ClockNumber = "";
            this.Address = "";
            this._City = "";
            this._Country = "";
            // Phone, IDCardNumber and BankAccount are set through their setters. With an empty
            // value, each setter only zeroes its linked ID and returns without querying the
            // database.
            this.Phone = "";
            this._Department = "";
            this._PositionTitle = "";
            this.IDCardNumber = "";
            this.IDCardDate = "";
            this.IDCardIssuedBy = "";
            this.BankAccount = "";
            this.BankCode = "";
            this.BankName = "";
            this._CostCentre = "";
            this.IsCloseDateNULL = true;
            this.CloseDate = new DateTime();//Min 01.01.01 00:00
            this.IsValidFromNULL = true;
            // This later assignment gives ValidFrom its final value here: DateTime.MinValue, with
            // IsValidFromNULL true. GetProperties replaces it once the row is read.
            this.ValidFrom = new DateTime();//Min 01.01.01 00:00

            CurrentYear = 0;
            CurrentMonth = 0;

        }//public void ClearPublicVariables()
        //-------------------------------------------------------------------------------------------------
        private bool PrepareNewProperties(bool GetByID)
        {
            BOTransaction.AddNew(ActiveDatabase, false);

            // Setting Addnew before ClearPublicVariables makes that method zero _ID, so the view
            // read in entry 1 uses ID 0.
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            // Six entries, in a different order from GetProperties: 0 is the editable employee
            // row, 1 the view row, 2 the default cost centre, 3 the salary view rows, 4 the
            // editable salary rows, and 5 the salary period. CheckProperties reads entry 3 for
            // Addnew because of this layout.
            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[6];
            WorkingDataTable = new DataTable[6];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Filtering on ID 0 reads the employee table's columns. SetProperties later requires a
            // row 0 in this table, which has to come from this Addnew read.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;


            MySaveDataToDatabase[2].TableName = "OA_Parameters";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ParametersID";
            // The RIGHT JOIN keeps every OA_Parameters row even when its cost centre has no match,
            // so a row can come back with a NULL Name.
            MySaveDataToDatabase[2].SQL_SELECT_String = @"SELECT [OA_Parameters].[OA_CostCentreID],[OA_CostCentre].[Name]  FROM [OA_CostCentre] RIGHT JOIN [OA_Parameters] ON [OA_CostCentre].[OA_CostCentreID] = [OA_Parameters].[OA_CostCentreID]";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            MySaveDataToDatabase[3].TableName = "ViewOA_SalaryAccrueds";
            MySaveDataToDatabase[3].ID_FieldName = "OA_SalaryAccruedsID";
            // Employee ID 0 gives the columns of both salary tables for the new record's accruals.
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_EmployeeID = 0";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            MySaveDataToDatabase[4].TableName = "OA_SalaryAccrueds";
            MySaveDataToDatabase[4].ID_FieldName = "OA_SalaryAccruedsID";
            MySaveDataToDatabase[4].WHERE_String = "WHERE OA_EmployeeID = 0";
            MySaveDataToDatabase[4].ViewForPermission = "ViewOA_SalaryAccrueds";
            
            MySaveDataToDatabase[5].TableName = "OA_SalaryParameters";
            MySaveDataToDatabase[5].SQL_SELECT_String = @"SELECT [Year],[Month] FROM [OA_SalaryParameters]";
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Addnew,
                MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "PrepareNewProperties", "DORVOTRO_Accounting");

                return false;
            }

            DataTable_ = WorkingDataTable[0];
            DataView_ = WorkingDataTable[1];
            SalaryView = WorkingDataTable[3];
            SalaryDataTable = WorkingDataTable[4];

            // The first parameters row supplies the default cost centre. It is assigned to the
            // backing fields, so no second lookup runs and error 51190 cannot arise here.
            if (WorkingDataTable[2].Rows.Count > 0)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentre = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[0]["Name"].ToString());//CCAccount
            }
            // As in GetProperties, both values stay 0 when there is no parameters row.
            if (WorkingDataTable[5].Rows.Count != 0)
            {
                CurrentYear = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[5].Rows[0]["Year"].ToString());
                CurrentMonth = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[5].Rows[0]["Month"].ToString());
            }
            return true;
        }//private bool PrepareNewProperties(int pID)
        //-------------------------------------------------------------------------------------------------
        private bool SetProperties()
        {
            // Writes the editable fields into row 0 of DataTable_, which must exist; otherwise
            // error 51146 is recorded with the record text. Only keys, ValidFrom, CloseDate and
            // Comment are written, and a key of 0 or a set NULL flag becomes DBNull. For example,
            // an OA_EmployeeDepartmentID of 0 stores NULL, while 5 stores 5.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146,
                    "", RecordVisualizer(),
                    "", ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            if (OA_DebitorCreditorID == 0)
                DataTable_.Rows[0]["OA_DebitorCreditorID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_DebitorCreditorID"] = OA_DebitorCreditorID;

            if (OA_EmployeeDepartmentID == 0)
                DataTable_.Rows[0]["OA_EmployeeDepartmentID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_EmployeeDepartmentID"] = OA_EmployeeDepartmentID;

            if (OA_EmployeePositionTitleID == 0)
                DataTable_.Rows[0]["OA_EmployeePositionTitleID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_EmployeePositionTitleID"] = OA_EmployeePositionTitleID;

            if (OA_DebitorCreditorPhonesID == 0)
                DataTable_.Rows[0]["OA_DebitorCreditorPhonesID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_DebitorCreditorPhonesID"] = OA_DebitorCreditorPhonesID;

            if (OA_DebitorCreditorBankAccountsID == 0)
                DataTable_.Rows[0]["OA_DebitorCreditorBankAccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_DebitorCreditorBankAccountsID"] = OA_DebitorCreditorBankAccountsID;

            if (OA_LegalIdentifiersID == 0)
                DataTable_.Rows[0]["OA_LegalIdentifiersID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_LegalIdentifiersID"] = OA_LegalIdentifiersID;

            if (IsValidFromNULL)
                DataTable_.Rows[0]["ValidFrom"] = DBNull.Value;
            else
                DataTable_.Rows[0]["ValidFrom"] = ValidFrom;

            // The check reads the property, which returns the same backing field that is written
            // below.
            if (OA_CostCentreID == 0)
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;

            DataTable_.Rows[0]["Comment"] = Comment;

            if (IsCloseDateNULL)
                DataTable_.Rows[0]["CloseDate"] = DBNull.Value;
            else
                DataTable_.Rows[0]["CloseDate"] = CloseDate;

            return true;
        }//private bool SetProperties()
        //-------------------------------------------------------------------------------------------------
        public void Fill_SalaryDataTable(string RelTableIdFieldName)
        {

            // Brings SalaryDataTable in line with SalaryView in three passes. First it drops
            // editable rows that have no ID or no matching view row, then it carries repeatable
            // fields into later months of SalaryView, and finally it copies every view row into
            // the editable table, matched by RelTableIdFieldName.
            DataRow row;
            int salaryRowIndex;

            for (salaryRowIndex = 0; salaryRowIndex < SalaryDataTable.Rows.Count; salaryRowIndex++)
            {
                // A row whose ID reads as 0 is marked deleted, and so is a row whose ID
                // FindInDataTable does not find in SalaryView, which it signals with -1.
                if (MyDORVOTRO_Tools.GetIntValue(SalaryDataTable.Rows[salaryRowIndex][RelTableIdFieldName].ToString()) == 0)
                {
                    SalaryDataTable.Rows[salaryRowIndex].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(SalaryView, RelTableIdFieldName, SalaryDataTable.Rows[salaryRowIndex][RelTableIdFieldName].ToString(), 0, false) == -1)
                {
                    SalaryDataTable.Rows[salaryRowIndex].Delete();
                }
            }
            //Нужно проверить и вставить строки, которые имеют только 0000  (т.е. транзакции после обработки удалятся)
            RepeateFieldValues();
            bool IsInsertMode;
            for (int i = 0; i < SalaryView.Rows.Count; i++)
            {
                IsInsertMode = false;
                int l_iIndexOfViewDataTableRow = -1;
                // Only view rows with a positive ID are matched. A view row whose ID is not
                // positive, or is not found, is inserted as a new row.
                if (MyDORVOTRO_Tools.GetIntValue(SalaryView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    l_iIndexOfViewDataTableRow
                        = MyDORVOTRO_Tools.FindInDataTable(SalaryDataTable, RelTableIdFieldName, SalaryView.Rows[i][RelTableIdFieldName].ToString(), 0, false);

                if (l_iIndexOfViewDataTableRow == -1)
                    IsInsertMode = true;

                if (IsInsertMode)
                    row = SalaryDataTable.NewRow();
                else
                    row = SalaryDataTable.Rows[l_iIndexOfViewDataTableRow];


                string fieldName;

                // Copies the columns one by one by name. Any column that cannot be assigned, for
                // example one the view has but the table lacks, is skipped by the empty catch.
                for (int j = 0; j < SalaryView.Columns.Count; j++)
                {
                    fieldName = SalaryView.Columns[j].ToString();
                    try
                    { row[fieldName] = SalaryView.Rows[i][fieldName]; }
                    catch { }
                }//for

                // A new row is added only after all of its columns are set.
                if (IsInsertMode)
                    SalaryDataTable.Rows.Add(row);

            }//for


        }//private void Fill_SalaryDataTable()
        //-------------------------------------------------------------------------------------------------
        public void RepeateFieldValues()
        {

            // Залишки переносяться (залежно від налаштувань типу рах.) якщо їх ще не перенесла зарплата
            SalaryResultMonthInArchive = 0;
            // Looks for the first month after CurrentMonth that already has archived salary
            // results for this employee and year. A result of 0 means no such month was found.
            SalaryResultMonthInArchive = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(@"SELECT Top(1) [Month] FROM [OA_SalaryResults] WHERE OA_EmployeeID = " + ID+" AND Year = '" + CurrentYear.ToString() + "' AND Month > " + CurrentMonth + " ORDER BY [Month]",
                                                                            ActiveDatabase.DBCeConnection,
                                                                            ActiveDatabase.DBConnection,
                                                                            ActiveDatabase.CommandTimeout,
                                                                            ActiveDatabase.oCeTrans,
                                                                            ActiveDatabase.oTrans));
            // With CurrentMonth 3: if no archived month is found (0), values repeat into months 4
            // to 12. An archived month of 7 repeats them into months 4 to 6. An archived month of
            // 4 is not greater than 4, so nothing is repeated.
            if (SalaryResultMonthInArchive == 0 || SalaryResultMonthInArchive > (CurrentMonth + 1))
            {
                DataTable dataTable = new DataTable();
                // Only columns flagged RepeatableField=1 in OA_SalaryAccruedFields are carried
                // forward, each through its own SetRepeatableFields call.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_SalaryAccruedFields] WHERE [RepeatableField]=1", dataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    SetRepeatableFields(SalaryView, ID, dataTable.Rows[i][0].ToString(), SalaryResultMonthInArchive);
                }
            }
            
        }

        private void SetRepeatableFields(DataTable EmployeeAccruedsDT, int EmployeeID, string ColumnName, int SalaryResultMonthInArchive)
        {
            // The source is the row whose Month equals CurrentMonth; without such a row nothing is
            // repeated.
            int l_IndexOfDataTableRow = MyDORVOTRO_Tools.FindInDataTable(EmployeeAccruedsDT, "Month", CurrentMonth.ToString(), 0, false);

            if (l_IndexOfDataTableRow == -1)
                return;

            // A value of 0 is not carried forward, so the later months keep what they already had.
            double currentValue = MyDORVOTRO_Tools.GetDoubleValue(EmployeeAccruedsDT.Rows[l_IndexOfDataTableRow][ColumnName].ToString(), 8);

            if (currentValue == 0)
                return;

            // Last month to fill: 12 when no archived result exists, otherwise the month before
            // the archived one; for example, archived month 7 gives 6.
            int repeatTill = SalaryResultMonthInArchive == 0 ? 12 : (SalaryResultMonthInArchive - 1); 

            // Any exception, such as a column name the view lacks, ends the loop without notice,
            // leaving the months filled so far and skipping AcceptChanges.
            try
            {
                for (int i = (CurrentMonth + 1); i <= repeatTill; i++)
                {
                    int SalaryMonthRowIndex = MyDORVOTRO_Tools.FindInDataTable(EmployeeAccruedsDT, "Month", i.ToString(), 0, false);
                    // A month missing from the table gets a new row with only Year, Month and the
                    // repeated column set.
                    if (SalaryMonthRowIndex == -1)
                    {
                        DataRow row = EmployeeAccruedsDT.NewRow();
                        row["Year"] = CurrentYear;
                        row["Month"] = i;
                        EmployeeAccruedsDT.Rows.Add(row);
                        SalaryMonthRowIndex = EmployeeAccruedsDT.Rows.Count - 1;
                    }
                    EmployeeAccruedsDT.Rows[SalaryMonthRowIndex][ColumnName] = currentValue;
                }
                // AcceptChanges marks every SalaryView row as unchanged. SalaryView is afterwards
                // only read, by the copy in Fill_SalaryDataTable.
                EmployeeAccruedsDT.AcceptChanges();
            }
            catch { }
        }

        //-------------------------------------------------------------------------------------------------
        public bool Update(bool SaveAccruedValues = true)
        {
            // SetProperties runs first so that both the permission check and the save see the
            // current field values in DataTable_.
            if (!SetProperties())
                return false;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;
            // CheckProperties receives the action and picks the salary table index from it.
            if (!CheckProperties(UpdateAction))
                return false;

            // With SaveAccruedValues false, SalaryDataTable is not synchronised from SalaryView
            // before the save.
            if (SaveAccruedValues)
               Fill_SalaryDataTable("OA_SalaryAccruedsID");

            // The salary sync above runs outside the transaction. From here on, every write shares
            // one transaction, which is rolled back on any failure below.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);

            // For an enum value, GetHashCode returns its underlying integer, which is the action
            // code that these helpers receive.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID is passed by ref, so the save helper can change it.
            bool l_res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(
                UpdateAction.GetHashCode(), ref this._ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            // For a new employee, SetEmployeeAccureds adds the salary month rows inside the same
            // transaction, so a failure there also rolls back the employee insert.
            if(l_res && UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
                l_res = SetEmployeeAccureds();

            if (!l_res)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(
                    IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                // The error text starts with the RecordVisualizer line and is followed by the
                // helper's own description.
                ActiveDatabase.ErrorAdd(
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "Update", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After the commit, _ID is read back from row 0 of the saved employee table.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }//public bool Update()
        //-------------------------------------------------------------------------------------------------
        private bool SetEmployeeAccureds()
        {
            Salary sal = new Salary();
            // Salary.AddMonthesForEmployee receives the key from row 0 of DataTable_, not from
            // _ID.
            return sal.AddMonthesForEmployee(ActiveDatabase, MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString()));            
        }

        //-------------------------------------------------------------------------------------------------
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase; // share DB with other classes

            // Loading first fills MySaveDataToDatabase and DataTable_ with the record, which
            // RealDelete needs for the permission check and the delete save. With
            // ActionType_Delete, ClearPublicVariables keeps _ID.
            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete))
                return false;

            return RealDelete();

        }//public bool Delete(int pID, DataBase pActiveDataBase)
        //-------------------------------------------------------------------------------------------------
        private bool RealDelete()
        {

            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // The employee's salary accrual rows are deleted first with plain SQL. The employee
            // record is removed through the save helper only if that succeeds, and a failure at
            // either step rolls both back.
            bool l_res = MyDORVOTRO_Tools.RunSQLCommand(
                  "DELETE [OA_SalaryAccrueds] WHERE [OA_EmployeeID]=" + _ID
                , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout
                , ActiveDatabase.MakeActionLog
                , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                , ActiveDatabase.OA_UsersID, this.GetType().Name, "OA_Employee"); //USED IN LOGGING TOO

            if (l_res)
                l_res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(
                    UpdateAction.GetHashCode(), ref this._ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);


            if (!l_res)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                    "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                    "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;

        }//private void RealDelete()
        //-------------------------------------------------------------------------------------------------
        private string RecordVisualizer()
        {
            // ID 42, identity number 1001 and legal name Test give OA_EmployeeID=42 [1001] [Test]
            // followed by a newline.
            return IDFieldName + "=" + _ID.ToString() + " [" + _IdentityNumber + "] [" + this.LegalName.Trim() + "]\n";
        }
        //-------------------------------------------------------------------------------------------------
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {

            #region объявление переменных
            string workingString;
            #endregion
            //---------------Проверка вхождения в рабочий год------------------------------
            string l_BalanceYear = MyDORVOTRO_Tools.GetValue("SELECT Year FROM OA_SalaryParameters WHERE [OA_SalaryParametersID]=1",
                                    ActiveDatabase.DBCeConnection,
                                    ActiveDatabase.DBConnection,
                                    ActiveDatabase.ConnectionTimeout,
                                    ActiveDatabase.oCeTrans,
                                    ActiveDatabase.oTrans);
            // Because of the loader layouts, the salary rows come from index 3 after
            // PrepareNewProperties and index 2 after GetProperties. Each row's Year must match, as
            // text, the Year in row 1 of OA_SalaryParameters, or error 51211 stops the save. A
            // table with no rows passes.
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                foreach (DataRow row in WorkingDataTable[3].Rows)
                {
                    if (row["Year"].ToString() != l_BalanceYear)
                    {
                        ActiveDatabase.ErrorAdd(51211,
                            "", "<T>Year</T> [" + row["Year"].ToString() + "] <T>Accrued year</T> [" + l_BalanceYear + "]",
                            "", ErrorTypeENUM.ErrorType_Error,
                            System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                            "DBUpdateAction", "DORVOTRO_Accounting");
                        return false;
                    }

                }//foreach
            }
            else
            {
                foreach (DataRow row in WorkingDataTable[2].Rows)
                {
                    if (row["Year"].ToString() != l_BalanceYear)
                    {
                        ActiveDatabase.ErrorAdd(51211,
                            "", "<T>Year</T> [" + row["Year"].ToString() + "] <T>Accrued year</T> [" + l_BalanceYear + "]",
                            "", ErrorTypeENUM.ErrorType_Error,
                            System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                            "DBUpdateAction", "DORVOTRO_Accounting");
                        return false;
                    }

                }//foreach

            }
            //------------------------------
            if (OA_EmployeePositionTitleID != 0)
            {
                // A position title must belong to the employee's department. The title's
                // OA_EmployeeDepartmentID is compared as text with OA_EmployeeDepartmentID: a
                // title in department 3 with an employee department of 5 gives "3" against "5" and
                // error 51225 with the title's name.
                workingString = MyDORVOTRO_Tools.GetValue("OA_EmployeeDepartmentID",
                "OA_EmployeePositionTitle",
                "OA_EmployeePositionTitleID = " + OA_EmployeePositionTitleID,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ActiveDatabase.CommandTimeout,
                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                if (workingString != OA_EmployeeDepartmentID.ToString())
                {
                    workingString = MyDORVOTRO_Tools.GetValue("Name",
                        "OA_EmployeePositionTitle",
                        "OA_EmployeePositionTitleID = " + OA_EmployeePositionTitleID,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout,
                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                    ActiveDatabase.ErrorAdd(51225,
                        "", "<T>Position title</T> [" + workingString + "] <T> Department</T> [" + _Department + "]\nOA_EmployeeID [" + this.ID + "] " + LegalName,
                        "", ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                        "DBUpdateAction", "DORVOTRO_Accounting");
                    return false;
                }
            }
            return true;
        }
        //-------------------------------------------------------------------------------------------------

        //-------------------------------------------------------------------------------------------------
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        public int OA_CostCentreID
        {
            get
            {
                return _OA_CostCentreID;
            }
            set
            {
                // Looks up the name first and assigns the ID even when no name is found. An
                // unknown non-zero ID records error 51190 but is still kept, while 0 gives an
                // empty name without any error.
                _CostCentre = MyDORVOTRO_Tools.GetValue("[Name]", "[OA_CostCentre]",
                    "[OA_CostCentreID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                _OA_CostCentreID = value;

                if ((_CostCentre == "") && (value != 0))
                {
                    ActiveDatabase.ErrorAdd(51190,
                        "", RecordVisualizer() + "[OA_CostCentreID]=" + value,
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                        "set property", "DORVOTRO_Accounting");
                }
            }
        }
        public string IdentityNumber
        {
            get
            {
                return _IdentityNumber;
            }
            set
            {
                // Both values are cleared first, so an empty or unknown number leaves no link
                // behind.
                OA_DebitorCreditorID = 0;
                _IdentityNumber = "";
                if (value.Trim() == "")
                    //Это может быть супервайзер если нет номера идентификации
                    return;
                    

                // Looks up OA_DebitorCreditor by Code. The value is trimmed, single quotes are
                // doubled so they stay inside the SQL literal, and the N prefix marks it as
                // Unicode.
                string workingString = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorID",
                    "OA_DebitorCreditor",
                    "Code = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An unknown number is recorded as error 51190. RecordVisualizer then shows an
                // empty identity number, because it was cleared above.
                if (workingString == "")
                {
                    ActiveDatabase.ErrorAdd(51190,
                        "", RecordVisualizer() + "[IdentityNumber]=" + value,
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                        "set property", "DORVOTRO_Accounting");
                    return;
                }
                else
                {
                    _IdentityNumber = value.Trim();
                    OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        public string CostCentre
        {
            get
            {
                return _CostCentre;
            }
            set
            {
                _OA_CostCentreID = 0;
                _CostCentre = "";
                // The value is not trimmed here, so a value made only of spaces is looked up as it
                // is rather than treated as empty.
                if (value == "")
                    return;

                string workingString = MyDORVOTRO_Tools.GetValue("OA_CostCentreID",
                    "OA_CostCentre",
                    "Name = N'" + value.Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An unknown name records error 51190 and leaves both fields cleared.
                if (workingString == "")
                {

                    ActiveDatabase.ErrorAdd(51190,
                        "", RecordVisualizer() + "[CostCentre]=" + value,
                        MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                        "set property", "DORVOTRO_Accounting");
                    return;
                }
                // The name is stored as given, and the ID comes from the lookup.
                _CostCentre = value;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(workingString);
            }
        }
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                OA_DebitorCreditorPhonesID = 0;
                _Phone = "";
                if (value.Trim() == "")
                    return;

                string workingString = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorPhonesID",
                    "OA_DebitorCreditorPhones",
                    "Phone = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An unknown phone is dropped without an error, and both fields stay cleared; the
                // bank account, ID card and department setters below behave the same way.
                if (workingString == "")
                {
                    return;
                }
                else
                {
                    _Phone = value.Trim();
                    OA_DebitorCreditorPhonesID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        public string BankAccount
        {
            get
            {
                return _BankAccount;
            }
            set
            {
                OA_DebitorCreditorBankAccountsID = 0;
                _BankAccount = "";
                if (value.Trim() == "")
                    return;

                // The bank account text is matched against the Account column.
                string workingString = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorBankAccountsID",
                    "OA_DebitorCreditorBankAccounts",
                    "Account = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (workingString == "")
                {
                    return;
                }
                else
                {
                    _BankAccount = value.Trim();
                    OA_DebitorCreditorBankAccountsID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        public string IDCardNumber
        {
            get
            {
                return _IDCardNumber;
            }
            set
            {
                OA_LegalIdentifiersID = 0;
                _IDCardNumber = "";
                if (value.Trim() == "")
                    return;

                // The ID card text is matched against the Number column of OA_LegalIdentifiers.
                string workingString = MyDORVOTRO_Tools.GetValue("OA_LegalIdentifiersID",
                    "OA_LegalIdentifiers",
                    "Number = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (workingString == "")
                {
                    return;
                }
                else
                {
                    _IDCardNumber = value.Trim();
                    OA_LegalIdentifiersID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        public string Department
        {
            get
            {
                return _Department;
            }
            set
            {
                OA_EmployeeDepartmentID = 0;
                _Department = "";
                if (value.Trim() == "")
                    return;

                // The department ID found here is the one that PositionTitle filters on.
                string workingString = MyDORVOTRO_Tools.GetValue("OA_EmployeeDepartmentID",
                    "OA_EmployeeDepartment",
                    "Name = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (workingString == "")
                {
                    return;
                }
                else
                {
                    _Department = value.Trim();
                    OA_EmployeeDepartmentID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        public string PositionTitle
        {
            get
            {
                return _PositionTitle;
            }
            set
            {
                OA_EmployeePositionTitleID = 0;
                _PositionTitle = "";
                if (value.Trim() == "")
                    return;

                // The title is looked up within the current department, so Department must be set
                // first. With department ID 3 only titles of department 3 match, and with ID 0
                // only titles stored under department 0. Setting Department afterwards does not
                // recheck the title; CheckProperties does that on Update.
                string workingString = MyDORVOTRO_Tools.GetValue("OA_EmployeePositionTitleID",
                    "OA_EmployeePositionTitle",
                    "OA_EmployeeDepartmentID = " + this.OA_EmployeeDepartmentID + " AND Name = N'" + value.Trim().Replace("'", "''") + "'",
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (workingString == "")
                {
                    return;
                }
                else
                {
                    _PositionTitle = value.Trim();
                    OA_EmployeePositionTitleID = MyDORVOTRO_Tools.GetIntValue(workingString);
                }
            }
        }
        /// <summary>
        /// City and Country have no setter; they are filled only from the view in GetProperties.
        /// </summary>
        public String City
        {
            get
            {
                return _City;
            }
        }
        public String Country
        {
            get
            {
                return _Country;
            }
        }



    }//END OF CLASS
}//END OF NAMESPACE

/*
 * Loads, edits, validates and saves one debitor/creditor record together with its bank accounts,
 * addresses, phones and legal identifiers, and separately reads filtered lists of such records.
 * Get, GetByID, AddNew and Delete store the database handle and the lookup key, then GetProperties
 * fills a ten-slot descriptor array, reads everything through MyDORVOTRO_Tools and copies the main
 * row into public fields. Update reverses this: it writes the fields back into the main row,
 * merges each editable view table into its base table, and saves everything inside one
 * transaction. Update and RealDelete reuse the arrays and database left by the last GetProperties
 * call, so a load must come first. The list methods use their own arrays, so reading a list does
 * not disturb a loaded record.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using GalmeBex;
namespace OA_BusinessObject 
{    
    /// <summary>
    /// Partially filled class for Debitors and Creditors
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class DebitorCreditor
    {
        #region [COM for VB6]
#region Wrappers
        /// <summary>
        /// Set by every public entry point (Get, GetByID, AddNew, Delete, ListFillData) and
        /// dereferenced directly by Update, ListRefresh, the column-change helpers and the
        /// name-lookup setters, so one of those entry points must run before any of them.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Shared helper for every read, save and single-value lookup; after a failed call its
        /// ErrorNumber, ErrorDescription and ErrorCommand are read to build the report passed to
        /// ActiveDatabase.ErrorAdd.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by GetProperties to the mode it was called with, then used by Update for the
        /// permission check, validation and save. RealDelete overwrites it with Delete.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Holds the main record as returned in slot 0 of the last read. SetProperties writes the
        /// public fields into its row 0, and Update reads the stored key back from that same row.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        #endregion
        #region Public Properties

        /// <summary>
        /// Each child collection comes as a pair. The View table holds the joined rows that callers
        /// see and edit, and the DataTable holds base-table rows that are actually saved. Fill_*
        /// merges each View into its DataTable before a save, and CopyTables later copies the
        /// stored keys back into the View.
        /// </summary>
        public DataTable DebitorCreditorBankAccountsView = new System.Data.DataTable();
        public DataTable DebitorCreditorBankAccountsDataTable = new System.Data.DataTable();
        public DataTable DebitorCreditorAddressesView = new System.Data.DataTable();
        public DataTable DebitorCreditorAddressesDataTable = new System.Data.DataTable();
        public DataTable DebitorCreditorPhonesView = new System.Data.DataTable();
        public DataTable DebitorCreditorPhonesDataTable = new System.Data.DataTable();
        public DataTable DebitorCreditorLegalIdentifiersView = new System.Data.DataTable();
        public DataTable DebitorCreditorLegalIdentifiersDataTable = new System.Data.DataTable();
        /// <summary>
        /// TableName is the target for saves and key lookups, ViewName is used for reads and
        /// permission checks, and IDFieldName is the key column placed in every WHERE and relation
        /// filter built below.
        /// </summary>
        public string ViewName = "ViewOA_DebitorCreditors";
        public string TableName = "OA_DebitorCreditor";
        public string IDFieldName = "OA_DebitorCreditorID";
        private VATTypeENUM _VATType;
        /// <summary>
        /// Any value can be assigned here, but CheckProperties rejects an Update whose value, taken
        /// as an int, lies outside -1..2.
        /// </summary>
        public VATTypeENUM VATType
        {
            get { return _VATType; }
            set { _VATType = value; }
        }
        private String _Code;
        public String Code
        {
            get { return _Code; }
            // Removes every Environment.NewLine from the assigned text; on Windows, "A1\r\nB"
            // becomes "A1B". A null value throws at Replace, so callers must assign a string.
            set { _Code = value.Replace(Environment.NewLine, ""); }
        }
        public String Name;
        public bool IsPerson;
        public bool IsForeigner;
        /// <summary>
        /// Each *ID field pairs with a private display name that GetProperties fills by a lookup.
        /// The public name properties at the end of the class resolve a name back to an ID. An ID
        /// of 0 or less is written as DBNull by SetProperties.
        /// </summary>
        public Int32 OA_DebitorCreditorGroupID;
        private String _DebitorCreditorGroup;
        public Int32 OA_SalePriceTypesID;
        private String _SalePriceType;
        public Int32 OA_CityID;
        private String _CityName;
        public Int32 OA_CountryID;
        private String _CountryName;
        public DateTime BirthDay;
        /// <summary>
        /// When true, SetProperties stores DBNull in BirthDay, and the BirthDay value (set to
        /// DateTime.Now by the loaders) is only a placeholder.
        /// </summary>
        public bool IsBirthDayNull;
        public String ClockNumber;
        public String Address;
        public String Zip;
        public String SWIFT_Code;
        public String FirstPerson;
        public String SecondPerson;
        public String TreasuryCode;
        public String Comment; 
     
        /// <summary>
        /// Filled only by ListRefresh when related tables are requested. It holds copies of five
        /// tables in slot order: main list, bank accounts, addresses, phones and legal identifiers.
        /// </summary>
        public DataSet ListDataSet;
        
        /// <summary>
        /// Returns Data from Database
        /// </summary>
        /// <param name="pActiveDataBase">DataBase</param>
        /// <param name="SELECT_TOP_RecordsCount">Number of records that SQL SELECT TOP will return. Zero = ALL RECORDS</param>
        /// <param name="Filter_String">SQL WHERE for data</param>
        /// <param name="SORT_String">SQL ORDER BY</param>
        /// <returns>DataTable</returns>
        /// <example>
        /// RefreshTable => GetDataTable(ActiveDatabase, GridPaging.pagesize, Criterion, Order);
        /// </example>
        /// <history>
        /// 28.09.2014 - Modified for compact edition
        /// </history>
        public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount=0, String Filter_String="", String SORT_String="")
        {
            // Uses a fresh table passed by ref, so the caller gets the list read without related
            // tables. There is no success flag: on failure the result is the empty fallback read
            // or this fresh table, and the error is only recorded in pActiveDataBase.
            DataTable rtvTbl = new DataTable();
            ListFillData(pActiveDataBase, ref rtvTbl, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);
            return rtvTbl;
        }
        /// <summary>       
        /// Returns Data from Database
        /// </summary>
        /// <param name="pActiveDataBase">DataBase</param>
        /// <param name="ListDataTable">Return Value</param>
        /// <param name="SELECT_TOP_RecordsCount">Number of records that SQL SELECT TOP will return. Zero = ALL RECORDS</param>
        /// <param name="Filter_String">SQL WHERE for data</param>
        /// <param name="SORT_String">SQL ORDER BY</param>
        /// <param name="GetRelatedTableInfo">If true _DataSet will return 5 tables</param>
        /// <changed>08.02.2010</changed>>
        public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, Int32 SELECT_TOP_RecordsCount = 0, String Filter_String = "", String SORT_String = "", Boolean GetRelatedTableInfo = false)
        {
            // Keeps the database on the instance so that ListRefresh can be called again later
            // with the same descriptor arrays.
            ActiveDatabase = pActiveDataBase;

            // Slot 0 is always the main view. With related info, slots 1-4 are added for the four
            // child views. New arrays are allocated on every call, so an earlier list setup is
            // discarded.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[5];
                WorkingDataTableForList = new DataTable[5];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            // ListRefresh always replaces WHERE_String with a permission-checked version, so the
            // filter set here only matters until that call.
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;

            if (GetRelatedTableInfo)
            {
                // The related slots read views only and are flagged TableIsNotForUpdate, because
                // list reads are never saved back.
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

                MySaveDataToDatabaseForList[2].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabaseForList[2].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true;

                MySaveDataToDatabaseForList[3].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabaseForList[3].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabaseForList[3].TableIsNotForUpdate = true;

                MySaveDataToDatabaseForList[4].TableName = "ViewOA_LegalIdentifiers";
                MySaveDataToDatabaseForList[4].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabaseForList[4].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Reads Data from Database (ListView)
        /// </summary>
        /// <param name="ListDataTable">Return Value</param>
        /// <param name="Filter_String">SQL WHERE for data</param>
        /// <param name="SORT_String">SQL ORDER BY</param>
        /// <param name="GetRelatedTableInfo">If true _DataSet will return 5 tables</param>
        public Boolean ListRefresh(ref DataTable ListDataTable, String Filter_String, String SORT_String, Boolean GetRelatedTableInfo = false)
        {
            // Relies on ListFillData having allocated MySaveDataToDatabaseForList and set
            // ActiveDatabase. Calling ListRefresh first on a new instance throws a
            // NullReferenceException.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // "1=2" is always false, so an unreadable view still returns a table with the view's
            // columns but no rows, instead of failing. Otherwise the caller's filter goes through
            // GetViewPermission and the result becomes the WHERE.
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);

            if (GetRelatedTableInfo)
            {
                // On the compact edition the view's SELECT text is read from [OA_Views] and
                // inlined as a derived table named after the view. The related filter then
                // becomes, for example, WHERE OA_DebitorCreditorID IN (SELECT OA_DebitorCreditorID
                // FROM (<declaration>) AS ViewOA_DebitorCreditors <main WHERE>). The view name's
                // quotes are doubled before it goes into the N'' literal.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    String Select_String = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + Select_String + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    // All four related views share one filter built from the main list's final
                    // WHERE, so child rows belong only to records that pass the same permission
                    // and filter. SELECT_TOP_RecordsCount is not part of the sub-select, so the
                    // child rows cover every matching record, not only the first N.
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[4].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;

                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[4].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;
                }
                // Child rows are ordered by the parent key, so the rows of one debitor/creditor
                // come together in each related table.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MySaveDataToDatabaseForList[2].ORDERBY_String = MySaveDataToDatabaseForList[3].ORDERBY_String = MySaveDataToDatabaseForList[4].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            #region [Return Data from Database]
            // This overload also receives the adapters by ref. On success,
            // WorkingDataTableForList[i] holds the result of descriptor i.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((Int32)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList,
                ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh",
                    "DORVOTRO_Accounting");
                // After a failure the read is repeated with the always-false filter and no
                // ordering, so the caller still gets an empty table with columns where possible.
                // The try around the assignment leaves ListDataTable unchanged if even that
                // produced nothing.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase((Int32)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                { }
                // Returns false even when ListDataTable has just been replaced by the empty
                // fallback table, so callers must check the result rather than the row count.
                return false;
            }

            #endregion
            // The caller receives the working table instance itself, while ListDataSet below gets
            // independent copies.
            ListDataTable = WorkingDataTableForList[0];

            if (GetRelatedTableInfo)
                fillAdditionalFields(ref ListDataTable);

            return true;
        }
        /// <summary>
        /// Builds a new DataSet on each call from DataTable.Copy() results, so changes made to
        /// ListDataSet do not reach the working tables and the reverse also holds. It indexes slots
        /// 0-4, so it must only run after a five-slot read.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
    {
        ListDataSet = new DataSet();
        ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
        ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        ListDataSet.Tables.Add(WorkingDataTableForList[2].Copy());
        ListDataSet.Tables.Add(WorkingDataTableForList[3].Copy());
        ListDataSet.Tables.Add(WorkingDataTableForList[4].Copy());
    }
        /// <summary>
        /// Re-Syncronizes Database Record to specific row
        /// </summary>
        /// <param name="ActiveDatabase">DataBase</param>
        /// <param name="ListDataTable">DataTable</param>
        /// <param name="ViewName">View</param>
        /// <param name="ID_FieldName">First FieldName of View</param>
        /// <param name="ID_Values">FirstFieldValue</param>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, String ViewName, String ID_FieldName, Int32 ID_Values)
        {
            // The ActiveDatabase parameter hides the field of the same name, so this uses the
            // passed database and leaves the stored one unchanged. The tools refresh the row of
            // ListDataTable whose key equals ID_Values from ViewName, matched on this instance's
            // IDFieldName.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
       }

        #region Get Functions
        /// <summary>
        /// Get from Database by Code
        /// </summary>
        /// <param name="pCode">Search Code</param>
        /// <param name="pActiveDataBase">DataBase</param>
        public Boolean Get(String pCode, DataBase pActiveDataBase)
        {
            // Assigning Code strips newlines before the lookup. The false argument makes
            // GetProperties search by Code and clear _ID.
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }
        /// <summary>
        /// Get from Database by ID
        /// </summary>
        /// <param name="pID">Search ID</param>
        /// <param name="pActiveDataBase">DataBase</param>
        public Boolean Get(Int32 pID, DataBase pActiveDataBase)
        {
            // Get(Int32) and GetByID do the same thing: they set the key and load in Update mode
            // by ID, and ClearPublicVariables then blanks Code.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Get from Database by ID
        /// </summary>
        /// <param name="pID">Search ID</param>
        /// <param name="pActiveDataBase">DataBase</param>
        public Boolean GetByID(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// [Service Funtion] Get from Database
        /// </summary>
        /// <param name="pUpdateAction">Actions Select, Update, Insert, Delete </param>
        private Boolean GetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueByID)
        {
            // Runs the whole load. It clears the fields except the lookup key, checks read
            // permission, fills the ten descriptors, reads all slots, maps them to the public
            // tables, and copies row 0 of the main table into the fields. It returns false for an
            // unreadable table, a failed read, or, outside AddNew, no matching row.
            UpdateAction = pUpdateAction;

            // Keeps whichever key the caller just set (Code or _ID) and resets the other one, so
            // stale values from an earlier record cannot leak into the search.
            ClearPublicVariables(GetValueByID);

            // No error is logged on this path; the caller only sees false.
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
                return false;

            #region Bind DataSources
            // The arrays are created once per instance and reused, and
            // SaveDataToDatabasestructClear runs on every load before the slots are refilled.
            // Update and RealDelete later save from these same arrays.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[10];
                WorkingDataTable = new DataTable[10];
            }

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            // Slot layout: 0 is the main table; 1, 3, 5 and 7 are the savable base tables for bank
            // accounts, addresses, phones and legal identifiers (each with a permission view); 2,
            // 4, 6 and 8 are the matching read-only views; 9 is the max-ID query used only by
            // AddNew. With _ID 42, every filter here is "WHERE OA_DebitorCreditorID = 42".
            if (GetValueByID)
            {
                MySaveDataToDatabase[0].TableName = TableName;
                MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[0].ViewForPermission = ViewName;

                MySaveDataToDatabase[1].TableName = "OA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[1].ViewForPermission = "ViewOA_DebitorCreditorBankAccounts";

                MySaveDataToDatabase[2].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[2].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                MySaveDataToDatabase[3].TableName = "OA_DebitorCreditorAddresses";
                MySaveDataToDatabase[3].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[3].ViewForPermission = "ViewOA_DebitorCreditorAddresses";

                MySaveDataToDatabase[4].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabase[4].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                MySaveDataToDatabase[5].TableName = "OA_DebitorCreditorPhones";
                MySaveDataToDatabase[5].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[5].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[5].ViewForPermission = "ViewOA_DebitorCreditorPhones";

                MySaveDataToDatabase[6].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabase[6].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[6].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;

                MySaveDataToDatabase[7].TableName = "OA_LegalIdentifiers";
                MySaveDataToDatabase[7].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[7].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[7].ViewForPermission = "ViewOA_LegalIdentifiers";

                MySaveDataToDatabase[8].TableName = "ViewOA_LegalIdentifiers";
                MySaveDataToDatabase[8].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[8].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
                MySaveDataToDatabase[8].TableIsNotForUpdate = true;
            }
            else
            {
                // When loading by code, the child tables are reached through a sub-select that
                // turns the code into the parent key. Code is trimmed and its quotes are doubled,
                // so "AB'C " becomes [Code]=N'AB''C'. The main slot uses the same literal
                // directly.
                String RelationFilter = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [Code]=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Trim().Replace("'", "''") + "')";

                MySaveDataToDatabase[0].TableName = TableName;
                MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Code]=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Trim().Replace("'", "''") + "'";
                MySaveDataToDatabase[0].ViewForPermission = ViewName;

                MySaveDataToDatabase[1].TableName = "OA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[1].WHERE_String = RelationFilter;
                MySaveDataToDatabase[1].ViewForPermission = "ViewOA_DebitorCreditorBankAccounts";

                MySaveDataToDatabase[2].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[2].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[2].WHERE_String = RelationFilter;
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                MySaveDataToDatabase[3].TableName = "OA_DebitorCreditorAddresses";
                MySaveDataToDatabase[3].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[3].WHERE_String = RelationFilter;
                MySaveDataToDatabase[3].ViewForPermission = "ViewOA_DebitorCreditorAddresses";

                MySaveDataToDatabase[4].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabase[4].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[4].WHERE_String = RelationFilter;
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                MySaveDataToDatabase[5].TableName = "OA_DebitorCreditorPhones";
                MySaveDataToDatabase[5].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[5].WHERE_String = RelationFilter;
                MySaveDataToDatabase[5].ViewForPermission = "ViewOA_DebitorCreditorPhones";

                MySaveDataToDatabase[6].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabase[6].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[6].WHERE_String = RelationFilter;
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;

                MySaveDataToDatabase[7].TableName = "OA_LegalIdentifiers";
                MySaveDataToDatabase[7].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[7].WHERE_String = RelationFilter;
                MySaveDataToDatabase[7].ViewForPermission = "ViewOA_LegalIdentifiers";

                MySaveDataToDatabase[8].TableName = "ViewOA_LegalIdentifiers";
                MySaveDataToDatabase[8].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[8].WHERE_String = RelationFilter;
                MySaveDataToDatabase[8].TableIsNotForUpdate = true;
            }
            // Slot 9 is always read-only. Only in AddNew mode does it get a query, SELECT
            // MAX(OA_DebitorCreditorID) FROM OA_DebitorCreditor, which is used further down to
            // propose a code.
            MySaveDataToDatabase[9].TableIsNotForUpdate = true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                MySaveDataToDatabase[9].TableName = TableName;
                MySaveDataToDatabase[9].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[9].SQL_SELECT_String = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
                MySaveDataToDatabase[9].TableIsNotForUpdate = true;
            }
            #endregion
            #region [Return Data from Database]
            // The record read passes no adapters. On success, WorkingDataTable[i] holds the result
            // of descriptor i.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((int)UpdateAction, MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties",
                    "DORVOTRO_Accounting");
                return false;
            }

            // The public tables now refer to the working tables themselves, not copies. The edits
            // callers make to the View tables are exactly what Fill_* merges on Update.
            DataTable_ = WorkingDataTable[0];
            DebitorCreditorBankAccountsDataTable = WorkingDataTable[1];
            DebitorCreditorBankAccountsView = WorkingDataTable[2];

            DebitorCreditorAddressesDataTable = WorkingDataTable[3];
            DebitorCreditorAddressesView = WorkingDataTable[4];

            DebitorCreditorPhonesDataTable = WorkingDataTable[5];
            DebitorCreditorPhonesView = WorkingDataTable[6];

            DebitorCreditorLegalIdentifiersDataTable = WorkingDataTable[7];
            DebitorCreditorLegalIdentifiersView = WorkingDataTable[8];

            #region event for specific columns
            // The handlers are attached on every load to whichever tables this read put in slots 2
            // and 4. They keep ids and display names in step while those views are edited.
            DebitorCreditorBankAccountsView.ColumnChanging += new
              DataColumnChangeEventHandler(OnColumnChanging);

            DebitorCreditorAddressesView.ColumnChanging += new
              DataColumnChangeEventHandler(OnColumnAddressChanging);
            #endregion
            #endregion
            #region [Dimensionate 1 record DataTables]
            // Outside AddNew, an empty main result means the code or ID does not exist, and the
            // load reports false.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
                return false;
            #endregion

            #region [Fill Properties]
            if (DataTable_.Rows.Count >= 0)
            {
                // Each column is read as trimmed text and converted by the tools, and every
                // related display name is fetched by a separate single-value query on its ID.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.
                  Rows[0][IDFieldName].ToString().Trim());
                Code = DataTable_.Rows[0]["Code"].ToString().Trim();
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                IsPerson = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.
                  Rows[0]["IsPerson"].ToString().Trim());
                IsForeigner = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.
                  Rows[0]["IsForeigner"].ToString().Trim());
                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(DataTable_.
                  Rows[0]["OA_DebitorCreditorGroupID"].ToString().Trim());
                _DebitorCreditorGroup = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditorGroup", "OA_DebitorCreditorGroupID=" + OA_DebitorCreditorGroupID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.
                  Rows[0]["OA_SalePriceTypesID"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetValue("Description", "OA_SalePriceTypes", "OA_SalePriceTypesID=" + OA_SalePriceTypesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(DataTable_.
                  Rows[0]["OA_CityID"].ToString().Trim());
                _CityName = MyDORVOTRO_Tools.GetValue("Name", "OA_City", "OA_CityID=" + OA_CityID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(DataTable_.
                  Rows[0]["OA_CountryID"].ToString().Trim());
                _CountryName = MyDORVOTRO_Tools.GetValue("Name", "OA_Country", "OA_CountryID=" + OA_CountryID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // DBNull.ToString() returns an empty string, so a NULL BirthDay takes this branch
                // and only raises the flag; the date itself is a placeholder.
                if (String.IsNullOrEmpty(DataTable_.
                              Rows[0]["BirthDay"].ToString().Trim()))
                {
                    IsBirthDayNull = true;
                    BirthDay = DateTime.Now;
                }
                else
                {
                    IsBirthDayNull = false;
                    BirthDay = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.
                      Rows[0]["BirthDay"], true);
                }
                ClockNumber = DataTable_.Rows[0]["ClockNumber"].ToString().Trim();
                Address = DataTable_.Rows[0]["Address"].ToString().Trim();
                Zip = DataTable_.Rows[0]["Zip"].ToString().Trim();
                SWIFT_Code = DataTable_.Rows[0]["SWIFT_Code"].ToString().Trim();
                FirstPerson = DataTable_.Rows[0]["FirstPerson"].ToString().Trim();
                SecondPerson = DataTable_.Rows[0]["SecondPerson"].ToString().Trim();
                TreasuryCode = DataTable_.Rows[0]["TreasuryCode"].ToString().Trim();
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                VATType = (VATTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["VATType"].ToString());
            }
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                if (WorkingDataTable[9].Rows.Count > 0)
                {
                    // The proposed code is the highest existing key plus one, not the highest
                    // code. For example, a maximum OA_DebitorCreditorID of 57 gives Code "58".
                    Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[9].Rows[0][0].ToString()) + 1).ToString();
                }
            }
            #endregion
            return true;
        }
        /// <summary>
        /// [Wrapper] - Force AddNew mode
        /// </summary>
        public Boolean AddNew(DataBase pActiveDataBase)
        {
            // Resets the key and code, then loads in AddNew mode. That mode lets GetProperties
            // continue when the main read finds no row and fills slot 9 for the proposed code.
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            Code = "";
            return GetProperties(ActionTypeENUM.ActionType_Addnew, false);
        }
        /// <summary>
        /// [Service Funtion] 
        /// </summary>
        private void ClearPublicVariables(Boolean GetValueByID)
        {
            // Only the key not used for the current lookup is reset. Every other field goes back
            // to its empty default, with VATType set to Standard and BirthDay marked null.
            if (GetValueByID)
                Code = "";
            else
                _ID = 0;
            Name = "";
            IsPerson = false;
            IsForeigner = false;
            OA_DebitorCreditorGroupID = 0;
            _DebitorCreditorGroup = "";
            OA_SalePriceTypesID = 0;
            _SalePriceType = "";
            OA_CityID = 0;
            _CityName = "";
            OA_CountryID = 0;
            _CountryName = "";
            BirthDay = DateTime.Now;
            IsBirthDayNull = true;
            ClockNumber = "";
            Address = "";
            Zip = "";
            SWIFT_Code = "";
            FirstPerson = "";
            SecondPerson = "";
            TreasuryCode = "";
            Comment = "";
            VATType = VATTypeENUM.Standard;
        }
        /// <summary>
        /// [Service Funtion] Set private variables to DataTable
        /// </summary>
        private Boolean SetProperties()
        {
            // Update cannot proceed without a main row to write into. Error 51146 is logged with
            // the record's key and code from RecordVisualizer.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties",
                    "DORVOTRO_Accounting");
                return false;
            }
            #region [Copy properties to datatable]
            DataTable_.Rows[0]["Code"] = Code;
            DataTable_.Rows[0]["Name"] = Name;
            // The booleans are stored as 0 or 1 in the row.
            if (!IsPerson)
                DataTable_.Rows[0]["IsPerson"] = 0;
            else
                DataTable_.Rows[0]["IsPerson"] = 1;
            if (!IsForeigner)
                DataTable_.Rows[0]["IsForeigner"] = 0;
            else
                DataTable_.Rows[0]["IsForeigner"] = 1;

            // Keys of 0 or less become DBNull, so "none chosen" is stored as NULL rather than as a
            // reference to row 0. The same rule applies to the price type, city and country.
            if (OA_DebitorCreditorGroupID > 0)
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = OA_DebitorCreditorGroupID;
            else
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = DBNull.Value;
            if (OA_SalePriceTypesID > 0)
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = OA_SalePriceTypesID;
            else
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = DBNull.Value;
            if (OA_CityID > 0)
                DataTable_.Rows[0]["OA_CityID"] = OA_CityID;
            else
                DataTable_.Rows[0]["OA_CityID"] = DBNull.Value;
            if (OA_CountryID > 0)
                DataTable_.Rows[0]["OA_CountryID"] = OA_CountryID;
            else
                DataTable_.Rows[0]["OA_CountryID"] = DBNull.Value;
            // When IsBirthDayNull is set, the BirthDay field is ignored and NULL is stored.
            if (IsBirthDayNull)
                DataTable_.Rows[0]["BirthDay"] = DBNull.Value;
            else
                DataTable_.Rows[0]["BirthDay"] = BirthDay;
            DataTable_.Rows[0]["Address"] = Address;
            DataTable_.Rows[0]["ClockNumber"] = ClockNumber;
            DataTable_.Rows[0]["Zip"] = Zip;
            DataTable_.Rows[0]["SWIFT_Code"] = SWIFT_Code;
            DataTable_.Rows[0]["FirstPerson"] = FirstPerson;
            DataTable_.Rows[0]["SecondPerson"] = SecondPerson;
            DataTable_.Rows[0]["TreasuryCode"] = TreasuryCode;
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["VATType"] = VATType;
            #endregion
            return true;
        }
        #endregion

        #region Database Action Functions
        /// <summary>
        /// [Service Funtion] Do Database Update
        /// </summary>
        public Boolean Update()
        {
            #region [Set datatable from properties]
            // The order matters. Fields are written into the row first, so the permission check
            // and validation see the values that will be saved. The child merges happen only after
            // both checks pass, and everything from here to the commit runs inside one
            // transaction.
            if (SetProperties() == false)
                return false;
            #endregion
            #region [Check if action is allowed and exec SaveData]
            // The permission check receives the main table, so it can judge the record as it is
            // about to be stored.
            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
                return false;
            if (CheckProperties(UpdateAction) == false)
                return false;

            // Each call receives the key column of the matching savable slot (1, 3, 5 or 7) and
            // merges the edited View rows into the base table that the save will write.
            Fill_DebitorCreditorBankAccountsDataTable("OA_DebitorCreditorBankAccountsID");
            Fill_DebitorCreditorAddressesDataTable("OA_DebitorCreditorAddressesID");
            Fill_DebitorCreditorPhonesDataTable("OA_DebitorCreditorPhonesID");
            Fill_DebitorCreditorLegalIdentifiersDataTable("OA_LegalIdentifiersID");

            // IsExternalDBTransaction is set by this call and handed unchanged to the later commit
            // or rollback, so they match how the transaction was opened.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            //SaveOneToManyDataToDatabase
            bool SaveOneToManyRes;
            // _ID is passed by ref and the same descriptor and table arrays prepared by
            // GetProperties are reused, which is why Update needs a prior load on this instance.
            SaveOneToManyRes = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (SaveOneToManyRes == false)
            {
                // The rollback comes before the error is logged, and the message includes
                // RecordVisualizer so the failing record can be identified.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() +
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update",
                  "DORVOTRO_Administrate");
                return false;
            }
  
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The key is taken from the saved main row, so a record inserted by AddNew gets its
            // new _ID here.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());


{
            #region [Return Data from Database] - for specific Id's
            // After the commit, the four base tables are re-read for this parent, and their stored
            // keys are copied into the View rows by SequenceNumber. Without this, View rows added
            // since the load would keep key 0, and the next Update would treat them as new rows
            // again.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] 
                MyTmpSaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            DataTable[] WorkingTmpDataTable = new DataTable[4];
            
            MyTmpSaveDataToDatabase[0].TableName = MySaveDataToDatabase[1].TableName;
            MyTmpSaveDataToDatabase[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            MyTmpSaveDataToDatabase[0].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MyTmpSaveDataToDatabase[1].TableName = MySaveDataToDatabase[3].TableName;
            MyTmpSaveDataToDatabase[1].ID_FieldName = MySaveDataToDatabase[3].ID_FieldName;
            MyTmpSaveDataToDatabase[1].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MyTmpSaveDataToDatabase[2].TableName = MySaveDataToDatabase[5].TableName;
            MyTmpSaveDataToDatabase[2].ID_FieldName = MySaveDataToDatabase[5].ID_FieldName;
            MyTmpSaveDataToDatabase[2].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MyTmpSaveDataToDatabase[3].TableName = MySaveDataToDatabase[7].TableName;
            MyTmpSaveDataToDatabase[3].ID_FieldName = MySaveDataToDatabase[7].ID_FieldName;
            MyTmpSaveDataToDatabase[3].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;
            
            // Failure here returns false even though the save has already been committed. A false
            // result from Update therefore does not always mean the data was not stored.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase((Int32)ActionTypeENUM.ActionType_Update, MyTmpSaveDataToDatabase, WorkingTmpDataTable,
                ActiveDatabase.DBCeConnection,  ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties",
                    "DORVOTRO_Accounting");
                return false;
            }

            CopyTables(WorkingTmpDataTable[0], DebitorCreditorBankAccountsView, MySaveDataToDatabase[1].ID_FieldName);
            CopyTables(WorkingTmpDataTable[1], DebitorCreditorAddressesView, MySaveDataToDatabase[3].ID_FieldName);
            CopyTables(WorkingTmpDataTable[2], DebitorCreditorPhonesView, MySaveDataToDatabase[5].ID_FieldName);
            CopyTables(WorkingTmpDataTable[3], DebitorCreditorLegalIdentifiersView, MySaveDataToDatabase[7].ID_FieldName);
            #endregion
}
            #endregion
            return true;
        }
        /// <summary>
        /// For each destination row, this finds the source row with the same SequenceNumber (-1
        /// means none) and copies its key. It relies on Fill_* having numbered both tables 1..n in
        /// View order: view row with SequenceNumber 2 and source row 2 with key 915 gives the view
        /// row key 915. AcceptChanges then marks all view rows as unchanged.
        /// </summary>
        private void CopyTables(DataTable SourceTable, DataTable DestTable, string IDFieldName)
        {
            for (Int32 i = 0; i < DestTable.Rows.Count; i++)
            {
                Int32 J = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString());
                if (J != -1)
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[J][IDFieldName];
            }
            DestTable.AcceptChanges();
        }

        /// <summary>
        /// Delete Record by Code
        /// </summary>
        public Boolean Delete(String pCode, DataBase pActiveDataBase)
        {
            // Loads the record in Delete mode first, so RealDelete works on exactly the rows and
            // descriptors that this read returned.
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, false) == false)
                return false;
            return RealDelete();
        }

        /// <summary>
        /// Delete Record by ID
        /// </summary>
        public Boolean Delete(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
                return false;
            return RealDelete();
        }
        /// <summary>
        /// [Service Funtion] Real Delete
        /// </summary>
        private Boolean RealDelete()
        {
            // Deleting checks only the permission. It skips SetProperties and CheckProperties, so
            // edits made to the fields after loading have no effect.
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);


            //SaveOneToManyDataToDatabase
            bool SaveOneToManyRes;
            SaveOneToManyRes = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (SaveOneToManyRes == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() +
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete",
                  "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        /// <summary>
        /// Builds the text used in error messages, for example "OA_DebitorCreditorID=42 [C7]"
        /// followed by a newline.
        /// </summary>
        private String RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Code + "]\n";
        }
        /// <summary>
        /// [Service Funtion] Do not updates if any data is wrong
        /// </summary>
        private Boolean CheckProperties(ActionTypeENUM UpdateAction)
        {
            // In an evaluation copy, the row count limits records. With 30 rows already stored,
            // adding is refused (>= 30) while updating is still allowed; updating is refused only
            // when more than 30 rows exist. Deletes are never limited.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                String _CurCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM " + TableName, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(_CurCount) >= 30) ||
                    (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(_CurCount) > 30))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of Debitor/Creditor allowed.</T> (30)",
                        "", ErrorTypeENUM.ErrorType_Permission,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties",
                        "DORVOTRO_Accounting");
                    return false;
                }
            }

            String pIsPerson = "";
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // An empty or blank code is rejected with error 51137, and the message shows the
                // Name to help identify the record.
                if (Code.Trim() == "")
                {
                    ActiveDatabase.ErrorAdd(51137, "", "<T>Name</T>[" + Name + "]",
                        "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties",
                        "DORVOTRO_Accounting");
                    return false;
                }
                // double Code! 
                if (!IsPerson)
                    pIsPerson = "0";
                else
                    pIsPerson = "1";

                    // Looks for another record with the same IsPerson flag and the same code with
                    // spaces removed, excluding this record's own key. A person and a non-person
                    // may share a code. A new record has ID 0, so any match counts. A non-empty
                    // result is the clashing key, which is used to fetch its name for the message.
                    string _CurCount = MyDORVOTRO_Tools.GetValue("SELECT [OA_DebitorCreditorID] FROM [OA_DebitorCreditor] WHERE [IsPerson]=" + pIsPerson + " AND [Code]=N'" + Code.Replace(" ", "").Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (_CurCount != "")
                    {
                        ActiveDatabase.ErrorAdd(51128, "", "<T>Code</T> [" + Code.Replace(" ", "") + "]" +
                            "\n<T>Name</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Name] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + _CurCount, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]" +
                            "\nOA_DebitorCreditorID [" + _CurCount + "]"
                   , "", ErrorTypeENUM.ErrorType_Error,
                            Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties",
                            "DORVOTRO_Accounting");
                        return false;
                    }
                // END! double Code!

                if ((int)VATType < -1 || (int)VATType > 2)
                {
                    // Reached when VATType, as an int, is outside -1..2 (for example 3), whether
                    // it came from a caller or was cast from the stored column during the load.
                    ActiveDatabase.ErrorAdd(51218, "", "VATType=" + (int)VATType + ". <T>Valid values</T>: <T>Undefined</T> = -1, <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2"
                        , "", ErrorTypeENUM.ErrorType_Permission,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties",
                        "DORVOTRO_Accounting");
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region [ Private Data ]
        
        /// <summary>
        /// The list arrays and adapters are kept apart from the record arrays below, so list reads
        /// and record loads on the same instance do not overwrite each other's descriptors.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        private bool IsExternalDBTransaction;
        #endregion
        #region [ Property Wrappers ]

        /// <summary>
        /// These return the editable View tables, which are the ones Update merges and refreshes,
        /// not the base tables.
        /// </summary>
        public DataTable GetDataTableDebitorCreditorBankAccounts() { return DebitorCreditorBankAccountsView; }
        public DataTable GetDataTableDebitorCreditorAddresses() { return DebitorCreditorAddressesView; }
        public DataTable GetDataTableDebitorCreditorPhones() { return DebitorCreditorPhonesView; }
        public DataTable GetDataTableDebitorCreditorLegalIdentifiers() { return DebitorCreditorLegalIdentifiersView; }
        /// <summary>
        /// The first pass deletes base rows whose key is 0 or that no longer appear in the View
        /// (removed by the user). The second pass finds the base row for each View row by key; when
        /// the key is 0 or not found, it creates a new row. It then copies the editable columns and
        /// numbers both rows with SequenceNumber i + 1, so the first View row gets 1. CopyTables
        /// later matches on that number.
        /// </summary>
        public void Fill_DebitorCreditorBankAccountsDataTable(String RelTableIdFieldName)
        {
            for (Int32 i = 0; i < this.DebitorCreditorBankAccountsDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    DebitorCreditorBankAccountsDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorBankAccountsView, RelTableIdFieldName, DebitorCreditorBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                {
                    DebitorCreditorBankAccountsDataTable.Rows[i].Delete();
                }
            }
            Boolean AddNew = false;
            for (Int32 i = 0; i < this.DebitorCreditorBankAccountsView.Rows.Count; i++)
            {
                AddNew = false;
                Int32 pFindInDataTable = -1;
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorBankAccountsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    pFindInDataTable = MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorBankAccountsDataTable, RelTableIdFieldName, DebitorCreditorBankAccountsView.Rows[i][RelTableIdFieldName].ToString());
                }
                if (pFindInDataTable == -1)
                {
                    AddNew = true;
                }

                DataRow CurDataRow;
                if (AddNew)
                {
                    CurDataRow = DebitorCreditorBankAccountsDataTable.NewRow();
                }
                else
                {
                    CurDataRow = DebitorCreditorBankAccountsDataTable.Rows[pFindInDataTable];
                }

                CurDataRow["Account"] = DebitorCreditorBankAccountsView.Rows[i]["Account"];
                CurDataRow["OA_BanksID"] = DebitorCreditorBankAccountsView.Rows[i]["OA_BanksID"];
                CurDataRow["Comment"] = DebitorCreditorBankAccountsView.Rows[i]["Comment"];
                DebitorCreditorBankAccountsView.Rows[i]["SequenceNumber"] = i + 1;
                CurDataRow["SequenceNumber"] = i + 1;
                if (AddNew)
                {
                    DebitorCreditorBankAccountsDataTable.Rows.Add(CurDataRow);
                }
            }
        }
         /// <summary>
         /// Same merge as the bank accounts. City and country keys of 0 or less become DBNull in
         /// the base row, so an address without a place is stored with NULL references.
         /// </summary>
         public void Fill_DebitorCreditorAddressesDataTable(String RelTableIdFieldName)
        {
            for (Int32 i = 0; i < this.DebitorCreditorAddressesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorAddressesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    DebitorCreditorAddressesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorAddressesView, RelTableIdFieldName, DebitorCreditorAddressesDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                {
                    DebitorCreditorAddressesDataTable.Rows[i].Delete();
                }
            }
            Boolean AddNew = false;
            for (Int32 i = 0; i < this.DebitorCreditorAddressesView.Rows.Count; i++)
            {
                AddNew = false;
                Int32 pFindInDataTable = -1; 
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorAddressesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    pFindInDataTable=MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorAddressesDataTable, RelTableIdFieldName, DebitorCreditorAddressesView.Rows[i][RelTableIdFieldName].ToString());
                }
                if (pFindInDataTable == -1)
                {
                    AddNew = true;
                }

                DataRow CurDataRow;
                if (AddNew)
                {
                    CurDataRow = DebitorCreditorAddressesDataTable.NewRow();
                }
                else
                {
                    CurDataRow = DebitorCreditorAddressesDataTable.Rows[pFindInDataTable];
                }
                
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorAddressesView.Rows[i]["OA_CityID"].ToString()) > 0)
                    CurDataRow["OA_CityID"] = DebitorCreditorAddressesView.Rows[i]["OA_CityID"];
                else
                    CurDataRow["OA_CityID"] = DBNull.Value;
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorAddressesView.Rows[i]["OA_CountryID"].ToString()) > 0)
                    CurDataRow["OA_CountryID"] = DebitorCreditorAddressesView.Rows[i]["OA_CountryID"];
                else
                    CurDataRow["OA_CountryID"] = DBNull.Value;
                CurDataRow["Address"] = DebitorCreditorAddressesView.Rows[i]["Address"];
                CurDataRow["Comment"] = DebitorCreditorAddressesView.Rows[i]["Comment"];
                CurDataRow["Zip"] = DebitorCreditorAddressesView.Rows[i]["Zip"];
                DebitorCreditorAddressesView.Rows[i]["SequenceNumber"] = i + 1;
                CurDataRow["SequenceNumber"] = i + 1;

                if (AddNew)
                {
                    DebitorCreditorAddressesDataTable.Rows.Add(CurDataRow);
                }
            }
        }
        /// <summary>
        /// Same merge applied to phone rows; only Phone and Comment are copied besides the sequence
        /// number.
        /// </summary>
        public void Fill_DebitorCreditorPhonesDataTable(String RelTableIdFieldName)
        {
            for (Int32 i = 0; i < this.DebitorCreditorPhonesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorPhonesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    DebitorCreditorPhonesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorPhonesView, RelTableIdFieldName, DebitorCreditorPhonesDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                {
                    DebitorCreditorPhonesDataTable.Rows[i].Delete();
                }
            }
            Boolean AddNew = false;
            for (Int32 i = 0; i < this.DebitorCreditorPhonesView.Rows.Count; i++)
            {
                AddNew = false;
                Int32 pFindInDataTable = -1; 
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorPhonesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    pFindInDataTable=MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorPhonesDataTable, RelTableIdFieldName, DebitorCreditorPhonesView.Rows[i][RelTableIdFieldName].ToString());
                }
                if (pFindInDataTable == -1)
                {
                    AddNew = true;
                }

                DataRow CurDataRow;
                if (AddNew)
                {
                    CurDataRow = DebitorCreditorPhonesDataTable.NewRow();
                }
                else
                {
                    CurDataRow = DebitorCreditorPhonesDataTable.Rows[pFindInDataTable];
                }
                CurDataRow["Phone"] = DebitorCreditorPhonesView.Rows[i]["Phone"];
                CurDataRow["Comment"] = DebitorCreditorPhonesView.Rows[i]["Comment"];
                DebitorCreditorPhonesView.Rows[i]["SequenceNumber"] = i + 1;
                CurDataRow["SequenceNumber"] = i + 1;

                if (AddNew)
                {
                    DebitorCreditorPhonesDataTable.Rows.Add(CurDataRow);
                }
            }
        }
        /// <summary>
        /// Same merge for legal identifiers. The View column "Issued by" (with a space) is copied
        /// into the base column IssuedBy.
        /// </summary>
        public void Fill_DebitorCreditorLegalIdentifiersDataTable(String RelTableIdFieldName)
        {
            for (Int32 i = 0; i < DebitorCreditorLegalIdentifiersDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorLegalIdentifiersDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    DebitorCreditorLegalIdentifiersDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorLegalIdentifiersView, RelTableIdFieldName, DebitorCreditorLegalIdentifiersDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                {
                    DebitorCreditorLegalIdentifiersDataTable.Rows[i].Delete();
                }
            }
            Boolean AddNew = false;
            for (Int32 i = 0; i < this.DebitorCreditorLegalIdentifiersView.Rows.Count; i++)
            {
                AddNew = false;
                Int32 pFindInDataTable = -1;
                if (MyDORVOTRO_Tools.GetIntValue(DebitorCreditorLegalIdentifiersView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    pFindInDataTable = MyDORVOTRO_Tools.FindInDataTable(DebitorCreditorLegalIdentifiersDataTable, RelTableIdFieldName, DebitorCreditorLegalIdentifiersView.Rows[i][RelTableIdFieldName].ToString());
                }
                if (pFindInDataTable == -1)
                {
                    AddNew = true;
                }

                DataRow CurDataRow;
                if (AddNew)
                {
                    CurDataRow = DebitorCreditorLegalIdentifiersDataTable.NewRow();
                }
                else
                {
                    CurDataRow = DebitorCreditorLegalIdentifiersDataTable.Rows[pFindInDataTable];
                }

                CurDataRow["Number"] = DebitorCreditorLegalIdentifiersView.Rows[i]["Number"];
                CurDataRow["Date"] = DebitorCreditorLegalIdentifiersView.Rows[i]["Date"];
                CurDataRow["IssuedBy"] = DebitorCreditorLegalIdentifiersView.Rows[i]["Issued by"];
                CurDataRow["Comment"] = DebitorCreditorLegalIdentifiersView.Rows[i]["Comment"];
                DebitorCreditorLegalIdentifiersView.Rows[i]["SequenceNumber"] = i + 1;
                CurDataRow["SequenceNumber"] = i + 1;
                if (AddNew)
                {
                    DebitorCreditorLegalIdentifiersDataTable.Rows.Add(CurDataRow);
                }
            }
        }        
        /// <summary>
        /// Set to true by every Set* helper before it writes other columns of the same row. The
        /// ColumnChanging events raised by those writes then return at once instead of starting
        /// another lookup. The outer handler resets the flag after its switch.
        /// </summary>
        private Boolean SecondSetValue = false;//If is true is the second call of function and onle this value is returned
        private Banks MyBanks;
        /// <summary>
        /// ColumnChanging fires before the new value is stored, so the helpers work from
        /// args.ProposedValue. A change to OA_BanksID fills the bank code and name, and a change to
        /// "Bank code" fills the key and name.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue == true)
                return;
            switch (args.Column.ColumnName)
            {
                case "OA_BanksID":
                    SetOA_BanksID(args.ProposedValue.ToString(), args.Row);
                    break;
                case "Bank code":
                    SetOA_BanksCode(args.ProposedValue.ToString(), args.Row);
                    break;
            }
            SecondSetValue = false;
        }
        private City MyCity;
        private Country MyCountry;
        /// <summary>
        /// Same pattern for address rows. A change to a city or country, by name or by key, fills
        /// the matching columns so the key and display text stay consistent.
        /// </summary>
        private void OnColumnAddressChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue == true)
                return;
            switch (args.Column.ColumnName)
            {
                case "City":
                    SetOA_City(args.ProposedValue.ToString(), args.Row);
                    break;
                case "OA_CityID":
                    SetOA_CityID(args.ProposedValue.ToString(), args.Row);
                    break;
                case "Country":
                    SetOA_Country(args.ProposedValue.ToString(), args.Row);
                    break;
                case "OA_CountryID":
                    SetOA_CountryID(args.ProposedValue.ToString(), args.Row);
                    break;
            }
            SecondSetValue = false;
        }
        /// <summary>
        /// A key of 0, or one that is not found, clears City, OA_CountryID and Country. A found
        /// city also sets the country key, looked up by the city's country name, and the country
        /// display name. The guard flag stops these writes from running SetOA_CountryID.
        /// </summary>
        private void SetOA_CityID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            Int32 NewValueInt32 = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (NewValueInt32 != 0)
            {
                MyCity = new City();
                if (MyCity.GetByID(NewValueInt32, ActiveDatabase))
                {
                    CurrentRow["City"] = MyCity.Name;
                    CurrentRow["OA_CountryID"] = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + MyCity.CountryName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    CurrentRow["Country"] = MyCity.CountryName;
                }
                else
                {
                    CurrentRow["City"] = "";
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] ="";
                }
                MyCity = null;
            }
            else
            {
                CurrentRow["City"] = "";
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }

        /// <summary>
        /// Changing only the country key refreshes only the Country text; it becomes empty when the
        /// key is 0 or unknown.
        /// </summary>
        private void SetOA_CountryID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            Int32 NewValueInt32 = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (NewValueInt32 != 0)
            {
                MyCountry = new Country();
                if (MyCountry.GetByID(NewValueInt32, ActiveDatabase))
                {
                    
                    CurrentRow["Country"] = MyCountry.Name;
                }
                else
                {
                    CurrentRow["Country"] = "";
                }
                MyCountry = null;
            }
            else
            {
                CurrentRow["Country"] = "";
            }
        }
        /// <summary>
        /// Looks up the city by name. A hit fills the key, the stored name, the country key (found
        /// by country name and converted to an int) and the country name; blank or unknown input
        /// sets the keys to 0 and clears the texts.
        /// </summary>
        private void SetOA_City(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue.Trim() != "")
            {
                MyCity = new City();
                if (MyCity.Get(NewValue, ActiveDatabase))
                {
                    CurrentRow["OA_CityID"] = MyCity.ID;
                    CurrentRow["City"] = MyCity.Name;
                    CurrentRow["OA_CountryID"] = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + MyCity.CountryName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    CurrentRow["Country"] = MyCity.CountryName;
                }
                else
                {
                    CurrentRow["OA_CityID"] = 0;
                    CurrentRow["City"] = "";
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] = "";
                }
                MyCity = null;
            }
            else
            {
                CurrentRow["OA_CityID"] = 0;
                CurrentRow["City"] = "";
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }
        /// <summary>
        /// Looks up the country by name and fills its key and stored name; blank or unknown input
        /// sets the key to 0 and clears the text.
        /// </summary>
        private void SetOA_Country(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue.Trim() != "")
            {
                MyCountry = new Country();
                if (MyCountry.Get(NewValue, ActiveDatabase))
                {
                    CurrentRow["OA_CountryID"] = MyCountry.ID;
                    CurrentRow["Country"] = MyCountry.Name;
                }
                else
                {
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] =  "";
                }
                MyCountry = null;
            }
            else
            {
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }
        /// <summary>
        /// Looks up the bank by key and fills its code and name; a key of 0 or an unknown key
        /// clears both.
        /// </summary>
        private void SetOA_BanksID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            Int32 NewValueInt32 = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (NewValueInt32 != 0)
            {
                MyBanks = new Banks();
                if (MyBanks.GetByID(NewValueInt32, ActiveDatabase))
                {
                    CurrentRow["Bank code"] = MyBanks.Code;
                    CurrentRow["Bank name"] = MyBanks.Name;
                }
                else
                {
                    CurrentRow["Bank code"] = "";
                    CurrentRow["Bank name"] = "";
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["Bank code"] = "";
                CurrentRow["Bank name"] = "";
            }
        }
        /// <summary>
        /// Looks up the bank by code and fills its key and name; a blank or unknown code sets the
        /// key to 0 and clears the name.
        /// </summary>
        private void SetOA_BanksCode(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue.Trim() != "")
            {
                MyBanks = new Banks();
                if (MyBanks.Get(NewValue, ActiveDatabase))
                {
                    CurrentRow["OA_BanksID"] = MyBanks.ID;
                    CurrentRow["Bank name"] = MyBanks.Name;
                }
                else
                {
                    CurrentRow["OA_BanksID"] = 0;
                    CurrentRow["Bank name"] = "";
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["OA_BanksID"] = 0;
                CurrentRow["Bank name"] = "";
            }
        }
        
        /// <summary>
        /// Read-only from outside. It changes only through the loaders, ClearPublicVariables and
        /// Update.
        /// </summary>
        public Int32 ID
        {
            get { return this._ID; }
        }

        public String DebitorCreditorGroup
        {
            get { return this._DebitorCreditorGroup; }
            // The ID is reset first, so blank or unknown input leaves it at 0 (stored as NULL by
            // SetProperties). An unknown name logs error 51220 and keeps the previous display
            // name. Blank input also leaves the previous display name in place. ActiveDatabase
            // must already be set.
            set
            {
                OA_DebitorCreditorGroupID = 0;
                if (value.Trim() == "")
                    return;
                String pOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorGroupID", "OA_DebitorCreditorGroup", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (pOA_DebitorCreditorGroupID == "")
                {
                    ActiveDatabase.ErrorAdd(51220, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, 
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DebitorCreditorGroup", 
                        "DORVOTRO_Accounting");
                    return;
                }
                _DebitorCreditorGroup = value.Trim();
                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(pOA_DebitorCreditorGroupID);
            }
        }
        public String SalePriceType
        {
            get { return this._SalePriceType; }
            // Works like DebitorCreditorGroup, but matches on Description in OA_SalePriceTypes and
            // logs error 51226 for an unknown value.
            set
            {
                OA_SalePriceTypesID = 0;
                if (value.Trim() == "")
                    return;
                String pOA_SalePriceTypesID = MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes", "Description = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (pOA_SalePriceTypesID == "")
                {
                    ActiveDatabase.ErrorAdd(51226, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SalePriceType",
                        "DORVOTRO_Accounting");
                    return;
                }
                _SalePriceType = value.Trim();
                OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(pOA_SalePriceTypesID);
            }
        }
        public String CityName
        {
            get { return this._CityName; }
            // Works like DebitorCreditorGroup, but matches the city name and logs error 51147 for
            // an unknown name.
            set
            {
                OA_CityID = 0;
                if (value.Trim() == "")
                    return;
                String pOA_CityID = MyDORVOTRO_Tools.GetValue("OA_CityID", "OA_City", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (pOA_CityID == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CityName", 
                        "DORVOTRO_Accounting");
                    return;
                }
                _CityName = value.Trim();
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(pOA_CityID);
            }
        }
        public String CountryName
        {
            get { return this._CountryName; }
            // Works like CityName, with a lookup on OA_Country. An unknown name logs the same
            // error number 51147.
            set
            {
                OA_CountryID = 0;
                if (value.Trim() == "")
                    return;
                String pOA_CountryID = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (pOA_CountryID == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, 
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CountryName", 
                        "DORVOTRO_Accounting");
                    return;
                }
                _CountryName = value.Trim();
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(pOA_CountryID);
            }
        }
        /// <summary>
        /// 0 means no stored record yet (after AddNew or a load by code before the row is read). It
        /// is set from row 0 on each load and from the saved row after Update.
        /// </summary>
        private Int32 _ID;        
        #endregion
        #endregion
        #endregion
    }
}

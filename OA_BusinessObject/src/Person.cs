/*
 * Loads, edits, checks, saves and deletes one person row of OA_DebitorCreditor together with its
 * bank accounts, addresses, phones and legal identifiers, and also reads filtered person lists.
 * Each public entry point first stores the DataBase it receives in ActiveDatabase, and all SQL
 * goes through the shared DORVOTRO_Tools instance on that database's connections and transactions.
 * GetProperties fills a ten-slot struct array and WorkingDataTable, maps the main row onto public
 * fields, and hands each child table out as a View and DataTable pair. Update needs a prior Get,
 * GetByID, AddNew or Duplicate: it writes the fields back, syncs each View into its DataTable,
 * saves in a transaction and reloads the new child IDs.
 */
using GalmeBex;
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using OA_BusinessObject;


namespace OA_BusinessObject
{
    /// <summary>
    /// Marked visible to COM, so its public fields and members can be reached by COM clients as
    /// well as .NET callers. One instance carries the state of one record from a load call through
    /// Update or Delete, and the list members reuse the same instance fields for their own reads.
    /// </summary>
    [ComVisible(true)]
    public class Person
    {
        /// <summary>
        /// Shared helper that runs every read, save and lookup; after a failed call, its
        /// ErrorNumber, ErrorDescription and ErrorCommand are copied into ActiveDatabase.ErrorAdd.
        /// </summary>
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Set by every public load, list and delete method before use; the property setters and
        /// row-change handlers read it too, so they need a prior load or list call on this
        /// instance.
        /// </summary>
        DataBase ActiveDatabase;
        /// <summary>
        /// Action the next Update performs; GetProperties sets it from the entry point, Duplicate
        /// switches it to AddNew, and RealDelete forces Delete.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        private int _ID;
        private string _Code;
        public string Name;
        public DateTime BirthDay;
        public bool IsBirthDayNull;
        public bool IsForeigner;
        public string ClockNumber;
        /// <summary>
        /// Backing fields for the lookup properties below; each name/ID pair is filled together by
        /// GetProperties from the group and sale price type tables.
        /// </summary>
        private string _DebitorCreditorGroup = "";
        private string _SalePriceType = "";
        private int   _OA_SalePriceTypesID = 0;
        /// <summary>
        /// Zero means no group; SetProperties stores any value not above zero as DBNull in the row.
        /// </summary>
        public int OA_DebitorCreditorGroupID = 0;
        /// <summary>
        /// City and country IDs follow the same rule: values of zero or less are saved as DBNull.
        /// </summary>
        public int OA_CityID = 0;
        public int OA_CountryID = 0;
        public string Address;
        public string Zip;
        public string Comment;
        public VATTypeENUM VATType;
        /// <summary>
        /// Holds the main OA_DebitorCreditor row read by GetProperties; SetProperties,
        /// IsActionEnable and the save call all work on its first row.
        /// </summary>
        DataTable DataTable_ = new DataTable();

        DataTable DataTableForCheckProps = new DataTable();


        /// <summary>
        /// Each child kind comes as a pair: the View table is what callers read and edit (with
        /// lookup columns such as bank or city names), the DataTable is the updatable base table
        /// that the Fill_ methods rebuild from the View before saving.
        /// </summary>
        public DataTable PersonBankAccountsView = new DataTable();
        public DataTable PersonBankAccountsDataTable = new DataTable();
        public DataTable PersonAddressesView = new DataTable();
        public DataTable PersonAddressesDataTable = new DataTable();
        public DataTable PersonPhonesView = new DataTable();
        public DataTable PersonPhonesDataTable = new DataTable();
        public DataTable PersonLegalIdentifiersView = new DataTable();
        public DataTable PersonLegalIdentifiersDataTable = new DataTable();

        private string _CityName = "";
        private string _CountryName = "";

        /// <summary>
        /// Filled only by list reads that ask for related tables; holds copies of the person list
        /// and its four child lists.
        /// </summary>
        public DataSet ListDataSet;

        /// <summary>
        /// Allocated once with ten slots on the first GetProperties and reused; Update and
        /// RealDelete pass the same array to the save call, so its layout must match what
        /// GetProperties built.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed to commit and rollback, so a transaction
        /// already open on ActiveDatabase is reused rather than started again.
        /// </summary>
        private bool IsExternalDBTransaction;


        #region Lists

        /// <summary>
        /// Reads persons basic data
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Reads only the person list, without related tables, into a new table that the caller
            // owns.
            DataTable DT=new DataTable();
            ListFillData(pActiveDataBase, ref DT, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);
            return DT;
        }


        /// <summary>
        /// Names shared by list reads and record reads: the permission view, the base table and its
        /// key column. They are public fields, so a caller can change them before reading.
        /// </summary>
        public string ViewName = "ViewOA_Person";
        public string TableName = "OA_DebitorCreditor";
        public string IDFieldName = "OA_DebitorCreditorID";
        /// <summary>
        /// Separate from the record arrays so a list read does not disturb a record loaded on the
        /// same instance.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters kept between list calls and passed by reference into ReadDataFromDatabase, one
        /// for SQL Server and one for SQL Server Compact.
        /// </summary>
        private SqlDataAdapter      DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Builds the list read plan and runs it. With GetRelatedTableInfo, five slots are used:
        /// the person view, then the bank account, address, phone and legal identifier views, all
        /// marked read-only; without it, only the person view is read. The WHERE set here is
        /// replaced in ListRefresh, so only the paging count and table names from this step
        /// survive.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;

            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
                WorkingDataTableForList = new DataTable[5];
            }
            else
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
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

            // Filter_String is passed on again because ListRefresh rebuilds the WHERE from it
            // through the permission check.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }


        /// <summary>
        /// Can be called again after ListFillData to re-run the same plan with a new filter or
        /// sort; it relies on the arrays and ActiveDatabase that ListFillData set up.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read rights the query runs with 1=2, which returns no rows but still gives a
            // table with the view's columns.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // GetViewPermission merges the caller's filter with the user's row restrictions
                // for this view, and the result becomes the person list WHERE.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            // Child lists are limited to the persons the main list returns: each child WHERE
            // selects IDs from the person view under the same permission-filtered WHERE, and the
            // four child slots share that one string.
            if (GetRelatedTableInfo)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    // On the Compact edition the view text is read from OA_Views and put inline as
                    // a derived table aliased with the view's name, instead of naming the view in
                    // the subquery.
                    string SQL = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + SQL + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[4].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;
                }
                else
                {
                    // Example: "WHERE OA_DebitorCreditorID IN (SELECT OA_DebitorCreditorID FROM
                    // ViewOA_Person " followed by the glued person WHERE and ")".
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[4].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;
                }

                // Child rows are ordered by the person ID, so each person's related rows come out
                // grouped together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MySaveDataToDatabaseForList[2].ORDERBY_String = MySaveDataToDatabaseForList[3].ORDERBY_String = MySaveDataToDatabaseForList[4].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // Argument -1 is the action code used for plain reads here; the record read passes
            // UpdateAction instead.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // The error is recorded on ActiveDatabase before the fallback read, so callers
                // find it there even though this method returns only false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // The fallback repeats the read with 1=2 and no ORDER BY to give back an empty
                // table with the right columns, so a grid bound to ListDataTable can still show
                // headers.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try { ListDataTable = WorkingDataTableForList[0]; }
                catch
                { }
                // Returns false even when the fallback did produce an empty table for the caller.
                return false;
            }
            else
            {

                ListDataTable = WorkingDataTableForList[0];

                if (GetRelatedTableInfo)
                {

                    // Only builds ListDataSet; ListDataTable already points at the person list and
                    // is left unchanged.
                    fillAdditionalFields(ref ListDataTable);
                }

                return true;
            }
        }           
        /// <summary>
        /// Adds copies in slot order, so ListDataSet.Tables[0] is the person list and tables 1 to 4
        /// are bank accounts, addresses, phones and legal identifiers. Copies keep these tables
        /// apart from WorkingDataTableForList, which the next refresh refills.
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
        /// Refreshes one row of an existing list table from the given view by ID, using
        /// ActiveDataBase's connections; it does not touch this instance's record or list state.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDataBase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, ID_FieldName, ID_Values, ActiveDataBase.DBCeConnection, ActiveDataBase.DBConnection, ActiveDataBase.oCeTrans, ActiveDataBase.oTrans, ActiveDataBase.CommandTimeout);
        }



        #endregion Lists



        #region GetObject

        /// <summary>
        /// Loads by code: GetnfoByID is false, so ClearPublicVariables keeps Code and clears the
        /// ID, and the queries match on Code.
        /// </summary>
        public bool Get(string pCodeNumber, DataBase pActiveDataBase)
        {
            Code = pCodeNumber;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Gets object by person ID
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Gets object by person ID
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Initiates properties and gets the data from table
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetnfoByID)
        {
            UpdateAction = pUpdateAction;

            //Clears public variables
            ClearPublicVariables(GetnfoByID);

            //Cheks permission to read table
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // Allocated only once per instance so Update and RealDelete can reuse the same plan;
            // SaveDataToDatabasestructClear below resets the slots before each new load.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[10];
                WorkingDataTable = new DataTable[10];
            }

            //Specifies tables and gets values
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            // By ID, each slot filters directly on the key, for example "WHERE
            // OA_DebitorCreditorID = 7"; AddNew uses ID 0 here.
            if (GetnfoByID)
            {

                MySaveDataToDatabase[0].TableName = TableName;
                MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
                // ViewForPermission names the view whose rights apply to the base table;
                // SetViewPermissionForStruct reads it again before saving.
                MySaveDataToDatabase[0].ViewForPermission = ViewName;

                MySaveDataToDatabase[1].TableName = "OA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";

                MySaveDataToDatabase[1].ViewForPermission = "ViewOA_DebitorCreditorBankAccounts";

                MySaveDataToDatabase[2].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[2].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                MySaveDataToDatabase[3].TableName = "OA_DebitorCreditorAddresses";
                MySaveDataToDatabase[3].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";

                MySaveDataToDatabase[3].ViewForPermission = "ViewOA_DebitorCreditorAddresses";

                MySaveDataToDatabase[4].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabase[4].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                MySaveDataToDatabase[5].TableName = "OA_DebitorCreditorPhones";
                MySaveDataToDatabase[5].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[5].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";

                MySaveDataToDatabase[5].ViewForPermission = "ViewOA_DebitorCreditorPhones";

                MySaveDataToDatabase[6].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabase[6].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[6].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;

                MySaveDataToDatabase[7].TableName = "OA_LegalIdentifiers";
                MySaveDataToDatabase[7].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[7].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";

                MySaveDataToDatabase[7].ViewForPermission = "ViewOA_LegalIdentifiers";

                MySaveDataToDatabase[8].TableName = "ViewOA_LegalIdentifiers";
                MySaveDataToDatabase[8].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[8].WHERE_String = "WHERE " + IDFieldName + " = " + _ID + "";
                MySaveDataToDatabase[8].TableIsNotForUpdate = true;
            }
            else
            {

                MySaveDataToDatabase[0].TableName = TableName;
                MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                // Quotes are doubled inside the N'' literal, so the code O'Neil becomes O''Neil.
                MySaveDataToDatabase[0].WHERE_String = "WHERE Code=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Replace("'", "''") + "'";
                MySaveDataToDatabase[0].ViewForPermission = ViewName;

                MySaveDataToDatabase[1].TableName = "OA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                // Child slots match by code through a subquery that also requires IsPerson = 1,
                // while the main slot above filters on Code alone.
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";

                MySaveDataToDatabase[1].ViewForPermission = "ViewOA_DebitorCreditorBankAccounts";

                MySaveDataToDatabase[2].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[2].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                MySaveDataToDatabase[3].TableName = "OA_DebitorCreditorAddresses";
                MySaveDataToDatabase[3].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";

                MySaveDataToDatabase[3].ViewForPermission = "ViewOA_DebitorCreditorAddresses";

                MySaveDataToDatabase[4].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabase[4].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                MySaveDataToDatabase[5].TableName = "OA_DebitorCreditorPhones";
                MySaveDataToDatabase[5].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[5].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";

                MySaveDataToDatabase[5].ViewForPermission = "ViewOA_DebitorCreditorPhones";

                MySaveDataToDatabase[6].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabase[6].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[6].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;

                MySaveDataToDatabase[7].TableName = "OA_LegalIdentifiers";
                MySaveDataToDatabase[7].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[7].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";

                MySaveDataToDatabase[7].ViewForPermission = "ViewOA_LegalIdentifiers";

                MySaveDataToDatabase[8].TableName = "ViewOA_LegalIdentifiers";
                MySaveDataToDatabase[8].ID_FieldName = "OA_LegalIdentifiersID";
                MySaveDataToDatabase[8].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 1 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[8].TableIsNotForUpdate = true;
            }

            // Slot 9 is read-only in every case; it is filled with a query only for AddNew, and
            // otherwise its table name stays empty after the clear.
            MySaveDataToDatabase[9].TableIsNotForUpdate = true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                MySaveDataToDatabase[9].TableName = TableName;
                MySaveDataToDatabase[9].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[9].SQL_SELECT_String = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
                MySaveDataToDatabase[9].TableIsNotForUpdate = true;
            }
            //End - Specifies tables and gets values

            //Gets person data
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // These assignments rebind the public members to the freshly read tables, so a caller
            // holding an older View reference keeps the old table.
            DataTable_ = WorkingDataTable[0];

            PersonBankAccountsDataTable = WorkingDataTable[1];
            PersonBankAccountsView = WorkingDataTable[2];
            PersonAddressesDataTable = WorkingDataTable[3];
            PersonAddressesView = WorkingDataTable[4];
            PersonPhonesDataTable = WorkingDataTable[5];
            PersonPhonesView = WorkingDataTable[6];
            PersonLegalIdentifiersDataTable = WorkingDataTable[7];
            PersonLegalIdentifiersView = WorkingDataTable[8];

            //Adding handler
            PersonBankAccountsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            PersonAddressesView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);

            //WorkingDataTable[9] is database MAX ID value
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
            {
                return false;
            }

            //Sets properties if object is found
            if (DataTable_.Rows.Count >= 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Code = DataTable_.Rows[0]["Code"].ToString().Trim();
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                // A DBNull birthday gives an empty string through ToString, so it is flagged as
                // null and BirthDay gets the current time as a placeholder; SetProperties writes
                // DBNull back while the flag is set.
                if (DataTable_.Rows[0]["BirthDay"].ToString() == "")
                {
                    IsBirthDayNull = true;
                    BirthDay = DateTime.Now;
                }
                else
                {
                    IsBirthDayNull = false;
                    BirthDay = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["BirthDay"], true);
                }
                ClockNumber = DataTable_.Rows[0]["ClockNumber"].ToString().Trim();
                IsForeigner = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsForeigner"].ToString().Trim());
                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DebitorCreditorGroupID"].ToString().Trim());
                _DebitorCreditorGroup = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditorGroup", "OA_DebitorCreditorGroupID=" + OA_DebitorCreditorGroupID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetValue("Description", "OA_SalePriceTypes", "OA_SalePriceTypesID=" + _OA_SalePriceTypesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CityID"].ToString().Trim());
                _CityName = MyDORVOTRO_Tools.GetValue("Name", "OA_City", "OA_CityID=" + OA_CityID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CountryID"].ToString().Trim());
                _CountryName = MyDORVOTRO_Tools.GetValue("Name", "OA_Country", "OA_CountryID=" + OA_CountryID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                Address = DataTable_.Rows[0]["Address"].ToString().Trim();
                Zip = DataTable_.Rows[0]["Zip"].ToString().Trim();
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                // The stored number is cast straight to the enum; CheckProperties checks the range
                // only before saving.
                VATType = (VATTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["VATType"].ToString());
            }

            //If AddNew
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // Proposes the next code from the highest key, not the highest code: with
                // MAX(OA_DebitorCreditorID) = 41 the new Code is "42". If the query returns no
                // row, Code stays "".
                if (WorkingDataTable[9].Rows.Count > 0)
                {
                    Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[9].Rows[0][0].ToString()) + 1).ToString();
                }
            }

            return true;
        }


        /// <summary>
        /// Starts a new record by ID 0, so the child slots read no rows and the View tables begin
        /// empty with their columns.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            Code = "";
            return GetProperties(ActionTypeENUM.ActionType_Addnew, true);
        }

        /// <summary>
        /// Loads an existing record, then clears the ID and switches the action to AddNew so Update
        /// inserts a copy, child rows included. Code is kept, so the duplicate code check in
        /// CheckProperties, which excludes only ID 0, finds the source record; the caller has to
        /// set a new Code before Update.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
	        _ID = pID;

            if (!GetProperties(ActionTypeENUM.ActionType_Update, true))
	        {
		        return false;
	        }

            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        

        /// <summary>
        /// Clears public variables
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID == true)
            {
                Code = "";
            }
            else
            {
                _ID = 0;
            }
            Name = "";
            BirthDay = DateTime.Now;
            ClockNumber = "";
            IsForeigner = false;
            OA_DebitorCreditorGroupID = 0;
            _DebitorCreditorGroup = "";
            _OA_SalePriceTypesID = 0;
            _SalePriceType = "";
            OA_CityID = 0;
            OA_CountryID = 0;
            _CityName = "";
            _CountryName = "";
            Address = "";
            Zip = "";
            Comment = "";
            VATType = VATTypeENUM.Standard;
        }


        /// <summary>
        /// Fill column values with current property values
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_.Rows[0]["Code"] = Code;
            DataTable_.Rows[0]["Name"] = Name;
            if (IsBirthDayNull)
            {
                DataTable_.Rows[0]["BirthDay"] = System.DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["BirthDay"] = BirthDay;
            }
            DataTable_.Rows[0]["ClockNumber"] = ClockNumber;
            DataTable_.Rows[0]["IsForeigner"] = IsForeigner;
            // Every row saved through this class is marked as a person; the code-based queries and
            // the duplicate check filter on this flag.
            DataTable_.Rows[0]["IsPerson"] = 1;
            if (OA_DebitorCreditorGroupID > 0)
            {
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = OA_DebitorCreditorGroupID;
            }
            else
            {
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = System.DBNull.Value;
            }
            if (_OA_SalePriceTypesID > 0)
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
            }
            else
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = System.DBNull.Value;
            }
            if (OA_CityID > 0)
            {
                DataTable_.Rows[0]["OA_CityID"] = OA_CityID;
            }
            else
            {
                DataTable_.Rows[0]["OA_CityID"] = System.DBNull.Value;
            }
            if (OA_CountryID > 0)
            {
                DataTable_.Rows[0]["OA_CountryID"] = OA_CountryID;
            }
            else
            {
                DataTable_.Rows[0]["OA_CountryID"] = System.DBNull.Value;
            }
            DataTable_.Rows[0]["Address"] = Address;
            DataTable_.Rows[0]["Zip"] = Zip;
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["VATType"] = VATType;
            return true;
        }

        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Person code number. New lines are removed.
        /// </summary> 
        public string Code
        {
            get { return _Code; }
            // Removes every newline sequence of the platform, so with "\r\n" as the newline
            // "A1\r\nB" becomes "A1B". A null value throws, because Replace is called on it.
            set { _Code = value.Replace(System.Environment.NewLine, ""); }
        }
        

        /// <summary>
        /// Order matters: SetProperties fills the row that IsActionEnable inspects; CheckProperties
        /// runs before any change; the Fill_ calls sync the Views into the base tables before the
        /// transaction; the save covers the main row and all four child tables. Returns false on
        /// any failed step, with details in ActiveDatabase's error list.
        /// </summary>
        public bool Update()
        {
            //Check and set object before saving
            if (!SetProperties())
            {
                return false;
            }
            //Checking action permission
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            //Checks current propperties
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            //Filling table with data
            Fill_PersonBankAccountsDataTable("OA_DebitorCreditorBankAccountsID");
            Fill_PersonAddressesDataTable("OA_DebitorCreditorAddressesID");
            Fill_PersonPhonesDataTable("OA_DebitorCreditorPhonesID");
            Fill_PersonLegalIdentifiersDataTable("OA_LegalIdentifiersID");

            //Begin transaction if needed
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Applies this user's view permissions to every slot for the current action just
            // before saving.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            //Save to database
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }

            //Commit transaction if needed
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            //Gets record ID from database if AddNew
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());



            //Reloading the table

            GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForReLoadTable = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            DataTable[] DataTableForReLoadTable = new DataTable[4];


            MySaveDataToDatabaseForReLoadTable[0].TableName = MySaveDataToDatabase[1].TableName;
            MySaveDataToDatabaseForReLoadTable[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            MySaveDataToDatabaseForReLoadTable[0].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MySaveDataToDatabaseForReLoadTable[1].TableName = MySaveDataToDatabase[3].TableName;
            MySaveDataToDatabaseForReLoadTable[1].ID_FieldName = MySaveDataToDatabase[3].ID_FieldName;
            MySaveDataToDatabaseForReLoadTable[1].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MySaveDataToDatabaseForReLoadTable[2].TableName = MySaveDataToDatabase[5].TableName;
            MySaveDataToDatabaseForReLoadTable[2].ID_FieldName = MySaveDataToDatabase[5].ID_FieldName;
            MySaveDataToDatabaseForReLoadTable[2].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            MySaveDataToDatabaseForReLoadTable[3].TableName = MySaveDataToDatabase[7].TableName;
            MySaveDataToDatabaseForReLoadTable[3].ID_FieldName = MySaveDataToDatabase[7].ID_FieldName;
            MySaveDataToDatabaseForReLoadTable[3].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;

            // This read runs after the commit, so a false result here does not undo the saved
            // record.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseForReLoadTable, DataTableForReLoadTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Pairs each View row with its reloaded base row through SequenceNumber, which the
            // Fill_ methods set identically on both sides.
            CopyTables(DataTableForReLoadTable[0], PersonBankAccountsView, "OA_DebitorCreditorBankAccountsID");
            CopyTables(DataTableForReLoadTable[1], PersonAddressesView, "OA_DebitorCreditorAddressesID");
            CopyTables(DataTableForReLoadTable[2], PersonPhonesView, "OA_DebitorCreditorPhonesID");
            CopyTables(DataTableForReLoadTable[3], PersonLegalIdentifiersView, "OA_LegalIdentifiersID");

            return true;
        }
        /// <summary>
        /// For each destination row, finds the source row with the same SequenceNumber and copies
        /// its key; rows with no match keep their ID. For example, a View row with SequenceNumber 2
        /// and ID 0 gets ID 88 when the reloaded row 2 has ID 88. AcceptChanges then marks every
        /// destination row unchanged, which also clears the SequenceNumber edits made by the Fill_
        /// methods.
        /// </summary>
        private void CopyTables(DataTable SourceTable, DataTable DestTable, string IDFieldName)
        {
            for (int i = 0; i < DestTable.Rows.Count; i++)
            {
                int FoundIndex = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString(),0);

                if (FoundIndex != -1)
                {
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[FoundIndex][IDFieldName];
                }
            }

            DestTable.AcceptChanges();

        }

        /// <summary>
        /// Deletes by code: loads with the Delete action so the plan and the tables match the
        /// stored rows, then deletes through RealDelete.
        /// </summary>
        public bool Delete(string pCodeNumber, DataBase pActiveDataBase)
        {
            Code = pCodeNumber;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
            {
                return false;
            }

            return RealDelete();
        }

        /// <summary>
        /// Deletes by key, the same way as the code overload.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            return RealDelete();
        }


        /// <summary>
        /// Deletes after action check
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            //Checking action permission
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            //Begin transaction if needed
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            //Delete from database
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "LegalName", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            //Commit transaction if needed
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Record label for error messages, for example "OA_DebitorCreditorID=7 [P001]" followed by
        /// a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Code + "]\n";
        }

        /// <summary>
        /// Checks record propperties
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            //Check copy version restrictions
            if ((ActiveDatabase.EvaluationCopy == true) && (UpdateAction != ActionTypeENUM.ActionType_Delete))
            {
                // Counts all OA_DebitorCreditor rows, persons and others. With 30 rows an AddNew
                // is refused while an Update is still allowed; with 31 rows both are refused.
                string RecordCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_DebitorCreditor", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((((UpdateAction == ActionTypeENUM.ActionType_Addnew) && (MyDORVOTRO_Tools.GetIntValue(RecordCount) >= 30)))
                    || (((UpdateAction == ActionTypeENUM.ActionType_Update) && (MyDORVOTRO_Tools.GetIntValue(RecordCount) > 30))))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of Debitor/Creditor allowed.</T> (30)", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                //Checks code
                if (Code.Trim() == "")
                {
                    ActiveDatabase.ErrorAdd(51137, "", "<T>Name</T>[" + this.Name + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
                // Spaces are removed from the code for this lookup only, so "P 01" is checked as
                // "P01" while Code itself keeps its spaces. Excluding the record's own ID lets an
                // update keep its code; for a new record the ID is 0.
                string CodeExisted = MyDORVOTRO_Tools.GetValue("SELECT [OA_DebitorCreditorID] FROM [OA_DebitorCreditor] WHERE [IsPerson]=1 AND [Code]=N'" + Code.Replace(" ", "").Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (CodeExisted != "")
                {
                    // The message includes the conflicting record's name and ID, which one more
                    // lookup fetches.
                    ActiveDatabase.ErrorAdd(51128, "", "<T>Code</T> [" + Code.Replace(" ", "") + "]\n<T>Name</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Name] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + CodeExisted
                        , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]\nOA_DebitorCreditorID [" + CodeExisted + "]"
                        , "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }

                //Check ClockNumber
                if (ClockNumber.Trim() != "")
                {
                    var ClockNumberExisted = MyDORVOTRO_Tools.GetValue("SELECT [OA_DebitorCreditorID] FROM [OA_DebitorCreditor] WHERE [ClockNumber]=N'" + ClockNumber.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (ClockNumberExisted != "")
                    {
                        ActiveDatabase.ErrorAdd(51240, "", "<T>Clock number</T> [" + this.ClockNumber + "]\n<T>Code</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Code] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]" + "=" + ClockNumberExisted, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]  <T>Name</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Name] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]" + "=" + ClockNumberExisted, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]\nOA_DebitorCreditorID [" + ClockNumberExisted + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }

                //Check VatType
                if ((this.VATType < VATTypeENUM.Undefined) || (this.VATType > VATTypeENUM.Untaxed))
                {
                    ActiveDatabase.ErrorAdd(51218, "", "VATType=" + (int)this.VATType + ". " + "<T>Valid values</T>: <T>Undefined</T> = -1, <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Debitor/Creditor group name
        /// </summary>
        public string DebitorCreditorGroup
        {
            get { return _DebitorCreditorGroup; }
            // Resolves a group name to OA_DebitorCreditorGroupID by an exact, trimmed name match.
            // The ID is cleared first, so an empty or unknown name leaves no group; an unknown one
            // also logs error 51220. The getter keeps returning the name loaded by GetProperties,
            // because only the ID changes here.
            set
            {
                OA_DebitorCreditorGroupID = 0;

                if (value.Trim() == "")
                {
                    return;
                }

                string Result = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorGroupID", "OA_DebitorCreditorGroup", "Name = N'" + value.Trim().Replace("'", "''") + "'"
                    , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                if (Result == "")
                {
                    ActiveDatabase.ErrorAdd(51220, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetOA_DebitorCreditorGroupID", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(Result);
            }
        }


        /// <summary>
        /// Sale price type description. Gets or sets <see cref="SalePriceType"/> of object.
        /// </summary>
        public string SalePriceType
        {
            get { return _SalePriceType; }
            // Resolves a description to its ID; the ID is cleared first. An empty value, or a
            // database where LicenseManagerialAccounting is 0, leaves it at 0, and the licence
            // case also logs 51214. The stored name is set only when the lookup finds a row, so
            // the name and the ID stay in step.
            set
            {
                _OA_SalePriceTypesID = 0;
                if (value.Trim() == "")
                {
                    return;
                }

                if (ActiveDatabase.LicenseManagerialAccounting == 0)
                {
                    ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                    return;
                }

                _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes", "[Description]=N'" + value.Replace("'", "''") + "' ", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));

                if (_OA_SalePriceTypesID != 0)
                {
                    _SalePriceType = value.Trim();
                }
                else
                {
                    _SalePriceType = "";
                }
            }
        }

        /// <summary>
        ///SalePriceTypes ID
        /// </summary>
        public int OA_SalePriceTypesID
        {
            get { return (_OA_SalePriceTypesID); }
            // Reverse of SalePriceType: looks up the description for an ID and keeps the ID only
            // when a description is found; otherwise both stay cleared. Zero clears both without a
            // lookup.
            set
            {
                _SalePriceType = "";
                _OA_SalePriceTypesID = 0;

                if (value == 0)
                {
                    return;
                }

                if (ActiveDatabase.LicenseManagerialAccounting == 0)
                {
                    ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                    return;
                }

                _SalePriceType = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("[Description]", "OA_SalePriceTypes", "[OA_SalePriceTypesID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));

                if (_SalePriceType != "")
                {
                    _OA_SalePriceTypesID = value;
                }
            }
        }

        /// <summary>
        /// City name
        /// </summary>
        public string CityName
        {
            get { return _CityName; }
            // Resolves a city name to OA_CityID, which is cleared first. An unknown name logs
            // 51147 and leaves 0. The name field is not changed here.
            set
            {
                OA_CityID = 0;

                if (value.Trim() == "")
                {
                    return;
                }

                string Result = MyDORVOTRO_Tools.GetValue("OA_CityID", "OA_City", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                if (Result == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetEntryOA_StockUnitsID", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(Result);
            }
        }

        /// <summary>
        /// Sets or gets country name of the object.
        /// </summary>
        public string CountryName
        {
            get { return _CountryName; }
            // Resolves a country name to OA_CountryID the same way, logging 51212 when no row
            // matches.
            set
            {
                OA_CountryID = 0;

                if (value.Trim() == "")
                {
                    return;
                }

                string Result = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                if (Result == "")
                {
                    ActiveDatabase.ErrorAdd(51212, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CountryName", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(Result);
            }
        }

        #endregion GetObject



        #region Person Bank Accounts

        /// <summary>
        /// Returns one row DataTable of One requested record or DataTable of all available records
        /// </summary>
        /// <param name="OA_PersonBankAccountsID">ID of the record to return. 0 - All records from DataTable</param>
        /// <returns>DataTable with requested records</returns>
        public DataTable GetDataTablePersonBankAccounts(int OA_PersonBankAccountsID = 0)
        {
            DataTable DT = new DataTable();
            if (OA_PersonBankAccountsID == 0)
            {
                DT = PersonBankAccountsView;
            }
            else if (OA_PersonBankAccountsID > 0)
            {
                try
                {
                    return PersonBankAccountsView.Select("[OA_DebitorCreditorBankAccountsID]='" + OA_PersonBankAccountsID.ToString() + "'").CopyToDataTable();
                }
                catch { }
            }
            return DT;
        }


        /// <summary>
        /// Fills DataTable used to change Person bank account data related to object
        /// </summary>
        public void Fill_PersonBankAccountsDataTable(string RelTableIdFieldName)
        {
            DataRow NewRow;
            for (int i = 0; i < PersonBankAccountsDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(PersonBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {

                    PersonBankAccountsDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(PersonBankAccountsView, RelTableIdFieldName, PersonBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    PersonBankAccountsDataTable.Rows[i].Delete();
                }
            }

            bool NewRowIsAdded = false;
            for (int i = 0; i < PersonBankAccountsView.Rows.Count; i++)
            {
                NewRowIsAdded = false;
                int k = -1;
                // Only positive keys are looked up; a View row with ID 0 or an empty key is always
                // new.
                if (MyDORVOTRO_Tools.GetIntValue(PersonBankAccountsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    k = MyDORVOTRO_Tools.FindInDataTable(PersonBankAccountsDataTable, RelTableIdFieldName, PersonBankAccountsView.Rows[i][RelTableIdFieldName].ToString(), 0);
                }
                if (k == -1)
                {
                    NewRowIsAdded = true;
                }
                if (NewRowIsAdded)
                {
                    NewRow = PersonBankAccountsDataTable.NewRow();
                }
                else
                {
                    NewRow = PersonBankAccountsDataTable.Rows[k];
                }

                NewRow["Account"] = PersonBankAccountsView.Rows[i]["Account"];
                NewRow["OA_BanksID"] = PersonBankAccountsView.Rows[i]["OA_BanksID"];
                NewRow["Comment"] = PersonBankAccountsView.Rows[i]["Comment"];

                // Both sides get the same 1-based position, which CopyTables uses after saving to
                // carry new keys back into the View.
                PersonBankAccountsView.Rows[i]["SequenceNumber"] = i + 1;
                NewRow["SequenceNumber"] = (i + 1);

                if (NewRowIsAdded == true)
                {
                    PersonBankAccountsDataTable.Rows.Add(NewRow);
                }
            }
        }




        #endregion Person Bank Accounts


        #region Person Addresses

        /// <summary>
        /// Returns one row DataTable of One requested record or DataTable of all available records
        /// </summary>
        /// <param name="OA_PersonAddressesID">ID of the record to return. 0 - All records from DataTable</param>
        /// <returns>DataTable with requested records</returns>
        public DataTable GetDataTablePersonAddresses(int OA_PersonAddressesID = 0)
        {
            DataTable DT = new DataTable();
            if (OA_PersonAddressesID == 0)
            {
                DT = PersonAddressesView;
            }
            else if (OA_PersonAddressesID > 0)
            {
                try
                {
                    return PersonAddressesView.Select("[OA_DebitorCreditorAddressesID]='" + OA_PersonAddressesID.ToString() + "'").CopyToDataTable();
                }
                catch { }
            }
            return DT;
        }

        /// <summary>
        /// Fills DataTable used to change Person Address data related to object
        /// </summary>
        public void Fill_PersonAddressesDataTable(string RelTableIdFieldName)
        {
            DataRow NewRow;
            for (int i = 0; i < PersonAddressesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {

                    PersonAddressesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(PersonAddressesView, RelTableIdFieldName, PersonAddressesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    PersonAddressesDataTable.Rows[i].Delete();
                }
            }

            bool NewRowIsAdded = false;
            for (int i = 0; i < PersonAddressesView.Rows.Count; i++)
            {
                NewRowIsAdded = false;
                int k = -1;
                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    k = MyDORVOTRO_Tools.FindInDataTable(PersonAddressesDataTable, RelTableIdFieldName, PersonAddressesView.Rows[i][RelTableIdFieldName].ToString(), 0);
                }
                if (k == -1)
                {
                    NewRowIsAdded = true;
                }
                if (NewRowIsAdded)
                {
                    NewRow = PersonAddressesDataTable.NewRow();
                }
                else
                {
                    NewRow = PersonAddressesDataTable.Rows[k];
                }
                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesView.Rows[i]["OA_CityID"].ToString()) > 0)
                {
                    NewRow["OA_CityID"] = PersonAddressesView.Rows[i]["OA_CityID"];
                }
                else
                {
                    NewRow["OA_CityID"] = System.DBNull.Value;
                }
                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesView.Rows[i]["OA_CountryID"].ToString()) > 0)
                {
                    NewRow["OA_CountryID"] = PersonAddressesView.Rows[i]["OA_CountryID"];
                }
                else
                {
                    NewRow["OA_CountryID"] = System.DBNull.Value;
                }

                NewRow["Address"] = PersonAddressesView.Rows[i]["Address"];
                NewRow["Comment"] = PersonAddressesView.Rows[i]["Comment"];
                NewRow["Zip"] = PersonAddressesView.Rows[i]["Zip"];

                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesView.Rows[i]["OA_CityID"].ToString()) > 0)
                {
                    NewRow["OA_CityID"] = PersonAddressesView.Rows[i]["OA_CityID"];
                }
                else
                {
                    NewRow["OA_CityID"] = System.DBNull.Value;
                }
                if (MyDORVOTRO_Tools.GetIntValue(PersonAddressesView.Rows[i]["OA_CountryID"].ToString()) > 0)
                {
                    NewRow["OA_CountryID"] = PersonAddressesView.Rows[i]["OA_CountryID"];
                }
                else
                {
                    NewRow["OA_CountryID"] = System.DBNull.Value;
                }
                NewRow["Zip"] = PersonAddressesView.Rows[i]["Zip"];

                PersonAddressesView.Rows[i]["SequenceNumber"] = i + 1;
                NewRow["SequenceNumber"] = (i + 1);

                if (NewRowIsAdded == true)
                {
                    PersonAddressesDataTable.Rows.Add(NewRow);
                }
            }
        }




        #endregion Person Addresses



        #region Person Phones

        /// <summary>
        /// Returns one row DataTable of One requested record or DataTable of all available records
        /// </summary>
        /// <param name="OA_PersonPhonesID">ID of the record to return. 0 - All records from DataTable</param>
        /// <returns>DataTable with requested records</returns>
        public DataTable GetDataTablePersonPhones(int OA_PersonPhonesID = 0)
        {
            DataTable DT = new DataTable();
            if (OA_PersonPhonesID == 0)
            {
                DT = PersonPhonesView;
            }
            else if (OA_PersonPhonesID > 0)
            {
                try
                {
                    return PersonPhonesView.Select("[OA_DebitorCreditorPhonesID]='" + OA_PersonPhonesID.ToString() + "'").CopyToDataTable();
                }
                catch { }
            }
            return DT;
        }

        /// <summary>
        /// Fills DataTable used to change Person Phone data related to object
        /// </summary>
        public void Fill_PersonPhonesDataTable(string RelTableIdFieldName)
        {
            DataRow NewRow;
            for (int i = 0; i < PersonPhonesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(PersonPhonesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {

                    PersonPhonesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(PersonPhonesView, RelTableIdFieldName, PersonPhonesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    PersonPhonesDataTable.Rows[i].Delete();
                }
            }

            bool NewRowIsAdded = false;
            for (int i = 0; i < PersonPhonesView.Rows.Count; i++)
            {
                NewRowIsAdded = false;
                int k = -1;
                if (MyDORVOTRO_Tools.GetIntValue(PersonPhonesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    k = MyDORVOTRO_Tools.FindInDataTable(PersonPhonesDataTable, RelTableIdFieldName, PersonPhonesView.Rows[i][RelTableIdFieldName].ToString(), 0);
                }
                if (k == -1)
                {
                    NewRowIsAdded = true;
                }
                if (NewRowIsAdded)
                {
                    NewRow = PersonPhonesDataTable.NewRow();
                }
                else
                {
                    NewRow = PersonPhonesDataTable.Rows[k];
                }

                NewRow["Phone"] = PersonPhonesView.Rows[i]["Phone"];
                NewRow["Comment"] = PersonPhonesView.Rows[i]["Comment"];

                PersonPhonesView.Rows[i]["SequenceNumber"] = i + 1;
                NewRow["SequenceNumber"] = (i + 1);

                if (NewRowIsAdded == true)
                {
                    PersonPhonesDataTable.Rows.Add(NewRow);
                }
            }
        }
        #endregion Person Phones

        #region Person LegalIdentifiers

        /// <summary>
        /// Returns one row DataTable of One requested record or DataTable of all available records
        /// </summary>
        /// <param name="OA_PersonLegalIdentifiersID">ID of the record to return. 0 - All records from DataTable</param>
        /// <returns>DataTable with requested records</returns>
        public DataTable GetDataTablePersonLegalIdentifiers(int OA_PersonLegalIdentifiersID = 0)
        {
            DataTable DT = new DataTable();
            if (OA_PersonLegalIdentifiersID == 0)
            {
                DT = PersonLegalIdentifiersView;
            }
            else if (OA_PersonLegalIdentifiersID > 0)
            {
                try
                {
                    return PersonLegalIdentifiersView.Select("[OA_LegalIdentifiersID]='" + OA_PersonLegalIdentifiersID.ToString() + "'").CopyToDataTable();
                }
                catch { }
            }
            return DT;
        }

        /// <summary>
        /// Fills DataTable used to change Person Legal Identifier data related to object
        /// </summary>
        public void Fill_PersonLegalIdentifiersDataTable(string RelTableIdFieldName)
        {
            DataRow NewRow;
            for (int i = 0; i < PersonLegalIdentifiersDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(PersonLegalIdentifiersDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {

                    PersonLegalIdentifiersDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(PersonLegalIdentifiersView, RelTableIdFieldName, PersonLegalIdentifiersDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    PersonLegalIdentifiersDataTable.Rows[i].Delete();
                }
            }

            bool NewRowIsAdded = false;
            for (int i = 0; i < PersonLegalIdentifiersView.Rows.Count; i++)
            {
                NewRowIsAdded = false;
                int k = -1;
                if (MyDORVOTRO_Tools.GetIntValue(PersonLegalIdentifiersView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    k = MyDORVOTRO_Tools.FindInDataTable(PersonLegalIdentifiersDataTable, RelTableIdFieldName, PersonLegalIdentifiersView.Rows[i][RelTableIdFieldName].ToString(), 0);
                }
                if (k == -1)
                {
                    NewRowIsAdded = true;
                }
                if (NewRowIsAdded)
                {
                    NewRow = PersonLegalIdentifiersDataTable.NewRow();
                }
                else
                {
                    NewRow = PersonLegalIdentifiersDataTable.Rows[k];
                }

                NewRow["Number"] = PersonLegalIdentifiersView.Rows[i]["Number"];
                NewRow["Date"] = PersonLegalIdentifiersView.Rows[i]["Date"];
                // The View column "Issued by" has a space; the base column is IssuedBy.
                NewRow["IssuedBy"] = PersonLegalIdentifiersView.Rows[i]["Issued by"];
                NewRow["Comment"] = PersonLegalIdentifiersView.Rows[i]["Comment"];

                PersonLegalIdentifiersView.Rows[i]["SequenceNumber"] = i + 1;
                NewRow["SequenceNumber"] = (i + 1);

                if (NewRowIsAdded == true)
                {
                    PersonLegalIdentifiersDataTable.Rows.Add(NewRow);
                }
            }
        }
        #endregion Person LegalIdentifiers

        /// <summary>
        /// Re-entrancy flag: the Set methods below write other columns of the same row, which
        /// raises ColumnChanging again. While the flag is set, those nested events return at once,
        /// so a lookup does not start another lookup.
        /// </summary>
        bool SecondSetValue = false;
        /// <summary>
        /// Runs before a View column takes its new value and fills the related columns of the row.
        /// Bank columns exist only on the bank account View, city and country columns only on the
        /// address View, so each View triggers only its own cases. The flag is cleared at the end
        /// of the outer call only, since nested calls return before reaching it.
        /// </summary>
        private void OnColumnChanging(object sender, System.Data.DataColumnChangeEventArgs args)
        {
            if (SecondSetValue == true) return;
            switch (args.Column.ColumnName)
            {
                case "OA_BanksID":
                    SetOA_BanksID(args.ProposedValue.ToString(), args.Row);
                    break;
                case "Bank code":
                    if (!SetOA_BanksCode(args.ProposedValue.ToString(), args.Row))
                    {
                        // When the bank code is unknown, the proposed value is replaced by the
                        // current one, so the cell keeps its old code.
                        args.ProposedValue = args.Row[args.Column.ColumnName];
                    }
                    break;
                case "City":
                    SetOA_City(args.ProposedValue.ToString(), args.Row);
                    break;
                case "Country":
                    SetOA_Country(args.ProposedValue.ToString(), args.Row);
                    break;

                case "OA_CityID":
                    SetOA_CityID(args.ProposedValue.ToString(), args.Row);
                    break;
                case "OA_CountryID":
                    SetOA_CountryID(args.ProposedValue.ToString(), args.Row);
                    break;
            }
            SecondSetValue = false;
        }


        /// <summary>
        /// Temporary lookup object, created for each change and set back to null after use.
        /// </summary>
        Country MyCountry;
        /// <summary>
        /// Fills the Country name from a country ID; zero or an ID that is not found clears the
        /// name.
        /// </summary>
        private void SetOA_CountryID(string NewValue, System.Data.DataRow CurrentRow)
        {
            SecondSetValue = true;
            int _OA_CountryID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (_OA_CountryID != 0)
            {
                MyCountry = new Country();
                if (MyCountry.GetByID(_OA_CountryID, ActiveDatabase))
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

        City MyCity;
        /// <summary>
        /// Fills City from a city ID and sets the country ID and name from the city's country name.
        /// The OA_CountryID write happens while the flag is set, so SetOA_CountryID does not run
        /// again for it. An unknown or zero ID clears City and Country and sets OA_CountryID to 0.
        /// </summary>
        private void SetOA_CityID(string NewValue, System.Data.DataRow CurrentRow)
        {
            SecondSetValue = true;
            int _OA_CityID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (_OA_CityID != 0)
            {
                MyCity = new City();
                if (MyCity.GetByID(_OA_CityID, ActiveDatabase))
                {
                    CurrentRow["City"] = MyCity.Name;
                    // The country ID is found by matching the city's country name in OA_Country;
                    // if no row matches, the lookup result is written as it comes back.
                    CurrentRow["OA_CountryID"] = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + MyCity.CountryName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    CurrentRow["Country"] = MyCity.CountryName;
                }
                else
                {
                    CurrentRow["City"] = "";
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] = "";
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
        /// Looks up the entered city text with City.Get and fills the city ID and name plus the
        /// country ID and name. Empty or unknown text resets all four to 0 or "".
        /// </summary>
        private void SetOA_City(string NewValue, System.Data.DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue.Trim() != "")
            {
                MyCity = new City();
                if (MyCity.Get(NewValue, ActiveDatabase))
                {
                    CurrentRow["OA_CityID"] = MyCity.ID;
                    CurrentRow["City"] = MyCity.Name;
                    // Unlike SetOA_CityID, this path turns the lookup into an integer, so a
                    // missing country gives 0.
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
        /// Looks up the entered country text with Country.Get and sets the ID and name; empty or
        /// unknown text resets both.
        /// </summary>
        private void SetOA_Country(string NewValue, System.Data.DataRow CurrentRow)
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
                    CurrentRow["Country"] = "";
                }
                MyCountry = null;
            }
            else
            {
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }



        private Banks MyBanks;
        /// <summary>
        /// Fills the bank code and name from a bank ID; zero or an unknown ID clears both.
        /// </summary>
        private void SetOA_BanksID(string NewValue, System.Data.DataRow CurrentRow)
        {
            SecondSetValue = true;
            int _OA_BanksID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (_OA_BanksID != 0)
            {
                MyBanks = new Banks();
                if (MyBanks.GetByID(_OA_BanksID, ActiveDatabase))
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
        /// Looks up the entered bank code with Banks.Get and sets the bank ID and name. Unknown
        /// text sets the ID to DBNull, clears the name, logs 51201 and returns false, and the
        /// handler then restores the old code. Empty text clears the bank and returns true.
        /// </summary>
        private bool SetOA_BanksCode(string NewValue, System.Data.DataRow CurrentRow)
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
                    CurrentRow["OA_BanksID"] = System.DBNull.Value;
                    CurrentRow["Bank name"] = "";
                    ActiveDatabase.ErrorAdd(51201, "", "<T>Bank name</T> " + NewValue, "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetAccountInfo", "DORVOTRO_Accounting", 0);
                    return false;
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["OA_BanksID"] = System.DBNull.Value;
                CurrentRow["Bank name"] = "";
            }
            return true;
        }


    }
}

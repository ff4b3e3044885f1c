/*
 * Loads, edits, saves and deletes one debitor/creditor organization record, together with its bank
 * accounts, addresses and phones, and also lists such records for browsing. Get, GetByID, AddNew,
 * Duplicate and Delete all go through GetProperties. It fills an eight-slot array of read
 * descriptors, reads them with one DORVOTRO_Tools call, and exposes the header row as public
 * fields and the child rows as public DataTables. Callers edit the fields and the view tables.
 * Update then writes the fields back, syncs the view tables into the updatable child tables, saves
 * everything in one transaction and copies the database-assigned child IDs back into the views.
 * ActiveDatabase is set by the loading and list entry points and is used by the property setters,
 * Update and the column-change handlers. The list methods use their own descriptor arrays, so
 * listing leaves the loaded record untouched.
 */
using OA_BusinessObject;
using GalmeBex;
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using System.Xml.Serialization;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. One instance holds the state of a single loaded record in DataTable_ and its
    /// child tables.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Organization
    {
        /// <summary>
        /// Helper that runs every read, lookup, save and transaction step here. Its ErrorNumber,
        /// ErrorDescription and ErrorCommand are read right after a failed call to build the logged
        /// error entry.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by each loading, deleting and list entry point. The property setters, Update and the
        /// column-change handlers dereference it, so one of those calls must come first.
        /// </summary>
        private DataBase ActiveDatabase;

        /// <summary>
        /// Mode of the pending save: Update after Get, Addnew after AddNew or Duplicate, and Delete
        /// in the delete path. Update and CheckProperties branch on it, and it is handed to the
        /// helper as an integer.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        public VATTypeENUM VATType;

        /// <summary>
        /// Header row of the loaded record, taken from slot 0 of WorkingDataTable. GetProperties
        /// reads the fields from row 0, and SetProperties writes them back there before a save.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();
        private int _ID;
        /// <summary>
        /// These names are spliced straight into SQL text: ViewName for lists and permission
        /// checks, TableName for the editable header, and IDFieldName as the key and as the link
        /// column of each child table.
        /// </summary>
        public string ViewName = "ViewOA_Organizations";
        public string TableName = "OA_DebitorCreditor";
        public string IDFieldName = "OA_DebitorCreditorID";

        public string Code;
        private string _Name;

        /// <summary>
        /// The setter strips Environment.NewLine sequences so the name stays on one line; on
        /// Windows "Alpha\r\nBeta" becomes "AlphaBeta". A null value throws, because Replace is
        /// called on it.
        /// </summary>
        public string Name 
        {
            get { return _Name; }
            set { _Name = value.Replace(Environment.NewLine, "");}
        }
        private string _DebitorCreditorGroup;
        private string _SalePriceType;
        private string _CityName;
        private string _CountryName;
        /// <summary>
        /// Backing field of OA_SalePriceTypesID. GetProperties writes it directly, which skips the
        /// license check done by the property setter.
        /// </summary>
        private int _OA_SalePriceTypesID;
        public int OA_DebitorCreditorGroupID;
        public int OA_CityID;
        public int OA_CountryID;
        public string Address;
        public bool IsForeigner;
        public string Zip;
        public string SWIFT_Code;
        public string FirstPerson;
        public string SecondPerson;
        public string TreasuryCode;
        public string Comment;

        /// <summary>
        /// Filled only when ListFillData is asked for related tables. It holds copies of the main
        /// list and the bank account, address and phone views, in that order.
        /// </summary>
        public DataSet ListDataSet;
        /// <summary>
        /// Separate descriptor and table arrays for list reads, so listing does not overwrite the
        /// single-record state held in MySaveDataToDatabase and WorkingDataTable.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to the list reads; whatever adapter the helper leaves here is handed
        /// back to it on the next ListRefresh.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Each child kind has two tables. The View table comes from a read-only view; callers edit
        /// it and it carries display columns such as bank, city and country names. The DataTable
        /// comes from the base table; the Fill_ methods sync it from the view, and it is the one
        /// actually saved.
        /// </summary>
        public DataTable OrganizationBankAccountsView = new DataTable();		
        public DataTable OrganizationBankAccountsDataTable = new DataTable();
        public DataTable OrganizationAddressesView = new DataTable();		
        public DataTable OrganizationAddressesDataTable = new DataTable();
        public DataTable OrganizationPhonesView = new DataTable();		
        public DataTable OrganizationPhonesDataTable = new DataTable();

        /// <summary>
        /// Eight descriptors and their result tables for the single record. They are allocated on
        /// the first GetProperties and reused, so entries keep values from earlier calls. Slot 0 is
        /// the header; 1, 3 and 5 are the editable bank accounts, addresses and phones; 2, 4 and 6
        /// are their views; 7 is the MAX(ID) read for a new code.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Re-entry guard for the ColumnChanging handlers. The Set helpers raise it before writing
        /// sibling columns of the same row, so the nested ColumnChanging events caused by those
        /// writes return at once instead of starting another lookup.
        /// </summary>
        private bool SecondSetValue = false;
        private Banks MyBanks;
        private City MyCity;
        private Country MyCountry;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed unchanged to the matching commit or rollback
        /// call.
        /// </summary>
        private bool IsExternalDBTransaction = false;

        /// <summary>
        /// Fills a fresh table with the main list only, without related tables, and returns it. If
        /// the read fails, it still returns whatever ListFillData stored, after the error has been
        /// logged.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);
            return ListDataTable;
        }

        /// <summary>
        /// Sizes the list descriptor array (four slots with related tables, otherwise one) and sets
        /// the main slot from the view, then delegates to ListRefresh. SELECT_TOP_RecordsCount
        /// limits the main read. The WHERE string set here is replaced in ListRefresh, which is
        /// where the permission filter is applied.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTableForList = new DataTable[4];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;

            // The child views are marked not-for-update. Their WHERE and ORDER BY strings are
            // filled in ListRefresh, because they depend on the permission-filtered WHERE of the
            // main list.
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
            }
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Re-runs the list prepared by ListFillData with a new filter or sort, using the
        /// ActiveDatabase and descriptor array set there. GetRelatedTableInfo must be true only if
        /// ListFillData was called with true, since slots 1 to 3 exist only then.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read permission the condition 1=2 matches nothing, so no rows come back.
            // Otherwise GetViewPermission builds the WHERE from the caller's filter.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            
            if (GetRelatedTableInfo)
            {
                // On the compact edition, the view's stored declaration is read from OA_Views and
                // used as a derived table named after the view; otherwise the view is queried by
                // name. Either way, each child view is limited to parents present in the filtered
                // main list, e.g. WHERE OA_DebitorCreditorID IN (SELECT OA_DebitorCreditorID FROM
                // ViewOA_Organizations plus the glued main WHERE).
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string lWHERE_String = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM ( " + lWHERE_String + " ) AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = MySaveDataToDatabaseForList[3].WHERE_String = MySaveDataToDatabaseForList[1].WHERE_String;
                }
                // All three child views are sorted by the parent ID, so the rows of one
                // organization come together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MySaveDataToDatabaseForList[2].ORDERBY_String = MySaveDataToDatabaseForList[3].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // On failure the error is logged and the main slot is re-read with 1=2 and no
                // ORDER BY, so ListDataTable can still receive a rowless table; the method then
                // returns false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try { ListDataTable = WorkingDataTableForList[0]; }
                catch { };
                return false;
            }
            // The caller's reference is replaced with the helper's table rather than filled in
            // place.
            ListDataTable = WorkingDataTableForList[0];
            if (GetRelatedTableInfo)
            {
                fillAdditionalFields(ref ListDataTable);
            }
            return true;

        }
        /// <summary>
        /// Builds a new ListDataSet from copies of the four read tables, so later refreshes that
        /// replace WorkingDataTableForList do not change what a caller already holds. It needs the
        /// four-slot array.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        { 
            ListDataSet = new DataSet();
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[2].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[3].Copy());
        }

         /// <summary>
         /// Refreshes one row of an already loaded list table from the database through the helper.
         /// The row is keyed by ID_Values in this class's IDFieldName column.
         /// </summary>
         public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Loads by Code. ClearPublicVariables keeps Code and zeroes _ID, and the ID then comes
        /// from the row found. Returns false if the table is unreadable, the read fails or no row
        /// has that code.
        /// </summary>
        public bool Get(string pCodeNumber, DataBase pActiveDataBase)
        {
            Code = pCodeNumber;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Get(int) and GetByID have identical bodies: both load by primary key in update mode.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Central loader behind Get, GetByID, AddNew, Duplicate and Delete. It clears the fields,
        /// checks read permission and fills the descriptors for the chosen key, then reads all
        /// slots in one call. It then exposes the tables through the public DataTable fields and
        /// attaches the column-change handlers. Finally it copies row 0 into the fields and
        /// resolves the group, price type, city and country names with extra lookups.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetnfoByID)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables(GetnfoByID);

            // Returns false without logging; the fields have already been cleared at this point.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[8];
                WorkingDataTable = new DataTable[8];
            }

            // By ID, every slot filters on the parent ID column directly; _ID 12 gives WHERE
            // OA_DebitorCreditorID = 12. Editable slots name the view used for permission checks,
            // and view slots are read-only.
            if (GetnfoByID)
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
            }
            else
            {
                // By code, the header filters on Code with quotes doubled, so A'B becomes N'A''B'.
                // The child slots select parent IDs through a subquery on Code. Addresses and
                // phones also require IsPerson = 0; bank accounts do not.
                MySaveDataToDatabase[0].TableName = TableName;
                MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[0].WHERE_String = "WHERE Code=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Replace("'", "''") + "'";
                MySaveDataToDatabase[0].ViewForPermission = ViewName;

                MySaveDataToDatabase[1].TableName = "OA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[1].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[1].ViewForPermission = "ViewOA_DebitorCreditorBankAccounts";

                MySaveDataToDatabase[2].TableName = "ViewOA_DebitorCreditorBankAccounts";
                MySaveDataToDatabase[2].ID_FieldName = "OA_DebitorCreditorBankAccountsID";
                MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[2].TableIsNotForUpdate = true;

                MySaveDataToDatabase[3].TableName = "OA_DebitorCreditorAddresses";
                MySaveDataToDatabase[3].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 0 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[3].ViewForPermission = "ViewOA_DebitorCreditorAddresses";

                MySaveDataToDatabase[4].TableName = "ViewOA_DebitorCreditorAddresses";
                MySaveDataToDatabase[4].ID_FieldName = "OA_DebitorCreditorAddressesID";
                MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 0 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[4].TableIsNotForUpdate = true;

                MySaveDataToDatabase[5].TableName = "OA_DebitorCreditorPhones";
                MySaveDataToDatabase[5].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[5].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 0 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[5].ViewForPermission = "ViewOA_DebitorCreditorPhones";

                MySaveDataToDatabase[6].TableName = "ViewOA_DebitorCreditorPhones";
                MySaveDataToDatabase[6].ID_FieldName = "OA_DebitorCreditorPhonesID";
                MySaveDataToDatabase[6].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + TableName + " WHERE [IsPerson] = 0 AND [Code]=N'" + Code.Replace("'", "''") + "')";
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;
            }
            // Slot 7 is marked read-only on every call. Only add-new mode points it at TableName
            // with SELECT MAX(ID); otherwise it keeps what an earlier call left, since the array
            // is reused.
            MySaveDataToDatabase[7].TableIsNotForUpdate = true;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                MySaveDataToDatabase[7].TableName = TableName;
                MySaveDataToDatabase[7].ID_FieldName = IDFieldName;
                MySaveDataToDatabase[7].SQL_SELECT_String = "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
                MySaveDataToDatabase[7].TableIsNotForUpdate = true;
            }

            // The action goes to the helper as an integer through GetHashCode, and the helper
            // fills WorkingDataTable slot by slot.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
           
            // The public tables now reference the helper's tables directly. Caller edits to the
            // view tables are therefore what Update later syncs and saves.
            DataTable_ = WorkingDataTable[0];
            OrganizationBankAccountsDataTable = WorkingDataTable[1];
            OrganizationBankAccountsView = WorkingDataTable[2];
            OrganizationAddressesDataTable = WorkingDataTable[3];
            OrganizationAddressesView = WorkingDataTable[4];
            OrganizationPhonesDataTable = WorkingDataTable[5];
            OrganizationPhonesView = WorkingDataTable[6];

            // The handlers are attached to the freshly read view tables. Edits to the bank, city
            // or country columns then trigger lookups that fill the companion columns.
            OrganizationBankAccountsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnBankAccountsChanging);
            OrganizationAddressesView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnAddressChanging);

            // Outside add-new mode, a missing header row means the key was not found, so the load
            // fails. Add-new mode goes on with its empty result.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }
            if (DataTable_.Rows.Count >= 0)
            {
                // Values are read through ToString().Trim(), so DBNull becomes an empty string
                // before GetIntValue or GetBooleanValue parses it.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Code = DataTable_.Rows[0]["Code"].ToString().Trim();
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();

                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DebitorCreditorGroupID"].ToString().Trim());
                // Display names are not columns of the header row, so each one is fetched by its
                // ID with a separate query.
                _DebitorCreditorGroup = MyDORVOTRO_Tools.GetValue("Name", "OA_DebitorCreditorGroup", "OA_DebitorCreditorGroupID=" + OA_DebitorCreditorGroupID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetValue("Description", "OA_SalePriceTypes", "OA_SalePriceTypesID=" + _OA_SalePriceTypesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                OA_CityID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CityID"].ToString().Trim());
                _CityName = MyDORVOTRO_Tools.GetValue("Name", "OA_City", "OA_CityID=" + OA_CityID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CountryID"].ToString().Trim());
                _CountryName = MyDORVOTRO_Tools.GetValue("Name", "OA_Country", "OA_CountryID=" + OA_CountryID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                Address = DataTable_.Rows[0]["Address"].ToString().Trim();
                Zip = DataTable_.Rows[0]["Zip"].ToString().Trim();
                IsForeigner = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsForeigner"].ToString().Trim());
                SWIFT_Code = DataTable_.Rows[0]["SWIFT_Code"].ToString().Trim();
                FirstPerson = DataTable_.Rows[0]["FirstPerson"].ToString().Trim();
                SecondPerson = DataTable_.Rows[0]["SecondPerson"].ToString().Trim();
                TreasuryCode = DataTable_.Rows[0]["TreasuryCode"].ToString().Trim();
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();

                // Cast from the stored integer without a range check here; CheckProperties
                // enforces the valid range before any save.
                VATType = (VATTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["VATType"].ToString());
            }

            // A new record gets a proposed Code of the highest existing ID plus one;
            // MAX(OA_DebitorCreditorID) = 41 gives Code "42". If slot 7 returns no row, Code stays
            // empty and CheckProperties will reject the save.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew && WorkingDataTable[7].Rows.Count > 0)
                Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[7].Rows[0][0].ToString()) + 1).ToString();

            return true;
        }

        /// <summary>
        /// Starts a new record by loading ID 0 in add-new mode, which yields the table layout and a
        /// proposed Code. The caller then sets the fields and calls Update.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = 0;
            return GetProperties(ActionTypeENUM.ActionType_Addnew, true);
        }

        /// <summary>
        /// Loads an existing record in update mode, then switches to add-new with _ID 0. The next
        /// Update therefore goes through the add-new path with the loaded field values, Code
        /// included.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;
            if (!GetProperties(ActionTypeENUM.ActionType_Update, true))
                return false;
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }

        /// <summary>
        /// Resets every field to its empty default except the key used for the lookup. By ID, Code
        /// is cleared and _ID kept; by code, _ID is cleared and Code kept. VATType resets to
        /// Standard, not Undefined.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
                Code = "";
            else
                _ID = 0;
            Name = "";

            OA_DebitorCreditorGroupID = 0;
            _DebitorCreditorGroup = "";
            _OA_SalePriceTypesID = 0;
            _SalePriceType = "";
            OA_CityID = 0;
            _CityName = "";
            OA_CountryID = 0;
            _CountryName = "";
            Address = "";
            Zip = "";
            IsForeigner = false;
            SWIFT_Code = "";
            FirstPerson = "";
            SecondPerson = "";
            TreasuryCode = "";
            Comment = "";
            VATType = VATTypeENUM.Standard;
        }

        /// <summary>
        /// Copies the fields into header row 0 before a save, failing with error 51146 if no row
        /// was loaded. Foreign keys of 0 or less become DBNull, so the row stores NULL instead of a
        /// nonexistent ID. IsPerson is always written as 0.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_.Rows[0]["Code"] = Code;
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["IsPerson"] = 0;
            if (OA_DebitorCreditorGroupID > 0)
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = OA_DebitorCreditorGroupID;
            else
                DataTable_.Rows[0]["OA_DebitorCreditorGroupID"] = DBNull.Value;

            if (_OA_SalePriceTypesID > 0)
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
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
            DataTable_.Rows[0]["Address"] = Address;
            DataTable_.Rows[0]["Zip"] = Zip;
            DataTable_.Rows[0]["IsForeigner"] = IsForeigner;
            DataTable_.Rows[0]["SWIFT_Code"] = SWIFT_Code;
            DataTable_.Rows[0]["FirstPerson"] = FirstPerson;
            DataTable_.Rows[0]["SecondPerson"] = SecondPerson;
            DataTable_.Rows[0]["TreasuryCode"] = TreasuryCode;
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["VATType"] = VATType;
            return true;
        }

        /// <summary>
        /// Writes the fields into the row first, so the permission check and validation see the new
        /// values. Child tables are synced before the transaction, and header and children are
        /// saved in one transaction that is rolled back, with the error logged, on failure. After
        /// commit, the header ID is read back and the child rows are re-read so database-assigned
        /// IDs reach the view tables.
        /// </summary>
        public bool Update()
        {
            if (!SetProperties())
                return false;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction))
                return false;

            // Each Fill_ call numbers the view rows 1..n in SequenceNumber. CopyTables relies on
            // that numbering after the save to match rows.
            Fill_OrganizationBankAccountsDataTable("OA_DebitorCreditorBankAccountsID");
            Fill_OrganizationAddressesDataTable("OA_DebitorCreditorAddressesID");
            Fill_OrganizationPhonesDataTable("OA_DebitorCreditorPhonesID");

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID is passed by ref, so the helper can set it during the save. The returned flag is
            // true on success.
            bool lStop = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", 
                MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!lStop)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            // Re-reads the three editable child tables for the saved ID, taking table and key
            // names from slots 1, 3 and 5.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] lMySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            DataTable[] lWorkingDataTable = new DataTable[3];
            lMySaveDataToDatabase[0].TableName = MySaveDataToDatabase[1].TableName;
            lMySaveDataToDatabase[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            lMySaveDataToDatabase[0].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;
            lMySaveDataToDatabase[1].TableName = MySaveDataToDatabase[3].TableName;
            lMySaveDataToDatabase[1].ID_FieldName = MySaveDataToDatabase[3].ID_FieldName;
            lMySaveDataToDatabase[1].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;
            lMySaveDataToDatabase[2].TableName = MySaveDataToDatabase[5].TableName;
            lMySaveDataToDatabase[2].ID_FieldName = MySaveDataToDatabase[5].ID_FieldName;
            lMySaveDataToDatabase[2].WHERE_String = "[OA_DebitorCreditorID]=" + _ID;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, lMySaveDataToDatabase, lWorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Copying the database IDs onto the view rows lets a second Update match them to
            // existing rows in the Fill_ methods and update those rows instead of inserting them
            // again.
            CopyTables(lWorkingDataTable[0], OrganizationBankAccountsView, "OA_DebitorCreditorBankAccountsID");
            CopyTables(lWorkingDataTable[1], OrganizationAddressesView, "OA_DebitorCreditorAddressesID");
            CopyTables(lWorkingDataTable[2], OrganizationPhonesView, "OA_DebitorCreditorPhonesID");

            return true;
        }


        /// <summary>
        /// For each destination row, finds the source row with the same SequenceNumber and copies
        /// its ID; rows without a match keep their ID. A view row with SequenceNumber 3 and ID 0
        /// gets ID 57 if the re-read row numbered 3 has ID 57. AcceptChanges then marks all
        /// destination rows unchanged.
        /// </summary>
        private void CopyTables(DataTable SourceTable, DataTable DestTable, string IDFieldName)
        { 
            for (int i = 0; i < DestTable.Rows.Count; i++)
            {
                int lIndex = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                if (lIndex != -1)
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[lIndex][IDFieldName];
            }
            DestTable.AcceptChanges();

        }

        /// <summary>
        /// Delete specified record (with Code)!
        /// </summary>
        /// <param name="pCodeNumber">Code of specified record</param>
        /// <param name="pActiveDataBase">Database where record should be deleted</param>
        public bool Delete(string pCodeNumber, DataBase pActiveDataBase)
        {
            // Loading in delete mode fills the header and child slots with this record's rows,
            // which RealDelete then removes through the same save call.
            Code = pCodeNumber;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
                return false;

            return RealDelete();
        }

        /// <summary>
        /// Same as the code overload, but keyed by the primary ID.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;

            return RealDelete();
        }

        /// <summary>
        /// Works on the descriptors and tables left by GetProperties, so it must follow a
        /// successful delete-mode load. Permission is checked against the loaded row. The helper
        /// then runs in delete mode inside a transaction, which is rolled back, with the error
        /// logged, on failure.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool lStop = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", 
                MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!lStop)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Short record label prefixed to error descriptions: _ID 12 and Code "C7" give
        /// "OA_DebitorCreditorID=12 [C7]" followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + Code + "]\n";
        }

        /// <summary>
        /// Validation run by Update after the permission check. Each failed rule logs its own error
        /// number and returns false.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // An evaluation copy is capped at 30 records. Adding is refused once 30 exist, and
            // updating only when more than 30 exist; a count of 30 blocks AddNew but still allows
            // edits.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string lCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_DebitorCreditor", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(lCount) >= 30) ||
                    (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(lCount) > 30))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of Debitor/Creditor allowed.</T> (30)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // VATType must lie between Undefined and Untaxed, which the message lists as -1 to 2.
            // An out-of-range value cast from the database or set by a caller is caught here.
            if (VATType < VATTypeENUM.Undefined || VATType > VATTypeENUM.Untaxed)
            {
                ActiveDatabase.ErrorAdd(51218, "", "VATType=" + (int)VATType + ". <T>Valid values</T>: <T>Undefined</T> = -1, <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Code must be non-blank for any action except delete. The error text shows the Name
            // to identify the record.
            if (UpdateAction != ActionTypeENUM.ActionType_Delete && Code.Trim() == "")
            {
                ActiveDatabase.ErrorAdd(51137, "", "<T>Name</T>[" + Name + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// An ID of 0 returns the live view table itself, so edits to it are saved by Update. A
        /// positive ID returns a detached copy of the matching rows. With no match, CopyToDataTable
        /// throws, the exception is swallowed and an empty table is returned; a negative ID also
        /// returns an empty table.
        /// </summary>
        public DataTable GetDataTableOrganizationBankAccounts(int OA_OrganizationBankAccountsID = 0)
        {
            DataTable dtCurrent = new DataTable();
            if (OA_OrganizationBankAccountsID == 0)
                dtCurrent = OrganizationBankAccountsView;
            else if (OA_OrganizationBankAccountsID > 0)
            {
                try
                {
                    return OrganizationBankAccountsView.Select("[OA_DebitorCreditorBankAccountsID]='" + OA_OrganizationBankAccountsID.ToString() + "'").CopyToDataTable();
                }
                catch { };
            }
            return dtCurrent;
        }

        /// <summary>
        /// Same contract as the bank account accessor, applied to the address view.
        /// </summary>
        public DataTable GetDataTableOrganizationAddresses(int OA_OrganizationAddressesID = 0)
        {
            DataTable dtCurrent = new DataTable();
            if (OA_OrganizationAddressesID == 0)
                dtCurrent = OrganizationAddressesView;
            else if (OA_OrganizationAddressesID > 0)
            {
                try
                {
                    dtCurrent = OrganizationAddressesView.Select("[OA_DebitorCreditorAddressesID]='" + OA_OrganizationAddressesID.ToString() + "'").CopyToDataTable();
                }
                catch { };
            }
            return dtCurrent;
        }

        /// <summary>
        /// Same contract as the bank account accessor, applied to the phone view.
        /// </summary>
        public DataTable GetDataTableOrganizationPhones(int lOA_OrganizationPhonesID = 0)
        {
            DataTable dtCurrent = new DataTable();
            if (lOA_OrganizationPhonesID == 0)
                dtCurrent = OrganizationPhonesView;
            else if (lOA_OrganizationPhonesID > 0)
            {
                try
                {
                    return OrganizationPhonesView.Select("[OA_DebitorCreditorPhonesID]='" + lOA_OrganizationPhonesID.ToString() + "'").CopyToDataTable();
                }
                catch { };
            }
            return dtCurrent;
        }

        /// <summary>
        /// Makes the editable bank-account table match the view before a save. The first pass marks
        /// for deletion rows whose ID is 0 or no longer found in the view. The second pass walks
        /// the view, updating the row with the same ID or adding a new one, copies Account, bank ID
        /// and Comment, and gives both rows the same SequenceNumber.
        /// </summary>
        public void Fill_OrganizationBankAccountsDataTable(string RelTableIdFieldName)
        {
            //Remove not needed row in DataTable
            for (int i = 0; i < OrganizationBankAccountsDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    OrganizationBankAccountsDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(OrganizationBankAccountsView, RelTableIdFieldName, OrganizationBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    OrganizationBankAccountsDataTable.Rows[i].Delete();
                }
            }

            bool lNewRow = false;
            DataRow dr;
            for (int i = 0; i < OrganizationBankAccountsView.Rows.Count; i++)
            {
                lNewRow = false;
                int lIndex = -1;
                // Only view rows with a positive ID are looked up. An ID of 0 or empty marks a row
                // added by the user, which becomes a new editable row.
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationBankAccountsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    lIndex = MyDORVOTRO_Tools.FindInDataTable(OrganizationBankAccountsDataTable, RelTableIdFieldName, OrganizationBankAccountsView.Rows[i][RelTableIdFieldName].ToString(), 0);
                if (lIndex == -1)
                    lNewRow = true;
                if (lNewRow)
                    dr = OrganizationBankAccountsDataTable.NewRow();
                else
                    dr = OrganizationBankAccountsDataTable.Rows[lIndex];
                dr["Account"] = OrganizationBankAccountsView.Rows[i]["Account"];
                dr["OA_BanksID"] = OrganizationBankAccountsView.Rows[i]["OA_BanksID"];
                dr["Comment"] = OrganizationBankAccountsView.Rows[i]["Comment"];
                // Three view rows get SequenceNumber 1, 2 and 3 in view order, and each paired
                // editable row gets the same number. CopyTables uses these numbers after the save.
                OrganizationBankAccountsView.Rows[i]["SequenceNumber"] = (i + 1);
                dr["SequenceNumber"] = (i + 1);
                if (lNewRow)
                    OrganizationBankAccountsDataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Same two-pass sync as for bank accounts, applied to addresses. It copies Address,
        /// Comment and Zip, and stores city and country IDs of 0 or less as DBNull.
        /// </summary>
        public void Fill_OrganizationAddressesDataTable(string RelTableIdFieldName)
        {
            //Remove not needed row in DataTable
            for (int i = 0; i < OrganizationAddressesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationAddressesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    OrganizationAddressesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(OrganizationAddressesView, RelTableIdFieldName, OrganizationAddressesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    OrganizationAddressesDataTable.Rows[i].Delete();
                }
            }

            bool lNewRow = false;
            DataRow dr;
            for (int i = 0; i < OrganizationAddressesView.Rows.Count; i++)
            {
                lNewRow = false;
                int lIndex = -1;
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationAddressesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    lIndex = MyDORVOTRO_Tools.FindInDataTable(OrganizationAddressesDataTable, RelTableIdFieldName, OrganizationAddressesView.Rows[i][RelTableIdFieldName].ToString(), 0);
                if (lIndex == -1)
                    lNewRow = true;
                if (lNewRow)
                    dr = OrganizationAddressesDataTable.NewRow();
                else
                    dr = OrganizationAddressesDataTable.Rows[lIndex];
                dr["Address"] = OrganizationAddressesView.Rows[i]["Address"];
                dr["Comment"] = OrganizationAddressesView.Rows[i]["Comment"];
                // City and country IDs of 0, as written by the lookup handlers when a name is not
                // found, end up as NULL in the saved row.
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationAddressesView.Rows[i]["OA_CityID"].ToString()) > 0)
                    dr["OA_CityID"] = OrganizationAddressesView.Rows[i]["OA_CityID"];
                else
                    dr["OA_CityID"] = DBNull.Value;
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationAddressesView.Rows[i]["OA_CountryID"].ToString()) > 0)
                    dr["OA_CountryID"] = OrganizationAddressesView.Rows[i]["OA_CountryID"];
                else
                    dr["OA_CountryID"] = DBNull.Value;
                dr["Zip"] = OrganizationAddressesView.Rows[i]["Zip"];
                OrganizationAddressesView.Rows[i]["SequenceNumber"] = (i + 1);
                dr["SequenceNumber"] = (i + 1);
                if (lNewRow)
                    OrganizationAddressesDataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Same two-pass sync as for bank accounts, applied to phones, copying Phone and Comment.
        /// </summary>
        public void Fill_OrganizationPhonesDataTable(string RelTableIdFieldName)
        {
            //Remove not needed row in DataTable
            for (int i = 0; i < OrganizationPhonesDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationPhonesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    OrganizationPhonesDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(OrganizationPhonesView, RelTableIdFieldName, OrganizationPhonesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                {
                    OrganizationPhonesDataTable.Rows[i].Delete();
                }
            }

            bool lNewRow = false;
            DataRow dr;
            for (int i = 0; i < OrganizationPhonesView.Rows.Count; i++)
            {
                lNewRow = false;
                int lIndex = -1;
                if (MyDORVOTRO_Tools.GetIntValue(OrganizationPhonesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    lIndex = MyDORVOTRO_Tools.FindInDataTable(OrganizationPhonesDataTable, RelTableIdFieldName, OrganizationPhonesView.Rows[i][RelTableIdFieldName].ToString(), 0);
                if (lIndex == -1)
                    lNewRow = true;
                if (lNewRow)
                    dr = OrganizationPhonesDataTable.NewRow();
                else
                    dr = OrganizationPhonesDataTable.Rows[lIndex];
                dr["Phone"] = OrganizationPhonesView.Rows[i]["Phone"];
                dr["Comment"] = OrganizationPhonesView.Rows[i]["Comment"];
                OrganizationPhonesView.Rows[i]["SequenceNumber"] = (i + 1);
                dr["SequenceNumber"] = (i + 1);
                if (lNewRow)
                    OrganizationPhonesDataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Runs before a bank-account view cell changes. Setting OA_BanksID fills Bank code and
        /// Bank name. Setting Bank code looks up the bank; if it is unknown, the proposed value is
        /// replaced with the current cell value, so the edit is undone. The flag is cleared at the
        /// end so the next user edit is handled.
        /// </summary>
        private void OnColumnBankAccountsChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue)
                return;
            switch (args.Column.ColumnName)
            {
                case "OA_BanksID":
                    SetOA_BanksID(args.ProposedValue.ToString(), args.Row);
                    break;

                case "Bank code":
                    if (!SetOA_BanksCode(args.ProposedValue.ToString(), args.Row))
                        args.ProposedValue = args.Row[args.Column.ColumnName];
                    break;
            }
            SecondSetValue = false;
        }

        /// <summary>
        /// Keeps the name and ID columns of an address row consistent: City or OA_CityID also fill
        /// the country, while Country or OA_CountryID fill only each other. Setting City to a known
        /// name writes its ID, the country ID and the country name. The nested events from those
        /// writes return early because the flag is set.
        /// </summary>
        private void OnColumnAddressChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue)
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
        /// A nonzero ID loads the City. When found, it sets City, looks up the country ID by the
        /// city's country name and sets Country. Both country columns are written here because the
        /// nested OA_CountryID event is suppressed. Unknown or zero IDs clear city and country.
        /// </summary>
        private void SetOA_CityID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int ID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (ID != 0)
            {
                MyCity = new City();
                if (MyCity.GetByID(ID, ActiveDatabase))
                {
                    CurrentRow["City"] = MyCity.Name;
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
        /// Fills only the Country name for the ID; 0 or an unknown ID gives an empty name.
        /// </summary>
        private void SetOA_CountryID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int ID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (ID != 0)
            {
                MyCountry = new Country();
                if (MyCountry.GetByID(ID, ActiveDatabase))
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
        /// Looks the city up by the typed text. On success it rewrites City with the stored name
        /// and fills OA_CityID, OA_CountryID and Country. Otherwise, and also for blank text, both
        /// IDs become 0 and both names are cleared.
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
        /// Same pattern for country text: sets the ID and the stored name, or 0 and an empty name.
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

        /// <summary>
        /// Fills Bank code and Bank name from the bank with that ID, or empties them for 0 or an
        /// unknown ID.
        /// </summary>
        private void SetOA_BanksID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int ID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (ID != 0)
            {
                MyBanks = new Banks();
                if (MyBanks.GetByID(ID, ActiveDatabase))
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
        /// Looks the bank up by code. When found, it sets OA_BanksID and Bank name. When not found,
        /// it clears them, logs error 51201 and returns false so the handler restores the old code.
        /// A blank code sets the ID to DBNull, clears the name and returns true.
        /// </summary>
        private bool SetOA_BanksCode(string NewValue, DataRow CurrentRow)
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
                    CurrentRow["OA_BanksID"] = DBNull.Value;
                    CurrentRow["Bank name"] = "";
                    ActiveDatabase.ErrorAdd(51201, "", "<T>Bank name</T> " + NewValue, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetAccountInfo", "DORVOTRO_Accounting", 0);
                    return false;
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["OA_BanksID"] = DBNull.Value;
                CurrentRow["Bank name"] = "";
            }
            return true;
        }

        /// <summary>
        /// Read-only. It is set by loading, reset to 0 by AddNew and Duplicate, and read back from
        /// the row after a save.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Resolves a group name to OA_DebitorCreditorGroupID. The ID is reset first, so a blank or
        /// unknown name leaves 0, which SetProperties stores as NULL; an unknown name also logs
        /// error 51220. Needs ActiveDatabase to be set.
        /// </summary>
        public string DebitorCreditorGroup
        {
            get { return _DebitorCreditorGroup; }
            set
            {
                OA_DebitorCreditorGroupID = 0;
                if (value.Trim() == "")
                    return;
                string ID = MyDORVOTRO_Tools.GetValue("OA_DebitorCreditorGroupID", "OA_DebitorCreditorGroup", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ID == "")
                {
                    ActiveDatabase.ErrorAdd(51220, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetOA_DebitorCreditorGroupID", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(ID);
            }
        }

        /// <summary>
        /// Resolves a description to an ID. Assigning OA_SalePriceTypesID = 0 first clears both
        /// values. After a match, assigning the ID goes through the property setter, which checks
        /// the license and re-reads the description, so the kept name comes from the database. An
        /// unknown description logs 51226 and leaves both empty.
        /// </summary>
        public string SalePriceType
        {
            get { return _SalePriceType; }
            set
            {
                OA_SalePriceTypesID = 0;
                if (value.Trim() == "")
                    return;
                string ID = MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes", "Description = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ID == "")
                {
                    ActiveDatabase.ErrorAdd(51226, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SalePriceType", "DORVOTRO_Accounting", 0);
                    return;
                }
                _SalePriceType = value.Trim();
                OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(ID);
            }
        }

        /// <summary>
        /// Any assignment first clears the name and ID, and 0 stops there. Without the managerial
        /// accounting license, error 51214 is logged and nothing is kept. Otherwise the description
        /// is looked up and the ID kept only if one is found, so a nonexistent ID 99 leaves 0 and
        /// an empty name.
        /// </summary>
        public int OA_SalePriceTypesID
        {
            get { return _OA_SalePriceTypesID; }
            set
            {
                _SalePriceType = "";
                _OA_SalePriceTypesID = 0;
                if (value == 0)
                    return;
                if (ActiveDatabase.LicenseManagerialAccounting == 0)
                {
                    ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                    return;
                }
                _SalePriceType = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("[Description]", "OA_SalePriceTypes", "[OA_SalePriceTypesID]=" + value, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_SalePriceType != "")
                    _OA_SalePriceTypesID = value;
            }
        }

        /// <summary>
        /// Resolves a city name to OA_CityID with the same reset-first pattern as the group setter.
        /// Unknown names log error 51147.
        /// </summary>
        public string CityName
        {
            get { return _CityName; }
            set
            {
                OA_CityID = 0;
                if (value.Trim() == "")
                    return;
                string ID = MyDORVOTRO_Tools.GetValue("OA_CityID", "OA_City", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ID == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetOA_CityNameID", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(ID);
            }
        }

        /// <summary>
        /// Resolves a country name to OA_CountryID with the same reset-first pattern. Unknown names
        /// log error 51212.
        /// </summary>
        public string CountryName
        {
            get { return _CountryName; }
            set
            {
                OA_CountryID = 0;
                if (value.Trim() == "")
                    return;
                string ID = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ID == "")
                {
                    ActiveDatabase.ErrorAdd(51212, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetCountryName", "DORVOTRO_Accounting", 0);
                    return;
                }
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(ID);
            }
        }
    }
}

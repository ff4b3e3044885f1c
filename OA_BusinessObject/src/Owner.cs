/*
 * Loads, edits and saves the single owner record, which is the OA_Parameters row with ID 1,
 * together with its bank accounts, phones and addresses. Each of those three lists is held as a
 * pair of tables: one shaped like the stored rows, and a view with lookup columns that callers
 * edit. Get reads all seven tables in one ReadDataFromDatabase call and copies the main row into
 * public fields. Callers then change those fields and the view tables and call Update. Update
 * writes the fields back, validates, rebuilds each detail table from its view, saves inside a
 * transaction, then rereads the detail tables to copy newly assigned IDs back into the views by
 * sequence number. While the bank account and address views are edited, a ColumnChanging handler
 * fills dependent columns such as bank name or country from the code or ID entered.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so callers work through the public fields, the view tables and the public
    /// methods rather than through constructor arguments.
    /// </summary>
    [ComVisibleAttribute(true)]
    public class Owner
    {
        /// <summary>
        /// Set by Get and dereferenced by Update, CheckProperties, the lookup helpers and the
        /// CityName and CountryName setters, so Get must run before any of them or they fail on a
        /// null reference.
        /// </summary>
        private DataBase ActiveDatabase;
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Holds the main record read with WHERE OA_ParametersID = _ID; GetProperties and
        /// SetProperties only ever touch row 0.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Each list comes as a pair: the *DataTable holds rows shaped for the stored table and is
        /// what gets saved, while the *View table holds view rows with lookup columns that callers
        /// edit. The matching Fill_* method copies view edits into the data table before saving.
        /// </summary>
        public DataTable OwnerBankAccountsView = new DataTable();
        public DataTable OwnerBankAccountsDataTable = new DataTable();
        public DataTable OwnerPhonesView = new DataTable();
        public DataTable OwnerPhonesDataTable = new DataTable();
        public DataTable OwnerAddressesView = new DataTable();
        public DataTable OwnerAddressesDataTable = new DataTable();
        /// <summary>
        /// Set by GetProperties. It is passed to the permission check, to validation and to
        /// SaveOneToManyDataToDatabase as the action to perform.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// The owner is stored as the OA_Parameters row; IDFieldName also builds the WHERE filter
        /// and the text returned by RecordVisualizer.
        /// </summary>
        public string TableName = "OA_Parameters";
        public string IDFieldName = "OA_ParametersID";
        /// <summary>
        /// Get, ClearPublicVariables, GetProperties and Update all set this to 1.
        /// SaveOneToManyDataToDatabase receives it by ref, but it is reset to 1 right after the
        /// commit.
        /// </summary>
        private int _ID;
        private string _Code;
        public string Code 
        { 
            get { return _Code; }
            // Strips every System.Environment.NewLine sequence, so on Windows "AB\r\nC" is stored
            // as "ABC". A null value throws here, because Replace is called on it.
            set { _Code = value.Replace(System.Environment.NewLine, ""); }
        }
        public string Name;
        public string Address;
        public int OA_CityID;
        public int OA_CountryID;
        private string _CityName;
        private string _CountryName;
        public string Zip;
        public VATTypeENUM VATType;
        public string FirstPerson;
        public string SecondPerson;
        /// <summary>
        /// Parallel arrays: entry i of MySaveDataToDatabase names the table, key field and filter
        /// that fill WorkingDataTable[i] on read and are written back from it on save. Both are
        /// allocated on the first GetProperties call and reused after that.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        #region "За изглед"

        /// <summary>
        /// Re-entrancy guard for OnColumnChanging. A Set* helper sets it before writing other
        /// columns of the same row, so the ColumnChanging events raised by those writes return at
        /// once instead of starting further lookups.
        /// </summary>
        private bool SecondSetValue;
        /// <summary>
        /// Lookup objects are created inside the Set* helpers for a single lookup, then dropped.
        /// </summary>
        private Banks MyBanks;
        private City MyCity;
        private Country MyCountry;
        private Account MyAccount;

        #endregion

        /// <summary>
        /// DB_BeginTransaction receives this flag by ref, and the same value is handed to the
        /// commit or rollback call that follows.
        /// </summary>
        private bool IsExternalDBTransaction; //Флаг дали външно подадена транзакция
        /// <summary>
        /// Uses the database passed in, not the field, so it works before Get has run. It refreshes
        /// the single row whose ID_FieldName equals ID_Values in ListDataTable from ViewName, with
        /// both the Compact Edition and the server connection and transaction passed along.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, ID_FieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        #region "Get section"

        /// <summary>
        /// There is only one owner record, so the ID is fixed at 1 rather than taken from the
        /// caller. Passing ActionType_Update means the fields are loaded and a later Update saves
        /// as an update. Returns false when the table is not readable or the read fails.
        /// </summary>
        public bool Get(DataBase pActiveDataBase)
        {
            _ID = 1;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        #endregion "Get section"

        #region "Private Functions section"

        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            this.UpdateAction = pUpdateAction; //Извиква се от всички GET процедури за да се знае каква е операцията.
            // Resets the fields before reading, so a failed read or an empty table leaves defaults
            // rather than values from an earlier call.
            ClearPublicVariables();
            // A read-permission failure returns false before any table is touched; the public
            // tables keep whatever they held before.
            if (!ActiveDatabase.IsTableReadable(TableName, ""))
                return false;
            if (MySaveDataToDatabase == null)
            {
                // Seven slots: 0 is the main record, then a stored table and its view for bank
                // accounts (1 and 2), phones (3 and 4) and addresses (5 and 6).
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[6 + 1];
                WorkingDataTable  = new DataTable[6 + 1];
            }
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // With _ID at 1 this gives "WHERE OA_ParametersID = 1".
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

            MySaveDataToDatabase[1].TableName = "OA_OwnerBankAccounts";
            MySaveDataToDatabase[1].ID_FieldName = "OA_OwnerBankAccountsID";
            MySaveDataToDatabase[1].WHERE_String = "";
            // ViewForPermission is set only on the three stored tables; Update passes the whole
            // array to SetViewPermissionForStruct after opening the transaction.
            MySaveDataToDatabase[1].ViewForPermission = "ViewOA_OwnerBankAccounts";
            MySaveDataToDatabase[2].TableName = "ViewOA_OwnerBankAccounts";
            MySaveDataToDatabase[2].ID_FieldName = "OA_OwnerBankAccountsID";
            MySaveDataToDatabase[2].WHERE_String = "";
            // The view slots are flagged as not for update, because they only mirror the stored
            // table in the slot before them.
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            MySaveDataToDatabase[3].TableName = "OA_OwnerPhones";
            MySaveDataToDatabase[3].ID_FieldName = "OA_OwnerPhonesID";
            MySaveDataToDatabase[3].WHERE_String = "";
            MySaveDataToDatabase[3].ViewForPermission = "ViewOA_OwnerPhones";
            MySaveDataToDatabase[4].TableName = "ViewOA_OwnerPhones";
            MySaveDataToDatabase[4].ID_FieldName = "OA_OwnerPhonesID";
            MySaveDataToDatabase[4].WHERE_String = "";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            MySaveDataToDatabase[5].TableName = "OA_OwnerAddresses";
            MySaveDataToDatabase[5].ID_FieldName = "OA_OwnerAddressesID";
            MySaveDataToDatabase[5].WHERE_String = "";
            MySaveDataToDatabase[5].ViewForPermission = "ViewOA_OwnerAddresses";
            MySaveDataToDatabase[6].TableName = "ViewOA_OwnerAddresses";
            MySaveDataToDatabase[6].ID_FieldName = "OA_OwnerAddressesID";
            MySaveDataToDatabase[6].WHERE_String = "";
            MySaveDataToDatabase[6].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)UpdateAction, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // A failed read is logged with the tools' error number, description and command,
                // and the public tables are left as they were, because they are replaced only
                // below.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Replaces the public table references with the freshly read tables. A table a caller
            // obtained earlier through these fields or through GetDataTable* with ID 0 is no
            // longer the one this object edits or saves.
            DataTable_ = WorkingDataTable[0];
            OwnerBankAccountsDataTable = WorkingDataTable[1];
            OwnerBankAccountsView = WorkingDataTable[2];
            OwnerPhonesDataTable = WorkingDataTable[3];
            OwnerPhonesView = WorkingDataTable[4];
            OwnerAddressesDataTable = WorkingDataTable[5];
            OwnerAddressesView = WorkingDataTable[6];
            #region "За изглед"
            //За изглед
            OwnerBankAccountsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging); //За изглед
            OwnerAddressesView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging); //За изглед
            #endregion

            if (pUpdateAction != ActionTypeENUM.ActionType_Addnew) //За всяка операция, освен Insert, може да има запис след Get, който може да се вземе.
                if (DataTable_.Rows.Count > 0)
                {
                    // Only the fixed record was requested, so the ID stays 1 whatever the row
                    // holds.
                    _ID = 1;
                    Code = DataTable_.Rows[0]["OwnerCode"].ToString().Trim();
                    Name = DataTable_.Rows[0]["OwnerName"].ToString().Trim();
                    Address = DataTable_.Rows[0]["OwnerAddress"].ToString().Trim();
                    FirstPerson = DataTable_.Rows[0]["OwnerFirstPerson"].ToString().Trim();
                    // OA_CityID is parsed with GetIntValue, and the city name is then looked up by
                    // that ID; with no city stored the filter is "OA_CityID=0". The country lines
                    // below work the same way.
                    OA_CityID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CityID"].ToString().Trim());
                    _CityName = MyDORVOTRO_Tools.GetValue("Name", "OA_City", "OA_CityID=" + OA_CityID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    OA_CountryID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CountryID"].ToString().Trim());
                    _CountryName = MyDORVOTRO_Tools.GetValue("Name", "OA_Country", "OA_CountryID=" + OA_CountryID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    Zip = DataTable_.Rows[0]["OwnerZip"].ToString().Trim();
                    SecondPerson = DataTable_.Rows[0]["OwnerSecondPerson"].ToString().Trim();
                    // The stored integer is cast straight to the enum and not range-checked here;
                    // CheckProperties checks the range before a save.
                    VATType = (VATTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["VATType"].ToString());
                }
            return true;
        }

        /// <summary>
        /// Sets the defaults used for a new or missing record: empty strings, zero lookup IDs and
        /// Standard VAT type. _ID stays 1.
        /// </summary>
        private void ClearPublicVariables()
        {
            _ID = 1;
            Code = "";
            Name = "";
            Address = "";
            OA_CityID = 0;
            _CityName = "";
            OA_CountryID = 0;
            _CountryName = "";
            Zip = "";
            FirstPerson = "";
            SecondPerson = "";
            VATType = VATTypeENUM.Standard;
        }

        /// <summary>
        /// Copies the public fields into row 0 of DataTable_. It needs a row there, so it only
        /// works after a Get whose read returned the record. Until Update saves, the row only holds
        /// pending changes.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["OwnerCode"] = Code;
            DataTable_.Rows[0]["OwnerName"] = Name;
            DataTable_.Rows[0]["OwnerAddress"] = Address;
            // Lookup IDs of 0 or less are stored as DBNull, not 0. For example, a CityName that
            // was not found leaves OA_CityID at 0, so the column is saved empty. The same rule
            // applies to the country below.
            if (OA_CityID > 0)
                DataTable_.Rows[0]["OA_CityID"] = OA_CityID;
            else
                DataTable_.Rows[0]["OA_CityID"] = DBNull.Value;
            if (OA_CountryID > 0)
                DataTable_.Rows[0]["OA_CountryID"] = OA_CountryID;
            else
                DataTable_.Rows[0]["OA_CountryID"] = DBNull.Value;
            DataTable_.Rows[0]["OwnerZip"] = Zip;
            DataTable_.Rows[0]["OwnerFirstPerson"] = FirstPerson;
            DataTable_.Rows[0]["OwnerSecondPerson"] = SecondPerson;
            // Assigns the enum value itself to the column.
            DataTable_.Rows[0]["VATType"] = VATType;
        }
        #endregion "Private Functions section"

        #region "Update section"

        /// <summary>
        /// Записва данните на собственика. Ако при записа има грешки, то всичко се връща назад (Въвежда се RollBack).
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // The row must be filled first, because IsActionEnable receives DataTable_ along with
            // the action and table name.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, "", TableName, DataTable_))
                return false;

            // Validation runs before any detail table is rebuilt or a transaction is opened, so a
            // rejected update changes nothing but the main row.
            if (!CheckProperties(UpdateAction))
                return false;
            // Each Fill_* call turns the edited view into insert, update and delete changes on the
            // matching data table, keyed by the ID column named here. It also renumbers
            // SequenceNumber, which CopyTables relies on after the save.
            Fill_OwnerBankAccountsDataTable("OA_OwnerBankAccountsID");
            Fill_OwnerPhonesDataTable("OA_OwnerPhonesID");
            Fill_OwnerAddressesDataTable("OA_OwnerAddressesID");
            // The transaction is opened only after all in-memory preparation is done. Every later
            // database call goes through ActiveDatabase.oCeTrans or oTrans, which this call sets
            // by ref.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            //След първоначалната проверка за действие на този обект се проверяват и останалите таблици
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            Boolean MyUpdateResult;
            //SaveOneToManyDataToDatabase - първият запис се обработва както другите (самият него) останалите се разглеждат като headerid-details записи.
            MyUpdateResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "OwnerName", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!MyUpdateResult)
            {
                // On failure the transaction is rolled back, and the error text is prefixed with
                // RecordVisualizer, for example "OA_ParametersID=1\n" followed by the tools'
                // description.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            // From this point the save is committed. A false return from the reread below does not
            // mean the data was not saved.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            _ID = 1;
            // Rereads only the three stored detail tables, slots 1, 3 and 5, with their unchanged
            // filters, to get the IDs the save assigned to new rows.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForViews = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            DataTable[] MyWorkingDataTableForViews = new DataTable[3];
            MySaveDataToDatabaseForViews[0].TableName = MySaveDataToDatabase[1].TableName;
            MySaveDataToDatabaseForViews[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            MySaveDataToDatabaseForViews[0].WHERE_String = MySaveDataToDatabase[1].WHERE_String;

            MySaveDataToDatabaseForViews[1].TableName = MySaveDataToDatabase[3].TableName;
            MySaveDataToDatabaseForViews[1].ID_FieldName = MySaveDataToDatabase[3].ID_FieldName;
            MySaveDataToDatabaseForViews[1].WHERE_String = MySaveDataToDatabase[3].WHERE_String;

            MySaveDataToDatabaseForViews[2].TableName = MySaveDataToDatabase[5].TableName;
            MySaveDataToDatabaseForViews[2].ID_FieldName = MySaveDataToDatabase[5].ID_FieldName;
            MySaveDataToDatabaseForViews[2].WHERE_String = MySaveDataToDatabase[5].WHERE_String;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForViews, MyWorkingDataTableForViews, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Newly added view rows still have no real ID. CopyTables matches them to the reread
            // rows by SequenceNumber and copies the ID in, so the next Fill_* run finds and
            // updates them instead of inserting them again.
            CopyTables(MyWorkingDataTableForViews[0], OwnerBankAccountsView, "OA_OwnerBankAccountsID");
            CopyTables(MyWorkingDataTableForViews[1], OwnerPhonesView, "OA_OwnerPhonesID");
            CopyTables(MyWorkingDataTableForViews[2], OwnerAddressesView, "OA_OwnerAddressesID");

            return true;
        }
        /// <summary>
        /// For each live row of DestTable, it finds the SourceTable row with the same
        /// SequenceNumber and copies its ID. For example, a view row with SequenceNumber 3 and ID 0
        /// takes the ID of the reread row whose SequenceNumber is 3. Rows with no match keep their
        /// ID.
        /// </summary>
        private void CopyTables(DataTable SourceTable, DataTable DestTable, string IDFieldName)
        {
            for (int i = 0; i < DestTable.Rows.Count; i++)
            {
                // Fields of a deleted row cannot be read in ADO.NET, so deleted rows are skipped.
                if (DestTable.Rows[i].RowState == DataRowState.Deleted)
                    continue;
                Int32 ii = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                if (ii != -1)
                {
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[ii][IDFieldName];
                }
            }
            // AcceptChanges marks every row as unchanged and removes rows marked deleted, so the
            // view matches the database and the next Update starts from a clean state.
            DestTable.AcceptChanges();
        }

        /// <summary>
        /// Builds the record label placed before save errors, for example "OA_ParametersID=1"
        /// followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }
        #endregion
                
        #region "TableChecking section"
        /// <summary>
        /// Returns false after logging the first rule that fails; it checks nothing else.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // A blank or whitespace-only Code is allowed only when deleting. The error detail
                // shows Name, not the empty Code.
                if (Code.Trim() == "")
                {
                    ActiveDatabase.ErrorAdd(51137, "", "<T>Name</T>[" + Name + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // Allows only the range from Undefined to Untaxed, which the message lists as -1 to 2.
            // A VATType cast from 5 fails here and is logged as a permission-type error.
            if ((int)VATType < (int)VATTypeENUM.Undefined || (int)VATType > (int)VATTypeENUM.Untaxed)
            {
                ActiveDatabase.ErrorAdd(51218, "", "VATType=" + (int)VATType + ". <T>Valid values</T>: <T>Undefined</T> = -1, <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        #endregion

        #region "OA_OwnerBankAccounts section"
        /// <summary>
        /// Предаване на DataTable OA_OwnerBankAccounts
        /// </summary>
        /// <param name="lOA_OwnerBankAccountsID">Идентификатор на OA_OwnerBankAccounts. Проверява се дали е нула. Ако е нула, се предават всички записи необходими за свързване на един обект (в случая Собственика).</param>
        /// <returns></returns>
        public DataTable GetDataTableOwnerBankAccounts(int  lOA_OwnerBankAccountsID = 0)
        {
            // MyTable is returned only when nothing else is: a new table with no columns.
            DataTable MyTable = new DataTable();

            // An ID of 0 returns the live view itself, not a copy, so rows a caller adds or edits
            // there are what Update later saves.
            if (lOA_OwnerBankAccountsID == 0)
            {
                MyTable = OwnerBankAccountsView;
            }
            else
                if (lOA_OwnerBankAccountsID > 0)
                {
                    try
                    {
                        // Select with CopyToDataTable returns a detached copy, so edits to it are
                        // not saved. When no row matches, CopyToDataTable throws, and the catch
                        // leaves the empty MyTable to be returned.
                        return OwnerBankAccountsView.Select("[OA_OwnerBankAccountsID]='" + lOA_OwnerBankAccountsID.ToString() + "'").CopyToDataTable();
                    }
                    catch
                    {
                        //no any data found
                    }
                }
            // Negative IDs and IDs with no match both end here with a table that has no columns.
            return MyTable;
        }
        /// <summary>
        /// Тази функция запълва таблицата OA_OwnerBankAccounts. Извиква се от функцията Update.
        /// </summary>
        /// <param name="RelTableIdFieldName">Име на идентификатора, чрез който таблиците са свързани.</param>
        public void Fill_OwnerBankAccountsDataTable(string RelTableIdFieldName)
        {
            // Syncs OwnerBankAccountsDataTable with the view in two passes. The first pass marks
            // for deletion every data row whose ID is 0, or whose ID no longer appears in
            // OwnerBankAccountsView. The second pass updates the matching data row for each view
            // row, or adds a new row when there is no match.
            DataRow tempRow;
            //Пълни се DataTable с данни, въведени чрез грида
            for (int i = 0; i < OwnerBankAccountsDataTable.Rows.Count; i++)
            {
                //Ако е изтрита кода на клиента се изтриват и записите от детайла свързани с него
                if (MyDORVOTRO_Tools.GetIntValue(OwnerBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                    OwnerBankAccountsDataTable.Rows[i].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(OwnerBankAccountsView, RelTableIdFieldName, OwnerBankAccountsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
                        OwnerBankAccountsDataTable.Rows[i].Delete();
            }

            //Ресинхронизира се DataTable със записите от грида
            Boolean NewRowNeeded;
            // Second pass: the view's row order decides SequenceNumber in both tables.
            for (int i = 0; i < OwnerBankAccountsView.Rows.Count; i++)
            {
                // Rows deleted in the grid cannot be read, and the first pass has already removed
                // their data rows.
                if (OwnerBankAccountsView.Rows[i].RowState == DataRowState.Deleted)
                    continue;
                NewRowNeeded = false;
                Int32 ii = -1;
                // Only a positive ID is searched for. A new grid row with ID 0 or empty always
                // becomes a new data row.
                if (MyDORVOTRO_Tools.GetIntValue(OwnerBankAccountsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    ii = MyDORVOTRO_Tools.FindInDataTable(OwnerBankAccountsDataTable, RelTableIdFieldName, OwnerBankAccountsView.Rows[i][RelTableIdFieldName].ToString(), 0, false);
                if (ii == -1) //Ако не е намерен - добавя се нов ред в DataTable-а
                    NewRowNeeded = true;
                if (NewRowNeeded)
                    tempRow = OwnerBankAccountsDataTable.NewRow();
                else
                    tempRow = OwnerBankAccountsDataTable.Rows[ii];

                tempRow["Account"] = OwnerBankAccountsView.Rows[i]["Account"];
                // A missing or non-positive bank ID is stored as DBNull. This is how the 0 written
                // by SetOA_BanksCode for an unknown code ends up empty in the database.
                if (MyDORVOTRO_Tools.GetIntValue(OwnerBankAccountsView.Rows[i]["OA_BanksID"].ToString()) > 0)
                    tempRow["OA_BanksID"] = OwnerBankAccountsView.Rows[i]["OA_BanksID"];
                else
                    tempRow["OA_BanksID"] = DBNull.Value;

                if (MyDORVOTRO_Tools.GetIntValue(OwnerBankAccountsView.Rows[i]["OA_AccountsID"].ToString()) > 0)
                    tempRow["OA_AccountsID"] = OwnerBankAccountsView.Rows[i]["OA_AccountsID"];
                else
                    tempRow["OA_AccountsID"] = DBNull.Value;
                // Both tables get the same 1-based position. For example, view rows with IDs 7 and
                // 0 become data rows with SequenceNumber 1 (updated) and 2 (new). After the save,
                // CopyTables uses the 2 to find the new ID.
                OwnerBankAccountsView.Rows[i]["SequenceNumber"] = i + 1;
                tempRow["SequenceNumber"] = i + 1;

                // Only new rows are added; an existing row was already edited in place through
                // tempRow.
                if (NewRowNeeded)
                    OwnerBankAccountsDataTable.Rows.Add(tempRow);
            }
            
        }


        #endregion

        #region "OA_OwnerPhones section"

        /// <summary>
        /// Предаване на DataTable OA_OwnerPhones
        /// </summary>
        /// <param name="lOA_OwnerPhonesID">Идентификатор на OA_OwnerPhones. Проверява се дали е нула. Ако е нула, се предават всички записи необходими за свързване на един обект (в случая Собственика).</param>
        /// <returns></returns>
        public DataTable GetDataTableOwnerPhones(int lOA_OwnerPhonesID = 0)
        {
            // MyTable is returned only when nothing else is: a new table with no columns.
            DataTable MyTable = new DataTable();

            // An ID of 0 returns the live phones view, so edits made through it are saved by
            // Update.
            if (lOA_OwnerPhonesID == 0)
            {
                MyTable = OwnerPhonesView;
            }
            else
                if (lOA_OwnerPhonesID > 0)
                {
                    try
                    {
                        // Returns a detached copy of the matching rows. When there is no match,
                        // CopyToDataTable throws and the empty MyTable is returned instead.
                        return OwnerPhonesView.Select("[OA_OwnerPhonesID]='" + lOA_OwnerPhonesID.ToString() + "'").CopyToDataTable();
                    }
                    catch
                    {
                        //no any data found
                    }
                }
            // Negative IDs and IDs with no match both end here with a table that has no columns.
            return MyTable;
        }
        /// <summary>
        /// Тази функция запълва таблицата OA_OwnerPhones. Извиква се от функцията Update.
        /// </summary>
        /// <param name="RelTableIdFieldName">Име на идентификатора, чрез който таблиците са свързани.</param>
        public void Fill_OwnerPhonesDataTable(string RelTableIdFieldName)
        {
            // Same two-pass sync as for bank accounts, applied to phones. Data rows with ID 0, or
            // with no counterpart in OwnerPhonesView, are marked for deletion. Each view row then
            // updates its match by OA_PhonesID or becomes a new row.
            DataRow tempRow;
            //Пълни се DataTable с данни, въведени чрез грида
            for (int i = 0; i < OwnerPhonesDataTable.Rows.Count; i++)
            {
                //Ако е изтрита кода на клиента се изтриват и записите от детайла свързани с него
                if (MyDORVOTRO_Tools.GetIntValue(OwnerPhonesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                    OwnerPhonesDataTable.Rows[i].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(OwnerPhonesView, RelTableIdFieldName, OwnerPhonesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
                        OwnerPhonesDataTable.Rows[i].Delete();
            }

            //Ресинхронизира се DataTable със записите от грида
            Boolean NewRowNeeded;
            // Second pass over the phones view. Unlike the bank accounts loop, there is no
            // RowState check here.
            for (int i = 0; i < OwnerPhonesView.Rows.Count; i++)
            {
                NewRowNeeded = false;
                Int32 ii = -1;
                // Only positive IDs are looked up; any other ID gives a new data row.
                if (MyDORVOTRO_Tools.GetIntValue(OwnerPhonesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    ii = MyDORVOTRO_Tools.FindInDataTable(OwnerPhonesDataTable, RelTableIdFieldName, OwnerPhonesView.Rows[i][RelTableIdFieldName].ToString(), 0, false);
                if (ii == -1) //Ако не е намерен - добавя се нов ред в DataTable-а
                    NewRowNeeded = true;
                if (NewRowNeeded)
                    tempRow = OwnerPhonesDataTable.NewRow();
                else
                    tempRow = OwnerPhonesDataTable.Rows[ii];

                // Phone and Comment are copied as they are, with no lookup IDs to convert.
                tempRow["Phone"] = OwnerPhonesView.Rows[i]["Phone"];
                tempRow["Comment"] = OwnerPhonesView.Rows[i]["Comment"];
                // Renumbered from 1 in view order in both tables, so CopyTables can match saved
                // rows back to view rows.
                OwnerPhonesView.Rows[i]["SequenceNumber"] = i + 1;
                tempRow["SequenceNumber"] = i + 1;

                if (NewRowNeeded)
                    OwnerPhonesDataTable.Rows.Add(tempRow);
            }
        }

        #endregion "OA_OwnerPhones section"

        #region "OA_OwnerAddresses section"
        /// <summary>
        /// Предаване на DataTable OA_OwnerAddresses
        /// </summary>
        /// <param name="OA_OwnerAddressesID">Идентификатор на OA_OwnerAddresses. Проверява се дали е нула. Ако е нула, се предават всички записи необходими за свързване на един обект (в случая Собственика).</param>
        /// <returns></returns>
        public DataTable GetDataTableOwnerAddresses(int OA_OwnerAddressesID = 0)
        {
            // MyTable is returned only when nothing else is: a new table with no columns.
            DataTable MyTable = new DataTable();

            // An ID of 0 returns the live addresses view itself, so edits made through it are
            // saved by Update.
            if (OA_OwnerAddressesID == 0)
            {
                MyTable = OwnerAddressesView;
            }
            else
                if (OA_OwnerAddressesID > 0)
                {
                    try
                    {
                        // Returns a detached copy of the matching rows. When there is no match,
                        // CopyToDataTable throws and the empty MyTable is returned instead.
                        return OwnerAddressesView.Select("[OA_OwnerAddressesID]='" + OA_OwnerAddressesID.ToString() + "'").CopyToDataTable();
                    }
                    catch
                    {
                        //no any data found
                    }
                }
            // Negative IDs and IDs with no match both end here with a table that has no columns.
            return MyTable;
        }
        /// <summary>
        /// Тази функция запълва таблицата OwnerAddressesDataTable. Извиква се от функцията Update.
        /// </summary>
        /// <param name="RelTableIdFieldName">Име на идентификатора, чрез който таблиците са свързани.</param>
        public void Fill_OwnerAddressesDataTable(string RelTableIdFieldName)
        {
            // Same two-pass sync applied to addresses. Data rows with ID 0, or whose ID is missing
            // from OwnerAddressesView, are marked for deletion. Each view row then updates its
            // match or is added as a new row.
            DataRow tempRow;
            //Пълни се DataTable с данни, въведени чрез грида
            for (int i = 0; i < OwnerAddressesDataTable.Rows.Count; i++)
            {
                //Ако е изтрита кода на клиента се изтриват и записите от детайла свързани с него
                if (MyDORVOTRO_Tools.GetIntValue(OwnerAddressesDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                    OwnerAddressesDataTable.Rows[i].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(OwnerAddressesView, RelTableIdFieldName, OwnerAddressesDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
                        OwnerAddressesDataTable.Rows[i].Delete();
            }

            //Ресинхронизира се DataTable със записите от грида
            Boolean NewRowNeeded;
            // Second pass over the addresses view. Its index i sets SequenceNumber.
            for (int i = 0; i < OwnerAddressesView.Rows.Count; i++)
            {
                NewRowNeeded = false;
                Int32 ii = -1;
                // Only positive IDs are looked up; a new grid row always gets a new data row.
                if (MyDORVOTRO_Tools.GetIntValue(OwnerAddressesView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    ii = MyDORVOTRO_Tools.FindInDataTable(OwnerAddressesDataTable, RelTableIdFieldName, OwnerAddressesView.Rows[i][RelTableIdFieldName].ToString(), 0, false);
                if (ii == -1) //Ако не е намерен - добавя се нов ред в DataTable-а
                    NewRowNeeded = true;
                if (NewRowNeeded)
                    tempRow = OwnerAddressesDataTable.NewRow();
                else
                    tempRow = OwnerAddressesDataTable.Rows[ii];

                // Copies the address fields. City and country IDs of 0 or less, such as the 0
                // written by the lookup helpers for an unknown name, are stored as DBNull.
                tempRow["Address"] = OwnerAddressesView.Rows[i]["Address"];
                tempRow["Comment"] = OwnerAddressesView.Rows[i]["Comment"];
                if (MyDORVOTRO_Tools.GetIntValue(OwnerAddressesView.Rows[i]["OA_CityID"].ToString()) > 0)
                    tempRow["OA_CityID"] = OwnerAddressesView.Rows[i]["OA_CityID"];
                else
                    tempRow["OA_CityID"] = DBNull.Value;
                if (MyDORVOTRO_Tools.GetIntValue(OwnerAddressesView.Rows[i]["OA_CountryID"].ToString()) > 0)
                    tempRow["OA_CountryID"] = OwnerAddressesView.Rows[i]["OA_CountryID"];
                else
                    tempRow["OA_CountryID"] = DBNull.Value;
                // Zip is copied without conversion.
                tempRow["Zip"] = OwnerAddressesView.Rows[i]["Zip"];
                // Renumbered from 1 in view order in both tables, which CopyTables needs after the
                // save.
                OwnerAddressesView.Rows[i]["SequenceNumber"] = i + 1;
                tempRow["SequenceNumber"] = i + 1;

                if (NewRowNeeded)
                    OwnerAddressesDataTable.Rows.Add(tempRow);
            }
        }

        #endregion "OA_OwnerAddresses section"

        #region "specific methods for View"

        /// <summary>
        /// Runs before a column value changes in the bank accounts or addresses view. It sends the
        /// proposed value to the helper that fills the columns depending on that column. Because
        /// ProposedValue is turned into a string, a DBNull becomes "", which the code-based helpers
        /// treat as clearing.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // Writes made by a helper raise this event again for the same row. The flag makes
            // those nested calls return, so a change to OA_BanksID does not go on to run
            // SetOA_BanksCode for the "Bank code" it writes.
            if (SecondSetValue == true)
                return;
            // Columns not listed here pass through unchanged.
            switch (args.Column.ColumnName)
            {
                case "OA_BanksID": { SetOA_BanksID(args.ProposedValue.ToString(), args.Row); break; }
                case "Bank code": { SetOA_BanksCode(args.ProposedValue.ToString(), args.Row); break; }
                case "OA_AccountsID": { SetOA_AccountsID(args.ProposedValue.ToString(), args.Row); break; }
                case "Related accounting account": { SetOA_AccountsCode(args.ProposedValue.ToString(), args.Row); break; }
                case "City": { SetOA_City(args.ProposedValue.ToString(), args.Row); break; }
                case "OA_CityID": { SetOA_CityID(args.ProposedValue.ToString(), args.Row); break; }
                case "Country": { SetOA_Country(args.ProposedValue.ToString(), args.Row); break; }
                case "OA_CountryID": { SetOA_CountryID(args.ProposedValue.ToString(), args.Row); break; }
            }
            // Cleared after the helper returns, so the next edit made by the user is handled
            // again.
            SecondSetValue = false;
        }

        /// <summary>
        /// A non-zero bank ID fills "Bank code" and "Bank name" from the bank record. When the ID
        /// is 0 or unknown, both are cleared.
        /// </summary>
        private void SetOA_BanksID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int newValue = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (newValue != 0)
            {
                MyBanks = new Banks();
                if (MyBanks.GetByID(newValue, ActiveDatabase))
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
        /// Looks the bank up by code. On a match it fills OA_BanksID and "Bank name". A blank or
        /// unknown code sets the ID to 0, which Fill_OwnerBankAccountsDataTable later stores as
        /// DBNull.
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
        /// Looks the city up by ID, then fills City, Country and OA_CountryID. OA_CountryID is
        /// found by matching the city's country name against OA_Country. When the ID is 0 or
        /// unknown, all three are cleared, with the country ID set to 0.
        /// </summary>
        private void SetOA_CityID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int newValue = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (newValue != 0)
            {
                MyCity = new City();
                if (MyCity.GetByID(newValue, ActiveDatabase))
                {
                    CurrentRow["City"] = MyCity.Name;
                    // Apostrophes are doubled so the name stays one SQL string literal; for
                    // example, a name containing O'B becomes O''B. The N prefix marks it as a
                    // Unicode literal.
                    CurrentRow["OA_CountryID"] = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + MyCity.CountryName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    CurrentRow["Country"] = MyCity.CountryName;
                }
                else
                {
                    CurrentRow["City"] = "";
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] = "";
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["City"] = "";
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }

        /// <summary>
        /// Fills the Country name from the country ID. An ID of 0 or an unknown ID clears the name
        /// but leaves the ID as entered.
        /// </summary>
        private void SetOA_CountryID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int newValue = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (newValue != 0)
            {
                MyCountry = new Country();
                if (MyCountry.GetByID(newValue, ActiveDatabase))
                {
                    CurrentRow["Country"] = MyCountry.Name;
                }
                else
                {
                    CurrentRow["Country"] = "";
                }
                MyBanks = null;
            }
            else
            {
                CurrentRow["Country"] = "";
            }
        }

        /// <summary>
        /// Looks the city up by name. On a match it sets OA_CityID and the stored spelling of City,
        /// then the country ID and name, the same way SetOA_CityID does. A blank or unknown name
        /// zeroes both IDs and clears both names.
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
                    // The country ID is found by the city's country name, with apostrophes doubled
                    // for the SQL literal.
                    CurrentRow["OA_CountryID"] = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + MyCity.CountryName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    CurrentRow["Country"] = MyCity.CountryName;
                }
                else
                {
                    CurrentRow["OA_CityID"] = 0;
                    CurrentRow["City"] = "";
                    CurrentRow["OA_CountryID"] = 0;
                    CurrentRow["Country"] = "";
                }
                MyBanks = null;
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
        /// Looks the country up by name and sets OA_CountryID and the stored spelling. A blank or
        /// unknown name sets the ID to 0 and clears the name.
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
                MyBanks = null;
            }
            else
            {
                CurrentRow["OA_CountryID"] = 0;
                CurrentRow["Country"] = "";
            }
        }

       /// <summary>
       /// Looks the accounting account up by ID and fills its number and name. An ID of 0 or an
       /// unknown ID clears both.
       /// </summary>
       private void SetOA_AccountsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int newValue = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (newValue != 0)
            {
                MyAccount = new Account();
                if (MyAccount.GetByID(newValue, ActiveDatabase))
                {
                    CurrentRow["Related accounting account"] = MyAccount.AccountNumber;
                    CurrentRow["Related accounting name"] = MyAccount.AccountName;
                }
                else
                {
                    CurrentRow["Related accounting account"] = "";
                    CurrentRow["Related accounting name"] = "";
                }
                MyAccount = null;
            }
            else
            {
                CurrentRow["Related accounting account"] = "";
                CurrentRow["Related accounting name"] = "";
            }
        }

        /// <summary>
        /// Looks the accounting account up by account number. On a match it fills OA_AccountsID and
        /// the name. A blank or unknown number sets the ID to 0, which the bank account sync stores
        /// as DBNull.
        /// </summary>
        private void SetOA_AccountsCode(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue.Trim() != "")
            {
                MyAccount = new Account();
                if (MyAccount.Get(NewValue, ActiveDatabase))
                {
                    CurrentRow["OA_AccountsID"] = MyAccount.ID;
                    CurrentRow["Related accounting name"] = MyAccount.AccountName;
                }
                else
                {
                    CurrentRow["OA_AccountsID"] = 0;
                    CurrentRow["Related accounting name"] = "";
                }
                MyAccount = null;
            }
            else
            {
                CurrentRow["OA_AccountsID"] = 0;
                CurrentRow["Related accounting name"] = "";
            }
        }
        #endregion

        #region "Properties section"

        /// <summary>
        /// Read-only, and always 1 once set by any of the loading or saving methods.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// The getter returns the name loaded by Get or accepted by the setter.
        /// </summary>
        public string CityName
        {
            get { return _CityName; }
            set
            {
                // The ID is cleared first, so a blank or unknown name leaves OA_CityID at 0, which
                // SetProperties saves as DBNull. _CityName keeps its previous text in that case.
                OA_CityID = 0;
                if (value.Trim() == "") return;
                // Looks the ID up by trimmed name, with apostrophes doubled for the SQL literal.
                // ActiveDatabase must already be set by Get.
                string GetIntValue = MyDORVOTRO_Tools.GetValue("OA_CityID", "OA_City", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An empty result counts as not found: error 51147 is logged and the setter
                // returns without changing the name.
                if (GetIntValue == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CityName", "DORVOTRO_Accounting", 0);
                    return;
                }
                // Only a name that was found is stored, trimmed, together with its parsed ID.
                _CityName = value.Trim();
                OA_CityID = MyDORVOTRO_Tools.GetIntValue(GetIntValue);
            }
        }

        /// <summary>
        /// Works like CityName against OA_Country. A blank or unknown name leaves OA_CountryID at
        /// 0, and an unknown name also logs error 51147.
        /// </summary>
        public string CountryName
        {
            get { return _CountryName; }
            set
            {
                OA_CountryID = 0;
                if (value.Trim() == "") return;
                string GetIntValue = MyDORVOTRO_Tools.GetValue("OA_CountryID", "OA_Country", "Name = N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (GetIntValue == "")
                {
                    ActiveDatabase.ErrorAdd(51147, "", "[" + value.Trim() + "] <T>Record is not in table.</T>", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CountryName", "DORVOTRO_Accounting", 0);
                    return;
                }
                _CountryName = value.Trim();
                OA_CountryID = MyDORVOTRO_Tools.GetIntValue(GetIntValue);
            }
        }

        #endregion "Properties section"
    }
}

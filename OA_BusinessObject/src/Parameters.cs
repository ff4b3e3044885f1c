/*
 * Loads the single system-parameters row from the OA_Parameters table and its ViewOA_Parameters
 * view, exposes its values as properties and writes the editable ones back. Get stores the
 * database and reads both sources in one call into WorkingDataTable. Index 0 is the updatable
 * table and index 1 is the read-only view that supplies display text and images. Update copies the
 * fields back into row 0, checks permission and values, then saves inside a transaction that is
 * rolled back on failure. ClearLog and ClearCreateAndLastUpdateDateTimeInTransactions are
 * administrator-only SQL commands on whatever database is passed in.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

using System.IO;
using System.Runtime.InteropServices;
using OA_BusinessObject;
using GalmeBex;

namespace OA_BusinessObject
{
    using GalmeBex;

    [ComVisible(true)]
    public class Parameters
    {
        /// <summary>
        /// Set only by Get. Update and every pass-through property below dereference it, so Get
        /// must run first.
        /// </summary>
        private DataBase ActiveDatabase;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Starts as an empty table. After Get it is the same object as WorkingDataTable[0], so
        /// values written by SetProperties land in the table that SaveOneToManyDataToDatabase
        /// saves.
        /// </summary>
        private System.Data.DataTable DataTable_ = new System.Data.DataTable();
        /// <summary>
        /// Defaults to 10. Get overwrites it only when the column exists, and raises stored values
        /// below 10 back to 10.
        /// </summary>
        public int ComboButtonListItemsCount = 10;
        public string ViewName = "ViewOA_Parameters";
        public string TableName = "OA_Parameters";
        public string IDFieldName = "OA_ParametersID";

        /// <summary>
        /// Set by GetProperties. Update passes it to the permission check and, through GetHashCode
        /// (an enum's numeric value), as the action code for the save.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        
        private int _ID;
        private int _RegisterCurrenciesID;
        private int _RegisterCurrenciesID2;
        private int _RegisterCostCentreID;
        private int _RegisterCostUnitID;
        private string _RegisterCurrency;
        private string _RegisterCurrency2;
        private string _RegisterCurrencyName;
        private string _RegisterCurrencyName2;
        private string _RegisterCostCentre;
        private int _DatabaseType;
        private int _DatabaseLanguage;
        private byte[] _RegisterCurrencyImage;
        private byte[] _RegisterCurrencyImage2;
        private int _Major;
        private int _Minor;
        private int _Revision;
        private int _BuildNumber;

        public bool MakeActionLog;
        public bool SetTransactionCreateAndLastUpdateDateTime;

        /// <summary>
        /// Filled by reference in DB_BeginTransaction and handed unchanged to the matching commit
        /// or rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;
        
        /// <summary>
        /// Runs in parallel with WorkingDataTable: entry 0 describes the updatable table and entry
        /// 1 the view.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private System.Data.DataTable[] WorkingDataTable;

        public int Major { get { return _Major; } }
        public int Minor { get { return _Minor; } }
        public int Revision { get { return _Revision; } }
        public int BuildNumber { get { return _BuildNumber; } }

        /// <summary>
        /// Keeps the database for later calls, then loads the row with the update action, so a
        /// following Update saves rather than inserts.
        /// </summary>
        public bool Get(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;

            // Returns false before the arrays are rebuilt, so fields from any earlier load are
            // left as they were.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // Both arrays are recreated on every call, so calling Get again reloads fresh data
            // rather than reusing old tables.
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2]; ;
            WorkingDataTable = new System.Data.DataTable[2];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // The view uses the same ID field as the table. TableIsNotForUpdate marks it so the
            // save does not write to the view.
            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase
                   (1, //Insert,Update,Retrieve,Delete no filter
                    MySaveDataToDatabase, //pSaveDataToDatabase,
                    WorkingDataTable,//pWorkingDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, // CompactEdition connection
                    ActiveDatabase.DBConnection, ActiveDatabase.oTrans, // Standart Edition connection
                    ActiveDatabase.CommandTimeout)) //pCommandTimeout)
            {
                // The tool's error number, description and failing command are copied into the
                // database's error list before returning false.
                ActiveDatabase.ErrorAdd(
                     MyDORVOTRO_Tools.ErrorNumber,
                     "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "GetProperties",
                    "DORVOTRO_Accounting", 0);

                return false;
            }

           
            DataTable_ = WorkingDataTable[0];

            // With no rows, every field keeps its previous or default value and the method still
            // returns true.
            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                _RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RegisterCurrenciesID"].ToString());
                _RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RegisterCurrenciesID2"].ToString().Trim());
                _RegisterCostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
                _RegisterCostUnitID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostUnitID"].ToString().Trim());
                MakeActionLog = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["MakeActionLog"].ToString().Trim());
                SetTransactionCreateAndLastUpdateDateTime = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["SetTransactionCreateAndLastUpdateDateTime"].ToString().Trim());

                // Reads the same table and row as DataTable_, just through the array.
                _DatabaseType = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["DatabaseType"].ToString());

                _DatabaseLanguage = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0]["DatabaseLanguage"].ToString());

                // Display values come from row 0 of the view. Indexing Rows[0] requires the view
                // to return a row whenever the table does.
                _RegisterCurrency = WorkingDataTable[1].Rows[0]["Register currency"].ToString();
                _RegisterCurrency2 = WorkingDataTable[1].Rows[0]["Register currency2"].ToString();
                _RegisterCostCentre = WorkingDataTable[1].Rows[0]["Cost centre"].ToString();

                _RegisterCurrencyName = WorkingDataTable[1].Rows[0]["Register currency name"].ToString();
                _RegisterCurrencyName2 = WorkingDataTable[1].Rows[0]["Register currency name2"].ToString();

                // The cast is only attempted when the value is not DBNull, because casting DBNull
                // to byte[] throws. A null image leaves the field as it was, which is null on a
                // first load.
                if (!DBNull.Value.Equals(WorkingDataTable[1].Rows[0]["Register currency image"]))
                {
                    _RegisterCurrencyImage = (byte[])WorkingDataTable[1].Rows[0]["Register currency image"];
                }
                if (!DBNull.Value.Equals(WorkingDataTable[1].Rows[0]["Register currency image2"]))
                {
                    _RegisterCurrencyImage2 = (byte[])WorkingDataTable[1].Rows[0]["Register currency image2"];
                }

                _Major = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Major"].ToString());
                _Minor = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Minor"].ToString());
                _Revision = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["Revision"].ToString());
                _BuildNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["BuildNumber"].ToString());
                // The column is optional. If it is missing, the value stays at 10. A stored 4
                // becomes 10, and a stored 25 stays 25.
                if(MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(DataTable_, "ComboButtonListItemsCount"))
                {
                    this.ComboButtonListItemsCount = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ComboButtonListItemsCount"].ToString());
                    if (this.ComboButtonListItemsCount < 10) 
                    {
                        this.ComboButtonListItemsCount = 10;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Deletes every row of OA_Log after an administrator check. It uses the passed database
        /// rather than ActiveDatabase, so it works without Get, but then _ID is still 0.
        /// </summary>
        public bool ClearLog(OA_BusinessObject.DataBase pActiveDatabase)
        {
            if (pActiveDatabase.UserIsAdministrator == false)
            {
                pActiveDatabase.ErrorAdd(
                 51189,
                 "",
                "<T>Clear existing system log.</T>",
                "",
                ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                this.GetType().Name,
                "ClearLog",
                "DORVOTRO_Administrate", 0);

                return false;
            }

            // The trailing arguments hand RunSQLCommand the action-log setting, both transactions,
            // the user ID, class name, table name and record ID.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_Log]",
                    pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout,
                    pActiveDatabase.MakeActionLog,
                    pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 
                    pActiveDatabase.OA_UsersID, this.GetType().Name, "OA_Parameters", this._ID);


            return true;
        }

        /// <summary>
        /// Same administrator check as ClearLog. It then nulls CreateDate and LastUpdateDate on
        /// every OA_Transactions row, because the UPDATE has no WHERE clause.
        /// </summary>
        public bool ClearCreateAndLastUpdateDateTimeInTransactions(OA_BusinessObject.DataBase pActiveDatabase)
        {
            if (pActiveDatabase.UserIsAdministrator == false)
            {
                pActiveDatabase.ErrorAdd(
                 51189,
                 "",
                "<T>Clear create and last update datetime in existing transactions.</T>",
                "",
                ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                this.GetType().Name,
                "ClearLog",
                "DORVOTRO_Administrate", 0);

                return false;
            }
            
            MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] "
                    + "SET [CreateDate]=Null,[LastUpdateDate]=Null",
                   pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout,
                   pActiveDatabase.MakeActionLog,
                   pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, pActiveDatabase.OA_UsersID, this.GetType().Name, "OA_Parameters", this._ID);


            return true;
        }

        /// <summary>
        /// Order matters: administrator check, copy fields into the row, permission check, value
        /// check, then the transactional save. Requires a prior Get that loaded a row, since
        /// SetProperties indexes Rows[0].
        /// </summary>
        public bool Update()
        {
            if (ActiveDatabase.UserIsAdministrator == false)
            {
                ActiveDatabase.ErrorAdd(
                 51189,
                 "",
                "<T>System parameters</T>",
                "",
                ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                this.GetType().Name,
                "Update",
                "DORVOTRO_Administrate", 0);

                return false;
            }

            // Runs before IsActionEnable so the permission check and the save both see the edited
            // row in DataTable_.
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Validation runs before the transaction opens, so a rejected value leaves nothing to
            // roll back.
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }


            // The new transaction is stored by reference in ActiveDatabase.oCeTrans or oTrans,
            // which the save, commit and rollback calls below read.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout);

            // Applies view permissions to both struct entries for this action before they are used
            // in the save.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            

            // _ID is passed by reference, so the save can change it. WorkingDataTable carries both
            // the edited table and the view entry marked not for update.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(
                 UpdateAction.GetHashCode(),
                ref _ID,
                -1,
                "Code",
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, // CompactEdition connection
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, // Standart Edition connection
                ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
                
                
            {
                // Rollback happens before the error is recorded, so the database transaction is
                // closed even though the method then returns false.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans ,
                    ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd( MyDORVOTRO_Tools.ErrorNumber,
                    "Error!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "DBUpdateAction",
                    "DORVOTRO_Administrate", 0);


                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans ,
                ref ActiveDatabase.oTrans);
            
            // Re-reads the ID from the saved row after commit, so ID reflects what the row now
            // holds.
            _ID = MyDORVOTRO_Tools.GetIntValue( DataTable_.Rows[0][IDFieldName].ToString());
            
            return true;

        }

        /// <summary>
        /// Writes back only the four IDs, the two flags and the optional list count. The currency
        /// texts, cost-centre text and images are never written, so their setters do not persist.
        /// </summary>
        private void SetProperties()
        {

            DataTable_.Rows[0]["RegisterCurrenciesID"] = _RegisterCurrenciesID;
            DataTable_.Rows[0]["RegisterCurrenciesID2"] = _RegisterCurrenciesID2;
            DataTable_.Rows[0]["OA_CostCentreID"] = _RegisterCostCentreID;
            DataTable_.Rows[0]["OA_CostUnitID"] = _RegisterCostUnitID;
            DataTable_.Rows[0]["MakeActionLog"] = this.MakeActionLog;
            DataTable_.Rows[0]["SetTransactionCreateAndLastUpdateDateTime"] = this.SetTransactionCreateAndLastUpdateDateTime;
            if (MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(DataTable_, "ComboButtonListItemsCount"))
            {
                DataTable_.Rows[0]["ComboButtonListItemsCount"] = this.ComboButtonListItemsCount;
            }
        }

        /// <summary>
        /// Checks only ComboButtonListItemsCount and reports a permission-type error. For example,
        /// 9 is rejected and 10 passes.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (this.ComboButtonListItemsCount < 10)
            {
                ActiveDatabase.ErrorAdd(
                 51218,
                 "",
                "ComboButtonListItemsCount must be more than 10",
                "",
                ErrorTypeENUM.ErrorType_Permission,
                Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                this.GetType().Name,
                "CheckProperties",
                "DORVOTRO_Accounting", 0);
                return false;
            }
        
            return true;
        }

        /// <summary>
        /// Read-only values filled by Get. They remain 0 if no row was loaded.
        /// </summary>
        public int ID { get { return _ID; } }
        public int DatabaseType { get { return _DatabaseType; } }
        public int DatabaseLanguage { get { return _DatabaseLanguage; } }

        public int RegisterCurrenciesID { get { return _RegisterCurrenciesID; } set { _RegisterCurrenciesID = value; } }
        public int RegisterCurrenciesID2 { get { return _RegisterCurrenciesID2; } set { _RegisterCurrenciesID2 = value; } }
        public int RegisterCostCentreID { get { return _RegisterCostCentreID; } set { _RegisterCostCentreID = value; } }
        public int RegisterCostUnitID { get { return _RegisterCostUnitID; } set { _RegisterCostUnitID = value; } }
        /// <summary>
        /// These setters change only the in-memory value. SetProperties ignores them, so Update
        /// does not save them.
        /// </summary>
        public string RegisterCurrency { get { return _RegisterCurrency; } set { _RegisterCurrency = value; } }
        public string RegisterCurrency2 { get { return _RegisterCurrency2; } set { _RegisterCurrency2 = value; } }
        public string RegisterCostCentre { get { return _RegisterCostCentre; } set { _RegisterCostCentre = value; } }
        public string RegisterCurrencyName { get { return _RegisterCurrencyName; } set { _RegisterCurrencyName = value; } }
        public string RegisterCurrencyName2 { get { return _RegisterCurrencyName2; } set { _RegisterCurrencyName2 = value; } }

        /// <summary>
        /// Null until Get reads a non-null image from the view.
        /// </summary>
        public byte[] RegisterCurrencyImage { get { return _RegisterCurrencyImage; } }
        public byte[] RegisterCurrencyImage2 { get { return _RegisterCurrencyImage2; } }

        /// <summary>
        /// Pass-throughs to ActiveDatabase. They throw NullReferenceException if Get has not run.
        /// </summary>
        public int OA_UsersID { get { return ActiveDatabase.OA_UsersID; } }
        public string UserName { get { return ActiveDatabase.OA_UserName; } }
        public bool UserIsAdministrator { get { return ActiveDatabase.UserIsAdministrator; } }
        public string DatabaseName { get { return ActiveDatabase.DatabaseName; } }
        public string DataBaseLanguage { get { return ActiveDatabase.DatabaseLanguage; } }

        public int LicenseManagerialAccounting { get { return ActiveDatabase.LicenseManagerialAccounting; } }
        public int LicenseManufacturing { get { return ActiveDatabase.LicenseManufacturing; } }
        public int LicenseProgramming { get { return ActiveDatabase.LicenseProgramming; } }
        public int LicenseCreateTablesAndViews { get { return ActiveDatabase.LicenseCreateTablesAndViews; } }
        /// <summary>
        /// Returned as the enum's numeric value through GetHashCode.
        /// </summary>
        public int LicenseType { get { return ActiveDatabase.LicenseType.GetHashCode(); } }

        public DateTime LicensePurchaseDate { get { return ActiveDatabase.HASPDate; } }
    }
}

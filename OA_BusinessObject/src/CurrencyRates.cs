/*
 * Reads, creates, updates and deletes rows of the OA_Rates table, each giving a currency's rate
 * for a date, and fills list tables from the ViewOA_Rates view. All SQL runs through a
 * DORVOTRO_Tools instance on the connections and transactions of a DataBase object. A load call
 * (Get, GetByID, GetRate, AddNew or Delete) stores the DataBase in ActiveDatabase and builds
 * MySaveDataToDatabase and WorkingDataTable. Update then copies the public fields into DataTable_,
 * which is WorkingDataTable[0], and saves those same arrays in a transaction. GetCrossRate chains
 * GetRate calls, so each call replaces the loaded record, and ListRefresh works on list arrays
 * that ListFillData must build first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace OA_BusinessObject
{
    /// <summary>
    /// One instance holds one loaded rate at a time, because every load method overwrites the same
    /// private fields and arrays, so values needed from two rates have to be copied out between
    /// calls or kept in two instances.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CurrencyRates
    {
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Null until a method taking a DataBase assigns it; the Currency_ and OA_CurrenciesID
        /// setters query through it, so they work only after a call such as Get, GetByID, GetRate
        /// or AddNew.
        /// </summary>
        DataBase ActiveDatabase;
        /// <summary>
        /// After a load this refers to the same table as WorkingDataTable[0], so SetProperties
        /// writes straight into the rows that the save call later reads.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Set by the load methods and read by Update, which passes it to both the permission check
        /// and the save call, so a record prepared by AddNew is saved with the Addnew action and
        /// one read by Get with the Update action.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;

        /// <summary>
        /// ViewName is used for permission checks and list reads, TableName for reading and saving
        /// the single record, and IDFieldName is the key column in both.
        /// </summary>
        public string ViewName = "ViewOA_Rates";
        public string TableName = "OA_Rates";
        public string IDFieldName = "OA_RatesID";

        private int _ID;
        private string _Currency_;
        private int _OA_CurrenciesID;
        /// <summary>
        /// Валюта - буквени трицифрен код - ISO 4217
        /// </summary>
        public string Currency_
        {
            get { return _Currency_; }
            set
            {
                // Both fields are cleared before the lookup, so a code with no OA_Currencies row
                // leaves Currency_ as "" and OA_CurrenciesID as 0 instead of the previous pair;
                // single quotes are doubled first, so O'X is sent as N'O''X'.
                _Currency_ = ""; 
                _OA_CurrenciesID=0;
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase(@"SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.ToString().Replace("'", "''") + @"'", dt,
                                                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // Only a found row sets both fields, which keeps the code and its ID in step;
                    // the code is stored as passed in, not as read from the table.
                    _OA_CurrenciesID=MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CurrenciesID"].ToString());
                    _Currency_ = value;
                }
            }
        }
        /// <summary>
        /// Код поредност на валутата - ISO 4217
        /// </summary>
        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            set
            {
                // The same pairing as the Currency_ setter in the other direction: an ID with no
                // row leaves both fields empty, and a found ID also sets the code read from the
                // table.
                _Currency_ = ""; 
                _OA_CurrenciesID = 0;
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase(@"SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(), dt,
                                                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    _Currency_ = MyDORVOTRO_Tools.GetStringValue(dt.Rows[0]["Currency"].ToString());
                    _OA_CurrenciesID = value;
                }
            }
        }
        /// <summary>
        /// Уникален код
        /// </summary>
        public int ID
        {
            // Read-only from outside; it is set by Get, GetByID and Delete, by the row a load
            // finds, and by the key read back at the end of Update.
            get { return _ID; }
        }
        /// <summary>
        /// Name and Image are filled from the OA_Currencies row in getCurrencyInfo;
        /// ClearPublicVariables does not reset them, and Image is assigned only when the column is
        /// not DBNull.
        /// </summary>
        public string Name;
        public byte[] Image;
        public DateTime RateDate;
        /// <summary>
        /// Rate is the value of NumberOfUnits units of the currency and Rate2 that of
        /// NumberOfUnits2 units; the Currency* properties below divide them down to one unit.
        /// </summary>
        public int NumberOfUnits;
        public int NumberOfUnits2;
        public double Rate;
        public double Rate2;
        public double RateSale;
        public double RateBuy;

        public double CurrencyRate
        {
            // Per-unit rate: Rate 195.583 with NumberOfUnits 100 gives 1.95583, while zero units
            // returns Rate undivided rather than dividing by zero.
            get { return NumberOfUnits == 0 ? Rate : Rate / NumberOfUnits; }
        }
        public double CurrencyRateSale
        {
            get { return NumberOfUnits == 0 ? RateSale : RateSale / NumberOfUnits; }
        }
        public double CurrencyRateBuy
        {
            get { return NumberOfUnits == 0 ? RateBuy : RateBuy / NumberOfUnits; }
        }

        public double CurrencyRate2
        {
            // Uses the second unit count, so Rate2 600 with NumberOfUnits2 1000 gives 0.6 whatever
            // NumberOfUnits holds.
            get { return NumberOfUnits2 == 0 ? Rate2 : Rate2 / NumberOfUnits2; }
        }

        /// <summary>
        /// The list methods keep their own struct and table arrays, so filling a list does not
        /// replace the record held in MySaveDataToDatabase and WorkingDataTable.
        /// </summary>
        GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Both adapters are passed by reference to ReadDataFromDatabase in ListRefresh, so
        /// whatever it assigns stays with the instance between refreshes.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction through ref and handed to the matching commit or rollback
        /// call, so both act on the same transaction state.
        /// </summary>
        bool IsExternalDBTransaction;


        /// <summary>
        /// Изважда курса на валута
        /// </summary>
        /// <param name="pCurrency">Буквени трицифрен код - ISO 4217</param>
        /// <param name="pRateDate">Дата на курса</param>
        public double GetRate(string pCurrency, System.DateTime pRateDate, DataBase pActiveDataBase)
        {
            // The backing field is set directly, bypassing the Currency_ setter, so no lookup runs
            // and ActiveDatabase need not be assigned yet; the time of day is dropped before the
            // search.
            _Currency_ = pCurrency;
            RateDate = pRateDate.Date;
            ActiveDatabase = pActiveDataBase;

            // Reading by currency picks the latest rate dated on or before RateDate; the raw Rate,
            // not the per-unit CurrencyRate, is returned, and 0 means no row or no read
            // permission.
            if (GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, false))
            {
                return Rate;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the CurrencyRate of pFromCurrency divided by that of pToCurrency, with the
        /// register currency counting as 1; for example 1.95583 and 1.5 give about 1.30389. Strings
        /// are compared exactly, so case must match, 0 means a needed rate was missing, and
        /// afterwards the instance holds the last currency loaded.
        /// </summary>
        public double GetCrossRate(System.DateTime Date, string pFromCurrency, string pToCurrency, DataBase pActiveDatabase)
        {
            if (pFromCurrency == pToCurrency)
            {
                return 1;
            }

            if (pFromCurrency == pActiveDatabase.RegisterCurrency)
            {
                // The value is taken from CurrencyRate right after GetRate loads the row; a
                // per-unit rate of 2.0 for pToCurrency gives 0.5, and a missing rate falls through
                // to the final return of 0.
                double Rate2value = GetRate(pToCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0;

                if (Rate2value != 0)
                {
                    return 1 / Rate2value;
                }

            }
            else if (pToCurrency == pActiveDatabase.RegisterCurrency)
            {
                // Here the result is just the per-unit rate of pFromCurrency, or 0 when it has
                // none.
                return GetRate(pFromCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0;
            }
            else
            {
                // The divisor is captured before the second GetRate, because that call overwrites
                // CurrencyRate with the row of pFromCurrency.
                double Rate2value = GetRate(pToCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0;
                if (Rate2value != 0)
                {
                    return (GetRate(pFromCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0) / Rate2value;
                }
            }

            return 0;
        }
        #region "Get, AddNew"
        /// <summary>
        /// Зареждане на параматрите 
        /// </summary>
        /// <returns> Вярно или Невярно</returns>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID do the same: set the key and database, then read that rate row and
            // its currency with the Update action, returning false if the row is missing or
            // unreadable.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Зареждане на детайлна информация
        /// </summary>
        /// <param name="pID">Уникален код</param>
        /// <returns> Вярно или Невярно</returns>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Loads one rate row and its currency row, by _ID when GetnfoByID is true, otherwise by
        /// _Currency_ and RateDate, and copies them into the public fields.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction, bool GetnfoByID)
        {
            UpdateAction = pUpdateAction;
            // By ID, _ID is kept and the currency code cleared; by currency, the code is kept and
            // _ID cleared; the rate fields return to their defaults either way.
            ClearPublicVariables(GetnfoByID);
            // Without read permission the method returns false with the defaults just set.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetnfoByID)
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // The latest rate on or before RateDate wins: with rows dated the 1st and the
                // 10th, a RateDate of the 5th gives the 1st, and a RateDate before the 1st gives
                // no row.
                MySaveDataToDatabase[0].SQL_SELECT_String = "SELECT TOP(1) * FROM " + TableName + @" WHERE OA_CurrenciesID IN (SELECT OA_CurrenciesID FROM OA_Currencies WHERE Currency=N'" + _Currency_.Replace("'","''") + @"') AND Date <= " + MyDORVOTRO_Tools.SQLDateTime(RateDate, true) + @" ORDER BY [Date] DESC";
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "OA_Currencies";
            MySaveDataToDatabase[1].ID_FieldName = "OA_CurrenciesID";
            if (GetnfoByID)
            {
                // The currency row is found through the rate row's OA_CurrenciesID, since the
                // currency code is not known yet when loading by ID.
                MySaveDataToDatabase[1].WHERE_String = "WHERE OA_CurrenciesID IN (SELECT OA_CurrenciesID FROM OA_Rates WHERE " + IDFieldName + " = " + _ID + ")";
            }
            else
            {
                MySaveDataToDatabase[1].WHERE_String = "WHERE Currency=N'" + MyDORVOTRO_Tools.GetStringValue(_Currency_).Replace("'", "''") + "'";
            }
            // The currency entry is flagged TableIsNotForUpdate; the whole array is later passed
            // unchanged to SaveOneToManyDataToDatabase by Update and Delete.
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // A failed read is logged on ActiveDatabase with the helper's error number, text
                // and command, and the method returns false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                getCurrencyInfo();
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            // An empty result counts as failure for every action except Addnew.
            if (UpdateAction != GalmeBex.ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
                return false;

            if (DataTable_.Rows.Count >= 0)
            {
                // The two side rates use different column names: SaleRate fills RateSale and
                // BuyRate fills RateBuy. The date goes through ToString and DateTime.Parse, both
                // of which use the current culture.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                RateDate = DateTime.Parse(DataTable_.Rows[0]["Date"].ToString());
                NumberOfUnits = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumberOfUnits"].ToString());
                NumberOfUnits2 = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumberOfUnits2"].ToString());
                Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString(), 8);
                Rate2 = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate2"].ToString(), 8);
                RateSale = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["SaleRate"].ToString(), 8);
                RateBuy = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["BuyRate"].ToString(), 8);
            }
            // Sets _Currency_, _OA_CurrenciesID and Name from the currency row, so a record loaded
            // by ID carries the currency ID that SetProperties writes back.
            getCurrencyInfo();
            return true;
        }
        private void getCurrencyInfo()
        {
            // Without a currency row these fields keep what ClearPublicVariables or an earlier
            // load left; the ID is read with int.Parse, which throws on a non-numeric value.
            if (WorkingDataTable[1].Rows.Count > 0)
            {
                _Currency_ = WorkingDataTable[1].Rows[0]["Currency"].ToString().Trim();
                _OA_CurrenciesID = int.Parse(WorkingDataTable[1].Rows[0]["OA_CurrenciesID"].ToString().Trim());
                Name = WorkingDataTable[1].Rows[0]["Name"].ToString().Trim();
                if (!DBNull.Value.Equals(WorkingDataTable[1].Rows[0]["Image"]))
                {
                    Image = (byte[])WorkingDataTable[1].Rows[0]["Image"];
                }
            }
        }
        /// <summary>
        /// Подготовка за добавяне на нов курс
        /// </summary>
        /// <returns> Вярно или Невярно</returns>
        public bool AddNew(DataBase pActiveDataBase)
        {
            // After this the caller sets Currency_ or OA_CurrenciesID and the rate fields, then
            // calls Update; the setters can run because ActiveDatabase is now assigned.
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }
        #endregion
        #region "Дейности по промяна и създаване/изтриване на курс"
        /// <summary>
        /// Изчиства значенията на публичните променливи
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            // The flag mirrors GetProperties: true clears the currency code and keeps _ID, false
            // clears _ID and keeps the code.
            if (GetValueByID)
            {
                _Currency_ = "";
            }
            else
            {
                _ID = 0;
            }
                // The defaults give one unit at Rate 1, so CurrencyRate is 1 until a row is read,
                // while Rate2, RateSale and RateBuy start at 0.
                NumberOfUnits = 1;
            NumberOfUnits2 = 1;
            Rate = 1;
            Rate2 = 0;
            RateSale = 0;
            RateBuy = 0;
        }

        /// <summary>
        /// Подготовка за добавяне на нови данни
        /// </summary>
        /// <returns> Вярно или Невярно</returns>
        bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            // Sets the Addnew action so Update saves a new record, and RateDate defaults to today.
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetAccountInfoByID);
            RateDate = DateTime.Now.Date;

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reading with key 0 returns the table's columns with no rows as long as no record has
            // ID 0; only one struct entry is built, so no currency row is read here.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            return true;
        }
        private void SetProperties()
        {
            // Copies every editable field into row 0 of DataTable_; Update calls this first so the
            // permission check sees the new values.
            DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            DataTable_.Rows[0]["Date"] = RateDate;
            DataTable_.Rows[0]["NumberOfUnits"] = NumberOfUnits;
            DataTable_.Rows[0]["NumberOfUnits2"] = NumberOfUnits2;
            // The register currency always gets Rate 1 and the second register currency always
            // gets Rate2 1, whatever the fields hold; saving the register currency with Rate 1.2
            // stores 1.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
                DataTable_.Rows[0]["Rate"] = 1;
            else
                DataTable_.Rows[0]["Rate"] = Rate;
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID2)
                DataTable_.Rows[0]["Rate2"] = 1;
            else
                DataTable_.Rows[0]["Rate2"] = Rate2;
            DataTable_.Rows[0]["SaleRate"] = RateSale;
            DataTable_.Rows[0]["BuyRate"] = RateBuy;
        }

        private void RecalculateSeconRate()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase(@"SELECT TOP (1) [NumberOfUnits],[Rate] FROM [OA_Rates] WHERE [Date]<='" + MyDORVOTRO_Tools.SQLDate(RateDate) + @"' AND [OA_CurrenciesID]=" + ActiveDatabase.RegisterCurrenciesID2.ToString(), dt,
                                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (dt.Rows.Count > 0)
            { 
            }
        }
        /// <summary>
        /// Прави промени в данните за курса и ги записва в базата данни
        /// </summary>
        /// <returns>Вярно или Невярно</returns>
        public bool Update()
        {
            SetProperties();
            // The action permission and CheckProperties are tested before any transaction opens,
            // so a refusal needs no rollback.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Applies the view permission for the action to the struct array before it is saved.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // The helper receives _ID by reference along with the action-log flag and user ID from
            // ActiveDatabase; on failure the transaction is rolled back and the error text is
            // prefixed with this record's key and currency.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable,
                                                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                                        RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            //Преизчисляване на вторите курсове след срока на въвежданата дата
            Currency objCurrency = new Currency();
            if (!objCurrency.RecalculateSecondRate(RateDate, ActiveDatabase, this._OA_CurrenciesID))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                                        RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }

            // The key is read back from the saved row, so after adding a record ID holds the key
            // stored in that row.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }
        private string RecordVisualizer()
        {
            // Builds the error prefix, for example OA_RatesID=12 [EUR] followed by a newline.
            return IDFieldName + "=" + _ID.ToString()
                    + " [" + _Currency_
                    + "]\n";
        }
        /// <summary>
        /// Окончателно изтриване на един запис в БД
        /// </summary>
        /// <returns>Вярно или Невярно</returns>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // The record is read with the Delete action first, so a missing or unreadable ID
            // returns false before any permission check or transaction.
            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete, true))
                return false;

            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // The delete reuses the arrays GetProperties built, including the read-only currency
            // entry; a failure is rolled back and logged under the name RealDelete.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable,
                                                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                                                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!",
                                        MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            return true;
        }
        #endregion
        public bool ListFillData(DataBase pActiveDataBase,ref DataTable RateListDataTable, GalmeBex.DPCCstruct pDPCCstruct, ref DataTable CurrencyImageDataTable, 
                                 int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            // Sets up two list reads, rows of ViewOA_Rates and the ID and Image of every currency,
            // then runs ListRefresh, where the WHERE string set here is replaced by the one built
            // from the filter.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTableForList = new DataTable[2]; 
            
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            MySaveDataToDatabaseForList[1].TableName = "OA_Currencies";
            MySaveDataToDatabaseForList[1].ID_FieldName = "OA_CurrenciesID";
            MySaveDataToDatabaseForList[1].SQL_SELECT_String = @"SELECT [OA_CurrenciesID],[Image] FROM [OA_Currencies]";
            MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

            return ListRefresh(ref RateListDataTable, pDPCCstruct, ref CurrencyImageDataTable, Filter_String, SORT_String);

        }
        public bool ListRefresh(ref DataTable ListDataTable, GalmeBex.DPCCstruct pDPCCstruct, ref DataTable CurrencyImageDataTable, string Filter_String, string SORT_String)
        {
            // Needs the arrays that ListFillData builds; it can be called again with new sorting
            // or filters to reload the same two tables.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            if (ActiveDatabase.IsTableReadable(TableName,ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, ConstrucesRateSELECT(pDPCCstruct, Filter_String), -1);
            }
            else
            {
                // A user without read permission gets the query with condition 1=2, which returns
                // the columns and no rows.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                        MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                        "ListRefresh", "DORVOTRO_Accounting", 0);
                // After a failed read the query is repeated with 1=2 and no ordering, so the
                // caller still receives a table with the list's columns; the method returns false
                // and the image table is left as it was.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            CurrencyImageDataTable = WorkingDataTableForList[1];
            return true;
        }

        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes the row of ListDataTable whose key equals ID_Values; the ActiveDatabase
            // parameter supplies the connections and does not change the instance's field.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable dt = new DataTable();
            DataTable dt1 = new DataTable();

            // Only the rate table is returned; the image table and the success flag from
            // ListFillData are dropped.
            ListFillData(pActiveDataBase, ref dt, pDPCC.Structure, ref dt1, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return dt;
        }
        private string ConstrucesRateSELECT(GalmeBex.DPCCstruct pDPCCstruct, string Filter_String)
        {
            string sReturnString = Filter_String;
            // The start date is inclusive and the end date exclusive, so a range ending on the 1st
            // leaves out that day's rates; CurrenciesIDs is inserted as given inside IN (...).
            sReturnString = @" [ViewOA_Rates].[Date] >= " + MyDORVOTRO_Tools.SQLDate(pDPCCstruct.DiapazonStartDate) + @" AND [ViewOA_Rates].[Date] <" + MyDORVOTRO_Tools.SQLDate(pDPCCstruct.DiapazonEndDate);
            if (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "")
                sReturnString += @" AND [ViewOA_Rates].[OA_CurrenciesID] IN (" + pDPCCstruct.CurrenciesIDs + ")";

            // A filter that starts with WHERE in any case loses that word, so " where Rate>1" adds
            // AND (Rate>1); the length check guarantees six characters for the Substring call.
            if (Filter_String.TrimStart().Length > 5 && Filter_String.TrimStart().Substring(0, 6).ToUpper() == "WHERE ")
            {
                sReturnString += " AND (" + Filter_String.TrimStart().Substring(6).Trim() + ")";
                return sReturnString;
            }
            else
            {
                // Any other non-blank filter is appended whole in parentheses, and a blank one
                // adds nothing.
                if (Filter_String.Trim().Length > 0)
                    sReturnString += @" AND (" + Filter_String.Trim() + ")" ;
            }
            return sReturnString;
        }
    }
}

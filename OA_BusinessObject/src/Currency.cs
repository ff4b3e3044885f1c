using System;
using GalmeBex;
using System.Data;
using System.Linq;
using System.Reflection;

namespace OA_BusinessObject
{
		/// <summary>
		/// ComVisible(true) exposes this public class and its public fields and methods to COM
		/// clients, so renaming or re-typing a public member also affects callers outside .NET.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(true)]
        public class Currency
        {
		
		 // Local variables for data engine
                DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
                /// <summary>
                /// Set by the public entry points that take a DataBase, except
                /// ListSynchronizeOneRecord, RecalculateSecondRate and the GetRate/GetCrossRate
                /// family, which use their parameter instead. Update, ListRefresh and
                /// GetRateProperties read it without taking one, so a Get, AddNew, Delete or
                /// ListFillData call must come first.
                /// </summary>
                private DataBase ActiveDatabase = null;
            
                /// <summary>
                /// Action the cached record was loaded for: Get and GetByID set the update action,
                /// Delete the delete action and AddNew the add-new action. Update passes it to
                /// IsActionEnable and CheckProperties, and passes its integer value, via
                /// GetHashCode, to the save.
                /// </summary>
                public ActionTypeENUM UpdateAction;

                 /// <summary>
                 /// The cached currency record. After a read it is the same object as
                 /// WorkingDataTableForCurrency[0], so SetProperties writes the public fields
                 /// straight into the table that the save in Update and RealDelete receives.
                 /// </summary>
                 private DataTable DataTable_ = new DataTable();
                 private DataTable DataTableForCheckProps = new DataTable();
             
                 /// <summary>
                 /// Scratch table shared by the rate code. AddRateFieldsIntoCurrencyDT fills it
                 /// from an always-empty OA_Rates query, each GetRate call refills it with the
                 /// found rate row, and FillRates copies that row into the list right after
                 /// GetRate. No other rate lookup may therefore run between those two steps.
                 /// </summary>
                 private DataTable DTRateForOneCurrency = new DataTable();
          
		// Declared local variables
		        private Int32 _ID;
                private string _Currency_;
                public string Name;
                public Byte[] Image;
                /// <summary>
                /// Register currency IDs, loaded from the first OA_Parameters row by ListRefresh,
                /// PrepareRateforSave and RecalculateSecondRate, and otherwise copied from the
                /// DataBase context by GetRate while they are still 0. A currency whose ID matches
                /// one of them gets a rate of 1 in the matching rate column.
                /// </summary>
                public int RegisterCurrenciesID;
                public int RegisterCurrenciesID2;

		        /// <summary>
		        /// Two read specifications for the list. Entry 0 is the currency view with its
		        /// filter, sort and row limit, and entry 1 is the OA_Parameters table marked not
		        /// for update. WorkingDataTableForList receives one result table per entry, in the
		        /// same order.
		        /// </summary>
		        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
               
	            private DataTable[] WorkingDataTableForList = null;
                /// <summary>
                /// Adapters handed by ref to the list reads, so whatever adapter
                /// ReadDataFromDatabase stores in them is kept for the next ListRefresh on this
                /// instance.
                /// </summary>
                private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter = null;
                private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter = null;
                
                
                
                /// <summary>
                /// Single-entry read specification for one currency row, rebuilt by each Get,
                /// AddNew or Delete. Update and RealDelete save through the same array, so it must
                /// describe the row now cached in DataTable_.
                /// </summary>
                private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForCurrency;
                private DataTable[] WorkingDataTableForCurrency = null;
    
                /// <summary>
                /// Rate row table that PrepareRateforSave fills. It is WorkingDataTableForRate[0],
                /// so the row it edits or adds is the one Update then saves.
                /// </summary>
                private DataTable RateTable_ = new DataTable();
                                    
                /// <summary>
                /// Passed by ref to DB_BeginTransaction and afterwards to the matching rollback or
                /// commit, so each transaction end sees the value its begin left. Update,
                /// RealDelete and RecalculateSecondRate all share this one field.
                /// </summary>
                private Boolean IsExternalDBTransaction = false;
	
	    
		    public string ViewName = "ViewOA_Currencies";
            public string TableName  = "OA_Currencies";
            public string IDFieldName = "OA_CurrenciesID";
 
		// Enable field binding
              
                public Int32 OA_RatesID;
                /// <summary>
                /// Rate fields for one currency and date. GetRate resets them and then fills them
                /// from the newest stored rate, PrepareRateforSave writes them into a rate row, and
                /// the CurrencyRate properties divide Rate, RateSale, RateBuy and Rate2 by the
                /// matching unit count.
                /// </summary>
                public DateTime RateDate;
                public int NumberOfUnits;
                public int NumberOfUnits2;
                public double Rate;
                public double Rate2;
                public double RateSale;
                public double RateBuy;

                /// <summary>
                /// Rate save specification and tables built by PrepareRateforSave and used by
                /// Update right after it. RecalculateSecondRate declares locals with the same
                /// names, so these fields are untouched there.
                /// </summary>
                DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForRate;
                DataTable[] WorkingDataTableForRate;
                     
                public string Currency_
                {
                    get { return _Currency_; }
                    // Removes every Environment.NewLine sequence, so a code typed as "AB" plus a
                    // newline plus "C" is stored as "ABC". Assigning null throws
                    // NullReferenceException, because Replace is called on the value.
                    set { _Currency_ = value.Replace(System.Environment.NewLine, ""); }
    
                }
                /// <summary>
                /// Use this method to get a data table. ( the column list is the same as the ViewName variable )
                /// </summary>
                /// <returns>The "PUBLIC" list of data table rows</returns>
                public DataTable GetDataTable(DataBase pActiveDataBase, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    // Fills a fresh table through the first ListFillData overload and returns it.
                    // The boolean result is dropped, so on a failed read the caller gets whatever
                    // table ListRefresh left in the reference after its fallback read.
                    DataTable ListDataTable = new DataTable();
                    ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
                    return ListDataTable;
                }

		/// <summary>
		///  Use this method to get the list of data table rows ordered by the sorting parameters. The List data table is a public variable also!
		/// </summary>
		/// <param name="ListDataTable">Get a list of data table rows ordered by the sorting parameters.</param>
		/// <param name="SORT_String">The rows are sorted using the parameters given here</param>	  
		/// <remarks></remarks>
                public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                    ActiveDatabase = pActiveDataBase;
                    // Rebuilds both read specifications on each call, so earlier filters never
                    // carry over. ListRefresh only edits entry 0 and relies on these arrays and on
                    // ActiveDatabase, so one of the ListFillData overloads must run before
                    // ListRefresh is called directly.
                    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                    WorkingDataTableForList = new DataTable[2];
                    
                    
                    MySaveDataToDatabaseForList[0].TableName = ViewName;
                    MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;

                    MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
                    MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
                    
                    // The second entry reads OA_Parameters, so ListRefresh can pick up both
                    // register currency IDs in the same ReadDataFromDatabase call;
                    // TableIsNotForUpdate marks the entry as read-only for the helper.
                    MySaveDataToDatabaseForList[1].TableName = "OA_Parameters";
                    MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ParametersID";
                    MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;

                    return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
                }


        /// <summary>
		///  Use this method to get the list of data table rows ordered by the sorting parameters and Date.The List data table is a public variable also!
		/// </summary>
		/// <param name="ListDataTable">Get a list of data table rows ordered by the sorting parameters.</param>
		/// <param name="pDPCCstruct">All rates are calculated at the date of this parameter.</param>	
		/// <param name="SORT_String">The rows are sorted using the parameters given here</param>	  
		/// <remarks></remarks>
                public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, Int32 SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
                {
                     ActiveDatabase = pActiveDataBase;
                    MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                    WorkingDataTableForList = new DataTable[2];

                    MySaveDataToDatabaseForList[0].TableName = ViewName;
                    MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
                    MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
                    MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
                    MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
                    
                    MySaveDataToDatabaseForList[1].TableName = "OA_Parameters";
                    MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ParametersID";
                    MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
                    
                    return ListRefresh(ref ListDataTable, pDPCCstruct, Filter_String, SORT_String);

                }

                /// <summary>
		///  Use this method to refresh the list data table rows ordered by the sorting parameters. 
		/// </summary>
		/// <param name="ListDataTable">Get a list of data table rows ordered by the sorting parameters.</param>
		/// <param name="SORT_String">The rows are sorted using the parameters given here</param>	  
		/// <remarks></remarks>
		        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
                {
                    MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
                    // The WHERE actually sent is whatever GetViewPermission builds from the view
                    // name and the caller's filter. The sort is also reset on every refresh.
                    MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String); 

                        
                        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                        {
                            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                            // On failure the read is repeated with the always-false condition 1=2
                            // and no sort. If that read succeeds, the caller still receives a
                            // table from the view, with no rows, instead of a stale one; the
                            // method still returns false.
                            MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                            MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                            try { ListDataTable = WorkingDataTableForList[0]; }
                            catch { }
                            return false;
                        }
                        ListDataTable = WorkingDataTableForList[0];

                        // Register currency IDs are taken from the first parameters row only; with
                        // no row they keep their previous values.
                        if (WorkingDataTableForList[1].Rows.Count > 0)
                        {
                            RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[0]["RegisterCurrenciesID"].ToString());
                            RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[0]["RegisterCurrenciesID2"].ToString());

                        }
                    


                  
                    return true;
                }
                	 
                 public bool ListRefresh(ref DataTable ListDataTable, DPCCstruct pDPCCstruct, string Filter_String, string SORT_String)
                {
                    MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String; 
                    
                     // When the table is not readable for the context, 1=2 is used, so the read
                     // returns no currency rows at all; after a successful read, rate columns are
                     // still added further down.
                     if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                         MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                     else       
                        MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String); 

                        
                        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                        {
                            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                            MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                            MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                            try { ListDataTable = WorkingDataTableForList[0]; }
                            catch { }
                            return false;
                        }
                        ListDataTable = WorkingDataTableForList[0];

                        if (WorkingDataTableForList[1].Rows.Count > 0)
                        {
                            RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[0]["RegisterCurrenciesID"].ToString());
                            RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[1].Rows[0]["RegisterCurrenciesID2"].ToString());

                        }


                    // Rate columns must be added before FillRates runs. FillRates writes Date,
                    // NumberOfUnits, Rate and the other OA_Rates columns by name, and DataRow
                    // throws ArgumentException for a column the table lacks. Both calls use the
                    // date carried in pDPCCstruct.
                    AddRateFieldsIntoCurrencyDT(pDPCCstruct.Date, ref ListDataTable, ActiveDatabase, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    FillRates(pDPCCstruct.Date, ref ListDataTable, ActiveDatabase, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                  
                    return true;
                }

                
                /// <summary>
                /// Use this method to synchronize one record into the main data table. This solution ensures the proper refresh of the data grid rows
                /// </summary>
                /// <param name="ActiveDatabase">Use this parameter to get the context for CE and SQL server database connection</param>
                /// <param name="ListDataTable">This is the "public" data table to be filled with the necessary data</param>
                /// <param name="ViewName">The name of the view from which we want to get the data</param>
                /// <param name="ID_FieldName">The unique id name</param>
                /// <param name="ID_Values">The unique id of the record</param>
                /// <param name="RateDate">This parameter is the date needed to the exchange rate function.</param>
                public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, Int32 ID_Values, DateTime RateDate)
                {
                    // The ActiveDatabase and ViewName parameters hide the fields of the same name
                    // here, while IDFieldName is still the field. Rates are refilled for every
                    // list row at RateDate before the row with key ID_Values is handed to
                    // SynchronizeDataTableOneRecord.
                    AddRateFieldsIntoCurrencyDT(RateDate, ref ListDataTable, ActiveDatabase, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    FillRates(RateDate, ref ListDataTable, ActiveDatabase, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                }

		///
    /// <summary>
    /// Use this method to get the data table of the given record.
    /// </summary>
    /// <param name="pCurrency">Queries the database server by this Currency field from the view of ViewName.</param>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>		
		///
		///
		public bool Get(string pCurrency, DataBase pActiveDataBase) 
        {
            Currency_ = pCurrency;
            ActiveDatabase = pActiveDataBase;
          
            // Looks up by currency code (GetValueID false), so ClearPublicVariables resets _ID and
            // keeps the code just stored. The update action is recorded for a later Update.
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

		///
    /// <summary>
    /// Use this method to get the data table of the given record.
    /// </summary>
    /// <param name="pCurrency">Queries the database server by this Currency field from the view of ViewName.</param>
    /// <param name="RateDate">Use this date to retrieve the rates coresponding to the given date</param>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>		
		///
		///
		public bool Get(string pCurrency, DateTime RateDate, DataBase pActiveDataBase) 
        {
            Currency_ = pCurrency;
            ActiveDatabase = pActiveDataBase;
          
            // Same lookup by code; the rate fields are then loaded for RateDate from the newest
            // stored rate on or before that date.
            return GetProperties(ActionTypeENUM.ActionType_Update, false, RateDate);
        }
		
		///
    /// <summary>
    /// Use this method to get the data table of the given record.
    /// </summary>
    /// <param name="pID">Queries the database server by this pID field from the view of ViewName.</param>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>	
		///
		///
		public bool Get(Int32 pID, DataBase pActiveDataBase) 
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // Looks up by key, so the clearing step keeps _ID and resets the code, which is then
            // read back from the found row.
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }


        public bool GetByID(Int32 pID, DateTime RateDate, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true, RateDate);
        }


        	///
    /// <summary>
    /// Manage the setting of the PUBLIC properties.
    /// </summary>
    /// <param name="pUpdateAction">The method requires what kind of access to the given record do we want.</param>
    /// <param name="GetValueID">If this parameter is "true" then the record will be queried from the database by ID, otherwise by Currency</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>		
		///
		/// 
	    private bool GetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueID) 
	    {
            if (!RealGetProperties(pUpdateAction, GetValueID))
                return false;
            return true;
	    }


        private bool GetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueID, DateTime RateDate)
        {
            if (!RealGetProperties(pUpdateAction, GetValueID))
                return false;
             
            // Rate loading runs only after the record is found, because GetRateProperties reads
            // OA_CurrenciesID from row 0 of DataTable_.
            if (!GetRateProperties(GetValueID, RateDate))
                return false;
            return true;
        }
  
        ///
    /// <summary>
    /// Manage the setting of the PUBLIC properties.
    /// </summary>
    /// <param name="pUpdateAction">The method requires what kind of access to the given record do we want.</param>
    /// <param name="GetValueID">If this parameter is "true" then the record will be queried from the database by ID, otherwise by Currency</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>		
		///
		///
	    private bool RealGetProperties(ActionTypeENUM pUpdateAction, Boolean GetValueID) 
	    {
		    UpdateAction = pUpdateAction;

		    // Clearing first means a failed lookup never leaves Name, Image or the other key from
		    // an earlier record; only the key used for this lookup survives.
		    ClearPublicVariables(GetValueID);
            //Prepare the parameter string and ADO.NET
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;


            MySaveDataToDatabaseForCurrency = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
		    WorkingDataTableForCurrency = new DataTable[1];
   
            MySaveDataToDatabaseForCurrency[0].TableName = TableName;
            MySaveDataToDatabaseForCurrency[0].ID_FieldName = IDFieldName;

            // A lookup by ID appends the key as a number. A lookup by code quotes the value as an
            // N'' Unicode literal with single quotes doubled, so a code such as O'K becomes
            // N'O''K' and stays inside the literal.
            if (GetValueID)
                MySaveDataToDatabaseForCurrency[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
            else
                MySaveDataToDatabaseForCurrency[0].WHERE_String = "WHERE Currency  =N'" + MyDORVOTRO_Tools.GetStringValue(Currency_).Replace("'", "''") + "'";

            MySaveDataToDatabaseForCurrency[0].ViewForPermission = ViewName;


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseForCurrency, WorkingDataTableForCurrency, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealGetProperties", "DORVOTRO_Accounting", 0);
                return  false;
            }
            // From here on, DataTable_ and WorkingDataTableForCurrency[0] are one table. Every
            // caller here passes the update or delete action, never add-new, so the check below
            // turns a missing record into false, and row 0 exists in the block that follows.
            DataTable_ = WorkingDataTableForCurrency[0];
		    //  Check record
		    if (UpdateAction != ActionTypeENUM.ActionType_Addnew & DataTable_.Rows.Count == 0) {
			    //Error. Empty dataset
			    return false;
		    }
		    //Set Properties
		    if (DataTable_.Rows.Count >= 0) {
			    // Fields are refreshed from the stored row, so the code is trimmed and the ID is
			    // taken from the table even when the lookup went by code.
			    _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                Currency_ = DataTable_.Rows[0]["Currency"].ToString().Trim();
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                // A DBNull image leaves Image at the null set by ClearPublicVariables.
                if (!DataTable_.Rows[0]["Image"].Equals(System.DBNull.Value))
                     Image = (Byte[]) DataTable_.Rows[0]["Image"];
            }
            
		    return true;
	    }

        private bool GetRateProperties(Boolean GetValueID, DateTime DateForRate)
        {

           
            // The GetRate result is not checked, so a currency with no stored rate still loads
            // successfully. The rate fields then hold GetRate's defaults of one unit and rate 0,
            // with Rate 1 for the first register currency and Rate2 1 for the second.
            GetRate(DateForRate, int.Parse(DataTable_.Rows[0]["OA_CurrenciesID"].ToString()), ActiveDatabase, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

      
            return true;
        }

           
        //		
#region "Global_methods"
        //

        ///
    /// <summary>
    /// Use this method to get properties in order to Add new record to database.
    /// </summary>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success</returns>
    ///
    public bool AddNew(DataBase pActiveDataBase) {
            ActiveDatabase = pActiveDataBase;
            // Passing true clears Currency_, Name and Image but keeps _ID. It also sets the
            // add-new action, so Update later runs the duplicate-code check in CheckProperties.
            return PrepareNewProperties(true);
	}

        /// <summary>
        /// Use this method to clear all PUBLIC variables.
        /// </summary>
        /// <param name="GetValueByID">When called by AddNew(), we clear all variables, so we mu provide the current parameter </param>
		///  

	    private void ClearPublicVariables(Boolean GetValueByID) 
	    {
		    // The key that drove the lookup is kept and the other one cleared: by ID the code
		    // becomes "", by code the ID becomes 0.
		    if (GetValueByID)
                Currency_ = "";
		    else
			_ID = 0;

            Name = "";
            Image = null;
         }
        ///
    /// <summary>
    /// Creates a new line and prepare it for adding to database.
    /// </summary>
    /// <param name="GetAccountInfoByID">Passed to ClearPublicVariables to decide which key variable is cleared</param>
    /// <returns>Returns a boolean value showing the success of the function.</returns>
    ///
    private bool PrepareNewProperties(Boolean GetAccountInfoByID) {
          UpdateAction = ActionTypeENUM.ActionType_Addnew;
          ClearPublicVariables(GetAccountInfoByID);

          MySaveDataToDatabaseForCurrency = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
          WorkingDataTableForCurrency = new DataTable[1];
  
          MySaveDataToDatabaseForCurrency[0].TableName = TableName;
          MySaveDataToDatabaseForCurrency[0].ID_FieldName = IDFieldName;
          // Reads with key 0 and keeps whatever ReadDataFromDatabase returns as DataTable_, which
          // SetProperties later writes into at row 0.
          MySaveDataToDatabaseForCurrency[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
          MySaveDataToDatabaseForCurrency[0].ViewForPermission = ViewName;


          if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabaseForCurrency, WorkingDataTableForCurrency, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
          {
              ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
              return false;
          }

            DataTable_ = WorkingDataTableForCurrency[0];

            return true;
    }
    /// <summary>
    /// This method sets the current record with the public variable values
    /// </summary>
    /// 
        private void SetProperties()
        {
            // Writes the public fields into row 0 of DataTable_, which is also
            // WorkingDataTableForCurrency[0], so the save sees these values without any copy.
            DataTable_.Rows[0]["Currency"] = Currency_;
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Image"] = Image;
        }
 
        ///
    /// <summary>
    /// Saves the set variables into the database system based on UpdateAction parameter.
    /// </summary>
    /// 
    /// <remarks>If the database system was not found or access to database does not allow the operation then ERROR is being reported</remarks>
        /// 
        public bool Update(bool SaveRate = false)
        {
            // Order matters here. The fields go into the row first so IsActionEnable sees the
            // values being saved; CheckProperties then rejects an add-new whose code already
            // exists. Only after that does a transaction start, so a refused save leaves no
            // transaction open.
            SetProperties();
            // Update Database
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction, SaveRate))
                return false;

            // Both branches run the same steps on different connections: the compact branch saves
            // through DBCeConnection and oCeTrans, the other through DBConnection and oTrans.
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // The permission step receives the action as its integer value; for an enum with
                // an int underlying type, GetHashCode returns that value itself.
                ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabaseForCurrency);
                if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Currency", ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, MySaveDataToDatabaseForCurrency, WorkingDataTableForCurrency, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                    return false;
                }

                // _ID is re-read from the saved row, so ID and the rate row prepared next carry
                // the key stored there.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

                if (SaveRate)
                {
                    // The rate row is saved in the same transaction as the currency, after _ID is
                    // known. PrepareRateforSave switches RateUpdateAction to add-new when no rate
                    // exists for RateDate.
                    int RateUpdateAction = ActionTypeENUM.ActionType_Update.GetHashCode();
                    bool res = PrepareRateforSave(ref RateUpdateAction);
                    if (res)
                        res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(RateUpdateAction, ref OA_RatesID, -1, "Comment", ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout, MySaveDataToDatabaseForRate, WorkingDataTableForRate, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

                    if (!res)
                    {
                        // Rolling back here also undoes the currency row saved above, since both
                        // saves use the transaction begun at the start of this branch.
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                        return false;
                    }
                }

                MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            }
            else
            {
                // Same sequence as the compact branch, on the SQL Server connection and
                // transaction.
                MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabaseForCurrency);
                if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Currency", ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, MySaveDataToDatabaseForCurrency, WorkingDataTableForCurrency, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                    return false;
                }

                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
                if (SaveRate)
                {
                    int RateUpdateAction = ActionTypeENUM.ActionType_Update.GetHashCode();
                    bool res = PrepareRateforSave(ref RateUpdateAction);
                    if (res)
                        res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(RateUpdateAction, ref OA_RatesID, -1, "Comment", ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, MySaveDataToDatabaseForRate, WorkingDataTableForRate, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

                    if (!res)
                    {
                        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                        return false;
                    }
                }

                MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            }
            return true;
            
        }

		///
    /// <summary>
    /// Method for deleting the given record.
    /// </summary>
    /// <param name="pCurrency">As a parameter we require the Currency value.</param>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success</returns>
    ///
    public bool Delete(string pCurrency, DataBase pActiveDataBase)
        {
            
            Currency_ = pCurrency;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
                return false;

            return RealDelete();
	    }
		
		///
    /// <summary>
    /// Method for deleting the given record.
    /// </summary>
    /// <param name="pID">As a parameter we require the pID value.</param>
    /// <param name="pActiveDataBase">Connection context variable</param>
    /// <returns>Returns a boolean value showing the success</returns>
    ///
    public bool Delete(Int32 pID, DataBase pActiveDataBase)
    {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;
        
            return RealDelete();
	}
		
	///
    /// <summary>
    /// Method for deleting the given record.
    /// </summary>
    /// <returns>Returns a boolean value showing the success of the function.</returns>
    ///
    private bool RealDelete()
    {
        // Reached only after GetProperties loaded the record with the delete action, so DataTable_
        // and the currency read specification describe the row being removed, and _ID is its key.
        UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            return false;
        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                 // Rates are deleted first with a statement on OA_Rates keyed on OA_CurrenciesID,
                 // the IDFieldName value; for key 7 the text is DELETE OA_Rates WHERE
                 // OA_CurrenciesID=7. A failure here rolls back before the currency row is
                 // touched.
                 if (!MyDORVOTRO_Tools.RunSQLCommand("DELETE OA_Rates WHERE " + IDFieldName + "=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID,"Currency","", 0))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                    return false;
                }


                ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabaseForCurrency);

            // The currency row is removed through the helper in the same transaction, so if this
            // step fails the rate deletion above is rolled back too. This overload of the save
            // receives both connection pairs instead of one.
            bool res = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Currency", MySaveDataToDatabaseForCurrency, WorkingDataTableForCurrency, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!res)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
            
            
            
        }
        
	#endregion

        private string RecordVisualizer()
         {
            // Builds the record label that is prefixed to delete error text; for example, ID 7 and
            // code ABC give "OA_CurrenciesID=7 [ABC]" followed by a newline.
            return IDFieldName + "=" + _ID.ToString() + " [" + Currency_ + "]" + "\n";
         }
 
        ///
    /// <summary>
    /// Prepares the rate record of the current currency for saving, based on the set rate variables.
    /// </summary>
    /// 
    /// <remarks>If the data can not be read then ERROR is being reported</remarks>
        
          private bool PrepareRateforSave(ref int RateUpdateAction)
        {

                // Builds a fresh two-entry specification: the rate row of this currency for
                // RateDate, and the OA_Parameters row that supplies the register currency IDs.
                MySaveDataToDatabaseForRate = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                 WorkingDataTableForRate = new DataTable[2];

                MySaveDataToDatabaseForRate[0].TableName = "OA_Rates";
                MySaveDataToDatabaseForRate[0].ID_FieldName = "OA_RatesID";
                // The date test is an equality, so an existing row is updated only when one is
                // stored for exactly RateDate; a row stored for any other day leads to a new row.
                MySaveDataToDatabaseForRate[0].WHERE_String = "WHERE [Date] = " + MyDORVOTRO_Tools.SQLDate(RateDate) + " AND [OA_CurrenciesID] = " + _ID.ToString();

                MySaveDataToDatabaseForRate[1].TableName = "OA_Parameters";
                MySaveDataToDatabaseForRate[1].ID_FieldName = "OA_ParametersID";
                MySaveDataToDatabaseForRate[1].TableIsNotForUpdate = true;

                if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseForRate, WorkingDataTableForRate, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareRateforSave", "DORVOTRO_Accounting", 0);
                    return false;
                }

                RateTable_ = WorkingDataTableForRate[0];

                if (WorkingDataTableForRate[1].Rows.Count > 0)
                {
                    RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForRate[1].Rows[0]["RegisterCurrenciesID"].ToString());
                    RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForRate[1].Rows[0]["RegisterCurrenciesID2"].ToString());

                }

                // Rates are relative to the register currencies. The first register currency gets
                // NumberOfUnits 1 and Rate 1, and the second gets NumberOfUnits2 1 and Rate2 1,
                // whatever the caller set in those fields.
                if (RegisterCurrenciesID == _ID)
                {
                    NumberOfUnits = 1;
                    Rate = 1;
                }
                if (RegisterCurrenciesID2 == _ID)
                {
                    NumberOfUnits2 = 1;
                    Rate2 = 1;
                }

               DataRow Rowupdate;
               // With no stored row, OA_RatesID becomes 0 and a new detached row is made.
               // Otherwise the existing row is edited in place, and its key is kept in OA_RatesID
               // for the save.
               if (RateTable_.Rows.Count == 0)
                {
                    OA_RatesID = 0;
                    Rowupdate = RateTable_.NewRow();
                 }
                else
                  {
                    Rowupdate = RateTable_.Rows[0];
                    OA_RatesID = int.Parse(RateTable_.Rows[0][MySaveDataToDatabaseForRate[0].ID_FieldName].ToString());
                  }
                Rowupdate["OA_CurrenciesID"] = _ID;
                Rowupdate["Date"] = RateDate.Date;
                Rowupdate["NumberOfUnits"] = NumberOfUnits;
                Rowupdate["NumberOfUnits2"] = NumberOfUnits2;
                Rowupdate["Rate"] = Rate;
                Rowupdate["Rate2"] = Rate2;
                Rowupdate["SaleRate"] = RateSale;
                Rowupdate["BuyRate"] = RateBuy;
                RateUpdateAction = ActionTypeENUM.ActionType_Update.GetHashCode();
                // A new row is filled before it is added to RateTable_, and the action switches to
                // add-new; an existing row keeps the update action.
                if (OA_RatesID == 0)
                    {   
                    RateUpdateAction = ActionTypeENUM.ActionType_Addnew.GetHashCode();
                    RateTable_.Rows.Add(Rowupdate);
                  } 

               return true;
         }
        /// <summary>
        /// Rewrites the second-rate columns of one day's rates so that each is expressed against
        /// the second register currency. It reads the day's OA_Rates rows and the OA_Parameters row
        /// in its own transaction and finds the second register currency's rate. It then makes sure
        /// the first register currency has a row with Rate 1, sets Rate2 to 1 for the second
        /// register currency, and recomputes Rate2 for the others. It saves only when some value
        /// changed. Missing parameters or a missing second-register rate end the method with true
        /// and nothing written.
        /// </summary>
        public bool RecalculateSecondRate(DateTime pRateDate, DataBase pActiveDatabase, int RecalculateRate2ForOA_CurenciesID = 0)
        {
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForRate = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            DataTable[] WorkingDataTableForRate = new DataTable[2];

            MySaveDataToDatabaseForRate[0].TableName = "OA_Rates";
            MySaveDataToDatabaseForRate[0].ID_FieldName = "OA_RatesID";
            // With RecalculateRate2ForOA_CurenciesID at 0, every rate of the day is read.
            // Otherwise only that currency and the two register currencies from the DataBase
            // context are read; for example, 5 with register IDs 1 and 2 adds AND
            // ([OA_CurrenciesID]=5 OR [OA_CurrenciesID]=1 OR [OA_CurrenciesID]=2).
            MySaveDataToDatabaseForRate[0].WHERE_String = "WHERE [Date] = " + MyDORVOTRO_Tools.SQLDate(pRateDate) + (RecalculateRate2ForOA_CurenciesID == 0 ? ""
                                                                                                                                                                                        : " AND ([OA_CurrenciesID]=" + RecalculateRate2ForOA_CurenciesID + 
                                                                                                                                                                                                                " OR [OA_CurrenciesID]=" + pActiveDatabase.RegisterCurrenciesID + 
                                                                                                                                                                                                                " OR [OA_CurrenciesID]=" + pActiveDatabase.RegisterCurrenciesID2 + ")");

            MySaveDataToDatabaseForRate[1].TableName = "OA_Parameters";
            MySaveDataToDatabaseForRate[1].SQL_SELECT_String = "SELECT [RegisterCurrenciesID],[RegisterCurrenciesID2] FROM [OA_Parameters]";

            MySaveDataToDatabaseForRate[1].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabaseForRate[1].TableIsNotForUpdate = true;

            // Local transaction objects, handed by ref to DB_BeginTransaction, are used instead of
            // those of the DataBase context, so this method opens and ends its own transaction on
            // the chosen connection.
            System.Data.SqlServerCe.SqlCeTransaction oCeTrans = null;
            System.Data.SqlClient.SqlTransaction oTrans = null;
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, ref oCeTrans, ref oTrans, pActiveDatabase.CommandTimeout);
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabaseForRate, WorkingDataTableForRate, pActiveDatabase.DBCeConnection, oCeTrans, pActiveDatabase.DBConnection, oTrans, pActiveDatabase.CommandTimeout))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                pActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareRateforSave", "DORVOTRO_Accounting", 0);
                return false;
            }

           

            // The register IDs stored on the instance come from this parameters row, not from the
            // context values used in the filter above. With no parameters row, the transaction is
            // rolled back and true is returned.
            if (WorkingDataTableForRate[1].Rows.Count > 0)
            {
                RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForRate[1].Rows[0]["RegisterCurrenciesID"].ToString());
                RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForRate[1].Rows[0]["RegisterCurrenciesID2"].ToString());
            }
            else
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                return true;
            }

            // FindInDataTable returning -1 means the second register currency has no rate on this
            // day, so nothing can be expressed against it and the method stops with true.
            int RowIndex = MyDORVOTRO_Tools.FindInDataTable(WorkingDataTableForRate[0], "OA_CurrenciesID", RegisterCurrenciesID2.ToString(), 0);
            
            if (RowIndex == -1)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                return true;
            }
            // Rate1 is the second register currency's rate per single unit; for example, Rate 450
            // for 100 units gives 4.5. With 0 units the raw Rate is used.
            double Rate1 = 0;
            if( MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[RowIndex]["NumberOfUnits"].ToString(),8) != 0)
                Rate1 =  MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[RowIndex]["Rate"].ToString(),8) / MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[RowIndex]["NumberOfUnits"].ToString(),8);
            else
                Rate1 = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[RowIndex]["Rate"].ToString(),8);

            // This local hides the integer field of the same name; it holds the second register
            // currency's unit count, 100 in the example above.
            double NumberOfUnits2 = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[RowIndex]["NumberOfUnits"].ToString(), 8);
            bool IsModifyFlag;
            IsModifyFlag = false;
            int index = MyDORVOTRO_Tools.FindInDataTable(WorkingDataTableForRate[0], "OA_CurrenciesID", RegisterCurrenciesID.ToString(), 0);
            if (index == -1)
            {
                // In the Rates data table is missing the register currency
                // So we add it
                // We set 1 to NumberOfUnits, 1 to Rate for it.
                // We calculate the goods values for NumberOfUnits2 and Rate2.
                // We save datatable into database
                WorkingDataTableForRate[0].Rows.Add();
                int NewRowIndex = WorkingDataTableForRate[0].Rows.Count - 1;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["Date"] = pRateDate.Date;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["OA_CurrenciesID"] = RegisterCurrenciesID;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["NumberOfUnits"] = 1;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["Rate"] = 1;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["SaleRate"] = 0;
                WorkingDataTableForRate[0].Rows[NewRowIndex]["BuyRate"] = 0;

                // With the example values, the added register row gets NumberOfUnits2 100 and
                // Rate2 100 / 4.5 = 22.2222…, or Rate2 0 when Rate1 is 0.
                WorkingDataTableForRate[0].Rows[NewRowIndex]["NumberOfUnits2"] = NumberOfUnits2;
                if (Rate1 != 0)
                    WorkingDataTableForRate[0].Rows[NewRowIndex]["Rate2"] = NumberOfUnits2 / Rate1;
                else
                    WorkingDataTableForRate[0].Rows[NewRowIndex]["Rate2"] = 0; 
  
                
                
                IsModifyFlag = true;

            }
            else
            {
                // In the Rates data table the register currency is present so we modify the Rate2 to make the Rate2=1
                // We calculate the goods values for NumberOfUnits2 and Rate2.
                // We save datatable into database

                decimal Rate2=0;
                if( Rate1 != 0 )
                    Rate2 = decimal.Parse((NumberOfUnits2 / Rate1).ToString());
                // The stored values are compared with the new ones, the new Rate2 having passed
                // through the helper's Round with 8. The row is rewritten only on a difference, so
                // an unchanged register row does not mark the data as modified.
                if (MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[index]["Rate2"].ToString(),8) != double.Parse(MyDORVOTRO_Tools.Round(Rate2, 8).ToString())
                || MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTableForRate[0].Rows[index]["NumberOfUnits2"].ToString(),8) != NumberOfUnits2
                )
                {
                    WorkingDataTableForRate[0].Rows[index]["NumberOfUnits2"] = NumberOfUnits2;
                    if (Rate1 != 0)
                        WorkingDataTableForRate[0].Rows[index]["Rate2"] = NumberOfUnits2 / Rate1;
                    else
                        WorkingDataTableForRate[0].Rows[index]["Rate2"] = 0; 
  
                    IsModifyFlag = true;
                }

            }

           

            // Every row of the day is then aligned: the second register currency is forced to
            // Rate2 1, the first register currency is left as set above, and every other currency
            // is recomputed against Rate1.
            for (int i = 0; i < WorkingDataTableForRate[0].Rows.Count; i++)
            {
                DataRow RateDR = WorkingDataTableForRate[0].Rows[i];
                if (MyDORVOTRO_Tools.GetIntValue(RateDR["OA_CurrenciesID"].ToString()) == RegisterCurrenciesID2)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(RateDR["Rate2"].ToString(), 8) != 1)
                    {
                        RateDR["Rate2"] = 1;
                        IsModifyFlag = true;
                    }
                }
                else
                    if (MyDORVOTRO_Tools.GetIntValue(RateDR["OA_CurrenciesID"].ToString()) != RegisterCurrenciesID)
                    {   
                        // Rate2 in this loop is the instance field, not the decimal declared
                        // inside the else block above, so after the loop the field holds the value
                        // computed for the last other currency.
                        Rate2 = 0;
                        if (Rate1 != 0 && MyDORVOTRO_Tools.GetDoubleValue(RateDR["NumberOfUnits"].ToString(), 8) != 0)
                            Rate2 = MyDORVOTRO_Tools.GetDoubleValue(RateDR["Rate"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(RateDR["NumberOfUnits"].ToString(), 8) / Rate1 * MyDORVOTRO_Tools.GetDoubleValue(RateDR["NumberOfUnits"].ToString(), 8);
                        // A currency with Rate 400 for 100 units and Rate1 4.5 gets 400 / 100 /
                        // 4.5 * 100 = 88.888… as its Rate2 for the same 100 units. When that
                        // differs from the stored value, NumberOfUnits2 is also set to its
                        // NumberOfUnits.
                        if (MyDORVOTRO_Tools.GetDoubleValue(RateDR["Rate2"].ToString(), 8) != double.Parse(MyDORVOTRO_Tools.Round(decimal.Parse(Rate2.ToString()), 8).ToString()))
                        {
                            RateDR["NumberOfUnits2"] = RateDR["NumberOfUnits"];
                            RateDR["Rate2"] = Rate2;
                            IsModifyFlag = true;


                        }
                    }
            }

            // When nothing differs, the transaction is rolled back rather than committed, since
            // there is nothing to write, and true is returned.
            if (!IsModifyFlag)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                return true;
            }

            WorkingDataTableForRate[0].AcceptChanges();

            // Saves both tables through the connection and transaction of the active engine. On
            // failure the transaction is rolled back and the error is logged under
            // RecalculateSecondRate.
            if (pActiveDatabase.isDBCompactEdition)
            {
                if (!MyDORVOTRO_Tools.SaveDataToDatabase(pActiveDatabase.DBCeConnection, oCeTrans, pActiveDatabase.CommandTimeout, MySaveDataToDatabaseForRate, WorkingDataTableForRate, true, pActiveDatabase.OA_UsersID, GetType().Name))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                    pActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RecalculateSecondRate", "DORVOTRO_Accounting", 0);
                    return false;
                }

            }
            else
            {
                if (!MyDORVOTRO_Tools.SaveDataToDatabase(pActiveDatabase.DBConnection, oTrans, pActiveDatabase.CommandTimeout, MySaveDataToDatabaseForRate, WorkingDataTableForRate, true, pActiveDatabase.OA_UsersID, GetType().Name))
                {
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
                    pActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RecalculateSecondRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, pActiveDatabase.isDBCompactEdition, ref oCeTrans, ref oTrans);
            return true;
        }


        /// <summary>
        /// Checks the PUBLIC variable values and uniqueness.
        /// </summary>
        /// <param name="UpdateAction">Given action action will require record creation, modification or deletion.</param>
        /// <remarks>The method is activated by the method Update()</remarks>
        /// 
        private bool CheckProperties( ActionTypeENUM UpdateAction, bool SaveRate)
        {
            // Only an add-new is checked. A code already present in OA_Currencies makes the save
            // fail with error 51129, whose text lists the code, the stored name and the existing
            // key; updates pass without a check.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {

                // The code is quoted as an N'' literal with single quotes doubled; an empty result
                // string is taken to mean there is no duplicate.
                string SameFieldValuesRow = MyDORVOTRO_Tools.GetValue("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + Currency_.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (SameFieldValuesRow != "")
                {
                    ActiveDatabase.ErrorAdd(51129, "", "<T>Currency</T> [" + Currency_ + "]" + "\n" + "<T>Name</T> [" + MyDORVOTRO_Tools.GetValue("SELECT [Name] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + SameFieldValuesRow, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]" + "\n" + "OA_CurrenciesID" + " [" + SameFieldValuesRow + "]", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }
        private void AddRateFieldsIntoCurrencyDT(DateTime Date, ref DataTable CurrencyListDataTable, DataBase pActiveDatabase, ref System.Data.SqlServerCe.SqlCeTransaction oCeTrans, ref System.Data.SqlClient.SqlTransaction oTrans)
        {

            // Reads OA_Rates with the always-false condition 1=2, so the query returns the columns
            // without any rows; TOP (1) or TOP 1 is chosen according to the engine.
            string strSql = "";

            if (pActiveDatabase.isDBCompactEdition)
                strSql = "SELECT TOP (1) * FROM [OA_Rates] WHERE 1=2"; //SQL Compact 4.0
            else
                strSql = "SELECT TOP 1 * FROM [OA_Rates] WHERE 1=2"; //Sql Server 2008

            if (pActiveDatabase.isDBCompactEdition)
            {
                if (MyDORVOTRO_Tools.FillDataTableFromDatabase(strSql, DTRateForOneCurrency, pActiveDatabase.DBCeConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans))
                {
                };
 
            }
            else
                MyDORVOTRO_Tools.FillDataTableFromDatabase(strSql, DTRateForOneCurrency, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oTrans);

            // Each OA_Rates column missing from the list table is added with the same data type.
            // Columns already present, such as OA_CurrenciesID, are kept, so calling this method
            // again adds nothing.
            foreach (DataColumn dc in DTRateForOneCurrency.Columns)
                if (!MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(CurrencyListDataTable, dc.ColumnName))
                    CurrencyListDataTable.Columns.Add(dc.ColumnName, dc.DataType);
        }

         private void FillRates(DateTime Date, ref DataTable CurrencyListDataTable, DataBase pActiveDataBase, ref System.Data.SqlServerCe.SqlCeTransaction oCeTrans, ref System.Data.SqlClient.SqlTransaction oTrans)
        {
            // For every list row, the newest rate on or before Date is looked up and copied in.
            // Each row's OA_CurrenciesID must parse as an integer, or int.Parse throws.
            for (int i = 0; i < CurrencyListDataTable.Rows.Count; i++)
            {
               // The first register currency is pre-set to one unit at rate 1, with the RateDate
               // field as its date; these values stay when GetRate finds no stored row for it.
               if(int.Parse(CurrencyListDataTable.Rows[i]["OA_CurrenciesID"].ToString()) == RegisterCurrenciesID)
               { CurrencyListDataTable.Rows[i]["Date"] = RateDate;
                  CurrencyListDataTable.Rows[i]["NumberOfUnits"] = 1;
                  CurrencyListDataTable.Rows[i]["Rate"] = 1;
                  CurrencyListDataTable.Rows[i]["SaleRate"] = 1;
                  CurrencyListDataTable.Rows[i]["BuyRate"] = 1;
               }
              // On success, every column of the found rate row, OA_RatesID and Date included,
              // overwrites the list row; this depends on AddRateFieldsIntoCurrencyDT having added
              // those columns.
              if( GetRate(Date, int.Parse(CurrencyListDataTable.Rows[i]["OA_CurrenciesID"].ToString()), pActiveDataBase, oCeTrans, oTrans))
                    if ( DTRateForOneCurrency.Rows.Count > 0 )
                        foreach (DataColumn dc in DTRateForOneCurrency.Columns)
                           CurrencyListDataTable.Rows[i][dc.ColumnName] = DTRateForOneCurrency.Rows[0][dc.ColumnName];
                else
                   {
                       CurrencyListDataTable.Rows[i]["Date"] = RateDate;
                       CurrencyListDataTable.Rows[i]["NumberOfUnits"] = NumberOfUnits;
                       CurrencyListDataTable.Rows[i]["NumberOfUnits2"] = NumberOfUnits2;
                       CurrencyListDataTable.Rows[i]["Rate"] = Rate;
                       CurrencyListDataTable.Rows[i]["Rate2"] = Rate2;
                       CurrencyListDataTable.Rows[i]["SaleRate"] = RateSale;
                       CurrencyListDataTable.Rows[i]["BuyRate"] = RateBuy;
                   }

           }
        }

        public double GetRate(string pCurrency, DateTime Date, DataBase pActiveDatabase)
        {

            // Resolves the code (trimmed, quotes doubled) to its key and returns the raw Rate, not
            // the per-unit value: Rate 450 for 100 units returns 450, while CurrencyRate would
            // give 4.5. Returns 0 when no rate row is found.
            string OA_CurrenciesID = MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "WHERE [Currency]=N'" + pCurrency.Trim().Replace("'","''") + "'", pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);

            int iOA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(OA_CurrenciesID);

            if (GetRate(Date, iOA_CurrenciesID, pActiveDatabase, pActiveDatabase.oCeTrans,  pActiveDatabase.oTrans))
                return Rate;
            else
                return 0;
        }

        public double GetRate(int pOA_CurrenciesID, DateTime Date, DataBase pActiveDatabase)
        {
            // Same as above for a known key, using the transactions of the DataBase context.
            if (GetRate(Date, pOA_CurrenciesID, pActiveDatabase, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans))
                return Rate;
            else
                return 0;
        }

         public bool GetRate(DateTime Date, string pCurrency, DataBase pActiveDatabase, System.Data.SqlServerCe.SqlCeTransaction oCeTrans = null, System.Data.SqlClient.SqlTransaction oTrans = null)
        {
            // Code lookup for the boolean overload. The transaction arguments are passed on to
            // both the lookup and the rate read, and the result is left in the rate fields.
            string OA_CurrenciesID = MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "WHERE [Currency]=N'" + pCurrency.Trim().Replace("'", "''") + "'", pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, oCeTrans, oTrans);

            int iOA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(OA_CurrenciesID);

            return GetRate( Date,  iOA_CurrenciesID,  pActiveDatabase,   oCeTrans, oTrans);
        }

         public double GetCrossRate(DateTime Date, string pFromCurrency, string pToCurrency, DataBase pActiveDatabase, System.Data.SqlServerCe.SqlCeTransaction oCeTrans = null, System.Data.SqlClient.SqlTransaction oTrans = null)
         {
             // Equal codes give 1 without any lookup. The comparison is ordinal and
             // case-sensitive, so "abc" and "ABC" go through the rate lookups.
             if (pFromCurrency == pToCurrency)
                 return 1;

             // Each branch calls GetRate to check for success and then reads CurrencyRate, the
             // per-unit value that same call left in the fields, so the two must stay in this
             // order. From the register currency the result is 1 divided by the target's per-unit
             // rate; a target at 4.5 gives about 0.2222.
             if(pFromCurrency == pActiveDatabase.RegisterCurrency )
             {
                 double dTemp = GetRate(pToCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0;
                 if (dTemp != 0)
                     return 1 / dTemp;                 
             }
             else
                 if (pToCurrency == pActiveDatabase.RegisterCurrency )
                     return GetRate(pFromCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0;
                 else
                 {
                     // Between two other currencies, the target's per-unit rate is read first and
                     // kept in dTemp, since the following lookup for the source overwrites the
                     // fields. A source at 4.5 and a target at 4.9 give 4.5 / 4.9 ≈ 0.918; a
                     // missing or zero rate leads to 0.
                     double dTemp = GetRate(pToCurrency,  Date, pActiveDatabase) != 0 ? CurrencyRate : 0;
                     if( dTemp != 0)
                        return (GetRate(pFromCurrency, Date, pActiveDatabase) != 0 ? CurrencyRate : 0) / dTemp;	
     
                 }
            return 0;
        }
 
             public bool GetRate(DateTime Date, int pOA_CurrenciesID, DataBase pActiveDatabase, System.Data.SqlServerCe.SqlCeTransaction oCeTrans = null, System.Data.SqlClient.SqlTransaction oTrans = null)
        {

            
                // Defaults are set before any lookup, so a failed call leaves one unit and zero
                // rates rather than the previous currency's values.
                NumberOfUnits = 1;
                Rate = 0;
                RateSale = 0;
                RateBuy = 0;

                NumberOfUnits2 = 1;
                Rate2 = 0;
            

                
                // Register IDs that are still 0 are filled from the DataBase context; values
                // loaded earlier from OA_Parameters are kept.
                if (RegisterCurrenciesID == 0)// not initialized yet
                    RegisterCurrenciesID = pActiveDatabase.RegisterCurrenciesID;
                if (RegisterCurrenciesID2 == 0)// not initialized yet
                    RegisterCurrenciesID2 = pActiveDatabase.RegisterCurrenciesID2;
                // Register currencies start at 1 in their rate column; a stored row found below
                // replaces these values.
                if (pOA_CurrenciesID == RegisterCurrenciesID)
                {
                    Rate = 1;
                    RateSale = 1;
                    RateBuy = 1;
                }
                if (pOA_CurrenciesID == RegisterCurrenciesID2)
                {
                    Rate2 = 1;
                }

                string strSql = "";
                

 	            // TOP 1 with ORDER BY [Date] DESC and Date on or before the requested date returns
 	            // the newest stored rate not after that date. With rows for an earlier and a later
 	            // day, a date between them gets the earlier row.
 	            if (pActiveDatabase.isDBCompactEdition)
                    strSql = "SELECT TOP (1) * FROM [OA_Rates] WHERE [OA_CurrenciesID]="+pOA_CurrenciesID+" AND [Date]<="+MyDORVOTRO_Tools.SQLDate(Date)+" ORDER BY [Date] DESC"; //SQL Compact 4.0
                else
                    strSql = "SELECT TOP 1 * FROM [OA_Rates] WHERE [OA_CurrenciesID]="+pOA_CurrenciesID+" AND [Date]<=" + MyDORVOTRO_Tools.SQLDate(Date) + " ORDER BY [Date] DESC"; //Sql Server 2008

                if (pActiveDatabase.isDBCompactEdition)
                {
                    if (!MyDORVOTRO_Tools.FillDataTableFromDatabase(strSql, DTRateForOneCurrency, pActiveDatabase.DBCeConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans))
                        return false;
                }
                else
                    if (!MyDORVOTRO_Tools.FillDataTableFromDatabase(strSql, DTRateForOneCurrency, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oTrans))
                    return false;


                // When no rate is stored, false is returned with the defaults above still in
                // place.
                if (DTRateForOneCurrency.Rows.Count == 0)
                   return false;

                // RateDate becomes the date of the row found, not the date asked for; FillRates
                // and PrepareRateforSave later read this field.
                RateDate = DateTime.Parse(DTRateForOneCurrency.Rows[0]["Date"].ToString());
                NumberOfUnits = MyDORVOTRO_Tools.GetIntValue(DTRateForOneCurrency.Rows[0]["NumberOfUnits"].ToString());
                NumberOfUnits2 = MyDORVOTRO_Tools.GetIntValue(DTRateForOneCurrency.Rows[0]["NumberOfUnits2"].ToString());

                Rate = MyDORVOTRO_Tools.GetDoubleValue(DTRateForOneCurrency.Rows[0]["Rate"].ToString(), 8);
                Rate2 = MyDORVOTRO_Tools.GetDoubleValue(DTRateForOneCurrency.Rows[0]["Rate2"].ToString(), 8);

                RateSale = MyDORVOTRO_Tools.GetDoubleValue(DTRateForOneCurrency.Rows[0]["SaleRate"].ToString(), 8);
                RateBuy = MyDORVOTRO_Tools.GetDoubleValue(DTRateForOneCurrency.Rows[0]["BuyRate"].ToString(), 8);
                return true;
           
               
         }

 	///
		///<summary>
		/// Read-only property.
		///</summary>
		///<DataField>true</DataField>
		///<MIN_VALUE>-2147483648</MIN_VALUE>
		///<MAX_VALUE>2147483647</MAX_VALUE>
		///<remarks></remarks>
		/// 
        public Int32 ID
        {
            // Key of the loaded record; set by the Get and Delete lookups and refreshed by Update
            // after saving.
            get { return _ID; }

        }

        ///<summary>
		/// Read-only property.
		///</summary>
		///<DataField>true</DataField>
		///<MIN_VALUE></MIN_VALUE>
		///<MAX_VALUE></MAX_VALUE>
		///<remarks></remarks>
		 public Double CurrencyRate
        {
            get
            {
                // Rate per single unit: Rate 450 for 100 units gives 4.5. With NumberOfUnits 0,
                // the raw Rate is returned instead of dividing by zero.
                if (NumberOfUnits != 0)
                    return Rate / NumberOfUnits;
                else return Rate;
                
            }

        }

         public Double CurrencyRateSale
        {
            get
            {
                // Same per-unit division for the sale rate; CurrencyRateBuy below does the same
                // with RateBuy.
                if (NumberOfUnits != 0)
                    return RateSale / NumberOfUnits;
                else return RateSale;

            }

        }

         public Double CurrencyRateBuy
        {
            get
            {
                if (NumberOfUnits != 0)
                    return RateBuy / NumberOfUnits;
                else return RateBuy;

            }

        }

         public Double CurrencyRate2
         {
             get
             {
                 // The second rate is divided by NumberOfUnits2, its own unit count, not by
                 // NumberOfUnits.
                 if (NumberOfUnits2 != 0)
                     return Rate2 / NumberOfUnits2;
                 else return Rate2;

             }

         }

        public void SetFlag(object FlagImage)
         {
             // The cast accepts a byte array or null. Any other object throws
             // InvalidCastException, which is swallowed, leaving Image unchanged.
             try { 
               Image = (Byte[])FlagImage;
             }
             catch { }
         }

            
  
	}
}

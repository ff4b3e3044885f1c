/*
 * Opens a session on either a SQL Server database or a SQL Server Compact file and logs a user in
 * against OA_Users. It then loads that database's parameters, the user's department tree, task
 * menu and view and table permissions into fields and public DataTables, which the rest of the
 * class reads. Both DatabaseConnection overloads run the same chain: lDatabaseConnection, user
 * lookup into MyDataTable, CheckUserAndPassword, SetProperties, ancestry and progeny IDs,
 * GetParameters, an optional version check, task menu, system variables, a login log row and the
 * permissions. Failures are not thrown; they become rows in ErrorDataTable through ErrorAdd, and
 * callers read them back by row index. The flag _isDBCompactEdition decides which connection and
 * transaction later queries and log writes use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using GalmeBex;
using System.IO;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) exposes this class and its public members to COM callers as well as to .NET
    /// code.
    /// </summary>
    [ComVisible(true)]
    public class DataBase
    {
        /// <summary>
        /// CompareDataBaseAndSystemVersions parses this string with System.Version and compares it
        /// to the version read from OA_Parameters, so it must stay a dotted number of two to four
        /// parts.
        /// </summary>
        public string SystemVersion { get { return "7.0.0.6835"; } }
        /// <summary>
        /// Set once in the constructor to a new GUID string and never reassigned, so each DataBase
        /// instance carries its own value for its lifetime.
        /// </summary>
        string _ConnectionGUID;
        public string ConnectionGUID { get { return _ConnectionGUID; } }
        /// <summary>
        /// Always true here. That makes GetParameters enforce the transaction, item and
        /// debitor/creditor row limits, and makes HASP_Detect, HASP_MEMO and HASP_LogOut return at
        /// once without calling the helper.
        /// </summary>
        public bool EvaluationCopy
        {
            get { return true;  }
        }
        /// <summary>
        /// Every query, connection attempt, password decryption and table lookup in this class goes
        /// through this single helper instance; the finalizer drops it.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools;
        public DateTime TansactionHasBeenPerformed;
        /// <summary>
        /// Handed to each helper call made on DBConnection, so whatever transaction a caller stores
        /// here is what the login, permission and log queries receive.
        /// </summary>
        public SqlTransaction oTrans;
        /// <summary>
        /// The Compact counterpart of oTrans, passed with every helper call made on DBCeConnection.
        /// </summary>
        public SqlCeTransaction oCeTrans;
        /// <summary>
        /// Set only by lDatabaseConnection, and only when it opens the live connection.
        /// ServerDateTime, ReadTaskMenu, MakeLog, CloseDatabase and ReopenDatabase branch on it to
        /// pick DBCeConnection or DBConnection.
        /// </summary>
        private bool _isDBCompactEdition;
        public string DataBaseVersion { get { return _DataBaseVersion; } }
        public string DatabaseType { get { return _DatabaseType; } }
        public string DatabaseLanguage { get { return _DatabaseLanguage; } }
        public string OwnerApp = "";
        public int CurrentUILanguage;                 // index of the interface language in StringLibrary.LibraryString (0 English)
        /// <summary>
        /// Gets three string columns (Variable, Description, Value) on the first login.
        /// fillSystemVariables refills its rows, and ReplaceSystemVariables uses them to swap
        /// tokens such as [*UsersID*] inside permission conditions.
        /// </summary>
        public DataTable SystemVariables = new DataTable();
        private bool _isInitialDatabase;
        private int _OA_UsersID;
        private int _OA_DepartmentsID;
        private int _DepartmentParentID;
        private string _DepartmentAncestryIDs;
        private string _DepartmentProgenyIDs;
        private bool _CanChangeOperationPeriod;
        private bool _UserIsAdministrator;
        private int _RegisterCurrenciesID;
        private int _RegisterCurrenciesID2;
        private string _RegisterCurrency;
        private string _RegisterCurrency2;
        private string _RegisterCurrencyName;
        private string _RegisterCurrencyName2;
        private int _RegisterCostCentreID;
        private string _RegisterCostCentre;
        private int _RegisterCostUnitID;
        private string _RegisterCostUnit;
        /// <summary>
        /// The floor of 10 is kept in two places: GetParameters raises smaller stored values, and
        /// the ComboButtonListItemsCount setter clamps assigned ones.
        /// </summary>
        private int _ComboButtonListItemsCount = 10;//Default value: 10
        private bool _MakeActionLog;
        private bool _SetTransactionCreateAndLastUpdateDateTime;
        /// <summary>
        /// Holds the rows of OA_ViewPermissions for this user or for any department in the user's
        /// ancestry. GetViewPermission and CheckInserUpdateDelete select from it by ViewName.
        /// </summary>
        public DataTable ViewPermissions = new DataTable();
        /// <summary>
        /// Holds the rows of OA_TablePermissions for the same user and departments. IsActionEnable
        /// and IsTableReadable treat an empty table as "everything allowed".
        /// </summary>
        public DataTable TablePermissions = new DataTable();
        /// <summary>
        /// These license fields are copied from the helper after every successful
        /// lDatabaseConnection, including throwaway connection checks. Their public setters change
        /// them only for one fixed OwnerApp value.
        /// </summary>
        private LicenseCurrencyTypeENUM _LicenseType;
        private int _LicenseManufacturing;
        private int _LicenseManagerialAccounting;
        private int _LicenseProgramming;
        private int _LicenseCreateTablesAndViews;
        /// <summary>
        /// Derived in GetParameters from the nullable WOBConvertorStatus column. Only
        /// WOBConvertorNotCompleted blocks a login.
        /// </summary>
        private WOBConvertorStatusENUM _WOBConvertorStatus;
        /// <summary>
        /// Stays DateTime.MinValue until a successful connection copies the helper's HASPDate.
        /// </summary>
        private DateTime _HASPDate = DateTime.MinValue;
        /// <summary>
        /// Both connection objects exist from construction. After a successful login only one of
        /// them is open, because lDatabaseConnection closes the other live connection.
        /// </summary>
        public SqlConnection DBConnection = new SqlConnection();
        public SqlCeConnection DBCeConnection = new SqlCeConnection();
        /// <summary>
        /// Columns are added lazily by CreateErrorDataset. CloseDatabase and ReopenDatabase add
        /// rows positionally, so they rely on that column order.
        /// </summary>
        public DataTable ErrorDataTable = new DataTable();
        /// <summary>
        /// TaskMenu, DisableTaskMenu and DataTableDLL are refilled by ReadTaskMenu, and only when a
        /// login asks for task names.
        /// </summary>
        public DataTable TaskMenu = new DataTable();
        public DataTable DisableTaskMenu = new DataTable();
        public DataTable DataTableDLL = new DataTable();
        private string _DataBaseVersion = "";
        private string _DatabaseType = "";
        private string _DatabaseLanguage = "";
        /// <summary>
        /// Shared scratch table. The login overloads leave the user row in it for
        /// CheckUserAndPassword and SetProperties to read, and both GetOA_Users overloads clear and
        /// return this same object. A later GetOA_Users call therefore changes a table a caller may
        /// still hold.
        /// </summary>
        private DataTable MyDataTable = new DataTable();
        /// <summary>
        /// Maps the WOBConvertorStatus column: NULL gives WOBNotConverted, true gives
        /// WOBConvertorCompleted and false gives WOBConvertorNotCompleted.
        /// </summary>
        private enum WOBConvertorStatusENUM
        {
            WOBNotConverted,
            WOBConvertorNotCompleted,
            WOBConvertorCompleted
        };
        /// <summary>
        /// Only creates the helper and the instance GUID; no connection is opened and
        /// ErrorDataTable has no columns until a login or CreateErrorDataset runs.
        /// </summary>
        public DataBase()
        {
            MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
            _ConnectionGUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs on the finalizer thread during garbage collection. It calls HASP_LogOut only when
        /// the helper reports LicenseProgramming 1 and OwnerApp is empty, and HASP_LogOut itself
        /// returns at once while EvaluationCopy is true.
        /// </summary>
        ~DataBase()
        {
            if (MyDORVOTRO_Tools != null)
            {
                if (MyDORVOTRO_Tools.LicenseProgramming == 1 && OwnerApp == "" ) HASP_LogOut();
                MyDORVOTRO_Tools = null;
            }
        }

        /// <summary>
        /// This overload opens nothing; it only makes sure ErrorDataTable has its columns so errors
        /// can be added and read before any login.
        /// </summary>
        public void DatabaseConnection()
        {
            CreateErrorDataset();
        }//End of DatabaseConnection(void)
        /// <summary>
        /// Written only by SetProperties when parsing the user row fails; nothing in this class
        /// clears it.
        /// </summary>
        public string ErrorDescroption = "";
        /// <summary>
        /// Logs in against SQL Server. The method returns false at the first failing step, with the
        /// reason normally left as a row in ErrorDataTable. The optional flags control whether the
        /// task menu is read, whether a failed user check records an error, whether the database
        /// and system versions must match, and whether pAnswer replaces the password check.
        /// </summary>
        public bool DatabaseConnection(string pSQLServer, bool pUseWindowsAuthentication, string pDatabaseUserName, string pDatabaseUserPassword, string pDatabaseName, int pConnectionTimeout, int pCommandTimeout, string pOA_UserName, string OA_UserPassword, bool ReadTaskNames = false, bool SaveError = true, bool pCompareDataBaseAndSystemVersions = false, bool pCheckAnswer = false, string pAnswer = "")
        {
            CreateErrorDataset();
            // On the live connection this first writes a LogOut row for any session already open,
            // then reconnects and closes DBCeConnection if it was open.
            if (!lDatabaseConnection(ref DBConnection, pSQLServer, pUseWindowsAuthentication, pDatabaseUserName, pDatabaseUserPassword, pDatabaseName, pConnectionTimeout))
                return false;
            // The server settings are stored only after the connection opened. A failed attempt
            // therefore leaves the values of the previous login visible through the read-only
            // properties.
            _SQLServer = pSQLServer;
            _UseWindowsAuthentication = pUseWindowsAuthentication;
            _DatabaseUserName = pDatabaseUserName;
            _DatabaseUserPassword = pDatabaseUserPassword;
            _ConnectionTimeout = pConnectionTimeout;
            _CommandTimeout = pCommandTimeout;

            // Clear removes rows but keeps columns, so the table is reused across logins.
            MyDataTable.Clear();
            // The RIGHT JOIN keeps the user row even when its department is missing; ParentID is
            // then NULL and SetProperties rejects it. Disabled users (Disable not NULL and not 0)
            // are never returned, and quotes in the name are doubled, so O'Neil becomes
            // N'O''Neil'.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_UsersID],[Password],[OA_Users].[OA_DepartmentsID],[OA_Users].[Question],[OA_Users].[Answer],[OA_Departments].[ParentID] FROM [OA_Departments] RIGHT JOIN [OA_Users] ON [OA_Departments].[OA_DepartmentsID]=[OA_Users].[OA_DepartmentsID] WHERE [UserName]=N'" + pOA_UserName.Replace("'", "''") + "' AND ([Disable] IS NULL OR [Disable]=0)", MyDataTable, DBConnection, CommandTimeout, oTrans);
            _ForgetPasswordQuestion = 0;
            // When the first lookup yields no row, the same lookup runs again without Question and
            // Answer. _ForgetPasswordQuestion then stays 0, and CheckUserAndPassword tests for the
            // Answer column before reading it.
            if (MyDataTable.Rows.Count == 0)
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_UsersID],[Password],[OA_Users].[OA_DepartmentsID],[OA_Departments].[ParentID] FROM [OA_Departments] RIGHT JOIN [OA_Users] ON [OA_Departments].[OA_DepartmentsID]=[OA_Users].[OA_DepartmentsID] WHERE [UserName]=N'" + pOA_UserName.Replace("'", "''") + "' AND ([Disable] IS NULL OR [Disable]=0)", MyDataTable, DBConnection, CommandTimeout, oTrans);
            else
                _ForgetPasswordQuestion = MyDORVOTRO_Tools.GetIntValue(MyDataTable.Rows[0]["Question"].ToString());

            // Reads row 0 of MyDataTable filled just above. With no row at all it fails, which
            // covers both unknown and disabled user names.
            if (!CheckUserAndPassword(OA_UserPassword, SaveError, pCheckAnswer, pAnswer)) return false;

            _OA_UserName = pOA_UserName;
            // Replace removes every occurrence of OwnerApp, not just a trailing one.
            // lDatabaseConnection appends OwnerApp to the name it opens, so with OwnerApp "X" a
            // call with "Books" opens "BooksX" but stores "Books".
            _DatabaseName = OwnerApp != "" ? pDatabaseName.Replace(OwnerApp, "") : pDatabaseName;

            //Setting the properties.

            if (!SetProperties()) return false;

            // These two calls need _OA_DepartmentsID from SetProperties, which also reset both
            // strings to "". ReadTaskMenu, fillSystemVariables and both permission reads paste the
            // results into queries and tokens, so they must run after this point.
            MyDORVOTRO_Tools.GetParentAncestryIDs(ref _DepartmentAncestryIDs, "OA_Departments", "OA_DepartmentsID", _OA_DepartmentsID.ToString(), DBConnection, null, CommandTimeout);
            MyDORVOTRO_Tools.GetProgeny(ref _DepartmentProgenyIDs, "OA_Departments", "OA_DepartmentsID", _OA_DepartmentsID.ToString(), DBConnection, null, CommandTimeout);
            // Runs only after the user is authenticated, so an unknown user is reported as such
            // before any evaluation limit or convertor-state error.
            if (!GetParameters()) return false;
            // DataBaseVersion comes from GetParameters just above; the comparison cannot run
            // earlier.
            if (pCompareDataBaseAndSystemVersions)
            {
                if (!CompareDataBaseAndSystemVersions()) return false;
            }
            //System VariableS
            if (ReadTaskNames)
            {
                ReadTaskMenu();
            }
            // Called after the ancestry and progeny strings exist, because it copies them into the
            // token table.
            fillSystemVariables();
            // MakeActionLog was just loaded from OA_Parameters by GetParameters. The row goes to
            // whichever connection _isDBCompactEdition selects.
            if (MakeActionLog)
                MakeLog("LogIn", OA_UsersID);

            // Both permission tables are filled from the user ID and ancestry list, and
            // IsActionEnable, IsTableReadable and GetViewPermission read them for the rest of the
            // session.
            ReadViewPrmissions();
            ReadTablePrmissions();

            // A user whose department has ParentID 0 counts as administrator and may always change
            // the operation period. Anyone else gets the CanChangeOperationPeriod flag read from
            // OA_OperPeriods for their user ID.
            _CanChangeOperationPeriod = true;
            if (_DepartmentParentID != 0)
            {
                _CanChangeOperationPeriod = MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("CanChangeOperationPeriod", "OA_OperPeriods", "OA_UsersID=" + _OA_UsersID, DBConnection, CommandTimeout, oTrans));
            }

            return true;
        }//End of DatabaseConnection
        
        /// <summary>
        /// Logs in against a SQL Server Compact file and follows the same steps as the SQL Server
        /// overload. It stores no server settings, so SQLServer, ConnectionTimeout and
        /// CommandTimeout keep values from an earlier SQL Server login, or their defaults of "" and
        /// 0. MaxDatabaseSize and MaxBufferSize go straight to the helper.
        /// </summary>
        public bool DatabaseConnection(string pDatabaseName, string pOA_UserName, string OA_UserPassword, bool ReadTaskNames = false, bool SaveError = true, int MaxDatabaseSize=4091 ,int MaxBufferSize=0, bool pCompareDataBaseAndSystemVersions = false, bool pCheckAnswer = false, string pAnswer = "")
        {
            CreateErrorDataset();
            // On the live Compact connection this also sets _isInitialDatabase when the name
            // contains "InitDatabase", which MakeLog uses when logging out.
            if (!lDatabaseConnection(ref DBCeConnection, pDatabaseName, MaxDatabaseSize, MaxBufferSize))
                return false;

            MyDataTable.Clear();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_UsersID],[Password],[OA_Users].[OA_DepartmentsID],[OA_Users].[Question],[OA_Users].[Answer],[OA_Departments].[ParentID] FROM [OA_Departments] RIGHT JOIN [OA_Users] ON [OA_Departments].[OA_DepartmentsID]=[OA_Users].[OA_DepartmentsID] WHERE [UserName]=N'" + pOA_UserName.Replace("'", "''") + "' AND ([Disable] IS NULL OR [Disable]=0)", MyDataTable, DBCeConnection, CommandTimeout, oCeTrans);
            _ForgetPasswordQuestion = 0;
            if (MyDataTable.Rows.Count == 0)
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_UsersID],[Password],[OA_Users].[OA_DepartmentsID],[OA_Departments].[ParentID] FROM [OA_Departments] RIGHT JOIN [OA_Users] ON [OA_Departments].[OA_DepartmentsID]=[OA_Users].[OA_DepartmentsID] WHERE [UserName]=N'" + pOA_UserName.Replace("'", "''") + "' AND ([Disable] IS NULL OR [Disable]=0)", MyDataTable, DBCeConnection, CommandTimeout, oCeTrans);
            else
                _ForgetPasswordQuestion = MyDORVOTRO_Tools.GetIntValue(MyDataTable.Rows[0]["Question"].ToString());
            
            if (!CheckUserAndPassword(OA_UserPassword, SaveError, pCheckAnswer, pAnswer)) return false;

            _OA_UserName = pOA_UserName;
            _DatabaseName = OwnerApp != "" ? pDatabaseName.Replace(OwnerApp, "") : pDatabaseName;
           
            //Setting the properties.

            if (!SetProperties()) return false;

            // CommandTimeout here is whatever an earlier SQL Server login left, 0 if there was
            // none.
            MyDORVOTRO_Tools.GetParentAncestryIDs(ref _DepartmentAncestryIDs, "OA_Departments", "OA_DepartmentsID", _OA_DepartmentsID.ToString(), DBCeConnection, null, CommandTimeout);
            MyDORVOTRO_Tools.GetProgeny(ref _DepartmentProgenyIDs, "OA_Departments", "OA_DepartmentsID", _OA_DepartmentsID.ToString(), DBCeConnection, null, CommandTimeout);
            if (!GetParameters()) return false;
            if (pCompareDataBaseAndSystemVersions)
            {
                if (!CompareDataBaseAndSystemVersions()) return false;
            }
            //System VariableS
            if (ReadTaskNames)
            {
                ReadTaskMenu();
            }
            fillSystemVariables();
            if (MakeActionLog)
                MakeLog("LogIn", OA_UsersID);

            ReadViewPrmissions();
            ReadTablePrmissions();

            _CanChangeOperationPeriod = true;
            if (_DepartmentParentID != 0)
            {
                _CanChangeOperationPeriod =  MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("CanChangeOperationPeriod", "OA_OperPeriods", "OA_UsersID=" + _OA_UsersID, DBCeConnection, CommandTimeout, oCeTrans));

            }

            return true;
        }//End of DatabaseConnection

        private bool CompareDataBaseAndSystemVersions()
        {
            // System.Version throws for a string that is not two to four dot-separated numbers, so
            // a malformed stored version raises an exception here rather than producing an error
            // row.
            System.Version SystemVersionInfo = new System.Version(SystemVersion);
            if (SystemVersionInfo.CompareTo(new System.Version(DataBaseVersion)) > 0)
            {
                ErrorAdd(51197, "", "If you want to upgrade DataBase open it by system interface", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CompareDataBaseAndSystemVersions", "DORVOTRO_Administrate");
                return false;
            }
            if (SystemVersionInfo.CompareTo(new System.Version(DataBaseVersion)) < 0)
            {
                ErrorAdd(51198, "", "Please upgrade OA_BusinessObject and GalmeBex", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CompareDataBaseAndSystemVersions", "DORVOTRO_Administrate");
                return false;
            }
            return true;

        }
        /// <summary>
        /// Closes whichever connection the last live login opened. A failure is written straight
        /// into ErrorDataTable rather than through ErrorAdd, so IgnoreError does not suppress it
        /// and the ErrorPointer column stays empty.
        /// </summary>
        public bool CloseDatabase()
        {
            if (isDBCompactEdition)
            {
                try
                {
                    DBCeConnection.Close();
                }
                catch (SqlCeException MyException)
                {
                    // Only the first entry of the exception's Errors collection is recorded, with
                    // number -1 and error type 0.
                    ErrorDataTable.Rows.Add(-1, MyException.Errors[0].Message, "", "", 0, "DORVOTRO_BusinessObject", "DataBase", "Close", "");
                        return false;   
                }
                return true;
            }
            else
            {
                try
                {
                    DBConnection.Close();
                }
                catch (SqlException MyException)
                {
                    ErrorDataTable.Rows.Add(-1, MyException.Errors[0].Message, "", "", 0, "DORVOTRO_BusinessObject", "DataBase", "Close", "");
                    return false;
                }
                return true;
            }
        }//End of Close

        /// <summary>
        /// Reopens the same connection object that CloseDatabase closed, using the connection
        /// string it still holds. Failures are recorded the same way as in CloseDatabase, under the
        /// entry point "Close".
        /// </summary>
        public bool ReopenDatabase()
        {
            if (isDBCompactEdition)
            {
                try
                {
                    DBCeConnection.Open();
                }
                catch (SqlCeException MyException)
                {
                    ErrorDataTable.Rows.Add(-1, MyException.Errors[0].Message, "", "", 0, "DORVOTRO_BusinessObject", "DataBase", "Close", "");
                    return false;
                }
                return true;
            }
            else
            {
                try
                {
                    DBConnection.Open();
                }
                catch (SqlException MyException)
                {
                    ErrorDataTable.Rows.Add(-1, MyException.Errors[0].Message, "", "", 0, "DORVOTRO_BusinessObject", "DataBase", "Close", "");
                    return false;
                }
                return true;
            }
        }//End of ReopenDatabase

        /// <summary>
        /// Checks one of two secrets against row 0 of MyDataTable. In password mode a NULL stored
        /// password counts as "", so only an empty input matches it. In answer mode the stored
        /// answer is trimmed and must be non-blank and equal to pAnswer as given; pAnswer is not
        /// trimmed. Example: a stored " blue " matches "blue" but not " blue".
        /// </summary>
        bool CheckUserAndPassword(string OA_UserPassword, bool SaveError, bool pCheckAnswer, string pAnswer)
        {
            // No row means the user name is unknown or disabled; both give the same error 51016,
            // and only when SaveError is true.
            if (MyDataTable.Rows.Count==0)
            {
                if (SaveError) ErrorAdd(51016, "", "Check user name and password.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DatabaseConnection","DORVOTRO_UC");
                return false;
            }
            string passStr="";
            string answStr="";

            if (!pCheckAnswer)
            {
                // The Password column is a byte array that the helper decrypts to text before
                // comparing it with the typed password.
                if (!DBNull.Value.Equals(MyDataTable.Rows[0]["Password"]))
                    passStr = MyDORVOTRO_Tools.DecreptPassword((byte[])MyDataTable.Rows[0]["Password"]);

                if (passStr != OA_UserPassword)
                {
                    if (SaveError) ErrorAdd(51017, "Incorrect password!", "Check user name and password.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DatabaseConnection","DORVOTRO_UC");
                    return false;
                }
                _OA_UserPassword = passStr;
            }
            else
            {

                // The Answer column is missing when the login fell back to the lookup without
                // Question and Answer; answer mode then always fails.
                if (!MyDORVOTRO_Tools.CheckColumnExistanceInDataTable(MyDataTable, "Answer"))
                {
                    if (SaveError) ErrorAdd(51227, "Incorrect answer!", "Check answer on question.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DatabaseConnection", "DORVOTRO_UC");
                    return false;
                }

                if (!DBNull.Value.Equals(MyDataTable.Rows[0]["Answer"]))
                {
                    answStr = MyDORVOTRO_Tools.DecreptPassword((byte[])MyDataTable.Rows[0]["Answer"]);
                }
                // A blank stored answer never matches, so a user who never set an answer cannot
                // use this route even with an empty pAnswer.
                if (answStr.Trim() == "" || answStr.Trim() != pAnswer)
                {
                    if (SaveError) ErrorAdd(51227, "Incorrect answer!", "Check answer on question.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DatabaseConnection", "DORVOTRO_UC");
                    return false;
                }
                // After a correct answer the stored password is decrypted and kept, so
                // OA_UserPassword returns it even though the caller never typed it.
                _OA_UserPassword = MyDORVOTRO_Tools.DecreptPassword((byte[])MyDataTable.Rows[0]["Password"]);
            }
            return true;
        }//End of CheckUserAndPassword

        /// <summary>
        /// On a Compact database this returns the local machine clock. On SQL Server it asks the
        /// server for GETDATE() and parses the returned text with DateTime.Parse under the current
        /// culture.
        /// </summary>
        public DateTime ServerDateTime()
        {
            DateTime MyDateTime;
            if (_isDBCompactEdition)
            {
                return DateTime.Now;
            }

            var MyStr = MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS CurrentDateTime", DBConnection, CommandTimeout, oTrans);
            MyDateTime = DateTime.Parse(MyStr);

            return MyDateTime;
        }//End of ServerDateTime

        /// <summary>
        /// Resets every parameter to a known default, then reads the single OA_Parameters row. It
        /// first tries a query joined to currency and cost names and falls back to SELECT * when
        /// that does not yield exactly one row. Afterwards it enforces the evaluation row limits
        /// and refuses a database whose convertor status is "not completed". It returns false with
        /// an error row on any of these failures.
        /// </summary>
        bool GetParameters()
        {
            // These defaults stay in effect for any value the reads below cannot supply, for
            // example the currency and cost names in the fallback path.
            _RegisterCurrenciesID = 0;
            _RegisterCurrenciesID2 = 0;
            _RegisterCurrency = "";
            _RegisterCurrency2 = "";
            _RegisterCurrencyName = "";
            _RegisterCurrencyName2 = "";
            _RegisterCostCentreID = 0;
            _RegisterCostCentre = "";
            _RegisterCostUnitID = 0;
            _RegisterCostUnit = "";
            _MakeActionLog = true;
            _SetTransactionCreateAndLastUpdateDateTime = true;
            _DataBaseVersion = "6.0.0.0";
            _DatabaseType = "0";
            _DatabaseLanguage = "0";
            _ComboButtonListItemsCount = 10;
            DataTable dt = new DataTable();
            // The RIGHT JOINs keep the OA_Parameters row even when its currency, cost centre or
            // cost unit IDs match nothing; the joined names then come back NULL and become "".
            string MySQLString = "SELECT [OA_Parameters].[RegisterCurrenciesID],[OA_Parameters].[RegisterCurrenciesID2],[OA_Parameters].[OA_CostCentreID],[OA_Parameters].[OA_CostUnitID],[OA_Parameters].[MakeActionLog],[OA_Parameters].[SetTransactionCreateAndLastUpdateDateTime],[OA_Parameters].[ComboButtonListItemsCount],[OA_CostUnit].[Name] AS [CostUnit],[OA_CostCentre].[Name] AS [CostCentre],[OA_Currencies1].[Currency] AS [Register currency],[OA_Currencies1].[Name] AS [Register currency name],[OA_Currencies2].[Currency] AS [Register currency2],[OA_Currencies2].[Name] AS [Register currency name2],[OA_Parameters].[Major],[OA_Parameters].[Minor],[OA_Parameters].[Revision],[OA_Parameters].[BuildNumber],[OA_Parameters].[DatabaseType],[OA_Parameters].[DatabaseLanguage],[OA_Parameters].[WOBConvertorStatus] FROM [OA_CostUnit] RIGHT JOIN ([OA_CostCentre] RIGHT JOIN ([OA_Currencies] AS [OA_Currencies2] RIGHT JOIN ([OA_Currencies] AS [OA_Currencies1] RIGHT JOIN  [OA_Parameters]ON [OA_Currencies1].[OA_CurrenciesID]=[OA_Parameters].[RegisterCurrenciesID]) ON [OA_Currencies2].[OA_CurrenciesID]=[OA_Parameters].[RegisterCurrenciesID2])ON [OA_CostCentre].[OA_CostCentreID]=[OA_Parameters].[OA_CostCentreID])ON [OA_CostUnit].[OA_CostUnitID]=[OA_Parameters].[OA_CostUnitID]";
            // Both connections and both transactions go to the helper here, unlike the login
            // lookups, which pass only the one connection in use.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString, dt, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);

            // Exactly one row is required; zero rows or several rows both fall through to the
            // plain SELECT * below.
            if (dt.Rows.Count == 1)
            {
                _RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["RegisterCurrenciesID"].ToString());
                _RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["RegisterCurrenciesID2"].ToString());
                _RegisterCurrency = dt.Rows[0]["Register currency"].ToString();
                _RegisterCurrency2 = dt.Rows[0]["Register currency2"].ToString();
                _RegisterCurrencyName = dt.Rows[0]["Register currency name"].ToString();
                _RegisterCurrencyName2 = dt.Rows[0]["Register currency name2"].ToString();
                _RegisterCostCentreID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostCentreID"].ToString());
                _RegisterCostCentre = dt.Rows[0]["CostCentre"].ToString();
                _RegisterCostUnitID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostUnitID"].ToString());
                _RegisterCostUnit = dt.Rows[0]["CostUnit"].ToString();
                _MakeActionLog = MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["MakeActionLog"].ToString());
                _SetTransactionCreateAndLastUpdateDateTime = MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["SetTransactionCreateAndLastUpdateDateTime"].ToString());
                _DataBaseVersion = dt.Rows[0]["Major"].ToString() + "." + dt.Rows[0]["Minor"].ToString() + "." + dt.Rows[0]["Revision"].ToString() + "." + dt.Rows[0]["BuildNumber"].ToString();
                _DatabaseType = dt.Rows[0]["DatabaseType"].ToString();
                _DatabaseLanguage = dt.Rows[0]["DatabaseLanguage"].ToString();
                _ComboButtonListItemsCount = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["ComboButtonListItemsCount"].ToString());
                // GetIntValue of a NULL or small value, for example 0 or 4, is raised to the floor
                // of 10.
                if (_ComboButtonListItemsCount < 10)
                    _ComboButtonListItemsCount = 10;
                // A NULL status means the database never went through the convertor. Otherwise the
                // boolean value picks completed or not completed.
                if (DBNull.Value.Equals(dt.Rows[0]["WOBConvertorStatus"]))
                    _WOBConvertorStatus = WOBConvertorStatusENUM.WOBNotConverted;
                else
                    if (MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["WOBConvertorStatus"].ToString()))
                        _WOBConvertorStatus = WOBConvertorStatusENUM.WOBConvertorCompleted;
                    else
                        _WOBConvertorStatus = WOBConvertorStatusENUM.WOBConvertorNotCompleted;
                // "..." is exactly what four empty version columns produce when joined with dots.
                if (_DataBaseVersion == "..." || _DataBaseVersion == "")
                {
                    _DataBaseVersion = "6.0.0.0";
                }
                if (_DatabaseType == "")
                    _DatabaseType = "0";
                if (_DatabaseLanguage == "")
                    _DatabaseLanguage = "0";
               
            }
            else
            {
                // The plain table carries no joined currency, cost centre or cost unit names, so
                // those stay "" from the reset above, and ComboButtonListItemsCount is not read
                // here and stays 10.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM [OA_Parameters]", dt, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);
                if (dt.Rows.Count == 1)
                {
                    // A column missing from OA_Parameters throws at the first read that needs it.
                    // Fields assigned before that point keep what they read, later ones keep their
                    // defaults, and the exception is swallowed.
                    try
                    {

                        _RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["RegisterCurrenciesID"].ToString());
                        _RegisterCurrenciesID2 = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["RegisterCurrenciesID2"].ToString());
                        _RegisterCostCentreID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostCentreID"].ToString());
                        _RegisterCostUnitID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostUnitID"].ToString());
                        _MakeActionLog = MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["MakeActionLog"].ToString());
                        _SetTransactionCreateAndLastUpdateDateTime = MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["SetTransactionCreateAndLastUpdateDateTime"].ToString());
                        _DataBaseVersion = dt.Rows[0]["Major"].ToString() + "." + dt.Rows[0]["Minor"].ToString() + "." + dt.Rows[0]["Revision"].ToString() + "." + dt.Rows[0]["BuildNumber"].ToString();
                        _DatabaseType = dt.Rows[0]["DatabaseType"].ToString();
                        _DatabaseLanguage = dt.Rows[0]["DatabaseLanguage"].ToString();
                        if (DBNull.Value.Equals(dt.Rows[0]["WOBConvertorStatus"]))
                            _WOBConvertorStatus = WOBConvertorStatusENUM.WOBNotConverted;
                        else
                            if (MyDORVOTRO_Tools.GetBooleanValue(dt.Rows[0]["WOBConvertorStatus"].ToString()))
                                _WOBConvertorStatus = WOBConvertorStatusENUM.WOBConvertorCompleted;
                            else
                                _WOBConvertorStatus = WOBConvertorStatusENUM.WOBConvertorNotCompleted;

                    }
                    catch
                    {

                    }
                    if (_DataBaseVersion == "..." || _DataBaseVersion == "")
                    {
                        _DataBaseVersion = "6.0.0.0";
                    }
                    if (_DatabaseType == "")
                        _DatabaseType = "0";
                    if (_DatabaseLanguage == "")
                        _DatabaseLanguage = "0";
                   
                }
                else
                {
                    // Reached only when neither query yields exactly one row. The error carries
                    // the helper's last error number and text, together with the joined query
                    // string.
                    ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MySQLString, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetParameters", "DORVOTRO_Accounting");
                    return false;
                }
            }
            // The evaluation limits are at most 200 transactions that are not start balances, 30
            // items and 30 debitors/creditors. A count equal to a limit still passes, for example
            // exactly 200 transactions. These counts pass ConnectionTimeout where the other
            // queries pass CommandTimeout.
            if (EvaluationCopy)
            {
                string s = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", DBCeConnection, DBConnection, ConnectionTimeout, oCeTrans, oTrans);
                if (MyDORVOTRO_Tools.GetIntValue(s) > 200)
                {
                    ErrorAdd(51205, "", "<T>This database contains more than the allowed number of transactions.</T> (" + s + ">200)\n[" + DatabaseName + "]", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetParameters", "DORVOTRO_Accounting");
                    return false;
                }
                s = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Items", DBCeConnection, DBConnection, ConnectionTimeout, oCeTrans, oTrans);
                if (MyDORVOTRO_Tools.GetIntValue(s) > 30)
                {
                    ErrorAdd(51205, "", "<T>This database contains more than the allowed number of Items.</T> (" + s + ">30)\n[" + DatabaseName + "]", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetParameters", "DORVOTRO_Accounting");
                    return false;
                }
                s = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_DebitorCreditor", DBCeConnection, DBConnection, ConnectionTimeout, oCeTrans, oTrans);
                if (MyDORVOTRO_Tools.GetIntValue(s) > 30)
                {
                    ErrorAdd(51205, "", "<T>This database contains more than the allowed number of Debitor/Creditors.</T> (" + s + ">30)\n[" + DatabaseName + "]", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetParameters", "DORVOTRO_Accounting");
                    return false;
                }
            }
            // Only a stored false blocks the login; a NULL or true status lets it go on.
            if (_WOBConvertorStatus == WOBConvertorStatusENUM.WOBConvertorNotCompleted)
            {
                ErrorAdd(51207, "", "<T>If converting process is completed, please delete this database.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetParameters", "DORVOTRO_Accounting");
                return false;
            }
            return true;
        }//End of GetParameters

        /// <summary>
        /// The first call adds the three columns; later calls only clear the rows, so a second
        /// login on the same instance does not duplicate tokens. Example: user 12 in department 3
        /// gives rows [*UsersID*] → "12" and [*DepartmentsID*] → "3".
        /// </summary>
        void fillSystemVariables()
        {
            //fill System Variables
            if (SystemVariables.Columns.Count == 0)
            {
                SystemVariables.Columns.Add("Variable", typeof(string));
                SystemVariables.Columns.Add("Description", typeof(string));
                SystemVariables.Columns.Add("Value", typeof(string));
            }
            else
            {
                SystemVariables.Clear();
            }

            SystemVariables.Rows.Add("[*UsersID*]", "ID of currently entered user.", _OA_UsersID.ToString());
            SystemVariables.Rows.Add("[*DepartmentsID*]", "Department ID of currently entered user.", _OA_DepartmentsID.ToString());
            SystemVariables.Rows.Add("[*DepartmentProgenyIDs*]", "User department and progeny department IDs of currently entered user.", _DepartmentProgenyIDs);
            SystemVariables.Rows.Add("[*DepartmentAncestryIDs*]", "User department and department ancestry IDs of currently entered user.", _DepartmentAncestryIDs);
            
        }//End of fillSystemVariables
        /// <summary>
        /// Copies the user ID, department ID and department parent from row 0 of MyDataTable and
        /// decides administrator status: ParentID 0 makes the user an administrator. int.Parse
        /// throws when ParentID is NULL, which happens when the join found no department. That
        /// becomes error 51016 and the login fails.
        /// </summary>
        private bool SetProperties()
        {
            try
            {
                _OA_UsersID = int.Parse(MyDataTable.Rows[0]["OA_UsersID"].ToString());
                _OA_DepartmentsID = int.Parse(MyDataTable.Rows[0]["OA_DepartmentsID"].ToString());
                _DepartmentParentID = int.Parse(MyDataTable.Rows[0]["ParentID"].ToString());
                _DepartmentAncestryIDs = "";
                _DepartmentProgenyIDs = "";
                _UserIsAdministrator = false;
                if (_DepartmentParentID == 0)
                {
                    _UserIsAdministrator = true;
                }
            }
            catch
            {
                ErrorDescroption = "Incorrect assignment user info";
                ErrorAdd(51016, "", ErrorDescroption, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetProperties", "DORVOTRO_UC");
                return false;
            }
            return true;
        }//End of SetProperties
        /// <summary>
        /// Runs the SQL Server connection routine on the caller's own connection object. Because
        /// that object is not DBConnection, the live connection, its log rows and the edition flags
        /// are left alone, but the license fields are still refreshed from the helper. The
        /// connection is not closed here, and the ref lets the helper hand back the object it used.
        /// </summary>
        public bool CheckDBConnection(string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string pDatabaseName, int ConnectionTimeout, ref SqlConnection lConnection)
        {
            bool res = lDatabaseConnection(ref lConnection, SQLServer, UseWindowsAuthentication, DatabaseUserName, DatabaseUserPassword, pDatabaseName, ConnectionTimeout);
            return res;
        }//End of CheckDBConnection
        /// <summary>
        /// Opens a throwaway Compact connection with the default size limits, closes it again and
        /// reports whether opening worked; failures also add an error row.
        /// </summary>
        public bool CheckDBConnection(string pDatabaseName)
        {
            SqlCeConnection lConnection = new SqlCeConnection();
            bool res = lDatabaseConnection(ref lConnection, pDatabaseName);
            lConnection.Close();
            return res;
        }//End of CheckDBConnection
        /// <summary>
        /// Opens or replaces a SQL Server connection. For the live connection it first logs the old
        /// session out, and on success it marks the session as SQL Server, refreshes the license
        /// values and closes an open Compact connection after logging that session out. On failure
        /// it records the helper's error and returns false.
        /// </summary>
        bool lDatabaseConnection(ref SqlConnection pDBConnection, string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string pDatabaseName, int ConnectionTimeout)
        {
            // A check opens a connection of its own and leaves the live one and its flags alone.
            bool IsLiveConnection = ReferenceEquals(pDBConnection, DBConnection);
            // The LogOut row has to be written before the helper replaces the connection, while
            // the old session is still reachable.
            if (IsLiveConnection && DBConnection.State == ConnectionState.Open)
                if (MakeActionLog) MakeLog("LogOut", OA_UsersID);

            // OwnerApp is appended to the name, so an empty OwnerApp opens the name as given.
            if (MyDORVOTRO_Tools.DatabaseConnection(ref pDBConnection, SQLServer, UseWindowsAuthentication, DatabaseUserName, DatabaseUserPassword, pDatabaseName + OwnerApp, ConnectionTimeout))
            {
                if (IsLiveConnection)
                {
                    // _isDBCompactEdition becomes false before the Compact session is logged out
                    // below, which is why that MakeLog call forces the Compact connection.
                    _isDBCompactEdition = false;
                    _isInitialDatabase = false;
                }
                // Copied on every successful connection, including CheckDBConnection calls, so a
                // check can change the license values the session reports.
                _LicenseType = MyDORVOTRO_Tools.LicenseType;
                _LicenseManufacturing = MyDORVOTRO_Tools.LicenseManufacturing;
                _LicenseProgramming = MyDORVOTRO_Tools.LicenseProgramming;
                _LicenseManagerialAccounting = MyDORVOTRO_Tools.LicenseManagerialAccounting;
                _LicenseCreateTablesAndViews = MyDORVOTRO_Tools.LicenseCreateTablesAndViews;
                _HASPDate = MyDORVOTRO_Tools.HASPDate;
                if (IsLiveConnection && DBCeConnection != null)
                    if (DBCeConnection.State == ConnectionState.Open)
                    {
                        // forceSQLCEConnection sends this LogOut row to the Compact file that is
                        // about to close, not to the new SQL Server connection.
                        if (MakeActionLog) MakeLog("LogOut", OA_UsersID, "", "", "", true, false);
                        DBCeConnection.Close();
                    }
            }
            else
            {
                // The helper's ErrorDescription is cleared after it has been copied, so the next
                // failure does not show this message again.
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
                return false;
            }
            return true;
        }//End of lDatabaseConnection

        /// <summary>
        /// The Compact counterpart of the routine above. On the live connection it sets the Compact
        /// and initial-database flags, refreshes the license values and closes an open SQL Server
        /// connection after logging that session out. On failure it writes a registry value through
        /// the helper, records the error and returns false.
        /// </summary>
        bool lDatabaseConnection(ref SqlCeConnection pDBCeConnection, string pDatabaseName,int MaxDatabaseSize = 4091 , int MaxBufferSize = 0)
        {
            // A check opens a connection of its own and leaves the live one and its flags alone.
            bool IsLiveConnection = ReferenceEquals(pDBCeConnection, DBCeConnection);
            // At this point _isDBCompactEdition still describes the previous session, so forcing
            // the Compact connection keeps the LogOut row on the file being replaced.
            if (IsLiveConnection && DBCeConnection.State == ConnectionState.Open)
                if (MakeActionLog) MakeLog("LogOut", OA_UsersID, "", "", "", true, false);

            if (MyDORVOTRO_Tools.DatabaseConnection(ref pDBCeConnection, pDatabaseName + OwnerApp, MaxDatabaseSize , MaxBufferSize ))
            {
                if (IsLiveConnection)
                {
                    _isDBCompactEdition = true;
                    _isInitialDatabase = false;
                    // IndexOf is case-sensitive here, so only names containing "InitDatabase" with
                    // exactly that casing mark the session as the initial database.
                    if (pDatabaseName.IndexOf("InitDatabase") != -1)
                    {
                        _isInitialDatabase = true;
                    }
                }

                _LicenseType = MyDORVOTRO_Tools.LicenseType;
                _LicenseManufacturing = MyDORVOTRO_Tools.LicenseManufacturing;
                _LicenseProgramming = MyDORVOTRO_Tools.LicenseProgramming;
                _LicenseManagerialAccounting = MyDORVOTRO_Tools.LicenseManagerialAccounting;
                _LicenseCreateTablesAndViews = MyDORVOTRO_Tools.LicenseCreateTablesAndViews;
                _HASPDate = MyDORVOTRO_Tools.HASPDate;
                if (IsLiveConnection && DBConnection != null)
                    if (DBConnection.State == ConnectionState.Open)
                    {
                        // forceSQLConnection writes this LogOut row to the SQL Server session
                        // being closed, since _isDBCompactEdition already reads true.
                        if (MakeActionLog) MakeLog("LogOut", OA_UsersID, "", "", "", false, true);
                        DBConnection.Close();
                    }
            }
            else
            {
                MyDORVOTRO_Tools.SetRegistry("Debug", "700");
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "lDatabaseConnection", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
                return false;
            }
            return true;
        }//End of lDatabaseConnection

        /// <summary>
        /// Clears the shared MyDataTable and lets the helper fill it with the users of the given
        /// SQL Server database. The helper's result is not checked, so a failure adds no error row
        /// here.
        /// </summary>
        public DataTable GetOA_Users(string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string pDatabaseName, int ConnectionTimeout)
        {
            MyDataTable.Clear();
            MyDORVOTRO_Tools.GetUsers(SQLServer, UseWindowsAuthentication, DatabaseUserName, DatabaseUserPassword, pDatabaseName, ConnectionTimeout, ref MyDataTable);
            return MyDataTable;
        }
        /// <summary>
        /// The Compact variant. A failed read adds an error row, and the table is returned either
        /// way, possibly empty.
        /// </summary>
        public DataTable GetOA_Users(string pDatabaseName,int MaxDatabaseSize = 4091, int MaxBufferSize = 0)
        {
            MyDataTable.Clear();
            if (!MyDORVOTRO_Tools.GetUsers(pDatabaseName, ref MyDataTable, MaxDatabaseSize, MaxBufferSize))
            {
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetOA_Users", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
            }
            return MyDataTable;
        }
        /// <summary>
        /// Reads the task menu with an unconditional fetch, trims it by user permissions for
        /// non-administrators and by license for everyone, and makes sure a MenuText_Translated
        /// column exists. Clearing rows rather than whole tables keeps the columns from earlier
        /// reads.
        /// </summary>
        private void ReadTaskMenu()
        {
            this.TaskMenu.Rows.Clear();
            this.DataTableDLL.Rows.Clear();
            this.DisableTaskMenu.Rows.Clear();
            // Menu items without a macro have a NULL MacroType after the RIGHT JOIN and are kept;
            // items whose macro type is 0 or 5 are kept too, and items with any other type are
            // dropped. Ordering by Level and then SequenceNumber places parents before deeper
            // items.
            string MySQLString = "Select [T].[OA_TaskMenuID],[T].[MenuText],[T].[ParentID],[T].[DLL],[T].[FormName],[T].[ViewName],[T].[SequenceNumber],[T].[GUID],[T].[Image],[T].[Level],[T].[OA_StylesID],[T].[OA_MacrosID],[T].[OA_StylesID],[M].[Name] AS [Macro],[M].[MacroType]  FROM [OA_Macros] AS [M]  RIGHT JOIN  [OA_TaskMenu] AS [T] ON [M].[OA_MacrosID]=[T].[OA_MacrosID]  WHERE [M].[MacroType] IS NULL OR [M].[MacroType] = 0 OR [M].[MacroType] = 5 ORDER BY [T].[Level],[T].[SequenceNumber]";
            string MySQLString_1 = "Select [DLL],COUNT(*) FROM [OA_TaskMenu] GROUP BY [DLL]";
            // _DepartmentAncestryIDs must already be filled, so disabled entries set on any
            // ancestor department also hide the item.
            string MySQLString_2 = "Select * FROM [OA_MenuDesable] WHERE [OA_UsersID]=" + OA_UsersID + " OR [OA_DepartmentsID] IN(" + _DepartmentAncestryIDs + ")";
            if (_isDBCompactEdition)
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString, TaskMenu, DBCeConnection, CommandTimeout, oCeTrans);
                MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString_1, DataTableDLL, DBCeConnection, CommandTimeout, oCeTrans);
                // Administrators skip the disabled-menu table entirely, so DisableTaskMenu stays
                // empty for them.
                if (!UserIsAdministrator)
                {
                    MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString_2, DisableTaskMenu, DBCeConnection, CommandTimeout, oCeTrans);
                    RemoveNotPermittedMenuItems();
                }
                
            }
            else
            {
                MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString, TaskMenu, DBConnection, CommandTimeout, oTrans);
                MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString_1, DataTableDLL, DBConnection, CommandTimeout, oTrans);
                if (!UserIsAdministrator)
                {
                    MyDORVOTRO_Tools.FillDataTableFromDatabase(MySQLString_2, DisableTaskMenu, DBConnection, CommandTimeout, oTrans);
                    RemoveNotPermittedMenuItems();
                }
            }
            // License pruning applies to administrators as well, since it runs after the
            // permission branch.
            ReflectLicence();
            // The column is added only when missing, so repeated reads on the same table do not
            // fail on a duplicate column.
            if(MyDORVOTRO_Tools.GetColumnIndexInDatatable(TaskMenu, "MenuText_Translated") == -1)
                TaskMenu.Columns.Add("MenuText_Translated", typeof(string));
        }//End of ReadTaskMenu
        /// <summary>
        /// Removes licensed-out menu branches by their GUIDs. A single-currency license removes
        /// four branches, a dual register currency license removes one of those four, and any other
        /// type removes none here. Manufacturing and managerial accounting branches go whenever the
        /// matching license value is not 1.
        /// </summary>
        private void ReflectLicence()//Delete not licenced menu items
        {
            switch (LicenseType)
            {
                case LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency:
                    RealDeleteNotLicencedMenu("7524e966-3bc1-498c-8c8a-93773e4a650e");
                    RealDeleteNotLicencedMenu("67adfbe6-f807-4c75-92b9-d7e72957bec2");
                    RealDeleteNotLicencedMenu("1cb5aae9-c155-4cb9-ba36-19ef4d9c4179");
                    RealDeleteNotLicencedMenu("74738995-f266-4713-bc59-18bfaae583cf");
                    break;
                case LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency:
                    RealDeleteNotLicencedMenu("74738995-f266-4713-bc59-18bfaae583cf");
                    break;
            }
            if (LicenseManufacturing != 1)
            {
                RealDeleteNotLicencedMenu("2bd23389-6694-4571-8d6f-e13ca50dcba4");
            }
            if (LicenseManagerialAccounting != 1)
            {
                RealDeleteNotLicencedMenu("4d235e1e-fe88-47f5-bda6-870dd8013081");
                RealDeleteNotLicencedMenu("7b2ba5e7-a599-41a6-b89b-c31b5aca3844");
                RealDeleteNotLicencedMenu("ca766d8a-5f77-4764-8e90-2845378eaf24");
            }
            // AcceptChanges turns the rows marked Deleted into real removals, so callers never see
            // them in TaskMenu.Rows.
            TaskMenu.AcceptChanges();
        }
        /// <summary>
        /// Finds the first TaskMenu row with the given GUID and deletes it together with its whole
        /// subtree; an unknown GUID changes nothing.
        /// </summary>
        private void RealDeleteNotLicencedMenu(string GUIDStr)
        {
            int index = MyDORVOTRO_Tools.FindInDataTable(TaskMenu, "GUID", GUIDStr,0,false);
            if (index != -1)
            {
                DataRow DRow = TaskMenu.Rows[index];
                DeteleTaskMenu(DRow);
            }
        }
        /// <summary>
        /// Walks TaskMenu by index and deletes every item whose GUID appears in DisableTaskMenu,
        /// together with its children.
        /// </summary>
        private void RemoveNotPermittedMenuItems()
        {
            // Deleted rows stay in Rows until AcceptChanges, so indexes stay stable while the loop
            // deletes.
            for (int i = 0; i < TaskMenu.Rows.Count; i++)
            {
                // Reading a column of a row marked Deleted throws, so such rows are skipped; they
                // were already removed as children of an earlier item.
                if (TaskMenu.Rows[i].RowState != DataRowState.Deleted)
                {
                    int index = MyDORVOTRO_Tools.FindInDataTable(DisableTaskMenu, "GUID", TaskMenu.Rows[i]["GUID"].ToString(),0,false);
                    if (index != -1)
                    {
                        DataRow DRow = TaskMenu.Rows[i];
                        DeteleTaskMenu(DRow);
                    }
                }
            }
            TaskMenu.AcceptChanges();
        }
        /// <summary>
        /// Deletes depth-first: children are found by ParentID and removed before their parent.
        /// Example: item 5 with child 8, which has child 12, deletes 12, then 8, then 5.
        /// </summary>
        private void DeteleTaskMenu(DataRow TaskDTRow)
        {
            string MenuIDStr = TaskDTRow["OA_TaskMenuID"].ToString();
            // OA_TaskMenuID is compared as quoted text, for example ParentID='5', and the
            // DataTable expression converts it to the column's type.
            DataRow[] TaskDTRowsChild = TaskMenu.Select("ParentID='" + MenuIDStr + "'");
            for (int i = 0; i < TaskDTRowsChild.Length; i++)
            {
                if (TaskDTRowsChild[i].RowState != DataRowState.Deleted)
                {
                    DeteleTaskMenu(TaskDTRowsChild[i]);
                }
            }
            if (TaskDTRow.RowState != DataRowState.Deleted)
            {
                TaskDTRow.Delete();
            }
            return;
        }//End of DeteleTaskMenu
        /// <summary>
        /// Clears all earlier error rows before anything else, so a caller loses any errors
        /// recorded before this call. While EvaluationCopy is true it returns true without asking
        /// the helper.
        /// </summary>
        public bool HASP_Detect(bool HASP_IsLocal, string HASP_IPAddress)
        {
            ErrorClear();
            if (EvaluationCopy) return true;
            if (!MyDORVOTRO_Tools.HASP_Detect(HASP_IsLocal, HASP_IPAddress))
            {
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error in HASP detection!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
                return false;
            }
            return true;
        }//End of HASP_Detect
        /// <summary>
        /// Unlike the other HASP_ methods there is no evaluation shortcut here; the helper is
        /// always called and fills the caller's table and count.
        /// </summary>
        public bool HASP_Users(ref DataTable HASP_Users, ref int ActiveUsers)
        {
            if (!MyDORVOTRO_Tools.HASP_Users(ref HASP_Users, ref ActiveUsers))
            {
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error in HASP detection!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
                return false;
            }
            return true;
        }//End of HASP_Users
        /// <summary>
        /// While EvaluationCopy is true this returns true at once, and every ref argument keeps the
        /// value the caller passed in.
        /// </summary>
        public bool HASP_MEMO(bool HASPIsLocal, string HASP_IPAddress, ref DateTime HASPDate, ref int HASPUsersLimit, ref LicenseCurrencyTypeENUM LicenseType, ref int Manufacturing, ref int Programming, ref int ManagerialAccounting, ref int CreateTablesAndViews, bool GetFromHASP = false)
        {
            if (EvaluationCopy) return true;
            
            if (!MyDORVOTRO_Tools.HASP_MEMO(HASPIsLocal, HASP_IPAddress, ref HASPDate, ref HASPUsersLimit, ref LicenseType, ref Manufacturing, ref Programming, ref ManagerialAccounting, ref CreateTablesAndViews, GetFromHASP))
            {
                ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error in HASP detection!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DorvotroAccountingDemo");
                MyDORVOTRO_Tools.ErrorDescription = "";
                return false;
            }
            return true;
        }//End of HASP_MEMO
        /// <summary>
        /// Returns without calling the helper while EvaluationCopy is true or when OwnerApp equals
        /// the fixed key value.
        /// </summary>
        public void HASP_LogOut()
        {
            if (EvaluationCopy) return;

            if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER") return;
            MyDORVOTRO_Tools.HASP_LogOut();
        } // End of HASP_LogOut

        /// <summary>
        /// Each license property below reads the value copied from the helper at the last
        /// successful connection. A set is ignored unless OwnerApp equals the fixed key value, and
        /// even an accepted value is overwritten by the next successful connection.
        /// </summary>
        public LicenseCurrencyTypeENUM LicenseType
        {
            get { return _LicenseType; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _LicenseType = value;
                }
            }
        }
        public int LicenseManufacturing
        {
            get { return _LicenseManufacturing; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _LicenseManufacturing = value;
                }
            }
        }
        public int LicenseManagerialAccounting
        {
            get { return _LicenseManagerialAccounting; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _LicenseManagerialAccounting = value;
                }
            }
        }
        public int LicenseProgramming
        {
            get { return _LicenseProgramming; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _LicenseProgramming = value;
                }
            }
        }
        public int LicenseCreateTablesAndViews
        {
            get { return _LicenseCreateTablesAndViews; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _LicenseCreateTablesAndViews = value;
                }
            }
        }
        /// <summary>
        /// Follows the same rule as the license properties: readable always, settable only for the
        /// fixed OwnerApp value, and DateTime.MinValue before any connection.
        /// </summary>
        public DateTime HASPDate
        {
            get { return _HASPDate; }
            set
            {
                if (OwnerApp == "OWNER_APP_KEY_PLACEHOLDER")
                {
                    _HASPDate = value;
                }
            }
        }

        /// <summary>
        /// Idempotent: once columns exist it returns at once. The ten columns are in the positional
        /// order that ErrorAdd, CloseDatabase and ReopenDatabase use when they add rows.
        /// </summary>
        public void CreateErrorDataset()
        {
            if (ErrorDataTable.Columns.Count > 0) return;
            ErrorDataTable.Columns.Add("ErrorNumber", typeof(int));
            ErrorDataTable.Columns.Add("Description", typeof(string));
            ErrorDataTable.Columns.Add("Comment", typeof(string));
            ErrorDataTable.Columns.Add("Command", typeof(string));
            ErrorDataTable.Columns.Add("ErrorType", typeof(ErrorTypeENUM));
            ErrorDataTable.Columns.Add("Source", typeof(string));
            ErrorDataTable.Columns.Add("Class", typeof(string));
            ErrorDataTable.Columns.Add("EntryPoint", typeof(string));
            ErrorDataTable.Columns.Add("ResourceDLL_ForTranslation", typeof(string));
            ErrorDataTable.Columns.Add("ErrorPointer", typeof(int));
        }//End of CreateErrorDataset
        /// <summary>
        /// While true, ErrorAdd drops every error silently; rows added directly by CloseDatabase
        /// and ReopenDatabase still appear.
        /// </summary>
        public bool IgnoreError = false;
        /// <summary>
        /// Appends one error row. Numbers below 51000 are stored with the given description and no
        /// ErrorPointer. Numbers from 51000 up take their description from ErrorDescriptions,
        /// falling back to the given Description when the lookup returns "". Example: 51017 with
        /// "Incorrect password!" stores the looked-up text if one exists.
        /// </summary>
        public void ErrorAdd(int ErrorNumber, string Description, string Comment, string Command, ErrorTypeENUM ErrorType, string Source, string Class, string EntryPoint, string ResourceDLL_ForTranslation = "", int ErrorPointer = 0)
        {
            // Columns are ensured before the IgnoreError check, so a call on a fresh instance
            // still sets up the table.
            CreateErrorDataset();
            if (IgnoreError) return;
            if (ErrorNumber < 51000)
            {
                ErrorDataTable.Rows.Add(ErrorNumber, Description, Comment, Command, ErrorType, Source, Class, EntryPoint, ResourceDLL_ForTranslation);
            }
            else
            {
                ErrorDescriptions Err = new ErrorDescriptions();
                string ErrDescription = Err.GetErrorDescription(ErrorNumber);
                ErrorDataTable.Rows.Add(ErrorNumber, (ErrDescription == "" ? Description : ErrDescription), Comment, Command, ErrorType, Source, Class, EntryPoint, ResourceDLL_ForTranslation, ErrorPointer);
            }
        }//End of ErrorAdd
        /// <summary>
        /// Counts every row, whatever its ErrorType, including permission denials.
        /// </summary>
        public int ErrorsCount()
        {
            return ErrorDataTable.Rows.Count;
        }//End of ErrorsCount
        /// <summary>
        /// Unlike ErrorsCount, this looks only for a row whose ErrorType the helper matches against
        /// the text "1".
        /// </summary>
        public bool IsError()
        {
            if (MyDORVOTRO_Tools.FindInDataTable(ErrorDataTable, "ErrorType", "1",0,false) > -1) return true;
            return false;
        }//End of IsError
        public void ErrorClear()
        {
            ErrorDataTable.Clear();
        }//End of ErrorClear
        /// <summary>
        /// This accessor and the ones after it check only the upper bound: an index at or past
        /// Rows.Count yields a neutral value (-1, "" or ErrorType_Notdetermined) instead of
        /// throwing.
        /// </summary>
        public int ErrorNumber(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return int.Parse(ErrorDataTable.Rows[RowIndex]["ErrorNumber"].ToString());
            }
            else
            {
                return -1;
            }
        }//End of ErrorNumber
        public string ErrorDescription(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["Description"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorDescription
        public string ErrorComment(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["Comment"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorComment
        public string ErrorCommand(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["Command"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorCommand
        /// <summary>
        /// The stored enum is turned into text and parsed back with Enum.Parse, which accepts the
        /// enum member name.
        /// </summary>
        public ErrorTypeENUM ErrorType(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ((ErrorTypeENUM)(Enum.Parse(typeof(ErrorTypeENUM), ErrorDataTable.Rows[RowIndex]["ErrorType"].ToString())));
            }
            else
            {
                return ErrorTypeENUM.ErrorType_Notdetermined;
            }
        }//End of ErrorType
        public string ErrorSource(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["Source"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorSource
        public string ErrorClass(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["Class"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorClass
        public string ErrorEntryPoint(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["EntryPoint"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ErrorEntryPoint
        public string ResourceDLL_ForTranslation(int RowIndex)
        {
            if (RowIndex < ErrorDataTable.Rows.Count)
            {
                return ErrorDataTable.Rows[RowIndex]["ResourceDLL_ForTranslation"].ToString();
            }
            else
            {
                return "";
            }
        }//End of ResourceDLL_ForTranslation
        /// <summary>
        /// Returns the index of the first row whose error number equals the argument, compared as
        /// text, or -1 when there is none.
        /// </summary>
        public int Error_IsErrorNumberExists(int ErrorNumber)
        {
            for (int i = 0; i < ErrorDataTable.Rows.Count; i++)
            {
                if (ErrorDataTable.Rows[i]["ErrorNumber"].ToString() == ErrorNumber.ToString()) 
                    return i;
            }

            return -1;
        }
        /// <summary>
        /// Returns the index of the earliest row matching any number in the list, or -1. Items are
        /// not trimmed, so in "51016, 51017" the second item " 51017" never matches.
        /// </summary>
        public int Error_IsErrorNumberExists(string CommaSeparatedErrorNumber)
        {
            if (CommaSeparatedErrorNumber == "") return -1;

            string[] pErrorNumber = CommaSeparatedErrorNumber.Split(',');
            if (pErrorNumber.Length > 0)
            {
                for (int i = 0; i < ErrorDataTable.Rows.Count; i++)
                {
                    for (int j = 0; j < pErrorNumber.Length; j++)
                    {

                        if (ErrorDataTable.Rows[i]["ErrorNumber"].ToString() == pErrorNumber[j]) return i;
                    }
                }
            }
            return -1;
        }


        public int DepartmentParentID
        {
            get { return _DepartmentParentID; }
        }//End of DepartmentParentID
        public int OA_DepartmentsID
        {
            get { return _OA_DepartmentsID; }

        }//End of OA_DepartmentsID
        public string DepartmentAncestryIDs
        {
            get { return _DepartmentAncestryIDs; }
        }//End of DepartmentAncestryID
        public string DepartmentProgenyIDs
        {
            get { return _DepartmentProgenyIDs; }
        }//End of DepartmentProgenyID
        public int OA_UsersID
        {
            get { return _OA_UsersID; }
        }//End of OA_UsersID

        /// <summary>
        /// Holds the name without OwnerApp, so it can differ from the name actually opened.
        /// </summary>
        string _DatabaseName = "";
        public string DatabaseName
        {
            get { return _DatabaseName; }
        }
        string _SQLServer = "";
        public string SQLServer
        {
            get { return _SQLServer; }
        }
        bool _UseWindowsAuthentication = false;
        public bool UseWindowsAuthentication
        {
            get { return _UseWindowsAuthentication; }
        }
        string _DatabaseUserName = "";
        public string DatabaseUserName
        {
            get { return _DatabaseUserName; }
        }
        string _DatabaseUserPassword = "";
        public string DatabaseUserPassword
        {
            get { return _DatabaseUserPassword; }
        }
        int _ConnectionTimeout = 0;
        public int ConnectionTimeout
        {
            get { return _ConnectionTimeout; }
        }
        /// <summary>
        /// Stays 0 until a SQL Server login stores it; Compact logins pass whatever value is here.
        /// </summary>
        int _CommandTimeout = 0;
        public int CommandTimeout
        {
            get { return _CommandTimeout; }
        }
        string _OA_UserName = "";
        public string OA_UserName
        {
            get { return _OA_UserName; }
        }
        /// <summary>
        /// Filled by CheckUserAndPassword with the decrypted stored password, in both password and
        /// answer mode.
        /// </summary>
        string _OA_UserPassword = "";
        public string OA_UserPassword
        {
            get { return _OA_UserPassword; }
        }
        /// <summary>
        /// The Question value of the user row, or 0 when the lookup without Question and Answer was
        /// used.
        /// </summary>
        int _ForgetPasswordQuestion =0;
        public int ForgetPasswordQuestion
        {
            get { return _ForgetPasswordQuestion; }
        }
        /// <summary>
        /// True only after the live connection was opened as Compact, false after a SQL Server one;
        /// a CheckDBConnection call does not change it.
        /// </summary>
        public bool isDBCompactEdition
        {
            get { return _isDBCompactEdition; }
        }//End of isDBCompactEdition
        /// <summary>
        /// True only for a Compact database whose name contains "InitDatabase"; MakeLog then treats
        /// a LogOut specially.
        /// </summary>
        public bool isInitialDatabase
        {
            get { return _isInitialDatabase; }
        }//End of isInitialDatabase
        public bool CanChangeOperationPeriod
        {
            get { return _CanChangeOperationPeriod; }
        }//End of CanChangeOperationPeriod
        /// <summary>
        /// True exactly when the user's department has ParentID 0. Administrators bypass view and
        /// table permissions and the disabled-menu filter.
        /// </summary>
        public bool UserIsAdministrator
        {
            get { return _UserIsAdministrator; }
        }//End of UserIsAdministrator
        public int RegisterCurrenciesID
        {
            get { return _RegisterCurrenciesID; }
        }//End of RegisterCurrenciesID
        public int RegisterCurrenciesID2
        {
            get { return _RegisterCurrenciesID2; }
        }//End of RegisterCurrenciesID2
        public string RegisterCurrency
        {
            get { return _RegisterCurrency; }
        }//End of RegisterCurrency
        public string RegisterCurrency2
        {
            get { return _RegisterCurrency2; }
        }//End of RegisterCurrency2
        public string RegisterCurrencyName
        {
            get { return _RegisterCurrencyName; }
        }//End of RegisterCurrencyName
        public string RegisterCurrencyName2
        {
            get { return _RegisterCurrencyName2; }
        }//End of RegisterCurrencyName2
        public string RegisterCostCentre
        {
            get { return _RegisterCostCentre; }
        }//End of RegisterCostCentre
        public int OA_CostCentreID
        {
            get { return _RegisterCostCentreID; }
        }//End of OA_CostCentreID
        public string RegisterCostUnit
        {
            get { return _RegisterCostUnit; }
        }//End of RegisterCostUnit
        public int OA_CostUnitID
        {
            get { return _RegisterCostUnitID; }
        }//End of OA_CostUnitID

        /// <summary>
        /// Only an administrator's assignment takes effect; for anyone else the set is silently
        /// ignored. GetParameters overwrites the value at every login from OA_Parameters.
        /// </summary>
        public bool MakeActionLog
        {
            get { return _MakeActionLog; }
            set
            {
                if (_UserIsAdministrator)
                {
                    _MakeActionLog = value;
                }
            }
        }
        /// <summary>
        /// Values below 10 are clamped up: 4 becomes 10, while 25 stays 25.
        /// </summary>
        public int ComboButtonListItemsCount
        {
            get { return _ComboButtonListItemsCount; }
            set
            {
                if (value < 10)
                {
                    _ComboButtonListItemsCount = 10;
                }
                else
                    _ComboButtonListItemsCount = value;
            }
        }//End of ComboButtonListItemsCount
        public bool SetTransactionCreateAndLastUpdateDateTime
        {
            get { return _SetTransactionCreateAndLastUpdateDateTime; }
        }
        /// <summary>
        /// Replaces each token from SystemVariables in table order, using plain case-sensitive text
        /// replacement. Example: with user 12, "OA_UsersID=[*UsersID*]" becomes "OA_UsersID=12".
        /// Before the first login the token table has no rows, so the text comes back unchanged.
        /// </summary>
        public string ReplaceSystemVariables(string SourseString)
        {
            // A null input gives "", so callers can concatenate the result without a null check.
            if (SourseString == null) return "";
            string Res = SourseString;
            for (int i = 0; i < SystemVariables.Rows.Count; i++)
            {
                Res = Res.Replace(SystemVariables.Rows[i]["Variable"].ToString(), SystemVariables.Rows[i]["Value"].ToString());
            }
            return Res;
        }//End of ReplaceSystemVariables

        /// <summary>
        /// Selects permission rows for the user or for any department listed in the ancestry
        /// string, which is pasted inside IN (...) and must already be filled.
        /// </summary>
        void ReadViewPrmissions()
        {
            string MyBusinessObjectHumanResourcesSQLString = "SELECT * FROM [OA_ViewPermissions] WHERE OA_UsersID = " + OA_UsersID + " OR OA_DepartmentsID IN (" + _DepartmentAncestryIDs + ")";
            MyDORVOTRO_Tools.FillDataTableFromDatabase(MyBusinessObjectHumanResourcesSQLString, ViewPermissions, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);
        }
        void ReadTablePrmissions()
        {
            string MyBusinessObjectHumanResourcesSQLString = "SELECT * FROM [OA_TablePermissions] WHERE OA_UsersID = " + OA_UsersID + " OR OA_DepartmentsID IN (" + _DepartmentAncestryIDs + ")";
            MyDORVOTRO_Tools.FillDataTableFromDatabase(MyBusinessObjectHumanResourcesSQLString, TablePermissions, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);
        }
        /// <summary>
        /// For each entry, stores the permission condition for its view and update action, or null
        /// when GetViewPermission yields "". That is always the case for administrators and when
        /// ViewPermissions is empty, since the caller's condition is "".
        /// </summary>
        public void SetViewPermissionForStruct(int UpdateAction, DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase)
        {
            for (int i = 0; i < MySaveDataToDatabase.Length; i++)
            {
                string PermissionStr = GetViewPermission(MySaveDataToDatabase[i].ViewForPermission, "", UpdateAction);
                if (PermissionStr != "")
                {
                    MySaveDataToDatabase[i].PermissionWHERE_String = PermissionStr;
                }
                else
                {
                    MySaveDataToDatabase[i].PermissionWHERE_String = null;
                }
            }
         }//End of SetViewPermissionForStruct
        /// <summary>
        /// Builds a WHERE clause for a view. Each permission row for the view contributes the
        /// SQL_WHERESring attribute of its first MainInfo element, in parentheses and joined by
        /// AND. The caller's condition is then appended and system tokens are replaced.
        /// UpdateAction 0, 1 and 2 read the insert, update and delete XML; any other value reads
        /// XML_WHERE.
        /// </summary>
        public string GetViewPermission(string ViewName, string Current_WHERE = "", int UpdateAction = -1)
        {
            // Without permission rows, or for an administrator, only the caller's own condition applies.
            if (ViewPermissions.Rows.Count == 0 || _UserIsAdministrator)
            {
                // Example: "A=1" gets "WHERE " in front, "where A=1" is returned as is because the
                // prefix check ignores case, and "" comes back as "".
                if (Current_WHERE.TrimStart().Length >= 6)
                {
                    if (Current_WHERE.TrimStart().Substring(0, 6).ToUpper() != "WHERE ")
                    {
                        return "WHERE " + Current_WHERE;
                    }
                }
                else
                    if (Current_WHERE.Trim().Length != 0)
                    return "WHERE " + Current_WHERE;

                return Current_WHERE;
            }
            XmlDocument MyXmlDocument = new XmlDocument();
            // With no resolver, LoadXml does not fetch DTDs or external entities named in the
            // permission XML.
            MyXmlDocument.XmlResolver = null;
            string ExistingCondition = Current_WHERE;
            // A leading "WHERE " is removed so the caller's condition can be wrapped in
            // parentheses: "WHERE A=1" becomes "A=1".
            if (Current_WHERE.TrimStart().Length > 5)
            {
                if (Current_WHERE.TrimStart().Substring(0, 6).ToUpper() == "WHERE ")
                {
                    ExistingCondition = Current_WHERE.TrimStart().Substring(6);
                }
            }
            string WHERE_String = "";
            try
            {

                // Several rows can match the same view, one per user or ancestor department, and
                // all of their conditions apply together.
                DataRow[] DataRowviewPermissions = ViewPermissions.Select("[ViewName] = '" + ViewName + "'");
                foreach (DataRow MyDataRow in DataRowviewPermissions)
                {
                    string MyXMLstring = MyDataRow["XML_WHERE"].ToString();
                    string WHERESring = MyDataRow["XML_WHERE"].ToString();
                    switch (UpdateAction)
                    {
                        case 0: //InsertCondition
                            MyXMLstring = MyDataRow["XML_InsertCondition"].ToString();
                            WHERESring = MyDataRow["XML_InsertCondition"].ToString();
                            break;
                        case 1: //UpdateCondition
                            MyXMLstring = MyDataRow["XML_UpdateCondition"].ToString();
                            WHERESring = MyDataRow["XML_UpdateCondition"].ToString();
                            break;
                        case 2: //DeleteCondition
                            MyXMLstring = MyDataRow["XML_DeleteCondition"].ToString();
                            WHERESring = MyDataRow["XML_DeleteCondition"].ToString();
                            break;
                    }
                    // An empty XML column adds nothing for that row, so an action without its own
                    // condition is limited only by the other rows.
                    if (MyXMLstring != "")
                    {
                        MyXmlDocument.LoadXml(MyXMLstring);
                        XmlNodeList nodes = MyXmlDocument.GetElementsByTagName("MainInfo");
                        WHERESring = nodes.Item(0).Attributes["SQL_WHERESring"].Value.ToString();
                        // Example: row conditions "X=1" and "Y=[*UsersID*]" with caller condition
                        // "A=1" build "(X=1) AND (Y=[*UsersID*]) AND (A=1)", which for user 12
                        // ends as "WHERE (X=1) AND (Y=12) AND (A=1)".
                        if (WHERESring != "")
                            WHERE_String += (WHERE_String == "" ? "" : " AND ") + "(" + WHERESring + ")";
                    }
                }
                if (WHERE_String != "" && ExistingCondition != "")
                {
                    WHERE_String += " AND (" + ExistingCondition + ")";
                }
                else
                    if (WHERE_String == "" && ExistingCondition != "")
                {
                    WHERE_String = ExistingCondition;
                }

                WHERE_String = ReplaceSystemVariables(WHERE_String);

                // When neither the permissions nor the caller supply a condition, the caller's
                // original text is returned untouched.
                return (WHERE_String != "" ? "WHERE " + WHERE_String : Current_WHERE);
            }
            catch
            {
                // A permission that can't be read lets no row through.
                return "WHERE 1=0";
            }

        }//End of GetViewPermission
        /// <summary>
        /// Decides whether an insert, update or delete may go ahead. Administrators, an empty
        /// TablePermissions table and a table with no permission rows all pass. Otherwise deny
        /// flags are checked first; when SourceDT is given, every one of its rows must also satisfy
        /// the action's conditions. Action types other than these three skip both checks and return
        /// true.
        /// </summary>
        public bool IsActionEnable(ActionTypeENUM UpdateAction, string ViewName, string TableName, DataTable SourceDT = null)
        {
            bool IsActionEnable = true;
            if (_UserIsAdministrator)
            {
                return true;
            }
            if (TablePermissions.Rows.Count == 0)
            {
                return true;
            }
            // If the table has no permission rows the method allows the action even when view
            // permission rows exist for ViewName.
            DataRow[] TablePermisionResult = TablePermissions.Select("TableName = '" + TableName + "'");
            if (TablePermisionResult.Length == 0)
            {
                return true;
            }
            switch (UpdateAction)
            {
                case ActionTypeENUM.ActionType_Addnew:
                    IsActionEnable = CheckInserUpdateDelete(TablePermisionResult, "DenyInsert", UpdateAction, ViewName, TableName);
                    break;
                case ActionTypeENUM.ActionType_Update:
                    IsActionEnable = CheckInserUpdateDelete(TablePermisionResult, "DenyUpdate", UpdateAction, ViewName, TableName);
                    break;
                case ActionTypeENUM.ActionType_Delete:
                    IsActionEnable = CheckInserUpdateDelete(TablePermisionResult, "DenyDelete", UpdateAction, ViewName, TableName);
                    break;
            }
            if (IsActionEnable == false)
            {
                return false;
            }
            // Without SourceDT only the deny flags are checked, so row conditions are enforced
            // only when the caller supplies the rows.
            if (SourceDT != null)
            {
                switch (UpdateAction)
                {
                    case ActionTypeENUM.ActionType_Addnew:
                        IsActionEnable = CheckInserUpdateDeleteCondition(TablePermisionResult, UpdateAction, "XML_InsertCondition", TableName, SourceDT);
                        break;
                    case ActionTypeENUM.ActionType_Update:
                        IsActionEnable = CheckInserUpdateDeleteCondition(TablePermisionResult, UpdateAction, "XML_UpdateCondition", TableName, SourceDT);
                        break;
                    case ActionTypeENUM.ActionType_Delete:
                        IsActionEnable = CheckInserUpdateDeleteCondition(TablePermisionResult, UpdateAction, "XML_DeleteCondition", TableName, SourceDT);
                        break;
                }
            }
            return IsActionEnable;
        }//End of IsActionEnable
        /// <summary>
        /// ANDs the action's condition from every matching table permission row, replaces system
        /// tokens and filters SourceDT with it. The action is denied with error 51018 unless every
        /// row passes. Example: three rows of which two match gives 2 ≠ 3, so it is denied.
        /// </summary>
        private bool CheckInserUpdateDeleteCondition(DataRow[] TablePermisionResult, ActionTypeENUM UpdateAction, string FieldNameInTablePermissions, string TableName, DataTable SourceDT)
        {
            XmlDocument MyXmlDocument = new XmlDocument();
            MyXmlDocument.XmlResolver = null;
            // These locals hide the class's properties of the same names; they hold the department
            // or user of the last permission row with a non-zero value, and that name appears in
            // the error text.
            int OA_DepartmentsID = 0;
            int OA_UsersID = 0;

            string WHERE_String = "";
            foreach (DataRow MyDataRow in TablePermisionResult)
            {
                string MyXMLstring = MyDataRow[FieldNameInTablePermissions].ToString();
                string WHERESring = MyDataRow[FieldNameInTablePermissions].ToString();
                if (MyXMLstring != "")
                {
                    MyXmlDocument.LoadXml(MyXMLstring);
                    XmlNodeList nodes = MyXmlDocument.GetElementsByTagName("MainInfo");
                    WHERESring = nodes.Item(0).Attributes["SQL_WHERESring"].Value.ToString();
                    if (WHERESring != "")
                    {
                        if (MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_DepartmentsID"].ToString()) != 0)
                            OA_DepartmentsID = MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_DepartmentsID"].ToString());
                        if (MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_UsersID"].ToString()) != 0)
                            OA_UsersID = MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_UsersID"].ToString());
                        WHERE_String += (WHERE_String == "" ? "" : " AND ") + "(" + WHERESring + ")";
                    }

                }
            }

            WHERE_String = ReplaceSystemVariables(WHERE_String);
            if (WHERE_String != "")
            {
                int RowCount = SourceDT.Rows.Count;
                try
                {
                    // DataTable.Select uses DataColumn expression syntax, not SQL. A condition it
                    // cannot parse, or a column SourceDT lacks, throws and is reported as a denial
                    // carrying the exception text.
                    DataRow[] DataRowviewPermissions = SourceDT.Select(WHERE_String);
                    if (RowCount != DataRowviewPermissions.Length)
                    {
                        ConstructInsUpdDelCondition(OA_DepartmentsID, OA_UsersID, getErrorText(UpdateAction), WHERE_String, TableName);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    ConstructInsUpdDelCondition(OA_DepartmentsID, OA_UsersID, getErrorText(UpdateAction) + "\n" + e.ToString(), WHERE_String, TableName);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Gives the tagged message for insert, update or delete, and "" for any other action.
        /// </summary>
        private string getErrorText(ActionTypeENUM UpdateAction)
        {
            switch (UpdateAction)
            {
                case ActionTypeENUM.ActionType_Addnew:
                    return "<T>Deny insert!</T>";
                case ActionTypeENUM.ActionType_Update:
                    return "<T>Deny update!</T>";
                case ActionTypeENUM.ActionType_Delete:
                    return "<T>Deny delete!</T>";
            }
            return "";
        }//End of getErrorText
        /// <summary>
        /// Records error 51018 with the table name, the department or user the condition came from,
        /// and the filter that rejected the rows.
        /// </summary>
        private void ConstructInsUpdDelCondition(int OA_DepartmentsID, int OA_UsersID, string ErrorText, string FilterCondition, string TableName)
        {
            string pErrorText = GetsErrortextForDepOrUser(OA_DepartmentsID, OA_UsersID);
            ErrorAdd(51018, ErrorText, "<T>Action denied for table</T> [" + TableName + "]\n" + pErrorText + "\n<T>Action condition:</T>" + FilterCondition, "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DORVOTRO_Administrate");
                    
        }//End of ConstructInsUpdDelCondition
        /// <summary>
        /// The rows passed in are replaced at once. View rows for ViewName are checked first, then
        /// table rows for TableName, and the first row with the deny flag or DenyRead set as "True"
        /// denies the action. A DenyRead row therefore blocks writes too.
        /// </summary>
        private bool CheckInserUpdateDelete(DataRow[] TablePermisionResult, string FieldNameInTablePermissions, ActionTypeENUM UpdateAction, string ViewName, string TableName)
        {
            TablePermisionResult = ViewPermissions.Select("ViewName='" + ViewName + "'");
            for (int i = 0; i < TablePermisionResult.Length; i++)
            {
                // Only the exact text "True" counts, which is how a boolean column value turns
                // into a string.
                if (TablePermisionResult[i][FieldNameInTablePermissions].ToString() == "True")
                {
                    ConstructInsUpdDel(MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_DepartmentsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_UsersID"].ToString()), getErrorText(UpdateAction), "", ViewName);
                    return false;
                }
                if (TablePermisionResult[i]["DenyRead"].ToString() == "True")
                {
                    ConstructDenyRead(MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_DepartmentsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_UsersID"].ToString()), "", ViewName);
                    return false;
                }

            }
            TablePermisionResult = TablePermissions.Select("TableName='" + TableName + "'");
            for (int i = 0; i < TablePermisionResult.Length; i++)
            {
                if (TablePermisionResult[i][FieldNameInTablePermissions].ToString() == "True")
                {
                    ConstructInsUpdDel(MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_DepartmentsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_UsersID"].ToString()), getErrorText(UpdateAction), TableName, "");
                    return false;
                }
                if (TablePermisionResult[i]["DenyRead"].ToString() == "True")
                {
                    ConstructDenyRead(MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_DepartmentsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_UsersID"].ToString()), TableName, "");
                    return false;
                }
            }
            return true;
        }//End of CheckInserUpdateDelete
        /// <summary>
        /// Returns false with error 51019 when any table permission row for the table has DenyRead
        /// "True". View rows are not consulted; ViewName appears in the message only when TableName
        /// is empty.
        /// </summary>
        public bool IsTableReadable(string TableName,string ViewName = "")
        {
            if (_UserIsAdministrator)
            {
                return true;
            }
            if (TablePermissions.Rows.Count == 0)
            {
                return true;
            }
            DataRow[] TablePermisionResult = TablePermissions.Select("TableName='" + TableName + "'");
            for (int i = 0; i < TablePermisionResult.Length; i++)
            {
                if (TablePermisionResult[i]["DenyRead"].ToString() == "True")
                {
                    ConstructDenyRead(MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_DepartmentsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(TablePermisionResult[i]["OA_UsersID"].ToString()), TableName, ViewName);
                    return false;
                }
            }
            return true;
        }//End of IsTableReadable
        /// <summary>
        /// The message names the table when TableName is non-empty and the view otherwise, followed
        /// by the department or user line.
        /// </summary>
        private void ConstructInsUpdDel(int OA_DepartmentsID, int OA_UsersID, string ErrorText, string TableName, string ViewName)
        {
            string ErrorTextAdd = GetsErrortextForDepOrUser(OA_DepartmentsID, OA_UsersID);

            ErrorAdd(51018, "", ErrorText + "\n" + (TableName != "" ? "<T>Action denied for table</T> [" + TableName + "]" : "<T>Action denied for view</T> [" + ViewName + "]") + "\n" + ErrorTextAdd, "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DORVOTRO_Administrate");
        }//End of ConstructInsUpdDel
        private void ConstructDenyRead(int OA_DepartmentsID, int OA_UsersID, string TableName, string ViewName)
        {
            string ErrorTextAdd = GetsErrortextForDepOrUser(OA_DepartmentsID, OA_UsersID);

            ErrorAdd(51019, "", (TableName != ""? "<T>Action denied for table</T> [" + TableName + "]" : "<T>Action denied for view</T> [" + ViewName + "]") + "\n" + ErrorTextAdd, "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsActionEnable", "DORVOTRO_Administrate");
        }//End of ConstructDenyRead
        /// <summary>
        /// When both IDs are non-zero the department name wins; when both are 0 the extra line is
        /// "". The name is read from the database at the moment of the error.
        /// </summary>
        private string GetsErrortextForDepOrUser(int OA_DepartmentsID, int OA_UsersID)
        {
            if (OA_DepartmentsID > 0)
            {
                return "<T>For department</T> [" + MyDORVOTRO_Tools.GetValue("Name", "OA_Departments", "OA_DepartmentsID=" + OA_DepartmentsID.ToString(), DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans) + "]";
            }
            else
                if (OA_UsersID > 0)
                {
                    return "<T>For user</T> [" + MyDORVOTRO_Tools.GetValue("UserName", "OA_Users", "OA_UsersID=" + OA_UsersID.ToString(), DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans) + "]";
                }
            return "";
        
        }//End of GetsErrortextForDepOrUser
        /// <summary>
        /// Writes one row to OA_Log. A forced connection flag takes priority, SQL Compact before
        /// SQL Server; otherwise the row goes to the connection of the current session. The
        /// OA_UsersID parameter hides the property of the same name, so the caller chooses which
        /// user the row names.
        /// </summary>
        public void MakeLog(string Action, int OA_UsersID, string Comment = "", string ActionSource = "", string TableName = "", bool forceSQLCEConnection = false, bool forceSQLConnection = false)
        {
            // On the initial Compact database a LogOut is not logged when OA_Log holds exactly two
            // rows, compared as the text "2". The log is instead emptied and its ID counter reset.
            if (Action == "LogOut" && isInitialDatabase && isDBCompactEdition)
            {
                string Count = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM [OA_Log]", DBCeConnection, CommandTimeout, oCeTrans);
                if (Count == "2")
                {
                    MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_Log]", DBCeConnection, CommandTimeout, false, oCeTrans);
                    // Reseeding the identity to 1 makes the next logged row start numbering from 1
                    // again.
                    MyDORVOTRO_Tools.RunSQLCommand("ALTER TABLE [OA_Log] ALTER COLUMN [OA_LogID] IDENTITY (1,1)", DBCeConnection, CommandTimeout, false, oCeTrans);
                    return;
                }
            }
            // Quotes in every text value are doubled. Only Comment is sent as an N'' literal, and
            // Date is the client's local clock in yyyy-MM-dd HH:mm:ss, not ServerDateTime.
            string sqlStr="INSERT INTO [OA_Log] ([Action],[Comment],[Date],[OA_UsersID],[ActionSource],[TableName])VALUES ('" + (Action ?? "").Replace("'", "''") + "',N'" + (Comment ?? "").Replace("'", "''") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + (ActionSource ?? "").Replace("'", "''") + "','" + (TableName ?? "").Replace("'", "''") + "')";

            if (forceSQLCEConnection)
            {
                MyDORVOTRO_Tools.RunSQLCommand(sqlStr, DBCeConnection, CommandTimeout, false, oCeTrans);
                return;
            }
            if (forceSQLConnection)
            {
                MyDORVOTRO_Tools.RunSQLCommand(sqlStr, DBConnection, CommandTimeout, false, oTrans);
                return;
            }
            // With no forced flag, the session's edition decides; this is why lDatabaseConnection
            // forces the target while it switches editions.
            if (_isDBCompactEdition)
            {
                MyDORVOTRO_Tools.RunSQLCommand(sqlStr, DBCeConnection, CommandTimeout, false, oCeTrans);
            }
            else
            {
                MyDORVOTRO_Tools.RunSQLCommand(sqlStr, DBConnection, CommandTimeout, false, oTrans);
            }
        }//End of MakeLog

    }//End of class
}//End of namespace
